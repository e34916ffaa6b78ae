/*
 * A copy action whose build hash stands for a whole project source folder rather than one file.
 * DoBuild hashes the MD5s of all files under ProjectDir, except those whose paths start with its
 * bin, obj or Properties paths. GetMD5 uses that value in place of the file hash. Results are
 * cached per ProjectDir in a static dictionary, so each project folder is hashed once per process
 * and reused by every action for it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzInstallAction_CopyFileFromSource", Namespace = "Ozeki")]
    public class OzInstallAction_CopyFileFromSource : OzInstallAction_CopyFile
    {
        [DataMember]
        public string ProjectDir = "no-dir";
        [DataMember]
        string _projectSourceMD5 = null;


        /// <summary>
        /// Shared by all instances and threads; TryAdd keeps the first value if two builds store
        /// the same folder.
        /// </summary>
        static ConcurrentDictionary<string, string> ProjectDirWithMD5 = new ConcurrentDictionary<string, string>();


        public override string GetMD5()
        {
            return OzMD5.CalculateMD5(SourcePath + DestinationPath + DestinationPathPrefix + _projectSourceMD5);
        }
        
        public override string ToString()
        {
            return "Copy source file: " + getDestinationPath() + " (" + ProjectDir + ", " + (_projectSourceMD5 ?? "Build Required") + ")";
        }
        
        private string getDestinationPath()
        {
			// Joins the raw prefix and path, treating nulls as empty, without evaluation; used
			// only for display.
			return Path.Combine(DestinationPathPrefix ?? "", DestinationPath ?? "");
        }
        

        protected override void DoBuild()
        {
            if(ProjectDirWithMD5.TryGetValue(ProjectDir, out string md5))
            {
                _projectSourceMD5 = md5;
                return;
            }

			string dirBin = Path.Combine(ProjectDir, "bin");
			string dirObj = Path.Combine(ProjectDir, "obj");
			string dirProperties = Path.Combine(ProjectDir, "Properties");

			// StartsWith is a plain prefix test, so any path beginning with those strings is left
			// out.
			IEnumerable<string> files = Directory.GetFiles(ProjectDir, "*", SearchOption.AllDirectories)
				.Where(f => !(f.StartsWith(dirBin) || f.StartsWith(dirObj) || f.StartsWith(dirProperties)))
				.ToList<string>();

            byte[] compr = compressFiles(files);
            _projectSourceMD5 = OzMD5.CalculateMD5HashOfABytes(compr);

            compr = null;
            ProjectDirWithMD5.TryAdd(ProjectDir, _projectSourceMD5);
            GC.Collect();
        }

        /// <summary>
        /// Writes each file's MD5 bytes one after another in the order GetFiles returned the files.
        /// The final hash therefore changes when any file's content, the file count or the order
        /// changes.
        /// </summary>
        private byte[] compressFiles(IEnumerable<string> files)
        {
            MemoryStream ms = new MemoryStream();

            foreach(string f in files)
            {
                byte[] fileMd5 = OzMD5.CalculateMD5HashBytesOfAFile(f);
                ms.Write (fileMd5, 0, fileMd5.Length);

				fileMd5 = null;
            }

            byte[] compressed = ms.ToArray();
            ms.Close();
            ms.Dispose();
            ms = null;

            return compressed;
        }
    }
}
