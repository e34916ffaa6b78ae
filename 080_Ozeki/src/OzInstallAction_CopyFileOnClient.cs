/*
 * Copies a file already present on the target machine from one evaluated path to another at
 * install time, and deletes the copy at uninstall.
 */
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzInstallAction_CopyFileOnClient", Namespace = "Ozeki")]
    public class OzInstallAction_CopyFileOnClient : OzInstallAction
    {
		[DataMember]
		public string SourcePathPrefix = null;
		[DataMember]
		public string SourcePath = null;
		[DataMember]
		public string TargetPathPrefix = null;
		[DataMember]
		public string TargetPath = null;
        
        protected override void DoInstall()
        {
            string sourcePath = getFullSourcePath();
            
            // A missing source throws FileNotFoundException and stops the install.
            if(!File.Exists(sourcePath))
                throw new FileNotFoundException("Cannot find source path for copy: " + sourcePath);
                
            string destPath = getFullTargetPath();
		    ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(destPath));
            
            // File.Copy without the overwrite flag throws if the target already exists.
            File.Copy(sourcePath,destPath);
        }
            
        protected override void DoUninstall()
        {
            string destPath = getFullTargetPath();
            
            // A missing target is not an error at uninstall.
            if(!File.Exists(destPath))
                return;
                
            File.Delete(destPath);
        }
        
        private string getFullSourcePath()
        {
            // All four fields default to null, and Path.Combine throws on null, so each prefix and
            // path must be set.
            string path = Path.Combine(SourcePathPrefix,SourcePath);
            return PathEvaluator(path);
        }

        private string getFullTargetPath()
        {
            string path = Path.Combine(TargetPathPrefix,TargetPath);
            return PathEvaluator(path);
        }
    }
}
