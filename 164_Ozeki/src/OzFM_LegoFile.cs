/*
 * File node backed by the brick's file-system provider. Run asks the provider to execute the file
 * on the brick, and Delete and the upload methods pass the file's path to the provider. The drive
 * passes file-data events to CallLegoFileData, which raises them again to this node's LegoFileData
 * subscribers.
 */
using System;
using Ozeki.Common;
using Ozeki.Ext.FileManager;

namespace Ozeki
{
    [OzA_NiceTypeName("File Manager lego file")]
    public class OzFM_LegoFile : OzFM_File, IOzFMFile
    {
        /// <summary>
        /// Holds file contents as a byte array. Nothing in this class reads or writes it.
        /// </summary>
        public byte[] FileData { get; set; }

        private IOzFileSystemProvider _legoConn;

        public override string DragAndDropPath
        {
            get 
            {
                if (_legoConn == null)
                { return String.Empty; }

                return _legoConn.ConnID + "::" + AbsolutePath; 
            }
        }

        /// <summary>
        /// Every Lego file reports itself as runnable. Run returns silently when the path is empty
        /// or there is no connection.
        /// </summary>
        public override bool Runnable()
        {
            return true;
        }

        public override void Run()
        {
            String destination = AbsolutePath;
            if (String.IsNullOrEmpty(destination))
            { return; }

            if (_legoConn == null)
            { return; }

            _legoConn.RunEV3File(destination);
        }
        
        public string FileName
        {
            get
            {
                return System.IO.Path.GetFileName(AbsolutePath);
            }
        }

        public OzHttpRequestParams Request { get; set; }
        public OzFM_LegoFile(OzFM parentDir, IOzFileSystemProvider legoConn) : base (parentDir)
        {
            _legoConn = legoConn;
        }

        public event EventHandler<OzFileSystemFileDataArgs> LegoFileData;
        /// <summary>
        /// Copies the delegate to a local before raising it, so the event is raised with the
        /// handlers present at that moment.
        /// </summary>
        public void CallLegoFileData(OzFileSystemFileDataArgs e)
        {
            EventHandler<OzFileSystemFileDataArgs> handler = LegoFileData;
            handler.Raise<OzFileSystemFileDataArgs>(this, e);
        }

        public void Delete()
        {
            if (_legoConn == null)
            { return; }

            _legoConn.Delete(AbsolutePath);
        }

        /// <summary>
        /// Passes a null destination and false for deletion, so the provider chooses the
        /// destination.
        /// </summary>
        public void FileUpload()
        {
            if (_legoConn == null)
            { return; }

            _legoConn.FileUpload(AbsolutePath, null, false);
        }

        public IOzFileSystemProvider LegoConn()
        {
            return _legoConn;
        }

        /// <summary>
        /// The destination is the given folder combined with this file's name using the platform
        /// separator. For example, "C:\tmp" and "a.rbf" give "C:\tmp\a.rbf" on Windows.
        /// </summary>
        public void FileUpload(string destinationFilePath, bool afterCopyDeleted)
        {
            if (_legoConn == null)
            { return; }

            string destPath = System.IO.Path.Combine(destinationFilePath, FileName);
            _legoConn.FileUpload(AbsolutePath, destPath, afterCopyDeleted);
        }
    }
}
