/*
 * Converts axis identifiers between the byte-backed Name enum, lowercase strings and fixed axis
 * lists, and helps format or re-key axis collections. FromString and ToString are not exact
 * inverses: "e" parses to Selected, but Selected is written back as "undefined", and All has no
 * uppercase form in AvailableAxesToString. The list properties build a new list on every read, so
 * callers may change what they get back without affecting later reads.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

namespace Ozeki
{
    public static class Axs
    {
        /// <summary>
        /// DataContract and XmlType serialize the enum under the name "AxsName", and EnumMember
        /// without a Value writes the member name, so renaming a member changes the serialized
        /// text.
        /// </summary>
        [DataContract(Name = "AxsName", Namespace = "Ozeki")]
        [XmlType("AxsName", Namespace = "Ozeki")]
        public enum Name : byte
        {
            [OzA_NiceTypeName("Undefined")]
            [EnumMember]
            Undefined = 0,
            [OzA_NiceTypeName("X")]
            [EnumMember]
            X = 1,
            [OzA_NiceTypeName("Y")]
            [EnumMember]
            Y = 2,
            [OzA_NiceTypeName("Z")]
            [EnumMember]
            Z = 3,
            [OzA_NiceTypeName("A")]
            [EnumMember]
            A = 4,
            [OzA_NiceTypeName("B")]
            [EnumMember]
            B = 5,
            [OzA_NiceTypeName("C")]
            [EnumMember]
            C = 6,
            [OzA_NiceTypeName("All")]
            [EnumMember]
            All = 7,
            [OzA_NiceTypeName("Selected")]
            [EnumMember]
            Selected = 8
        }

        /// <summary>
        /// Lowercases with the invariant culture, so "X" and "x" both give X and "ALL" gives All;
        /// "e" gives Selected, and any other text, such as "w" or "", gives Undefined. A null s
        /// throws when ToLowerInvariant is called.
        /// </summary>
        public static Name FromString(string s)
        {
            switch (s.ToLowerInvariant())
            {
                case "x":
                    return Name.X;

                case "y":
                    return Name.Y;

                case "z":
                    return Name.Z;

                case "a":
                    return Name.A;

                case "b":
                    return Name.B;

                case "c":
                    return Name.C;

                case "e":
                    return Name.Selected;

                case "all":
                    return Name.All;

                default:
                    return Name.Undefined;
            }
        }

        /// <summary>
        /// Both Selected and Undefined fall to the default branch and produce "undefined".
        /// </summary>
        public static string ToString(Name nm)
        {
            switch (nm)
            {
                case Name.X:
                    return "x";

                case Name.Y:
                    return "y";

                case Name.Z:
                    return "z";

                case Name.A:
                    return "a";

                case Name.B:
                    return "b";

                case Name.C:
                    return "c";

                case Name.All:
                    return "all";

                default:
                    return "undefined";
            }
        }

        /// <summary>
        /// Holds only the three linear axes; Undefined, All and Selected never appear.
        /// </summary>
        public static List<Name> XYZ
        {
            get
            {
                return new List<Name>
                {
                    Name.X,
                    Name.Y,
                    Name.Z
                };
            }
        }

        public static List<Name> AvailableAxes
        {
            get
            {
                return new List<Name>
                {
                    Name.X,
                    Name.Y,
                    Name.Z,
                    Name.A,
                    Name.B,
                    Name.C
                };
            }
        }

        /// <summary>
        /// Uppercase letters, unlike the lowercase output of ToString(Name).
        /// </summary>
        public static List<string> AvailableAxesToString
        {
            get
            {
                return new List<string>
                {
                    "X",
                    "Y",
                    "Z",
                    "A",
                    "B",
                    "C"
                };
            }
        }

        /// <summary>
        /// StringBuilder.Append(object) writes the enum member name, so [X, Y, Z] gives "X,Y,Z".
        /// The separator is added only once something has been written, so it falls between items
        /// only, and an empty list gives "".
        /// </summary>
        public static string ListAxes(List<Name> list, string sepchar = ",")
        {
            var sb = new StringBuilder();
            foreach (var e in list)
            {
                if (sb.Length > 0) sb.Append(sepchar);
                sb.Append(e);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Moves the value stored under Selected to the given axis, so {Selected: 5} with Z becomes
        /// {Z: 5}. Indexing throws KeyNotFoundException if Selected is absent, and Add throws
        /// ArgumentException if axis is already a key. Because Remove runs before Add, passing
        /// Selected itself puts the same value back.
        /// </summary>
        public static void ChangeSelected(Dictionary<Name, double> axes, Name axis)
        {
            var val = axes[Name.Selected];

            axes.Remove(Name.Selected);
            axes.Add(axis, val);
        }
    }
}
