/*
 * Supplies "Input.js" as the file name and the scripts for the input controls to the
 * OzMasterStatic base.
 */
#nullable disable
namespace Ozeki
{
    public class OzInputJS : OzMasterStatic
    {
        protected override string FileName => "Input.js";

        protected override string[] AddFiles()
        {
            // Eleven script names, one for each kind of input control, from checkboxes to text
            // areas.
            string[] files =
            {
                "Checkbox.js",
                "Combobox.js",
                "ColorPicker.js",
                "DateTimePicker.js",
                "EmailBox.js",
                "FileExplorer.js",
                "FileUploadProgress.js",
                "NumberPicker.js",
                "RadioButton.js",
                "SwitchButton.js",
                "TextArea.js"                
            };
            return files;
        }
    }
}
