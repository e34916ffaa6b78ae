/*
 * Holds two small enums used by form attributes and a pair of switch-based converters that map
 * each LabelPosition member to a display string and back. The texts the converters use match the
 * OzA_NiceTypeName names given to the members, so for every defined member a round trip through
 * both methods returns the starting member. Anything unrecognised falls back to None in either
 * direction, so neither converter throws.
 */
using System;
namespace Ozeki
{
    [Serializable]
    public class OzA
    {
        /// <summary>
        /// OzA_Form's init picks UnderInput as the starting BelowType.
        /// </summary>
        public enum BelowType : byte { UnderInput, Total }

        public enum LabelPosition : byte
        {
            /// <summary>
            /// None carries no OzA_NiceTypeName, so a lookup by display name through
            /// OzA_NiceTypeName cannot find it, while the converters below still map it by the text
            /// None.
            /// </summary>
            None,
            [OzA_NiceTypeName("Before")]                                    Before,
            [OzA_NiceTypeName("Above")]                                     Above,
            [OzA_NiceTypeName("Before top left")]                           Before_top_left,
            [OzA_NiceTypeName("Before top right")]                          Before_top_right,
            [OzA_NiceTypeName("Before middle left")]                        Before_middle_left,
            [OzA_NiceTypeName("Before middle right")]                       Before_middle_right,
            [OzA_NiceTypeName("Before bottom left")]                        Before_bottom_left,
            [OzA_NiceTypeName("Before bottom right")]                       Before_bottom_right,
            [OzA_NiceTypeName("After")]                                     After,
            [OzA_NiceTypeName("Below")]                                     Below,
        }

        public static string LabelPositionToString(LabelPosition labelPosition)
        {
            // A value outside the declared members, such as a cast from an out-of-range byte,
            // reaches default and reads as None.
            switch (labelPosition)
            {
                case LabelPosition.None: return "None";
                case LabelPosition.Before: return "Before";
                case LabelPosition.Above: return "Above";
                case LabelPosition.Before_top_left: return "Before top left";
                case LabelPosition.Before_top_right: return "Before top right";
                case LabelPosition.Before_middle_left: return "Before middle left";
                case LabelPosition.Before_middle_right: return "Before middle right";
                case LabelPosition.Before_bottom_left: return "Before bottom left";
                case LabelPosition.Before_bottom_right: return "Before bottom right";
                case LabelPosition.After: return "After";
                case LabelPosition.Below: return "Below";
                default: return "None";
            }
        }

        public static LabelPosition StringToLabelPosition(string value)
        {
            // Matching is exact and case-sensitive, so "before" or a null string falls to default
            // and yields None, which means an unknown stored text quietly becomes None.
            switch (value)
            {
                case "None": return LabelPosition.None;
                case "Before": return LabelPosition.Before;
                case "Above": return LabelPosition.Above;
                case "Before top left": return LabelPosition.Before_top_left;
                case "Before top right": return LabelPosition.Before_top_right;
                case "Before middle left": return LabelPosition.Before_middle_left;
                case "Before middle right": return LabelPosition.Before_middle_right;
                case "Before bottom left": return LabelPosition.Before_bottom_left;
                case "Before bottom right": return LabelPosition.Before_bottom_right;
                case "After": return LabelPosition.After;
                case "Below": return LabelPosition.Below;
                default: return LabelPosition.None;
            }
        }
    }
}
