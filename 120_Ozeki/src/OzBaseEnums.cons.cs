/*
 * Declares small enumerations, each with an explicit integral base type. Every member carries an
 * OzA_NiceTypeName attribute with its display text, and the registration states also carry an
 * OzA_Icon attribute with an image file name. The country list maps two-letter codes to short
 * numbers, and the message-state type groups incoming and outgoing states into separate number
 * bands. The remaining types name desktop background layout, registration state, page kind, time
 * unit, a postpone-or-drop choice and a form's validity. The types hold only numbers, member names
 * and attribute texts; no member has behaviour of its own.
 */
using System;

namespace Ozeki
{
    #region OzCountryCodeEnum

    /// <summary>
    /// Two-letter country and territory codes, numbered 0 to 234 with no gaps. Each display text is
    /// the code followed by a name, and each ShortName repeats the code. AX comes first at 0, and
    /// the rest follow in alphabetical order of code from AD = 1, so a number is not an
    /// alphabetical rank. Because every value is explicit, a new code appended as 235 leaves all
    /// existing numbers unchanged. Inserting a code in its alphabetical place and renumbering would
    /// instead shift the value of every later member. The short base type holds values up to 32767.
    /// </summary>
    public enum OzCountryCodeEnum : short
    {
		/// <summary>
		/// AX takes 0, which is the default value of this enum, so a country field that was never
		/// assigned reads as AX rather than as no country.
		/// </summary>
		[OzA_NiceTypeName("AX Åland Islands", ShortName = "AX")]
		AX = 0,
		[OzA_NiceTypeName("AD Andorra", ShortName = "AD")]
		AD = 1,
		[OzA_NiceTypeName("AE United Arab Emirates", ShortName = "AE")]
		AE = 2,
		[OzA_NiceTypeName("AF Afghanistan", ShortName = "AF")]
		AF = 3,
		[OzA_NiceTypeName("AG Antigua and Barbuda", ShortName = "AG")]
		AG = 4,
		[OzA_NiceTypeName("AI Anguilla", ShortName = "AI")]
		AI = 5,
		[OzA_NiceTypeName("AL Albania", ShortName = "AL")]
		AL = 6,
		[OzA_NiceTypeName("AM Armenia", ShortName = "AM")]
		AM = 7,
		[OzA_NiceTypeName("AN Netherlands Antilles", ShortName = "AN")]
		AN = 8,
		[OzA_NiceTypeName("AO Angola", ShortName = "AO")]
		AO = 9,
		[OzA_NiceTypeName("AQ Antarctica", ShortName = "AQ")]
		AQ = 10,
		[OzA_NiceTypeName("AR Argentina", ShortName = "AR")]
		AR = 11,
		[OzA_NiceTypeName("AS American Samoa", ShortName = "AS")]
		AS = 12,
		[OzA_NiceTypeName("AT Austria", ShortName = "AT")]
		AT = 13,
		[OzA_NiceTypeName("AU Australia", ShortName = "AU")]
		AU = 14,
		[OzA_NiceTypeName("AW Aruba", ShortName = "AW")]
		AW = 15,
		[OzA_NiceTypeName("AZ Azerbaijan", ShortName = "AZ")]
		AZ = 16,
		[OzA_NiceTypeName("BA Bosnia and Herzegovina", ShortName = "BA")]
		BA = 17,
		[OzA_NiceTypeName("BB Barbados", ShortName = "BB")]
		BB = 18,
		[OzA_NiceTypeName("BD Bangladesh", ShortName = "BD")]
		BD = 19,
		[OzA_NiceTypeName("BE Belgium", ShortName = "BE")]
		BE = 20,
		[OzA_NiceTypeName("BF Burkina Faso", ShortName = "BF")]
		BF = 21,
		[OzA_NiceTypeName("BG Bulgaria", ShortName = "BG")]
		BG = 22,
		[OzA_NiceTypeName("BH Bahrain", ShortName = "BH")]
		BH = 23,
		[OzA_NiceTypeName("BI Burundi", ShortName = "BI")]
		BI = 24,
		[OzA_NiceTypeName("BJ Benin", ShortName = "BJ")]
		BJ = 25,
		[OzA_NiceTypeName("BM Bermuda", ShortName = "BM")]
		BM = 26,
		[OzA_NiceTypeName("BN Brunei Darussalam", ShortName = "BN")]
		BN = 27,
		[OzA_NiceTypeName("BO Bolivia", ShortName = "BO")]
		BO = 28,
		[OzA_NiceTypeName("BR Brazil", ShortName = "BR")]
		BR = 29,
		[OzA_NiceTypeName("BS Bahamas", ShortName = "BS")]
		BS = 30,
		[OzA_NiceTypeName("BT Bhutan", ShortName = "BT")]
		BT = 31,
		[OzA_NiceTypeName("BV Bouvet Island", ShortName = "BV")]
		BV = 32,
		[OzA_NiceTypeName("BW Botswana", ShortName = "BW")]
		BW = 33,
		[OzA_NiceTypeName("BZ Belize", ShortName = "BZ")]
		BZ = 34,
		[OzA_NiceTypeName("CA Canada", ShortName = "CA")]
		CA = 35,
		[OzA_NiceTypeName("CC Cocos (Keeling) Islands", ShortName = "CC")]
		CC = 36,
		[OzA_NiceTypeName("CF Central African Republic", ShortName = "CF")]
		CF = 37,
		[OzA_NiceTypeName("CH Switzerland", ShortName = "CH")]
		CH = 38,
		[OzA_NiceTypeName("CI Cote D'Ivoire (Ivory Coast)", ShortName = "CI")]
		CI = 39,
		[OzA_NiceTypeName("CK Cook Islands", ShortName = "CK")]
		CK = 40,
		[OzA_NiceTypeName("CL Chile", ShortName = "CL")]
		CL = 41,
		[OzA_NiceTypeName("CM Cameroon", ShortName = "CM")]
		CM = 42,
		[OzA_NiceTypeName("CN China", ShortName = "CN")]
		CN = 43,
		[OzA_NiceTypeName("CO Colombia", ShortName = "CO")]
		CO = 44,
		[OzA_NiceTypeName("CR Costa Rica", ShortName = "CR")]
		CR = 45,
		/// <summary>
		/// CS and SU name states that no longer exist, as the word former in their display texts
		/// says. They keep their numbers like every other member, so removing them would leave gaps
		/// at 46 and 197.
		/// </summary>
		[OzA_NiceTypeName("CS Czechoslovakia (former)", ShortName = "CS")]
		CS = 46,
		[OzA_NiceTypeName("CV Cape Verde", ShortName = "CV")]
		CV = 47,
		[OzA_NiceTypeName("CX Christmas Island", ShortName = "CX")]
		CX = 48,
		[OzA_NiceTypeName("CY Cyprus", ShortName = "CY")]
		CY = 49,
		[OzA_NiceTypeName("CZ Czech Republic", ShortName = "CZ")]
		CZ = 50,
		[OzA_NiceTypeName("DE Germany", ShortName = "DE")]
		DE = 51,
		[OzA_NiceTypeName("DJ Djibouti", ShortName = "DJ")]
		DJ = 52,
		[OzA_NiceTypeName("DK Denmark", ShortName = "DK")]
		DK = 53,
		[OzA_NiceTypeName("DM Dominica", ShortName = "DM")]
		DM = 54,
		[OzA_NiceTypeName("DO Dominican Republic", ShortName = "DO")]
		DO = 55,
		[OzA_NiceTypeName("DZ Algeria", ShortName = "DZ")]
		DZ = 56,
		[OzA_NiceTypeName("EC Ecuador", ShortName = "EC")]
		EC = 57,
		[OzA_NiceTypeName("EE Estonia", ShortName = "EE")]
		EE = 58,
		[OzA_NiceTypeName("EG Egypt", ShortName = "EG")]
		EG = 59,
		[OzA_NiceTypeName("EH Western Sahara", ShortName = "EH")]
		EH = 60,
		[OzA_NiceTypeName("ER Eritrea", ShortName = "ER")]
		ER = 61,
		[OzA_NiceTypeName("ES Spain", ShortName = "ES")]
		ES = 62,
		[OzA_NiceTypeName("ET Ethiopia", ShortName = "ET")]
		ET = 63,
		[OzA_NiceTypeName("FI Finland", ShortName = "FI")]
		FI = 64,
		[OzA_NiceTypeName("FJ Fiji", ShortName = "FJ")]
		FJ = 65,
		[OzA_NiceTypeName("FK Falkland Islands (Malvinas)", ShortName = "FK")]
		FK = 66,
		[OzA_NiceTypeName("FM Micronesia", ShortName = "FM")]
		FM = 67,
		[OzA_NiceTypeName("FO Faroe Islands", ShortName = "FO")]
		FO = 68,
		[OzA_NiceTypeName("FR France", ShortName = "FR")]
		FR = 69,
		[OzA_NiceTypeName("FX France, Metropolitan", ShortName = "FX")]
		FX = 70,
		[OzA_NiceTypeName("GA Gabon", ShortName = "GA")]
		GA = 71,
		[OzA_NiceTypeName("GB Great Britain (UK)", ShortName = "GB")]
		GB = 72,
		[OzA_NiceTypeName("GD Grenada", ShortName = "GD")]
		GD = 73,
		[OzA_NiceTypeName("GE Georgia", ShortName = "GE")]
		GE = 74,
		[OzA_NiceTypeName("GF French Guiana", ShortName = "GF")]
		GF = 75,
		[OzA_NiceTypeName("GG Guernsey", ShortName = "GG")]
		GG = 76,
		[OzA_NiceTypeName("GH Ghana", ShortName = "GH")]
		GH = 77,
		[OzA_NiceTypeName("GI Gibraltar", ShortName = "GI")]
		GI = 78,
		[OzA_NiceTypeName("GL Greenland", ShortName = "GL")]
		GL = 79,
		[OzA_NiceTypeName("GM Gambia", ShortName = "GM")]
		GM = 80,
		[OzA_NiceTypeName("GN Guinea", ShortName = "GN")]
		GN = 81,
		[OzA_NiceTypeName("GP Guadeloupe", ShortName = "GP")]
		GP = 82,
		[OzA_NiceTypeName("GQ Equatorial Guinea", ShortName = "GQ")]
		GQ = 83,
		[OzA_NiceTypeName("GR Greece", ShortName = "GR")]
		GR = 84,
		[OzA_NiceTypeName("GS S. Georgia and S. Sandwich Isls.", ShortName = "GS")]
		GS = 85,
		[OzA_NiceTypeName("GT Guatemala", ShortName = "GT")]
		GT = 86,
		[OzA_NiceTypeName("GU Guam", ShortName = "GU")]
		GU = 87,
		[OzA_NiceTypeName("GW Guinea-Bissau", ShortName = "GW")]
		GW = 88,
		[OzA_NiceTypeName("GY Guyana", ShortName = "GY")]
		GY = 89,
		[OzA_NiceTypeName("HK Hong Kong", ShortName = "HK")]
		HK = 90,
		[OzA_NiceTypeName("HM Heard and McDonald Islands", ShortName = "HM")]
		HM = 91,
		[OzA_NiceTypeName("HN Honduras", ShortName = "HN")]
		HN = 92,
		[OzA_NiceTypeName("HR Croatia (Hrvatska)", ShortName = "HR")]
		HR = 93,
		[OzA_NiceTypeName("HT Haiti", ShortName = "HT")]
		HT = 94,
		[OzA_NiceTypeName("HU Hungary", ShortName = "HU")]
		HU = 95,
		[OzA_NiceTypeName("ID Indonesia", ShortName = "ID")]
		ID = 96,
		[OzA_NiceTypeName("IE Ireland", ShortName = "IE")]
		IE = 97,
		[OzA_NiceTypeName("IL Israel", ShortName = "IL")]
		IL = 98,
		[OzA_NiceTypeName("IM Isle of Man", ShortName = "IM")]
		IM = 99,
		[OzA_NiceTypeName("IN India", ShortName = "IN")]
		IN = 100,
		[OzA_NiceTypeName("IO British Indian Ocean Territory", ShortName = "IO")]
		IO = 101,
		[OzA_NiceTypeName("IS Iceland", ShortName = "IS")]
		IS = 102,
		[OzA_NiceTypeName("IT Italy", ShortName = "IT")]
		IT = 103,
		[OzA_NiceTypeName("JE Jersey", ShortName = "JE")]
		JE = 104,
		[OzA_NiceTypeName("JM Jamaica", ShortName = "JM")]
		JM = 105,
		[OzA_NiceTypeName("JO Jordan", ShortName = "JO")]
		JO = 106,
		[OzA_NiceTypeName("JP Japan", ShortName = "JP")]
		JP = 107,
		[OzA_NiceTypeName("KE Kenya", ShortName = "KE")]
		KE = 108,
		[OzA_NiceTypeName("KG Kyrgyzstan", ShortName = "KG")]
		KG = 109,
		[OzA_NiceTypeName("KH Cambodia", ShortName = "KH")]
		KH = 110,
		[OzA_NiceTypeName("KI Kiribati", ShortName = "KI")]
		KI = 111,
		[OzA_NiceTypeName("KM Comoros", ShortName = "KM")]
		KM = 112,
		[OzA_NiceTypeName("KN Saint Kitts and Nevis", ShortName = "KN")]
		KN = 113,
		[OzA_NiceTypeName("KR Korea (South)", ShortName = "KR")]
		KR = 114,
		[OzA_NiceTypeName("KW Kuwait", ShortName = "KW")]
		KW = 115,
		[OzA_NiceTypeName("KY Cayman Islands", ShortName = "KY")]
		KY = 116,
		[OzA_NiceTypeName("KZ Kazakhstan", ShortName = "KZ")]
		KZ = 117,
		[OzA_NiceTypeName("LA Laos", ShortName = "LA")]
		LA = 118,
		[OzA_NiceTypeName("LC Saint Lucia", ShortName = "LC")]
		LC = 119,
		[OzA_NiceTypeName("LI Liechtenstein", ShortName = "LI")]
		LI = 120,
		[OzA_NiceTypeName("LK Sri Lanka", ShortName = "LK")]
		LK = 121,
		[OzA_NiceTypeName("LS Lesotho", ShortName = "LS")]
		LS = 122,
		[OzA_NiceTypeName("LT Lithuania", ShortName = "LT")]
		LT = 123,
		[OzA_NiceTypeName("LU Luxembourg", ShortName = "LU")]
		LU = 124,
		[OzA_NiceTypeName("LV Latvia", ShortName = "LV")]
		LV = 125,
		[OzA_NiceTypeName("LY Libya", ShortName = "LY")]
		LY = 126,
		[OzA_NiceTypeName("MA Morocco", ShortName = "MA")]
		MA = 127,
		[OzA_NiceTypeName("MC Monaco", ShortName = "MC")]
		MC = 128,
		[OzA_NiceTypeName("MD Moldova", ShortName = "MD")]
		MD = 129,
		[OzA_NiceTypeName("ME Montenegro", ShortName = "ME")]
		ME = 130,
		[OzA_NiceTypeName("MG Madagascar", ShortName = "MG")]
		MG = 131,
		[OzA_NiceTypeName("MH Marshall Islands", ShortName = "MH")]
		MH = 132,
		[OzA_NiceTypeName("MK Macedonia", ShortName = "MK")]
		MK = 133,
		[OzA_NiceTypeName("ML Mali", ShortName = "ML")]
		ML = 134,
		[OzA_NiceTypeName("MM Myanmar", ShortName = "MM")]
		MM = 135,
		[OzA_NiceTypeName("MN Mongolia", ShortName = "MN")]
		MN = 136,
		[OzA_NiceTypeName("MO Macau", ShortName = "MO")]
		MO = 137,
		[OzA_NiceTypeName("MP Northern Mariana Islands", ShortName = "MP")]
		MP = 138,
		[OzA_NiceTypeName("MQ Martinique", ShortName = "MQ")]
		MQ = 139,
		[OzA_NiceTypeName("MR Mauritania", ShortName = "MR")]
		MR = 140,
		[OzA_NiceTypeName("MS Montserrat", ShortName = "MS")]
		MS = 141,
		[OzA_NiceTypeName("MT Malta", ShortName = "MT")]
		MT = 142,
		[OzA_NiceTypeName("MU Mauritius", ShortName = "MU")]
		MU = 143,
		[OzA_NiceTypeName("MV Maldives", ShortName = "MV")]
		MV = 144,
		[OzA_NiceTypeName("MW Malawi", ShortName = "MW")]
		MW = 145,
		[OzA_NiceTypeName("MX Mexico", ShortName = "MX")]
		MX = 146,
		[OzA_NiceTypeName("MY Malaysia", ShortName = "MY")]
		MY = 147,
		[OzA_NiceTypeName("MZ Mozambique", ShortName = "MZ")]
		MZ = 148,
		[OzA_NiceTypeName("NA Namibia", ShortName = "NA")]
		NA = 149,
		[OzA_NiceTypeName("NC New Caledonia", ShortName = "NC")]
		NC = 150,
		[OzA_NiceTypeName("NE Niger", ShortName = "NE")]
		NE = 151,
		[OzA_NiceTypeName("NF Norfolk Island", ShortName = "NF")]
		NF = 152,
		[OzA_NiceTypeName("NG Nigeria", ShortName = "NG")]
		NG = 153,
		[OzA_NiceTypeName("NI Nicaragua", ShortName = "NI")]
		NI = 154,
		[OzA_NiceTypeName("NL Netherlands", ShortName = "NL")]
		NL = 155,
		[OzA_NiceTypeName("NO Norway", ShortName = "NO")]
		NO = 156,
		[OzA_NiceTypeName("NP Nepal", ShortName = "NP")]
		NP = 157,
		[OzA_NiceTypeName("NR Nauru", ShortName = "NR")]
		NR = 158,
		[OzA_NiceTypeName("NT Neutral Zone", ShortName = "NT")]
		NT = 159,
		[OzA_NiceTypeName("NU Niue", ShortName = "NU")]
		NU = 160,
		[OzA_NiceTypeName("NZ New Zealand (Aotearoa)", ShortName = "NZ")]
		NZ = 161,
		[OzA_NiceTypeName("OM Oman", ShortName = "OM")]
		OM = 162,
		[OzA_NiceTypeName("PA Panama", ShortName = "PA")]
		PA = 163,
		[OzA_NiceTypeName("PE Peru", ShortName = "PE")]
		PE = 164,
		[OzA_NiceTypeName("PF French Polynesia", ShortName = "PF")]
		PF = 165,
		[OzA_NiceTypeName("PG Papua New Guinea", ShortName = "PG")]
		PG = 166,
		[OzA_NiceTypeName("PH Philippines", ShortName = "PH")]
		PH = 167,
		[OzA_NiceTypeName("PK Pakistan", ShortName = "PK")]
		PK = 168,
		[OzA_NiceTypeName("PL Poland", ShortName = "PL")]
		PL = 169,
		[OzA_NiceTypeName("PM St. Pierre and Miquelon", ShortName = "PM")]
		PM = 170,
		[OzA_NiceTypeName("PN Pitcairn", ShortName = "PN")]
		PN = 171,
		[OzA_NiceTypeName("PR Puerto Rico", ShortName = "PR")]
		PR = 172,
		[OzA_NiceTypeName("PS Palestinian Territory", ShortName = "PS")]
		PS = 173,
		[OzA_NiceTypeName("PT Portugal", ShortName = "PT")]
		PT = 174,
		[OzA_NiceTypeName("PW Palau", ShortName = "PW")]
		PW = 175,
		[OzA_NiceTypeName("PY Paraguay", ShortName = "PY")]
		PY = 176,
		[OzA_NiceTypeName("QA Qatar", ShortName = "QA")]
		QA = 177,
		[OzA_NiceTypeName("RE Reunion", ShortName = "RE")]
		RE = 178,
		[OzA_NiceTypeName("RO Romania", ShortName = "RO")]
		RO = 179,
		[OzA_NiceTypeName("RS Serbia", ShortName = "RS")]
		RS = 180,
		[OzA_NiceTypeName("RU Russian Federation", ShortName = "RU")]
		RU = 181,
		[OzA_NiceTypeName("RW Rwanda", ShortName = "RW")]
		RW = 182,
		[OzA_NiceTypeName("SA Saudi Arabia", ShortName = "SA")]
		SA = 183,
		[OzA_NiceTypeName("SB Solomon Islands", ShortName = "SB")]
		SB = 184,
		[OzA_NiceTypeName("SC Seychelles", ShortName = "SC")]
		SC = 185,
		[OzA_NiceTypeName("SE Sweden", ShortName = "SE")]
		SE = 186,
		[OzA_NiceTypeName("SG Singapore", ShortName = "SG")]
		SG = 187,
		[OzA_NiceTypeName("SH St. Helena", ShortName = "SH")]
		SH = 188,
		[OzA_NiceTypeName("SI Slovenia", ShortName = "SI")]
		SI = 189,
		[OzA_NiceTypeName("SJ Svalbard and Jan Mayen Islands", ShortName = "SJ")]
		SJ = 190,
		[OzA_NiceTypeName("SK Slovak Republic", ShortName = "SK")]
		SK = 191,
		[OzA_NiceTypeName("SL Sierra Leone", ShortName = "SL")]
		SL = 192,
		[OzA_NiceTypeName("SM San Marino", ShortName = "SM")]
		SM = 193,
		[OzA_NiceTypeName("SN Senegal", ShortName = "SN")]
		SN = 194,
		[OzA_NiceTypeName("SR Suriname", ShortName = "SR")]
		SR = 195,
		[OzA_NiceTypeName("ST Sao Tome and Principe", ShortName = "ST")]
		ST = 196,
		[OzA_NiceTypeName("SU USSR (former)", ShortName = "SU")]
		SU = 197,
		[OzA_NiceTypeName("SV El Salvador", ShortName = "SV")]
		SV = 198,
		[OzA_NiceTypeName("SZ Swaziland", ShortName = "SZ")]
		SZ = 199,
		[OzA_NiceTypeName("TC Turks and Caicos Islands", ShortName = "TC")]
		TC = 200,
		[OzA_NiceTypeName("TD Chad", ShortName = "TD")]
		TD = 201,
		[OzA_NiceTypeName("TF French Southern Territories", ShortName = "TF")]
		TF = 202,
		[OzA_NiceTypeName("TG Togo", ShortName = "TG")]
		TG = 203,
		[OzA_NiceTypeName("TH Thailand", ShortName = "TH")]
		TH = 204,
		[OzA_NiceTypeName("TJ Tajikistan", ShortName = "TJ")]
		TJ = 205,
		[OzA_NiceTypeName("TK Tokelau", ShortName = "TK")]
		TK = 206,
		[OzA_NiceTypeName("TM Turkmenistan", ShortName = "TM")]
		TM = 207,
		[OzA_NiceTypeName("TN Tunisia", ShortName = "TN")]
		TN = 208,
		[OzA_NiceTypeName("TO Tonga", ShortName = "TO")]
		TO = 209,
		[OzA_NiceTypeName("TP East Timor", ShortName = "TP")]
		TP = 210,
		[OzA_NiceTypeName("TR Turkey", ShortName = "TR")]
		TR = 211,
		[OzA_NiceTypeName("TT Trinidad and Tobago", ShortName = "TT")]
		TT = 212,
		[OzA_NiceTypeName("TV Tuvalu", ShortName = "TV")]
		TV = 213,
		[OzA_NiceTypeName("TW Taiwan", ShortName = "TW")]
		TW = 214,
		[OzA_NiceTypeName("TZ Tanzania", ShortName = "TZ")]
		TZ = 215,
		[OzA_NiceTypeName("UA Ukraine", ShortName = "UA")]
		UA = 216,
		[OzA_NiceTypeName("UG Uganda", ShortName = "UG")]
		UG = 217,
		[OzA_NiceTypeName("UM US Minor Outlying Islands", ShortName = "UM")]
		UM = 218,
		[OzA_NiceTypeName("US United States", ShortName = "US")]
		US = 219,
		[OzA_NiceTypeName("UY Uruguay", ShortName = "UY")]
		UY = 220,
		[OzA_NiceTypeName("UZ Uzbekistan", ShortName = "UZ")]
		UZ = 221,
		[OzA_NiceTypeName("VA Vatican City State (Holy See)", ShortName = "VA")]
		VA = 222,
		[OzA_NiceTypeName("VC Saint Vincent and the Grenadines", ShortName = "VC")]
		VC = 223,
		[OzA_NiceTypeName("VE Venezuela", ShortName = "VE")]
		VE = 224,
		[OzA_NiceTypeName("VG Virgin Islands (British)", ShortName = "VG")]
		VG = 225,
		[OzA_NiceTypeName("VI Virgin Islands (U.S.)", ShortName = "VI")]
		VI = 226,
		[OzA_NiceTypeName("VN Viet Nam", ShortName = "VN")]
		VN = 227,
		[OzA_NiceTypeName("VU Vanuatu", ShortName = "VU")]
		VU = 228,
		[OzA_NiceTypeName("WF Wallis and Futuna Islands", ShortName = "WF")]
		WF = 229,
		[OzA_NiceTypeName("WS Samoa", ShortName = "WS")]
		WS = 230,
		[OzA_NiceTypeName("YE Yemen", ShortName = "YE")]
		YE = 231,
		[OzA_NiceTypeName("YT Mayotte", ShortName = "YT")]
		YT = 232,
		[OzA_NiceTypeName("ZA South Africa", ShortName = "ZA")]
		ZA = 233,
		/// <summary>
		/// ZM = 234 is the highest value and carries no trailing comma, so a member appended after
		/// it needs a comma added here and should take 235.
		/// </summary>
		[OzA_NiceTypeName("ZM Zambia", ShortName = "ZM")]
		ZM = 234
    }

