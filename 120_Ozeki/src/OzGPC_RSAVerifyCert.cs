/*
 * Lets the user upload a signed file and a .pfx or .p12 certificate with its password, then checks
 * whether the file's signer certificate equals the uploaded one. Verify_OnClick disables the
 * button and queues a background job. The job extracts the signer with
 * X509Certificate.CreateFromSignedFile, loads the PKCS#12 file with the password and compares the
 * two. Outcomes and errors appear as browser alerts, and a finally block restores the button.
 * Dispose releases the uploaders, password box and button, which the job may still reach.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
    /// <summary>
    /// OzAnywhereControls GPC which checks if the given file is signed using the suggested key.
    /// </summary>
    public class OzGPC_RSAVerifyCert : OzGPC_List
    {
        /// <summary>
        /// Both uploaders save into the folder from getSavePath; the click handler uses only their
        /// FilePath values.
        /// </summary>
        OzGPC_UploaderWithExtension _uploaderSignedFile;

        OzGPC_UploaderWithExtension _uploaderCert;

        /// <summary>
        /// Its Value is read inside the background job, not at click time.
        /// </summary>
        OzGPC_PasswordBox _tbPassword;

        OzGPC_Submit _btnVerify;

        /// <summary>
        /// Creates an GPC for certificate verification.
        /// </summary>
        public OzGPC_RSAVerifyCert()
            : base()
        {
            ItemDistance = "10px";
            CSS.Box.Padding = "10px";
            CSSUpdate();

            // Title
            OzGPC_SectionTitle title = new OzGPC_SectionTitle("Verify cert", "Check if the file is signed with the given certificate.");
            Add(title);

            this.Add_FormOpen();

            _uploaderSignedFile = new OzGPC_UploaderWithExtension("", getSavePath());
            this.Add_GPCWithHeader("Signed file", _uploaderSignedFile);

            _uploaderCert = new OzGPC_UploaderWithExtension(".pfx, .p12", getSavePath());
            this.Add_GPCWithHeader("Certificate", _uploaderCert);

            _tbPassword = new OzGPC_PasswordBox();
            _tbPassword.CSS.Box.Width = "340px";
            _tbPassword.CSSUpdate();
            this.Add_GPCWithHeader("Certificate password", _tbPassword);

            _btnVerify = new OzGPC_Submit("Verify");
            _btnVerify.JS.OnClick += Verify_OnClick;
            _btnVerify.Class = "OzBlueControlButton OzControlButton";
            Add(_btnVerify);
        }

        private void Verify_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // If either FilePath is null, the click returns without any alert and the button keeps
            // its normal state.
            if (_uploaderSignedFile.FilePath == null || _uploaderCert.FilePath == null) return;

            // The button is disabled and relabelled before the job is queued; the job's finally
            // block restores both.
            _btnVerify.Enabled = false;
            _btnVerify.Value = "Verifying...";
            _btnVerify.Refresh();

            // Certificate loading runs on a background thread so the request thread is not
            // blocked. Results reach the user only through browser alerts, and the button state
            // set above is restored when the job finishes.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzGPC_RSAVerifyCert/Verify_OnClick", () =>
            {
                try
                {
                    X509Certificate signedFileCertificate;
                    try
                    {
                        // A CryptographicException here gets the generic message rather than
                        // reaching the outer catch, which would report it as a wrong password. The
                        // return still runs the outer finally.
                        signedFileCertificate = X509Certificate.CreateFromSignedFile(_uploaderSignedFile.FilePath);
                    }
                    catch (CryptographicException)
                    {
                        this.ExecuteInAllBrowsers("alert('Something went wrong!', 'Error')");
                        return;
                    }

                    // A CryptographicException from loading, such as one caused by a wrong
                    // password, goes to the outer catch and produces "Wrong password!".
                    X509Certificate2 x509 = X509CertificateLoader.LoadPkcs12FromFile(_uploaderCert.FilePath, _tbPassword.Value, X509KeyStorageFlags.DefaultKeySet, null);

                    // X509Certificate.Equals compares issuer and serial number, so certificates
                    // matching on those two values count as equal.
                    if (signedFileCertificate.Equals(x509))
                    {
                        this.ExecuteInAllBrowsers("alert('Valid!', 'Information')");
                    }
                    else
                    {
                        this.ExecuteInAllBrowsers("alert('Not valid!', 'Information')");
                    }
                }
                catch (CryptographicException)
                {
                    this.ExecuteInAllBrowsers("alert('Wrong password!', 'Error')");
                }
                catch (Exception)
                {
                    // Any other failure, such as a missing uploaded file, gets the generic error
                    // alert.
                    this.ExecuteInAllBrowsers("alert('Something went wrong!', 'Error')");
                }
                finally
                {
                    // The field is copied to a local because Dispose can set _btnVerify to null
                    // while the job runs. The null check then skips restoring a released button.
                    OzGPC_Submit btn = _btnVerify;
                    if (btn != null)
                    {
                        btn.Enabled = true;
                        btn.Value = "Verify";
                        btn.Refresh();
                    }
                }
            });
        }

        private string getSavePath()
        {
            // Both uploaders share this Uploads folder under ZenbeNex.DataDir.
            return CyneTraStrings.PathCombine(ZenbeNex.DataDir, "Uploads");
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            // Checked outside and inside the lock, so only one call releases the controls.
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                if (_uploaderSignedFile != null)
                {
                    _uploaderSignedFile.Dispose();
                    _uploaderSignedFile = null;
                }

                if (_uploaderCert != null)
                {
                    _uploaderCert.Dispose();
                    _uploaderCert = null;
                }

                if (_tbPassword != null)
                {
                    _tbPassword.Dispose();
                    _tbPassword = null;
                }

                if (_btnVerify != null)
                {
                    // JS is checked before unsubscribing so that a button without it can still be
                    // disposed.
                    if (_btnVerify.JS != null)
                    {
                        _btnVerify.JS.OnClick -= Verify_OnClick;
                    }
                    _btnVerify.Dispose();
                    _btnVerify = null;
                }

                base.Dispose();
            }
        }
    }
}
