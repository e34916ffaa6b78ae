using System;

namespace Ozeki
{
    /// <summary>
    /// A label showing the display name of an enum value.
    /// </summary>
    public class OzGPC_LabelEnum : OzGPC_Label
    {
        public OzGPC_LabelEnum(object value)
        {
            Text = value is Enum e ? OzA_NiceTypeName.Get(e) : value?.ToString() ?? "";
        }
    }
}
