using Ozeki.Vision;
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Detector logs for vision detections, for example face detection. Contatins the absolute file path of the detected image and a string for the detection specifications.
    /// </summary>
    [OzA_NiceTypeName("Detected image")]
    [DataContract(Name = "OzDetectionLog_Vision", Namespace = "Ozeki")]
    public class OzDetectionLog_Vision : OzDetectionLog
    {
        /// <summary>
        /// String containing the specifications of the detection.
        /// </summary>
        [OzA_List("Detection")]
        [DataMember]
        public override string DetectionString {
            get { return base.DetectionString; }
            set { base.DetectionString = value; } }

        /// <summary>
        /// Timestamp of when the detection was made
        /// </summary>
        [OzA_List("TimeOfCapture", Label = "Time of capture", Order = -1)]
        [OzA_Order(Direction = OzOrderDirection.Descending)]
        [DataMember]
        public override DateTime Timestamp { get { return base.Timestamp; } set { base.Timestamp = value; } }

        /// <summary>
        /// Stored directly so deserialization does not run the setter and recompute RelativePath.
        /// </summary>
        [DataMember]
        private string _absolutePath;

        /// <summary>
        /// Absolute path of the image that was detected. In case of Base it also constructs the relative path.
        /// </summary>
        public string AbsolutePath
        {
            get
            {
                return _absolutePath;
            }
            set
            {
                _absolutePath = value;
                try
                {
                    // An invalid or relative path throws here; the path is kept but RelativePath
                    // keeps its old value.
                    Uri absoluteUri = new Uri(_absolutePath);
                    Uri fileManagerUri = new Uri(ZenbeNex.DataDir + Path.DirectorySeparatorChar);
                    // Example: data dir "C:\Data" and "C:\Data\img\a.jpg" give "/img/a.jpg"; the
                    // trailing separator makes the dir a folder URI.
                    RelativePath = "/" + fileManagerUri.MakeRelativeUri(absoluteUri);
                }
                catch (Exception e)
                {
                    OzLoggerAdvanced.LogException(M.LogSource, e, "Invalid format: " + Path.GetFileName(_absolutePath));
                }
            }
        }

        /// <summary>
        /// Relative path for the image src in the webpage browser
        /// </summary>
        [OzA_List("Image", Type = typeof(OzGPC_ImageDownloadLink))]
        [DataMember]
        public string RelativePath { get; private set; }
            
        /// <summary>
        /// Parameterless constructor for serialization and for callers that set fields afterwards.
        /// </summary>
        public OzDetectionLog_Vision()
        {
        }
        public OzDetectionLog_Vision(string fullpath, string detectionString): base (detectionString) {
            AbsolutePath = fullpath;
        }
    }
}