    #endregion

    #region OzQType

    /// <summary>
    /// Message states grouped in number bands: 1 to 3 belong to the In family and 10 to 15 to the
    /// Out family, with 254 and 255 at the top of the byte range. A member's name extends the name
    /// of the state it follows from; for example, Out_Submit_Accepted_Delivered continues
    /// Out_Submit_Accepted. The unused numbers 4 to 9 let new In states join their band without
    /// moving any Out number.
    /// </summary>
    public enum OzQType : byte
    {
        /// <summary>
        /// None = 0 shows as the placeholder text --Select--. Being 0, it is also the value of a
        /// field of this type that was never assigned.
        /// </summary>
        [OzA_NiceTypeName("--Select--")]
        None = 0,

        /// <summary>
        /// The head of the incoming band shows as Messages, not as its member name In.
        /// </summary>
        [OzA_NiceTypeName("Messages")]
        In = 1,

        [OzA_NiceTypeName("Failed")]
        In_Processing_Failed = 2,

        /// <summary>
        /// Both In_Processing members extend In by name, in the same way that the Out_Submit
        /// members below extend Out.
        /// </summary>
        [OzA_NiceTypeName("Postponed")]
        In_Processing_Postponed = 3,

        /// <summary>
        /// The head of the outgoing band shows as Envelopes, and its sub-states take the numbers
        /// just above it, 11 to 15.
        /// </summary>
        [OzA_NiceTypeName("Envelopes")]
        Out = 10,

