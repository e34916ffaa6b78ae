/*
 * Builds and keeps up a boot.ini list of startup paths. The list holds the exe to start first,
 * then matching DLLs copied by the listed product parts, then extra included lines. DoBuild stores
 * that list in the serialized _bootIniContent. Install filters it by platform, evaluates each
 * path, and either writes a new file or merges into an existing one after moving plain DLL paths
 * to the newest version folder that holds the same file. Each listed directory gets a
 * references.txt line tying it to this product and exe; uninstall removes that line and drops
 * boot.ini lines that no remaining reference needs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Ozeki
{
    [DataContract(Name = "OzInstallAction_BootIniCreate", Namespace = "Ozeki")]
    public class OzInstallAction_BootIniCreate : OzInstallAction_BootIni
    {
        /// <summary>
        /// Parts and DllPaths_Include are not serialized, so they only matter for DoBuild, which
        /// turns them into _bootIniContent.
        /// </summary>
        public IEnumerable<OzProductSoftware> Parts = null;
        public IEnumerable<string> DllPaths_Include = null;
        
        [DataMember]
        public bool IsExplicitContent = false;
        [DataMember]
        public string ProductNamePlusVersion = null;
        [DataMember]
        public string ExeToStartPath = null;
        [DataMember]
        IEnumerable<string> _bootIniContent = null;

        public override string GetMD5()
        {
			// Builds on the base hash of the path fields, adding the explicit flag and the product
			// name with version.
			string md5Base = base.GetMD5();

			return OzMD5.CalculateMD5(md5Base
                + IsExplicitContent.ToString()
                + ProductNamePlusVersion
                );
        }
        
        public override string ToString()
        {
            return "Construct boot.ini file: " + base.BootIniPath;
        }
        
        /// <summary>
        /// Order matters: the exe line goes first, then the matched DLLs, then included lines;
        /// ToList stores a separate copy.
        /// </summary>
        protected override void DoBuild()
        {
            List<string> bootIniContent = new List<string>();
            
            addStarterExe(bootIniContent);
            addDllPaths(bootIniContent);
            addDllPaths_Include(bootIniContent);
            
            _bootIniContent = bootIniContent.ToList<string>();
        }

        private void addStarterExe(List<string> bootIniContent)
        {
            // ExeToStartPath is stored unevaluated; paths are evaluated only at install time.
            string path = ExeToStartPath;

            if(IsExplicitContent)
                path = CreateExplicitPath(path);

            bootIniContent.Add(path);
        }
        
        private void addDllPaths(List<string> bootIniContent)
        {
            // Matches a file name holding one of the listed name stems, then a dot, and ending in
            // "dll" with no "BootLoader" in between, ignoring case: "Ozeki.Core.dll" matches,
            // "Ozeki.BootLoader.dll" does not.
            Regex regularities = new Regex(@"^.*(Ozeki|OzApp|OzekiSDK.*|OzekiComputerVision|Xamarin|Mono\.Android)\.((?!BootLoader).)*dll$",RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

            // Parts must be set before DoBuild. Only copy-from-source actions are looked at, and
            // their path is prefix plus destination, still unevaluated.
            foreach(OzProductSoftware productSoftware in Parts)
            {
                foreach(OzInstallAction action in productSoftware.InstallActions)
                {
                    if(action is OzInstallAction_CopyFileFromSource)
                    {
                        OzInstallAction_CopyFileFromSource actionCF = action as OzInstallAction_CopyFileFromSource;
                        string dp = actionCF.DestinationPath;
                        string dpName = Path.GetFileName(dp);

                        if(regularities.Match(dpName).Success)
                        {
                            string path = Path.Combine(actionCF.DestinationPathPrefix, dp);

                            if(IsExplicitContent)
                                path = CreateExplicitPath(path);

						    // The part's platform list wraps the line so install can skip it on
						    // other platforms.
						    string platformPathString = CreatePlatformSpecificPath(productSoftware.Platforms, path);
                            bootIniContent.Add(platformPathString);
                        }
                    }
                }
            }
        }
        
        private void addDllPaths_Include(List<string> bootIniContent)
        {
            // Included lines are added as given, with no "!" mark and no platform wrap.
            if(DllPaths_Include==null)
                return;
            
            foreach(string ep in DllPaths_Include)
                bootIniContent.Add(ep);
        }
 
        
        protected override void DoInstall()
        {
            InstallTo(PathEvaluator, PathEvaluator);
        }
        
        /// <summary>
        /// Content and destination take separate evaluators, so the listed paths and the file
        /// location can be resolved differently; returns the boot.ini path used.
        /// </summary>
        public string InstallTo(Func<string,string> contentEvaluator, Func<string,string> destinationPathEvaluator)
        {
            IEnumerable<string> evalContent = evaluateBootIniContent(contentEvaluator);
            string pathBootIni = EvaluateBootIniPath(destinationPathEvaluator);

            // An existing boot.ini is merged rather than overwritten, so lines from other products
            // stay.
            if(File.Exists(pathBootIni))
                updateBootIni(evalContent, pathBootIni);
            else
                createBootIni(evalContent, pathBootIni);

            return pathBootIni;
        }

        
        private void createBootIni(IEnumerable<string> bootIniContent, string pathBootIni)
        {
			OzLogger.Log(M.LogSource,LogLevel.Info, "Constructing boot.ini file: " + pathBootIni);

			File.WriteAllLines(pathBootIni,bootIniContent);
            _bootIniContent = bootIniContent;

            // Directories come from the lines with any leading "!" removed; platform-wrapped lines
            // were already unwrapped by GetPlatformSpecificPaths. Distinct gives each directory
            // one reference check.
            List<string> partDirectories = _bootIniContent
                .Select(x => x.TrimStart(new char[] {'!'}))
                .Select(x => Path.GetDirectoryName(x))
                .Distinct().ToList<string>();
            
            addReferencesToPartDirectories(partDirectories);
        }

        
        private void updateBootIni(IEnumerable<string> bootIniContent, string pathBootIni)
        {
			OzLogger.Log(M.LogSource,LogLevel.Info, "Updating boot.ini file: " + pathBootIni);
            
			string[] installedBootIniContent = File.ReadAllLines(pathBootIni);
            // Both the file's lines and the new lines are moved to their newest version first. An
            // old and a new path of the same DLL can then become equal strings and merge into one
            // line.
            List<string> dllPathsInstalled = setToLatestVersion(installedBootIniContent);
            List<string> dllPathsNew = setToLatestVersion(bootIniContent);
            
            // The installed lines keep their order and come first.
            mergeBootIniContent(dllPathsInstalled, dllPathsNew, out List<string> dllPathsMerged);
            
            File.WriteAllLines(pathBootIni,dllPathsMerged);
            // _bootIniContent gets only the new lines, so references are added for this product's
            // directories, not for every line in the merged file.
            _bootIniContent = dllPathsNew;

            List<string> partDirectories = _bootIniContent
                .Select(x => x.TrimStart(new char[] {'!'}))
                .Select(x => Path.GetDirectoryName(x))
                .Distinct().ToList<string>();
            
            addReferencesToPartDirectories(partDirectories);
        }
        
        private void mergeBootIniContent(IEnumerable<string> dllPaths1, IEnumerable<string> dllPaths2, out List<string> dllPathsMerged)
        {
            // Keeps dllPaths1 in order, duplicates included, then appends each line of dllPaths2
            // not already present. For {A,B} and {B,C} the result is {A,B,C}.
            dllPathsMerged = new List<string>(dllPaths1);
            
            foreach(string d in dllPaths2)
            {
			    if(!dllPathsMerged.Contains(d))
                    dllPathsMerged.Add(d);
            }
        }

        
        //EXPLICIT PATHS ARE IGNORED
        private List<string> setToLatestVersion(IEnumerable<string> dlls)
        {
            // One output line per input line, in the same order.
            List<string> dllsSetToLatest = new List<string>();
            
            foreach(string dll in dlls)
                dllsSetToLatest.Add(setToLatestVersion(dll));
            
            return dllsSetToLatest;
        }
        

        //EXPLICIT PATHS ARE IGNORED
        private string setToLatestVersion(string dll)
        {
            if(dll.StartsWith("!") || dll.StartsWith("#"))
                return dll;
            
            string[] subDir = dll.Split(new char[] {Path.DirectorySeparatorChar});
            string dllName = subDir[subDir.Length-1];
            string versionStr = subDir[subDir.Length-2];

            // If the folder name does not parse as a version after removing "v", the line is
            // returned as it is.
            if(!Version.TryParse(versionStr.Replace("v",""), out Version version))
                return dll;

            // Cutting "v1.2.0\A.dll" off the end leaves versionsDir "D\Part\", the folder whose
            // subfolders are the versions.
            string subSubPath = dllName.Insert(0, versionStr + Path.DirectorySeparatorChar);
            string versionsDir = dll.Substring(0, dll.Length - subSubPath.Length);
            List<string> availableVersions = ZenbeNex.ListSubDirs(versionsDir);
            
            string latestVersionPath = dll;
            
            // Folders are checked in list order, and each folder newer than the best so far that
            // holds the file replaces the current result, so the result is the highest version.
            foreach(string v in availableVersions)
            {
                // Subfolders whose names do not parse as versions are skipped.
                if(!Version.TryParse(v.Replace("v", ""), out Version latest))
                    continue;

                if(latest <= version)
                    continue;
                
                string candidateOfLatest = Path.Combine(versionsDir, v, dllName);

                // A newer folder without the file is ignored, so the result is the newest version
                // that actually holds it.
                if(File.Exists(candidateOfLatest))
                {
                    latestVersionPath = candidateOfLatest;
                    version = latest;
                }
            }
            
            return latestVersionPath;
        }

        
        /// <summary>
        /// Only directories that exist get a references.txt.
        /// </summary>
        private void addReferencesToPartDirectories(IEnumerable<string> partDirectories)
        {
            foreach(string dir in partDirectories)
            {
                if(!Directory.Exists(dir))
                    continue;
                    
                string pathRefFile = Path.Combine(dir,"references.txt");
                installOrUpdateReferenceFile(pathRefFile);
            }
        }
        
        /// <summary>
        /// Adds the line "ProductNamePlusVersion =&gt; evaluated exe path" once. It creates the
        /// file if missing, otherwise appends unless an identical line is already there.
        /// </summary>
        private void installOrUpdateReferenceFile(string refFilePath)
        {
            string reference = getReferenceLine();
            
            if(!File.Exists(refFilePath))
            {
                File.WriteAllLines(refFilePath,new string[] {reference});
                return;
            }
            
			if(File.ReadLines(refFilePath).Contains(reference))
                return;

			File.AppendAllLines(refFilePath,new string[] {reference});
        }


        
        /// <summary>
        /// Removes one exact occurrence of refLine. Nothing happens if the file or the line is
        /// missing.
        /// </summary>
        private void deletePartReference(string partDir, string refLine)
        {
            string pathRefFile = Path.Combine(partDir, "references.txt");

            if(!File.Exists(pathRefFile))
                return;
            
            List<string> refLines = File.ReadAllLines(pathRefFile).ToList<string>();
            
            if(!refLines.Remove(refLine))
                return;
            
            // An empty file is deleted rather than kept. CopyFile uninstall and
            // deleteDllReferencesFromBootIni both treat a missing references.txt as no remaining
            // users.
            if(refLines.Count()==0)
                File.Delete(pathRefFile);
            else
                File.WriteAllLines(pathRefFile,refLines);
        }
        
        
        
        public static string CreateExplicitPath(string path)
        {
            // For example "C:\A.dll" becomes "!C:\A.dll".
            return "!" + path;
        }

		protected string CreatePlatformSpecificPath(string[] platforms, string path)
		{
			if(platforms == null || platforms.Length == 0)
				return path;

			// Platforms {"x","y"} and path P give x,y:"P"; GetPlatformSpecificPaths parses this
			// form back.
			string csvPlatforms = String.Join(",",platforms);
			return csvPlatforms + ":\"" + path + "\"";
		}

		protected List<string> GetPlatformSpecificPaths()
		{
			List<string> paths = new List<string>();
			char[] splitters = new char[]{','};
			Regex regex = new Regex("^(?<platformStr>.*)\\:\\\"(?<path>.*)\\\"$");

            // Reads _bootIniContent, so built or deserialized content must be in place before
            // install or uninstall.
            foreach(string c in _bootIniContent)
			{
				Match match = regex.Match(c);

				if(!match.Success)
				{
					// Lines not of the form platforms:"path", such as the exe line and included
					// lines, are kept as they are.
					paths.Add(c);
					continue;
				}

			    // A wrapped line is kept, unquoted, only when
			    // CyneTraWindows.IsCurrentPlatformSupported accepts its names; empty names from
			    // stray commas are dropped first.
			    if(!CyneTraWindows.IsCurrentPlatformSupported(match.Groups["platformStr"].Value.Split(splitters,StringSplitOptions.RemoveEmptyEntries)))
				    continue;

				string path = match.Groups["path"].Value;
				paths.Add(path);
			}

			return paths;
		}
        
        private string getReferenceLine()
        {
            // Name "P 1.0" and exe path E give "P 1.0 => E"; deleteDllReferencesFromBootIni parses
            // this form back.
            return ProductNamePlusVersion + " => " + evaluateExeToStartPath();
        }

        private string evaluateExeToStartPath()
        {
            return PathEvaluator(ExeToStartPath);
        }

        
        private IEnumerable<string> evaluateBootIniContent(Func<string,string> evaluator)
        {
			IEnumerable<string> bootIniPaths = GetPlatformSpecificPaths();
            // Select is lazy, so the evaluator runs again each time the result is enumerated.
            return bootIniPaths.Select(evaluator);
		}

        
        protected override void DoUninstall()
        {
            // Works from the stored lines, not from the file on disk.
            IEnumerable<string> dllPaths = evaluateBootIniContent(PathEvaluator);
            string pathBootIni = EvaluateBootIniPath();

            IEnumerable<string> partDirectories = dllPaths.Select(x => Path.GetDirectoryName(x)).Distinct();
            
            string refLine = getReferenceLine();

            // This product's reference lines are removed before the boot.ini check, so they do not
            // count as users of its own DLLs.
            foreach(string dir in partDirectories)
                deletePartReference(dir, refLine);
            
            deleteDllReferencesFromBootIni(dllPaths, pathBootIni);
		}
        
        
        /// <summary>
        /// Removes a listed line only if boot.ini contains it and its directory either has no
        /// references.txt or has no reference whose exe part equals this product's evaluated exe
        /// path.
        /// </summary>
        private void deleteDllReferencesFromBootIni(IEnumerable<string> dllPathsInstalled, string pathBootIni)
        {
            if(!File.Exists(pathBootIni))
                return;
            
            string exeToStart = evaluateExeToStartPath();
            List<string> installedBootIniContent = File.ReadAllLines(pathBootIni).ToList<string>();

            Regex rgxRefLine = new Regex(@"^(?<ProductBootIni>.*) => (?<ExeToStart>.*)$",RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            
            foreach(string dllInstalled in dllPathsInstalled)
            {
                // Lines not in the file are skipped, and Remove drops only the first equal line.
                if(!installedBootIniContent.Contains(dllInstalled))
                    continue;
                    
                string partDir = Path.GetDirectoryName(dllInstalled);
                string pathRefFile = Path.Combine(partDir,"references.txt");
                
                if(!File.Exists(pathRefFile))
                {
                    installedBootIniContent.Remove(dllInstalled);
                    continue;
                }
                
                bool canBeDeleted = true;
                
                foreach(string refLine in File.ReadAllLines(pathRefFile))
                {
                    Match m = rgxRefLine.Match(refLine);

                    if(!m.Success)
                        continue;
                        
                    // A reference from any product with the same evaluated exe path keeps the
                    // line.
                    if(m.Groups["ExeToStart"].Value == exeToStart)
                    {
                        canBeDeleted = false;
                        break;
                    }
                }
                
                if(canBeDeleted)
                    installedBootIniContent.Remove(dllInstalled);
            }
            
            // The file is rewritten even when no line was removed.
            File.WriteAllLines(pathBootIni,installedBootIniContent);
        }
    }
}
