/*
 * Shared base for the encryption and decryption modifiers. It holds the password and one static
 * OzAes_GCM instance, created once in the static constructor and used by every derived instance.
 * The step applies only when a password is set.
 */
using System.Runtime.Serialization;

namespace Ozeki;

[OzA_NiceTypeName("Crypto")]
[OzA_Description("Encrypts or decrypts the content of the message with a given password.")]
[OzA_Icon("OzPCI_Decryption.svg")]
[DataContract(Name = "OzRoutingModifier_Crypto", Namespace = "Ozeki")]
public class OzRoutingModifier_Crypto : OzRoutingModifier
{
    protected static OzAes_GCM _aes;

    [OzA_Form("Password", Label = "Password", GroupBox = "Encryption", TabPage = "General", Type = typeof(OzGPC_PasswordBoxSimple), LabelPosition = OzA.LabelPosition.Before_middle_left)]
    [DataMember]
    public virtual string Password { get; set; }

    public override bool ShouldApply()
    {
        return !string.IsNullOrEmpty(Password);
    }

    static OzRoutingModifier_Crypto()
    {
            _aes = new OzAes_GCM(128);
    }

    public OzRoutingModifier_Crypto()
    {

    }
}
