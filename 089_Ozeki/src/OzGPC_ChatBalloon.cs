/*
 * A chat bubble: a list whose first item is the content, a label by default, followed by a span
 * styled as the arrow. ChatStyle sets the CSS classes for the arrow side. TabDistance maps to the
 * margin on the side facing away from the arrow. Background colours the bubble and the arrow's
 * left and right borders together. The constructor adds the arrow before the Background setter
 * runs, because that setter writes to the arrow.
 */
using System.Collections.Generic;

namespace Ozeki;


/// <summary>
/// Make a Label looking like a chat bubble with color and a back arrow
/// </summary>
public class OzGPC_ChatBalloon : OzGPC_List
{
    /// <summary>
    /// Byte-backed enum; the nice names give the lowercase display text.
    /// </summary>
    public enum ArrowDirection : byte
    {
        [OzA_NiceTypeName( "left" )]
        Left = 0 ,

        [OzA_NiceTypeName( "right" )]
        Right = 1
    }

    private OzGPC _content;
    private ArrowDirection _chatStyle;

    protected override List<OzHtmlHead> HeadElements()
    {
        List<OzHtmlHead> headItemList = base.HeadElements();

        headItemList.Add( new OzHtmlHead_CSS( "ChatBalloon.css" ) );

        return headItemList;
    }

    public OzGPC Content
    {
        get
        {
            return _content;
        }
        set
        {
            // Removes the old content and inserts the new one at index 0, so the content always
            // stays before the arrow.
            Remove( _content , true );
            _content = value;
            Insert( 0 , _content , "auto" , "auto" );
        }
    }

    public OzGPC_Span Arrow { get; private set; }

    public string Background
    {
        get
        {
            return CSS.Background.Background;
        }
        set
        {
            // Skips the update when the value is unchanged. Otherwise it restyles the bubble and
            // sets the arrow's left and right border colours to match.
            if ( CSS.Background.Background != value )
            {
                CSS.Background.Background = value;
                CSSUpdate();

                Arrow.CSS.Border.LeftColorStr = value;
                Arrow.CSS.Border.RightColorStr = value;
                Arrow.CSSUpdate();
            }
        }
    }

    public string TabDistance
    {
        get
        {
            // Left uses the right margin and Right uses the left margin. For example, a left-arrow
            // bubble with TabDistance "40px" gets margin-right 40px.
            switch ( ChatStyle )
            {
                case ArrowDirection.Left:
                return CSS.Box.MarginRight;
                case ArrowDirection.Right:
                return CSS.Box.MarginLeft;
                default:
                return CSS.Box.MarginRight;
            }
        }
        set
        {
            switch ( ChatStyle )
            {
                case ArrowDirection.Left:
                CSS.Box.MarginRight = value;
                break;
                case ArrowDirection.Right:
                CSS.Box.MarginLeft = value;
                break;
            }
            // CSSUpdate runs even when no case matched, so other values change nothing but still
            // re-send the styles.
            CSSUpdate();
        }
    }

    public ArrowDirection ChatStyle
    {
        get
        {
            return _chatStyle;
        }
        set
        {
            // The value is always stored; Class changes only for Left and Right. An existing
            // TabDistance margin stays on its old side.
            _chatStyle = value;

            switch ( value )
            {
                case ArrowDirection.Left:
                Class = "chatbubble chatarrowleft";
                break;
                case ArrowDirection.Right:
                Class = "chatbubble chatarrowright";
                break;
                default:
                break;
            }
        }
    }

    /// <summary>
    /// Constructor of a chat balloon
    /// </summary>
    /// <param name="chatStyle">Direction of the chat balloon</param>
    public OzGPC_ChatBalloon( ArrowDirection chatStyle = ArrowDirection.Left , string text = "" )
    {
        // Removes the spacing between the content and the arrow.
        ItemDistance = "0";

        ChatStyle = chatStyle;

        Content = new OzGPC_Label( text );

        Arrow = new OzGPC_Span();
        Arrow.Class = "chatarrow";
        Add( Arrow );

        // Picks a default colour per side through the Background setter, so the arrow is coloured
        // too.
        switch ( chatStyle )
        {
            case ArrowDirection.Left:
            Background = "rgb(199,237,252)";
            break;
            case ArrowDirection.Right:
            Background = "rgb(229,247,253)";
            break;
            default:
            {}
            break;
        }
    }

    /// <summary>
    /// Updates the chat balloons background color (uses the CSS property Background.Background)
    /// </summary>
    public void RefreshBackground()
    {
        // Re-sends the styles of both the bubble and the arrow.
        RefreshStyle();
        Arrow.RefreshStyle();
    }

    public override void Dispose()
    {
        if ( IsDisposed )
        {
            return;
        }
        lock ( SYNC )
        {
            if ( IsDisposed )
            {
                return;
            }

            if ( Arrow != null )
            {
                Arrow.Dispose();
                Arrow = null;
            }

            if ( _content != null )
            {
                _content.Dispose();
                _content = null;
            }
        }

        // Called after the lock is released, once the arrow and the content have been disposed
        // inside it.
        base.Dispose();
    }
}
