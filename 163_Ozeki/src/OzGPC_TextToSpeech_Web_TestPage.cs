/*
 * Builds a small test page for the browser text-to-speech connection: a text area above a row of
 * Pause, Cancel and Speak buttons whose clicks call client-side functions, with
 * TextToSpeechTest.js added to the page head. The server side accepts an "OnSpeak" client action
 * carrying "text" and hands it to OzC_TextToSpeech_Web.Speak together with the user and a combined
 * session and tab key. OzGPC_TextToSpeech_Web_TestPage wraps the test control in a full-size
 * container and stretches its inner list and text area to fill it.
 */
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// This class is the GPC for the test page of the TextToSpeech component.
    /// </summary>
    public class OzGPC_TextToSpeech_Web_Test : OzGPC_List
    {
        /// <summary>
        /// Connection that receives the text. If it is null, client actions are ignored.
        /// </summary>
        private OzC_TextToSpeech_Web _textToSpeech;

        /// <summary>
        /// The text area where we can enter the text we wish to speak
        /// </summary>
        public OzGPC_TextArea TextArea;

        /// <summary>
        /// The list that contains the text area and the list of buttons
        /// </summary>
        public OzGPC_List List;

        /// <summary>
        /// Gray button 90px wide with a 20px icon. Its click is handled only by the page script.
        /// </summary>
        private OzGPC createButtonPause()
        {
            var button = new OzGPC_ButtonWithImage("Pause_Icon.svg", "Pause", "20px", "20px");
            button.Class = "OzGrayControlButton OzControlButton";

            button.CSS.Box.Width = "90px";

            // Passes its own ID and both label and icon pairs, so the script can switch the button
            // between Pause and Play.
            button.JS.Script.OnClick.Function.Custom = $"StartStopTextToSpeech('{button.ID}', " +
                $"'Pause', 'Pause_Icon.svg', 'Play', 'Play_Icon.svg');";

            button.CSSUpdate();

            return button;
        }

        private OzGPC createButtonCancel()
        {
            var button = new OzGPC_ButtonWithImage("error_top_menu.svg", "Cancel", "20px", "20px");
            button.Class = "OzGrayControlButton OzControlButton";

            button.CSS.Box.Width = "90px";

            // Takes no arguments; the script call is the same for every instance of the page.
            button.JS.Script.OnClick.Function.Custom = $"CancelAllSpeech();";

            button.CSSUpdate();

            return button;
        }

        private OzGPC createButtonSpeak()
        {
            var button = new OzGPC_ButtonWithImage("Speech_to_Text.svg", "Speak", "22px", "22px");
            button.Class = "OzGreenControlButton OzControlButton";

            button.CSS.Box.Width = "95px";
            button.CSS.Box.MarginLeft = "auto";

            // Reads TextArea.ID, so createTextArea must already have run. Init keeps that order by
            // adding the text area before the button list.
            button.JS.Script.OnClick.Function.Custom = $"SpeakSelectedText('{ID}', '{TextArea.ID}');";

            button.CSSUpdate();

            return button;
        }

        /// <summary>
        /// A call when we speak a test text and the clientAction paramter value is "OnSpeak". 
        /// Create a speech from the text
        /// </summary>
        /// <param name="request"></param>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (_textToSpeech == null)
            {
                return;
            }

            // Only "OnSpeak" is handled; any other action, or a missing "ca", is ignored.
            if (!request.RequestParamList.TryGetValue("ca", out string clientAction) ||
                clientAction != "OnSpeak")
            {
                return;
            }

            string text = string.Empty;
            // TryGetValue sets text to null when the key is absent, which replaces the
            // empty-string start value. The IsNullOrEmpty check below covers both cases.
            request.RequestParamList.TryGetValue("text", out text);

            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // The third argument joins the session ID and the browser tab ID with a semicolon, for
            // example "S1;T2".
            _textToSpeech.Speak(text, request.Session.UserID, request.Session.ID + ";" + request.BrowserTabID);
        }

        /// <inheritdoc/>
        protected override List<OzHtmlHead> HeadElements()
        {
            var elements = base.HeadElements();
            elements.Add(new OzHtmlHead_Script("TextToSpeechTest.js"));

            return elements;
        }

        /// <summary>
        /// Creates an instance of <see cref="OzGPC_TextToSpeech_Web_Test"/>.
        /// </summary>
        /// <param name="textToSpeech"></param>
        public OzGPC_TextToSpeech_Web_Test(OzC_TextToSpeech_Web textToSpeech)
            : base()
        {
            // No gap between this control's own items; the inner List sets its own 5px spacing and
            // padding.
            ItemDistance = "0";
            _textToSpeech = textToSpeech;

            // Runs after _textToSpeech is set, so the public TextArea and List fields are filled
            // in before the constructor returns.
            Init();
        }

        private void Init()
        {
            List = new OzGPC_List();
            List.ItemDistance = "5px";
            List.CSS.Box.Padding = "5px";
            List.CSS.Background.Background = "lightgrey";

            List.CSSUpdate();

            // The text area must be created before the button list, because the Speak button reads
            // TextArea.ID.
            List.Add(createTextArea());
            List.Add(CreateButtonList());

            Add(List);
        }

        private OzGPC createTextArea()
        {
            TextArea = new OzGPC_TextArea();

            TextArea.Placeholder = "Please enter the text you wish to convert to speech, then click the 'Speak' button below.";

            TextArea.CSS.Box.MaxWidth = "350px";
            TextArea.CSS.Box.MinWidth = "220px";
            TextArea.CSSUpdate();

            return TextArea;
        }

        private OzGPC CreateButtonList()
        {
            var list = new OzGPC_List();

            // Lays the buttons out in one horizontal row with 10px between them, across the full
            // width.
            list.Orientation = OzListItemType.Horizontal;
            list.ItemDistance = "10px";
            list.CSS.Box.Width = "100%";

            list.CSSUpdate();

            list.Add(createButtonPause());
            list.Add(createButtonCancel());
            list.Add(createButtonSpeak());

            return list;
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            // IsDisposed is checked again under SYNC, so two concurrent Dispose calls run the body
            // only once.
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                // The text area is disposed and its field cleared before the base dispose runs.
                if (TextArea != null)
                {
                    TextArea.Dispose();
                    TextArea = null;
                }

                base.Dispose();
            }
        }
    }

    /// <summary>
    /// A test page for OzGPC_TextToSpeech_Web
    /// </summary>
    public class OzGPC_TextToSpeech_Web_TestPage : OzGPC_Container
    {
        /// <summary>
        /// Creates an instance of <see cref="OzGPC_TextToSpeech_Web_TestPage"/>.
        /// </summary>
        public OzGPC_TextToSpeech_Web_TestPage(OzC_TextToSpeech_Web tts)
            : base()
        {
            CSS.Box.Width = "100%";
            CSS.Box.Height = "100%";
            CSSUpdate();

            Init(tts);
        }

        private void Init(OzC_TextToSpeech_Web tts)
        {
            // The constructor has already built List and TextArea, so their public fields can be
            // restyled here.
            var testGPC = new OzGPC_TextToSpeech_Web_Test(tts);

            testGPC.CSS.Box.Width = "100%";
            testGPC.CSS.Box.Height = "100%";
            testGPC.CSSUpdate();

            testGPC.List.CSS.Box.Width = "100%";
            testGPC.List.CSS.Box.Height = "100%";
            testGPC.List.CSSUpdate();

            // Removes the resize handle and the 220px to 350px width limits set in createTextArea,
            // so the text area can fill the page at 100%.
            testGPC.TextArea.CSS.Basic.Resize = BasicUIResize.None;
            testGPC.TextArea.CSS.Box.MinWidth = "unset";
            testGPC.TextArea.CSS.Box.MaxWidth = "unset";

            testGPC.TextArea.CSS.Box.Width = "100%";
            testGPC.TextArea.CSS.Box.Height = "100%";
            testGPC.TextArea.CSSUpdate();

            // The test control becomes the container's only content.
            Content = testGPC;
        }
    }
}
