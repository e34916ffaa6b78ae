/*
 * A message box with public fields for a file's content, path and request, which callers fill in
 * after construction. The constructor only forwards to the base class.
 */
using Ozeki.Ext.FileManagerLib;

namespace Ozeki
{
    public class OzGPC_FileManager_MessageBox : OzGPC_MessageBox
    {
        public string FileContent;
        public string FilePath;
        public OzHttpRequestParamsBasic Request;

        public OzGPC_FileManager_MessageBox(string text, string caption = "",
                                            OzMessageBoxType type = OzMessageBoxType.Ok)
            : base(text, caption, type)
        {
        }
    }
}
