/*
 * Wraps a serializable software product for list and detail views, exposing an icon, title,
 * version and tabs drawn from it. Dependency lookups go through the default item manager for the
 * container's runtime type. TryGetDependencies resolves each dependency string to a container
 * whose product has that exact name-plus-version. TryGetDependentProducts finds containers whose
 * product lists this one among its dependencies. Both return false when the product, the manager
 * or a needed item is missing. GetTabs adds preview and install-view tabs only for products marked
 * for sale.
 */
using Ozeki.Ext.Business.Sales.SharedInterfaces;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    ///   Holds a software product of the store. The derived classes are mainly implementing the 
    ///   specification and behaviour of this element.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzProductSoftwareContainer")]
    public abstract class OzProductSoftwareContainer : OzManagedItemWithDetails
    {        
        [DataMember]
        public OzProductSoftware Product;

        public bool TryGetDependencies(out List<OzProductSoftwareContainer> deps)
        {
            if (Product == null)
            {
                deps = null;
                return false;
            }

            // A product with zero dependencies gives true with an empty list, without consulting
            // the item manager.
            deps = new List<OzProductSoftwareContainer>(Product.DependencyCountAll);

            if (Product.DependencyCountAll == 0)
            {
                return true;
            }

            OzItemManager OzProductContainerManager = OzDefaultItemManagerList.GetDefaultItemManager(GetType());

            if (OzProductContainerManager == null)
            {
                return false;
            }

            // Names are compared exactly and with case, after the prefix is stripped, so "Lib v2"
            // must equal a container product's NamePlusVersion. The first missing name is logged
            // and ends the search with false, leaving deps partly filled.
            foreach (var depStr in Product.GetAllDependencies())
            {
                var dep = (
                    from x
                    in OzProductContainerManager.GetItems().Cast<OzProductSoftwareContainer>()
                    where x.Product.NamePlusVersion == depStr
                    select x
                    ).FirstOrDefault();

                if (dep == null)
                {
                    OzLogger.Log(
                        M.LogSource,
                        LogLevel.Error,
                        "Cannot find dependency (" + depStr + ") of product software: " + Product.ToString());

                    return false;
                }

                deps.Add(dep);
            }

            return true;
        }

        public bool TryGetDependentProducts(out List<OzProductSoftwareContainer> outProducts)
        {
            // Created before any check, so outProducts is non-null even when false is returned.
            outProducts = new List<OzProductSoftwareContainer>();

            if (Product == null)
            {
                return false;
            }

            OzItemManager OzProductContainerManager = OzDefaultItemManagerList.GetDefaultItemManager(GetType());

            if (OzProductContainerManager == null)
            {
                return false;
            }

            foreach (var orig in OzProductContainerManager.GetItems().Cast<OzProductSoftwareContainer>())
            {
                // A container without a product returns false, with outProducts holding only the
                // matches found before it.
                if (orig.Product == null)
                {
                    return false;
                }

                // DependenciesAll ignores platform prefixes, so a dependent is found whether or
                // not its dependency targets the current platform.
                if (orig.Product.DependenciesAll.Contains(this.Product.NamePlusVersion))
                {
                    outProducts.Add(orig);
                }
            }

            return true;
        }

        public override string ToString()
        {
            return Product.ToString();
        }

        [OzA_List("Icon", Type = typeof(OzGPC_Image), InitParameters = new object[] { "", "width:32px; height:32px" }, Order = 0)]
        public string Icon
        {
            get { return Product.Icon; }
        }

        [OzA_List("Title", Order = 1)]
        [OzA_Order(Direction = OzOrderDirection.Ascending)]
        public string Title
        {
            get
            {
                var str = Product.Title;

                if (string.IsNullOrEmpty(str))
                {
                    return string.Empty;
                }

                // Spaces become underscores, so "My App" is listed as "My_App". A null or empty
                // title gives an empty string.
                return str.Replace(' ', '_');
            }
        }

        [OzA_List("Version", Order = 2)]
        [OzA_Order(Direction = OzOrderDirection.Ascending)]
        public string Version
        {
            get { return Product.Version; }
        }

        [OzA_ComboOption]
        [OzA_Order(Direction = OzOrderDirection.Ascending)]
        public string TitleAndVersion
        {
            get { return Product.Title + " " + Product.Version; }
        }

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            // Starts from the product's own tabs, to which OzProductSoftware.GetTabs has added the
            // Configure and Events entries.
            List<OzProvidedTabPage> retVal = Product.GetTabs(r);

            // A product not for sale gets only those tabs.
            if (!Product.IsProduct)
            {
                return retVal;
            }

            var tabProductPreview = new OzProvidedTabPage(
                "Preview", 
                new OzGPC_ProductCard(Product, "Let's take a look"),
                "events.svg", 
                OzVisibility.Visible,
                "OzBlueControlButton OzControlButton");

            retVal.Add(tabProductPreview);

            var tabProductInstallPage = new OzProvidedTabPage(
                "Install view",
                new OzGPC_ProductInstallPage(Product),
                "events.svg",
                OzVisibility.Visible,
                "OzBlueControlButton OzControlButton");

            retVal.Add(tabProductInstallPage);

            return retVal;
        }
    }
}
