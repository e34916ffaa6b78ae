/*
 * Removes lines from the boot.ini file whose path comes from the inherited
 * GetBootIniPathOfProductDlls. Any line that one of the MatchPattern regular expressions finds,
 * ignoring case and anywhere in the line, is dropped, and the rest is kept in order.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

namespace Ozeki
{
	[DataContract(Name = "OzInstallAction_BootIniFileDelete", Namespace = "Ozeki")]
	public class OzInstallAction_BootIniFileDelete : OzInstallAction_BootIniFile
	{
		[DataMember]
		public string[] MatchPattern;
		
		
		public OzInstallAction_BootIniFileDelete()
		{
		}
		
		
		protected override void DoInstall()
		{
			string path = GetBootIniPathOfProductDlls();

			// A missing file is only logged as a warning and the action returns.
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

				// Each kept line ends with Environment.NewLine, the last one included.
				builder.AppendLine(l);
			}

			File.WriteAllText(path, builder.ToString());
		}

		private bool shouldLineBeRemoved(string line)
		{
			// A line is removed on the first matching pattern; later patterns are not tried for
			// it.
			foreach(string p in MatchPattern)
			{
				if(Regex.Match(line,p,RegexOptions.IgnoreCase).Success)
					return true;
			}

			return false;
		}

        public override string GetMD5()
		{
			// The patterns are joined into text so that each of them affects the hash.
			return OzMD5.CalculateMD5(base.GetMD5() + (MatchPattern == null ? "" : String.Join("\n", MatchPattern)));
        }
        
        public override string ToString()
        {
            return "Delete boot.ini entry: " + (MatchPattern == null ? "" : String.Join(", ", MatchPattern));
        }
	}	
}
