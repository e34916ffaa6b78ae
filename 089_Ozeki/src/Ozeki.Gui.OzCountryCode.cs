using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

namespace Ozeki
{
	/// <summary>
	/// Represents resource of region codes
	/// </summary>
	[DataContract]
	[Serializable]
	public class OzCountryCode
	{
		/// <summary>
		/// Gets the continent.
		/// </summary>
		/// <value>
		/// The continent.
		/// </value>
		[DataMember] 
		public string Continent { get; private set; }
		
		/// <summary>
		/// Gets the country.
		/// </summary>
		/// <value>
		/// The country.
		/// </value>
		[DataMember]
		public string Country { get; private set; }
		
		/// <summary>
		/// Gets the country prefix.
		/// </summary>
		/// <value>
		/// The country prefix.
		/// </value>
		[DataMember]
		public string CountryPrefix { get; private set; }
		
		/// <summary>
		/// Gets the trunk prefix.
		/// </summary>
		/// <value>
		/// The trunk prefix.
		/// </value>
		[DataMember]
		public List<string> TrunkPrefix { get; private set; }
		
		/// <summary>
		/// Gets the exit prefix.
		/// </summary>
		/// <value>
		/// The exit prefix.
		/// </value>
		[DataMember]
		public string ExitPrefix { get; private set; }
		
		/// <summary>
		/// Gets the alpha2 country code.
		/// </summary>
		/// <value>
		/// The alpha2 country code.
		/// </value>
		[DataMember]
		public string Alpha2CountryCode { get; private set; }
		
		/// <summary>
		/// Gets the alpha3 country code.
		/// </summary>
		/// <value>
		/// The alpha3 country code.
		/// </value>
		[DataMember]
		public string Alpha3CountryCode { get; private set; }

		/// <summary>
		/// Gets or sets the language.
		/// </summary>
		/// <value>
		/// The language.
		/// </value>
		[DataMember]
		public string Language { get; set; }

		/// <summary>
		/// Gets the areas.
		/// </summary>
		/// <value>
		/// The areas.
		/// </value>
		[DataMember]
		public Dictionary<string, string> Areas { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="OzCountryCode"/> class.
		/// </summary>
		public OzCountryCode()
		{
			// Both collections start empty rather than null, so callers can add areas and trunk
			// prefixes without checking.
			Areas = new Dictionary<string, string>();
			TrunkPrefix = new List<string>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="OzCountryCode"/> class.
		/// </summary>
		/// <param name="continent">The continent.</param>
		/// <param name="country">The country.</param>
		/// <param name="countryPrefix">The country prefix.</param>
		/// <param name="exitPrefix">The exit prefix.</param>
		/// <param name="alpha2CountryCode">The alpha2 country code.</param>
		/// <param name="alpha3CountryCode">The alpha3 country code.</param>
		/// <param name="language">The language.</param>
		public OzCountryCode(string continent, string country, string countryPrefix, string exitPrefix, string alpha2CountryCode, string alpha3CountryCode, string language)
		{
			// The parameter order differs from the assignment order: exitPrefix comes fourth in
			// the signature, before the alpha codes.
			Continent = continent;
			Country = country;
			CountryPrefix = countryPrefix;
			Alpha2CountryCode = alpha2CountryCode;
			Alpha3CountryCode = alpha3CountryCode;
			Language = language;
			ExitPrefix = exitPrefix;
			// Areas and trunk prefixes are not constructor parameters; they start empty and are
			// filled through the collections afterwards.
			Areas = new Dictionary<string, string>();
			// The setter is private, so callers cannot replace this list, but they can still
			// change its contents.
			TrunkPrefix = new List<string>();
		}
	}
}
