/*
 * Defines the character set setting for an SMPP server connection, offered as a choice of three
 * encodings. BaseCharacterSet maps this narrower enum to and from the inherited CharacterSet by
 * numeric cast. The constructor sets ISO 8859-1 with the BestMatch policy.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[Serializable, DataContract(Name = "OzConf_SmppSrvCharset", Namespace = "Ozeki")]
	public class OzConf_SmppSrvCharset : OzConf_Charset
	{
		/// <summary>
		/// The values are cast directly to OzSMSA_Charset.CharsetType, so each number must equal
		/// that of the matching CharsetType member.
		/// </summary>
		public enum SmppSrvPreferedCharset : byte
		{
			#region(Values)
			[OzA_NiceTypeName("ISO 8859-1")]
			ISO_8859_1 = 4,
			[OzA_NiceTypeName("UCS-2")]
			GSM_UCS2_16bit = 2,
			[OzA_NiceTypeName("GSM 7-bit")]
			GSM_7bit = 1
			#endregion(Values)
		};


		[OzA_Form("Charset", Type = typeof(OzGPC_ComboBox_Enum<SmppSrvPreferedCharset>), Label = "Charset", GroupBox = "Character encoding", GroupBoxHidden = true, Description = "SMS text messages passing through this connection need to be converted to an SMS compatible character set. Please select your prefered character set and the character encoding policy.", Popup="(Preferred SMS charset for this connection)", CSSStyle="width: 150px;")]
		public SmppSrvPreferedCharset BaseCharacterSet
		{
			// If CharacterSet holds a value outside this enum, the cast still succeeds and yields
			// an unnamed value.
			get { return (SmppSrvPreferedCharset)CharacterSet; }
			set { CharacterSet = (OzSMSA_Charset.CharsetType)value; }
		}

		public OzConf_SmppSrvCharset()
		{
			// The default is ISO_8859_1, the value 4 in SmppSrvPreferedCharset.
			CharacterSet = OzSMSA_Charset.CharsetType.ISO_8859_1;
			Policy = OzSMSCharsetEncodingPolicy.Name.BestMatch;
		}
	}
}
