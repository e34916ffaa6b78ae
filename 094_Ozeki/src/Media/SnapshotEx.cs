using Ozeki.Common;
using Ozeki.Media;
using System.Windows.Media.Imaging;

namespace Ozeki.Media
{
	/// <summary>
	/// Extension method for snapshot.
	/// </summary>
	public static class SnapshotEx
	{
		/// <summary>
		/// Converts a snapshot to an image.
		/// </summary>
		/// <param name="snapshot"></param>
		public static BitmapSource? ToImage(this Snapshot snapshot)
		{
			// A fresh converter posts its mapping creation to the dispatcher, so a snapshot
			// converted immediately can return null.
			using var converter = new BitmapSourceConverter();
			return converter.ByteArrayToObject(snapshot.VideoData.Data);
		}
	}
}
