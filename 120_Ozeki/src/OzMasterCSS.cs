/*
 * Supplies "Master.css" as the file name and the shared stylesheets to the OzMasterStatic base.
 * These include jQuery UI, jQuery alerts and Bootstrap styles together with the framework's
 * layout, list, button and image styles.
 */
#nullable disable
namespace Ozeki
{
    public class OzMasterCSS : OzMasterStatic
    {
        protected override string FileName => "Master.css";

        protected override string[] AddFiles()
        {
            return
            [
                "jquery-ui.css",
                "jquery.alerts.css",
                "bootstrap.min.css",
                "MasterLayout.css",
                "List.css",
                "HR.css",
                "TypeSelectorButton.css",
                "Button.css",
                "Submit.css",
                "tooltip.css",
                "Image.css"
            ];
        }
    }
}
