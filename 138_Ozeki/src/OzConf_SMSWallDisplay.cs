/*
 * Holds the SMS wall's display settings: header text and placement, message count and delay,
 * layout, emojis, animation, balloon and font colors, and the background image. Every setting
 * except the background is a serialized property edited through a generated form, with defaults
 * set in the constructor. The background is saved only as its ID. After loading, OnDeserialized
 * looks that ID up in the OzBackgroundManager singleton, and the Background getter falls back to
 * the background that sorts first by name when nothing was restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("SMS Wall display settings")]
    [DataContract(Namespace = "Ozeki", Name = "OzConf_SMSWallDisplay")]
    [Serializable]
    [OzA_FormHeader(DescriptionLabel = "Customize your Ozeki SMS Wall.")]
    public class OzConf_SMSWallDisplay: OzConf
    {
        #region Constructor of the class
        /// <summary>
        /// Defaults for a new configuration are five messages, a delay of 5, dialog layout, header
        /// at top left, emojis on and no animation; the background is left unset here and chosen
        /// lazily by its getter.
        /// </summary>
        public OzConf_SMSWallDisplay()
        {
            this.NumberOfSMS = 5;
            this.DisplayDelay = 5;
            this.DispMode = DisplayMode.Dialog;
            this.PhoneNumberDispMode = PhoneNumberDisplayMode.TopLeft;
            this.UsingEmojis = true;
            this.LeftBalloonColor = OzColor.LightBlue;
            this.RightBalloonColor = OzColor.LightCyan;
            this.HighlightColor = OzColor.Red;
            this.SenderAddressFontColor = OzColor.Black;
            this.LeftBalloonFontColor = OzColor.Black;
            this.RightBalloonFontColor = OzColor.Black;
            this.HighlightedFontColor = OzColor.FromArgb(10, 80, 120);
            this.HeaderText = "+44 7700 900 555 - Change this phone number to yours!";
            this.HeaderFontSize = 30;
            this.HeaderFontColor = OzColor.Black;
            this.Animation = DisplayMessageAnimation.None;
        }
        /// <summary>
        /// Sets the logger's source to the SMS wall app's before handing on to base initialization;
        /// this reads OzAppSMSWall.Instance, so that singleton must be reachable.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            M.LogSource = OzAppSMSWall.Instance.LogSource;
            base.InitLoadedOrCreated(createAction);
        }
        #endregion Constructor of the class

        #region Deserialization

        /// <summary>
        /// Runs base deserialization first, then rebuilds the Background reference from the stored
        /// ID. If the ID is empty or the manager no longer has it, _background stays null and the
        /// getter's fallback picks a background on first read.
        /// </summary>
        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            //Check for GUIDs
            if (!string.IsNullOrEmpty(this.Background_ID) && OzBackgroundManager.Instance.ContainsKey(this.Background_ID))//OzItemManager method - check if the item is exists
            {
                this.Background = OzBackgroundManager.Instance[this.Background_ID];//OzItemManager method - select the item with the specified ID
            }
        }
        #endregion Deserialization

        /// <summary>
        /// Serialized in place of the Background object; the private setter is written by the
        /// Background setter and by loading.
        /// </summary>
        [DataMember]
        public string Background_ID { get; private set; }

        /// <summary>
        /// Cached reference: null until it is assigned, restored by OnDeserialized or filled by the
        /// getter.
        /// </summary>
        OzBackground _background;
        [OzA_Form("Background"
        , Label = "Background image"
        , CSSLabel = "text-align:left; width:240px;"
        , Type = typeof(OzGPC_ComboBox4GlobalItemManager<OzBackground>)
        , GroupBox = "Background settings"
        , TabPage = "Display"
        , Description = "Please select the background image of the sms wall.")]
        public OzBackground Background
        {
            // Lazy fallback: with no cached background, this takes the one whose Name sorts first.
            // With the seven built-in names, for example, that is Default blue flow, since blue
            // sorts before green, orange, red and yellow. First needs at least one background in
            // the manager. The fallback is cached but Background_ID is not updated, so it is not
            // saved unless it is assigned through the setter.
            get {
                if (_background == null)
                {
                    _background = OzBackgroundManager.Instance.Select().OrderBy(item => item.Name).First();
                }
                return _background; 
            }
            // Assigning null clears the cache but keeps the previous Background_ID, so the next
            // read returns the fallback while the stored ID still names the old background.
            set {
                _background = value;
                if (_background != null)
                {
                    this.Background_ID = _background.ID;
                }
            }
        }

        [DataMember]
        [OzA_Form("HeaderFontColor"
        , Label = "Header font color"
        , CSSLabel = "text-align:left; width: 240px;"
        , Type = typeof(Ozeki.OzGPC_ColorPicker)
        , CSSStyle = "width: 30px;"
        , GroupBox = "Background settings"
        , TabPage = "Display"
        , Description = "Color of the header text.")]
        public OzColor HeaderFontColor { get; set; }

        [DataMember]
        [OzA_Form("HeaderFontSize"
        , Label = "Header font size"
        , CSSLabel = "text-align: left; width: 240px;"
        , InitParameters = new object[] { 1, 0, 99999 }
        , GroupBox = "Background settings"
        , TabPage = "Display"
        , Description = "Font size of the header text in pixels."
        , Popup = "Font size in pixels.")]
        public int HeaderFontSize { get; set; }

        /// <summary>
        /// Free text shown in the header; whether it appears and where is set by
        /// PhoneNumberDispMode.
        /// </summary>
        [DataMember]
        [OzA_Form("Header text"
        , Label = "Header text"
        , CSSLabel = "text-align:left; width:240px;"
        , GroupBox = "Background settings"
        , TabPage = "Display"
        , Description = "The header that will be shown on the display.")]
        public string HeaderText { get; set; }

        /// <summary>
        /// Header placement choices offered by the PhoneNumberDispMode combo box; DoNotDisplay
        /// hides the header.
        /// </summary>
        public enum PhoneNumberDisplayMode
        {
            [OzA_NiceTypeName("Do not display")]
            DoNotDisplay,
            [OzA_NiceTypeName("Top left")]
            TopLeft,
            [OzA_NiceTypeName("Top right")]
            TopRight,
            [OzA_NiceTypeName("Bottom left")]
            BottomLeft,
            [OzA_NiceTypeName("Bottom right")]
            BottomRight
        }

        [DataMember]
        [OzA_Form("PhoneNumberDispMode"
        , Label = "Display header"
        , CSSLabel = "text-align:left; width:240px;"
        , Type = typeof(Ozeki.OzGPC_ComboBox_Enum<PhoneNumberDisplayMode>)
        , GroupBox = "Background settings"
        , TabPage = "Display"
        , Description = "Please specify where you would like to place the header text.")]
        public PhoneNumberDisplayMode PhoneNumberDispMode { get; set; }

        /// <summary>
        /// Upper limit on messages shown at once; per its form popup, older messages are hidden
        /// once the limit is passed.
        /// </summary>
        [DataMember]
        [OzA_Form("NumberOfSMS"
        , Label = "Number of SMS to display"
        , CSSLabel = "text-align:left; width:240px;"
        , InitParameters = new object[] { 1, 1, 99999 }
        , GroupBox = "Messages settings"
        , TabPage = "Display"
        , Description = "Please specify the maximum number of sms messages that will be displayed on the Wall."
        , Popup = "The new maximum number of SMS messages will be displayed, the older ones will be hided.")]
        public int NumberOfSMS { get; set; }

        /// <summary>
        /// Wait before a message appears on the wall, in seconds according to the form popup;
        /// defaults to 5.
        /// </summary>
        [DataMember]
        [OzA_Form("DisplayDelay"
        , Label = "Message delay"
        , CSSLabel = "text-align:left; width:240px;"
        , InitParameters = new object[] { 1, 0, 99999 }
        , Popup = "time in seconds"
        , Description = "Time before sms is displayed on the wall."
        , GroupBox = "Messages settings"
        , TabPage = "Display")]
        public int DisplayDelay { get; set; }

        /// <summary>
        /// Message layout choices; Dialog is the default set by the constructor.
        /// </summary>
        public enum DisplayMode
        {
            [OzA_NiceTypeName("List")]
            List,
            [OzA_NiceTypeName("Dialog")]
            Dialog
        }

        [DataMember]
        [OzA_Form("DispMode", Label = "Display mode"
        , CSSLabel = "text-align:left; width:240px;"
        , Type = typeof(Ozeki.OzGPC_ComboBox_Enum<DisplayMode>)
        , Description = "Please specify wich style you would like to use to display the SMS messages."
        , GroupBox = "Messages settings"
        , TabPage = "Display")]
        public DisplayMode DispMode { get; set; }

        /// <summary>
        /// When true, keywords in messages are replaced with stored emojis, per the form
        /// description; on by default.
        /// </summary>
        [DataMember]
        [OzA_Form("UsingEmojis", Label = "Use emojis"
        , CSSLabel = "text-align:left; width:240px;"
        , GroupBox = "Messages settings"
        , TabPage = "Display"
        , Description = "If emojis are used, the keywords you write will be replaced with stored emojis.")]
        public bool UsingEmojis { get; set; }

        /// <summary>
        /// Entry animations for new messages; None is the default.
        /// </summary>
        public enum DisplayMessageAnimation
        {
            [OzA_NiceTypeName("None")]
            None,
            [OzA_NiceTypeName("Sideway")]
            Sideway,
            [OzA_NiceTypeName("Top")]
            Top,
            [OzA_NiceTypeName("Bottom")]
            Bottom,
            [OzA_NiceTypeName("Fold")]
            Fold
        }

        [DataMember]
        [OzA_Form("Animation"
        , Label = "Animation"
        , CSSLabel = "text-align:left; width:240px;"
        , Type = typeof(Ozeki.OzGPC_ComboBox_Enum<DisplayMessageAnimation>)
        , GroupBox = "Messages settings"
        , TabPage = "Display"
        , Description = "Please select an animation for displaying the SMS messages."
        )]
        public DisplayMessageAnimation Animation { get; set; }

        /// <summary>
        /// Balloon background colors default to LightBlue on the left, LightCyan on the right and
        /// Red for highlighted balloons.
        /// </summary>
        [DataMember]
        [OzA_Form("LeftBalloonColor"
        , Label = "Left balloon color"
        , CSSLabel = "text-align:left; width: 240px;"
        , Type = typeof(Ozeki.OzGPC_ColorPicker)
        , CSSStyle = "width: 30px;"
        , GroupBox = "Balloon color settings"
        , TabPage = "Display")]
        public OzColor LeftBalloonColor { get; set; }

        [DataMember]
        [OzA_Form("RightBalloonColor"
        , Label = "Right balloon color"
        , CSSLabel = "text-align:left; width: 240px;"
        , Type = typeof(Ozeki.OzGPC_ColorPicker)
        , CSSStyle = "width: 30px;"
        , GroupBox = "Balloon color settings"
        , TabPage = "Display")]
        public OzColor RightBalloonColor { get; set; }

        [DataMember]
        [OzA_Form("HighlightColor"
        , Label = "Highlighted balloon color"
        , CSSLabel = "text-align:left; width: 240px;"
        , Type = typeof(Ozeki.OzGPC_ColorPicker)
        , CSSStyle = "width: 30px;"
        , GroupBox = "Balloon color settings"
        , TabPage = "Display")]
        public OzColor HighlightColor { get; set; }

        /// <summary>
        /// Left and right balloon text and the sender address default to black; highlighted text
        /// gets its own color from the constructor.
        /// </summary>
        [DataMember]
        [OzA_Form("LeftBalloonFontColor"
        , Label = "Left balloon font color"
        , CSSLabel = "text-align:left; width: 240px;"
        , Type = typeof(OzGPC_ColorPicker)
        , CSSStyle = "width: 30px;"
        , GroupBox = "Font color settings"
        , TabPage = "Display"
        )]
        public OzColor LeftBalloonFontColor { get; set; }

        [DataMember]
        [OzA_Form("RightBalloonFontColor"
        , Label = "Right balloon font color"
        , CSSLabel = "text-align:left; width: 240px;"
        , Type = typeof(OzGPC_ColorPicker)
        , CSSStyle = "width: 30px;"
        , GroupBox = "Font color settings"
        , TabPage = "Display"
        )]
        public OzColor RightBalloonFontColor { get; set; }

        [DataMember]
        [OzA_Form("SenderAddressFontColor"
        , Label = "Sender address font color"
        , CSSLabel = "text-align:left; width: 240px;"
        , Type = typeof(OzGPC_ColorPicker)
        , CSSStyle = "width: 30px;"
        , GroupBox = "Font color settings"
        , TabPage = "Display"
        )]
        public OzColor SenderAddressFontColor { get; set; }  

        /// <summary>
        /// Pairs with HighlightColor as the text and balloon colors of highlighted messages.
        /// </summary>
        [DataMember]
        [OzA_Form("HighlightedBalloonFontColor"
        , Label = "Highlighted balloon font color"
        , CSSLabel = "text-align:left; width: 240px;"
        , Type = typeof(OzGPC_ColorPicker)
        , CSSStyle = "width: 30px;"
        , GroupBox = "Font color settings"
        , TabPage = "Display"
        )]
        public OzColor HighlightedFontColor { get; set; }
    }
}