        [OzA_NiceTypeName("Processed")]
        Out_Submit_Accepted = 11,

        [OzA_NiceTypeName("Acknowledged")]
        Out_Submit_Accepted_Delivered = 12,

        /// <summary>
        /// Out_Submit_Accepted_Delivered shows as Acknowledged and
        /// Out_Submit_Accepted_DeliveryFailed shows as Acknowledgment failed. Both names extend
        /// Out_Submit_Accepted, so by naming a delivery outcome follows an accepted submit, never a
        /// rejected one.
        /// </summary>
        [OzA_NiceTypeName("Acknowledgment failed")]
        Out_Submit_Accepted_DeliveryFailed = 13,

        [OzA_NiceTypeName("Rejected")]
        Out_Submit_Rejected = 14,

        /// <summary>
        /// Out_Submit_Postponed shows as Scheduled, not Postponed; the text Postponed belongs to
        /// the incoming In_Processing_Postponed.
        /// </summary>
        [OzA_NiceTypeName("Scheduled")]
        Out_Submit_Postponed = 15,

        /// <summary>
        /// Standard and Deleted sit at 254 and 255, outside both bands. 255 is the largest value a
        /// byte holds, so no member can be placed above Deleted.
        /// </summary>
        [OzA_NiceTypeName("Standard")]
        Standard = 254,

