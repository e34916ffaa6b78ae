using System.Collections.Generic;

namespace Ozeki;

public class OzGPC_AudioSimple : OzGPC_Image
{
    protected override List<OzHtmlHead> HeadElements()
    {
        List<OzHtmlHead> s = base.HeadElements();

        s.Add(new OzHtmlHead_Script("Audio.js"));
        s.Add(new OzHtmlHead_CSS("AudioSimple.css"));
        s.Add(new OzHtmlHead_Script("AudioSimple.js"));

        return s;
    }

    public OzGPC_AudioSimple(string path) : base("/SimplePlay.svg")
    {
        this.Class = "simple-audio";

        // With no path the image renders without a click handler.
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        this.JS.Script.InitScript(OzScriptType.OnClick);

        // The path is URL-encoded and prefixed with '/' to form the URL passed to the player
        // script.
        string encodedPath = OzHttpUtility.UrlEncode(path);

        this.JS.Script.OnClick.Function = new OzJSFunction("startStopSimpleAudio('" + this.ID + "', '/" + encodedPath + "')");
        // Stops the click reaching parent elements, such as a surrounding link or row.
        this.JS.Script.OnClick.Function.IsStopPropagation = true;
    }
}
