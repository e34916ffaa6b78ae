/*
 * Turns an uploaded PEM certificate and RSA private key into a password-protected PKCS#12 (.pfx)
 * file and offers it for download. Each upload event stores the full path of its file under
 * ZenbeNex.DataDir and then tries to enable the Convert button. The button turns on only once both
 * paths are set. The click handler calls convertToPFX, which reads the key and certificate with
 * BouncyCastle and writes the .pfx under DataDir/Security/CertificateConvert. The handler then
 * maps that file to a URL, registers it as static content and reveals the download link. Dispose
 * unhooks the event handlers before releasing the child components.
 */
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System;
using System.IO;
using System.Security.Cryptography;

namespace Ozeki
{
    public class OzGPC_CertificateConvert : OzGPC_List
    {
        /// <summary>
        /// Full paths of the uploaded files. Each stays null until its upload event fires, and both
        /// must be set before conversion can run.
        /// </summary>
        private string _pathCert = null;
        private string _pathKey = null;

        private OzGPC_UploaderWithExtension _uploaderCert = null;
        private OzGPC_UploaderWithExtension _uploaderKey = null;
        private OzGPC_TextBox _inputPfxPassword = null;
        private OzGPC_Button _btnConvert = null;

        /// <summary>
        /// Link kept hidden until a conversion succeeds, then pointed at the registered .pfx URL.
        /// </summary>
        private OzGPC_Hyperlink _lblDownload = null;

        public OzGPC_CertificateConvert()
        {
            // Fixed 340px width with 3px spacing between items gives a compact form.
            ItemDistance = "3px";

            CSS.Box.Width = "340px";
            CSS.Box.Margin = "10px";
            CSSUpdate();

            initIntroductionLabel();
            initCertUploader();
            initKeyUploader();
            initPfxPasswordInput();
            initConvertBtn();
            initDownloadLbl();
        }

        private void initIntroductionLabel()
        {
            OzGPC_SectionTitle generateCSR_Menu_Label = new OzGPC_SectionTitle("SSL Certificate Converter", "This tool allows you to convert an SSL certificate (.crt) and a private key (.key) file into a password protected .pfx");
            generateCSR_Menu_Label.CSS.Box.MarginBottom = "20px";
            generateCSR_Menu_Label.CSSUpdate();

            Add(generateCSR_Menu_Label);
        }

        private void initCertUploader()
        {
            Add(createLabel("Certificate (.crt):"));

            _uploaderCert = new OzGPC_UploaderWithExtension(".crt");
            _uploaderCert.OnFileUploaded += UploaderCert_OnFileUploaded;
            Add(_uploaderCert);
        }

        private void UploaderCert_OnFileUploaded(object sender, EventArgs e)
        {
            // Ignores events not raised by an uploader. Path.Combine returns FilePath unchanged if
            // it is already rooted, otherwise it resolves it under DataDir.
            if (!(sender is OzGPC_UploaderWithExtension uploader))
            {
                return;
            }

            _pathCert = Path.Combine(ZenbeNex.DataDir, uploader.FilePath);
            enableConvertBtnIfFilesUploaded();
        }

        private void initKeyUploader()
        {
            Add(createLabel("Private key (.key):"));

            _uploaderKey = new OzGPC_UploaderWithExtension(".key");
            _uploaderKey.OnFileUploaded += UploaderKey_OnFileUploaded;
            Add(_uploaderKey);
        }

        /// <summary>
        /// Same handling as the certificate uploader, but it fills the key path.
        /// </summary>
        private void UploaderKey_OnFileUploaded(object sender, EventArgs e)
        {
            if (!(sender is OzGPC_UploaderWithExtension uploader))
            {
                return;
            }

            _pathKey = Path.Combine(ZenbeNex.DataDir, uploader.FilePath);
            enableConvertBtnIfFilesUploaded();
        }

        private void initPfxPasswordInput()
        {
            Add(createLabel("Password (for the created .pfx):"));

            _inputPfxPassword = new OzGPC_TextBox();
            _inputPfxPassword.CSS.Box.Width = "100%";
            _inputPfxPassword.CSSUpdate();
            Add(_inputPfxPassword);
        }

        private void initConvertBtn()
        {
            _btnConvert = new OzGPC_Button("Convert to .PFX");
            // The button starts disabled; enableConvertBtnIfFilesUploaded switches it on once both
            // uploads have arrived.
            _btnConvert.Enabled = false;
            _btnConvert.JS.OnClick += BtnConvert_OnClick;
            Add(_btnConvert);
        }

        /// <summary>
        /// Returns silently if the link is gone, a path is missing or convertToPFX gives null. No
        /// message is shown to the user in these cases.
        /// </summary>
        private void BtnConvert_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (_lblDownload == null || _lblDownload.IsDisposed)
            {
                return;
            }

            if (string.IsNullOrEmpty(_pathCert) || string.IsNullOrEmpty(_pathKey))
            {
                return;
            }

            string resultPath = convertToPFX(_pathCert, _pathKey);
            if (string.IsNullOrEmpty(resultPath))
            {
                return;
            }

            // Turns the file path into a site-relative URL. With DataDir C:\Data and result
            // C:\Data\Security\CertificateConvert\site.pfx, removing the prefix leaves
            // \Security\CertificateConvert\site.pfx. Trimming and swapping separators gives
            // Security/CertificateConvert/site.pfx, and the added slash makes
            // /Security/CertificateConvert/site.pfx.
            string href = resultPath;
            if (href.StartsWith(ZenbeNex.DataDir))
            {
                href = href.Remove(0, ZenbeNex.DataDir.Length);
            }

            href = href.TrimStart(Path.DirectorySeparatorChar);
            href = href.Replace(Path.DirectorySeparatorChar, '/');
            href = '/' + href;

