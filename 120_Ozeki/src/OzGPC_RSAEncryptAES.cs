/*
 * Builds a web form panel where a user encrypts text with an RSA public key and decrypts it with
 * the matching private key, and the results come back into the page through Ajax refreshes. The
 * constructor lays out one form as a horizontal row of three columns: public key and plaintext on
 * the left, the two submit buttons in the middle, and private key and ciphertext on the right,
 * followed by a label for key parameters. Each click handler reads the posted values by the names
 * given to the text areas, runs the cryptographic call and refreshes the text area in the opposite
 * column. Encryption fills the ciphertext box and decryption fills the plaintext box, so a round
 * trip can be tried without copying text by hand. Dispose detaches both handlers and releases the
 * controls once.
 */
using System.Text;
using Ozeki.Crypto;

namespace Ozeki;

public class OzGPC_RSAEncryptAES : OzGPC_List
{
    private OzGPC_TextArea _rSAPublickey;
    private OzGPC_TextArea _rSAPrivatekey;

    private OzGPC_TextArea _textEncrypt;
    private OzGPC_TextArea _textDecrypt;

    private OzGPC_Label _rSAParameters;
    /// <summary>
    /// Replaced on every decrypt click with a new instance built from the key posted in that
    /// request.
    /// </summary>
    private OzRSAEncrypt _rSACrypto = null;

    private OzGPC_Submit _encryptButt;
    private OzGPC_Submit _decryptButt;

    public OzGPC_RSAEncryptAES()
    {
        this.ItemDistance = "10px";
        this.CSS.Box.Padding = "10px";
        this.CSSUpdate();
        OzGPC_SectionTitle title = new OzGPC_SectionTitle("RSA AES Encryption / Decryption",
            @"RSA is one of the first practical public-key cryptosystems
                                                                    and is widely used for secure data transmission.
                                                                    In such a cryptosystem, the encryption key is public and different from the decryption key
                                                                    which is kept secret (private). For example you can encrypt a text with the RSA public key
                    and decrypt it with the corresponding private key. You can try it below.");
        this.Add(title);
    
        // The controls added between Add_FormOpen and Add_FormClose include every text area whose
        // name the handlers look up in RequestParameters.
        this.Add_FormOpen();
        _rSAPublickey = new OzGPC_TextArea("publicKey", "", "", 5, 80);
        _rSAPrivatekey = new OzGPC_TextArea("privateKey", "", "", 5, 80);

        OzGPC_List min = new OzGPC_List();
        min.Orientation = OzListItemType.Horizontal;

        OzGPC_List LeftDown = new OzGPC_List();
        LeftDown.Add(new OzGPC_Label("RSA public key"));
        LeftDown.Add(_rSAPublickey);
        LeftDown.Add(new OzGPC_Label("Text to encrypt"));
        _textEncrypt = new OzGPC_TextArea("textEncrypt", "", "", 6, 35, 340, true);
        LeftDown.Add(_textEncrypt);
        min.Add(LeftDown);

       
        OzGPC_List Block = new OzGPC_List();
        Block.CSS.Box.JustifyContent = BoxJustifyContent.Center;
        Block.CSS.Box.MarginBottom = "24px";
        Block.CSSUpdate();

        _encryptButt = new OzGPC_Submit("Encrypt ->");
        _encryptButt.JS.OnClick += EncryptButt_OnSubmit;
        Block.Add(_encryptButt);

        _decryptButt = new OzGPC_Submit("<- Decrypt");
        _decryptButt.JS.OnClick += DecryptButt_OnSubmit;
        Block.Add(_decryptButt);
        min.Add(Block);

        OzGPC_List LeftUp = new OzGPC_List();
        LeftUp.Add(new OzGPC_Label("RSA private key"));
        LeftUp.Add(_rSAPrivatekey);
        LeftUp.Add(new OzGPC_Label("Encrypted text"));
        _textDecrypt = new OzGPC_TextArea("textDecrypt", "", "", 6, 35, 340, true);
        LeftUp.Add(_textDecrypt);
        min.Add(LeftUp);

        this.Add(min);

        _rSAParameters = new OzGPC_Label();
        this.Add(_rSAParameters);

        

        this.Add_FormClose();
    }

    private void EncryptButt_OnSubmit(object? sender, OzAjaxUpdateArgs e)
    {
        // The keys publicKey and textEncrypt must match the names given to the text areas in the
        // constructor; renaming only one side breaks the lookup.
        string publicKey = e.RequestParameters["publicKey"];
        string oriText = e.RequestParameters["textEncrypt"];
        // EncryptLarge is static and takes the key text directly, so no key object is kept here;
        // the plaintext is encoded as UTF-8, and DecryptLarge below uses the same encoding on the
        // way back.
        string EncText = OzRSAEncrypt.EncryptLarge(publicKey, oriText, Encoding.UTF8);
        _textDecrypt.Value = EncText;
        _textDecrypt.Refresh();

    }

    private void DecryptButt_OnSubmit(object? sender, OzAjaxUpdateArgs e)
    {
        // Only the private key text is supplied; the second constructor argument is null.
        OzRSAKeys ozRSAKeys = new OzRSAKeys(e.RequestParameters["privateKey"], null);
        _rSACrypto = new OzRSAEncrypt(ozRSAKeys);
        string encText = e.RequestParameters["textDecrypt"];
        string DecText = _rSACrypto.DecryptLarge(encText, Encoding.UTF8);
        _textEncrypt.Value = DecText;
        _textEncrypt.Refresh();
        // The label shows the string form of the parameters taken from the same key object that
        // was used for decryption.
        _rSAParameters.Text = ozRSAKeys.ToRSAParameters().ToString();
        _rSAParameters.Refresh();
    }





    public override void Dispose()
    {
        // IsDisposed is checked before the SYNC lock and again inside it, so two concurrent calls
        // cannot both run the teardown.
        if (IsDisposed) { return; }
        lock (SYNC)
        {
            if (IsDisposed) { return; }
            if (_encryptButt != null)
            {
                // The handler is detached before the button is disposed, so the button keeps no
                // reference to this panel's method.
                _encryptButt.JS.OnClick -= EncryptButt_OnSubmit;
                _encryptButt.Dispose();
                _encryptButt = null;
            }
            if (_decryptButt != null)
            {
                _decryptButt.JS.OnClick -= DecryptButt_OnSubmit;
                _decryptButt.Dispose();
                _decryptButt = null;
            }
            if (_textEncrypt != null) { _textEncrypt.Dispose(); _textEncrypt = null; }
            if (_textDecrypt != null) { _textDecrypt.Dispose(); _textDecrypt = null; }
            if (_rSAParameters != null) { _rSAParameters.Dispose(); _rSAParameters = null; }
            if (_rSAPrivatekey != null) { _rSAPrivatekey.Dispose(); _rSAPrivatekey = null; }
            if (_rSAPublickey != null) { _rSAPublickey.Dispose(); _rSAPublickey = null; }
            base.Dispose();
        }
    }
}
