/*
 * Builds a form for checking an RSA signature: the user pastes a public key, the text and the
 * signature, then clicks Verify. Verify_OnSubmit reads those three posted fields and verifies the
 * pair with SHA384WithRSAEncryption through OzRSASign. It then writes "Verified" or "Not OK" into
 * a result label and refreshes it. Dispose removes the click handler and releases the button and
 * label before the base list.
 */
namespace Ozeki
{
    /// <summary>
    /// OzAnywhereControls GPC which lets the user verify an RSA signature using the public key.
    /// </summary>
    public class OzGPC_RSAVerify : OzGPC_List
    {
        /// <summary>
        /// Only the button and the result label are fields; the three text areas are read back from
        /// the request parameters by name.
        /// </summary>
        OzGPC_Submit verify;
        OzGPC_Label _verificationResult;

        /// <summary>
        /// Creats a RSA verification GPC.
        /// </summary>
        public OzGPC_RSAVerify():base()
        {
            this.CSS.Box.Padding = "10px";
            this.CSSUpdate();

            // The description starts with OzGPC_RSASign.RSA_Sign_desc, so editing that constant
            // changes both pages.
            OzGPC_SectionTitle title = new OzGPC_SectionTitle("RSA verify content", OzGPC_RSASign.RSA_Sign_desc +
                " Below you can test content verification. Please paste the public key,\r\n                                                " +
                "                        the text and the signature and click 'Verify' to verify the content-signature pair.");
            Add(title);

            this.Add_FormOpen();

            OzGPC_Table table = new OzGPC_Table();

            OzGPC_TextArea tbPublicKey = new OzGPC_TextArea("RSAPublicKey", "", "", 5, 80);
            table.AddItem_LabeledGPC("RSA public key", tbPublicKey);
            table.AddRow();

            OzGPC_TextArea tbTextToVerify = new OzGPC_TextArea("TextToVerify", "Hello world", "", 10, 80);
            table.AddItem_LabeledGPC("Text to verify", tbTextToVerify);
            table.AddRow();

            // "RSASignatureForVerification" must match the key read in Verify_OnSubmit. It differs
            // from "RSASignature" used by the signing form.
            OzGPC_TextArea tbSigntaure = new OzGPC_TextArea("RSASignatureForVerification", "", "", 5, 80);
            table.AddItem_LabeledGPC("RSA signature", tbSigntaure);
            table.AddRow();

            verify = new OzGPC_Submit("Verify");
            verify.JS.OnClick += Verify_OnSubmit;
            table.AddItem_LabeledGPC("", verify);
            table.AddRow();

            // Starts as "Not yet checked" and is overwritten on every verification.
            _verificationResult = new OzGPC_Label("Not yet checked");
            table.AddItem_LabeledGPC("Result", _verificationResult);
            table.AddRow();

            Add(table);

            this.Add_FormClose();
        }

        private void Verify_OnSubmit(object sender, OzAjaxUpdateArgs e)
        {
            string textContent = e.RequestParameters["TextToVerify"];
            string publicKey = e.RequestParameters["RSAPublicKey"];
            string signature = e.RequestParameters["RSASignatureForVerification"];

            // No private key is given; the keys are built from the public key with a size of 2048,
            // since checking a signature needs only the public part.
            OzRSASign verification = new OzRSASign(new OzRSAKeys(null, publicKey, 2048));
            // Any false result from Verify, whatever its cause, is shown the same way as "Not OK".
            if(verification.Verify(textContent, signature, "SHA384WithRSAEncryption"))
            {
                _verificationResult.Text = "Verified";
            } else
            {
                _verificationResult.Text = "Not OK";
            }
            _verificationResult.Refresh();
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            // Same double check as in the signing GPC, so concurrent calls release the controls
            // once.
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                if (verify != null)
                {
                    verify.JS.OnClick -= Verify_OnSubmit;
                    verify.Dispose();
                    verify = null;
                }

                if (_verificationResult != null)
                {
                    _verificationResult.Dispose();
                    _verificationResult = null;
                }

                base.Dispose();
            }
        }
    }
}
