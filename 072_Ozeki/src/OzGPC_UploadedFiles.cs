/*
 * Tab that lists the files in the upload directory. It starts by showing a setup label inside a
 * container. On each IndexB call, if a chat server exists, any previous grid is disposed and a new
 * grid is built. That grid uses a new OzUploadedFileManager filled by walking the upload
 * directory. If no chat server exists, the label is shown again. The label and the container
 * outlive grid rebuilds and are disposed only in Dispose.
 */
using System;
using System.IO;

namespace Ozeki
{
    public class OzGPC_UploadedFiles : OzGPC_List_FullWidth
    {
        private OzGPC_Label _labelSetUp;
        /// <summary>
        /// Backs the current grid. It is replaced on every rebuild, after the previous manager is
        /// disposed.
        /// </summary>
        private OzUploadedFileManager uploadedFilesManager;
        private OzGPC_Container _uploadedFilesContainer;

        /// <summary>
        /// This override calls base.Dispose after releasing its own resources.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                // The manager is disposed before the container that holds the grid built from it.
                DisposeManager();
                if (_uploadedFilesContainer != null)
                {
                    _uploadedFilesContainer.Dispose();
                    _uploadedFilesContainer = null;
                }
                if (_labelSetUp != null)
                {
                    _labelSetUp.Dispose();
                    _labelSetUp = null;
                }
            }
            base.Dispose();
        }

        private void DisposeManager()
        {
            if (uploadedFilesManager == null)
            {
                return;
            }
            uploadedFilesManager.Dispose();
            uploadedFilesManager = null;
        }

        public OzGPC_UploadedFiles()
        {
            Add(setupContainer());
        }

        private OzGPC setupContainer()
        {
            _uploadedFilesContainer = new OzGPC_Container();
            _uploadedFilesContainer.CSS.Box.Width = "100%";
            _uploadedFilesContainer.CSS.Box.Height = "100%";
            _uploadedFilesContainer.CSS.Box.Display = BoxDisplay.Block;
            _uploadedFilesContainer.CSSUpdate();

            _labelSetUp = new OzGPC_Label("If you set up the upload server you will see and will be able to manage the uploaded files here.");

            _uploadedFilesContainer.Content = _labelSetUp;

            return _uploadedFilesContainer;
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            // A chat server must exist for the file list to be shown. Without one, the setup label
            // takes its place.
            if (OzFeatureP2PServer.Instance.GetFirstSrvChat() != null)
            {
                // The previous content is disposed before a new grid is built; the setup label is
                // kept so it can be shown again later.
                if(_uploadedFilesContainer.Content != null && _uploadedFilesContainer.Content != _labelSetUp)
                {
                    _uploadedFilesContainer.Content.Dispose();
                    _uploadedFilesContainer.Content = null;
                }
                // A new grid, with a new manager, is built on every IndexB call while a chat
                // server exists.
                _uploadedFilesContainer.Content = CreateUploadedFileManageGui();
            }
            else
            {
                _uploadedFilesContainer.Content = _labelSetUp;
            }
        }

        private OzGPC CreateUploadedFileManageGui()
        {
            // Any earlier manager is disposed first, so only one manager is held at a time.
            DisposeManager();
            uploadedFilesManager = new OzUploadedFileManager();
            try
            {
                // A missing directory gives an empty grid. An exception while listing stops the
                // scan, and the grid shows the files added before it.
                if (Directory.Exists(OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.UploadDirectory))
                {
                    foreach (string file in ZenbeNex.ListFilesRecursive(OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.UploadDirectory))
                    {
                        AddUploadedFile(file, uploadedFilesManager);
                    }
                }
            }
            catch
            {
                
            }
            return CreateGrid(uploadedFilesManager);
        }

        /// <summary>
        /// Each file becomes one row with its name, creation time and a readable size. If reading
        /// the file info throws, a row is still added: the full path as the name, DateTime.MinValue
        /// as the time, and the exception message in place of the size.
        /// </summary>
        private void AddUploadedFile(string file, OzUploadedFileManager manager)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(file);
                string readableFileLength = CyneTraStrings.ReadableFileSize(fileInfo.Length);
                OzUploadedFile uploadedFile = new OzUploadedFile(fileInfo.Name, fileInfo.CreationTime, readableFileLength);
                manager.Add(uploadedFile);
            }
            catch (Exception ex)
            {
                OzUploadedFile uploadedFile = new OzUploadedFile(file, DateTime.MinValue, ex.Message);
                manager.Add(uploadedFile);
            }
        }

        private OzGPC_Grid<OzUploadedFile> CreateGrid(OzUploadedFileManager manager)
        {
            return new OzGPC_Grid<OzUploadedFile>(manager);
        }
    }
}
