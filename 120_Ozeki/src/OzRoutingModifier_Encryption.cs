/*
 * Replaces message text with its encryption under the configured password, using the shared cipher
 * from OzRoutingModifier_Crypto. It passes the same two numeric arguments as the Decryption
 * modifier. Unlike Decryption it accepts every message, system messages included.
 */
using System.Runtime.Serialization;

namespace Ozeki;


[OzA_NiceTypeName("Encryption")]
[OzA_Description("Encrypts the content of the message with a given password.")]
[OzA_FormHeader(DescriptionLabel = "Encrypts the content of the message with a given password.")]
[OzA_Icon("OzPCI_Encryption.svg")]
[DataContract(Name = "OzRoutingModifier_Encryption", Namespace = "Ozeki")]
public class OzRoutingModifier_Encryption : OzRoutingModifier_Crypto
{
    /// <summary>
    /// Overridden only to carry this modifier's form attribute.
    /// </summary>
    [OzA_Form("Password", Label = "Password", GroupBox = "Encryption", TabPage = "General", Type = typeof(OzGPC_PasswordBoxSimple), LabelPosition = OzA.LabelPosition.Before_middle_left)]
    [DataMember]
    public override string Password
    {
        get => base.Password;
        set
        {
			base.Password = value;
        }
    }

    protected override string GetName()
    {
        return "Encryption";
    }
    public override bool Process(OzMessage message, out OzRoutingModifier_ResultType result)
    {
        string message2 = message.Text;
        result = OzRoutingModifier_ResultType.Accept;
        message.Text = _aes.Encrypt(message2, Password, 256, 10000);            
        return true;
    }
}
