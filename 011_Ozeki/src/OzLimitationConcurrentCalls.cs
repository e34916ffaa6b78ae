using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// Limitation for concurrent calls
	/// </summary>
	[Serializable]
	[DataContract(Name = "OzLimitationConcurrentCalls", Namespace = "Ozeki")]
	[OzA_NiceTypeName("CCN")]
	public class OzLimitationConcurrentCalls : OzLimitation
	{
		/// <summary>
		/// Short code under which the concurrent call limit is stored in licence activation codes
		/// and looked up.
		/// </summary>
		public const string GetShortCode = "CCN";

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
				return "Concurrent Calls (CCN)";
			}
		}

		/// <summary>
		/// Constructs a OzLimitationConcurrentCalls object.
		/// </summary>
		public OzLimitationConcurrentCalls()
		{
			// Sets the shortcode
			ShortCode = GetShortCode;

		}

		/// <summary>
		/// Gets the Value of the limitation as a Date.
		/// </summary>
		public DateTime DateValue()
		{
			// Throws FormatException when the stored value is a number such as "100" rather than a
			// date.
			return DateTime.Parse(GetValue());
		}

	}
}
