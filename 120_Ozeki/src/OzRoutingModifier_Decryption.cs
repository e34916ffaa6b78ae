/*
 * Decrypts message text with the configured password before routing continues. Text the cipher
 * reports as not encrypted is still accepted. Any other failure clears the text and drops the
 * message.
 */
using System.Runtime.Serialization;

namespace Ozeki;

[OzA_NiceTypeName("Decryption")]
[OzA_Description("Decrypts the content of the message with a given password.")]
[OzA_FormHeader(DescriptionLabel = "Decrypts the content of the message with a given password.")]
[OzA_Icon("OzPCI_Decryption.svg")]
[DataContract(Name = "OzRoutingModifier_Decryption", Namespace = "Ozeki")]
public class OzRoutingModifier_Decryption : OzRoutingModifier_Crypto
{
	[OzA_Form("Password", Label = "Password", GroupBox = "Decryption", TabPage = "General", Type = typeof(OzGPC_PasswordBoxSimple), LabelPosition = OzA.LabelPosition.Before_middle_left)]
	[DataMember]
	public override string Password
	{
		get
		{
			return base.Password;
		}
		set
		{
			 base.Password = value;
		}
	}

	protected override string GetName()
	{
		return "Decryption";
	}
	public override bool Process(OzMessage message, out OzRoutingModifier_ResultType result)
	{
		// System messages are not decrypted; they are dropped.
		if (message.IsSystemMessage())
		{
			result = OzRoutingModifier_ResultType.Drop;
			return false;
		}
		string message2 = message.Text;
		string decrypted_message = "";
		// The Encryption modifier passes the same two numeric arguments alongside the password.
		var dv = _aes.Decrypt(message2, Password, out decrypted_message, 256, 10000);
		// On NotEncryptedMessage the message is still accepted, and its text becomes the out value
		// from Decrypt.
		if (dv == OzDecryptResult.DecryptionOk || dv == OzDecryptResult.NotEncryptedMessage)
		{
			message.Text = decrypted_message;
			result = OzRoutingModifier_ResultType.Accept;
			return true;
		}
		else
		{
			// On any other result the text is cleared before the Drop.
			message.Text = null;
			result = OzRoutingModifier_ResultType.Drop;
			return false;
		}
	}
}
