/*
 * Defines a named emoji item that is shown either as an uploaded image or as a Unicode character,
 * and a singleton manager that persists these items and seeds defaults. Static helpers turn
 * "U+hex" codes into characters, and they find or detect emoji in text with one shared regular
 * expression. Disposing an item deletes its image file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Ozeki;

namespace Ozeki
{

    [OzA_NiceTypeName("Emoji", Plural="Emojis")]
    [DataContract(Name = "OzEmoji", Namespace = "Ozeki")]
    [OzA_Icon("img_emoji_icon.png")]
    [OzA_FormHeader(DescriptionLabel = @"You can create your own emoji. You may use the basic unicode emojis,
        if you don't give an image to the emoji. You may copy code from the sign on the bottomlink.")]
    public class OzEmoji : OzManagedItemWithName
    {
        /// <summary>
        /// Matches single characters from several fixed Unicode ranges, written as UTF-16 surrogate
        /// pairs or single code units. IsTextOnlyEmoji and EmojiMatches both use it, so changing it
        /// changes both.
        /// </summary>
        private const string _emojiRegexPattern = @"\ud83c[\udf00-\udfff]|" +
                                            @"\ud83d[\udc00-\ude4f]|" +
                                            @"\ud83d[\ude80-\udeff]|" +
                                            @"[\u2702-\u27b0]|" +
                                            @"\ud83c[\udd70-\ude51]";

        [OzA_NiceTypeName("Name")]
        [OzA_Form("Name", GroupBox = "Name", TabPage = "General", Label = "Name")]
        [OzA_List("Name")]
        [DataMember]
        [OzA_ComboOption]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        public override string Name
        {
            get => base.Name;
            set
            {
                base.Name = value;
            }
        }
        public OzEmoji()
        {
        }

        public OzEmoji(string name, string unicode)
        {
            Name = name;
            Unicode = unicode;
        }

        [DataMember]
        [OzA_Form("Image", GroupBox = "Image", Type = typeof(OzGPC_PictureFileInput), InitParameters = new object[] { false, new[] { "Uploads", "Emoji" } }, TabPage = "General")]
        public string ImagePath { get; set; }

        /// <summary>
        /// With no image set, it returns false and the Unicode text. Otherwise it returns true and
        /// a relative path built by Path.Combine from "Uploads", "Emoji" and the image's file name
        /// alone, so any folders in ImagePath are dropped.
        /// </summary>
        public bool GetEmoji(out string emoji)
        {
            string img = ImagePath;
            if(string.IsNullOrEmpty(img))
            {
                emoji = Unicode;
                return false;
            }
            emoji = Path.Combine("Uploads", "Emoji", Path.GetFileName(img));
            return true;
        }


        [DataMember]
        [OzA_Form("Unicode", GroupBox = "Unicode", TabPage = "General", Type=typeof(OzGPC_TextBoxNUnicodePreview))]
        public string Unicode{get; set;}

        [OzA_Form("Emoji List Hyperlink", GroupBox = "Unicode", TabPage = "General", Type = typeof(OzGPC_Label), CSSLabel = " top-margin: 25px; ", Label = "Hyperlink")]
        public string Hyperlink
        {
            // Builds a new hyperlink control on each read and disposes it once its HTML is taken.
            get
            {
                var hl = new OzGPC_Hyperlink("?a=Emoji list", "Emoji list");
                var html = hl.GetHTML();
                hl.Dispose();
                return html;
            }
        }

        /// <summary>
        /// Expects the "U+hex" form used by the default entries. "U+1F642" loses its first two
        /// characters, "1F642" parses as hex to 0x1F642, and ConvertFromUtf32 returns a two-char
        /// surrogate pair. A code that is too short, has non-hex digits or is not a valid code
        /// point throws.
        /// </summary>
        public static string GetEmojiByUnicode(string unicode)
        {
            return char.ConvertFromUtf32(Int32.Parse(unicode.Substring(2), System.Globalization.NumberStyles.HexNumber));
        }

        /// <summary>
        /// Strips every match, then all whitespace. It is true when nothing is left, so an empty or
        /// whitespace-only text also counts as emoji-only.
        /// </summary>
        public static bool IsTextOnlyEmoji(string text)
        {
            text = Regex.Replace(text, _emojiRegexPattern, "");
            return Regex.Replace(text, @"\s+", "") == "";
        }

        /// <summary>
        /// Returns each distinct match once, in order of first appearance.
        /// </summary>
        public static List<string> EmojiMatches(string text)
        {
            List<string> matches = new List<string>();
            foreach (var item in Regex.Matches(text, _emojiRegexPattern))
            {
                if(!(matches.Contains(item.ToString())))
                {
                    matches.Add(item.ToString());
                }
            }
            return matches;
        }

        protected override void SafeDispose()
        {
            // An item with an image also deletes that file through ZenbeNex.DeleteFile when
            // disposed.
            if(!string.IsNullOrEmpty(ImagePath))
            {
                ZenbeNex.DeleteFile(ImagePath);
            }
        }
    }

    public class OzEmojiManager : OzItemManager<OzEmoji>
	{
        /// <summary>
        /// The constructor is private, so Instance is the only way to create the manager. It
        /// registers itself as the default manager for OzEmoji, rejects duplicate names and makes
        /// the items persistent.
        /// </summary>
        private OzEmojiManager()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzEmoji), this, true);
            AddConstraint_UniqueName();
            MakePersistent(AppDataDir, "SMSWall", "Emojis", "emoji_");
        }

        private static OzEmojiManager _instance;
        private static readonly object _sync = new object();
        /// <summary>
        /// Double-checked locking: the unlocked test skips the lock once the manager exists. The
        /// test inside the lock stops two threads that both saw null from each building one.
        /// </summary>
        public new static OzEmojiManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzEmojiManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Each default pairs a text shortcut as the name with a code in the "U+hex" form that
        /// GetEmojiByUnicode parses.
        /// </summary>
        public override List<OzEmoji> CreateDefaultEntries()
        {
            return new List<OzEmoji>()
            {
                new OzEmoji(":)", "U+1F642"),
                new OzEmoji(":D", "U+1F603"),
                new OzEmoji(":P", "U+1F61B"),
                new OzEmoji(":(", "U+1F61E"),
                new OzEmoji(":*", "U+1F617"),
                new OzEmoji(":'(", "U+1F622"),
                new OzEmoji(":O", "U+1F62E"),
                new OzEmoji("<3", "U+2764"),
                new OzEmoji(";)", "U+1F609"),
                new OzEmoji(">:(", "U+1F620"),
                new OzEmoji(":/", "U+1F615"),
                new OzEmoji("^_^", "U+1F60A"),
                new OzEmoji("-_-", "U+1F611"),
                new OzEmoji(":sob:", "U+1F62D"),
                new OzEmoji(":scream:", "U+1F631"),
                new OzEmoji(":dizzy_face:", "U+1F635"),
                new OzEmoji(":sleeping:", "U+1F634"),
                new OzEmoji(":sweat:", "U+1F613"),
                new OzEmoji(":'D", "U+1F602"),
                new OzEmoji("3:)", "U+1F608")
            };
        }
    }
}
