using System;
using System.Linq;

namespace Ozeki.Media
{
	/// <summary>
	/// Fits packed raw images into a fixed Width x Height frame. Larger images are shrunk by
	/// nearest-neighbour sampling, keeping aspect ratio; smaller ones are copied unscaled. Both are
	/// centred. Rows must be tightly packed, with stride = width * bytesPerPixel.
	/// </summary>
	public class BitmapResizer
	{
		private int bytesPerPixel;
		private int initialStride;
		private OzResolution resolution;
		private int resizedWidth;
		private int resizedHeight;
		private byte[] resizedImage;
		private int resizedImageStride;
		private byte[] scaledImageData;
		private int currentWidth;
		private int currentHeight;
		private int currentStride;
		private float currentRatio;
		private int currentWidthOffset;
		private int currentWidthOffsetInByte;
		private int currentHeightOffset;

		public int Width { get; private set; }
		public int Height { get; private set; }


		/// <summary>
		/// BitmapResizer object constructor. Parameters define the maximum width and height of the resized image.
		/// </summary>
		/// <param name="width">Maximum width to resize the image width</param>
		/// <param name="height">Maximum height to resize the image height</param>
		/// <param name="bytesPerPixel">Bytes per pixel (default is 3 which means RGB)</param>
		public BitmapResizer(int width, int height, byte bytesPerPixel = 3)
		{
			this.Width = width;
			this.Height = height;
			this.bytesPerPixel = bytesPerPixel;
			initialStride = width * bytesPerPixel;
			// The returned array may be this internal buffer, so callers must copy it before the
			// next Resize if they keep it.
			scaledImageData = new byte[height * initialStride];
			resolution = new OzResolution(width, height);
		}

		/// <summary>
		/// Resizes the VideoData object stored width this instance.
		/// </summary>
		/// <param name="data">VideoData object to be resized to the maximum width and height of this instance</param>
		/// <returns>Null if the data cannot be resized, VideoData object with the maxium allowed size</returns>
		public VideoData Resize(VideoData data)
		{
			if (data.Format.CodecType != VideoType.Uncompressed)
			{
				return null;
			}
			byte[] resizedData = Resize(data.Data, data.Format.Width, data.Format.Height);
			VideoData resizedVideoData = new VideoData(
				new VideoFormat(VideoType.Uncompressed,
					data.Format.MaxFramerate,
					resolution,
					OzPixelFormat.RGB24),
					resizedData,
					data.Timestamp);
			return resizedVideoData;
		}

		/// <summary>
		/// Resizes the given image (defined as byte array) width given width and height to fit into the maximum image width and
		/// height of this instance and with other image propertis (bytes per pixel) or returns it unchanged if
		/// its size equals the limit.
		/// </summary>
		/// <param name="imageData">Video data in a bytes array</param>
		/// <param name="width">Video data width</param>
		/// <param name="height">Video data height</param>
		/// <returns></returns>
		public byte[] Resize(byte[] imageData, int width, int height)
		{
			// An exact size match returns the input array itself.
			if (this.Height == height && this.Width == width)
			{
				return imageData;
			}
			Init(width, height);
			// A ratio above 1 means the image fits in both dimensions; it is only centred, never
			// enlarged.
			if (currentRatio > 1)
			{
				return AdjustCenter(imageData);
			}
			return ResizeAndAdjustCenter(imageData, width, height);
		}

		private byte[] ResizeAndAdjustCenter(byte[] imageData, int width, int height)
		{
			// Captured first because Init below replaces currentRatio with the ratio of the
			// already resized size.
			float ratio = currentRatio;
			int initialStride = width * bytesPerPixel;
			InitResizedImage(width, height);
			// Re-init with the resized size so AdjustCenter uses its stride and offsets. Example:
			// 1280x720 into 640x480 gives ratio 0.5, a 640x360 image and a 60-row top offset.
			Init(resizedWidth, resizedHeight);
			for (int i = 0; i < resizedHeight; i++)
			{
				// Nearest source row: resized row i reads source row round(i / ratio), so at ratio
				// 0.5 row 3 reads row 6.
				double start = initialStride * Math.Round(i / ratio, 0);
				int startPos = resizedImageStride * i;
				for (int j = 0; j < resizedWidth; j++)
				{
					int startIdx = (int)(start + (Math.Round(j / ratio,0) * bytesPerPixel));
					int startPixel = startPos + j * bytesPerPixel;
					Array.Copy(imageData, startIdx, resizedImage, startPixel, bytesPerPixel);
				}
			}
			return AdjustCenter(resizedImage);
		}

		private void InitResizedImage(int width, int height)
		{
			if (resizedWidth == width &&
				resizedHeight == height)
			{
				return;
			}
			resizedWidth = (int)(width * currentRatio);
			resizedHeight = (int)(height * currentRatio);
			resizedImageStride = resizedWidth * bytesPerPixel;
			resizedImage = new byte[resizedHeight * resizedImageStride];
		}

		private void Init(int width, int height)
		{
			if (currentWidth == width &&
				currentHeight == height)
			{
				return;
			}
			scaledImageData = new byte[Height * initialStride];
			currentHeight = height;
			currentWidth = width;
			currentStride = currentWidth * bytesPerPixel;
			// The smaller ratio keeps both dimensions within the frame.
			float widthRatio = Width / (float)width;
			float heightRatio = Height / (float)height;
			// Halved differences centre the image; integer division leaves any odd pixel on the
			// right or bottom.
			currentWidthOffset = (Width - currentWidth) / 2;
			currentWidthOffsetInByte = currentWidthOffset * bytesPerPixel;
			currentHeightOffset = (Height - currentHeight) / 2;
			currentRatio = Math.Min(widthRatio, heightRatio);
		}

		private byte[] AdjustCenter(byte[] imageData)
		{
			// Copies row by row into the frame at the centring offsets; pixels outside the image
			// are not written.
			for (int h = 0; h < currentHeight; h++)
			{
				Array.Copy(
					imageData,
					(h * currentStride),
					scaledImageData,
					(h + currentHeightOffset) * initialStride + currentWidthOffsetInByte,
					currentStride);
			}
			return scaledImageData;
		}
	}
}