        [OzA_NiceTypeName("Deleted")]
        Deleted = 255,
    }

    #endregion

    #region OzDesktopBackgroundSize 

    /// <summary>
    /// Two ways to size the background image. Stretch = 0 is therefore the value an unassigned
    /// field holds.
    /// </summary>
    public enum OzDesktopBackgroundSize : Byte 
    {
        [OzA_NiceTypeName("Stretch")]
        Stretch = 0,

		[OzA_NiceTypeName("Tile")]
        Tile = 1,
    }

    #endregion

    #region OzDesktopBackgroundAlign

    /// <summary>
    /// Placement of the background, with Center = 0 as the default value. The four corners take 1
    /// to 4 in the order top left, top right, bottom left, bottom right.
    /// </summary>
    public enum OzDesktopBackgroundAlign : Byte
    {
        [OzA_NiceTypeName("Center")]
        Center = 0,

		[OzA_NiceTypeName("Top left")]
        TopLeft = 1,

		[OzA_NiceTypeName("Top right")]
        TopRight = 2,

		[OzA_NiceTypeName("Bottom left")]
        BottomLeft = 3,

		[OzA_NiceTypeName("Bottom right")]
        BottomRight = 4,
    }

    #endregion

    #region OzRegistrationType 

    /// <summary>
    /// Registration states, each with a display text and an icon file. Registered, Registering and
    /// Redirecting use OzOnline.svg, while Unregistered and Rejected use OzOffline.png, so the icon
    /// splits the five states into two groups.
    /// </summary>
    public enum OzRegistrationType : byte
    {
        /// <summary>
        /// Registered is 0, so a field of this type that was never assigned reads as Registered
        /// rather than Unregistered. An unset value cannot be told apart from a real registration
        /// by the number alone.
        /// </summary>
        [OzA_NiceTypeName("Registered")]
        [OzA_Icon("OzOnline.svg")]
        Registered = 0,

