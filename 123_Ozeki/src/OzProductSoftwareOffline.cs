/*
 * A persisted list entry for an uploaded offline package. It copies the display fields from a part
 * read from the package and keeps the path of the file that part came from. The path is serialized
 * with the entry, feeds the install-button column, and the file is deleted from disk when the
 * entry is disposed.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("Software", ShortName = "Software", Plural = "Software")]
	[OzA_Icon("OzIcon_postal_service/033-forklift.svg")]
	[DataContract(Name = "OzProductSoftwareOffline", Namespace = "Ozeki")]
	[OzA_Description("On this page you can upload .OZP files (or .ZIP files containing .OZP files) to install packages manually.")]
	public class OzProductSoftwareOffline : OzManagedItemWithName
	{
		[DataMember] 
		private string _fullPath;

		public OzProductSoftwareOffline()
		{
			
		}

		public OzProductSoftwareOffline(OzProductSoftware part, string fullPath)
		{
		    _fullPath = fullPath;

			ID = part.ID;
			Name = part.Name;
			Icon = part.Icon;
			// A part without a title falls back to its name, so the Title column shows the name
			// instead of a blank.
			Title = string.IsNullOrEmpty(part.Title) ? part.Name : part.Title;
			InstallActionCount = part.InstallActionCount;
			Dependencies = part.DependencyCountOnPlatform;
			IsProduct = part.IsProduct;
		}

        protected override void SafeDispose()
        {
            base.SafeDispose();

            // Disposing the entry also deletes its package file from disk.
            ZenbeNex.DeleteFile(_fullPath);
        }

        public override string Name { get;  set; }

		[DataMember]
		[OzA_List("Icon", Type = typeof(OzGPC_Image), InitParameters = new object[] { "", "width:32px; height:32px" }, Order = 0)]
		public string Icon { get; set; }

		[DataMember]
		[OzA_List("Title", Order = 1)]
		public string Title { get; set; }

		[DataMember]
		[OzA_List("Actions", Order = 4)]
		public int InstallActionCount { get; set; }

		[DataMember]
		[OzA_List("Dependencies", Order = 5)]
		public int Dependencies { get; set; }

		[DataMember]
		[OzA_List("IsProduct", Label = "Product", Order = 790)]
		[OzA_Order(Direction = OzOrderDirection.Descending)]
		public bool IsProduct { get; set; }


		/// <summary>
		/// This column renders an install button whose constructor takes a package path; the getter
		/// supplies that path.
		/// </summary>
		[OzA_List("ButtonInstall", Type = typeof(OzGPC_Button_ProductSoftwareOfflineInstall), Order = 800)]
		public string ButtonInstall
		{
			get { return _fullPath; }
		}
	}
}
