/*
 * Panel where the user picks a stored certificate and, after clicking Generate, sees its RSA
 * private and public keys in a label. The combo box lists the items of the certificate manager.
 * The click handler builds the key text from the selected certificate and refreshes only the
 * label.
 */
using System;
using System.Security.Cryptography;

namespace Ozeki
{
    public class OzGPC_CertExportKeyPair : OzGPC_List
    {
        private OzGPC_ComboBox4ItemManager<OzCertificate> combo;
        private OzGPC_Label _labelKeys;

        public OzGPC_CertExportKeyPair()
        {
            var lblTitle = new OzGPC_SectionTitle("Extract RSA key pair for certificate");

            combo = new OzGPC_ComboBox4ItemManager<OzCertificate>(OzCertificateManager.Instance, "");

            var btn = new OzGPC_Button("Generate");
            btn.JS.OnClick += this.Generate_OnClick;

            _labelKeys = new OzGPC_Label("");

            AddItems(lblTitle, combo, btn, _labelKeys);
        }

        /// <summary>
        /// An exception raised while reading the keys becomes the label text instead of
        /// propagating. The label is refreshed in every case, so each outcome reaches the page.
        /// </summary>
        private void Generate_OnClick(object sender, OzAjaxUpdateArgs e)
        {

            try
            {
                if (combo.Value == null)
                {
                    _labelKeys.Text = "Could not find any certificates";
                }
                else
                {
                    OzRSAKeys keyHelper = new OzRSAKeys(combo.Value.X509Cert);
                    // The <BR> puts the private key and the public key on separate lines.
                    string resultStr = @"Private key: " + keyHelper.PrivateKey + @";<BR>Public key: " + keyHelper.PublicKey;
                    _labelKeys.Text = resultStr;
                }
            }
            catch (Exception ex)
            {
                _labelKeys.Text = ex.Message;
            }

            _labelKeys.Refresh();
        }
    }
}
