/*
 * Shows an image that links to href, opening it in a new tab.
 */
namespace Ozeki;

public class OzGPC_AddIcon : OzGPC_List
{
    public OzGPC_AddIcon(string href, string iconPath)
    {
        this.Add<OzGPC_Hyperlink>(new OzGPC_Hyperlink(href, new OzGPC_Image(iconPath), OzTargetPage._blank));
    }
}
