/*
 * A loading spinner and a percentage label side by side that start hidden. LoadingVisible and
 * LoadingHidden toggle them, tracked by the visible field, and Progress writes the percentage
 * text.
 */
using System;

namespace Ozeki
{
    public class OzGPC_ProgressIcon : OzGPC_List
    {

        private OzGPC_Image _loadingImage;
        private OzGPC_Label _loadingLabel;
        /// <summary>
        /// Starts true so that the constructor's LoadingHidden call really hides both items.
        /// </summary>
        private bool visible = true;

        public OzGPC_ProgressIcon()
        {
            this.Orientation = OzListItemType.Horizontal;
            this.ItemDistance = "5px";

            _loadingImage = new OzGPC_Image("loading32px.gif");
            _loadingLabel = new OzGPC_Label(string.Empty);

            _loadingImage.CSS.Box.Width = "24px";
            _loadingImage.CSS.Box.Height = "24px";
            // No refresh is requested while the component is still being built.
            LoadingHidden(false);
            base.Add(_loadingImage);
            base.Add(_loadingLabel);
        }

        /// <summary>
        /// Does nothing when already hidden and clears the label text. On refresh the label is
        /// fully refreshed because its text changed, while the image is only restyled.
        /// </summary>
        public void LoadingHidden(bool isRefresh = true)
        {
            if (visible == true)
            {
                _loadingImage.CSS.Box.Display = BoxDisplay.None;
                _loadingImage.CSSUpdate();

                _loadingLabel.CSS.Box.Display = BoxDisplay.None;
                _loadingLabel.CSSUpdate();
                _loadingLabel.Text = "";

                visible = false;
                if (isRefresh)
                {
                    _loadingLabel.Refresh();
                    _loadingImage.RefreshStyle();
                }
            }
        }

        public void LoadingVisible(bool isRefresh = true)
        {
            if (!visible)
            {
                // Removes the Display rule instead of setting one, so both items fall back to
                // their default display.
                _loadingImage.CSS.Box.RemoveCSS(BoxPropertiesEnum.Display);
                _loadingLabel.CSS.Box.RemoveCSS(BoxPropertiesEnum.Display);
                visible = true;
                if (isRefresh)
                {
                    _loadingImage.RefreshStyle();
                    _loadingLabel.RefreshStyle();
                }
            }

        }

        /// <summary>
        /// Writes text such as "42%" and refreshes the label, but doesn't make the items visible.
        /// </summary>
        public void Progress(int progress)
        {
            _loadingLabel.Text = progress.ToString() + "%";
            _loadingLabel.Refresh();
        }
    }
}
