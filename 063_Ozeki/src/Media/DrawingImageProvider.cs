/*
 * Supplies System.Drawing images from video frames through a BitmapConverter. It reinitializes the
 * converter with each new format's width, height and mapped pixel format, and raises
 * ProviderDisconnected when the sender disconnects.
 */
using System.Drawing;
using Ozeki.Media;

namespace Ozeki.Media;

/// <summary>
/// Image Provider
/// </summary>
public class DrawingImageProvider : ImageProvider<Image> {
    public DrawingImageProvider()
        : base(new BitmapConverter()) {
    }

    public override event EventHandler? ProviderDisconnected;

    private void OnProviderDisconnected() {
        EventHandler? handler = ProviderDisconnected;

        if (handler != null) {
            handler(this, EventArgs.Empty);
        }
    }

    protected override void ReinitConverter(VideoFormat format) {
        // Only a BitmapConverter is reinitialized; any other converter is left as it is.
        if (Converter is not BitmapConverter converter) {
            return;
        }

        converter.Init(format.Width, format.Height, PixelFormatExt.AsDrawingPixelFormat(format.PixelFormat));
    }

    protected override void SenderDisconnected(IVideoSender sender)
    {
        OnProviderDisconnected();
    }
}
