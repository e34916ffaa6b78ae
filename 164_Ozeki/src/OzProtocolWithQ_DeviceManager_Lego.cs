/*
 * Drives a Lego brick connection by taking each PDU from the layer below and sending it to one of
 * three kinds of handler. File-system replies are matched by their first two bytes and go to the
 * directory-read, download, upload, create and delete handlers. Sensor-poll replies are cut up and
 * handed to the sensor devices in the order they were polled. Any other PDU goes to the device
 * whose ID is derived from its leading bytes. File-system commands wait in a list and run one at a
 * time: an enqueue call starts one only when none is in flight, each reply drives the next chunk
 * request, and each end method resets the shared transfer fields and starts the next command.
 * Connecting creates the list and queues port detection; disconnecting discards it, so later
 * enqueue calls do nothing until the next connect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Adds Lego file transfer and sensor polling to the queued protocol manager. All transfer
    /// state lives in instance fields, and the file-system queue lets only one command use them at
    /// a time.
    /// </summary>
    public class OzProtocolWithQ_DeviceManager_Lego : OzProtocolWithQ_DeviceManager
    {
        /// <summary>
        /// Polling stays off when no configuration is given.
        /// </summary>
        public OzProtocolWithQ_DeviceManager_Lego()
        {
            _enablePolling = false;
        }

        public OzProtocolWithQ_DeviceManager_Lego(OzConf_P conf)
            : base(conf)
        {
            // Polling follows EnablePolling only for a Lego serial configuration. Any other
            // configuration type leaves the field at its default, false.
            OzConfigOfProtocolStackLegoSerial legoConf = conf as OzConfigOfProtocolStackLegoSerial;
            if (legoConf != null)
            {
                _enablePolling = legoConf.EnablePolling;
            }
        }

        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            base.PerformInitLoadedOrCreated(createAction);
        }

        protected override void InitDeviceManager()
        {
            DeviceManager = new OzDeviceManager(this);

            // The persistence key uses the Lego ID from a Lego serial configuration and falls back
            // to the configuration name for any other type.
            OzConfigOfProtocolStackLegoSerial legoConf = Config as OzConfigOfProtocolStackLegoSerial;
            if (legoConf == null)
            {
                DeviceManager.MakePersistent("Communication", "Lego", Config.Name);
            }
            else
            {
                DeviceManager.MakePersistent("Communication", "Lego", legoConf.LegoID);
            }

            DeviceManager.SynchronizeSelectionSource();
        }

        /// <summary>
        /// Enables the polling of sensors.
        /// </summary>
        private void pollSensors()
        {
            // Returns at once when polling is disabled, so the poll call in
            // ProcessDataReceivedFromLayerBelow does nothing.
            if (!_enablePolling)
            {
                return;
            }
            OzPDU pdu = new OzPDU(getSensorsData());
            // Goes to the base command queue (AddToCommandQ), not to the file-system queue that
            // the transfer methods use.
            AddToCommandQ(pdu);
        }

        /// <summary>
        /// Gets the sensors data command.
        /// </summary>
        /// <returns></returns>
        private byte[] getSensorsData()
        {
            // responseSize is the running byte offset of each sensor's slice in the reply. Each
            // sensor is given its offset, and the final total is encoded in the request header.
            int responseSize = 0;
            byte[] response = new byte[0];

            List<OzC> legoSensors = DeviceManager
                .FindDevices(x => x is OzC_LegoSensor);

            List<string> sensorIDs = new List<string>();

            foreach (OzC device in legoSensors)
            {
                if (device is OzC_LegoSensor sensor)
                {
                    // The offset goes through a byte cast, so an offset of 256 or more reaches the
                    // sensor reduced modulo 256.
                    byte[] data = sensor.GetSensorData((byte)responseSize);
                    responseSize += sensor.ResponseSize;
                    response = CyneTraStrings.ConcatByteArrays(response, data);
                    sensorIDs.Add(sensor.ID);
                }
            }

            // Both branches store a copy of the IDs in polling order. readSensors later walks this
            // list to cut the reply into per-sensor slices in the same order.
            if (_sensorList == null)
            {
                _sensorList = sensorIDs.ToList();
            }
            else if (!sensorIDs.SequenceEqual(_sensorList))
            {
                _sensorList = sensorIDs.ToList();
            }

            // The total is split into its low byte and the next two bits, so only sizes up to 1023
            // are kept. For example, 300 (0x12C) gives 0x2C and 0x01.
            byte responseSize1 = (byte)(responseSize & 255);
            byte responseSize2 = (byte)((responseSize >> 8) & 3);
            // Header: SENSORSDATA_PREFIX, a zero byte, then the two size bytes. readSensors
            // recognizes the reply by the first two bytes of the same prefix.
            byte[] prefix = CyneTraStrings.ConcatByteArrays(
                OzProtocolLego.SENSORSDATA_PREFIX,
                new byte[] { 0, responseSize1, responseSize2 });
            return CyneTraStrings.ConcatByteArrays(prefix, response);
        }

        /// <summary>
        /// Detects the devices.
        /// </summary>
        private void detectDevices()
        {
            OzLogger.Log(LogSource, LogLevel.Trace, "Detecting Lego devices...");
            // One detection request is queued per port in BRICK_PORTLIST. The replies come back
            // through ProcessDataReceivedFromLayerBelow like any other PDU.
            foreach (byte port in OzProtocolLego.BRICK_PORTLIST)
            {
                OzLogger.Log(LogSource, LogLevel.Trace, "Detecting device on port " + port.ToString());
                detectDeviceOnPort(port);
            }
        }

        /// <summary>
        /// Detects the device on port.
        /// </summary>
        /// <param name="port">The port.</param>
        private void detectDeviceOnPort(byte port)
        {
            byte[] detecttype =
            {   // Type and mode detection
                0, 2,   //Size is 2 byte,
                0, 0X99,//Message counter 0, 0x0099 = DATA value reply,
                5, 0x00,// System Command (reply),
                port,   // Port number,
                0x60,   // Which type 1,
                0x61,   // Which type 2
            };

            // The two-byte header goes in front of the detection body, and the combined bytes are
            // queued rather than sent directly.
            byte[] requestHeader =
            {
                0x98,  //Direct Command (reply)
                port
            };

            OzPDU pdu = new OzPDU(CyneTraStrings.ConcatByteArrays(requestHeader, detecttype));
            AddToCommandQ(pdu);
        }

        /// <summary>
        /// Two zero bytes placed before the path in the upload's first request.
        /// </summary>
        private static readonly byte[] _bytesLength = new byte[2];

        /// <summary>
        /// Sent before the path in the first directory-read request, and again after the handle in
        /// each continuation request.
        /// </summary>
        private static readonly byte[] _packetSize = { 0xC0, 0x03 };

        /// <summary>
        /// Lock for StartRequest, so that two callers cannot both see the queue idle and both start
        /// a request.
        /// </summary>
        private readonly object _sync = new object();

        #region FILES

        #region MAKE

        /// <summary>
        /// Split characters for GetParentEV3. Empty segments are dropped, so repeated slashes do
        /// not produce empty names.
        /// </summary>
        private static readonly char[] _separator = { '/' };

        /// <summary>
        /// Begins to create a directory
        /// </summary>
        /// <param name="ev3Path">Path of the directory to create.</param>
        public void BeginCreateEV3Directory(string ev3Path)
        {
            // The path is mapped with internalPath before packing. The counter ends in 0x08, which
            // readFileSystem routes to EndCreateEV3Directory when the reply arrives.
            byte[] lp = OzProtocolLego.getPackedOutputHexString(internalPath(ev3Path));
            byte[] counter = new byte[] { 0xFF, 0x08 };
            SystemCommand(0x9B, lp, counter);
        }

        /// <summary>
        /// Ends the creation of the directory
        /// </summary>
        private void EndCreateEV3Directory()
        {
            // The reply's content is not examined. Any reply with counter 0x08 finishes the
            // request and starts the next queued one.
            EndRequest();
        }

        #endregion MAKE

        #region DELETE

        /// <summary>
        /// Deletes the specified file or directory.
        /// </summary>
        /// <param name="ev3Path">Path to the directory that needs to be deleted</param>
        public void BeginDelete(string ev3Path)
        {
            byte[] lp = OzProtocolLego.getPackedOutputHexString(internalPath(ev3Path));
            // Counter 0x07 routes the reply to EndDeleted, which, like EndCreateEV3Directory, does
            // not examine the reply's status.
            byte[] counter = new byte[] { 0xFF, 0x07 };
            SystemCommand(0x9c, lp, counter);
        }

        /// <summary>
        /// Ends the deleting.
        /// </summary>
        private void EndDeleted()
        {
            EndRequest();
        }

        #endregion DELETE

        #region DOWNLOAD

        /// <summary>
        /// An event that is raised when the LCD is changed.
        /// </summary>
        public event EventHandler LegoLCD;

        /// <summary>
        /// Change the image on the LCD of the Lego Mindstorms EV3.
        /// </summary>
        private void CallLegoLCD()
        {
            LegoLCD.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Beginning of the downloading of a file.
        /// </summary>
        /// <param name="fileData">The file data.</param>
        private void BeginFileDownload(byte[] fileData, string legoFilePath, bool isLCD)
        {
            // Sets up state for ContinueFileDownload: the data held in memory, zero bytes sent so
            // far, and whether LegoLCD is raised at the end.
            _isLCD = isLCD;
            _sizeLegoSent = 0;
            _legoData = fileData;
            // First request: the packed length, then the packed path, with counter 0x03 so that
            // the reply reaches ContinueFileDownload, which sends the chunks.
            byte[] filelengthBytes = OzProtocolLego.getPackedOutputHexString((uint)fileData.Length);
            byte[] lp = OzProtocolLego.getPackedOutputHexString(internalPath(legoFilePath), false);
            byte[] counter = new byte[] { 0xFF, 0x03 };
            byte[] request = CyneTraStrings.ConcatByteArrays(filelengthBytes, lp);
            SystemCommand(0x92, request, counter);
        }

        /// <summary>
        /// Beginning of the downloading of a file.
        /// </summary>
        /// <param name="filePath">The source file path.</param>
        /// <param name="legoFilePath">The Lego destination file path.</param>
        /// <param name="deleteAfterCopy">Delete the file after copy.</param>
        private void BeginFileDownload(string filePath, string legoFilePath, bool deleteAfterCopy)
        {
            try
            {
                _isLCD = false;
                // A missing source ends the request at once with copied false. Nothing is deleted
                // and the queue moves on.
                if (!File.Exists(filePath))
                {
                    FileDownloadEnd();
                    return;
                }
                _deleteAfterCopy = deleteAfterCopy;
                _filePath = filePath;
                // Only the FileInfo is kept, and the file is reopened for each chunk. _legoData
                // stays null, which marks this as a file-backed transfer.
                _fileInfo = new FileInfo(filePath);

                // Maximum file size is 4GB.
                if (_fileInfo.Length > uint.MaxValue)
                {
                    FileDownloadEnd();
                    return;
                }
                _sizeLegoSent = 0;
                legoFilePath = internalPath(legoFilePath);
                byte[] filelengthBytes = OzProtocolLego.getPackedOutputHexString((uint)_fileInfo.Length);
                byte[] lp = OzProtocolLego.getPackedOutputHexString(legoFilePath, false);
                byte[] counter = new byte[] { 0xFF, 0x03 };
                byte[] request = CyneTraStrings.ConcatByteArrays(filelengthBytes, lp);
                SystemCommand(0x92, request, counter);
            }
            catch
            {
                // Any exception ends the request, so the queue is not left waiting for a reply
                // that will never come.
                FileDownloadEnd();
            }
        }

        /// <summary>
        /// Continuations of the download file.
        /// </summary>
        /// <param name="response">The response.</param>
        private void ContinueFileDownload(byte[] response)
        {
            // An empty or missing in-memory buffer counts as an error only when there is no file
            // either. A file-backed transfer has _legoData null and _fileInfo set.
            if ((_legoData?.Length ?? 0) == 0)
            {
                if (_fileInfo == null)
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Empty data.");
                    FileDownloadEnd();
                    return;
                }
            }

            // The total size comes from the buffer when there is one. Otherwise it is the file
            // length captured when the download began.
            uint size = 0;
            if (_legoData != null)
            {
                size = (uint)_legoData.Length;
            }
            else
            {
                size = (uint)_fileInfo.Length;
            }

            if (_sizeLegoSent > size)
            {
                FileDownloadEnd();
                return;
            }

            // Only the reply to the first request carries the handle, at byte 5. Every later chunk
            // request reuses it.
            if (_sizeLegoSent == 0)
            {
                _handle = response[5];
            }

            // Byte 4 is the reply status. A value that OzLegoReplyStatus does not define ends the
            // transfer as failed.
            if (!Enum.IsDefined(typeof(OzLegoReplyStatus), response[4]))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Error saving file!");
                FileDownloadEnd();
                return;
            }

            OzLegoReplyStatus eType = (OzLegoReplyStatus)response[4];
            switch (eType)
            {
                case OzLegoReplyStatus.Success:
                case OzLegoReplyStatus.EndOfFile:
                    {
                        // EndOfFile from the brick ends the transfer as copied, even if bytes
                        // remain unsent.
                        if (eType == OzLegoReplyStatus.EndOfFile)
                        {
                            FileDownloadEnd(true);
                            break;
                        }

                        // Completion check. For a 2000-byte file the chunks are 960, 960 and 80
                        // bytes; the reply after the third brings _sizeLegoSent to 2000, which
                        // equals size and ends the transfer with copied true.
                        if (_sizeLegoSent == size)
                        {
                            FileDownloadEnd(true);
                            break;
                        }

                        byte[] data = null;

                        if (_legoData != null)
                        {
                            // The chunk is at most CHUNKSIZE and never runs past the end of the
                            // buffer.
                            uint chunkSize = Math.Min(CHUNKSIZE, size - _sizeLegoSent);
                            data = CyneTraStrings.GetByteArraySubstring(_legoData, (int)_sizeLegoSent, (int)chunkSize);
                        }
                        else
                        {
                            // The file is reopened and seeked for every chunk, so no stream stays
                            // open between replies.
                            using (FileStream fsSource = new FileStream(_fileInfo.FullName, FileMode.Open, FileAccess.Read))
                            {
                                fsSource.Seek(_sizeLegoSent, SeekOrigin.Begin);

                                uint chunkSize1 = Math.Min(CHUNKSIZE, (uint)(fsSource.Length - _sizeLegoSent));

                                data = new byte[chunkSize1];

                                fsSource.Read(data, 0, (int)chunkSize1);
                            }
                        }
                        // Advances by the bytes actually placed in the request, which drives the
                        // completion check on the next reply.
                        _sizeLegoSent += (uint)data.Length;
                        // Chunk request: the handle, then the data, with counter 0x04 so that the
                        // reply returns here.
                        byte[] request = CyneTraStrings.ConcatByteArrays(new byte[] { _handle }, data);
                        byte[] counter = { 0xFF, 0x04 };
                        SystemCommand(0x93, request, counter);
                    }
                    break;

                default:
                    {
                        // Any other defined status is logged and ends the transfer as not copied.
                        OzLogger.Log(LogSource, LogLevel.Error, "Error saving file: " + eType.ToString());
                        FileDownloadEnd();
                        break;
                    }
            }
        }

        /// <summary>
        /// End of a file download. The source file is deleted after copy only when the brick took
        /// the whole file.
        /// </summary>
        private void FileDownloadEnd(bool copied = false)
        {
            // LegoLCD is raised whenever an LCD download ends, including a failed one.
            if (_isLCD)
            {
                CallLegoLCD();
            }
            // The local source is deleted only for a file-backed transfer marked delete-after-copy
            // that ended with copied true.
            if (_deleteAfterCopy && copied)
            {
                ZenbeNex.DeleteFile(_filePath);
            }
            // Resetting every transfer field keeps one download's state out of the next.
            // EndRequest then starts the next queued command.
            _deleteAfterCopy = false;
            _filePath = null;
            _isLCD = false;
            _legoData = null;
            _fileInfo = null;
            _sizeLegoSent = 0;
            EndRequest();
        }

        #region LCD

        /// <summary>
        /// The lego LCD file path
        /// </summary>
        public const string LCDIMAGEPATH = @"../prjs/Ozeki/OzEmoji.rgf";

        #endregion LCD

        #endregion DOWNLOAD

        #region READDIR

        /// <summary>
        /// Occurs when the content of a Lego directory has been read.
        /// </summary>
        public event EventHandler<OzFileSystemWatcherArgs> LegoFileSystemWatcher;

        /// <summary>
        /// Calls the lego file system watcher.
        /// </summary>
        /// <param name="parentDir">The parent dir.</param>
        /// <param name="information">The information.</param>
        private void CallLegoFileSystemWatcher(string parentDir, List<OzFileSystemDirectoryEntry> information)
        {
            // ReadDIRData passes "/" as parentDir for the root and the directory path otherwise.
            LegoFileSystemWatcher.Raise(this, new OzFileSystemWatcherArgs(parentDir, information));
        }

        /// <summary>
        /// Begin to read the Lego files on the current directory.
        /// </summary>
        /// <param name="ev3Path">The Lego file path.</param>
        private void BeginReadEV3Directory(string ev3Path = "/")
        {
            // Null or empty becomes "/". Any other path gets a trailing slash, so "/home" becomes
            // "/home/".
            if (string.IsNullOrEmpty(ev3Path))
            {
                ev3Path = "/";
            }

            if (ev3Path != "/")
            {
                ev3Path += "/";
            }

            // /proc/ is not listed. The request ends at once without a command being sent.
            if (ev3Path.Equals("/proc/"))
            {
                DirReadEnd();
                return;
            }
            // Kept so that ReadDIRData can build each entry's full path.
            _fullPath = ev3Path;
            byte[] lp = OzProtocolLego.getPackedOutputHexString(internalPath(ev3Path));
            byte[] request = CyneTraStrings.ConcatByteArrays(_packetSize, lp);
            byte[] counter = { 0xFF, 0x01 };

            // A fresh buffer collects the listing across the first reply and all continuation
            // replies.
            _readData = new MemoryStream();
            // Counter 0x01 marks the first reply and continuations use 0x02. readFileSystem routes
            // both here.
            SystemCommand(0x99, request, counter);
        }

        /// <summary>
        /// Continuations of the reading of the Lego directory.
        /// </summary>
        /// <param name="response">The response.</param>
        private void ContinueReadEV3Directory(byte[] response)
        {
            // A null or too-short reply ends the listing with whatever has been collected so far.
            if ((response == null) || (response.Length < 5))
            {
                DirReadEnd();
                return;
            }

            if (response[2] != 0x03 && response[2] != 0x05)
            {
                DirReadEnd();
                return;
            }

            // First reply: the handle is at byte 9 and the listing bytes start at byte 10. Status
            // 0x08 at byte 4 ends the listing after those bytes are stored.
            if (response[0] == 0xff && response[1] == 0x01)
            {
                if (response.Length < 10)
                {
                    return;
                }
                _handle = (byte)(response[9] & 0xFF);
                _readData.Write(response, 10, response.Length - 10);
                if (response[4] == 0x08)
                {
                    DirReadEnd();
                    return;
                }
            }
            else if (response[0] == 0xff && response[1] == 0x02)
            {
                // Continuation reply: the status must be 0x00 or 0x08. 0x08 ends the listing;
                // otherwise the bytes from offset 6 onward are appended.
                if (response[4] != 0x00 && response[4] != 0x08)
                {
                    DirReadEnd();
                    return;
                }
                if (response[4] == 0x08)
                {
                    DirReadEnd();
                    return;
                }
                _readData.Write(response, 6, response.Length - 6);
            }

            // Requests the next part using the stored handle and the same two bytes as the first
            // request. Counter 0x02 brings the reply back here.
            byte[] data = { _handle, _packetSize[0], _packetSize[1] };
            byte[] counter = { 0xFF, 0x02 };
            SystemCommand(0x9A, data, counter);
        }

        /// <summary>
        /// Ends read file.
        /// </summary>
        private void DirReadEnd()
        {
            // The listing is parsed and reported before the buffer and path are cleared, because
            // ReadDIRData reads both.
            ReadDIRData();
            _fullPath = null;
            if (_readData != null)
            {
                _readData.Dispose();
                _readData = null;
            }
            EndRequest();
        }

        /// <summary>
        /// Read the Lego files on the current directory.
        /// </summary>
        private void ReadDIRData()
        {
            // Nothing is reported when no buffer exists, which is the case when no read was
            // started.
            if (_readData == null)
            {
                return;
            }
            List<OzFileSystemDirectoryEntry> directorytList = new List<OzFileSystemDirectoryEntry>();
            // Rewinds the buffer, which the writes left positioned at its end.
            _readData.Position = 0;

            // ISO-8859-1 maps each byte to one character. Disposing the reader also disposes
            // _readData.
            using (StreamReader dirStream = new StreamReader(_readData, System.Text.Encoding.GetEncoding("iso-8859-1")))
            {
                // The root becomes an empty string so that full paths come out as "/name" instead
                // of "//name". The event is still given "/".
                if (_fullPath == "/")
                {
                    _fullPath = string.Empty;
                }

                string lineStr;
                while ((lineStr = dirStream.ReadLine()) != null)
                {
                    // A trailing slash marks a directory. The "." and ".." entries are skipped.
                    if (lineStr.EndsWith("/"))
                    {       //dir
                        string name = lineStr.Substring(0, lineStr.Length - 1);
                        string fullPathFile = _fullPath + "/" + name;
                        // Collapses doubled slashes. With _fullPath "/home/" and name "lms",
                        // "/home//lms" becomes "/home/lms".
                        fullPathFile = fullPathFile.Replace("//", "/");
                        if (!name.Equals(".") && !name.Equals(".."))
                        {
                            directorytList.Add(new OzFileSystemDirectoryEntry(name, fullPathFile, 0, true));
                        }
                    }
                    else
                    {                   //file
                        // A file line needs at least two spaces. The text between the first and
                        // second space is the size in hex and the rest is the name, so "x 1F4
                        // test.rbf" gives size 500 and name "test.rbf". Lines with fewer spaces
                        // are skipped.
                        int firstArg = lineStr.IndexOf(' ');
                        if (firstArg >= 0)
                        {
                            int secondArg = lineStr.IndexOf(' ', firstArg + 1);
                            if (secondArg >= 0)
                            {
                                int size = int.Parse(lineStr.Substring(firstArg, secondArg - firstArg).Trim(), System.Globalization.NumberStyles.HexNumber);
                                string name = lineStr.Substring(secondArg + 1);
                                string fullPathFile = _fullPath + "/" + name;
                                fullPathFile = fullPathFile.Replace("//", "/");
                                directorytList.Add(new OzFileSystemDirectoryEntry(name, fullPathFile, size, false));
                            }
                        }
                    }
                }
            }
            // Reports "/" for the root, because _fullPath was emptied above.
            string path = string.IsNullOrEmpty(_fullPath) ? "/" : _fullPath;
            CallLegoFileSystemWatcher(path, directorytList);
        }

        /// <summary>
        /// Runs the ev3 file.
        /// </summary>
        /// <param name="path">The path.</param>
        public void RunEV3File(string path)
        {
            // Sent straight through SendData rather than through the file-system queue, so it does
            // not wait for a transfer that is in flight.
            byte[] responseHeader = CyneTraStrings.ConcatByteArrays(OzProtocolLego.RUNEV3FILE_PREFIX, OzProtocolLego.DIRECT_COMMAND_REPLY_PREFIX5);
            byte[] runEV3File = CyneTraStrings.ConcatByteArrays(new byte[] { 0xC0, 0x08, 0x01, 0x84 },
                OzProtocolLego.getPackedOutputHexString(path), OzProtocolLego.GlobalVar(0), OzProtocolLego.GlobalVar(4));
            byte[] staticData = CyneTraStrings.ConcatByteArrays(new byte[] { 0x03, 0x01 },
                OzProtocolLego.GlobalVar(0), OzProtocolLego.GlobalVar(4), new byte[] { 0 });
            byte[] requestData = CyneTraStrings.ConcatByteArrays(responseHeader, runEV3File, staticData);
            OzPDU requestPDU = new OzPDU(requestData);
            SendData(requestPDU);
        }

        #endregion READDIR

        #region READFILE

        /// <summary>
        /// An event that is raised when a Lego file is downloaded. 
        /// </summary>
        public event EventHandler<OzFileSystemFileDataArgs> LegoFileData;

        /// <summary>
        /// Calls the lego file data.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="destPath">The destination path.</param>
        /// <param name="bytes">The downloaded Lego file.</param>
        private void CallLegoFileData(string filePath, string destPath, byte[] bytes)
        {
            LegoFileData.Raise(this, new OzFileSystemFileDataArgs(filePath, destPath, bytes));
        }

        #region UPLOAD

        /// <summary>
        /// Beginning of the uploading of a file.
        /// </summary>
        /// <param name="legoFilePath">The LEGO file path.</param>
        /// <param name="destPath">The destination path.</param>
        /// <param name="legoConn">Lego connection for simultaneous file download.</param>
        private void BeginFileUpload(string legoFilePath, string destPath, IOzFileSystemProvider legoConn)
        {
            // Stored for FileUploadEnd: the unmapped brick path for the event, the destination,
            // and an optional provider that receives the bytes instead of a local file.
            _legoConn = legoConn;
            _legoFilePath = legoFilePath;
            _destPath = destPath;
            legoFilePath = internalPath(legoFilePath);
            byte[] lp = OzProtocolLego.getPackedOutputHexString(legoFilePath, false);
            byte[] counter = new byte[] { 0xFF, 0x05 };
            // First request: two zero bytes, then the packed path, with counter 0x05 so that the
            // reply reaches ContinueFileUpload.
            byte[] request = CyneTraStrings.ConcatByteArrays(_bytesLength, lp);
            SystemCommand(0x94, request, counter);
        }

        /// <summary>
        /// Continues the uploading of a file.
        /// </summary>
        /// <param name="response">The response data.</param>
        private void ContinueFileUpload(byte[] response)
        {
            // The first reply and every chunk reply must be at least 10 bytes long. A shorter one
            // ends the upload with whatever has been collected.
            if ((response == null) || (response.Length < 10))
            {
                FileUploadEnd();
                return;
            }

            if (!Enum.IsDefined(typeof(OzLegoReplyStatus), response[4]))
            {
                FileUploadEnd();
                return;
            }

            OzLegoReplyStatus eType = (OzLegoReplyStatus)response[4];
            switch (eType)
            {
                case OzLegoReplyStatus.Success:
                case OzLegoReplyStatus.EndOfFile:
                    {
                        // Counter 0x05 marks the reply to the first request, which carries the
                        // file length and the handle.
                        if (response[1] == 0x05)
                        {
                            // The length is little-endian in bytes 5 to 8, so E8 03 00 00 gives
                            // 1000. If byte 8 has its top bit set the int turns negative, and that
                            // is treated as a failure.
                            _legoFileLen = response[5] + (response[6] << 8) + (response[7] << 16) + (response[8] << 24);
                            if (_legoFileLen < 0)
                            {
                                _legoFileLen = 0;
                                FileUploadEnd();
                                break;
                            }
                            _handle = response[9];
                            // The whole file is buffered in memory before it is handed on.
                            _legoFileUp = new byte[_legoFileLen];
                            _legoFilePos = 0;
                        }
                        else
                        {
                            // Chunk reply: its data starts at byte 6 and must hold the number of
                            // bytes asked for in the previous request.
                            if (response.Length < 6 + _transfernow)
                            {
                                FileUploadEnd();
                                break;
                            }
                            Buffer.BlockCopy(response, 6, _legoFileUp, _legoFilePos, _transfernow);
                            _legoFilePos += _transfernow;
                            // Ends when the buffer is full or when the brick reports EndOfFile.
                            if (_legoFileLen == _legoFilePos || eType == OzLegoReplyStatus.EndOfFile)
                            {
                                FileUploadEnd();
                                break;
                            }
                        }

                        // The next request size is the remaining byte count capped at CHUNKSIZE,
                        // so a 1000-byte file is read as 960 bytes, then 40. The size is sent low
                        // byte first, after the handle.
                        _transfernow = Math.Min(_legoFileLen - _legoFilePos, (int)CHUNKSIZE);
                        byte[] request = { _handle, (byte)(_transfernow & 0xFF), (byte)((byte)(_transfernow >> 8) & 0xFF) };
                        byte[] counter = { 0xFF, 0x06 };
                        // Counter 0x06 routes the chunk reply back here.
                        SystemCommand(0x95, request, counter);
                    }
                    break;

                default:
                    // Any other status ends the upload with the bytes received so far.
                    FileUploadEnd();
                    break;
            }
        }

        /// <summary>
        /// The end of the uplaoding of a file.
        /// </summary>
        private void FileUploadEnd()
        {
            // Raised at every end, failures included. The buffer may then be null or only partly
            // filled.
            CallLegoFileData(_legoFilePath, _destPath, _legoFileUp);
            // A provider takes the bytes when one was given. Otherwise they are written to the
            // local destination path.
            if (_legoConn != null)
            {
                _legoConn.FileDownload(_destPath, _legoFileUp);
            }
            else
            {
                CreateFile(_destPath, _legoFileUp);
            }
            // Resets every upload field so the next upload starts from zero. EndRequest then
            // starts the next queued command.
            _legoConn = null;
            _legoFilePath = string.Empty;
            _destPath = string.Empty;
            _legoFileUp = null;
            _legoFileLen = 0;
            _legoFilePos = 0;
            _transfernow = 0;
            EndRequest();
        }

        /// <summary>
        /// Creates a file with the given path and bytes.
        /// </summary>
        /// <param name="destPath">The destination path.</param>
        /// <param name="bytes">The bytes that will be written into the file.</param>
        private void CreateFile(string destPath, byte[] bytes)
        {
            // An empty destination or missing data writes nothing, so a failed upload with no
            // buffer leaves no file.
            if (string.IsNullOrEmpty(destPath) || (bytes == null))
            {
                return;
            }

            // The background job works on its own copy of the bytes, so resetting the upload
            // fields right after this call does not affect the write.
            string copyPath = destPath
                .Clone() as string;
            byte[] copyBytes = new byte[bytes.Length];
            Buffer.BlockCopy(bytes, 0, copyBytes, 0, copyBytes.Length);
            OzFeatureBackground.Instance.Run("OzProtocolWithQueue/CreateFile", OzJobClass.CPU_Async, () =>
            {
                try
                {
                    // FileMode.Create overwrites an existing file.
                    using (FileStream stream = new FileStream(copyPath, FileMode.Create, FileAccess.Write))
                    {
                        stream.Write(copyBytes, 0, copyBytes.Length);
                    }
                    copyBytes = null;
                    copyPath = null;
                }
                catch (Exception e)
                {
                    // Write errors are only logged. By this point the caller has already moved on
                    // to the next request.
                    OzLogger.Log(LogSource, LogLevel.Error, e.Message);
                }
            });
        }

        #endregion UPLOAD

        #endregion READFILE

        #endregion FILES

        public override string ToString()
        {
            return "DeviceManager_Lego";
        }

        protected override int sendTimeOutInMillisec()
        {
            // Send timeout in milliseconds, returned to the base class.
            return 5000;
        }

        #region TO_STACK

        public static string GetParentEV3(string fullPath)
        {
            // Builds the parent path by dropping the last segment: "/home/root/x" gives
            // "/home/root" and "/x" gives "/". A path with no segments, such as "/", gives
            // string.Join a negative count, and string.Join throws.
            string[] tmp = fullPath.Split(_separator, StringSplitOptions.RemoveEmptyEntries);
            return '/' + string.Join("/", tmp, 0, tmp.Length - 1);
        }

        #region QUEUE

        public void EnqueueRequestReadDir(string request)
        {
            // A null queue means the link is disconnected, and the request is dropped. The check
            // is repeated inside the lock because the queue can be disposed after the first check.
            if (_fileSystemQueue == null)
            {
                return;
            }
            lock (_fileSystemQueue)
            {
                if (_fileSystemQueue == null)
                {
                    return;
                }
                _fileSystemQueue.Add(new OzLegoFileSystemReadDir(request));
            }
            // Starts the request only if nothing is in flight. Otherwise it runs when EndRequest
            // reaches it.
            StartRequest();
        }

        /// <summary>
        /// Enqueue the request for creating a directory.
        /// </summary>
        /// <param name="ev3Path">The directory where the creation will happen.</param>
        /// <param name="dirName">The name that the new directory will have.</param>
        public void EnqueueRequestCreateDir(string ev3Path, string dirName)
        {
            if (_fileSystemQueue == null)
            {
                return;
            }
            lock (_fileSystemQueue)
            {
                if (_fileSystemQueue == null)
                {
                    return;
                }
                // The name is joined with a slash. internalPath later collapses a doubled slash.
                _fileSystemQueue.Add(new OzLegoFileSystemCreateDir(ev3Path + @"/" + dirName));
            }
            StartRequest();
            // A listing of the parent is queued after the create, so a listing event follows that
            // includes the new entry.
            EnqueueRequestReadDir(ev3Path);
        }

        /// <summary>
        /// Enqueue the request for deleting a file or directory.
        /// </summary>
        /// <param name="ev3Path">The path pointing to the delted file or directory.</param>
        public void EnqueueRequestDelete(string ev3Path)
        {
            if (_fileSystemQueue == null)
            {
                return;
            }
            lock (_fileSystemQueue)
            {
                if (_fileSystemQueue == null)
                {
                    return;
                }
                _fileSystemQueue.Add(new OzLegoFileSystemDelete(ev3Path));
            }
            StartRequest();
            // The parent listing is queued after the delete so that the updated directory gets
            // reported.
            string path = GetParentEV3(ev3Path);
            EnqueueRequestReadDir(path);
        }

        /// <summary>
        /// Enqueue the request for downloading a file from EV3 device.
        /// </summary>
        /// <param name="sourceFilePath">The source file path.</param>
        /// <param name="destinationFilePath">The destination file path.</param>
        /// <param name="afterCopyDeleted">Delete the file after copy.</param>
        public void EnqueueRequestDownload(string sourceFilePath, string destinationFilePath, bool afterCopyDeleted)
        {
            if (_fileSystemQueue == null)
            {
                return;
            }
            lock (_fileSystemQueue)
            {
                if (_fileSystemQueue == null)
                {
                    return;
                }
                _fileSystemQueue.Add(new OzLegoFileSystemDownLoad(sourceFilePath, destinationFilePath, afterCopyDeleted));
            }
            StartRequest();
        }

        public void EnqueueRequestDownload(byte[] request, string legoFilePath)
        {
            if (_fileSystemQueue == null)
            {
                return;
            }
            lock (_fileSystemQueue)
            {
                if (_fileSystemQueue == null)
                {
                    return;
                }
                // Inserted at the front, so this in-memory download runs ahead of commands already
                // queued, though not ahead of one in flight.
                _fileSystemQueue.Insert(0, new OzLegoFileSystemDownLoad(legoFilePath, request, false, false));
            }
            StartRequest();
        }

        /// <summary>
        /// Enqueue the request for Uploading a file from EV3 device.
        /// </summary>
        /// <param name="sourceFilePath">The source file path.</param>
        /// <param name="destPath">The destination file path.</param>
        public void EnqueueRequestUpload(string sourceFilePath, string destPath)
        {
            if (_fileSystemQueue == null)
            {
                return;
            }
            lock (_fileSystemQueue)
            {
                if (_fileSystemQueue == null)
                {
                    return;
                }
                _fileSystemQueue.Add(new OzLegoFileSystemUpload(sourceFilePath, destPath));
            }
            StartRequest();
        }

        public void EnqueueRequestUpload(string sourceFilePath, string destPath, IOzFileSystemProvider toLego)
        {
            if (_fileSystemQueue == null)
            {
                return;
            }
            lock (_fileSystemQueue)
            {
                if (_fileSystemQueue == null)
                {
                    return;
                }
                _fileSystemQueue.Add(new OzLegoFileSystemUpload(sourceFilePath, destPath, toLego));
            }
            StartRequest();
        }

        /// <summary>
        /// Enqueue the request for downloading the emoji image for the LCD screen.
        /// </summary>
        /// <param name="request">The emoji image data.</param>
        public void EnqueueRequestLCD(byte[] request)
        {
            if (_fileSystemQueue == null)
            {
                return;
            }
            lock (_fileSystemQueue)
            {
                if (_fileSystemQueue == null)
                {
                    return;
                }
                // Appended with the LCD flag set, so LegoLCD is raised when this download ends.
                _fileSystemQueue.Add(new OzLegoFileSystemDownLoad(LCDIMAGEPATH, request, true, false));
            }
            StartRequest();
        }

        /// <summary>
        /// Gets the next request from the file system queue.
        /// </summary>
        /// <returns>The next <see cref="OzLegoFileSystemCommand"/> item.</returns>
        private OzLegoFileSystemCommand GetNextRequest()
        {
            if (_fileSystemQueue == null)
            {
                return null;
            }
            lock (_fileSystemQueue)
            {
                if (_fileSystemQueue == null)
                {
                    return null;
                }
                if (_fileSystemQueue.Count == 0)
                {
                    return null;
                }
                // First in, first out: takes the first command and removes it.
                OzLegoFileSystemCommand retVal = _fileSystemQueue[0];
                _fileSystemQueue.RemoveAt(0);
                return retVal;
            }
        }

        /// <summary>
        /// Starting the request.
        /// </summary>
        private void StartRequest()
        {
            // Quick check without the lock, repeated inside the lock.
            if (_isWaiting)
            {
                return;
            }
            lock (_sync)
            {
                if (_isWaiting)
                {
                    return;
                }
                NextRequest();
            }
        }

        /// <summary>
        /// Getting the next request.
        /// </summary>
        private void NextRequest()
        {
            // Marks a request as in flight. The flag stays set until an end method calls
            // EndRequest and the queue turns out to be empty.
            if (!_isWaiting)
            {
                _isWaiting = true;
            }
            OzLegoFileSystemCommand request = GetNextRequest();
            if (request == null)
            {
                // The queue is empty, so the manager is idle again and the next enqueue call
                // starts at once.
                _isWaiting = false;
                return;
            }
            switch (request.Type)
            {
                default:
                    break;

                case OzLegoFileSystemType.None:
                    {
                        _isWaiting = false;
                    }
                    break;

                case OzLegoFileSystemType.CreateDir:
                    if (request is OzLegoFileSystemCreateDir createDir)
                    {
                        BeginCreateEV3Directory(createDir.Request);
                    }
                    break;

                case OzLegoFileSystemType.Delete:
                    if (request is OzLegoFileSystemDelete delete)
                    {
                        BeginDelete(delete.Request);
                    }
                    break;

                case OzLegoFileSystemType.ReadDirectory:
                    if (request is OzLegoFileSystemReadDir readDir)
                    {
                        BeginReadEV3Directory(readDir.Request);
                    }
                    break;

                case OzLegoFileSystemType.FileDownLoad:
                    if (request is OzLegoFileSystemDownLoad downLoad)
                    {
                        // In-memory data selects the byte-array overload, with the destination
                        // path as the brick path. Otherwise the local source file is read.
                        if (downLoad.FileData != null)
                        {
                            BeginFileDownload(downLoad.FileData, downLoad.DestinationFilePath, downLoad.IsLCD);
                        }
                        else
                        {
                            BeginFileDownload(downLoad.SourceFilePath, downLoad.DestinationFilePath, downLoad.DeleteAfterCopy);
                        }
                    }
                    break;

                case OzLegoFileSystemType.FileUpload:
                    if (request is OzLegoFileSystemUpload upload)
                    {
                        BeginFileUpload(upload.SourceFilePath, upload.DestPath, upload.ToLego);
                    }
                    break;
            }
        }

        /// <summary>
        /// Ending the request.
        /// </summary>
        private void EndRequest()
        {
            // Called from each end method, so finishing one command begins the next.
            NextRequest();
        }

        #endregion QUEUE

        private static string internalPath(string absolutePath)
        {
            // Backslashes become slashes and doubled slashes are collapsed. A path under
            // /home/root/lms2012/ becomes relative, so "/home/root/lms2012/prjs/a" gives
            // "../prjs/a". Any other path gets "/." in front, so "/media/card" gives
            // "/./media/card".
            absolutePath = absolutePath.Replace('\\', '/');
            absolutePath = absolutePath.Replace(@"//", @"/");
            if (absolutePath.StartsWith("/home/root/lms2012/"))
            {
                return ".." + absolutePath.Substring(18);
            }
            return "/." + absolutePath;
        }

        /// <summary>
        /// Send a system command data to the current layer.
        /// </summary>
        /// <param name="command">The command type.</param>
        /// <param name="request">The request data.</param>
        /// <param name="counter">The counter</param>
        private void SystemCommand(byte command, byte[] request, byte[] counter)
        {
            // Frame: the two counter bytes, a flag byte 0x01, the command byte, then the request.
            // readFileSystem recognizes the replies by these counter bytes at positions 0 and 1.
            byte directReply = 0x01;
            byte[] command1 = { counter[0], counter[1], directReply, command };
            byte[] requestData = CyneTraStrings.ConcatByteArrays(command1, request);
            SendData(new OzPDU(requestData));
        }

        private bool readFileSystem(OzPDU pdu)
        {
            // The file-system requests built here all start their counter with 0xFF. The second
            // byte selects the handler.
            byte[] response = pdu.Bytes;
            if (response[0] != 0xFF)
            {
                return false;
            }

            switch (response[1])
            {
                case 0x01:
                case 0x02:
                    ContinueReadEV3Directory(response);
                    return true;

                case 0x03:
                case 0x04:
                    ContinueFileDownload(response);
                    return true;

                case 0x05:
                case 0x06:
                    ContinueFileUpload(response);
                    return true;

                case 0x08:
                    EndCreateEV3Directory();
                    return true;

                case 0x07:
                    EndDeleted();
                    return true;

                // Unknown counters return false, so the PDU can still be tried as sensor or device
                // data.
                default:
                    return false;
            }
        }

        private bool readSensors(OzPDU pdu)
        {
            try
            {
                // Returns false only when the PDU is not a sensor reply. Once the prefix matches,
                // every path returns true, so a mismatched or failing reply is dropped instead of
                // being passed to a device.
                byte[] bytes = pdu.Bytes;
                int length = bytes.Length;
                if (length < 2)
                {
                    return false;
                }

                if (bytes[0] != OzProtocolLego.SENSORSDATA_PREFIX[0] ||
                    bytes[1] != OzProtocolLego.SENSORSDATA_PREFIX[1])
                {
                    return false;
                }

                // A reply that arrives before any poll request was built has no order to follow,
                // so it is dropped.
                if (_sensorList == null)
                {
                    return true;
                }

                // Copied, so that a poll replacing _sensorList during this loop does not change
                // the list being walked.
                List<string> sensorList = _sensorList.ToList();
                // The expected length is 3 header bytes plus the ResponseSize of every current
                // sensor. A reply of any other length is dropped, for example after sensors were
                // added or removed.
                int index = 3;

                List<OzC> items = DeviceManager
                            .FindDevices(x => x is OzC_LegoSensor);

                foreach (OzC_LegoSensor sensor in items)
                {
                    index += sensor.ResponseSize;
                }

                if (length != index)
                {
                    return true;
                }
                index = 3;

                bool motorHandled = false;
                // The first motor device found gets special slicing: four slices of _responseSize
                // bytes, one for each port from 16 to 19, each passed on as its own PDU.
                OzC motor = items.Find(x => x is OzC_LegoDev_Motor);
                string motorID = motor == null ? string.Empty : motor.ID;

                foreach (string sensorID in sensorList)
                {
                    if (items.Find(x => x.ID == sensorID) is OzC_LegoSensor device)
                    {
                        if (!motorHandled && sensorID == motorID)
                        {
                            motorHandled = true;
                            for (byte port = 16; port < 20; port++)
                            {
                                byte[] motorData = CyneTraStrings.GetByteArraySubstring(bytes, index, _responseSize);
                                index += _responseSize;
                                // Each slice gets three zero bytes in front, and byte 1 of the
                                // result is then set to the port number.
                                motorData = CyneTraStrings.ConcatByteArrays(_expBytes, motorData);
                                motorData[1] = port;
                                OzPDU motorPDU = new OzPDU(motorData);
                                device.HandleDataReceived(motorPDU);
                            }
                        }
                        else
                        {
                            // Every other sensor gets a single slice of its own ResponseSize, also
                            // placed behind three zero bytes.
                            int responseSize = device.ResponseSize;
                            byte[] data = CyneTraStrings.GetByteArraySubstring(bytes, index, responseSize);
                            index += responseSize;
                            data = CyneTraStrings.ConcatByteArrays(_expBytes, data);
                            OzPDU responsePPDU = new OzPDU(data);
                            device.HandleDataReceived(responsePPDU);
                        }
                    }
                    else
                    {
                        // A recorded sensor that no longer exists stops the distribution. Sensors
                        // earlier in the list have already received their data.
                        return true;
                    }
                }

                return true;
            }
            catch
            {
                // Any exception is swallowed and the PDU counts as handled.
                return true;
            }
        }

        protected override string getDeviceAddress(OzPDU pdu)
        {
            // Tried in order: the brick address, then the motor address, then a program reply
            // whose first byte is 0x99. For a program reply the second byte becomes a decimal ID,
            // so 0x99 0x05 gives "5".
            if (pdu.Bytes.Length < 2)
            {
                return string.Empty;
            }

            string address = getBrickAddress(pdu);
            if (!string.IsNullOrEmpty(address))
            {
                return address;
            }

            address = getMotorAddress(pdu);
            if (!string.IsNullOrEmpty(address))
            {
                return address;
            }

            if (pdu.Bytes[0] != 0x99)
            {
                return string.Empty;
            }
            byte linuxProgramPID = pdu.Bytes[1];
            return linuxProgramPID.ToString();
        }

        /// <summary>
        /// Gets the address of the motor device address.
        /// </summary>
        /// <param name="pdu">The pdu.</param>
        /// <returns></returns>
        private string getMotorAddress(OzPDU pdu)
        {
            // A motor PDU starts with 0xEC or 0xED and has a defined input-port value other than
            // 0xFF in byte 1. All motors share one device ID.
            if (pdu.Bytes[0] != 0xEC && pdu.Bytes[0] != 0xED)
            {
                return string.Empty;
            }

            if (!Enum.IsDefined(typeof(OzLegoSensorInputPort), pdu.Bytes[1]))
            {
                return string.Empty;
            }

            if (pdu.Bytes[1] == 0xFF)
            {
                return string.Empty;
            }
            return "LEGO__MOTORS";
        }

        /// <summary>
        /// Gets the address of the brick device address.
        /// </summary>
        /// <param name="pdu">The pdu.</param>
        /// <returns></returns>
        private string getBrickAddress(OzPDU pdu)
        {
            // Brick-name replies match the first two bytes of BRICKNAME_PREFIX. PDUs starting with
            // 0xEF count only if byte 1 is a defined OzBrickButton value.
            if (pdu.Bytes[0] == OzProtocolLego.BRICKNAME_PREFIX[0] &&
                pdu.Bytes[1] == OzProtocolLego.BRICKNAME_PREFIX[1])
            {
                return "LEGO__BRICK";
            }
            if (pdu.Bytes[0] == 0xEF)
            {
                if (!Enum.IsDefined(typeof(OzBrickButton), pdu.Bytes[1]))
                {
                    return string.Empty;
                }
                return "LEGO__BRICK";
            }
            return string.Empty;
        }

        protected override void CallOnDisconnected2()
        {
            // Discarding the queue drops pending commands and makes later enqueue calls do nothing
            // until the next connect.
            FileSytemQueueDispose();
        }

        protected override void CallOnConnected()
        {
            base.CallOnConnected();
            // The queue exists again before detectDevices sends its commands.
            FileSytemQueueCreate();
            detectDevices();
        }

        private void FileSytemQueueDispose()
        {
            if (_fileSystemQueue == null)
            {
                return;
            }
            lock (_fileSystemQueue)
            {
                if (_fileSystemQueue == null)
                {
                    return;
                }
                // Cleared and set to null inside the lock. A queue method already inside the lock
                // finishes first, and later ones see null.
                _fileSystemQueue.Clear();
                _fileSystemQueue = null;
            }
        }

        private void FileSytemQueueCreate()
        {
            if (_fileSystemQueue == null)
            {
                _fileSystemQueue = new List<OzLegoFileSystemCommand>();
            }
            else
            {
                _fileSystemQueue.Clear();
            }
            // Clearing the flag lets the first request after a reconnect start, even if one was in
            // flight when the link dropped.
            _isWaiting = false;
        }

        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            // sendSuccess is called for every received PDU before it is inspected.
            sendSuccess();

            OzPDU pdu = data as OzPDU;
            // File-system replies are handled first and never reach the sensors or devices.
            if (readFileSystem(pdu))
            {
                return PDUReceivedResultType.DoNothing;
            }

            // The sensor result is kept so that polling can be triggered before returning.
            bool readingSensorResult = readSensors(pdu);
            // A new poll is queued only when the command queue is empty, so polls are not added
            // while other commands are waiting.
            if (GetCommandCount() == 0)
            {
                pollSensors();
            }

            if (readingSensorResult)
            {
                return PDUReceivedResultType.DoNothing;
            }

            // Remaining PDUs go to the device whose ID matches the derived address. Unmatched or
            // non-managed devices are ignored.
            string address = getDeviceAddress(pdu);
            OzC device = DeviceManager.FindDeviceByID(address);
            if (device == null)
            {
                return PDUReceivedResultType.DoNothing;
            }

            if (device is IOzManagedDevice manDev)
            {
                manDev.HandleDataReceived(pdu);
            }

            return PDUReceivedResultType.DoNothing;
        }

        #endregion TO_STACK

        #region VARIABLES

        /// <summary>
        /// Download state: the in-memory data (null for file-backed transfers), the source file,
        /// and the bytes sent so far.
        /// </summary>
        private byte[] _legoData;
        private FileInfo _fileInfo;
        private uint _sizeLegoSent;
        private bool _isLCD;
        private bool _deleteAfterCopy;
        private string _filePath;
        /// <summary>
        /// The directory being listed, read by ReadDIRData.
        /// </summary>
        private string _fullPath;
        /// <summary>
        /// Collects listing bytes from one reply to the next.
        /// </summary>
        private MemoryStream _readData;
        /// <summary>
        /// Upload buffer, followed by its total length, the bytes filled so far, and the bytes
        /// asked for in the last chunk request.
        /// </summary>
        private byte[] _legoFileUp;
        private int _legoFileLen;
        private int _legoFilePos;
        private int _transfernow;
        private string _legoFilePath;
        private string _destPath;
        private IOzFileSystemProvider _legoConn;
        /// <summary>
        /// The largest chunk sent or requested per download or upload request.
        /// </summary>
        private const uint CHUNKSIZE = 960;
        /// <summary>
        /// Brick handle taken from a first reply. Download, listing and upload share it, since only
        /// one command runs at a time.
        /// </summary>
        private byte _handle;
        /// <summary>
        /// True while a file-system command is in flight. StartRequest checks it, and NextRequest
        /// sets and clears it.
        /// </summary>
        private bool _isWaiting;
        /// <summary>
        /// Null while disconnected. The list itself is also the lock object for every access to the
        /// queue.
        /// </summary>
        private List<OzLegoFileSystemCommand> _fileSystemQueue;
        /// <summary>
        /// Bytes per motor-port slice in readSensors.
        /// </summary>
        private const int _responseSize = 11;
        private bool _enablePolling;
        /// <summary>
        /// Sensor IDs in the order used by the last poll request.
        /// </summary>
        private List<string> _sensorList;
        /// <summary>
        /// Three zero bytes placed in front of each sensor slice before it is passed to a device.
        /// </summary>
        private static readonly byte[] _expBytes = new byte[3];

        #endregion VARIABLES
    }
}
