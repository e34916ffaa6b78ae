/*
 * Builds a panel that encrypts and decrypts files with an RSA key pair through the static file
 * methods of OzRSAEncrypt. The constructor places the two key areas side by side, then an encrypt
 * section and a decrypt section, each with an input path, an output path, a button, a progress bar
 * and a status label. A click disables its button, captures the relevant key and starts a
 * background task. That task calls the file method and feeds its progress callback into the
 * section's progress bar. When the call returns, the task writes a success or failure message and
 * re-enables the button, so a section's button stays disabled while its job runs.
 */
using Ozeki.Crypto;

namespace Ozeki;

public class OzGPC_RSA_AES_FileEncrypt : OzGPC_List
{
    private OzGPC_TextArea _rSAPublickey;
    private OzGPC_TextArea _rSAPrivatekey;

    private OzGPC_TextArea _encryptInputFilePath;
    private OzGPC_TextArea _encryptOutputFilePath;
    private OzGPC_TextArea _decryptInputFilePath;
    private OzGPC_TextArea _decryptOutputFilePath;

    private OzGPC_Label _enc_status;
    private OzGPC_Label _dec_status;

    private OzGPC_Label _rSAParameters;
    private OzGPC_Submit _encryptBtn;
    private OzGPC_Submit _decryptBtn;

    private OzGPC_Progress _decProgress;
    private OzGPC_Progress _encProgress;

    private OzRSAEncrypt? _rSACrypto;

