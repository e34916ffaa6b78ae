/*
 * Supplies "Input.css" as the file name and the stylesheets for the input controls to the
 * OzMasterStatic base.
 */
#nullable disable
namespace Ozeki
{
    internal class OzInputCSS : OzMasterStatic
    {
        protected override string FileName => "Input.css";

        protected override string[] AddFiles()
        {
            return ["Checkbox.css", "FileUploadWrapper.css", "SwitchButton.css", "TextBox.css", "TextArea.css", "CheckCombo.css"];
        }
    }
}
