/*
 * Turns either an emoji string or an image file into a 178x128 bitmap, wrapped as an OzImage.
 * TakeOver installs this class as the shared factory instance. Emoji are drawn black on white and
 * roughly centred. Files are scaled into a region chosen by the base class's CalculateDimensions,
 * then converted to gray. Any exception on either path returns null instead of an image.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Ozeki.Ext.HW.Lego;
using Ozeki.Platform.SysDrawing;

namespace Ozeki
{
	public class OzLegoImageFactory_Windows : OzLegoImageFactory
	{
		public static void TakeOver()
		{
			OzLegoImageFactory.SetInstance(new OzLegoImageFactory_Windows());
		}

		public override OzImage CreateImageFromEmoji(string emoji)
		{
			try
			{
				Bitmap bitmap = new Bitmap(178, 128);
				Font font = new Font("Arial", 90, FontStyle.Regular);
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					graphics.Clear(Color.White);
					Size size = TextRenderer.MeasureText(emoji, font);
					// Centres the measured text with a fixed nudge; for a 120x130 measurement, x =
					// (178-120)/2+4 = 33 and y = (128-130)/2-2 = -3, so oversized text is clipped
					// rather than shrunk.
					int x = (178 - size.Width) / 2 + 4;
					int y = (128 - size.Height) / 2 - 2;
					TextRenderer.DrawText(graphics, emoji, font, new Point(x, y), Color.Black, Color.White);
				}
				return OzImageWrapper_SysDrawing.CreateFromDotNetObj(bitmap);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public override OzImage CreateImageFromPath(string path)
		{
			// A missing path returns null before any bitmap is created.
			if (!File.Exists(path))
			{
				return null;
			}
			try
			{
				Bitmap bitmap = new Bitmap(path);
				Bitmap bitmap2 = new Bitmap(178, 128, PixelFormat.Format32bppArgb);
				// The base class supplies the destination rectangle inside the 178x128 canvas; the
				// whole source (rectangle2) is drawn into it, and uncovered areas stay white.
				base.CalculateDimensions(bitmap.Width, bitmap.Height, out var width, out var height, out var y, out var x);
				Rectangle rectangle = new Rectangle(x, y, width, height);
				Rectangle rectangle2 = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
				using (Graphics graphics = Graphics.FromImage(bitmap2))
				{
					graphics.Clear(Color.White);
					graphics.DrawImage(bitmap, rectangle, rectangle2, GraphicsUnit.Pixel);
				}
				bitmap2 = ConvertToGrayScale(bitmap2);
				return OzImageWrapper_SysDrawing.CreateFromDotNetObj(bitmap2);
			}
			catch (Exception)
			{
				return null;
			}
		}

		private Bitmap ConvertToGrayScale(Bitmap image)
		{
			Bitmap bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
			// Each output channel becomes 0.3R + 0.59G + 0.11B with alpha unchanged, so pure red
			// 255 gives about 76 on every channel.
			ColorMatrix newColorMatrix = new ColorMatrix(new float[5][]
			{
				new float[5] { 0.3f, 0.3f, 0.3f, 0f, 0f },
				new float[5] { 0.59f, 0.59f, 0.59f, 0f, 0f },
				new float[5] { 0.11f, 0.11f, 0.11f, 0f, 0f },
				new float[5] { 0f, 0f, 0f, 1f, 0f },
				new float[5] { 0f, 0f, 0f, 0f, 1f }
			});
			ImageAttributes imageAtt = new ImageAttributes();
			imageAtt.SetColorMatrix(newColorMatrix);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				Rectangle destRect = new Rectangle(0, 0, image.Width, image.Height);
				graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAtt);
			}
			return bitmap;
		}
	}
}
