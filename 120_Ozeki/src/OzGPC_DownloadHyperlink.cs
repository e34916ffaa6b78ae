using System;
using System.IO;

namespace Ozeki
{
	/// <summary>
	/// Download link for a file. An empty path gives an empty, non-downloading link. A rooted path
	/// is changed into a site path relative to the data directory; for example, DataDir +
	/// "/Uploads/a.txt" becomes "/Uploads/a.txt", which the web server then sends to logged-in users.
	/// </summary>
	public class OzGPC_DownloadHyperlink : OzGPC_Hyperlink
	{
		public OzGPC_DownloadHyperlink(string link):base(link)
		{

            Download = true;
            if(string.IsNullOrEmpty(link))
            {
                DisposeContent();
                Href = "";
                Download = false;
                return;
            }

            if (Path.IsPathRooted(link))
            {
                Uri folder = new Uri(ZenbeNex.DataDir + Path.DirectorySeparatorChar);
                Uri downloadLink = new Uri(link);
                link = folder.MakeRelativeUri(downloadLink).ToString();
                // MakeRelativeUri returns escaped text, so it is unescaped to keep readable names
                // such as spaces. The link address escapes '%', '#' and '?' again, which a browser
                // would otherwise read as an escape, a fragment or a query.
                link = "/" + System.Uri.UnescapeDataString(link);
                OzHttpRequestFilterStaticContent.RegisterContent(link, downloadLink.LocalPath, this);
                Href = link.Replace("%", "%25").Replace("#", "%23").Replace("?", "%3F");

            }
            Download = true;
            DisposeContent();
			// The label shows only the file name, and the tooltip shows the full link.
			Content = new OzGPC_Label(Path.GetFileName(link));
            OzGPCEx_ToolTip.AddToolTip(this, link);
		}

        public OzGPC_DownloadHyperlink():base()
        {
            this.Href = "";
        }
    }
}
