/*
 * Builds and writes the boot.ini files. At build time it scans the copy-file actions of the given
 * parts for DLLs whose names match the filter pattern. It turns each match into an absolute path,
 * optionally marked explicit and wrapped with the part's platforms, and stores the list in
 * ProductDlls together with any extra DLLs. At install time it writes the starter executable path
 * to one boot.ini. It writes to the product boot file those stored DLL paths whose platforms the
 * machine supports, one per line, after evaluation. Uninstall deletes both files.
 */
using Ozeki.Common;
using Ozeki.Db;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki.Base;
using Ozeki.Ext.Business.Sales;
using System.IO;
using System.Text.RegularExpressions;

namespace Ozeki
{
    [DataContract(Name = "OzInstallAction_BootIniFileCreate", Namespace = "Ozeki")]
    public class OzInstallAction_BootIniFileCreate : OzInstallAction_BootIniFile
    {
        /// <summary>
        /// Case-insensitive. Ozeki.Common.dll matches, while Ozeki.BootLoader.dll does not, because
        /// BootLoader may not appear between the dot after the product token and the dll ending.
        /// </summary>
        public const string PATTERN_FILTER_OZEKI_DLLS = @"^.*(Ozeki|OzApp|OzekiSDK.*|OzekiComputerVision|Xamarin|Mono\.Android)\.((?!BootLoader).)*dll$";
        /// <summary>
        /// Neither this nor DllsIncluded is a data member, so only their result in ProductDlls is
        /// serialized.
        /// </summary>
        public IEnumerable<OzProductSoftware> Parts;
        public IEnumerable<string> DllsIncluded;
        [DataMember]
        public bool IsExplicitContent;
        /// <summary>
        /// The path of the starter executable. It shall corespond with the file names listed before.
        /// (It supports: &quot;%OZEKI%\Ozeki-SMS-Gateway\boot\Ozeki.SMS.Gateway.exe&quot;)
        /// </summary>
        [DataMember]
        public string StarterExePath;


        /// <summary>
        /// Contains the product related dlls to be used when starting the Starter executable.
        /// </summary>
        [DataMember]
        public string[] ProductDlls;

        public OzInstallAction_BootIniFileCreate() :
            base()
        {
        }
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
        }

        /// <summary>
        /// Product DLLs from the parts come first, followed by any explicitly included DLLs.
        /// </summary>
        protected override void DoBuild()
        {
            var dlls = filterProductDlls();
            if (DllsIncluded != null)
                dlls.AddRange(DllsIncluded);
            ProductDlls = dlls.ToArray();
        }

        List<string> filterProductDlls()
        {
            if (Parts == null)
                return new List<string>();
            var platformDlls = new List<string>();
            var regex = new Regex(PATTERN_FILTER_OZEKI_DLLS, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            foreach (var part in Parts)
            {
                foreach (var installAction in part.InstallActions)
                {
                    var copyFileAction = installAction as OzInstallAction_CopyFileFromSource;
                    if(copyFileAction != null)
                    {
                        var relative = copyFileAction.DestinationPath;
                        var filename = Path.GetFileName(relative);
                        var matches = regex.Match(filename).Success;
                        if(!matches)
                        {
                            continue;
                        }
                        // The explicit mark is added before the platform wrapping, so it ends up
                        // inside the quotes, e.g. x64:"!prefix\dir\Ozeki.Common.dll".
                        var absolutePath = Path.Combine(copyFileAction.DestinationPathPrefix, relative);
                        if(IsExplicitContent)
                        {
                            absolutePath = CreateExplicitPath(absolutePath);
                        }
                        var absoluteWithPlatform = CreatePlatformSpecificPath(part.Platforms, absolutePath);
                        platformDlls.Add(absoluteWithPlatform);
                    }
                }
            }
            return platformDlls;
        }

        protected override void DoInstall()
        {
            InstallBootIniOfStarterExe(PathEvaluator, PathEvaluator);

            // The current machine's platform labels decide which stored DLL paths are written.
            String[] labels = CyneTraWindows.GetPlatformLabels();
            InstallBootIniOfProductDlls(PathEvaluator, PathEvaluator, labels);
        }

        public void InstallBootIniOfProductDlls(Func<string, string> contentPathEvaluator, Func<string, string> destinationPathEvaluator, string[] labels)
        {
            string dest = GetBootIniPathOfProductDlls(destinationPathEvaluator);
            var content = getProductDlls(contentPathEvaluator, labels);

            OzLogger.Log(M.LogSource, LogLevel.Info, "Constructing boot.ini: " + dest);
            ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(dest));
            File.WriteAllLines(dest, content);
        }