    public OzGPC_RSA_AES_FileEncrypt()
    {
        this.ItemDistance = "10px";
        this.CSS.Box.Padding = "10px";
        this.CSSUpdate();
        OzGPC_SectionTitle title = new OzGPC_SectionTitle("RSA+AES File Encryption / Decryption",
        @"AES is a symmetric-key algorithm, meaning the same key is used for both encrypting and decrypting data, for example a file.
                                                Below you can select the file you wish to encrypt. The RSA public key encrypts the AES symmetric key which encrypts the file
                                                and is stored in the encrypted file. In the other direction the RSA private key is used for decrypting the AES symmetric key
                                                which decrypts the file.");
        this.Add(title);

        this.Add_SubTitle("RSA keys");
        OzGPC_List RsaKeys = new OzGPC_List { Orientation = OzListItemType.Horizontal };
        
        _rSAPublickey = new OzGPC_TextArea("publicKey", "", "", 5, 80);
        RsaKeys.Add_GPCWithHeader("RSA public key", _rSAPublickey);
        
        _rSAPrivatekey = new OzGPC_TextArea("privateKey", "", "", 5, 80);
        RsaKeys.Add_GPCWithHeader("RSA private key", _rSAPrivatekey);
        
        this.Add(RsaKeys);

        OzGPC_List root = new OzGPC_List{ Orientation = OzListItemType.Vertical };
        this.Add(root);

        OzGPC_List encFile = new OzGPC_List();
        root.Add_SubTitledGPC("Encrypt file", encFile);

        // The path boxes have empty names; the handlers read their Value properties directly
        // instead of looking them up in RequestParameters.
        _encryptInputFilePath = new OzGPC_TextArea("", "", "", 1, 100);
        encFile.Add_GPCWithHeader("Input file path", _encryptInputFilePath);

        _encryptOutputFilePath = new OzGPC_TextArea("", "", "", 1, 100);
        encFile.Add_GPCWithHeader("Output file path", _encryptOutputFilePath);

        _encryptBtn = new OzGPC_Submit("Encrypt file");
        encFile.Add(_encryptBtn);

        // The handlers set this bar to the callback proportion times 100, truncated, so it stays
        // within 0 to 100 as long as the proportion stays within 0 to 1.
        _encProgress = new OzGPC_Progress(100);
        encFile.Add_LabeledGPC("Progress", _encProgress);

        _enc_status = new OzGPC_Label();
        encFile.Add_LabeledGPC("Status", _enc_status);

        _encryptBtn.JS.OnClick += Encrypt_OnClick;

        OzGPC_List decFile = new OzGPC_List();
        root.Add_SubTitledGPC("Decrypt file", decFile);

        _decryptInputFilePath = new OzGPC_TextArea("", "", "", 1, 100);
        decFile.Add_GPCWithHeader("Input file path", _decryptInputFilePath);

        _decryptOutputFilePath = new OzGPC_TextArea("", "", "", 1, 100);
        decFile.Add_GPCWithHeader("Output file path", _decryptOutputFilePath);

        // buttons
        _decryptBtn = new OzGPC_Submit("Decrypt file");
        decFile.Add(_decryptBtn);

        //feedbacks
        _decProgress = new OzGPC_Progress(100);
        decFile.Add_LabeledGPC("Progress", _decProgress);

        _dec_status = new OzGPC_Label();
        decFile.Add_LabeledGPC("Status", _dec_status);

        _decryptBtn.JS.OnClick += Decrypt_OnClick;
    }

    void Decrypt_OnClick(object? sender, OzAjaxUpdateArgs e)
    {
        // The button is disabled and refreshed on the request thread before the task starts, so
        // the page shows it disabled as soon as the click is handled.
        _decryptBtn.Enabled = false;
        _decryptBtn.Refresh();

        // The key is read when the click is handled, while the two file paths are read later,
        // inside the task, when DecryptFile is called.
        string privKey = _rSAPrivatekey.Value;

        // Creating the Task and then calling Start runs the body on the thread pool, so this
        // handler returns without waiting for the file; every later update reaches the page
        // through Refresh calls made from that worker.
        Task task = new Task(()=>
        {
            _dec_status.Text = "Decrypting...";
            _dec_status.Refresh();
            bool success = OzRSAEncrypt.DecryptFile(privKey, _decryptInputFilePath.Value, _decryptOutputFilePath.Value,
            (progress, size, proportion) =>
            {
                // The third callback argument is a fraction: 0.257, for example, becomes 25.7, and
                // the int cast truncates it to 25. The first two arguments are not used.
                _decProgress.Progress = (int)(proportion * 100.0);
                _decProgress.Refresh();
            });
            // Only the boolean returned by DecryptFile chooses the message; no further detail is
            // shown.
            _dec_status.Text = success ? "Successful decryption." : "Decryption failed.";
            _dec_status.Refresh();
            // The button is re-enabled last, after the status is written, so it becomes usable
            // again only once the result is visible.
            _decryptBtn.Enabled = true;
            _decryptBtn.Refresh();
        });
        task.Start();
    }

    void Encrypt_OnClick(object? sender, OzAjaxUpdateArgs e)
    {
        _encryptBtn.Enabled = false;
        _encryptBtn.Refresh();

        // Follows the same flow as decryption, using the public key and the controls of the
        // encryption section.
        string publicKey = _rSAPublickey.Value;

        Task task = new Task(() =>
        {
            _enc_status.Text = "Encrypting...";
            _enc_status.Refresh();
            bool success = OzRSAEncrypt.EncryptFile(
                publicKey,
                _encryptInputFilePath.Value,
                _encryptOutputFilePath.Value,
                (progress, size, proportion) =>
                {
                    _encProgress.Progress = (int)(proportion * 100.0);
                    _encProgress.Refresh();
                });
            _enc_status.Text = success ? "Successful encryption." : "Encryption failed.";
            _enc_status.Refresh();
            _encryptBtn.Enabled = true;
            _encryptBtn.Refresh();
        });
        task.Start();
    }
    

    public override void Dispose()
    {
        if (IsDisposed) { return; }
        lock (SYNC)
        {
            if (IsDisposed) { return; }
            if (_encryptBtn != null)
            {
                // The JS object is checked for null before the handler is detached.
                if ( _encryptBtn.JS != null) {_encryptBtn.JS.OnClick -= Encrypt_OnClick;}
                _encryptBtn.Dispose();
                _encryptBtn = null;
            }

            if (_decryptBtn != null)
            {
                if (_decryptBtn.JS != null) {_decryptBtn.JS.OnClick -= Decrypt_OnClick; }
                _decryptBtn.Dispose();
                _decryptBtn = null;
            }

            // Each field is set to null after disposal, so together with the null checks every
            // control is released only once.
            if (_decProgress != null) { _decProgress.Dispose(); _decProgress = null; }
            if (_decryptInputFilePath != null) { _decryptInputFilePath.Dispose(); _decryptInputFilePath = null; }
            if (_decryptOutputFilePath != null) { _decryptOutputFilePath.Dispose(); _decryptOutputFilePath = null; }
            if (_dec_status != null) { _dec_status.Dispose(); _dec_status = null; }
            if (_encProgress != null) { _encProgress.Dispose(); _encProgress = null; }
            if (_encryptInputFilePath != null) { _encryptInputFilePath.Dispose(); _encryptInputFilePath = null; }
            if (_encryptOutputFilePath != null) { _encryptOutputFilePath.Dispose(); _encryptOutputFilePath = null; }
            if (_enc_status != null) { _enc_status.Dispose(); _enc_status = null; }

            if (_rSAParameters != null) { _rSAParameters.Dispose(); _rSAParameters = null; }
            if (_rSAPrivatekey != null) { _rSAPrivatekey.Dispose(); _rSAPrivatekey = null; }
            if (_rSAPublickey != null) { _rSAPublickey.Dispose(); _rSAPublickey = null; }
            

            
            base.Dispose();
        }

    }

}
