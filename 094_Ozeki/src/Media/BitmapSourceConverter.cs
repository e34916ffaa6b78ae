/*
 * Turns raw 24-bit BGR frames into a WPF bitmap whose pixels live in an anonymous shared memory
 * section, and turns a bitmap back into its pixel bytes. Init stores the frame size and posts
 * CreateMapping to the video dispatcher, so the section exists only after that callback runs;
 * until then ByteArrayToObject returns null. Each conversion copies the bytes into the mapped view
 * and returns the same InteropBitmap instance, which is backed by that memory.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ozeki.Common;

namespace Ozeki.Media
{
	public class BitmapSourceConverter : IByteArrayConverter<BitmapSource>, IDisposable
	{
		private const int INVALID_HANDLE_VALUE = -1;
		private const uint PAGE_READWRITE = 0x04;
		private const uint FILE_MAP_ALL_ACCESS = 0xF001F;

		private int _width;
		private int _height;
		private System.Windows.Media.PixelFormat _format;
		private bool _initialized;
		private IntPtr _map;
		private IntPtr _section;
		private InteropBitmap? _bitmapSource;
		private readonly object _lockObj;

		public BitmapSourceConverter()
		{
			_lockObj = new();
			_initialized = false;
			Init(640, 480);
		}

		public void Init(int width, int height)
		{
			lock (_lockObj)
			{
				_width = width;
				_height = height;
				_format = PixelFormats.Bgr24;
				_initialized = false;

				// The post is asynchronous; _initialized stays false until CreateMapping has built
				// the new section.
				VideoDispatcher.BeginInvoke(_ => { CreateMapping(); });
			}
		}

		public void Dispose()
		{
			ReleaseMapping();
		}

		public BitmapSource? ByteArrayToObject(byte[] array)
		{
			// The copy runs on a task and the caller blocks on Result, so the method returns only
			// after the bytes are in the section.
			var result = Task.Factory.StartNew(() => {
				lock (_lockObj)
				{
					if (!_initialized)
						return null;

					UpdateMemorySection(array);
				}

				return _bitmapSource;
			});

			return result.Result;

		}

		public byte[] GetBytes(BitmapSource obj)
		{
			int height = obj.PixelHeight;
			// Bits per pixel are rounded up to whole bytes and rows carry no padding; for example,
			// Bgr24 at 640 pixels wide gives 3 bytes per pixel and a stride of 1920.
			int stride = obj.PixelWidth * ((obj.Format.BitsPerPixel + 7) / 8);

			byte[] pixels = new byte[height * stride];
			obj.CopyPixels(pixels, stride, 0);

			return pixels;
		}

		private void CreateMapping()
		{
			lock (_lockObj)
			{
				// Re-initialization releases the previous section before a new one of the new size
				// is made.
				if (_map != IntPtr.Zero)
					ReleaseMapping();

				int bytesPerPixel = (_format.BitsPerPixel + 7) / 8;
				int stride = _width * bytesPerPixel;
				// For the default 640 by 480 Bgr24 frame this is 640 * 480 * 24 / 8 = 921600
				// bytes.
				uint size = (uint)(_width * _height * _format.BitsPerPixel / 8);

				_section = VideoInterop.CreateFileMapping(new System.IntPtr(INVALID_HANDLE_VALUE), IntPtr.Zero, PAGE_READWRITE, 0, size, null);
				_map = VideoInterop.MapViewOfFile(_section, FILE_MAP_ALL_ACCESS, 0, 0, size);
				_bitmapSource = Imaging.CreateBitmapSourceFromMemorySection(_section, _width, _height, _format, stride, 0) as InteropBitmap;

				_initialized = true;
			}
		}

		private void ReleaseMapping()
		{
			VideoInterop.UnmapViewOfFile(_map);
			VideoInterop.CloseHandle(_section);
		}

		private void UpdateMemorySection(byte[] array)
		{
			try
			{
				if (_map == IntPtr.Zero)
					return;

				Marshal.Copy(array, 0, _map, array.Length);
			}
			catch (Exception)
			{ }
		}
	}
}
