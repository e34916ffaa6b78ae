using System;

namespace Ozeki
{
    /// <summary>
    /// The help page of one API example on the API Help tree: its description and code, and links
    /// to the commands it uses.
    /// </summary>
    public class OzGPC_Api_Example : OzGPC_List
    {
        public event EventHandler<OzEventArgs<Type>> OnRelatedCommandClicked;

        public OzGPC_Api_Example(Type exampleType)
        {
            AddClass(nameof(OzGPC_Api_Example));
            var example = (OzApi_Example)Activator.CreateInstance(exampleType, true);
            Add(new OzGPC_Header(OzA_NiceTypeName.GetName(exampleType), OzHeaderType.H2));
            Add(example.GetHelp());

            Add(new OzGPC_Header("Related commands", OzHeaderType.H3));
            foreach (Type commandType in example.CommandTypes)
            {
                var link = new OzGPC_Button(OzA_NiceTypeName.GetName(commandType));
                link.JS.OnClick += (s, e) => OnRelatedCommandClicked.Raise(this, new OzEventArgs<Type>(commandType));
                Add(link);
            }
        }
    }
}
