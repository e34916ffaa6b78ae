/*
 * A single shared installer dialog. It starts with a "Scheduled for installation..." placeholder.
 * PrepareForInstallation replaces the content with a progress panel for one product plus a bottom
 * bar, then refreshes and shows the dialog. The Close button swaps the placeholder back in.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_InstallationProcessDialog : OzGPC_DialogSimpleWindow
    {
        /// <summary>
        /// Lazy builds the one instance on first access to Instance, and only once even with
        /// concurrent callers. The private constructor prevents any other instance.
        /// </summary>
        private static readonly Lazy<OzGPC_InstallationProcessDialog> _lazy = new Lazy<OzGPC_InstallationProcessDialog>(
            () => new OzGPC_InstallationProcessDialog()
            );
        public static OzGPC_InstallationProcessDialog Instance => _lazy.Value;

        /// <summary>
        /// Adds the dialog's own stylesheet and script to the base head elements.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> list = base.HeadElements();
            list.Add(new OzHtmlHead_CSS("InstallationProcessDialog.css"));
            list.Add(new OzHtmlHead_Script("InstallationProcessDialog.js"));
            return list;
        }

        private OzGPC_InstallationProcessDialog()
        {
            Title = new OzGPC_Label("Ozeki Installer");
            Content = createSetupContent();
            TitleIconSrc = "OzIcon_Essentials/cloud-computing_cc.svg";
            HideIfScreenSmall = true;
        }

        public void PrepareForInstallation(OzProductHeader productHeader, List<string> dependencies)
        {
            // The current content is disposed before new content replaces it, whether that is the
            // placeholder or an earlier progress panel.
            Content.Dispose();

            OzGPC_List main = new OzGPC_List();
            main.ItemDistance = "0";
            main.CSS.Box.Width = "100%";
            main.CSS.Box.Height = "100%";
            main.CSSUpdate();

            // A new progress panel is built per call. It subscribes to the manager events in its
            // constructor.
            main.Add(new OzGPC_InstallProcessItem(productHeader, dependencies));
            main.Add(createBottom());

            Content = main;
            Refresh();
            Show();
        }

        private OzGPC_List createSetupContent()
        {
            OzGPC_Label text = new OzGPC_Label("Scheduled for installation...", true);
            text.CSS.Box.Margin = "auto";
            text.CSSUpdate();

            OzGPC_List main = new OzGPC_List { CSS = { Box = { Width = "360px", Height = "100px" } } };
            main.CSSUpdate();
            main.Add(text);
            return main;
        }
        private OzGPC createBottom()
        {
            OzGPC_Label label = new OzGPC_Label("You may close this form. The installation process will continue in the background.");
            label.CSS.Color.Color = OzColor.Gray;
            label.CSS.Text.FontSize = "smaller";
            label.CSS.Text.FontStyle = OzFontStyle.Italic;
            label.CSS.Box.Margin = "auto";
            label.CSS.Box.MarginLeft = "0";
            label.CSSUpdate();

            OzGPC_Button closeBtn = new OzGPC_Button("Close");
            closeBtn.AddClass("OzBlueControlButton OzControlButton");
            // The click is handled on the server through CloseBtnOnClick, which the next lines
            // attach.
            closeBtn.JS.InitScript(OzScriptType.OnClick, "hideDialog(" + ID + ", 'False');");
            closeBtn.JS.InitScript(OzScriptType.OnClick, null);
            closeBtn.JS.OnClick += CloseBtnOnClick;

            OzGPC_List main = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "2px" };
            main.AddClass("InstallBottom");
            main.Add(label);
            main.Add(closeBtn);

            return main;
        }

        /// <summary>
        /// Disposes the progress content and restores the placeholder. The dialog is refreshed here
        /// but not hidden by this method.
        /// </summary>
        private void CloseBtnOnClick(object sender, OzAjaxUpdateArgs e)
        {
            Content.Dispose();
            Content = createSetupContent();
            Refresh();
        }
    }
}
