/*
 * Keeps a cloned copy of a bitmap and produces a rotated and optionally mirrored version of it by
 * chaining WPF TransformedBitmap objects. Setting FlipVertically, FlipHorizontally or RotateAngle
 * only rebuilds the matching transform, and Transform() must be called to produce a new result.
 * GetTransformedBitmap returns whatever the last call produced, or the untouched copy before any
 * call. Rotation is applied first and mirroring second.
 */
using Ozeki.Common;
using System.Windows.Media;
namespace Ozeki.Media
{
	internal class BitmapSourceTransform
	{
		private readonly System.Windows.Media.Imaging.BitmapSource _source;
		private System.Windows.Media.Imaging.TransformedBitmap? _transformedBitmap;

		private bool _flipVertically;
		private bool _flipHorizontally;

		private ScaleTransform? _scaleTransform;
		private double _rotateAngle;
		private RotateTransform? _rotateTransform;

		private readonly object _lockObj;

		public bool FlipVertically
		{
			get
			{
				return _flipVertically;
			}
			set
			{
				_flipVertically = value;
				ResetScaleTransform();
			}
		}

		public bool FlipHorizontally
		{
			get
			{
				return _flipHorizontally;
			}
			set
			{
				_flipHorizontally = value;
				ResetScaleTransform();
			}
		}

		public double RotateAngle
		{
			get
			{
				return _rotateAngle;
			}
			set
			{
				_rotateAngle = value;
				ResetRotateTransform();
			}
		}

		public BitmapSourceTransform(System.Windows.Media.Imaging.BitmapSource source) : this(source, false, false, 0)
		{
		}

		public BitmapSourceTransform(System.Windows.Media.Imaging.BitmapSource source, bool flipX, bool flipY, double rotateAngle)
		{
			_source = source.Clone();
			_flipHorizontally = flipX;
			_flipVertically = flipY;
			_rotateAngle = rotateAngle;
			_lockObj = new();
			ResetScaleTransform();
			ResetRotateTransform();
		}

		private void ResetScaleTransform()
		{
			lock(_lockObj)
			{
				if (_flipVertically == false && _flipHorizontally == false) {
					_scaleTransform = null;
					return;
				}
				// A scale of -1 on an axis mirrors that axis; setting both flips gives a
				// half-turn.
				var dx = _flipHorizontally ? -1 : 1;
				var dy = _flipVertically ? -1 : 1;

				_scaleTransform = new ScaleTransform(dx, dy);
			}
		}
		private void ResetRotateTransform()
		{
			lock (_lockObj)
			{
				// The rotation is created even for an angle of 0, so after Transform()
				// _transformedBitmap is never null, and GetBytes depends on that.
				_rotateTransform = new RotateTransform(_rotateAngle);
			}
		}

		public void Transform()
		{
			lock (_lockObj)
			{
				// Cleared so that each run starts from the original copy instead of stacking on
				// the previous result.
				_transformedBitmap = null;
				PerformTransform(_rotateTransform);
				PerformTransform(_scaleTransform);
			}
		}

		private void PerformTransform(Transform? transform)
		{
			if (transform == null)
				return;

			// Each step takes the previous step's output as its source.
			var source = _transformedBitmap ?? _source;

			_transformedBitmap = new System.Windows.Media.Imaging.TransformedBitmap();
			_transformedBitmap.BeginInit();
			_transformedBitmap.Transform = transform;
			_transformedBitmap.Source = source;
			_transformedBitmap.EndInit();
		}

		public System.Windows.Media.Imaging.BitmapSource GetTransformedBitmap()
		{
			return _transformedBitmap ?? _source;
		}

		public byte[] GetBytes()
		{
			int bytesPerPixel = (_transformedBitmap.Format.BitsPerPixel + 7) / 8;
			int stride = _transformedBitmap.PixelWidth * bytesPerPixel;
			byte[] pixels = new byte[_transformedBitmap.PixelHeight * stride];

			_transformedBitmap.CopyPixels(pixels, stride, 0);

			return pixels;
		}
	}
}
