/*
 * Serializable log entry for a detection that produced an image file, holding the detection text,
 * the capture time and where the image lies. Setting AbsolutePath also derives RelativePath from
 * the data directory, and the list view shows that relative form as a download link.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Detected image")]
    [DataContract(Name = "OzDetectionLog_Vision", Namespace = "Ozeki")]
    public class OzDetectionLog_Vision : OzDetectionLog
    {
        #region Variables

        [DataMember]
        private string _absolutePath;

        #endregion


        #region Props

        [DataMember]
        [OzA_List("Detection")]
        public override string DetectionString
        {
            get { return base.DetectionString; }
            set { base.DetectionString = value; }
        }

        [DataMember]
        [OzA_List("TimeOfCapture", Label = "Time of capture", Order = -1)]
        [OzA_Order(Direction = OzOrderDirection.Descending)]
        public override DateTime Timestamp
        {
            get { return base.Timestamp; }
            set { base.Timestamp = value; }
        }

        public string AbsolutePath
        {
            get { return _absolutePath; }
            set
            {
                _absolutePath = value;

                try
                {
                    // Both paths become URIs so MakeRelativeUri can strip the data directory. The
                    // trailing separator marks the base as a directory; without it, its last
                    // segment would not count as part of the base. For example, with data
                    // directory C:\data and file C:\data\Vision\a.jpg, RelativePath becomes
                    // "/Vision/a.jpg".
                    Uri full_uri = new Uri(_absolutePath);
                    Uri relative_uri = new Uri($"{ZenbeNex.DataDir}{Path.DirectorySeparatorChar}");

                    RelativePath = "/" + relative_uri.MakeRelativeUri(full_uri).ToString();
                }
                catch (Exception e)
                {
                    // If the path cannot be made into a URI, the error is logged, the absolute
                    // path stays stored and RelativePath keeps its earlier value.
                    OzLoggerAdvanced.LogException(M.LogSource, e, $"Invalid format: {Path.GetFileName(_absolutePath)}");
                }
            }
        }
        [DataMember]
        [OzA_List("Image", Type = typeof(OzGPC_ImageDownloadLink))]
        public string RelativePath { get; private set; }

        #endregion


        #region Constructors

        public OzDetectionLog_Vision()
        {

        }

        public OzDetectionLog_Vision(string fullpath, string detectionString) :
            base(detectionString)
        {
            AbsolutePath = fullpath;
        }

        #endregion

    }
}
