/*
 * Deletes one file, the evaluated PathPrefix plus FilePath, when installed; this class overrides
 * only the install step.
 */
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzInstallAction_DeleteFile", Namespace = "Ozeki")]
    public class OzInstallAction_DeleteFile : OzInstallAction
    {
		[DataMember]
        public string PathPrefix;
		[DataMember]
        public string FilePath;
        
        public OzInstallAction_DeleteFile()
        {
            PathPrefix = "%OZEKI%";
        }
        
        
        protected override void DoInstall()
        {
            string fp = getFullFilePath();
            // Logs the path even when no file is there.
            OzLogger.Log(M.LogSource, LogLevel.Info, "Delete file: " + fp);
            
            if(!File.Exists(fp))
                return;
                
            File.Delete(fp);
        }
        
        private string getFullFilePath()
        {
            string path = Path.Combine(PathPrefix,FilePath);
            path = PathEvaluator(path);
            return path;
        }
 
        public override string GetMD5()
        {
            // Hashes the unevaluated prefix and path text.
            return OzMD5.CalculateMD5(PathPrefix + FilePath);
        }
        
        public override string ToString()
        {
            return "Delete file: " + Path.Combine(PathPrefix ?? "", FilePath ?? "");
        }
   }
}
