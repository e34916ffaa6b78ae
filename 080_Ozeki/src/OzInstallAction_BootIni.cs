/*
 * Holds the shared setting for install actions that work on a boot.ini file. It keeps a serialized
 * prefix and relative path, joins them, and passes the result through a path evaluator to find the
 * real file; null parts hash as empty text.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzInstallAction_BootIni", Namespace = "Ozeki")]
    public abstract class OzInstallAction_BootIni : OzInstallAction
    {
        [DataMember]
        public string BootIniPathPrefix = null;
        
        [DataMember]
        public string BootIniPath = null;

        
        public OzInstallAction_BootIni()
        {
            BootIniPathPrefix = "%OZEKI%";
        }
 
 
		protected string EvaluateBootIniPath()
		{
			return EvaluateBootIniPath(PathEvaluator);
		}

		protected string EvaluateBootIniPath(Func<string,string> pathEvaluator)
		{
			// The evaluator sees the joined path, prefix included, so both parts are resolved in
			// one call.
			string path = Path.Combine(BootIniPathPrefix,BootIniPath);
            path = pathEvaluator(path);

			return path;
		}

        public override string GetMD5()
        {
            // Both the prefix and BootIniPath are part of the hash.
            return OzMD5.CalculateMD5((BootIniPathPrefix ?? "") + (BootIniPath ?? ""));
        }
    }
}
