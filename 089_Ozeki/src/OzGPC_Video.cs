/*
 * HTML5 video component. Source and AutoPlay live in the model and become markup, and the
 * constructor sets full width, auto height, click-to-play and a load script. Once the browser has
 * the video's metadata, that script sends the duration back through clientAction.
 * OnClientActionReceived parses the value, stores it in Duration and raises OnDurationAvailable.
 * Load, Play and Pause send one-line scripts that find the element by ID, through Execute.
 */
using System.Globalization;
using System.Text.Encodings.Web;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_Video_Model), "Video")]
    public class OzGPC_Video : OzGPC
    {

        public OzGPC_Video_Model Model
        {
            get { return base.Model as OzGPC_Video_Model; }
        }

        public string Source
        {
            get { return Model.Source; }
            set { Model.Source = value; }
        }

        public bool AutoPlay
        {
            get {
                // True only when the model holds exactly "autoplay"; setting false stores an empty
                // string.
                if (Model.AutoPlay == "autoplay")
                    return true;
                else
                    return false;
            }
            set {
                if (value)
                    Model.AutoPlay = "autoplay";
                else
                    Model.AutoPlay = string.Empty;
            }

        }

        /// <summary>
        /// Zero until the browser reports a duration; fractional seconds are truncated.
        /// </summary>
        public int Duration;

        public OzGPC_Video() : base()
        {
            CSS.Box.Width = "100%";
            CSS.Box.Height = "auto";
            CSSUpdate();
            AutoPlay = false;

            JS.Script.InitScript();

            // A click in the browser calls play() on the element itself.
            JS.Script.OnClick.Function = new OzJSFunction($"this.play();");

            // The load script is built here, so it embeds the ID the component has at
            // construction.
            requestVideoDuration();
        }

        public OzGPC_Video(string source) : this()
        {
            Source = source;
        }

        public void Load(string url, OzHttpResp resp, OzHttpSession session = null)
        {
            Source = url;
            // The URL is JavaScript-encoded and null becomes an empty string. Source is updated
            // too, so later renders match what the browser was told.
            string updateCommand = $"document.getElementById('{ID}').setAttribute('src','{JavaScriptEncoder.Default.Encode(url ?? string.Empty)}')";
            Execute(updateCommand, resp, session);

        }
        public void Play(OzHttpResp resp, OzHttpSession session = null)
        {
            string updateCommand = $"document.getElementById('{ID}').play()";
            Execute(updateCommand, resp, session);
        }

        public void Pause(OzHttpResp resp, OzHttpSession session = null)
        {
            string updateCommand = $"document.getElementById('{ID}').pause()";
            Execute(updateCommand, resp, session);
        }

        private void requestVideoDuration()
        {
            // The variable name includes the ID, so several players on one page do not overwrite
            // each other's variable. The duration is sent as "duration=<seconds>".
            string script_onLoad = $@"
var videoplayer_{ID} = document.getElementById('{ID}'); 
videoplayer_{ID}.addEventListener('loadedmetadata', function() {{ 
clientAction('{ID}','duration='+videoplayer_{ID}.duration); 
 }}); ";
            OnLoad = script_onLoad;
        }

        public event System.EventHandler<OzEventArgs<int>> OnDurationAvailable;
        private void CallOnDurationAvailable(int durationInSeconds)
        {
            OnDurationAvailable.Raise(this, new OzEventArgs<int>(durationInSeconds));
        }

        /// <summary>
        /// Ignores requests without a duration or with a value that does not parse as a finite number;
        /// a fractional value like 12.5 is truncated to whole seconds.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (!request.RequestParamList.ContainsKey("duration")) return;
            double durationInSeconds;
            // The invariant culture matches the browser's dot decimal, so "12.5" parses the same
            // on any server locale.
            if (!double.TryParse(request.RequestParamList["duration"], NumberStyles.Float, CultureInfo.InvariantCulture, out durationInSeconds)) return;
            // TryParse accepts "NaN" and "Infinity", which the HTML video duration reports for an
            // unknown length or a stream, so they are rejected here.
            if (double.IsNaN(durationInSeconds) || double.IsInfinity(durationInSeconds)) return;
            Duration = (int)durationInSeconds;
            CallOnDurationAvailable(Duration);
        }

    }
}