        [OzA_NiceTypeName("Unregistered")]
        [OzA_Icon("OzOffline.png")]
        Unregistered = 1,

        /// <summary>
        /// Rejected shares its icon with Unregistered; only the display text tells the two apart.
        /// </summary>
        [OzA_NiceTypeName("Registration rejected")]
        [OzA_Icon("OzOffline.png")]
        Rejected = 2,

        [OzA_NiceTypeName("Registering")]
        [OzA_Icon("OzOnline.svg")]
        Registering = 3,

        /// <summary>
        /// The registrar sent the station on to another one; the registration goes on there.
        /// </summary>
        [OzA_NiceTypeName("Redirecting")]
        [OzA_Icon("OzOnline.svg")]
        Redirecting = 4,
    }

    #endregion

    #region OzPageType

    /// <summary>
    /// Page kinds. Only Undefined has an explicit number, so Home and QuickStart take 1 and 2 from
    /// their declaration order. Inserting a member between them would change the number of every
    /// member after it.
    /// </summary>
    public enum OzPageType : byte
    {
        /// <summary>
        /// Undefined shows as Default, and as 0 it is also what an unassigned field holds.
        /// </summary>
        [OzA_NiceTypeName("Default")]
        Undefined = 0,

        [OzA_NiceTypeName("Home")]
        Home,

