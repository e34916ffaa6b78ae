/*
 * Pairs a given component with a visible OzGPC_FileUpload. Clicking the component clicks the
 * "<ID>_input" file element through jQuery, and choosing a file calls FileUpload on that input at
 * once, so no button press is needed. The default folder is the literal "Resources\\Uploads".
 */
namespace Ozeki
{
    public class OzGPC_FileUploadImage : OzGPC_List
    {

        #region Properties


        public OzGPC_FileUpload FileUpload { get; private set; }


        #endregion

        #region Constructors

        public OzGPC_FileUploadImage(OzGPC ozgpc, string name, string to = "Resources\\Uploads")
        {
            FileUpload = new OzGPC_FileUpload(name, to);
            FileUpload.Visibility = OzVisibility.Visible;
            FileUpload.UploadButton.Visibility = OzVisibility.Visible;
            FileUpload.JS.Script.InitScript(OzScriptType.OnChange);
            FileUpload.JS.Script.OnChange.Function = new OzJSFunction("FileUpload(" + FileUpload.ID + "_input);");

            ozgpc.JS.Script.InitScript(OzScriptType.OnClick);
            ozgpc.JS.Script.OnClick.Function = new OzJSFunction("$('#" + FileUpload.ID + "_input').click();");

            Add(ozgpc);
            Add(FileUpload);

        }

        #endregion
    }
}
