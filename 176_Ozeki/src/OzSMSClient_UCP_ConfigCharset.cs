/*
 * Holds the charset settings of a UCP client: the preferred character set (GSM7bit or UCS2) and
 * the selection policy. Both are shown in the same group box through OzA_Form attributes. The
 * class has no logic of its own.
 */
using System;
using Ozeki.Common;
using Ozeki.Libs;

namespace Ozeki
{
  public class OzSMSClient_UCP_ConfigCharset
  {
    /// <summary>
    /// Both settings use this constant as their group-box name, so changing it changes both.
    /// </summary>
    const string GROUPBOX_CHARSET_HANDLING_POLICY = "Charset handling policy";

    /// <summary>
    /// The OzA_NiceTypeName attributes give the display names for the enum values.
    /// </summary>
    public enum OzPreferedCharacterSet { [OzA_NiceTypeName("GSM7bit")] GSM7bit, [OzA_NiceTypeName("UCS2")] UCS2 }



    /// <summary>
    /// With no initializer, the preferred set defaults to GSM7bit, the enum's first member with
    /// value 0.
    /// </summary>
    [OzA_Form("Preferred character set",
    GroupBox = GROUPBOX_CHARSET_HANDLING_POLICY,
    Description = "GSM modems can send SMS messages using the GSM 7 bit character set and the UCS2 character set." +
    "The GSM 7 bit character set can be used to send latin characters, the UCS2 character set can be used to send " +
    "international (arabic, chinese, etc.) characters. If you use the GSM 7 bit character set, 160 characters fit into " +
    "a single SMS message, if you use UCS2 character set, 70 characters fit into an SMS. Please select the preferred charset and character set selection policy.")]
    public OzPreferedCharacterSet O2M2MPreferedCharacterSet { get; set; }

    /// <summary>
    /// The Below text describes the three policies and is placed under the input.
    /// </summary>
    [OzA_Form("Charset selection policy",
    GroupBox = GROUPBOX_CHARSET_HANDLING_POLICY,
    BelowType = OzA.BelowType.UnderInput,
    Below = "Best match: Convert to preferred character set if lossless conversion is possible.<br>" +
                "(Character substitutions are not allowed.)" +
                "<br><br>Transform: Convert to preferred character set if possible." +
                "<br>(Character substitutions are allowed.)" +
                "<br><br> Enforce: Always use the preferred charset.<br>(Character substitutions and " +
                "character losses are allowed.)")]
    public OzCharsetMode O2M2MCharsetSetSelectionPolicy { get; set; }


  }
}
