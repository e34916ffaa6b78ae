/*
 * Lays out a text label followed by the given component as one horizontal responsive row, with the
 * label first.
 */
namespace Ozeki;

public class OzGPC_LabeledComponent : OzGPC_List
{
    public OzGPC_LabeledComponent(string label, OzGPC comp)
    {        
        Orientation = OzListItemType.Horizontal; 
        IsResponsive = true;
        Add<OzGPC_Label>(new OzGPC_Label(label));
        Add(comp);
    }    
}    
