using System;

namespace Ozeki
{
    /// <summary>
    /// Describes one tab: its button label, icon, style and visibility, and the content shown when
    /// the button is clicked.
    /// </summary>
    public class OzProvidedTabPage
    {
        /// <summary>
        /// Name which will be displayed on the button.
        /// </summary>
        public string Label;

        /// <summary>
        /// Content.
        /// </summary>
        public OzGPC GPC;

        /// <summary>
        /// Icon with its path which will be displayed along the button of the tab page.
        /// </summary>

        public string ButtonIcon;

        /// <summary>
        /// Decides whether the button should be visible or not.
        /// </summary>
        public OzVisibility ButtonVisible;

        /// <summary>
        /// Decides whether the tab page should be visible or not.
        /// </summary>
        public OzVisibility TabVisible;

        /// <summary>
        /// Style for the button of the alert tab page, default OzBlueControlButton OzControlButton.
        /// </summary>
        public string ButtonStyle;

        /// <summary>
        /// Optional paramater for an OzGPC_TabPage model. If true, this tab page will open as the default tab page when the tab page client loads.
        /// </summary>
        public bool DefaultTabPage;

        /// <summary>
        /// Optional parameter for an OzGPC_TabPage model. If true, this method raises an event when the button is clicked.
        /// </summary>
        public bool RaiseButtonEvent;

        /// <summary>
        /// Order of the tab.
        /// </summary>
        public int Order;

        /// <summary>
        /// Software component which can be activated by clicking on a button. Displays its GPC content on the browser. It is basically a tab with a GPC content which displays when its button is clicked.
        /// </summary>
        /// <param name="label"> The name of the tab. </param>
        /// <param name="gpc"> Content. </param>
        /// <param name="buttonIcon"> Icon with its path which will be displayed along the button of the tab page. </param>
        /// <param name="buttonVisibility"> Decides whether the button should be visible or not. </param>
        /// <param name="buttonStyle"> Style for the button of the alert tab page, default OzBlueControlButton OzControlButton. </param>
        /// <param name="defaultTabpage"> Optional paramater. If true, this tab page will open as the default tab page when the tab page client loads. </param>
        public OzProvidedTabPage(string label, OzGPC gpc, string buttonIcon = "events.svg", OzVisibility buttonVisibility = OzVisibility.Visible, string buttonStyle = "OzBlueControlButton OzControlButton", bool defaultTabpage = false)
        {
            Label = label;
            GPC = gpc;
            ButtonIcon = buttonIcon;
            ButtonVisible = buttonVisibility;
            // Null or empty style falls back to the default button classes.
            if (string.IsNullOrEmpty(buttonStyle)) buttonStyle = "OzBlueControlButton OzControlButton";
            ButtonStyle = buttonStyle;
            DefaultTabPage = defaultTabpage;
            // The tab content is always visible at construction. Only the button visibility comes
            // from the arguments.
            TabVisible = OzVisibility.Visible;
        }

        /// <summary>
        /// Falls back to the type name when the label is empty.
        /// </summary>
        public override string ToString()
        {
            if(string.IsNullOrEmpty(Label) == false)
            {
                return "Tab: " + Label;
            }

            return base.ToString();
        }

        public event EventHandler<OzAjaxUpdateArgs> OnButtonClick;
        /// <summary>
        /// Called for button clicks. Only useful when RaiseButtonEvent is set.
        /// </summary>
        public void CallOnButtonClick(OzAjaxUpdateArgs args)
        {
            OnButtonClick.Raise(this, args);
        }
    }
}
