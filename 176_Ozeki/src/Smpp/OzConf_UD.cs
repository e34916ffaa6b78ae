/*
 * Four switches for how message text and user data headers are placed in SMPP PDUs. They cover GSM
 * 7-bit packing, putting message data in a TLV rather than the short message field, and putting
 * the UDH in a TLV, set separately for text and binary messages. Each switch is a form checkbox.
 */
using System;
using System.Runtime.Serialization;
using Ozeki.Common;
using Ozeki.Libs.Rest;

namespace Ozeki.Smpp
{
  [Serializable]
  [DataContract(Name = "OzConf_UD", Namespace = "Ozeki.Smpp")]
  public class OzConf_UD
  {
    [DataMember]
    [OzA_Form("UseGSM7BitPacked", Label = "", Type = typeof(OzGPC_CheckBox), Order = 1001, LabelPosition = OzA.LabelPosition.After, After = "Use GSM 7 bit packed encoding",
    Description = "The encoding requirements of the short message data are different for some SMS providers. Please adjust the settings accordingly.")]
    public bool UseGSM7BitPacked { get; set; }

    [DataMember]
    [OzA_Form("UseDCSOverride", Label = "", Type = typeof(OzGPC_CheckBox), Order = 1001, LabelPosition = OzA.LabelPosition.After, After = "Put msg data into TLV instead of SM field")]
    public bool UseTLVforUD { get; set; } //UseTLVforUD

    [DataMember]
    [OzA_Form("UseTLVforUDHText", Label = "", Type = typeof(OzGPC_CheckBox), Order = 1001, After = "Put UDH into TLV for text SMS",
        LabelPosition = OzA.LabelPosition.After)]
    public bool UseTLVforUDHText { get; set; } //UseTLVforUDHText

    [DataMember]
    [OzA_Form("UseTLVforUDHBin", Label = "",
        Type = typeof(OzGPC_CheckBox), Order = 1001, After = "Put UDH into TLV for binary SMS", LabelPosition = OzA.LabelPosition.After)]
    public bool UseTLVforUDHBin { get; set; } //UseTLVforUDHBin

    public OzConf_UD()
    {
      UseGSM7BitPacked = false;
      UseTLVforUD = false;
      // Of the four switches, only UDH-in-TLV for text messages starts on.
      UseTLVforUDHText = true;
      UseTLVforUDHBin = false;
    }
  }
}
