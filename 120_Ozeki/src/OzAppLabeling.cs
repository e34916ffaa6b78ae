using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// How an application is presented: brand, product name and description, contact details,
    /// version and icons. Each app supplies a subclass overriding what it shows; empty values make
    /// the app fall back to its own defaults. A plain labeling is an item the White Label app
    /// stores and edits (its Name is the app's AppName); the values set on it are the ones it shows.
    /// </summary>
    [DataContract(Name = "OzAppLabeling", Namespace = "Ozeki")]
    [OzA_NiceTypeName("App labels")]
    public class OzAppLabeling : OzManagedItemWithName
    {
        [DataMember] private string _brandName;
        [DataMember] private string _productName;
        [DataMember] private string _productSlogen;
        [DataMember] private string _productDescription;
        [DataMember] private string _description;
        [DataMember] private string _website;
        [DataMember] private string _email;
        [DataMember] private string _toolbarImage;

        [OzA_List("Brand name")]
        [OzA_Form("BrandName", Label = "Brand name", Type = typeof(OzGPC_TextBox), LabelPosition = OzA.LabelPosition.Before)]
        public virtual string BrandName
        {
            get { return _brandName ?? string.Empty; }
            set { _brandName = value; }
        }

        [OzA_List("Product name")]
        [OzA_Form("ProductName", Label = "Product name", Type = typeof(OzGPC_TextBox), LabelPosition = OzA.LabelPosition.Before)]
        public virtual string ProductName
        {
            get { return _productName ?? string.Empty; }
            set { _productName = value; }
        }

        [OzA_Form("ProductSlogen", Label = "Slogan", Type = typeof(OzGPC_TextBox), LabelPosition = OzA.LabelPosition.Before)]
        public virtual string ProductSlogen
        {
            get { return _productSlogen ?? string.Empty; }
            set { _productSlogen = value; }
        }

        [OzA_Form("ProductDescription", Label = "Product description", Type = typeof(OzGPC_TextBox), LabelPosition = OzA.LabelPosition.Before)]
        public virtual string ProductDescription
        {
            get { return _productDescription ?? string.Empty; }
            set { _productDescription = value; }
        }

        public virtual string Description
        {
            get { return _description ?? string.Empty; }
            set { _description = value; }
        }

        /// <summary>
        /// The application class this labeling belongs to.
        /// </summary>
        public virtual Type AppType
        {
            get { return null; }
        }

        public virtual string Version
        {
            get { return string.Empty; }
        }

        [OzA_Form("Website", Label = "Website", Type = typeof(OzGPC_TextBox), LabelPosition = OzA.LabelPosition.Before)]
        public virtual string Website
        {
            get { return _website ?? string.Empty; }
            set { _website = value; }
        }

        [OzA_Form("Email", Label = "E-mail", Type = typeof(OzGPC_TextBox), LabelPosition = OzA.LabelPosition.Before)]
        public virtual string Email
        {
            get { return _email ?? string.Empty; }
            set { _email = value; }
        }

        public virtual string Copyright
        {
            get { return string.Empty; }
        }

        public virtual string Icon
        {
            get { return string.Empty; }
        }

        public virtual string ToolbarImage
        {
            get { return _toolbarImage ?? Icon; }
            set { _toolbarImage = value; }
        }
    }
}
