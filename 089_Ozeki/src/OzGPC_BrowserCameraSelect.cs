/*
 * Lays out a camera picker: a horizontal list with a camera combo box first and an OzGPC_Camera
 * after it. ImageChangedArgs carries a decoded snapshot image together with the request it came
 * in. When the combo changes, the client runs OnCameraChanged and then sends an OnChange client
 * action. The enable handler rewrites the camera video's OnLoad script to force camera
 * initialisation. It then refreshes the video and relabels its own button.
 */
using System.Collections.Generic;

namespace Ozeki;

/// <summary>
/// Built by OzGPC_Camera.OnClientActionReceived, which passes the request and the decoded image
/// into this constructor.
/// </summary>
public class ImageChangedArgs : OzAjaxUpdateArgs
{
    public OzImage Image { get; private set; }

    public ImageChangedArgs( OzHttpRequestParams request , OzImage img ) : base( request )
    {
        Image = img;
    }
}

public class OzGPC_BrowserCameraSelect : OzGPC_List
{
    public OzGPC_Camera Camera;
    public OzGPC_ComboBox CameraCombo;

    private OzGPC_Button _buttonEnableCamera;


    protected override List<OzHtmlHead> HeadElements()
    {
        // Appends to the base head elements instead of replacing them, so the list's own head
        // items stay in place.
        List<OzHtmlHead> headItemList = base.HeadElements();


        headItemList.Add( new OzHtmlHead_Script( "adapter.js" ) );
        headItemList.Add( new OzHtmlHead_Script( "Camera.js" ) );
        headItemList.Add( new OzHtmlHead_CSS( "ClientPhotographer.css" ) );

        return headItemList;
    }

    public OzGPC_BrowserCameraSelect( OzGPC_Camera camera )
    {
        init( camera );
    }

    private void init( OzGPC_Camera camera )
    {
        // The combo is added before the camera, so in this horizontal list it renders to the
        // camera's left.
        Orientation = OzListItemType.Horizontal;


        Add( cameraComboBox() );

        Camera = camera;
        Add( Camera );
    }

    public OzGPC_BrowserCameraSelect()
    {
        // Camera(true) is the autoplay variant, so its video's OnLoad already calls InitCamera
        // with the force flag.
        var camera = new OzGPC_Camera( true );


        init( camera );
    }

    private OzGPC cameraComboBox()
    {
        CameraCombo = new OzGPC_ComboBox( "Camera" );

        // The ID is built from this list's ID at construction time, e.g. "x" gives
        // "x_cameraCombo".
        CameraCombo.ID = ID + "_cameraCombo";
        CameraCombo.CSS.Box.MarginTop = "0px";
        CameraCombo.CSS.Box.Display = BoxDisplay.Inline_Block;
        CameraCombo.CSSUpdate();

        CameraCombo.JS.Script.InitScript( OzScriptType.OnChange );
        // The client handler runs first, then clientAction reports the change to the server with
        // ca set to OnChange.
        CameraCombo.JS.Script.OnChange.Function = new OzJSFunction( "OnCameraChanged(event); clientAction(this.id, ca='OnChange');" );


        CameraCombo.SetValue( OzClientCameraResolutions.Normal );


        return CameraCombo;
    }

    private OzGPC cameraControlButtons()
    {
        _buttonEnableCamera = new OzGPC_Button( "Enable camera" );
        _buttonEnableCamera.AddClass( "cameraButton" );
        _buttonEnableCamera.JS.OnClick += EnableCamera_OnClick;

        // Wraps the single enable button in a vertical list.
        OzGPC_List returnone = new OzGPC_List(){ Orientation = OzListItemType.Vertical };
        returnone.AddItems( _buttonEnableCamera );

        return returnone;
    }

    private void EnableCamera_OnClick( object sender , OzAjaxUpdateArgs e )
    {
        // Sets the forced InitCamera call as OnLoad before Refresh, so the re-rendered video runs
        // it.
        Camera.Video.OnLoad = "InitCamera('" + Camera.ID + "', true); ";
        Camera.Refresh();

        _buttonEnableCamera.Label = "Refresh camera";
        _buttonEnableCamera.Refresh();
    }
}