        /// <summary>
        /// The starter boot.ini holds a single evaluated path, prefixed with the explicit mark when
        /// IsExplicitContent is set.
        /// </summary>
        public void InstallBootIniOfStarterExe(Func<string, string> contentPathEvaluator, Func<string, string> destinationPathEvaluator)
        {
            string dest = GetBootIniPathOfStarterExe(destinationPathEvaluator);
            var content = getStarterExePath(contentPathEvaluator);
            OzLogger.Log(M.LogSource, LogLevel.Info, "Constructing boot.ini: " + dest);
            ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(dest));
            if (IsExplicitContent)
            {
                File.WriteAllText(dest, EXPLICIT_CONTENT + content);
            }
            else
            {
                File.WriteAllText(dest, content);
            }
        }
        
        protected string CreateExplicitPath(string path)
        {
            return EXPLICIT_CONTENT + path;
        }
        /// <summary>
        /// No platforms leaves the path unchanged; platforms x64 and x86 with path a.dll give
        /// x64,x86:"a.dll".
        /// </summary>
        public static string CreatePlatformSpecificPath(string[] platforms, string path)
        {
            if (platforms == null || platforms.Length == 0)
            {
                return path;
            }
            return String.Join(",", platforms) + ":\"" + path + "\"";
        }

        public List<string> GetPlatformSpecificPaths(string[] labels)
        {
            return GetPlatformSpecificPaths(labels , ProductDlls);
        }
        

        /// <summary>
        /// Reverses CreatePlatformSpecificPath. A line without the platforms:"path" form is kept as
        /// it is, and a wrapped line keeps only its inner path, and only when
        /// CyneTraWindows.IsPlatformSupported accepts its comma-separated platforms for the given
        /// labels. Null input gives an empty list.
        /// </summary>
        public static List<string> GetPlatformSpecificPaths(string[] labels, string[] paths)
        {
            var specificPaths = new List<string>();
            if (paths == null)
                return specificPaths;
            char[] comma = new Char[] { ',' };
            var regex = new Regex("^(?<platformStr>.*)\\:\\\"(?<path>.*)\\\"$");
            foreach(var fullText in paths)
            {
                var match = regex.Match(fullText);
                if (!match.Success)
                {
                    specificPaths.Add(fullText);
                    continue;
                }
                var gPlatform = match.Groups["platformStr"];
                var platformStr = gPlatform.Value;
                var platforms = platformStr.Split(comma, StringSplitOptions.RemoveEmptyEntries);
                if(CyneTraWindows.IsPlatformSupported(labels, platforms))
                {
                    var gPath = match.Groups["path"];
                    var path = gPath.Value;
                    specificPaths.Add(path);
                }
            }
            return specificPaths;
        }

        
        string getStarterExePath(Func<string, string> pathEvaluator)
        {
            return pathEvaluator(StarterExePath);
        }
        /// <summary>
        /// Returns the paths of the individual additional DLLs (and their paths).
        /// </summary>
        IEnumerable<string> getProductDlls(Func<string, string> pathEvaluator, string[] labels)
        {
            var paths = GetPlatformSpecificPaths(labels);
            var absoluteDlls = new List<string>();
            foreach (var path in paths)
            {
                absoluteDlls.Add(pathEvaluator(path));
            }
            return absoluteDlls;
        }

        /// <summary>
        /// Removes the product boot file and then the starter boot.ini, both located with the
        /// default evaluator.
        /// </summary>
        protected override void DoUninstall()
        {
            string productBootIniPath = GetBootIniPathOfProductDlls();
            deleteIfExists(productBootIniPath);

            string starterBootIniPath = GetBootIniPathOfStarterExe();
            deleteIfExists(starterBootIniPath);
        }

        /// <summary>
        /// Missing files and delete errors are both ignored, so uninstall does not fail on them.
        /// </summary>
        void deleteIfExists(string path)
        {
            try
            {
                if (!File.Exists(path))
                    return;
                File.Delete(path);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The base hash is combined with the explicit flag and the starter path, so changing
        /// either gives a different hash.
        /// </summary>
        public override string GetMD5()
        {
            var productBootIni = base.GetMD5();
            return OzMD5.CalculateMD5(productBootIni + this.IsExplicitContent.ToString() + this.StarterExePath);
        }

        public override string ToString()
        {
            return "Construct boot.ini file: " + GetBootIniPathOfProductDlls();
        }

    }
}
