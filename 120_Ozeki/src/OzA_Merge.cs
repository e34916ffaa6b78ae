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

        /// <summary>
        /// Include: the other side's value is taken; Exclude: the value is kept; MergeEmpty: the
        /// other side's value is taken only where this one is empty; NotNull: only a value that is
        /// not null is taken; Concatenate(IfDifferent): both values are kept, joined (unless equal).
        /// </summary>
        public enum MergeType
        {
            Include, 
            Exclude, 
            Both,
            MergeEmpty,
            NotNull,
            Concatenate,
            ConcatenateIfDifferent
        }
    }
}
