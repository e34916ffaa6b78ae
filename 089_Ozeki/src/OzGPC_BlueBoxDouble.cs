/*
 * Lays out two blue boxes side by side: a left container fixed at 290 px and a right container
 * with flex 1 taking the rest, inside a full-height row that hides overflow. Each side starts with
 * an empty OzGPC_BlueBox, and LeftBox and RightBox swap those contents.
 */
namespace Ozeki;

public class OzGPC_BlueBoxDouble : OzGPC_List
{
    protected OzGPC_Container LeftContainer;

    public OzGPC_BlueBox LeftBox
    {
        get
        {
            return (OzGPC_BlueBox)LeftContainer.Content;
        }

        set
        {
            // A null box is ignored, keeping the current one; RightBox has no such check.
            if (value == null)
            {
                return;
            }

            LeftContainer.Content = value;
            // The new box gets the same 290 px width cap as its container and fills its height.
            LeftContainer.Content.CSS.Box.Width = "290px";
            LeftContainer.Content.CSS.Box.MaxWidth = "290px";
            LeftContainer.Content.CSS.Box.Height = "100%";
            LeftContainer.Content.CSSUpdate();
        }
    }

    protected OzGPC_Container RightContainer;

    public OzGPC_BlueBox RightBox
    {
        get
        {
            return (OzGPC_BlueBox)RightContainer.Content;
        }

        set
        {
            RightContainer.Content = value;
        }
    }

    public OzGPC_BlueBoxDouble()
    {
        this.Orientation = OzListItemType.Horizontal;
        this.ItemDistance = "0";
        this.CSS.Box.Height = "100%";
        this.CSS.Box.Flex = "1";
        this.CSS.Box.Overflow = BoxOverflow.Hidden;
        this.CSSUpdate();

        // left
        this.LeftContainer = new OzGPC_Container();
        this.LeftContainer.Content = new OzGPC_BlueBox();
        this.LeftContainer.CSS.Box.Width = "290px";
        this.LeftContainer.CSS.Box.MaxWidth = "290px";
        this.LeftContainer.CSS.Box.Display = BoxDisplay.Flex;
        this.LeftContainer.CSSUpdate();

        // right
        this.RightContainer = new OzGPC_Container();
        this.RightContainer.CSS.Box.Flex = "1";
        this.RightContainer.CSSUpdate();

        this.RightContainer.Content = new OzGPC_BlueBox();
        // The right box fills its container's height.
        this.RightContainer.Content.CSS.Box.Height = "100%";
        this.RightContainer.Content.CSSUpdate();

        // add "rows"
        this.AddItems(new OzGPC[] { this.LeftContainer, this.RightContainer });
    }
}
