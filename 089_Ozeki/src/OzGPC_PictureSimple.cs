/*
 * Shows a small clickable icon that opens a preview of a picture. The picture is never added to
 * the list. Its HTML, sized from the file on disk to at most 600 pixels wide, is embedded in the
 * icon's click script, and the component is then disposed.
 */
using Ozeki.Libs.Ozeki;
using System.IO;
using System.Collections.Generic;
using System;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// OzGPC_Picture class
    /// </summary>
    public class OzGPC_PictureSimple : OzGPC_List
    {
        /// <summary>
        /// Resize image size (width, height)
        /// </summary>
        /// <param name="width">Image scaling value</param>
        /// <param name="height">Image scaling value</param>
        /// <param name="maxWidth">Image scaling value</param>
        private int[] Resize(int width, int height, int maxWidth)
        {
            // Scales both sides by maxWidth/width to keep the aspect ratio, truncating toward
            // zero: 1200x800 with maxWidth 600 gives ratio 0.5 and 600x400.
            double ratio = maxWidth / (double)width;
            int newWidth = (int)(width * ratio);
            int newHeight = (int)(height * ratio);

            return new int[] { newWidth, newHeight };
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> headers = base.HeadElements();

            headers.Add(new OzHtmlHead_Script("Input.js"));

            headers.Add(new OzHtmlHead_Script("PictureSimple.js"));

            headers.Add(new OzHtmlHead_CSS("picturealerts.css"));

            return headers;
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        public OzGPC_PictureSimple() : this("default-profile-picture.png")
        {

        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="path"></param>
        public OzGPC_PictureSimple(string path)
        {
            // A null path leaves the list empty, with no icon.
            if (path == null)
            {
                return;
            }

            string textPath = path;

            // Leading slashes are trimmed because Path.Combine returns the second path alone when
            // it is rooted. The combined path only serves to read the dimensions; the image itself
            // uses the relative path.
            string completeImagePath = Path.Combine(ZenbeNex.DataDir, textPath.TrimStart('\\', '/'));

            var showpicture = new OzGPC_Image("SMSWall_show.svg");
            var pic = new OzGPC_Image(textPath);
            pic.CSS.Box.AlignContent = BoxAlignContent.Center;

            this.CSSUpdate();

            showpicture.CSS.Box.Width = "20px";
            showpicture.CSS.Box.Height = "20px";
            showpicture.CSS.Box.MarginTop = "auto";
            showpicture.CSS.Box.MarginBottom = "auto";

            showpicture.CSSUpdate();

            this.Add(showpicture);

            #region Resize
            // If the file can't be read, the picture is rendered without an explicit width or
            // height.
            try
            {
                OzImage img = OzImageWrapper.Instance.CreateImageFromFile(completeImagePath);

                // Narrower images keep their size because maxWidth equals their width and the
                // ratio is 1; wider ones shrink to 600 pixels.
                int[] size = this.Resize(img.Width, img.Height, img.Width < 600 ? img.Width : 600);

                pic.CSS.Box.Width = size[0].ToString() + "px";
                pic.CSS.Box.Height = size[1].ToString() + "px";
            }
            catch(Exception)
            {

            }
            #endregion

            pic.CSSUpdate();

            // Base64 of the UTF-8 HTML contains no quotes, so it can sit inside the single-quoted
            // JavaScript argument.
            var htmlPicture = Convert.ToBase64String(Encoding.UTF8.GetBytes(pic.GetHTML()));

            OzJSFunction isJS = new OzJSFunction("picturepreviewfunction('" + htmlPicture + "')");
            isJS.IsStopPropagation = true;

            showpicture.JS.Script.InitScript(OzScriptType.OnClick);
            showpicture.JS.Script.OnClick.Function = isJS;

            // Only the rendered HTML string is needed, so the picture component is released.
            pic.Dispose();
            pic = null;
        }
    }
}
