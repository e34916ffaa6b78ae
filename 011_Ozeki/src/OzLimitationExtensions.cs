using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// EXT
	/// Limitation for licenses to decide the currently registrable extension count for an Ozeki PBX (Phone system) installation.
	/// </summary>
	[Serializable]
	[DataContract(Name = "OzLimitationExtensions", Namespace = "Ozeki")]
	[OzA_NiceTypeName("EXT")]
	public class OzLimitationExtensions : OzLimitation
	{
		/// <summary>
		/// Short code used to look up the extension limit in licence codes.
		/// </summary>
		public const string GetShortCode = "EXT";

		/// <summary>
		/// Gets limitation default value.
		/// </summary>
		public override string DefaultValue
		{
			get
			{
				return "100";
			}
		}

		/// <summary>
		/// Gets Limitations Full Name when Shortcode is known.
		/// </summary>
		public override string FullName
		{
			get
			{
				return "Extensions (EXT)";
			}
		}

		/// <summary>
		/// Constructs a OzLimitationExtensions object.
		/// </summary>
		public OzLimitationExtensions()
		{
			// Sets the shortcode
			ShortCode = GetShortCode;

		}

		/// <summary>
		/// Gets the Value of the limitation as a Date.
		/// </summary>
		public DateTime DateValue()
		{
			// Throws FormatException when the value is a count such as the "100" default.
			return DateTime.Parse(GetValue());
		}
	}
}
