/*
 * Shows an image at a fixed 60px width with proportional height, using add_image.svg when the path
 * is null or empty.
 */
using System;
namespace Ozeki;

public class OzGPC_ThumbnailImage : OzGPC_Image
{
    public OzGPC_ThumbnailImage(string path) : base(path)
    {
        // The base constructor still receives the empty path, and only afterwards is Src replaced
        // with the placeholder.
        if(String.IsNullOrEmpty(path))
        {
            Src = "add_image.svg";
        }
        CSS.Box.Width = "60px";
        CSS.Box.Height = "auto";
        CSSUpdate();
    }
    public OzGPC_ThumbnailImage(): base("add_image.svg")
    {
        CSS.Box.Width = "60px";
        CSS.Box.Height = "auto";
        CSSUpdate();
    }    
}   
