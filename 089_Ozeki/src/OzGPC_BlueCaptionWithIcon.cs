/*
 * Builds a horizontal caption row of a label and any number of 30 px icons, five pixels apart,
 * styled by BlueCaptionWithIcon.css. The label goes before the icons unless iconFirst is true. The
 * string constructors funnel into the list-based one, while the OzGPC constructor adds the given
 * control alone.
 */
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Reflection.PortableExecutable;


namespace Ozeki;

public class OzGPC_BlueCaptionWithIcon : OzGPC_List
{
    protected override List<OzHtmlHead> HeadElements()
    {
        List<OzHtmlHead> s = base.HeadElements();

        s.Add(new OzHtmlHead_CSS("BlueCaptionWithIcon.css"));

        return s;
    }

    /// <summary>
    /// Passes an empty icon list, giving a label only.
    /// </summary>
    public OzGPC_BlueCaptionWithIcon(string title) : this(title, new List<string>())
    {

    }
 
    public OzGPC_BlueCaptionWithIcon(string title, string iconName, bool iconFirst = false) : this(title, new List<string>(new string[] { iconName }), iconFirst)
    {
        
    }

    public OzGPC_BlueCaptionWithIcon(OzGPC title)
    {
        this.Orientation = OzListItemType.Horizontal;
        this.ItemDistance = "5px";
        this.initClass();
        this.Add(title);
    }

    public OzGPC_BlueCaptionWithIcon(string title, List<string> iconNames, bool iconFirst = false)
    {
        this.Orientation = OzListItemType.Horizontal;
        this.ItemDistance = "5px";
        this.initClass();

        OzGPC_Label l = new OzGPC_Label(title);

        if (iconFirst == false)
        {
            this.Add<OzGPC_Label>(l);
        }
            
        foreach (string iconName in iconNames)
        {
            // An icon whose image fails to build is skipped silently, so the caption still shows
            // the label and the other icons.
            try
            {
                OzGPC_Image i = new OzGPC_Image(iconName);

                i.CSS.Box.MarginTop = "0";
                i.CSS.Box.Width = "30px";
                i.CSSUpdate();

                this.Add<OzGPC_Image>(i);
            }
            catch
            {

            }
        }

        if (iconFirst == true)
        {
            this.Add<OzGPC_Label>(l);
        }
    }

    private void initClass()
    {
        this.Class = "BlueCaptionWithIcon";
    }
}
