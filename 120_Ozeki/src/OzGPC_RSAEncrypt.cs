/*
 * Builds an RSA demo panel inside a form: a public key and plaintext column, a column with Encrypt
 * and Decrypt buttons, and a private key and ciphertext column, with a label underneath. Each
 * button click runs an AJAX handler that reads the posted text areas by their field names, builds
 * a fresh key pair and cipher object, and writes the result into the opposite text area.
 * Decrypting also fills the label with the key parameters. Dispose detaches both click handlers
 * and disposes every stored control under the SYNC lock before calling the base class.
 */
using System;
using Ozeki.Security;

namespace Ozeki
{
    /// <summary>
    /// A simple example that demonstrates the use of RSA encryption focusing on the implementation of the encryption and decryption functionalities.
    /// </summary>
    public class

        OzGPC_RSAEncrypt : OzGPC_List
    {
        private OzGPC_TextArea? _rSAPublickey;
        private OzGPC_TextArea? _rSAPrivatekey;
        private OzGPC_TextArea? _textEncrypt;
        private OzGPC_TextArea? _textDecrypt;
        private OzGPC_Label? _rSAParameters;
        /// <summary>
        /// Replaced on every click, so nothing from an earlier request is reused; it is never
        /// disposed here.
        /// </summary>
        private OzRSAEncrypt? _rSACrypto;
        private OzGPC_Submit? _encryptButt;
        private OzGPC_Submit? _decryptButt;

        /// <summary>
        /// Creates a new OzGPC_RSAEncrypt object.
        /// </summary>
        public OzGPC_RSAEncrypt()
        {
            ItemDistance       = "10px";
            CSS.Box.Padding    = "10px";
            // Applies the item distance and padding set just above; the buttons panel below uses
            // the same set-then-CSSUpdate order.
            CSSUpdate();

            var title = new OzGPC_SectionTitle("RSA Encryption / Decryption",
                                               "RSA\u00A0is one of the first practical\u00A0public-key cryptosystems\r\n" +
                                               "                                                                    and is widely used for secure data transmission.\r\n" +
                                               "                                                                    In such a\u00A0cryptosystem, the\u00A0encryption key\u00A0is public and different from the\u00A0decryption key\r\n" +
                                               "                                                                    which is kept secret (private). For example you can encrypt a text with the RSA public key\r\n" +
                                               "                                                                                            and decrypt it with the corresponding private key. You can try it below.");
            Add(title);

            // The text areas added between this call and Add_FormClose are the ones the handlers
            // read back by name from RequestParameters.
            this.Add_FormOpen();
            // The first argument is the field name the handlers look up, so "publicKey" and
            // "privateKey" must match the strings used in both handlers.
            _rSAPublickey  = new OzGPC_TextArea("publicKey", "", "", 5, 80);
            _rSAPrivatekey = new OzGPC_TextArea("privateKey", "", "", 5, 80);

            // Outer row: keys+text column | buttons column | keys+text column
            var publicList = new OzGPC_List { Orientation = OzListItemType.Horizontal };

            var leftPanel = new OzGPC_List();
            leftPanel.Add(new OzGPC_Label("RSA public key"));
            leftPanel.Add(_rSAPublickey);
            leftPanel.Add(new OzGPC_Label("Text to encrypt"));
            _textEncrypt = new OzGPC_TextArea("textEncrypt", "", "", 6, 35, 340, true);
            leftPanel.Add(_textEncrypt);
            publicList.Add(leftPanel);

            var buttonsPanel = new OzGPC_List();
            buttonsPanel.CSS.Box.JustifyContent = BoxJustifyContent.Center;
            buttonsPanel.CSS.Box.MarginBottom   = "24px";
            buttonsPanel.CSSUpdate();
            _encryptButt = new OzGPC_Submit("Encrypt ->");
            // Both handlers are attached here and detached again in Dispose before the buttons are
            // disposed.
            _encryptButt.JS.OnClick += EncryptButt_OnSubmit;
            buttonsPanel.Add(_encryptButt);
            _decryptButt = new OzGPC_Submit("<- Decrypt");
            _decryptButt.JS.OnClick += DecryptButt_OnSubmit;
            buttonsPanel.Add(_decryptButt);
            publicList.Add(buttonsPanel);

            var rightPanel = new OzGPC_List();
            rightPanel.Add(new OzGPC_Label("RSA private key"));
            rightPanel.Add(_rSAPrivatekey);
            rightPanel.Add(new OzGPC_Label("Encrypted text"));
            _textDecrypt = new OzGPC_TextArea("textDecrypt", "", "", 6, 35, 340, true);
            rightPanel.Add(_textDecrypt);
            publicList.Add(rightPanel);

            Add(publicList);

            // Starts empty and is filled only by the decrypt handler.
            _rSAParameters = new OzGPC_Label();
            Add(_rSAParameters);
            this.Add_FormClose();
        }

        /// <summary>
        /// Decrypts the message given in the textbox "Encrypted text". The result is shown in the "Text to encrypt" textbox and the RSA parameters of the keys are shown below.
        /// </summary>
        /// <param name="sender">A reference to the object raising the event.</param>
        /// <param name="e">Arguments including the POST data for the AJAX call.</param>
        private void
            DecryptButt_OnSubmit(object? sender, OzAjaxUpdateArgs e)
        {
            var publickey = "";
            var privateKey = "";
            var textToDecryptB64 = "";
            publickey     = e.RequestParameters["publicKey"];
            privateKey    = e.RequestParameters["privateKey"];
            // Argument order is private key, then public key, then the 2048 size, the opposite of
            // the order the values were read.
            OzRSAKeys keys = new OzRSAKeys(privateKey, publickey, 2048);
            _rSACrypto = new OzRSAEncrypt(keys);
            textToDecryptB64 = e.RequestParameters["textDecrypt"];
            // The right text area holds whatever Encrypt produced, so pressing Encrypt and then
            // Decrypt with a matching private key feeds Encrypt's output straight back into
            // Decrypt.
            var decryptResult = _rSACrypto!.Decrypt(textToDecryptB64);
            // The plaintext goes into the left text area, and Refresh is called after each
            // control's value or text changes.
            _textEncrypt!.Value = decryptResult;
            _textEncrypt.Refresh();
            // Shows the parameters of the key pair built from the posted keys.
            _rSAParameters!.Text = keys.ToRSAParameters().ToString();
            _rSAParameters.Refresh();
        }

        /// <summary>
        /// Encrypts the text from "Text to encrypt" with the posted public key and shows the result
        /// in "Encrypted text"; the private key field is not read.
        /// </summary>
        private void
            EncryptButt_OnSubmit(object? sender, OzAjaxUpdateArgs e)
        {
            var publickey       = "";
            var privateKey      = "";
            var textToDecrypt   = "";

            publickey = e.RequestParameters["publicKey"];

            // The private key stays an empty string because this path reads only the public key
            // field.
            _rSACrypto = new OzRSAEncrypt(new OzRSAKeys(privateKey, publickey, 2048));

            textToDecrypt = e.RequestParameters["textEncrypt"];

            var encryptResult = _rSACrypto!.Encrypt(textToDecrypt);

            // The output lands in the "Encrypted text" area, whose field name "textDecrypt" is
            // what the decrypt handler reads.
            _textDecrypt!.Value = encryptResult;
            _textDecrypt.Refresh();
        }

        /// <summary>
        /// Disposes the object and frees resources for the GC.
        /// </summary>
        public override void
            Dispose()
        {
            // Checked once without the lock so that repeat calls return cheaply, then again inside
            // the lock in case another thread finished disposing while this one waited.
            if(IsDisposed)
                return;
            lock(SYNC)
            {
                if(IsDisposed)
                    return;
                // The handler is detached before the button is disposed, and the field is set to
                // null so that any later Dispose path skips it.
                if(this._encryptButt != null)
                {
                    this._encryptButt.JS.OnClick -= this.EncryptButt_OnSubmit;
                    this._encryptButt.Dispose();
                    this._encryptButt = null;
                }
                if(this._decryptButt != null)
                {
                    this._decryptButt.JS.OnClick -= this.DecryptButt_OnSubmit;
                    this._decryptButt.Dispose();
                    this._decryptButt = null;
                }
                if(this._textEncrypt != null)
                {
                    this._textEncrypt.Dispose();
                    this._textEncrypt = null;
                }
                if(this._textDecrypt != null)
                {
                    this._textDecrypt.Dispose();
                    this._textDecrypt = null;
                }
                if(this._rSAParameters != null)
                {
                    this._rSAParameters.Dispose();
                    this._rSAParameters = null;
                }
                if(this._rSAPrivatekey != null)
                {
                    this._rSAPrivatekey.Dispose();
                    this._rSAPrivatekey = null;
                }
                if(this._rSAPublickey != null)
                {
                    this._rSAPublickey.Dispose();
                    this._rSAPublickey = null;
                }
                // Runs last and still inside the lock, after this class's own controls have been
                // released.
                base.Dispose();
            }
        }
    }
}
