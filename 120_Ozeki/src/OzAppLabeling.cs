using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// How an application is presented: brand, product name and description, contact details,
    /// version and icons. Each app supplies a subclass overriding what it shows; empty values make
    /// the app fall back to its own defaults.
    /// </summary>
    [DataContract(Name = "OzAppLabeling", Namespace = "Ozeki")]
    public class OzAppLabeling
    {
        public virtual string BrandName
        {
            get { return string.Empty; }
        }

        public virtual string ProductName
        {
            get { return string.Empty; }
        }

        public virtual string ProductSlogen
        {
            get { return string.Empty; }
        }

        public virtual string ProductDescription
        {
            get { return string.Empty; }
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

        public virtual string Website
        {
            get { return string.Empty; }
        }

        public virtual string Email
        {
            get { return string.Empty; }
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
            get { return Icon; }
        }
    }
}
