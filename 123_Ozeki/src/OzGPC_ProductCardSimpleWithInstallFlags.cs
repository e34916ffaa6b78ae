/*
 * A simple product card that adds at most one icon to its title. It shows a red heart when this
 * exact name-and-version is installed, otherwise an update icon when an earlier version is
 * installed, and nothing when neither holds.
 */
namespace Ozeki
{
	public class OzGPC_ProductCardSimpleWithInstallFlags : OzGPC_ProductCardSimple
	{
		public OzGPC_ProductCardSimpleWithInstallFlags(OzProductInfoOnStoreServer productInfo) : base(productInfo)
		{
		}

		protected override void AppendToTitle(OzGPC_List hList)
		{
			if (OzInstalledManager.Instance.IsInstalled(ProductInfo.NamePlusVersion))
			{
				var image1 = getHeartImage("heart_red.svg");

				hList.Add(image1);

				return;
			}

			if (OzInstalledManager.Instance.IsPreviousVersionInstalled(ProductInfo.NamePlusVersion))
			{
				var image2 = getHeartImage("update_available.svg");

				hList.Add(image2);

				return;
			}
		}

		private OzGPC_Image getHeartImage(string resourceName)
		{
			var image = new OzGPC_Image(resourceName);
			image.AddClass("heart");

			return image;
		}
	}
}
