/*
 * A two-character hex text box that edits one byte. The value is rendered as two uppercase hex
 * digits. On the client, key-ups run checkHexValue and a change runs sendHexValue. The resulting
 * OnChange client action carries the text in a Hex parameter, which is converted back with
 * FromHexByte. The placeholder is kept in the model as a complete HTML attribute.
 */
using System;
using System.Collections.Generic;

namespace Ozeki;

[ OzA_Model( typeof( OzGPC_TextBox_Model ) , "TextBox" ) ]
public class OzGPC_ByteEditor : OzGPC_Input<byte>
{
    public string Placeholder
    {
        get
        {
            if ( string.IsNullOrEmpty( Model.Placeholder ) )
            {
                return null;
            }

            // Strips the attribute wrapper, e.g. stored placeholder="00" returns 00; any quote
            // inside the text is removed too.
            return Model.Placeholder.Replace( "placeholder=\"" , "" ).Replace( "\"" , "" );
        }
        set
        {
            if ( !string.IsNullOrEmpty( value ) )
            {
                Model.Placeholder = "placeholder=\"" + value + "\"";

                return;
            }

            Model.Placeholder = null;
        }
    }

    public new OzGPC_TextBox_Model Model
    {
        get
        {
            return base.Model as OzGPC_TextBox_Model;
        }
    }

    protected override List<OzHtmlHead> HeadElements()
    {
        List<OzHtmlHead> headItemList = base.HeadElements();


        headItemList.Add( new OzHtmlHead_Script( "ByteEditor.js" ) );

        return headItemList;
    }

    public override void SetValue( object value )
    {
        if ( value is byte )
        {
            base.SetValue( value );

            return;
        }

        // Any value that is not a boxed byte, such as an int 5 or null, resets the value to 0.
        base.SetValue( ( byte )0 );
    }

    public override bool TryParse( OzHttpRequestParams request , object sender , string from , out object to )
    {
        // Always reports success; the text is converted with FromHexByte without any check here.
        to = ( byte )CyneTraStrings.FromHexByte( from );

        return true;
    }

    public OzGPC_ByteEditor() : this( string.Empty , string.Empty )
    {}

    public OzGPC_ByteEditor( string name = "" , string placeholder = "" )
    {
        Value = 0;


        Model.Name = name;
        Model.MaxLength = "maxlength=\"2\"";
        Model.SpellCheck = "spellcheck=\"false\"";

        Placeholder = placeholder;

        CSS.Box.Width = "60px";

        CSSUpdate();


        // The base OnInput script is removed and replaced by a key-up check plus a send on change.
        JS.Script.RemoveScript( OzScriptType.OnInput );

        JS.Script.InitScript( OzScriptType.OnKeyUp );
        JS.Script.OnKeyUp.Function = new OzJSFunction( "checkHexValue(this);" );

        JS.Script.InitScript( OzScriptType.OnChange );
        JS.Script.OnChange.Function = new OzJSFunction( "sendHexValue(this);" );
    }

    public override void OnClientActionReceived( OzHttpRequestParams request )
    {
        // Only OnChange actions are handled; any other ca, or none at all, leaves Value unchanged.
        if ( ( request.RequestParamList.ContainsKey( "ca" ) && ( request.RequestParamList["ca"] == "OnChange" ) ) )
        {
            string txt = request.RequestParamList["Hex"];

            Value = ( byte )CyneTraStrings.FromHexByte( txt );
        }
    }

    public override string ToHtmlString( byte value )
    {
        // Formats the Value property, not the parameter, e.g. 10 becomes "0A".
        return Value.ToString( "X2" );
    }
}
