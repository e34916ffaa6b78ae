/*
 * Directory node in the file-manager tree, backed by a file-system provider connection to the
 * brick. Each operation passes the node's AbsolutePath to the provider and returns silently when
 * there is no connection. FM_Refresh only asks the provider to read the directory and does not
 * change the child nodes itself. FM_LazyRefresh does nothing.
 */
using System;
using System.Linq;
using Ozeki.Ext.FileManager;

namespace Ozeki
{
    [OzA_NiceTypeName("File Manager lego directory")]
    public class OzFM_LegoDirectory : OzFM, IOzFMDir
    {
        protected IOzFileSystemProvider _legoConn;

        public override OzFM_ItemType Type
        {
            get { return OzFM_ItemType.Directory; }
        }

        /// <summary>
        /// Builds "ConnID::path", so that a drop target can identify both the connection and the
        /// path. With no connection it returns an empty string.
        /// </summary>
        public override string DragAndDropPath
        {
            get
            {
                if (_legoConn == null)
                { return String.Empty; }

                return _legoConn.ConnID + "::" + AbsolutePath;
            }
        }

        public override string GetIconPath()
        {
            return "folder_icon_closed.svg";
        }

        /// <summary>
        /// Enumerates the children on every access and does not cache the result. FileCount works
        /// the same way.
        /// </summary>
        public int FolderCount { get { return Select().Count(x => x.Type == OzFM_ItemType.Directory); } }

        public int FileCount {  get { return Select().Count(x => x.Type == OzFM_ItemType.File) ; } }

        public OzFM_LegoDirectory(OzFM parentDir, IOzFileSystemProvider legoConn) : base (parentDir)
        {
            _legoConn = legoConn;     
        }

        /// <summary>
        /// Joins the first depth+1 path segments behind a leading slash. For example,
        /// ["home","prj","a.rbf"] with depth 1 gives "/home/prj".
        /// </summary>
        protected static string GetLegoSubPath(string[] path, int depth)
        {
            return "/" + String.Join("/", path, 0, depth + 1);
        }

        public override void FM_Refresh()
        {
            if(_legoConn == null)
            { return; }

            _legoConn.GetReadDirectory(AbsolutePath);
        }

        public override void FM_LazyRefresh()
        {
            return;
        }

        public void Delete()
        {
            if(_legoConn == null)
            { return; }

            _legoConn.Delete(AbsolutePath);
        }

        public void CreateDir( string dirName)
        {
            if(_legoConn == null)
            { return; }

            _legoConn.CreateDirectory(AbsolutePath, dirName);
        }

        /// <summary>
        /// The destination is this directory plus the source's file name, so "/x/y/a.rbf" goes to
        /// AbsolutePath + "/a.rbf".
        /// </summary>
        public void FileDownload(string sourcePath, bool afterCopyDeleted)
        {
            if (_legoConn == null)
            { return; }

            var fileName = System.IO.Path.GetFileName(sourcePath);
            var destPath = AbsolutePath + "/" + fileName;

            _legoConn.FileDownload(sourcePath, destPath, afterCopyDeleted);
        }

        /// <summary>
        /// legoConn is the provider of the source, and _legoConn is this directory's own provider,
        /// which is the target. When both are the same connection and the destination equals the
        /// source path, the copy would be onto itself, so nothing is done.
        /// </summary>
        public void FileUpload(string sourcePath, IOzFileSystemProvider legoConn, bool afterCopyDeleted)
        {
            if(_legoConn == null)
            { return; }

            if (legoConn == null)
            { return; }

            var destPath = AbsolutePath + "/" + System.IO.Path.GetFileName(sourcePath);
            if(legoConn == _legoConn && destPath == sourcePath)
            { return; }

            legoConn.FileUpload(sourcePath, destPath, _legoConn, afterCopyDeleted);
        }
    }
}
