/*
 * Extracts native libraries embedded as zip resources into a per-version folder under the common
 * application data directory, with subfolders x86, x64 and arm. Each Unpack method creates its
 * folder; when not on Linux and not on Mono it unpacks each library whose file is missing,
 * otherwise it deletes LinuxNativeLib.so and extracts the Linux library again. UnpackResource
 * finds the resource, writes it to disk, unzips it beside itself and can rename one extracted file
 * to drop its (x64) or (arm) marker. One lock serializes the Unpack methods, and the path getters
 * cache their result on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ozeki.Common
{
    public static class ResourceManager
    {
        private static readonly string PUBLISHER = "Ozeki";
        private static readonly string PRODUCT = "Ozeki SDK";
        /// <summary>
        /// VERSION is the last folder segment, so each SDK version unpacks into its own folder
        /// instead of over another version's files.
        /// </summary>
        private static readonly string VERSION = VersionHelper.GetSDKVersionString();

        /// <summary>
        /// Held by all three Unpack methods, so two threads cannot write the same files at once.
        /// </summary>
        private static readonly object _syncObj = new object();

        /// <summary>
        /// Set once by the static constructor to the executing assembly, the first place
        /// UnpackResource looks for a resource.
        /// </summary>
        private static Assembly assembly;
        /// <summary>
        /// An empty string means not computed yet; each getter fills its field on first call and
        /// returns the cached value afterwards.
        /// </summary>
        private static string resourcePath = "";
        private static string x64ResourcePath = "";
        private static string x86ResourcePath = "";
        private static string ArmResourcePath = "";

        static ResourceManager()
        {
            assembly = getAssembly();
        }

        private static Assembly getAssembly()
        {
            return Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// Maps the OS to the assembly named for it; any other OS value falls back to the executing
        /// assembly.
        /// </summary>
        private static Assembly getAssemblyForPlatform(OsType osType)
        {
            switch (osType)
            {
                case OsType.Win:
                    return getAssemblyByName("SolviVan");
                case OsType.Linux:
                    return getAssemblyByName("FenveDor");
                default:
                    return Assembly.GetExecutingAssembly();
            }
        }

        /// <summary>
        /// First takes the first loaded assembly whose full name contains name as a substring, then
        /// tries name.dll next to the executing assembly; whatever fails, the result falls back to
        /// the executing assembly and is never null.
        /// </summary>
        private static Assembly getAssemblyByName(string name)
        {
            var result = AppDomain.CurrentDomain.GetAssemblies().ToList()
                .FirstOrDefault(x => x.FullName.Contains(name));

            // Errors from the path lookup or LoadFile are swallowed so the fallback below still
            // applies.
            try
            {
                if (result == null)
                {
                    string filePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    filePath = System.IO.Path.Combine(filePath, name + ".dll");
                    if (System.IO.File.Exists(filePath))
                    {
                        result = Assembly.LoadFile(filePath);
                    }
                }
            }
            catch
            {
            }

            if (result == null)
            {
                result = Assembly.GetExecutingAssembly();
            }

            return result;
        }

        public static void UnpackX86Resources()
        {
            lock (_syncObj)
            {
                string path = GetX86ResourcePath();

                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }

                // The DLL branch runs only when the OS is not Linux and the runtime is not Mono;
                // any other case unpacks the Linux shared library.
                if (CommonOS.Os != OsType.Linux && !CommonOS.IsRunningOnMono())
                {
                    string nativeLibDll = System.IO.Path.Combine(path, "NativeLib.dll");
                    string zipFile = System.IO.Path.Combine(path, "NativeLib.zip");

                    // Each library is unpacked only if its output file is missing, so repeat calls
                    // after a full unpack write nothing.
                    if (!System.IO.File.Exists(nativeLibDll))
                    {
                        UnpackResource("SolviVan.Resources.NativeLib.zip", zipFile);
                    }

                    string libMP3LameX86Dll = System.IO.Path.Combine(path, "libmp3lame.dll");
                    zipFile = System.IO.Path.Combine(path, "libmp3lame.zip");
                    if (!System.IO.File.Exists(libMP3LameX86Dll))
                    {
                        UnpackResource("SolviVan.Resources.LibMp3Lame.X86.libmp3lame.zip", zipFile);
                    }
                    string mp4NativeLibDll = System.IO.Path.Combine(path, "MPEG4NativeLib.dll");
                    zipFile = System.IO.Path.Combine(path, "MPEG4NativeLib.zip");
                    if (!System.IO.File.Exists(mp4NativeLibDll))
                    {
                        UnpackResource("SolviVan.Resources.MPEG4NativeLib.zip", zipFile);
                    }
                    zipFile = System.IO.Path.Combine(path, "ffmpegx86.zip");
                    // The ffmpeg archive is judged by one member file, avcodec-57.dll; if it
                    // exists the archive is skipped even when other ffmpeg files are gone.
                    if (!System.IO.File.Exists(System.IO.Path.Combine(path, "avcodec-57.dll")))
                    {
                        UnpackResource("SolviVan.Resources.ffmpegx86.ffmpegx86.zip", zipFile);
                    }

                    var vc_comp = System.IO.Path.Combine(path, "vcomp100.dll");
                    var vcomp_zip = System.IO.Path.Combine(path, "vcomp100.zip");
                    if (!System.IO.File.Exists(vc_comp))
                    {
                        UnpackResource("SolviVan.Resources.vcomp100.zip", vcomp_zip);
                    }
                }
                else
                {
                    var linuxLibSo = System.IO.Path.Combine(path, "LinuxNativeLib.so");
                    var linuxZip = System.IO.Path.Combine(path, "LinuxNativeLib.zip");
                    // Unlike the DLLs, the Linux library is deleted and re-extracted on every
                    // call, so the file on disk always comes from the current resource.
                    if (System.IO.File.Exists(linuxLibSo))
                    {
                        System.IO.File.Delete(linuxLibSo);
                    }
                    UnpackResource("FenveDor.Resources.LinuxNativeLib.zip", linuxZip);
                }
            }
        }

        public static void UnpackArmResources()
        {
            lock (_syncObj)
            {
                string path = GetArmResourcePath();

                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }

                // Outside Linux and Mono nothing is extracted for arm; only the folder is created.
                if (CommonOS.Os != OsType.Linux && !CommonOS.IsRunningOnMono())
                {
                }
                else
                {
                    var armLibSo = System.IO.Path.Combine(path, "LinuxNativeLib(arm).so");
                    var linuxZip = System.IO.Path.Combine(path, "LinuxNativeLib(arm).zip");

                    // Removed first because the rename after unzipping moves
                    // LinuxNativeLib(arm).so onto this name, and File.Move throws if the target
                    // exists.
                    var linuxLibSo = System.IO.Path.Combine(path, "LinuxNativeLib.so");
                    if (System.IO.File.Exists(linuxLibSo))
                    {
                        System.IO.File.Delete(linuxLibSo);
                    }

                    UnpackResource("FenveDor.Resources.LinuxNativeLib(arm).zip", linuxZip, true, armLibSo);
                }
            }
        }

        public static void UnpackX64Resources()
        {
            lock (_syncObj)
            {
                string path = GetX64ResourcePath();

                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }

                if (CommonOS.Os != OsType.Linux && !CommonOS.IsRunningOnMono())
                {
                    string x64LibDll = System.IO.Path.Combine(path, "NativeLib(x64).zip");
                    // The check uses the DLL name while the zip path uses the same base name, so
                    // the zip is written only when the DLL is absent.
                    if (!System.IO.File.Exists(System.IO.Path.Combine(path, "NativeLib(x64).dll")))
                    {
                        UnpackResource("SolviVan.Resources.NativeLib(x64).zip", x64LibDll);
                    }

                    x64LibDll = System.IO.Path.Combine(path, "MPEG4NativeLib(x64).zip");
                    if (!System.IO.File.Exists(System.IO.Path.Combine(path, "MPEG4NativeLib(x64).dll")))
                    {
                        UnpackResource("SolviVan.Resources.MPEG4NativeLib(x64).zip", x64LibDll);
                    }

                    string vComp = System.IO.Path.Combine(path, "ffmpegx64.zip");
                    if (!System.IO.File.Exists(System.IO.Path.Combine(path, "avcodec-57.dll")))
                    {
                        UnpackResource("SolviVan.Resources.ffmpegx64.ffmpegx64.zip", vComp);
                    }

                    var vc_comp = System.IO.Path.Combine(path, "vcomp100(x64).zip");
                    var vc_comp_dll = System.IO.Path.Combine(path, "vcomp100(x64).dll");

                    // The check is on the renamed name vcomp100.dll, while the zip holds
                    // vcomp100(x64).dll, which the rename turns into vcomp100.dll.
                    if (!System.IO.File.Exists(System.IO.Path.Combine(path, "vcomp100.dll")))
                    {
                        UnpackResource("SolviVan.Resources.vcomp100(x64).zip", vc_comp, true, vc_comp_dll);
                    }

                    // Other x64 DLLs in this branch are not renamed, so names like
                    // NativeLib(x64).dll keep their marker.
                    string libMP3Lame = System.IO.Path.Combine(path, "libmp3lame.zip");
                    if (!System.IO.File.Exists(System.IO.Path.Combine(path, "libmp3lame.dll")))
                    {
                        UnpackResource("SolviVan.Resources.LibMp3Lame.X64.libmp3lame.zip", libMP3Lame);
                    }
                }
                else
                {
                    var linuxLibSo = System.IO.Path.Combine(path, "LinuxNativeLib(x64).so");
                    var linuxLibNoBitness = System.IO.Path.Combine(path, "LinuxNativeLib.so");
                    var linuxZip = System.IO.Path.Combine(path, "LinuxNativeLib(x64).zip");
                    // Deleted because the rename below moves LinuxNativeLib(x64).so onto this
                    // name, which would fail if it already existed.
                    if (System.IO.File.Exists(linuxLibNoBitness))
                    {
                        System.IO.File.Delete(linuxLibNoBitness);
                    }
                    UnpackResource("FenveDor.Resources.LinuxNativeLib(x64).zip", linuxZip, true, linuxLibSo);
                }
            }
        }

        /// <summary>
        /// Joins the common application data folder with PUBLISHER, PRODUCT and VERSION in that
        /// order, once, and then reuses the result.
        /// </summary>
        private static string GetResourcePath()
        {
            if (string.IsNullOrEmpty(resourcePath))
            {
                resourcePath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), PUBLISHER), PRODUCT), VERSION);
            }

            return resourcePath;
        }

        /// <summary>
        /// The x64 subfolder of the resource path, computed once; the x86 and arm getters below
        /// work the same way.
        /// </summary>
        public static string GetX64ResourcePath()
        {
            if (string.IsNullOrEmpty(x64ResourcePath))
            {
                x64ResourcePath = System.IO.Path.Combine(GetResourcePath(), "x64");
            }

            return x64ResourcePath;
        }

        public static string GetX86ResourcePath()
        {
            if (string.IsNullOrEmpty(x86ResourcePath))
            {
                x86ResourcePath = System.IO.Path.Combine(GetResourcePath(), "x86");
            }

            return x86ResourcePath;
        }

        public static string GetArmResourcePath()
        {
            if (string.IsNullOrEmpty(ArmResourcePath))
            {
                ArmResourcePath = System.IO.Path.Combine(GetResourcePath(), "arm");
            }

            return ArmResourcePath;
        }

        /// <summary>
        /// Writes one embedded resource to path and, for a .zip path, extracts it into the same
        /// folder; with rename set and dllpath given it then strips the (x64) and (arm) markers
        /// from that file's name.
        /// </summary>
        private static void UnpackResource(string resourceName, string path, bool rename = false, string dllpath = "")
        {
            System.IO.Stream bin = assembly.GetManifestResourceStream(resourceName);
            if (bin == null)
            {
                // The executing assembly is tried first; only on a miss is the assembly for the
                // current OS searched.
                bin = getAssemblyForPlatform(CommonOS.Os).GetManifestResourceStream(resourceName);
            }
            using (bin)
            {
                // The null check sits inside using, which accepts null; a resource missing from
                // both assemblies is logged and thrown as VoIPException 10008 naming the first
                // assembly.
                if (bin == null)
                {
                    string error = "Could not load " + resourceName + " from assembly: " + assembly.FullName;
                    OzLogger.Log(OzSDK.LogSource, LogLevel.Error, error);
                    throw new VoIPException(10008, error);
                }

                // Buffers the whole resource in one array sized by the stream's Length before
                // writing it out.
                byte[] data = new byte[bin.Length];
                bin.Read(data, 0, data.Length);

                // FileMode.Create replaces any file already at path.
                using (var fileOut = new System.IO.FileStream(path, System.IO.FileMode.Create))
                {
                    fileOut.Write(data, 0, data.Length);
                }
            }

            // Every caller passes a path ending in .zip, so extraction always follows the write.
            if (path.EndsWith(".zip"))
            {
                var dest_path = System.IO.Path.GetDirectoryName(path);
                var filenames = new List<string>();
                // The zip is deleted only after a successful unzip; on failure it stays on disk
                // and no exception is raised here.
                if (OzZip.TryUnZip(path, dest_path, out filenames))
                {
                    System.IO.File.Delete(path);
                }

                // The rename runs whenever the file exists, even if the unzip failed but an
                // earlier copy is present.
                if (rename && !string.IsNullOrEmpty(dllpath))
                {
                    var fileName = System.IO.Path.GetFileName(dllpath);
                    if (System.IO.File.Exists(dllpath))
                    {
                        // Example: .../x64/LinuxNativeLib(x64).so moves to LinuxNativeLib.so in
                        // the same folder; only the (x64) and (arm) markers are removed.
                        System.IO.File.Move(dllpath, System.IO.Path.Combine(dest_path, fileName.Replace("(x64)", "").Replace("(arm)", "")));
                    }
                }
            }
        }
    }
}
