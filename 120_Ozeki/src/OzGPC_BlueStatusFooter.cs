/*
 * Gives the footer a background that follows the desktop's task bar colour and rebuilds it
 * whenever the desktop configuration reports an update. The handler is attached in the constructor
 * and detached in Dispose, since the desktop instance's event would otherwise keep this footer
 * referenced.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_BlueStatusFooter : OzGPC_Container
    {

        protected override List<OzHtmlHead> HeadElements()
        {
            var list = base.HeadElements();
            list.Add(new OzHtmlHead_CSS("BlueStatusFooter.css"));
            return list;
        }


        public OzGPC_BlueStatusFooter()
        {
            this.AddClass("BlueStatusFooter");
            this.CustomizeTaskbar();
            OzFeatureDesktop.Instance.DesktopConfig.OnDesktopConfigUpdated += DesktopConfig_OnDesktopConfigUpdated;
        }

        private void DesktopConfig_OnDesktopConfigUpdated(object sender, EventArgs e)
        {
            this.CustomizeTaskbar(true);
        }

        private void CustomizeTaskbar(bool isRefresh = false)
        {
            var desktop = OzFeatureDesktop.Instance.DesktopConfig;
            if (desktop == null)
                return;

            // Empty or transparent means no task bar colour, so any gradient set earlier is
            // removed rather than left in place.
            if (desktop.TaskBarColor == OzColor.Empty || desktop.TaskBarColor == OzColor.Transparent)
            {
                this.CSS.Background.RemoveCSS(BackgroundPropertiesEnum.Background);
            }
            else
            {
                OzColor color = desktop.TaskBarColor;
                // Integer division comes first: alpha 255 gives 255/6 = 42, and 42 times 5 = 210,
                // which is appended as hex "D2" to the first stop of the gradient.
                byte newAlpha = (byte)((color.A / 6) * 5);

                string colorARGB = OzColorTranslator.ToHtml(color);
                string colorRGB = OzColorTranslator.ToHtml(color) + newAlpha.ToString("X2");
                this.CSS.Background.Background = $"linear-gradient(to bottom, {colorRGB}, {colorARGB})";
            }

            // Config updates arrive after the footer exists and go through RefreshStyle, while the
            // constructor's first call applies the style with CSSUpdate.
            if (isRefresh)
            {
                this.RefreshStyle();
            }
            else
            {
                this.CSSUpdate();
            }
        }

        



        public override void Dispose()
        {
            if (this.IsDisposed) return;

            lock (this.SYNC)
            {
                if (this.IsDisposed) return;

                OzFeatureDesktop.Instance.DesktopConfig.OnDesktopConfigUpdated -= DesktopConfig_OnDesktopConfigUpdated;
                base.Dispose();
            }
        }
    }
}
