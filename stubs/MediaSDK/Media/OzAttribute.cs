// Stand-in for the absent media SDK: the SDK's name attribute on enum members. The program reads such
// names through OzA_NiceTypeName, so this attribute is one of those.
using System;

namespace Ozeki.Media
{
    [AttributeUsage(AttributeTargets.All)]
    public class OzAttribute : OzA_NiceTypeName
    {
        public new string Name
        {
            get => base.Name;
            set => base.Name = value;
        }
    }
}
