/*
 * Builds a web form with a private key box, a text box, a Sign button and an output box, all
 * posted together. When the button is clicked, Sign_OnSubmit reads the posted values by the names
 * given to the text areas and signs the text with SHA384WithRSAEncryption through OzRSASign. It
 * then writes the signature into the output box and refreshes it. Dispose detaches the click
 * handler before releasing the two controls kept in fields.
 */
namespace Ozeki
{
    /// <summary>
    /// A GPC that allows the user to create a signature for a given content using the RSA private key.
    /// </summary>
    public class OzGPC_RSASign : OzGPC_List
    {
        /// <summary>
        /// Only the output box is kept in a field, because the handler must set and refresh it. The
        /// input boxes are read back from the request parameters instead.
        /// </summary>
        OzGPC_TextArea _signature;

        OzGPC_Submit _sign;

        /// <summary>
        /// Creates a RSA signing module.
        /// </summary>
        public OzGPC_RSASign():base()
        {
            this.CSS.Box.Padding = "10px";
            this.CSSUpdate();

            // Title
            OzGPC_SectionTitle title = new OzGPC_SectionTitle("RSA sign content", RSA_Sign_desc + 
                " Below you can sign any text content. Please paste your private key and\r\n" + 
                "                                                                    click 'Sign' to get the content signature.");
            Add(title);

            // Add_FormOpen and Add_FormClose wrap the table, so the text areas are part of the
            // posted form whose parameters Sign_OnSubmit reads.
            this.Add_FormOpen();

            OzGPC_Table table = new OzGPC_Table();

            // The name "RSAPrivateKey" is the request parameter key looked up in Sign_OnSubmit, so
            // renaming it here breaks signing.
            OzGPC_TextArea tbPrivateKey = new OzGPC_TextArea("RSAPrivateKey", "", "", 5, 80);
            table.AddItem_LabeledGPC("RSA private key", tbPrivateKey);
            table.AddRow();

            OzGPC_TextArea tbTextToSign = new OzGPC_TextArea("TextToSign", "Hello world", "", 10, 80);
            table.AddItem_LabeledGPC("Text to sign", tbTextToSign);
            table.AddRow();

            _sign = new OzGPC_Submit("Sign");
            _sign.JS.OnClick += Sign_OnSubmit;
            table.AddItem_LabeledGPC("", _sign);
            table.AddRow();

            _signature = new OzGPC_TextArea("RSASignature", "", "", 5, 80);
            table.AddItem_LabeledGPC("RSA signature", _signature);
            table.AddRow();

            Add(table);
            this.Add_FormClose();
        }


        private void Sign_OnSubmit(object sender, OzAjaxUpdateArgs e)
        {
            string textToSign = e.RequestParameters["TextToSign"];

            // The pasted private key text is passed whole as the only argument to OzRSAKeys.
            OzRSASign sign = new OzRSASign(new OzRSAKeys(e.RequestParameters["RSAPrivateKey"]));

            string signature = sign.Sign(textToSign, "SHA384WithRSAEncryption");
            _signature.Value = signature;
            // Refresh follows the value change so the page shows the new signature.
            _signature.Refresh();
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            // The check runs once outside the lock and again inside it, so concurrent Dispose
            // calls release the controls only once.
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                if (_sign != null)
                {

                    // Unsubscribing first means the button no longer holds a reference to this
                    // object's handler after disposal.
                    _sign.JS.OnClick -= Sign_OnSubmit;
                    _sign.Dispose();
                    _sign = null;
                }

                if (_signature != null)
                {
                    _signature.Dispose();
                    _signature = null;
                }

                base.Dispose();
            }
        }

        /// <summary>
        /// Public so that OzGPC_RSAVerify can reuse it as the start of its own title text.
        /// </summary>
        public const string RSA_Sign_desc = "Digital signatures can be used to verify the integrity of data.\r\n" +
                "                                                It also proves identity information about the signer as well as the exact time of the signature.\r\n" +
                "                                                A digital signature can be verified by using the RSA public key. Unlike the private keys,\r\n" +
                "                                                the public keys cannot be used for signing contents.";
    }
}
