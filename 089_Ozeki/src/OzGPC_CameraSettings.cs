/*
 * A settings panel with an optional bold "Resolution:" label above an enum combo of camera
 * resolutions that starts at Normal. Changing the combo runs the client OnResChanged and then
 * sends an OnChange client action. Its IOzInputCollection members do nothing. Its TryParse always
 * succeeds with an empty string.
 */
using System.Collections.Generic;

namespace Ozeki;

public class OzGPC_CameraSettings : OzGPC_List, IOzInputCollection, IName
{
    public OzGPC_ComboBox_Enum<OzClientCameraResolutions> Resolution;

    protected override List<OzHtmlHead> HeadElements()
    {
        List<OzHtmlHead> headItemList = base.HeadElements();


        headItemList.Add( new OzHtmlHead_Script( "CameraSettings.js" ) );

        return headItemList;
    }

    public OzGPC_CameraSettings() : this( true )
    {}

    public OzGPC_CameraSettings( bool displayResolutionLabel )
    {
        if ( displayResolutionLabel )
        {
            OzGPC_Label resolutionLabel = new OzGPC_Label( "Resolution:" );
            resolutionLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
            resolutionLabel.CSSUpdate();
            Add( resolutionLabel );
        }

        Resolution = new OzGPC_ComboBox_Enum<OzClientCameraResolutions>();

        // The combo's ID comes from the panel's ID at construction, e.g. "p" gives "p_resCombo".
        Resolution.ID = ID + "_resCombo";
        Resolution.CSS.Box.MarginTop = "0px";
        Resolution.CSSUpdate();

        Resolution.JS.Script.InitScript( OzScriptType.OnChange );
        Resolution.JS.Script.OnChange.Function = new OzJSFunction( "OnResChanged(event); clientAction(this.id, ca='OnChange');" );


        Resolution.SetValue( OzClientCameraResolutions.Normal );


        Add( Resolution );
    }

    public override void Dispose()
    {
        if ( IsDisposed )
        {
            return;
        }
        // Checks IsDisposed again under SYNC, so concurrent calls dispose the combo only once.
        lock ( SYNC )
        {
            if ( IsDisposed )
            {
                return;
            }

            if ( Resolution != null )
            {
                Resolution.Dispose();
                Resolution = null;
            }

            base.Dispose();
        }
    }

    public string Name { get; set; }

    public void SetValue( object item , OzPropertyTreeItem ex )
    {
        return;
    }

    public void SetValueOfObject( Dictionary<string , string> from , object obj , OzPropertyTreeItem reflection )
    {
        return;
    }

    public bool TryParse( OzHttpRequestParams request , object sender , Dictionary<string , string> from , object obj , OzPropertyTreeItem reflection , out object to , List<OzInvalidValue> invalidValues )
    {
        // Ignores every input and always succeeds with an empty string, adding nothing to
        // invalidValues.
        to = string.Empty;
        return true;
    }
}
