/*
 * Builds the white label home page: a list with a margin, holding a section title, an Update
 * desktop button and a label that starts empty. Clicking the button resets all desktops, then
 * writes a restart request into that label and refreshes only the label. The label is created in
 * the constructor, so it already exists before any click reaches the handler.
 */
namespace Ozeki
{
    using System;

    class Page_WhiteLabel_Home : OzGPC_List
    {
        OzGPC_Label _reboot;

        public Page_WhiteLabel_Home()
        {
            setup();

            base.Add<OzGPC_SectionTitle>( new OzGPC_SectionTitle( "Labeling", "This app allows you to modify the product names. You need to restart the Contoso Service for settings to take effect" ) );

            addUpdateDesktopButton();

            _reboot = new OzGPC_Label();
            base.Add<OzGPC_Label>( _reboot );
        }

        private void setup()
        {
            base.CSS.Box.Margin = "10px";
            // Applies the margin set on the line above to the page's styling.
            base.CSSUpdate();
        }

        private void addUpdateDesktopButton()
        {
            OzGPC_Button button = new OzGPC_Button( "Update desktop" );
            button.JS.OnClick += new EventHandler<OzAjaxUpdateArgs>( JS_OnClick );
            base.Add<OzGPC_Button>( button );
        }

        private void JS_OnClick( object sender, OzAjaxUpdateArgs e )
        {
            OzFeatureDesktop.Instance.ResetAllDesktops();

            _reboot.Text = "Please restart the Contoso Service Now!";
            _reboot.Refresh();
        }
    }
}
