/*
 * Builds the offline install page, a full-size list that holds the offline-package grid, with a
 * single-file uploader for .ozp or .zip files in the grid's action bar. Each finished upload is
 * handled on a background CPU job. A non-.zip file is registered directly. A .zip is unpacked into
 * a randomly named folder beside it, and each extracted file is registered separately.
 * Registration reads the signed package and adds an OzProductSoftwareOffline entry to the shared
 * manager unless that part ID is already listed; files that are not registered are deleted.
 */
using System.Collections.Generic;
using System.IO;

namespace Ozeki
{
    public class OzGPC_AppStore_InstallOffline : OzGPC_List
    {
        private OzGPC_FileUploadWithProgress _fileUpload;

        public OzGPC_AppStore_InstallOffline()
        {
            InitCss();
            // createFileUpload must run first because the grid's action bar takes _fileUpload,
            // which is null until then.
            addGrid();
        }

        private void InitCss()
        {
            CSS.Box.Width = "100%";
            CSS.Box.Height = "100%";
            CSSUpdate();
        }

        private void createFileUpload()
        {
            var path = Path.Combine("AppData", "AppStore", "OfflineParts", "Upload");

            _fileUpload = new OzGPC_FileUploadWithProgress("", path);
            _fileUpload.Multiple = false;
			_fileUpload.Extension = ".ozp, .zip";

            _fileUpload.OnFileUploaded += Uploader_OnFileUploaded;

            _fileUpload.CSS.Box.Margin = "0 auto";
            _fileUpload.CSS.Box.Height = "95%";
            _fileUpload.CSSUpdate();
        }

        private void addGrid()
        {
            createFileUpload();

            var grid = OzProductSoftwareOfflineManager.Instance.Admin(OzAdminType.Grid) as OzGPC_Grid<OzProductSoftwareOffline>;

            grid.ActionsButtons.Add(_fileUpload);

            grid.CSS.Box.Height = "100%";
            grid.CSSUpdate();

            Add<OzGPC_Grid<OzProductSoftwareOffline>>(grid);
        }

        private void Uploader_OnFileUploaded(object sender, FileUploadEventArgs e)
        {
            var fullPath = e.Path;

            // The handler returns at once; unpacking and registration run as a background job, so
            // the upload callback does not wait for them.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzGPC_AppStore_InstallOffline/Uploader_OnFileUploaded",
                () =>
                {
					var ext = Path.GetExtension(fullPath).ToLowerInvariant();

	                // Only a .zip extension, compared after lowering (so .ZIP matches too), takes
	                // the unpack path; .ozp and any other extension is treated as one package.
	                if (ext != ".zip")
	                {
		                // A rejected package is deleted; an accepted one is kept on disk because
		                // the new entry stores its path.
		                if (!PartInstall(fullPath))
		                {
			                ZenbeNex.DeleteFile(fullPath);
		                }

						return;
					}

	                // The random folder name keeps separate uploads apart, so uploading the same
	                // zip twice extracts into two different folders.
	                string outPath = Path.Combine(Path.GetDirectoryName(fullPath), Path.GetRandomFileName());

					ZenbeNex.CreateDirIfNe(outPath);

					List<string> outFullPathList;

					OzZip.TryUnZip(fullPath, outPath, out outFullPathList);

	                foreach (var extractedFile in outFullPathList)
	                {
						if (!PartInstall(extractedFile))
						{
							ZenbeNex.DeleteFile(extractedFile);
						}
					}

					// The uploaded zip is removed after its contents are processed, whether or not
					// any extracted file was registered.
					ZenbeNex.DeleteFile(fullPath);
				});
        }

        private bool PartInstall(string fullPath)
        {
            var signedProductSoftware = new OzProductSoftwareSigned(fullPath);

            if (signedProductSoftware == null)
            {
                return false;
            }

            var part = signedProductSoftware.Part;

            if (part == null)
            {
                return false;
            }

            // A part ID that is already listed is rejected, so re-uploading a listed package
            // returns false and the caller deletes the new copy.
            if (OzProductSoftwareOfflineManager.Instance[part.ID] != null)
            {
                return false;
            }

	        var offlinePart = new OzProductSoftwareOffline(part, fullPath);

            OzProductSoftwareOfflineManager.Instance.Add(offlinePart);

            return true;
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                // The handler is detached before the uploader is disposed, so the uploader no
                // longer calls back into this page.
                if (_fileUpload != null)
                {
                    _fileUpload.OnFileUploaded -= Uploader_OnFileUploaded;
                    _fileUpload.Dispose();
                    _fileUpload = null;
                }

                base.Dispose();
            }
        }
    }
}
