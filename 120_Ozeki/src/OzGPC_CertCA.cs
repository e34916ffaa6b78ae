/*
 * Builds a page for creating a certificate: a section title, a form made by OzFormFactory from a
 * certificate object, and a label for the outcome. On submit, Form_OnModify reads the
 * certificate's X509Cert and adds the certificate to OzCertificateManager. It then shows the
 * subject and file path, or logs and shows the error. Dispose unhooks the handler before the base
 * disposes the children.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// Form that creates a certificate authority from the entered details and adds it to the
    /// certificate manager. OzGPC_CertSigned uses the same form for certificates signed by a CA.
    /// </summary>
    public class OzGPC_CertCA : OzGPC_List
    {
        private readonly OzGPC_GForm _form;
        private readonly OzGPC_Label _resultLabel;

        public OzGPC_CertCA()
            : this(new OzCertificateCA(), "Create certificate authority",
                "A certificate authority (CA) signs other certificates. Browsers trust the certificates it signs once the CA is installed as a trusted root.")
        {
        }

        /// <summary>
        /// Protected so that derived forms can pass another certificate type, title and
        /// description.
        /// </summary>
        protected OzGPC_CertCA(OzCertificateEdited certificate, string title, string description)
        {
            this.Orientation = OzListItemType.Vertical;
            this.ItemDistance = "20px";
            this.Add(new OzGPC_SectionTitle(title, description));

            OzGForm_Style style = new OzGForm_Style()
            {
                GroupBoxWidth = "100%",
                ButtonType = OzButtonSet.OkCancel,
                DisplayStyle = OzFormStyle.FullForm
            };
            // OnModify returns the edited item, and Form_OnModify expects it to be an
            // OzCertificate.
            this._form = new OzFormFactory("").Create(certificate, style);
            this._form.OnModify += Form_OnModify;
            this.Add(this._form);

            this._resultLabel = new OzGPC_Label("");
            this.Add(this._resultLabel);
        }

        /// <summary>
        /// Makes the certificate file and registers the certificate.
        /// </summary>
        private void Form_OnModify(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            var certificate = e.Item as OzCertificate;
            // Items of any other type are ignored and no message is shown.
            if (certificate == null)
                return;

            try
            {
                // X509Cert is read before Add, so an exception there skips registration and lands
                // in the catch.
                var x509 = certificate.X509Cert;
                OzCertificateManager.Instance.Add(certificate);
                this._resultLabel.Text = "Certificate created: " + x509.Subject + ", file: " + certificate.AbsoluteFilePath;
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(OzCertificateManager.Instance.M.LogSource, ex, "Could not create certificate. ");
                this._resultLabel.Text = "Could not create the certificate. " + ex.Message;
            }
        }

        public override void Dispose()
        {
            // The second check under SYNC makes sure two concurrent calls unhook and dispose only
            // once.
            if (this.IsDisposed)
                return;
            lock (SYNC)
            {
                if (this.IsDisposed)
                    return;
                this._form.OnModify -= Form_OnModify;
                base.Dispose();
            }
        }
    }
}
