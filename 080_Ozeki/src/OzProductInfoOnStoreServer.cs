/*
 * Describes one product as listed by a store server: name, version, MD5, size, flags and display
 * text. The members are serializable through the data contract and shown as list columns through
 * the attributes. GetPlatformDependencies turns the semicolon-separated Dependencies text into a
 * list of dependency names that apply to the given platform labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Ozeki
{
    [OzA_NiceTypeName("Stored product information", ShortName = "Stored")]
    [DataContract(Name = "OzProductInfoOnStoreServer", Namespace = "Ozeki")]
    [OzA_ListHeader(RowClickBehaviour = OzEnum_RowClickBehaviour.Form,
        AddButtonVisible = OzVisibility.Hidden)]
    public class OzProductInfoOnStoreServer : OzManagedItemWithName, IOzUpdateNotification
    {
        /// <summary>
        /// Returns an empty list when Dependencies is null or holds only separators. Entries
        /// without ':' are kept for every platform. Entries shaped "platforms:dependency" are kept
        /// only when CyneTraWindows.IsPlatformSupported accepts the comma-separated platform list
        /// for these labels.
        /// </summary>
        public List<string> GetPlatformDependencies(string[] labels)
        {
            List<string> dependencies = new List<string>();
            
            if (Dependencies == null)
                return dependencies;

            char[] seperator = {';'};
            // Empty entries are dropped, so "A;;B" yields two entries.
            List<string> depsStr = Dependencies.Split(seperator, StringSplitOptions.RemoveEmptyEntries).ToList();

            if (depsStr.Count == 0)
                return dependencies;

            // The first group is greedy, so the split happens at the last colon. For example,
            // "x,y:Dep v1.0" gives the platforms "x" and "y" and the dependency "Dep v1.0". An
            // entry the pattern cannot match is skipped.
            Regex r = new Regex(@"^(?<platformsStr>.*)\:(?<dep>.*)$");

            foreach (string depStr in depsStr)
            {
                if (!depStr.Contains(":"))
                {
                    dependencies.Add(depStr);
                    continue;
                }
                
                Match m = r.Match(depStr);
                if (!m.Success)
                    continue;
                    
                string[] platforms = m.Groups["platformsStr"].Value.Split(',');
                if (!CyneTraWindows.IsPlatformSupported(labels, platforms))
                    continue;
                        
                string dep = m.Groups["dep"].Value;
                dependencies.Add(dep);
            }
            
            return dependencies;
        }
        
        [OzA_List("Name", Order = 0)]
        [OzA_SQLColumn("name")]
        [OzA_ComboOption]
        [OzA_NiceTypeName("Name")]
        [OzA_Order(Direction = OzOrderDirection.Ascending)]
        public override string Name
        {
            get => base.Name;
            set
            {
                // Raises the change notification after storing the new name.
                base.Name = value;
                CallOnPropertyChanged("Name");
            }
        }

        [DataMember]
        [OzA_List("Version", Order = 10)]
        public string Version { get; set; }

        [DataMember]
        [OzA_List("MD5", Order = 20)]
        public string MD5 { get; set; }

        [DataMember]
        public int Size { get; set; }

        [OzA_List("Size", Order = 30)]
        public string SizeLabel => CyneTraStrings.ReadableFileSize(this.Size, CyneTraStrings.SizeUnit.KB);

        [DataMember]
        [OzA_List("Product", Order = 40)]
        public bool Product { get; set; }
        
        [DataMember]
        public string Dependencies { get; set; }

        /// <summary>
        /// The same "Name vVersion" shape is used for lookups in
        /// OzProductInfoOnStoreServerManager.TryGetValue.
        /// </summary>
        public string NamePlusVersion => Name + " v" + Version;

        /// <summary>
        /// Including the MD5 makes two entries with the same name and version differ when their
        /// content hash differs.
        /// </summary>
        public string UniqueID => Name + "_v" + Version + "_" + MD5;

        public override string ToString()
        {
            return NamePlusVersion;
        }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string ShortDesc { get; set; }

        [DataMember]
        public string ThemeImage { get; set; }

        [DataMember]
        public string InstallPageURL { get; set; }

        [DataMember]
        public int Rank { get; set; }

        [DataMember]
        public string StoreName { get; set; }

        [DataMember]
        public string StoreURL { get; set; }
    }
}
