/*
 * Full-area loading overlay made as a vertical list with three items, in order: a progress bar
 * container, a spinner image and a text label. Each item is styled by a CSS class from
 * LoadingOverlay.css. ApplyOverlay and RemoveOverlay show and hide it by switching CSS display.
 * Progress resizes the bar as a percentage of ProgressMax. After Dispose, the label and bar
 * references are null, so Text reads null and ignores writes.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_LoadingOverlay : OzGPC_List
    {
        private OzGPC_Label _loadingTextLabel;
        private OzGPC_Container progressBar;
        private int _progress;

        public string Text
        {
            get
            {
                if (_loadingTextLabel != null)
                    return _loadingTextLabel.Text;
                return null;
            }
            set
            {
                if (_loadingTextLabel != null)
                    _loadingTextLabel.Text = value;
            }
        }

        public int ProgressMax { get; set; }
        public int Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
                // Integer math truncates: Progress 37 with ProgressMax 200 gives 3700 / 200 = 18,
                // so the width is "18%". ProgressMax must be nonzero, or the division throws.
                this.progressBar.CSS.Box.Width = (((100 * _progress) / ProgressMax).ToString() + "%");
                this.progressBar.CSSUpdate();
                // Refresh follows CSSUpdate so the new width reaches the rendered bar.
                this.progressBar.Refresh();
            }
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>() { new OzHtmlHead_CSS("LoadingOverlay.css") };
        }

        public OzGPC_LoadingOverlay()
            : this("Loading, please wait.")
        {
        }

        public OzGPC_LoadingOverlay(string loadingText = "Loading, please wait.")
        {
            this.Orientation = OzListItemType.Vertical;

            // The default of 100 makes Progress read directly as a percentage.
            ProgressMax = 100;

            progressBar = new OzGPC_Container();
            progressBar.Class = "overlay-progressbar";
            this.Add(progressBar);

            var spinnerImage = new OzGPC_Image("spinner_2.png");
            spinnerImage.Class = "spinner-overlay";
            this.Add(spinnerImage);

            _loadingTextLabel = new OzGPC_Label(loadingText);
            _loadingTextLabel.Class = "loading-text-label";
            this.Add(_loadingTextLabel);

            this.Class = "loading-overlay";
        }

        public void ApplyOverlay()
        {
            this.CSS.Box.Display = BoxDisplay.Block;

            this.RefreshStyle();
        }

        public void RemoveOverlay()
        {
            this.CSS.Box.Display = BoxDisplay.None;

            this.RefreshStyle();
        }

        public OzGPC GetProgressGPC()
        {
            return this.progressBar;
        }

        public override void Dispose()
        {
            // Checked again inside the lock so that two concurrent calls dispose the children only
            // once.
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (_loadingTextLabel != null)
                {
                    _loadingTextLabel.Dispose();
                    _loadingTextLabel = null;
                }

                if (this.progressBar != null)
                {
                    this.progressBar.Dispose();
                    this.progressBar = null;
                }

                base.Dispose();
            }
        }
    }
}
