using System;

namespace Ozeki
{
	/// <summary>
	/// A picture with a row of thumbnails under it; clicking a thumbnail shows its picture in the
	/// large view. The first thumbnail added is shown at the start.
	/// </summary>
	public class OzGPC_ImageSelector : OzGPC_List
	{
		private readonly OzGPC_Image _selected;
		private readonly OzGPC_List _thumbnails;

		/// <param name="width">The largest width of the picture shown, in pixels.</param>
		public OzGPC_ImageSelector( int width )
		{
			_selected = new OzGPC_Image( "", "" );
			_selected.CSS.Box.MaxWidth = width + "px";
			_selected.CSS.Box.Width = "100%";
			_selected.CSSUpdate();

			_thumbnails = new OzGPC_List();
			_thumbnails.Orientation = OzListItemType.Horizontal;

			Add( _selected );
			Add( _thumbnails );
		}

		public void AddThumbnail( OzGPC_Image image, string thumbnailHeight = "60px" )
		{
			image.CSS.Box.Height = thumbnailHeight;
			image.CSSUpdate();
			image.JS.OnClick += Thumbnail_OnClick;

			if( string.IsNullOrEmpty( _selected.Src ) )
			{
				_selected.Src = image.Src;
				_selected.Alt = image.Alt;
			}

			_thumbnails.Add( image );
		}

		private void Thumbnail_OnClick( object sender, OzAjaxUpdateArgs e )
		{
			OzGPC_Image image = sender as OzGPC_Image;
			if( image == null )
			{
				return;
			}

			_selected.Src = image.Src;
			_selected.Alt = image.Alt;
			_selected.Refresh();
		}
	}
}