            _lblDownload.Href = href;
            // Maps the URL to resultPath in the static content filter so the link's Href can be
            // fetched. This panel is passed along with the mapping.
            OzHttpRequestFilterStaticContent.RegisterContent(href, resultPath, this);
            _lblDownload.Visibility = OzVisibility.Visible;
            _lblDownload.Refresh();
        }

        /// <summary>
        /// Returns early if the button is missing or disposed, already enabled, or a path is still
        /// unset. So Refresh runs only on the single change from disabled to enabled.
        /// </summary>
        private void enableConvertBtnIfFilesUploaded()
        {
            if (_btnConvert == null || _btnConvert.IsDisposed)
            {
                return;
            }

            if (_btnConvert.Enabled == true)
            {
                return;
            }

            if (string.IsNullOrEmpty(_pathCert) || string.IsNullOrEmpty(_pathKey))
            {
                return;
            }

            _btnConvert.Enabled = true;
            _btnConvert.Refresh();
        }

        private void initDownloadLbl()
        {
            _lblDownload = new OzGPC_Hyperlink();
            _lblDownload.Text = "Download .PFX file";
            // Like the HTML download attribute, this makes the browser save the target as a file
            // instead of opening it.
            _lblDownload.Download = true; //https://www.w3schools.com/tags/att_hyperlink_download.asp
            _lblDownload.Visibility = OzVisibility.Hidden;
            Add(_lblDownload);
        }

        #region Cert converter helper functions
        /// <summary>
        /// Returns the path of the written .pfx, or null in any of these cases: a path or file is
        /// missing, the password is empty or whitespace, the key does not come back as RSA private
        /// key parameters, or any exception is thrown along the way.
        /// </summary>
        private string convertToPFX(string certPath, string keyPath)
        {
            try
            {
                if (string.IsNullOrEmpty(certPath) || !File.Exists(certPath))
                {
                    return null;
                }

                if (string.IsNullOrEmpty(keyPath) || !File.Exists(keyPath))
                {
                    return null;
                }

                if (_inputPfxPassword == null || _inputPfxPassword.IsDisposed || string.IsNullOrWhiteSpace(_inputPfxPassword.Value))
                {
                    return null;
                }

                #region ready to convert to PFX
                byte[] certBytes = File.ReadAllBytes(certPath);
                byte[] keyBytes = File.ReadAllBytes(keyPath); //not used

                RsaPrivateCrtKeyParameters rsaKeyParams = null;

                // The key file is parsed as PEM. Only an object that ReadObject returns as
                // RsaPrivateCrtKeyParameters passes the as-cast; anything else leaves null, and
                // the method returns null.
                using (StreamReader sr = File.OpenText(keyPath))
                {
                    PemReader pr = new PemReader(sr);
                    rsaKeyParams = pr.ReadObject() as RsaPrivateCrtKeyParameters;
                }

                if (rsaKeyParams == null)
                {
                    return null;
                }

                RSAParameters rsaParams = DotNetUtilities.ToRSAParameters(rsaKeyParams);

                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.ImportParameters(rsaParams);

                X509Certificate cert = new X509CertificateParser().ReadCertificate(certBytes);
                MemoryStream store = new MemoryStream();

                // Builds an in-memory PKCS#12 store holding one key entry under the alias "key",
                // whose chain is the uploaded certificate. Save then encrypts it with the entered
                // password, using a new SecureRandom.
                Pkcs12Store pkcs12 = new Pkcs12StoreBuilder().Build();
                pkcs12.SetKeyEntry("key", new AsymmetricKeyEntry(rsaKeyParams), new[] { new X509CertificateEntry(cert) });


                pkcs12.Save(store, _inputPfxPassword.Value.ToCharArray(), new SecureRandom());

                byte[] pfxBytes = store.ToArray();
                #endregion



                // The output is named after the certificate file: site.crt becomes site.pfx. A
                // later conversion of a certificate with the same file name overwrites the earlier
                // .pfx.
                string pureFileName = Path.GetFileNameWithoutExtension(certPath);
                string savePfxTo = Path.Combine(ZenbeNex.DataDir, "Security", "CertificateConvert", $"{pureFileName}.pfx");

                ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(savePfxTo));
                File.WriteAllBytes(savePfxTo, pfxBytes);

                return savePfxTo;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Field captions get a 6px top margin so each one stands apart from the control above it.
        /// </summary>
        private OzGPC_Label createLabel(string label)
        {
            OzGPC_Label gpc = new OzGPC_Label(label);
            gpc.CSS.Box.MarginTop = "6px";
            gpc.CSSUpdate();

            return gpc;
        }

        /// <summary>
        /// The IsDisposed test is repeated inside SYNC, so a call that waited on the lock returns
        /// once an earlier call has finished. Each handler is unhooked before its component is
        /// disposed and its field set to null, and base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                if (_uploaderCert != null)
                {
                    _uploaderCert.OnFileUploaded -= UploaderCert_OnFileUploaded;
                    _uploaderCert.Dispose();
                    _uploaderCert = null;
                }

                if (_uploaderKey != null)
                {
                    _uploaderKey.OnFileUploaded -= UploaderKey_OnFileUploaded;
                    _uploaderKey.Dispose();
                    _uploaderKey = null;
                }

                if (_inputPfxPassword != null)
                {
                    _inputPfxPassword.Dispose();
                    _inputPfxPassword = null;
                }

                if (_btnConvert != null)
                {
                    _btnConvert.JS.OnClick -= BtnConvert_OnClick;
                    _btnConvert.Dispose();
                    _btnConvert = null;
                }

                if (_lblDownload != null)
                {
                    _lblDownload.Dispose();
                    _lblDownload = null;
                }

                base.Dispose();
            }
        }
    }
}
