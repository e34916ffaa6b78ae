/*
 * Writes a text file of the lines in Data at the evaluated PathPrefix plus FilePath during
 * install, replacing any file already there.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzInstallAction_CreateFile", Namespace = "Ozeki")]
    public class OzInstallAction_CreateFile : OzInstallAction
    {
		[DataMember]
        public string PathPrefix;
		[DataMember]
        public string FilePath;
		[DataMember]
        public string[] Data = null;
        
        
        public OzInstallAction_CreateFile()
        {
            PathPrefix = "%OZEKI%";
        }
        
        protected override void DoInstall()
        {
            string filePath = GetFullFilePath(PathEvaluator);
            OzLogger.Log(M.LogSource,LogLevel.Info, "Creating file: " + filePath);
            
		    ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(filePath));

            // The old file is removed first, so the result holds exactly the new lines.
            if(File.Exists(filePath))
                File.Delete(filePath);
            

            string[] c = GetContent();
            File.WriteAllLines(filePath,c);
        }
        
        /// <summary>
        /// Takes an evaluator argument so callers can resolve the path their own way; DoInstall
        /// passes PathEvaluator.
        /// </summary>
        public string GetFullFilePath(Func<string,string> pathEvaluator)
        {
            string path = Path.Combine(PathPrefix,FilePath);
            path = pathEvaluator(path);
            return path;
        }
        
        public string[] GetContent()
        {
            // Null Data gives an empty file rather than an error.
            if(Data==null)
                return new string[0];

            return Data;
        }
 
        public override string GetMD5()
        {
            // The lines are joined with no separator and hashed with the unevaluated prefix and
            // path.
            string md5 = Data == null ? "" : String.Join("",Data);
            return OzMD5.CalculateMD5(PathPrefix + FilePath + md5);
        }
        
        public override string ToString()
        {
            return "Create file: " + Path.Combine(PathPrefix ?? "", FilePath ?? "");
        }
    }
}
