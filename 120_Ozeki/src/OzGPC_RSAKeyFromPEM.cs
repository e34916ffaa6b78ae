/*
 * Provides an event-argument type that carries PEM text with its password, and a form panel that
 * turns a pasted PEM block and password into an RSA key pair shown in two text areas. The
 * constructor stacks the password, the PEM input, the import button and the two output areas as
 * labeled rows of one table inside a form. On click, the handler reads the posted PEM and password
 * by field name and asks OzRSAKeys to parse them. It fills both outputs only when a key pair comes
 * back.
 */
using Ozeki.Crypto;

namespace Ozeki;

public class PEMCreatedArgs : EventArgs
{
    public string PEM { get; set; }
    public string Password {  get; set; }
    public PEMCreatedArgs(string pem, string pass) { PEM = pem; Password = pass; }
}

public class OzGPC_RSAKeyFromPEM : OzGPC_List
{
    private OzGPC_TextArea _pemFormat; //importált
    private OzGPC_TextBox _textBox;
    private OzGPC_Submit rsa2PemButton;

    /// <summary>
    /// Public, so other code can read these key areas or place them elsewhere; they post under the
    /// names RSAPublicKey and RSAPrivateKey.
    /// </summary>
    public OzGPC_TextArea RsaPublicKey { get; set; }
    public OzGPC_TextArea RsaPrivateKey { get; set; }

    public OzGPC_RSAKeyFromPEM()
    {
        this.CSS.Box.Padding = "10px";
        this.CSSUpdate();

        OzGPC_SectionTitle title = new OzGPC_SectionTitle("Read data from PEM", @"PEM is a file format for storing and sending cryptography keys, certificates, and other data. Please provide a text in PEM format and the corresponding PEM password,
                                                                                        so you can get the RSA key pair.");
        this.Add(title);

        this.Add_FormOpen();

        OzGPC_Table table = new OzGPC_Table();

        _textBox = new OzGPC_TextBox("pass", "", "");
        table.AddItem_LabeledGPC("Password", _textBox);
        table.AddRow();

        _pemFormat = new OzGPC_TextArea("pemFormat", "", "", 5, 80);
        table.AddItem_LabeledGPC("PEM format", _pemFormat);
        table.AddRow();

        rsa2PemButton = new OzGPC_Submit("Import PEM format");
        rsa2PemButton.JS.OnClick += ConvertFromPEM;
        table.AddItem_LabeledGPC("", rsa2PemButton);
        table.AddRow();

        RsaPublicKey = new OzGPC_TextArea("RSAPublicKey", "", "", 5, 80);
        table.AddItem_LabeledGPC("RSA public key", RsaPublicKey);
        table.AddRow();

        RsaPrivateKey = new OzGPC_TextArea("RSAPrivateKey", "", "", 5, 80);
        table.AddItem_LabeledGPC("RSA private key", RsaPrivateKey);
        table.AddRow();

        this.Add(table);
        this.Add_FormClose();
    }

    private void ConvertFromPEM(object? sender, OzAjaxUpdateArgs e)
    {
        // The lookup keys pemFormat and pass are the names given to the inputs in the constructor.
        string _pemString = e.RequestParameters["pemFormat"];
        string pass = e.RequestParameters["pass"];
        OzRSAKeys keys2 = OzRSAKeys.CreateFromPEM( _pemString, pass );
        // A null result leaves both output areas showing their previous contents, and no message
        // is written.
        if (keys2 !=null)
        {
            RsaPublicKey.Value = keys2.PublicKey; 
            RsaPublicKey.Refresh();
            RsaPrivateKey.Value = keys2.PrivateKey; 
            RsaPrivateKey.Refresh();
        }

    }

    public override void Dispose()
    {
        if (IsDisposed) { return; }
        lock (SYNC)
        {
            if (IsDisposed) { return; }
            if (rsa2PemButton != null)
            {
                // The handler is detached before disposal, so the button keeps no reference to
                // this panel's method.
                rsa2PemButton.JS.OnClick -= ConvertFromPEM;
                rsa2PemButton.Dispose();
                rsa2PemButton = null;
            }

            
            base.Dispose();
        }

    }
}
