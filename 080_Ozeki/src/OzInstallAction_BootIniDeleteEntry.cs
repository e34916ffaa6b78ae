/*
 * Removes lines from a boot.ini file. Any line that one of the MatchPattern regular expressions
 * finds, ignoring case and anywhere in the line, is dropped, and the rest is written back in
 * order.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

namespace Ozeki
{
	[DataContract(Name = "OzInstallAction_BootIniDeleteEntry", Namespace = "Ozeki")]
	public class OzInstallAction_BootIniDeleteEntry : OzInstallAction_BootIni
	{
		[DataMember]
		public string[] MatchPattern;
		
		
		public OzInstallAction_BootIniDeleteEntry()
		{
		}
		
		
		protected override void DoInstall()
		{
			string path = EvaluateBootIniPath();

			// A missing file is only logged as a warning, so the action does not fail.
			if(!File.Exists(path))
			{
				OzLogger.Log(M.LogSource,LogLevel.Warn,"Boot.ini file does not exist. Cannot delete entry. " + path);
				return;
			}

			string[] lines = File.ReadAllLines(path);
			StringBuilder builder = new StringBuilder();
			
			foreach(string l in lines)
			{
				if(shouldLineBeRemoved(l))
					continue;

				// AppendLine ends every kept line with Environment.NewLine, the last one included.
				// An empty MatchPattern keeps all lines but still rewrites the file.
				builder.AppendLine(l);
			}

			File.WriteAllText(path, builder.ToString());
		}

		private bool shouldLineBeRemoved(string line)
		{
			foreach(string p in MatchPattern)
			{
				if(Regex.Match(line,p, RegexOptions.IgnoreCase).Success)
					return true;
			}

			return false;
		}

        /// <summary>
        /// The path is evaluated at hash time, so the hash covers the resolved location rather than
        /// the prefix text.
        /// </summary>
        public override string GetMD5()
		{
			// The patterns are joined into the text, so their contents change the hash.
			return OzMD5.CalculateMD5(EvaluateBootIniPath() + (MatchPattern == null ? "" : String.Join("\n", MatchPattern)));
        }
        
        public override string ToString()
        {
            return "Delete boot.ini entry: " + (MatchPattern == null ? "" : String.Join(", ", MatchPattern));
        }
	}	
}
