/*
 * Event data describing a status hint by its text, sub text and image path, all set once through
 * the constructor.
 */
namespace Ozeki
{
    public class OzStatusHintSelectedEventArgs : System.EventArgs
    {
        #region Properties

        public string Text { get; private set; }

        public string SubText { get; private set; }

        public string ImgPath { get; private set; }

        #endregion



        public OzStatusHintSelectedEventArgs(string text, string subtext, string imgPath)
        {
            Text = text;
            SubText = subtext;
            ImgPath = imgPath;
        }
    }
}
