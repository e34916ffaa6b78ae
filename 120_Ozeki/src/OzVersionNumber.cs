/*
 * Holds a three-part version number, parses it from product strings such as the product title
 * followed by "v2.1.3", and orders versions through System.Version. The string constructor strips
 * the title and a leading v before ParseFrom. If the text does not parse, every part stays at
 * zero. CompareTo rebuilds both sides as Version objects.
 */
using System.Resources;
using System.Runtime.Serialization;


namespace Ozeki
{
    [DataContract(Namespace = "OzVersionNumber")]
    [OzA_Form("OzVersionNumber", Type = typeof(OzGPC_Config), TabPage = "Product", InitParameters = new object[] { OzFormStyle.FullForm })]
    public class OzVersionNumber : IComparable
    {
        [DataMember]
        [OzA_Form("Major", Label = "Major", GroupBox = "Version number")]
        public int Major { get; set; }
        [DataMember]
        [OzA_Form("Minor", Label = "Minor", GroupBox = "Version number")]
        public int Minor { get; set; }
        [DataMember]
        [OzA_Form("Patch", Label = "Patch", GroupBox = "Version number")]
        public int Patch { get; set; }

        [OzA_List("Version")]
        public string VersionString => Major + "." + Minor + "." + Patch;

        public OzVersionNumber(int major, int minor, int patch)
        {
            this.Major = major;
            this.Minor = minor;
            this.Patch = patch;
        }

        public OzVersionNumber()
        {
            this.Major = 0;
            this.Minor = 0;
            this.Patch = 0;
        }

        public OzVersionNumber(string version)
        {
            version = version.Replace(Ozeki.Labeling.ProductTitle, "");
            version = version.Trim();
            if (version.StartsWith("v"))
            {
                // Only a lowercase v is removed, so "v2.1.3" becomes "2.1.3".
                version = version.Remove(0, 1); // remove "v" from version number
            }
            ParseFrom(version);
        }

        public void ParseFrom(string version)
        {
            // Version.TryParse needs two to four parts: a missing build number comes back as -1
            // and is clamped to 0, so "2.1" gives 2.1.0, and any fourth part is dropped.
            if (Version.TryParse(version, out Version? v) is true)
            {
                Major = v.Major;
                Minor = v.Minor;
                Patch = Math.Max(0, v.Build);
            }
        }

        public static bool IsValid(string version)
        {
            return Version.TryParse(version, out Version? _);
        }

        public override string ToString()
        {
            return this.VersionString;
        }

        public int CompareTo(object? obj)
        {
            if (!(obj is OzVersionNumber))
            {
                throw new Exception("Object is not OzVersionNumber");
            }

            var version = (OzVersionNumber)obj;

            // The other side is rebuilt from its VersionString, so 2.1.0 against 2.0.5 compares
            // Minor 1 above 0 and returns a positive number.
            return new Version(Major, Minor, Patch).CompareTo(new Version(version.VersionString));
        }
    }
}
