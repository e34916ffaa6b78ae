/*
 * Resolves relative file names to full paths by probing a list of search directories, built by
 * combining root directories near the executable with sub paths. The constructor runs Initialize
 * once. It registers the caller's sub paths, then a fixed set of candidate roots relative to
 * ZenbeNex.ExeDir, keeping only roots that exist. UpdateSearchPath then rebuilds the combined
 * list, publishes a snapshot in SearchPathCopy and raises OnSearchPathUpdated. FindFile walks that
 * snapshot in order: the first existing file wins and is cached under its normalized name, while
 * misses are not cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ozeki.Common;
using Ozeki.Extensions;
using System.Collections.Concurrent;

namespace Ozeki
{
    public class OzFileLocator
    {
        List<string> _searchPath;
        /// <summary>
        /// Replaced with a fresh list on every rebuild, so code looping over it is not disturbed
        /// while _searchPath is cleared and refilled.
        /// </summary>
        public List<string> SearchPathCopy;
        List<string> _searchRootPath;
        List<string> searchSubPath;
        /// <summary>
        /// Nothing shown here clears this cache, so after the search path changes, a name that was
        /// already found keeps its earlier location. The dictionary also serves as the lock object
        /// for Initialize.
        /// </summary>
        ConcurrentDictionary<string, string> fileLocationCache;
        bool _initialized = false;
        string[] _initialSubPathList;
        public bool TraceFileLocation = false;
        string name;
        OzLogSource _defaultLogSource;
        public event EventHandler<EventArgs> OnSearchPathUpdated;
        private void CallOnSearchPathUpdated()
        {
            OnSearchPathUpdated.Raise(this, EventArgs.Empty);
        }

        public OzFileLocator(string searchname, OzLogSource defaultLogSource, string[] initialSubPathList, bool traceFileLocation)
        {
            name = searchname;
            _initialSubPathList = initialSubPathList;
            _defaultLogSource = defaultLogSource;
            TraceFileLocation = traceFileLocation;

            _searchRootPath = new List<string>();
            _searchPath = new List<string>();
            fileLocationCache = new ConcurrentDictionary<string, string>();
            searchSubPath = new List<string>();
            Initialize();
        }

        public void Initialize()
        {
            // The lock together with _initialized makes the setup body run only once, even when
            // Initialize is called again, as FindMasterLayoutPath does.
            lock (fileLocationCache)
            {
                if (_initialized)
                {
                    return;
                }
                _initialized = true;
                foreach (string subPath in _initialSubPathList)
                {
                    string spath = subPath;
                    PrepareFilename(ref spath);

                    // update is false here so the search path is built only once, at the end of
                    // Initialize.
                    AddSearchSubPath(spath, false);
                }

                // The order of this array sets the search priority. The empty entry makes
                // Path.Combine yield ExeDir itself, so the executable's own directory is probed
                // first.
                foreach (string rootPath in new string[] { string.Empty, "Resources", @"..\..\Resources", @"..\..\OzFramework2", @"..\..\..\OzFramework2", @"..\..\..\..\OzFramework2", @"..\..\..\..\..\OzFramework2", @"..\..\..\..\..\..\OzFramework2", @"..\..", ".." })
                {
                    string rpath = rootPath;
                    PrepareFilename(ref rpath);

                    AddSearchRootPath(Path.Combine(ZenbeNex.ExeDir, rpath), false);
                }

                UpdateSearchPath();
            }
        }

        void AddSearchRootPath(string rootpath, bool update = true)
        {
            // Roots that do not exist when added are dropped for good and are not rechecked later.
            if (!Directory.Exists(rootpath))
            {
                if (TraceFileLocation)
                {
                    OzLogger.Log(_defaultLogSource, LogLevel.Debug, name + " root path removed from search path, because it does not exist. '" + rootpath + "'");
                }
                return;
            }

            lock (_searchRootPath)
            {
                // Normalization happens after the existence check, and duplicates are found by
                // exact string comparison of the normalized path.
                PrepareFilename(ref rootpath);
                if (!_searchRootPath.Contains(rootpath))
                {
                    _searchRootPath.Add(rootpath);
                }
                else
                {
                    if (TraceFileLocation)
                    {
                        OzLogger.Log(_defaultLogSource, LogLevel.Debug, name + " root path not added to search path, because it was already added. '" + rootpath + "'");
                    }
                    return;
                }

                if (update)
                {
                    UpdateSearchPath();
                }
            }
        }

        public void AddSearchSubPath(string subpath, bool update = true)
        {
            lock (searchSubPath)
            {
                // The duplicate check compares the raw argument against stored, already normalized
                // entries.
                if (!searchSubPath.Contains(subpath))
                {
                    PrepareFilename(ref subpath);
                    searchSubPath.Add(subpath);
                }
                else
                {
                    if (TraceFileLocation)
                    {
                        OzLogger.Log(_defaultLogSource, LogLevel.Debug, name + " sub path not added to search path, because it was already added. '" + subpath + "'");
                    }
                    return;
                }

                if (update)
                {
                    UpdateSearchPath();
                }
            }
        }

        /// <summary>
        /// Crosses every root with every sub path, root by root, and keeps only combinations that
        /// exist as directories. An empty sub path stands for the root itself. For example, roots
        /// [Exe, Exe/Resources] and subs ["", "img"] give Exe, Exe/img, Exe/Resources,
        /// Exe/Resources/img, in that order.
        /// </summary>
        private void UpdateSearchPath()
        {
            lock(_searchPath)
            {
                _searchPath.Clear();
                foreach (string rootPath in _searchRootPath)
                {
                    foreach (string subPath in searchSubPath)
                    {
                        string newPath = rootPath;

                        if (subPath != string.Empty)
                        {
                            string evenMoreNewPath = Path.Combine(rootPath, subPath);
                            if (_searchPath.Contains(evenMoreNewPath))
                            {
                                continue;
                            }
                            newPath = evenMoreNewPath;
                        }

                        if (Directory.Exists(newPath))
                        {
                            _searchPath.Add(newPath);
                        }
                    }
                }
            }
         
            // The snapshot is taken after the lock is released, and subscribers are notified only
            // once it is in place.
            SearchPathCopy = GetSearchPathCopy();
            CallOnSearchPathUpdated();
        }

        /// <summary>
        /// Returns an empty string when no search directory holds the file.
        /// </summary>
        public string FindFile(string fileName)
        {
            PrepareFilename(ref fileName);

            if (fileLocationCache.ContainsKey(fileName))
            {
                return fileLocationCache[fileName];
            }

            foreach (string pathItem in SearchPathCopy)
            {
                string fulleName = Path.Combine(pathItem, fileName);
                if (File.Exists(fulleName))
                {
                    fileLocationCache.TryAdd(fileName, fulleName);
                    return fulleName;
                }
            }

            if (TraceFileLocation)
            {
                OzLogger.Log(_defaultLogSource, LogLevel.Debug, "Could not find file. '" + fileName + "' in " + name + " search path.");
            }

            return string.Empty;
        }

        /// <summary>
        /// Converts both slash kinds to the platform separator, so names written with either one
        /// resolve the same way on Windows and on Unix.
        /// </summary>
        public void PrepareFilename(ref string fileName)
        {
            fileName = fileName.Replace('/', Path.DirectorySeparatorChar);
            fileName = fileName.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Copies web asset files from fixed source trees into a Resources directory under ExeDir.
        /// Source trees that do not exist are skipped by BuildTree.
        /// </summary>
        public void BuildResourceDirectory()
        {
            string resourceDir = Path.Combine(ZenbeNex.ExeDir, "Resources");
            ZenbeNex.CreateDirIfNe(resourceDir);

            BuildTree(resourceDir, @"C:\Work\Development2\OzFramework2\OzFramework2\");

            BuildTree(resourceDir, @"C:\Work\Development2\OzFramework2\OzFramework2\");
            BuildTree(resourceDir, @"C:\Work\Development2\OzFramework2\OzFramework2.WebGL\");
            BuildTree(resourceDir, @"C:\Work\Development2\OzFramework2\OzFramework2\");
        }

        /// <summary>
        /// Returns the directory of the first MasterLayout.html found along the search path, or an
        /// empty string if there is none.
        /// </summary>
        string FindMasterLayoutPath()
        {
            Initialize();

            foreach (string pathItem in SearchPathCopy)
            {
                string fulleName = Path.Combine(pathItem, "MasterLayout.html");
                if (File.Exists(fulleName))
                {
                    return Path.GetDirectoryName(fulleName);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Recursive. It copies files of the listed types from srcDir into destDir through
        /// ZenbeNex.CopyIfNewer, then descends into each subdirectory, combining that entry with
        /// both the source and destination paths.
        /// </summary>
        static void BuildTree(string destDir, string srcDir)
        {
            if (!Directory.Exists(srcDir))
            {
                return;
            }

            var srcDirs = ZenbeNex.ListSubDirs(srcDir);
            var copiableFileTypes = new string[]
            {
                "*.html",
                "*.js",
                "*.css",
                "*.gif",
                "*.png",
                "*.jpg",
                "*.jpeg",
                "*.ico",
                "*.stl",
                "*.STL",
            };

            List<string> srcFiles = ZenbeNex.ListFiles(srcDir, copiableFileTypes);
            // The destination is created only when this level has files to copy. Deeper levels
            // create their own directories in the same way.
            if(srcFiles.Count > 0)
                if (!Directory.Exists(destDir))
                {
                    ZenbeNex.CreateDirIfNe(destDir);
                }

            
            foreach (string srcFile in srcFiles)
            {
                ZenbeNex.CopyIfNewer(srcFile, destDir);
            }

            foreach (string name in srcDirs)
            {
                string dest = Path.Combine(destDir, name);
                string src = Path.Combine(srcDir, name);

                BuildTree(dest, src);
            }
        }

        /// <summary>
        /// Copies the list under the same lock UpdateSearchPath uses, so callers never see a
        /// half-rebuilt list.
        /// </summary>
        public List<string> GetSearchPathCopy()
        {
            List<string> copy = new List<string>();
            lock (_searchPath)
            {
                foreach (string item in _searchPath)
                {
                    copy.Add(item);
                }
            }
            return copy;
        }


    }
}
