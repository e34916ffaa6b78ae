/*
 * A browser camera view: a list holding an error label overlaid on a video element. It is driven
 * by server-sent calls to client functions such as InitCamera, StartVideo, SetImage and SaveImage.
 * Frames sent over the socket reach OnSocketActionReceived as base64 JPEG and are raised as
 * OnFrameReceived. Snapshots posted as client actions arrive as base64 PNG and are raised as
 * OnSnapshot. Dispose releases the video and its list under the SYNC lock before the base.
 */
using System;
using System.Collections.Generic;

namespace Ozeki;

public class OzGPC_Camera : OzGPC_List, IOzJPEGStreamSource
{
    /// <summary>
    /// Handlers receive raw JPEG bytes plus width and height. Either is -1 when the parameter is
    /// absent and 0 when it does not parse.
    /// </summary>
    public event EventHandler<OzEventArgs<byte[] , int , int>> OnFrameReceived;

    protected virtual void CallOnFrameReceived( byte[] data , int width , int height )
    {
        OnFrameReceived.Raise( this , new OzEventArgs<byte[] , int , int>( data , width , height ) );
    }

    public OzGPC_Video Video;
    public OzGPC_List VideoList;

    protected override List<OzHtmlHead> HeadElements()
    {
        // Returns a new list rather than extending base.HeadElements().
        return new List<OzHtmlHead>() {
                new OzHtmlHead_Script( "adapter.js" ) ,
                new OzHtmlHead_Script( "Camera.js" ) ,
            };
    }

    public OzGPC_Camera( bool autoPlay = false)
    {
        // Without a caller-supplied label, a default error label is created and placed above the
        // video.
        var errorLabel = createErrorLabel();

        initCamera( autoPlay , errorLabel );
    }

    public OzGPC_Camera( bool autoPlay , OzGPC errorLabel )
    {
        initCamera( autoPlay , errorLabel );
    }

    private void initCamera( bool autoPlay , OzGPC errorGpc )
    {
        // video
        Video = new OzGPC_Video();
        Video.Class = "streamClientCamera";
        Video.CSS.Border.Border = "1px solid #cecece";
        Video.CSS.Box.MarginTop = "0px";
        Video.CSSUpdate();

        VideoList = new OzGPC_List();
        VideoList.CSS.Box.Width = "100%";
        VideoList.CSSUpdate();


        // The error label goes in first; its negative bottom margin pulls the video up beneath it.
        VideoList.Add( errorGpc );
        VideoList.Add( Video );

        base.Add( VideoList );

        if ( autoPlay )
        {
            // Autoplay makes the video call the forced InitCamera with this camera's ID once it
            // loads.
            Video.OnLoad = "InitCamera('" + ID + "', true); ";
        }
    }

    public void SetInitialResolution( OzHttpResp resp , OzClientCameraResolutions res )
    {
        // Any enum value not matched below falls back to the Low string, which is passed verbatim
        // to SetInitialResolution on the client.
        string resString = "Low (320x240)";

        switch ( res )
        {
            case OzClientCameraResolutions.Low:
            resString = "Low (320x240)";
            break;
            case OzClientCameraResolutions.Normal:
            resString = "Normal (640x480)";
            break;
            case OzClientCameraResolutions.High:
            resString = "High (1280x720)";
            break;
        }

        resp.ExecuteInCurrentResponse( "SetInitialResolution('" + ID + "','" + resString + "')" );
    }

    public void Init( OzHttpResp r )
    {
        r.ExecuteInCurrentResponse( "InitCamera('" + ID + "')" );
    }

    public void InitForce( OzHttpResp r )
    {
        // Same as Init except it passes true as InitCamera's second argument.
        r.ExecuteInCurrentResponse( "InitCamera('" + ID + "',true)" );
    }

    public void SetImage( OzAjaxUpdateArgs e , string id )
    {
        e.Response.ExecuteInCurrentResponse( "SetImage('" + ID + "', '" + id + "');" );
    }

    private OzGPC createErrorLabel()
    {
        OzGPC errorLabel = new OzGPC_Label( "Error. Try lowering the resolution." );

        errorLabel.ID = ID + "_errorLabel1";
        errorLabel.CSS.Box.Display = BoxDisplay.Inline_Block;
        errorLabel.CSS.Box.ZIndex = "1000";
        errorLabel.CSS.Box.Margin = "40% auto -40% auto";
        errorLabel.CSS.Background.Color = OzColor.Black;
        errorLabel.CSS.Color.Color = OzColor.White;
        errorLabel.CSSUpdate();
        return errorLabel;
    }

    public void Play( OzHttpResp r )
    {
        // Unlike Pause, StartVideo is called without the camera ID.
        r.ExecuteInCurrentResponse( "StartVideo()" );
    }

    public void Pause( OzHttpResp r )
    {
        r.ExecuteInCurrentResponse( "StopVideo('" + ID + "')" );
    }

    public void StartStream( OzHttpResp r )
    {
        r.ExecuteInCurrentResponse( "StartStreamWhenCameraReady('" + ID + "')" );
    }

    public void StopStream( OzHttpResp r )
    {
        r.ExecuteInCurrentResponse( "StopStream()" );
    }

    /// <summary>
    /// Incoming camera frame processing.
    /// </summary>
    /// <param name="request">Incoming REQUEST data.</param>
    public override void OnSocketActionReceived( OzHttpRequestParams request )
    {
        try
        {
            int width = -1;
            int height = -1;

            // A request without an image parameter is ignored.
            if ( !request.RequestParamList.TryGetValue( "image" , out string data ) )
            {
                return;
            }
            if ( request.RequestParamList.TryGetValue( "width" , out string widthStr ) )
            {
                int.TryParse( widthStr , out width );
            }
            if ( request.RequestParamList.TryGetValue( "height" , out string heightStr ) )
            {
                int.TryParse( heightStr , out height );
            }


            // URL-decodes the data, strips the JPEG data-URL prefix, then base64-decodes it. The
            // empty catch drops any exception from decoding or from the handlers, so the frame is
            // skipped silently.
            byte[] imageBytes = Convert.FromBase64String( CyneTraStrings.UrlDecode( data ).Replace( "data:image/jpeg;base64," , string.Empty ) );
            CallOnFrameReceived( imageBytes , width , height );

        }
        catch
        { }
    }

    public void TakeSnapshot( OzAjaxUpdateArgs e )
    {
        e.Response.ExecuteInCurrentResponse( "SaveImage('" + ID + "')" );
    }

    public override void OnClientActionReceived( OzHttpRequestParams request )
    {
        if ( !request.RequestParamList.TryGetValue( "image" , out string value ) )
        {
            return;
        }

        // Strips the PNG data-URL prefix; anything under 30 characters left is treated as no image
        // and ignored.
        value = value.Replace( "data:image/png;base64," , string.Empty );

        if ( value.Length < 30 )
        {
            return;
        }

        OzImage img = OzGPC_Image.ConvertFromBase64( value );

        ImageChangedArgs ie = new ImageChangedArgs( request , img );
        CallOnSnapshot( ie );
    }

    public event EventHandler<ImageChangedArgs> OnSnapshot;

    private void CallOnSnapshot( ImageChangedArgs e )
    {
        OnSnapshot.Raise( this , e );
    }

    public override void Dispose()
    {
        // IsDisposed is checked before and again inside the lock, so a second concurrent Dispose
        // returns without touching the children.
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

            if ( Video != null )
            {
                Video.Dispose();
                Video = null;
            }

            if ( VideoList != null )
            {
                VideoList.Dispose();
                VideoList = null;
            }

            base.Dispose();
        }
    }

}
