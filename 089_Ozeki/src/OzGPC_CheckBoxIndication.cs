/*
 * Small 16x16 indicators for a yes/no state. The label variant shows ☑ or ☐ characters. The image
 * variants choose an SVG source: OnOnly shows its image only when checked and empty.svg otherwise.
 * Optional maps a three-state enum to three images. The plain variant maps a bool, or an
 * Enabled/Disabled enum, to connected and disconnected images. Each variant sets its size before
 * choosing the text or source.
 */
namespace Ozeki;

[ OzA_NiceTypeName( "Checkbox" ) , OzA_SelectableDisplay ]
public class OzGPC_CheckboxIndicationLabel : OzGPC_Label
{
    public OzGPC_CheckboxIndicationLabel( bool isChecked , string checkedlabel , string uncheckedlabel )
    {
        CSS.Box.Width = "16px";
        CSS.Box.Height = "16px";
        CSSUpdate();

        if ( isChecked )
        {
            Text = checkedlabel;
        }
        else
        {
            Text = uncheckedlabel;
        }
    }

    /// <summary>
    /// Defaults to the ballot-box characters for checked and unchecked.
    /// </summary>
    public OzGPC_CheckboxIndicationLabel( bool isChecked ) : this( isChecked , "☑" , "☐" )
    {}
}

public class OzGPC_CheckboxIndicationOnOnly : OzGPC_Image
{
    public OzGPC_CheckboxIndicationOnOnly( bool isChecked , string checkedimage )
    {
        CSS.Box.Width = "16px";
        CSS.Box.Height = "16px";
        CSSUpdate();

        if ( isChecked )
        {
            Src = checkedimage;
        }
        else
        {
            Src = "empty.svg";
        }
    }

    public OzGPC_CheckboxIndicationOnOnly( bool isChecked ) : this( isChecked , "green_connected.svg" )
    {}
}

public class OzGPC_CheckboxIndicationOptional : OzGPC_Image
{
    public OzGPC_CheckboxIndicationOptional( OzEnum_TrueFalseUndefined isChecked , string checkedimage , string uncheckedimage , string emptyImage )
    {
        CSS.Box.Width = "16px";
        CSS.Box.Height = "16px";
        CSSUpdate();

        if ( isChecked == OzEnum_TrueFalseUndefined.True )
        {
            Src = checkedimage;
        }
        else if ( isChecked == OzEnum_TrueFalseUndefined.False )
        {
            Src = uncheckedimage;
        }
        else
        {
            Src = emptyImage;
        }
    }

    public OzGPC_CheckboxIndicationOptional( OzEnum_TrueFalseUndefined isChecked ) : this( isChecked , "green_connected.svg" , "red_disconnected.svg" , "empty.svg" )
    {}
}

public class OzGPC_CheckboxIndication : OzGPC_Image
{
    public OzGPC_CheckboxIndication( bool isChecked , string checkedimage , string uncheckedimage )
    {
        CSS.Box.Width = "16px";
        CSS.Box.Height = "16px";
        CSSUpdate();

        if ( isChecked )
        {
            Src = checkedimage;
        }
        else
        {
            Src = uncheckedimage;
        }
    }

    public OzGPC_CheckboxIndication( bool isChecked ) : this( isChecked , "green_connected.svg" , "red_disconnected.svg" )
    {}

    /// <summary>
    /// Every value other than Enabled counts as unchecked.
    /// </summary>
    public OzGPC_CheckboxIndication( OzEnum_EnabledDisabled isChecked ) : this( isChecked == OzEnum_EnabledDisabled.Enabled )
    {}
}
