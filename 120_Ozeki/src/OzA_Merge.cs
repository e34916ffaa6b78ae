using System;

namespace Ozeki
{
    /// <summary>
    /// Only valid on properties. Type defaults to Both.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    [Serializable]
    public class OzA_Merge : Attribute
    {
        public MergeType Type { get; set; }

        public OzA_Merge()
        {
            this.Type = MergeType.Both;
        }

        public enum MergeType
        {
            Include, 
            Exclude, 
            Both
        }
    }
}
