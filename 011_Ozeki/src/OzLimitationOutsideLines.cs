using System.Runtime.Serialization;
using System;

namespace Ozeki
{
	/// <summary>
	/// OUT
	/// Limitation for licenses to decide the currently registrable outside line count for an Ozeki PBX (Phone system) installation.
	/// </summary>
	[Serializable]
	[DataContract(Name = "OzLimitationOutsideLines", Namespace = "Ozeki")]
	[OzA_NiceTypeName("OUT")]
	public class OzLimitationOutsideLines : OzLimitation
	{

		/// <summary>
		/// Short code used to look up the outside line limit in licence codes.
		/// </summary>
		public const string GetShortCode = "OUT";
		/// <summary>
		/// Gets limitation default value.
		/// </summary>
		public override string DefaultValue
		{
			get
			{
				return "10";
			}
		}

		/// <summary>
		/// Gets Limitations Full Name when Shortcode is known.
		/// </summary>
		public override string FullName
		{
			get
			{
				return "Outside Lines (OUT)";
			}
		}

		/// <summary>
		/// Constructs a OzLimitationOutsideLines object.
		/// </summary>
		public OzLimitationOutsideLines()
		{
			// Sets the shortcode
			ShortCode = GetShortCode;
		}

		/// <summary>
		/// Gets the Value of the limitation as a Date.
		/// </summary>
		public DateTime DateValue()
		{
			// Throws FormatException when the value is a count such as the "10" default.
			return DateTime.Parse(GetValue());
		}
	}
}
