/*
 * Attribute describing an icon by name, with color, size, transparency, overlay and extra symbol
 * fields. Only the name constructor applies the defaults: black color, white transparency and a
 * 128 by 128 size.
 */
using System;
namespace Ozeki
{
   [Serializable]
   public class OzA_Icon : Attribute
   {
      public const string DefaultColor = "#000000";
      public const string DefaultTransparent = "#ffffff";
      public const int DefaultSize = 128;
      public string Name;
      
      public string Mini16x16;
      public string CircuitSymbol;
      public string Color;
      public int Width;
      public int Height;
      public string TransparentColor;
      public object[] Overlay;

      public OzA_Icon(string defaultIcon)
      {
         Name             = defaultIcon;
         Overlay          = null;
         Color            = DefaultColor;
         Width            = DefaultSize;
         Height           = DefaultSize;
         TransparentColor = DefaultTransparent;
         Mini16x16        = string.Empty;
         CircuitSymbol    = string.Empty;
      }

      /// <summary>
      /// Leaves every field at its type default: strings null, Width and Height zero.
      /// </summary>
      public OzA_Icon()
      {
      }
   }
}
