/*
 * Supplies video frames as WPF BitmapSource images through a BitmapSourceConverter, and resizes
 * that converter's shared bitmap when the video format changes; any other converter type is left
 * untouched.
 */
using System;
using System.Windows.Media.Imaging;

namespace Ozeki.Media
{
	public class BitmapSourceProvider : ImageProvider<BitmapSource>
	{
		public BitmapSourceProvider() : base(new BitmapSourceConverter())
		{
		}

		public override event EventHandler? ProviderDisconnected;

		protected override void ReinitConverter(VideoFormat newFormat)
		{
			if (Converter is not BitmapSourceConverter bitmapSourceBridge)
				return;

			bitmapSourceBridge.Init(newFormat.Width, newFormat.Height);
		}
	}
}
