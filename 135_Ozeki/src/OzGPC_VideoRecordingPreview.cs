using System;

using System.IO;
using Ozeki.CommunicationQualityTesting;

#if CLIENT
using Ozeki.CommunicationQualityTesting.Client;
#else
using Ozeki.CommunicationQualityTesting.Host;
#endif

namespace Ozeki
{
    public class OzGPC_VideoRecordingPreview : OzGPC_Video
    {
        #region Constructors

        public OzGPC_VideoRecordingPreview()
            : base()
        {

        }

        public OzGPC_VideoRecordingPreview(string path)
            :base()
        {
            CSS.Box.RemoveCSS(BoxPropertiesEnum.Height);
            this.CSSUpdate();

            AutoPlay = false;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            if (System.IO.Path.IsPathRooted(path)) {

                Uri videoUri = new Uri(path);
                Uri dataUri = new Uri(ZenbeNex.DataDir + System.IO.Path.DirectorySeparatorChar);

                var relativeUri = "/" + dataUri.MakeRelativeUri(videoUri).ToString();

                base.Source = relativeUri;
            }
            else
            {
                base.Source = path;
            }
        }
        #endregion
    }
}
