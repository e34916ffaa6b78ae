/*
 * A page for converting text to and from the encoded string form of OzLicenseStringEncryptor. The
 * left area holds plain text and the right area holds the encoded form. The --> button encodes
 * left into right and the <-- button decodes right into left. Each button refreshes only the area
 * it changed, and empty input is ignored.
 */
using System;

namespace Ozeki
{
    public class Page_MezesTest : OzGPC_List
    {
        protected OzGPC_TextArea OriginalText;
        protected OzGPC_TextArea ConvertedText;

        private OzGPC_Button _buttonTo;
        private OzGPC_Button _buttonFrom;

        public Page_MezesTest()
        {
            OzGPC_SectionTitle st = new OzGPC_SectionTitle("Ozeki string konvertálás, oda-vissza.");
            Add(st);

            OzGPC_List pageContent = new OzGPC_List();
            pageContent.Orientation = OzListItemType.Unordered;
            OriginalText = new OzGPC_TextArea("text", "", "", 6, 35, 340, true);
            pageContent.Add(OriginalText);

            OzGPC_List pageContent_Buttons = new OzGPC_List();
            _buttonTo = new OzGPC_Button("-->");
            // Both click handlers subscribed here are detached again in Dispose.
            _buttonTo.JS.OnClick += TO_JS_OnClick;
            _buttonFrom = new OzGPC_Button("<--");
            _buttonFrom.JS.OnClick += From_JS_OnClick;
            pageContent_Buttons.Add(_buttonTo);
            pageContent_Buttons.Add(_buttonFrom);
            pageContent.Add(pageContent_Buttons);

            ConvertedText = new OzGPC_TextArea("converted", "", "", 6, 35, 340, true);
            pageContent.Add(ConvertedText);

            Add(pageContent);
        }
        /// <summary>
        /// Decodes the right-hand area into the left. A null or empty value returns early and
        /// leaves the left area unchanged.
        /// </summary>
        private void From_JS_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            string s = ConvertedText.Value;
            if (string.IsNullOrEmpty(s)) return;
            string rewm = OzLicenseStringEncryptor.FromMezesString(s);

            OriginalText.Value = rewm;
            OriginalText.Refresh();
        }

        private void TO_JS_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            string s = OriginalText.Value;
            if (string.IsNullOrEmpty(s)) return;
            string rewm = OzLicenseStringEncryptor.ToMezesString(s);

            ConvertedText.Value = rewm;
            ConvertedText.Refresh();
        }

        protected virtual string Convert(string value)
        {
            return null;
        }

        /// <summary>
        /// IsDisposed is tested twice. The first test skips the lock when already disposed, and the
        /// second catches a dispose that finished while waiting for SYNC. Each button has its
        /// handler detached before it is disposed and its field set to null, then the base list is
        /// disposed.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;

                if (_buttonTo != null)
                {
                    if (_buttonTo.JS != null) _buttonTo.JS.OnClick -= TO_JS_OnClick;
                    _buttonTo.Dispose();
                    _buttonTo = null;
                }
                if (_buttonFrom != null)
                {
                    if (_buttonFrom.JS != null) _buttonFrom.JS.OnClick -= From_JS_OnClick;
                    _buttonFrom.Dispose();
                    _buttonFrom = null;
                }
                base.Dispose();
            }
        }
    }
}
