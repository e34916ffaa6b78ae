using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Ozeki
{
	[DataContract(Name = "OzInstallAction_CopyFile", Namespace = "Ozeki")]
	public class OzInstallAction_CopyFile : OzInstallAction
	{
		[DataMember]
		public string SourcePath;
		[DataMember]
		public string DestinationPath;
		[DataMember]
		public string DestinationPathPrefix;
        
        /// <summary>
        /// Carries the file content with the serialized action; install sets it back to null.
        /// </summary>
        [DataMember]
		public byte[] Bytes = null;
        
        /// <summary>
        /// Set by DoBuild and part of GetMD5, so a changed source file changes the action's hash.
        /// </summary>
        [DataMember]
		string _fileMD5 = null;

        
        protected override void DoBuild()
        {
            if(!File.Exists(SourcePath))
                throw new Exception("Cannot find source file: " + SourcePath);
                
            _fileMD5 = OzMD5.CalculateMD5HashOfAFile(SourcePath);
        }
        
        public override void PrepareForUpload()
        {
            Bytes = File.ReadAllBytes(SourcePath);
        }

        
		public override void CleanAfterUpload()
        {
            Bytes = null;
        }
        
        
        public OzInstallAction_CopyFile()
        {
            DestinationPathPrefix = "%OZEKI_COMMON%";
        }
		
        
        protected override void DoInstall()
        {
            InstallTo(PathEvaluator);
        }
		
		public void InstallTo(Func<string,string> pathEvaluator)
		{
			string destPath = GetDestinationPath(pathEvaluator);
			unregisterFileIfPreparedForUninstallation(destPath);

			ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(destPath));

			if(File.Exists(destPath))
			{
				string md5existing = OzMD5.CalculateMD5HashOfAFile(destPath);
				string md5toinstall = OzMD5.CalculateMD5HashOfABytes(Bytes);

				if(md5existing == md5toinstall)
				{
					OzLogger.Log(M.LogSource, LogLevel.Info,"File is already present, it is not replaced: " + destPath);
					// Bytes is cleared on this early return as well, so the content is not kept
					// after install.
					Bytes = null;
					return;
				}

				OzLogger.Log(M.LogSource, LogLevel.Info,"File is already present, but it has a different MD5 signature. It will be replaced: " + destPath);
			}

			writeBytesOnDisk(destPath);

			Bytes = null;
		}

		private void writeBytesOnDisk(string destPath)
		{
			// On Linux an existing target is never overwritten in place; its new content is staged
			// instead, and any write error elsewhere also falls back to staging.
			if(File.Exists(destPath) && CyneTraWindows.IsRunningOnLinux())
			{
				registerFileForInstallation(destPath,Bytes);
				return;
			}

			try
			{
				File.WriteAllBytes(destPath,Bytes);
			}
			catch(Exception)
			{
				registerFileForInstallation(destPath, Bytes);
			}
		}

		private void registerFileForInstallation(string destPath, byte[] bytes)
		{
			// The side file sits next to the target, named target plus "." plus a random integer
			// string. Its install.txt line holds both paths in quotes, side file first, e.g.
			// "X.dll.123" "X.dll".
			string tmpDestPath = destPath + "." + CyneTraStrings.RandomIntString();
			File.WriteAllBytes(tmpDestPath,Bytes);

			string registerFilePath = Path.Combine(ZenbeNex.OzekiDir(),"Install","install.txt");
			string registerLine = "\"" + tmpDestPath + "\" \"" + destPath + "\"";

			if(File.Exists(registerFilePath))
			{
				File.AppendAllLines(registerFilePath, new string[]{registerLine});
				return;
			}

			ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(registerFilePath));
			File.WriteAllLines(registerFilePath,new string[]{registerLine});
		}

		//if a destPath is already present in uninstall.txt it should be removed because we install this file
		private void unregisterFileIfPreparedForUninstallation(string destPath)
		{
			string uninstallTxtPath = Path.Combine(ZenbeNex.OzekiDir(),"Uninstall","uninstall.txt");

			if(!File.Exists(uninstallTxtPath))
				return;

			string[] lines = File.ReadAllLines(uninstallTxtPath);

			// An empty uninstall.txt makes this delete the whole Uninstall folder and stop.
			if(lines.Length == 0)
			{
				Directory.Delete(Path.GetDirectoryName(uninstallTxtPath),true);
				return;
			}

			if(!lines.Contains(destPath))
				return;

			OzLogger.Log(M.LogSource, LogLevel.Info,"Removing file path " + destPath + " from uninstall.txt.");

			List<string> uninstallPaths = lines.ToList<string>();
			uninstallPaths.Remove(destPath);
			File.WriteAllLines(uninstallTxtPath,uninstallPaths);
		}
 

		/// <summary>
		/// For DestinationPath "Part\v1.2.3\lib\A.dll" the tokens are Part, v1.2.3 and lib, giving
		/// the evaluated prefix\Part\v1.2.3. When the second folder is not a version, the folder of
		/// DestinationPath is returned without prefix or evaluation.
		/// </summary>
		public string getDestinationRootPath()
		{
			string[] tokens = Path.GetDirectoryName(DestinationPath).Split(Path.DirectorySeparatorChar);

			if(tokens.Length < 2 || !isVersionStr(tokens[1]))
				return Path.GetDirectoryName(DestinationPath);

			string root = Path.Combine(DestinationPathPrefix, tokens[0], tokens[1]);
			return PathEvaluator(root);
		}


		private string getDestinationPath()
		{
			return GetDestinationPath(PathEvaluator);
		}


		public string GetDestinationPath(Func<string,string> pathEvaluator)
		{
            string path = Path.Combine(DestinationPathPrefix,DestinationPath);
            path = pathEvaluator(path);
            return path;
		}

		private bool isVersionStr(string str)
		{
			// Matches "v" and three dot-separated digit groups, as in "v1.2.3"; "v1.2" does not
			// match.
			Regex regex = new Regex("^v[0-9]*\\.[0-9]*\\.[0-9]*$");
			return regex.Match(str).Success;
		}


		protected override void DoUninstall()
		{
			string destPath = getDestinationPath();
			string destDir = Path.GetDirectoryName(destPath);
			string pathRefFile = Path.Combine(getDestinationRootPath(),"references.txt");
			
			// BootIniCreate writes references.txt into folders it lists, and while that file
			// exists in the version root, this file stays.
			if(File.Exists(destPath) && !File.Exists(pathRefFile))
			{
				try
				{
					File.Delete(destPath);
					deleteDirectoryIfEmpty(destDir,true);
				}
				catch(UnauthorizedAccessException)
				{
				    regiserFileForUninstallation(destPath);
				}
			}
		}

		private void deleteDirectoryIfEmpty(string dir, bool recursive)
		{
			// A folder holding any file or subfolder ends the climb.
			bool hasParentDirectory = Directory.EnumerateFiles(dir).Any() || Directory.EnumerateDirectories(dir).Any();

			if(hasParentDirectory)
				return;

			Directory.Delete(dir);

			if(!recursive)
				return;

			// Walks up one parent at a time: for ...\Part\v1.2.3\lib it deletes lib, then v1.2.3,
			// then Part, stopping at the first folder that still holds something.
			string parentDir = Directory.GetParent(dir).FullName;
			deleteDirectoryIfEmpty(parentDir, recursive);
		}

		private void regiserFileForUninstallation(string destPath)
		{
			OzLogger.Log(M.LogSource,LogLevel.Warn,"Could not delete file " + destPath + " because it is in use. It will be deleted on next start.");
			
			string uninstallTxtPath = Path.Combine(ZenbeNex.OzekiDir(),"Uninstall","uninstall.txt");
			
			if(File.Exists(uninstallTxtPath))
			{
				File.AppendAllLines(uninstallTxtPath,new string[]{destPath});
				return;
			}
			
			ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(uninstallTxtPath));
			File.WriteAllLines(uninstallTxtPath,new string[]{destPath});
		}

		public override string GetMD5()
		{
			// _fileMD5 is null until DoBuild runs, so the hash differs before and after a build.
			return OzMD5.CalculateMD5(SourcePath + DestinationPath + DestinationPathPrefix + _fileMD5);
		}
		
		public override string ToString()
		{
			return "Copy file: " + Path.Combine(DestinationPathPrefix ?? "", DestinationPath ?? "") + "(" + (_fileMD5 ?? "Build Required") + ")";
		}
	}	
}
