/*
 * Builds a vertical image-upload widget: a small preview image on top, then a sub-list with an
 * image uploader and, when PSD support is on, download links plus a second uploader for .psd
 * files. Each uploader's OnFileUploaded event drives a handler that points the preview or the
 * matching download link at the uploaded file and refreshes it. Dispose detaches those handlers,
 * then disposes and clears every child, so later calls find nothing left to release.
 */
namespace Ozeki
{
	public class OzGPC_ImageUpload : OzGPC_List
	{
		public OzGPC_Image Image { get; private set; }
		public OzGPC_FileUpload Uploader { get; private set; }
		public OzGPC_FileUpload UploaderPsd { get; private set; }
		public OzGPC_Hyperlink HrefImage { get; private set; }
		public OzGPC_Hyperlink HrefPsd { get; private set; }
		/// <summary>
		/// Trailing filler container with a 100% minimum height; it is the last entry in the
		/// sub-list.
		/// </summary>
		public OzGPC_Container EmptyConainer { get; set; }
		public string PsdPath { get; private set; }

		/// <summary>
		/// `to` is the target folder given to both uploaders; with needPSD false, HrefImage,
		/// HrefPsd and UploaderPsd stay null.
		/// </summary>
		public OzGPC_ImageUpload(string to = "Uploads\\Images\\", bool needPSD = true)
		{
			Orientation = OzListItemType.Vertical;
			ItemDistance = "10px";

			Image = new OzGPC_Image();
			Image.CSS.Box.Display = BoxDisplay.Block;
			Image.CSS.Box.MaxHeight = "60px";
			Image.CSS.Box.MaxWidth = "60px";
			Image.CSS.Image.ObjectFit = ObjectFit.ScaleDown;
			Image.CSSUpdate();
			Add(Image);

			OzGPC_List list = new OzGPC_List();
			if (needPSD)
			{
				HrefImage = new OzGPC_Hyperlink("#", "")
				{
					Download = true
				};
				list.Add_LabeledGPC("Icon file: ", HrefImage);
			}
			Uploader = new OzGPC_FileUpload("imguploader", to);
			Uploader.Extension = "image/*";
			Uploader.OnFileUploaded += Uploader_OnFileUploaded;
			Uploader.UploadButton.CSS.Box.Width = "80px";
			Uploader.UploadButton.CSSUpdate();
			list.Add(Uploader);
			if (needPSD)
			{
				HrefPsd = new OzGPC_Hyperlink("#", "")
				{
					Download = true
				};
				list.Add_LabeledGPC("Source file: ", HrefPsd);

				UploaderPsd = new OzGPC_FileUpload("psduploader", to);
				UploaderPsd.Extension = ".psd";
				UploaderPsd.OnFileUploaded += UploaderPsd_OnFileUploaded;
				UploaderPsd.UploadButton.CSS.Box.Width = "80px";
				UploaderPsd.UploadButton.CSSUpdate();
				list.Add(UploaderPsd);
			}

			EmptyConainer = new OzGPC_Container();
			EmptyConainer.CSS.Box.MinHeight = "100%";
			EmptyConainer.CSSUpdate();
			list.Add(EmptyConainer);
			Add(list);
		}

		/// <summary>
		/// The preview is always updated, but the image link exists only in PSD mode, so the
		/// handler stops after the preview when HrefImage is null.
		/// </summary>
		private void Uploader_OnFileUploaded(object sender, FileUploadEventArgs e)
		{
			Image.Src = e.RelativePath;
			Image.Refresh();
			if (HrefImage == null)
				return;
			HrefImage.Href = e.RelativePath;
			HrefImage.Content = new OzGPC_Label(e.Name);
			HrefImage.Refresh();
		}

		private void UploaderPsd_OnFileUploaded(object sender, FileUploadEventArgs e)
		{
			// PsdPath keeps the upload's Path, while the link uses RelativePath; this handler is
			// only attached in PSD mode, so HrefPsd is set here.
			PsdPath = e.Path;
			HrefPsd.Href = e.RelativePath;
			HrefPsd.Content = new OzGPC_Label(e.Name);
			HrefPsd.Refresh();
		}

		public override void Dispose()
		{
			if (IsDisposed)
				return;

			// IsDisposed is checked again inside the lock, so when two threads call Dispose at
			// once, only one releases the children.
			lock (SYNC)
			{                
				if (IsDisposed)
					return;
				if (Uploader != null)
				{
					Uploader.OnFileUploaded -= Uploader_OnFileUploaded;
					Uploader.Dispose();
					Uploader = null;
				}
				if (UploaderPsd != null)
				{
					UploaderPsd.OnFileUploaded -= UploaderPsd_OnFileUploaded;
					UploaderPsd.Dispose();
					UploaderPsd = null;
				}
				if (Image != null)
				{
					Image.Dispose();
					Image = null;
				}
				if (HrefImage != null)
				{
					HrefImage.Dispose();
					HrefImage = null;
				}
				if (HrefPsd != null)
				{
					HrefPsd.Dispose();
					HrefPsd = null;
				}
				if (EmptyConainer != null)
				{
					EmptyConainer.Dispose();
					EmptyConainer = null;
				}
				base.Dispose();
			}
		}
	}
}
