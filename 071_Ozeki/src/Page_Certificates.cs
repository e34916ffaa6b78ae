/*
 * Certificates page: a section title above the certificate manager's grid-with-form admin view,
 * stacked vertically with no spacing. When the admin view is an OzGPC_GWF<OzCertificate>, its grid
 * is set to hide the ConfigurationName property. Any other admin view is added unchanged.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class Page_Certificates : OzGPC_List
    {
        public Page_Certificates()
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "0";

            createTitle();

            OzGPC admin = OzCertificateManager.Instance.Admin(OzAdminType.GridWithForm);

            if (admin is OzGPC_GWF<OzCertificate> gwf)
            {
                // Assigns a new list, replacing any ignore list the grid already had, so
                // ConfigurationName becomes the only ignored property.
                gwf.Grid.Display.IgnoreProperties = new List<string>();
                gwf.Grid.Display.IgnoreProperties.Add("ConfigurationName");
            }

            Add(admin);
        }

        private void createTitle()
        {
            // The 10px bottom margin separates the description from the admin grid added after it.
            OzGPC_SectionTitle title = new OzGPC_SectionTitle("Certificates", "A certificate is a file that can be used to identify a remote party. It can be used to sign a document, a program, or any other content, or it serves as an identification of the endpoint in a secure communication. A certificate file contains information about the party, and two secret keys: a public key and a private key. The private key should be kept secret. The public key can be shared with the world. The owner of the certificate will use the private key to sign the document, and the world can use the public keyto verify if the document was really signed by him.");
            title.CSS.Box.MarginBottom = "10px";
            title.CSSUpdate();
            Add(title);
        }
    }
}
