/*
 * Holds the data a store gives about a product as a data-contract class, and registers
 * OzProductHeaderSoftware as a known subtype so it can be serialized. Apart from plain properties
 * it has two pieces of logic. It builds a name-and-version label, which ToString and the file-name
 * helper both use. It also filters the Dependencies list against platform labels: entries without
 * a platform prefix are always kept, and prefixed ones are kept only where their platforms match.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Ozeki
{
    /// <summary>
    /// What a store tells about a product: name, version, texts, pictures and the store it came
    /// from. A product (OzProduct.ProductHeader) carries one; installed and offline packages
    /// keep it beside their files (.ozh).
    /// </summary>
    [DataContract(Name = "OzProductHeader", Namespace = "Ozeki")]
    [KnownType(typeof(OzProductHeaderSoftware))]
    public class OzProductHeader
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Version { get; set; }
        [DataMember] public string Title { get; set; }
        [DataMember] public string Icon { get; set; }
        [DataMember] public string ThemeImage { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string ShortDescription { get; set; }
        [DataMember] public string LongDescription { get; set; }
        [DataMember] public string Specifications { get; set; }
        [DataMember] public string Category { get; set; }
        [DataMember] public int Rank { get; set; }
        [DataMember] public string[] Pictures { get; set; }
        [DataMember] public string[] Platforms { get; set; }
        [DataMember] public string[] Flags { get; set; }
        [DataMember] public string[] Dependencies { get; set; }
        [DataMember] public string[] PaymentOptionTypes { get; set; }
        [DataMember] public string MD5 { get; set; }
        [DataMember] public bool IsProductForSale { get; set; }
        [DataMember] public bool IsHidden { get; set; }
        [DataMember] public string SellerName { get; set; }
        [DataMember] public string SellerUrl { get; set; }
        [DataMember] public string ProductUrl { get; set; }
        [DataMember] public string ProductEmail { get; set; }
        [DataMember] public string OpenURL { get; set; }
        [DataMember] public string InstallPageURL { get; set; }
        [DataMember] public string HowToBuyURL { get; set; }
        [DataMember] public string DetailedDescriptionURL { get; set; }
        [DataMember] public string ChangeLogURL { get; set; }
        [DataMember] public string StoreName { get; set; }
        [DataMember] public string StoreURL { get; set; }

        /// <summary>
        /// Built on each read. For example, Name "X" and Version "1.0" give "X v1.0"; a null part
        /// becomes an empty string through concatenation.
        /// </summary>
        public string NamePlusVersion => Name + " v" + Version;

        public string NamePlusVersionAsFileName()
        {
            // Passes the label to CyneTraStrings.ToFileName, so the exact result depends on that
            // helper.
            return CyneTraStrings.ToFileName(NamePlusVersion);
        }

        /// <summary>
        /// Same rule as OzProductInfoOnStoreServer.GetPlatformDependencies: an entry without ':'
        /// applies everywhere, "platforms:dep" only where the platforms match the labels.
        /// </summary>
        public List<string> GetPlatformDependencies(string[] labels)
        {
            // Always returns a list, empty when Dependencies is null, so callers can iterate it
            // without a null check.
            List<string> dependencies = new List<string>();
            if (Dependencies == null)
                return dependencies;

            // The first group is greedy, so the split falls at the last ':'. For example,
            // "a,b:x:y" gives platforms "a,b:x" and dependency "y".
            Regex r = new Regex(@"^(?<platformsStr>.*)\:(?<dep>.*)$");
            foreach (string depStr in Dependencies)
            {
                // Null and empty entries are skipped.
                if (string.IsNullOrEmpty(depStr))
                    continue;
                // Entries without ':' apply on every platform and are added unchanged.
                if (!depStr.Contains(":"))
                {
                    dependencies.Add(depStr);
                    continue;
                }
                Match m = r.Match(depStr);
                // An entry the pattern does not match is dropped rather than added whole.
                if (!m.Success)
                    continue;
                // The platform part is split on commas without trimming. For example,
                // "win,linux:pkg" gives {"win","linux"}, but "win, linux" gives " linux" with its
                // space. The entry is kept only if CyneTraWindows.IsPlatformSupported accepts
                // these against labels.
                if (!CyneTraWindows.IsPlatformSupported(labels, m.Groups["platformsStr"].Value.Split(',')))
                    continue;
                // Only the text after the last ':' is added, so "win:" adds an empty string when
                // its platform matches.
                dependencies.Add(m.Groups["dep"].Value);
            }
            return dependencies;
        }

        public override string ToString()
        {
            return NamePlusVersion;
        }
    }
}
