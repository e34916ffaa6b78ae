using System;

namespace Ozeki.Media
{
    /// <summary>
    /// Contains supported Google text-to-speech languages.
    /// </summary>
    public enum GoogleLanguage
    {
        /// <summary>
        /// Denotes the Chinese/Mandarin Traditional.
        /// <para>
        /// Chinese(the 台灣國語 accent) (Default dialect).
        /// </para>
        /// </summary>
        [OzAttribute(Name = "cmn-Hant-TW")]
        ChinaTraditional,
        /// <summary>
        /// Denotes the Chinese/Mandarin Simplified.
        /// <para>
        /// Chinese(Mandarin/PRC).
        /// </para>
        /// </summary>
        [OzAttribute(Name = "zh-CN")]
        ChinaMandarin,

        /// <summary>
        /// Denotes the Catalan language.
        /// </summary>
        [OzAttribute(Name = "ca")]
        CATALONIA,
        /// <summary>
        /// Denotes the Chinese-Cantonese language.
        /// <para>
        /// From Google's documentation:
        ///
        /// `Chinese, Cantonese (Traditional Hong Kong SAR)`
        /// </para>
        /// </summary>
        [OzAttribute(Name = "yue-Hant-HK")]
        CHINA_CANTONESE,
        /// <summary>
        /// Denotes the Chinese-Taiwan language.
        /// </summary>
        [OzAttribute(Name = "cmn-Hant-TW")]
        CHINA_TAI,
        /// <summary>
        /// Denotes the Croatian language.
        /// </summary>
        [OzAttribute(Name = "hr")]
        CROATIA,
        /// <summary>
        /// Denotes the Czech language.
        /// </summary>
        [OzAttribute(Name = "cs")]
        CZECH,
        /// <summary>
        /// Denotes the Danish language.
        /// </summary>
        [OzAttribute(Name = "da")]
        DENMARK,
        /// <summary>
        /// Denotes the Dutch language.
        /// </summary>
        [OzAttribute(Name = "nl")]
        DUTCH,
        /// <summary>
        /// Denotes the English-Australian language.
        /// </summary>
        [OzAttribute(Name = "en-AU")]
        ENGLISH_AU,
        /// <summary>
        /// Denotes the English-UK language.
        /// </summary>
        [OzAttribute(Name = "en-GB")]
        ENGLISH_GB,
        /// <summary>
        /// Denotes the English-US language.
        /// </summary>
        [OzAttribute(Name = "en-US")]
        ENGLISH_US,
        /// <summary>
        /// Denotes the Estonian language.
        /// </summary>
        [OzAttribute(Name = "et")]
        ESTONIA,
        /// <summary>
        /// Denotes the Filipino language.
        /// </summary>
        [OzAttribute(Name = "fil")]
        FIL,
        /// <summary>
        /// Denotes the Finnish language.
        /// </summary>
        [OzAttribute(Name = "fi")]
        FINLAND,
        /// <summary>
        /// Denotes the French language.
        /// </summary>
        [OzAttribute(Name = "fr")]
        FRANCE,
        /// <summary>
        /// Denotes the Belgian French language.
        /// </summary>
        [OzAttribute(Name = "fr-BE")]
        FRENCH_BE,
        /// <summary>
        /// Denotes the Canadian French language.
        /// </summary>
        [OzAttribute(Name = "fr-CA")]
        FRENCH_CA,
        /// <summary>
        /// Denotes the Swiss French language.
        /// </summary>
        [OzAttribute(Name = "fr-CH")]
        FRENCH_CH,
        /// <summary>
        /// Denotes the German language.
        /// </summary>
        [OzAttribute(Name = "de")]
        GERMAN,
        /// <summary>
        /// Denotes the Swiss German language.
        /// </summary>
        [OzAttribute(Name = "de-CH")]
        GERMAN_CH,
        /// <summary>
        /// Denotes the Greek language.
        /// </summary>
        [OzAttribute(Name = "el")]
        GREEK,
        /// <summary>
        /// Denotes the Hebrew language.
        /// </summary>
        [OzAttribute(Name = "he")]
        HEBREW,
        /// <summary>
        /// Denotes the Hindi language.
        /// </summary>
        [OzAttribute(Name = "hi-IN")]
        HI_IN,
        /// <summary>
        /// Denotes the Hungarian language.
        /// </summary>
        [OzAttribute(Name = "hu")]
        HUNGARY,
        /// <summary>
        /// Denotes the Icelandic language.
        /// </summary>
        [OzAttribute(Name = "is")]
        ICELAND,
        /// <summary>
        /// Denotes the Indonesian language.
        /// </summary>
        [OzAttribute(Name = "id")]
        INDONESIA,
        /// <summary>
        /// Denotes the Italian language.
        /// </summary>
        [OzAttribute(Name = "it")]
        ITALY,
        /// <summary>
        /// Denotes the Swiss Italian language.
        /// </summary>
        [OzAttribute(Name = "it-CH")]
        ITALY_CH,
        /// <summary>
        /// Denotes the Japanese language.
        /// </summary>
        [OzAttribute(Name = "ja")]
        JAPAN,
        /// <summary>
        /// Denotes the Korean language.
        /// </summary>
        [OzAttribute(Name = "ko")]
        KOREA,
        /// <summary>
        /// Denotes the Latvian language.
        /// </summary>
        [OzAttribute(Name = "lv")]
        LATVIA,
        /// <summary>
        /// Denotes the Lithuanian language.
        /// </summary>
        [OzAttribute(Name = "lt")]
        LITHUANIA,
        /// <summary>
        /// Denotes the Malay language.
        /// </summary>
        [OzAttribute(Name = "ms")]
        MS,
        /// <summary>
        /// Denotes the Norwegian language.
        /// </summary>
        [OzAttribute(Name = "nb-NO")]
        NORWAY,
        /// <summary>
        /// Denotes the Polish language.
        /// </summary>
        [OzAttribute(Name = "pl")]
        POLAND,
        /// <summary>
        /// Denotes the Portuguese language.
        /// </summary>
        [OzAttribute(Name = "pt")]
        PORTUGAL,
        /// <summary>
        /// Denotes the Portuguese-Brazil language.
        /// </summary>
        [OzAttribute(Name = "pt-BR")]
        PORTUGUESE_BR,
        /// <summary>
        /// Denotes the Romanian language.
        /// </summary>
        [OzAttribute(Name = "ro")]
        ROMANIA,
        /// <summary>
        /// Denotes the Russian language.
        /// </summary>
        [OzAttribute(Name = "ru")]
        RUSSIA,
        /// <summary>
        /// Denotes the Serbian language.
        /// </summary>
        [OzAttribute(Name = "sr")]
        SERBIA,
        /// <summary>
        /// Denotes the Slovak language.
        /// </summary>
        [OzAttribute(Name = "sk")]
        SK,
        /// <summary>
        /// Denotes the Slovenian language.
        /// </summary>
        [OzAttribute(Name = "sl")]
        SLOVENIA,
        /// <summary>
        /// Denotes the Spanish language.
        /// </summary>
        [OzAttribute(Name = "es")]
        SPAIN,
        /// <summary>
        /// Denotes the Spanish-Latin-America language.
        /// </summary>
        [OzAttribute(Name = "es-419")]
        SPANISH_LA,
        /// <summary>
        /// Denotes the Swedish language.
        /// </summary>
        [OzAttribute(Name = "sv")]
        Swedish,
        /// <summary>
        /// Denotes the Thai language.
        /// </summary>
        [OzAttribute(Name = "th")]
        Thai,
        /// <summary>
        /// Denotes the Turkish language.
        /// </summary>
        [OzAttribute(Name = "tr")]
        Turkish,
        /// <summary>
        /// Denotes the Ukrainian language.
        /// </summary>
        [OzAttribute(Name = "uk")]
        Ukrainian,
        /// <summary>
        /// Denotes the Vietnam language.
        /// </summary>
        [OzAttribute(Name = "vi")]
        Vietnam
    }

    /// <summary>
    /// Contains helper methods for google language enumerations.
    /// </summary>
    public static class GoogleLanguageExt {
        /// <summary>
        /// Returns with the language code associated with the google language given.
        /// </summary>
        /// <param name="language"> The google language to convert to language code.</param>
        /// <returns> The language code of the given google language.</returns>
        public static string GetCode(this GoogleLanguage language)
        {
            // The code comes from each member's OzAttribute Name.
            return OzA_NiceTypeName.Get(language);
        }

        /// <summary>
        /// Gets the google language that is associated with the given language code.
        /// </summary>
        /// <exception cref="ArgumentException"> If there is no match.</exception>
        /// <param name="code"> The language code of the google language to get.</param>
        /// <returns> The google language associated with the given language code.</returns>
        public static GoogleLanguage GetGoogleLanguageFromCode(string code)
        {
            // ChinaTraditional and CHINA_TAI share the code "cmn-Hant-TW", so looking it up can
            // give back only one of the two.
            return OzA_NiceTypeName.GetEnumFromAttributeName<GoogleLanguage>(code);
        }
    }
}
