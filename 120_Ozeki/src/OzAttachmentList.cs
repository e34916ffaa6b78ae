/*
 * Renders a list of absolute file paths as HTML links, one per file, joined by ",<br>". Each link
 * shows the file name and points to the path made relative to ZenbeNex.DataDir through URI
 * arithmetic. Each hyperlink control is disposed as soon as its HTML has been read, and an empty
 * list renders as an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ozeki
{

    public class OzAttachmentArgs : EventArgs
    {
        public string Name { get; private set; }
        public string AbsolutePath { get; private set; }
        public OzAttachmentArgs(string name, string absolutePath)
        {
            this.Name = name;
            this.AbsolutePath = absolutePath;
        }
    }

    public class OzAttachmentList : OzList<string>
    {
        public OzAttachmentList(List<string> list) : base(list) { }
        public OzAttachmentList() { }

        /// <summary>
        /// For example, two paths give "link1,&lt;br&gt;link2". The first branch reads this[0],
        /// which is the same element the loop is on at that point.
        /// </summary>
        public override string ToString()
        {
            string outstr = "";
            bool first = true;
            foreach (var item in this)
            {
                if(first)
                {
                    var hyp = new OzGPC_Hyperlink(GetRelativePath(this[0]), Path.GetFileName(this[0]));
                    outstr = hyp.GetHTML();
                    hyp.Dispose();
                    first = false;
                }
                else
                {
                    var h2 = new OzGPC_Hyperlink(GetRelativePath(item), Path.GetFileName(item));
                    outstr += ",<br>" + h2.GetHTML();
                    h2.Dispose();
                    h2 = null;
                }
            }
            return outstr;
        }
        
        private string GetRelativePath(string absolutePath)
        {
            // Both values must parse as absolute URIs, so a relative path throws
            // UriFormatException here.
            Uri fileUri = new Uri(absolutePath);
            var folder = new Uri(ZenbeNex.DataDir.ToString());
            return folder.MakeRelativeUri(fileUri).ToString();
        }
    }
}
