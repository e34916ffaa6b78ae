/*
 * Builds a framed box as a vertical list of a caption row over a content list. The caption holds a
 * left container, laid out as a centred full-width flex row, and a right container, while the
 * content list holds Main and Footer. The other constructors chain to the default one and only
 * fill those four containers, the string version wrapping each text in a label. Dispose runs once
 * under SYNC and disposes the caption parts and containers before the base list.
 */
using System.Collections.Generic;

namespace Ozeki;

public class OzGPC_BlueBox : OzGPC_List
{
    public const string BlueBoxLabel = "BlueBoxLabel";
    public const string LabelOverflow = "BlueBoxLabelOverflow";

    public OzGPC_List Caption { get; private set; }

    public OzGPC_Container CaptionLeft { get; private set; }

    public OzGPC_Container CaptionRight { get; private set; }

    public OzGPC_Container Main { get; private set; }

    public OzGPC_Container Footer { get; private set; }

    public OzGPC_List ContentList { get; private set; }

    protected override List<OzHtmlHead> HeadElements()
    {
        List<OzHtmlHead> s = base.HeadElements();

        s.Add(new OzHtmlHead_CSS("BlueBox.css"));

        return s;
    }

    public OzGPC_BlueBox() : base()
    {
        this.Orientation = OzListItemType.Vertical;

        this.ItemDistance = "0";
   
        this.AddClass("BlueBox");

        // caption
        this.Caption = new OzGPC_List();

        this.Caption.Orientation = OzListItemType.Horizontal;
        this.Caption.ItemDistance = "0";
        this.Caption.AddClass("BlueBoxCaption");

        this.CaptionLeft = new OzGPC_Container();
        this.CaptionLeft.CSS.Box.Display = BoxDisplay.Flex;
        this.CaptionLeft.CSS.Box.AlignItems = BoxAlignItems.Center;
        this.CaptionLeft.CSS.Box.Width = "100%";
        this.CaptionLeft.CSSUpdate();

        this.CaptionRight = new OzGPC_Container();

        this.Caption.AddItems(new OzGPC[] { this.CaptionLeft, this.CaptionRight });

        this.Main = new OzGPC_Container();
        this.Main.AddClass("BlueBoxMain");
        this.Main.CSS.Background.Color = new OzColor(144, 241, 243, 246);
        this.Main.CSSUpdate();

        this.Footer = new OzGPC_Container();
        this.Footer.AddClass("BlueBoxFooter");

        this.ContentList = new OzGPC_List();
        this.ContentList.ItemDistance = "0";
        this.ContentList.AddClass("BlueBoxContent");

        // Main and Footer form the body; the outer list then stacks caption over body with no gap.
        this.ContentList.AddItems(new OzGPC[] { this.Main, this.Footer } );

        this.AddItems(new OzGPC[] { this.Caption, this.ContentList });
    }

    public OzGPC_BlueBox(OzGPC captionLeft, OzGPC captionRight, OzGPC main, OzGPC footer) : this()
    {
        // Runs after the parameterless constructor, so the containers already exist when their
        // Content is set.
        this.CaptionLeft.Content = captionLeft;
        this.CaptionRight.Content = captionRight;

        this.Main.Content = main;
        this.Footer.Content = footer;
    }

    /// <summary>
    /// Each string becomes an OzGPC_Label, so even an empty string yields a label.
    /// </summary>
    public OzGPC_BlueBox(string captionLeft, string captionRight, string main, string footer) : this(
        new OzGPC_Label(captionLeft),
        new OzGPC_Label(captionRight),
        new OzGPC_Label(main),
        new OzGPC_Label(footer))
    {

    }

    public override void Dispose()
    {
        if (this.IsDisposed == true)
        {
            return;
        }

        lock (SYNC)
        {
            // Checked again inside the lock so two concurrent calls cannot both dispose the
            // children.
            if (this.IsDisposed == true)
            {
                return;
            }

            // Each part is disposed and its property nulled; parts already null are skipped.
            if (this.Caption != null)
            {
                this.Caption.Dispose();
                this.Caption = null!;
            }

            if (this.CaptionLeft != null)
            {
                this.CaptionLeft.Dispose();
                this.CaptionLeft = null!;
            }

            if (this.CaptionRight != null)
            {
                this.CaptionRight.Dispose();
                this.CaptionRight = null!;
            }

            if (this.Main != null)
            {
                this.Main.Dispose();
                this.Main = null!;
            }

            if (this.Footer != null)
            {
                this.Footer.Dispose();
                this.Footer = null!;
            }

            base.Dispose();
        }
    }
}
