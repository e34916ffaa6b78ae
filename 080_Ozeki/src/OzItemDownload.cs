/*
 * Defines the request kinds sent to a store server. Each one derives from OzDownloadItem, may
 * build PostData beforehand, and parses the reply in a DownloadComplete override. That override
 * returns true on success, or false with an errorMessage. Text replies carry certificate chains,
 * installed-part checks, part lists and update lists. Items whose IsFileResponse is true parse raw
 * bytes into a signed product instead. Results are kept in the item's own fields, except for the
 * part check, which adds its findings to OzPartAvailableUpdateManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Ozeki
{
    [OzA_NiceTypeName("Download Certificate")]
    [DataContract(Name="OzDownloadCertificate", Namespace="Ozeki")]
    public class OzDownloadCertificate : OzDownloadItem
    {
        public X509Certificate2    Certificate;
        public X509Certificate2Collection AdditionalCertificates;

        /// <summary>
        /// Parsing is left entirely to the helper, which fills Certificate and
        /// AdditionalCertificates; its result and message pass straight through.
        /// </summary>
        public override bool DownloadComplete(string data, out string errorMessage)
        {
            return OzCertificateChainFromString.StringToX509Chain(data, out Certificate, out AdditionalCertificates, out errorMessage);
        }
    }

    [OzA_NiceTypeName("Check Part List")]
    [DataContract(Name="OzDownloadCheckPartList", Namespace="Ozeki")]
    public class OzDownloadCheckPartList : OzDownloadItem
    {
        /// <summary>
        /// Saved by BuildPostData so that DownloadComplete can tag each available update with its
        /// store. If BuildPostData has not run, the tag is null.
        /// </summary>
        string _storeClientUrl;

        public void BuildPostData(string storeClientUrl)
        {
            _storeClientUrl = storeClientUrl;

            // Reports only installed entries whose product came from this store URL, as [Name,
            // Version] pairs. For example, installed parts A 1.0 and B 2.1 serialize to
            // [["A","1.0"],["B","2.1"]].
            var nameVersionArray = OzProductSoftwareInstalledManager.Instance.Select().Query()
                .Where(x => x.Product != null && x.Product.StoreURL == _storeClientUrl)
                .Select(x => new string[] { x.Name, x.Version}).ToArray();

            // With no matching parts, PostData is left as it was.
            if (nameVersionArray == null || nameVersionArray.Length == 0) return;


            var encodedString = OzSerialize.SerializeJsonToString(nameVersionArray);

            PostData = "InstalledParts=" + encodedString;
        }

        public override bool DownloadComplete(string data, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                // The reply uses the same pair shape. A null result means there is nothing to add
                // and counts as success.
                var partAndVersion = OzSerialize.DeserializeJSON<string[][]>(data);

                if (partAndVersion == null) return true;

                foreach (var part in partAndVersion)
                {
                    // Each pair needs at least two elements. A shorter pair throws and the catch
                    // reports failure, but updates already added for earlier pairs stay in the
                    // manager.
                    OzPartAvailableUpdate virtualPart = new OzPartAvailableUpdate() { Name = part[0], Version = part[1], StoreClientUrl = _storeClientUrl };
                    OzPartAvailableUpdateManager.Instance.Add(virtualPart);
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = "Could not parse check part list of repository " + ToString() 
                    + ". " + ex.Message 
                    + ". Data: " + CyneTraStrings.GetFrontWithDots(data, 4096);

                return false;
            }
        }
    }


    [OzA_NiceTypeName("Download Part List")]
    [DataContract(Name = "OzDownloadPartList", Namespace="Ozeki")]
    public class OzDownloadPartList : OzDownloadItem
    {
        public List<OzProductInfoOnStoreServer> PartList { get; private set; }


        public override bool DownloadComplete(string data, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                // A null result and a thrown exception both count as failure. The message names
                // the repository and includes the data passed through GetFrontWithDots with 4096.
                PartList = OzSerialize.DeserializeJSON<List<OzProductInfoOnStoreServer>>(data);

                if (PartList != null) return true;

                errorMessage = "Could not parse downloaded part list of repository "
                    + ToString()
                    + ". Data: " + CyneTraStrings.GetFrontWithDots(data, 4096);

                return false;
            }
            catch (Exception ex)
            {
                errorMessage = "Could not parse downloaded part list of repository " + ToString() 
                    + ". " + ex.Message 
                    + ". Data: " + CyneTraStrings.GetFrontWithDots(data, 4096);

                return false;
            }
        }
    }

    [OzA_NiceTypeName("Download Updates Completed")]
    [DataContract(Name= "OzDownloadUpdatesCompleted", Namespace="Ozeki")]
    public class OzDownloadUpdatesCompleted : OzDownloadItem
    {
        public List<OzProductUpdate>    ProductUpdates;
        public string UpdateLog;

        /// <summary>
        /// ProductUpdates and UpdateLog must be set first. Both are URL-encoded and joined as
        /// InstalledUpdates=…&amp;UpdateLog=…, so an &amp; inside either value cannot split the
        /// fields.
        /// </summary>
        public void BuildPostData()
        {
            var serializedString = OzSerialize.SerializeJsonEnvToString(ProductUpdates);
            StringBuilder sb = new StringBuilder();
            sb.Append("InstalledUpdates=");
            sb.Append(CyneTraStrings.UrlEncode(serializedString));
            sb.Append("&");
            sb.Append("UpdateLog=");
            sb.Append(CyneTraStrings.UrlEncode(UpdateLog));

            PostData = sb.ToString();
        }

        /// <summary>
        /// The reply content is not used; any response counts as success.
        /// </summary>
        public override bool DownloadComplete(string data, out string errorMessage)
        {
            errorMessage = ""; return true;
        }
    }

    [OzA_NiceTypeName("Download Updates")]
    [DataContract(Name= "OzDownloadUpdates", Namespace="Ozeki")]
    public class OzDownloadUpdates : OzDownloadItem
    {
        public List<OzProductUpdate>    ProductUpdates;
        public List<OzProductHeader>           InstalledProductUpdates;

        /// <summary>
        /// Sends two URL-encoded JSON fields: the headers of installed products, and every update
        /// held by OzProductUpdateManager.
        /// </summary>
        public void BuildPostData()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("InstalledParts=");
            string installedPartsAsStr = buildInstalledPartList();
            sb.Append(CyneTraStrings.UrlEncode(installedPartsAsStr));
            sb.Append("&");
            sb.Append("InstalledUpdates=");
            string installedUpdatesAsStr = buildInstalledUpdatesList();
            sb.Append(CyneTraStrings.UrlEncode(installedUpdatesAsStr));

            PostData = sb.ToString();
        }

        private string buildInstalledPartList()
        {
            var productHeaders = new List<OzProductHeader>();

            foreach(var p in OzProductSoftwareInstalledManager.Instance.Select().Query())
            {
                // Installed entries without a Product have no header to send, so they are skipped.
                if (p.Product == null) continue;
                productHeaders.Add(p.Product.ProductHeader); 
            }

            var serializedString = OzSerialize.SerializeJsonEnvToString((object)productHeaders);
            return serializedString;
        }

        private string buildInstalledUpdatesList()
        {
            var productUpdates = new List<OzProductUpdate>();

            foreach (var pu in OzProductUpdateManager.Instance.Select().Query())
            {
                productUpdates.Add(pu);
            }

            var serializedString = OzSerialize.SerializeJsonEnvToString(productUpdates);
            return serializedString;
        }

        public override bool DownloadComplete(string data, out string errorMessage)
        {
            errorMessage = string.Empty;

            // A null or empty reply fails before any parsing.
            if (string.IsNullOrEmpty(data))
            {
                errorMessage = "Empty response received. " + ToString() + ".";
                return false;
            }

            try
            {
                // A reply that parses into anything other than a list of OzProductUpdate becomes
                // null through the as cast. That case is reported separately from a parse
                // exception, whose own message is left out.
                ProductUpdates = OzSerialize.DeserializeJsonEnv(data) as List<OzProductUpdate>;

                if (ProductUpdates != null) return true;

                errorMessage = "Could not process product update list of repository " + ToString()
                    + ". " + CyneTraStrings.GetFrontWithDots(data, 4096);

                return false;
            }
            catch
            {
                errorMessage = "Could not parse product upate list of repository " + ToString()
                    + ". " + CyneTraStrings.GetFrontWithDots(data, 4096);

                return false;
            }
        }
    }


    [OzA_NiceTypeName("Download Product")]
    [DataContract(Name= "OzDownloadProduct", Namespace="Ozeki")]
    public class OzDownloadProduct : OzDownloadItem
    {
        [DataMember]
        public string NamePlusVersion;

        [DataMember]
        public bool InstallAfterDownload;

        [DataMember]
        public OzProductSoftwareSigned ProductSigned { get; private set; }

        /// <summary>
        /// Marks the reply as a file, which this item parses in the byte[] overload below.
        /// </summary>
        public override bool IsFileResponse { get { return true; } }

        public override bool DownloadComplete(byte[] data, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                // Success needs the signed container to yield a Part. Otherwise the failure
                // message carries no exception text.
                ProductSigned = new OzProductSoftwareSigned(data);

                if (ProductSigned != null && ProductSigned.Part != null) return true;

                errorMessage = "Could not parse downloaded product data: " + ToString() + ". ";
                return false;
            }
            catch(Exception ex)
            {
                errorMessage = "Could not parse downloaded product data: " + ToString() + ". " + ex.Message;
                return false;
            }
        }
    }

    [OzA_NiceTypeName("Download Product Software")]
    [DataContract(Name= "OzDownloadProductSoftware", Namespace="Ozeki")]
    public class OzDownloadProductSoftware : OzDownloadItem
    {
        /// <summary>
        /// Only ProductHeader is a data member, so the downloaded ProductSoftwareSigned is not part
        /// of the serialized item.
        /// </summary>
        [DataMember]
        public OzProductHeader ProductHeader;
        public OzProductSoftwareSigned ProductSoftwareSigned;

        public override bool IsFileResponse { get { return true; } }

        public override bool DownloadComplete(byte[] data, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                ProductSoftwareSigned = new OzProductSoftwareSigned(data);

                // As with the product download, a container without a Part is a failure.
                if (ProductSoftwareSigned != null && ProductSoftwareSigned.Part != null) return true;

                errorMessage = "Could not parse downloaded data (signed part): " + ToString() + ". ";
                return false;
            }
            catch (Exception ex)
            {
                errorMessage = "Could not parse downloaded product data: " + ToString() + ". " + ex.Message;
                return false;
            }
        }
    }
}
