/*
 * Carries an image reference through export and import as serializable data. Before export,
 * ImageExportGetReady works out the path relative to DataDir and stores the file's bytes as Base64
 * in ImageData; ImageExportComplete clears them afterwards. On import, ImageImport rebuilds an
 * absolute path under DataDir from RelativePath and rejects any that resolves outside it. It then
 * decodes ImageData and saves the image at that path.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = nameof(OzImageExportImport), Namespace = "Ozeki")]
    [Serializable]
    public class OzImageExportImport
    {
        [DataMember]
        public string AbsolutePath;
        [DataMember]
        public string RelativePath;

        [DataMember]
        public string ImageData
        {
            get => _answerImageImport;
            set => _answerImageImport = value;
        }

        private string _answerImageImport;

        public OzImageExportImport()
        {
        }

        public OzImageExportImport(string value)
        {
            AbsolutePath = value;
        }

        /// <summary>
        /// Returns the cached RelativePath when set. Otherwise it derives one only for an existing
        /// file, by removing the simplified DataDir from the simplified absolute path, and caches
        /// the result.
        /// </summary>
        public string GetRelativePath()
        {
            if (string.IsNullOrEmpty(RelativePath) == false)
            {
                return RelativePath;
            }

            if (string.IsNullOrEmpty(AbsolutePath))
            {
                return null;
            }

            if (File.Exists(AbsolutePath) == false)
            {
                return null;
            }

            string simplifiedPath = CyneTraStrings.SimplifyPath(AbsolutePath);

            string sourceFolder = CyneTraStrings.SimplifyPath(ZenbeNex.DataDir);

            RelativePath = simplifiedPath.Replace(sourceFolder, "");

            return RelativePath;
        }

        public void ImageImport()
        {
            if (string.IsNullOrEmpty(RelativePath))
            {
                return;
            }

            // RelativePath comes from the imported data, so the prepared path is checked against
            // DataDir before it is stored or written to.
            string absolutePath = ZenbeNex.DataDir + RelativePath;
            absolutePath = CyneTraStrings.PreparePath(absolutePath);
            if (IsInsideDataDir(absolutePath) == false)
            {
                return;
            }
            AbsolutePath = absolutePath;

            if (string.IsNullOrEmpty(_answerImageImport))
            {
                return;
            }

            byte[] buf = Convert.FromBase64String(_answerImageImport);
            if (buf == null)
            {
                return;
            }

            OzImage im = OzImageWrapper.Instance.CreateImageFromByteArray(buf);
            if (im == null)
            {
                return;
            }

            ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(AbsolutePath));
            // Any exception from Save is ignored, which can leave AbsolutePath set with no file
            // behind it.
            try
            {
                im.Save(AbsolutePath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The root gets exactly one trailing separator so a sibling folder that shares the prefix
        /// does not match, e.g. root /srv/data/ rejects /srv/data2/x.png. Any exception while
        /// resolving paths counts as outside.
        /// </summary>
        private static bool IsInsideDataDir(string path)
        {
            try
            {
                string root = Path.GetFullPath(ZenbeNex.DataDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        public void ImageExportGetReady()
        {
            if (GetRelativePath() == null)
            {
                return;
            }

            byte[] buf = OzImageWrapper.Instance.CreateImageFromFile(AbsolutePath).GetBytes();
            _answerImageImport = Convert.ToBase64String(buf);
        }

        public void ImageExportComplete()
        {
            _answerImageImport = null;
        }

        public override string ToString()
        {
            return AbsolutePath;
        }
    }
}