        [OzA_NiceTypeName("QuickStart")]
        QuickStart,
    }

    #endregion

    #region OzEnum_TimeInterval 

    /// <summary>
    /// Time units with implicit numbers Hour = 0, Day = 1 and Week = 2. Hour is the default value,
    /// and reordering the members would change their numbers.
    /// </summary>
    public enum OzEnum_TimeInterval : byte 
    {
        [OzA_NiceTypeName("Hour")]
        Hour,

        [OzA_NiceTypeName("Day")]
        Day,

        [OzA_NiceTypeName("Week")]
        Week,
    }

    #endregion

    #region OzEnum_PCI_MLBD 

    /// <summary>
    /// Two outcomes with explicit numbers, Postpone = 0 and Drop = 1, so an unassigned field holds
    /// Postpone.
    /// </summary>
    public enum OzEnum_PCI_MLBD : byte 
    {
        [OzA_NiceTypeName("Postpone")]
        Postpone = 0,

        [OzA_NiceTypeName("Drop")]
        Drop = 1,
    }

    #endregion

    #region OzGFormState

    /// <summary>
    /// Validity with implicit numbers Valid = 0 and Invalid = 1, so an unassigned field reads as
    /// valid.
    /// </summary>
    public enum OzGFormState : byte
    {
        /// <summary>
        /// These display texts are in lower case, while every other display text in these enums
        /// starts with a capital letter.
        /// </summary>
        [OzA_NiceTypeName("valid")]
        Valid,

        [OzA_NiceTypeName("invalid")]
        Invalid,
    }

    #endregion
}
