/*
 * Implements the file-system provider by turning each call into a request queued on the Lego
 * device-manager protocol, which is reached through DeviceManager. Each operation does nothing
 * when that protocol is absent, as it is before createProtocol has run. File-system events raised
 * by the protocol are re-raised from this connection. Subscribers therefore keep one source even
 * though each connect builds a new protocol instance.
 */
using System;

namespace Ozeki
{
    partial class OzC_LegoConn
    {
        /// <summary>
        /// Null when no stack exists yet or when the stack's protocol is not the Lego
        /// device-manager type.
        /// </summary>
        public OzProtocolWithQ_DeviceManager_Lego LegoProtocol
        {
            get {
                if (DeviceManager == null) return null;
                return DeviceManager.Protocol as OzProtocolWithQ_DeviceManager_Lego;
            }
        }

        public string ConnID
        {
            get { return ID; }
        }

        public event EventHandler<OzFileSystemWatcherArgs> LegoFileSystemWatcher;

        private void CallLegoFileSystemWatcher(OzFileSystemWatcherArgs args)
        {
            LegoFileSystemWatcher.Raise(this, args);
        }

        public event EventHandler<OzFileSystemFileDataArgs> LegoFileData;

        private void CallLegoFileData(OzFileSystemFileDataArgs args)
        {
            LegoFileData.Raise(this, args);
        }

        /// <summary>
        /// Forwarders attached in createProtocol and detached in PerformDisconnect; they re-raise
        /// the protocol's arguments with this connection as sender.
        /// </summary>
        private void LegoProtocol_LegoFileSystemWacher(object sender, OzFileSystemWatcherArgs e) { CallLegoFileSystemWatcher(e); }
        private void LegoProtocol_LegoFileData(object sender, OzFileSystemFileDataArgs e) { CallLegoFileData(e); }


        /// <summary>
        /// A null path is passed on to the protocol as it is.
        /// </summary>
        public void GetReadDirectory(string path = null)
        {
            var protocol = LegoProtocol;
            if (protocol == null) return;
            protocol.EnqueueRequestReadDir(path);
        }


        public void FileDownload(string sourceFilePath, string destinationFilePath, bool afterCopyDeleted)
        {
            var protocol = LegoProtocol;
            if (protocol == null) return;
            protocol.EnqueueRequestDownload(sourceFilePath, destinationFilePath, afterCopyDeleted);
            // A read of the destination's parent directory is queued after the transfer, so the
            // listing is refreshed once the new file is there.
            var path = OzProtocolWithQ_DeviceManager_Lego.GetParentEV3(destinationFilePath);
            protocol.EnqueueRequestReadDir(path);
        }

        /// <summary>
        /// Sends an in-memory byte array instead of a source file; the same parent-directory
        /// refresh follows.
        /// </summary>
        public void FileDownload(string destinationFilePath, byte[] fileBytes)
        {
            var protocol = LegoProtocol;
            if (protocol == null) return;
            protocol.EnqueueRequestDownload(fileBytes, destinationFilePath);
            var path = OzProtocolWithQ_DeviceManager_Lego.GetParentEV3(destinationFilePath);
            protocol.EnqueueRequestReadDir(path);
        }


        public void FileUpload(string sourceFilePath, string destPath, bool afterCopyDeleted)
        {
            var protocol = LegoProtocol;
            if (protocol == null) return;
            protocol.EnqueueRequestUpload(sourceFilePath, destPath);
            // The delete is queued after the upload request; unlike the downloads, no directory
            // read is queued here.
            if (afterCopyDeleted)
                protocol.EnqueueRequestDelete(sourceFilePath);
        }


        /// <summary>
        /// Same as the other upload, but the target provider travels with the request.
        /// </summary>
        public void FileUpload(string sourceFilePath, string destPath, IOzFileSystemProvider toLego, bool afterCopyDeleted)
        {
            var protocol = LegoProtocol;
            if (protocol == null) return;
            protocol.EnqueueRequestUpload(sourceFilePath, destPath, toLego);
            if (afterCopyDeleted)
                protocol.EnqueueRequestDelete(sourceFilePath);
        }


        public void CreateDirectory(string path, string dirName)
        {
            var protocol = LegoProtocol;
            if (protocol == null) return;
            protocol.EnqueueRequestCreateDir(path, dirName);
        }
        
        public void Delete(string path)
        {
            var protocol = LegoProtocol;
            if (protocol == null) return;
            protocol.EnqueueRequestDelete(path);
        }


        /// <summary>
        /// Wraps a file-manager drive around this connection and gives it this connection's name;
        /// returns null when the argument is not an OzFM.
        /// </summary>
        public object CreateFMDrive(object fmDrive)
        {
            var drive = fmDrive as OzFM;
            if (drive == null) return null;
            var lego_drive = new OzFM_LegoDrive(drive, this);
            lego_drive.Name = Name;
            return lego_drive;
        } 

        public void RunEV3File(string path)
        {
            var protocol = LegoProtocol;
            if (protocol == null) return;
            // Unlike the other operations this calls the protocol directly instead of an Enqueue
            // method.
            protocol.RunEV3File(path);
        }
    }
}
