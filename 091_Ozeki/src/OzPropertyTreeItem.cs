/*
 * A property descriptor placed in a tree. It copies a descriptor's fields, adds the property's
 * value and links to a parent descriptor and parent object, which the constructor leaves null.
 */
namespace Ozeki
{
    [System.Serializable]
    public class OzPropertyTreeItem : OzPropertyDesc
    {
        public OzPropertyDesc ParentDescription;
        public object ParentObject;
        public object PropValue;
        public object GeneratedInput;
        
        public OzPropertyTreeItem(OzPropertyDesc propertyDescription, object propval=null) : base(propertyDescription)
        {
            PropValue = propval;
            ParentObject = null;
            ParentDescription = null;
        }

        public override string ToString()
        {
            return Info.Name + " (" + PropertyType.ToString() + ")";
        }
        
    }
}
