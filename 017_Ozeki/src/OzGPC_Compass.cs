/*
 * Draws a compass on a canvas and turns it with a CSS rotate transform, with a one-second
 * transition, whenever Angle changes. Compass.js receives the same angle through InitCompass on
 * load.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Ozeki
{
  public class OzGPC_Compass : OzGPC_Canvas
  {
    private OzRotation _angle;

    protected override List<OzHtmlHead> HeadElements()
    {
      return new List<OzHtmlHead>() { new OzHtmlHead_Script("Compass.js") };
    }

    public OzRotation Angle
    {
      get
      {
        return _angle;
      }
      set
      {
        // Setting the same value again does nothing, so no style refresh is triggered.
        if (_angle != null && _angle.Value == value.Value)
          return;

        _angle = value;
        SetAngle( _angle );
      }
    }

    public OzRotation HomeAngle { get; set; }

    public OzGPC_Compass( string size = "200px" )
    {
      HomeAngle = OzRotation.Degrees(0);

      CSS.Box.Width = size;
      CSS.Box.Height = size;
      CSS.Box.MaxHeight = size;
      CSS.Box.MaxWidth = size;
      CSS.BuildCSSFromString("transition: 1s");

      CSSUpdate();

      OnLoad = "InitCompass('" + ID + "', '" + 0 + "');";
    }

    public void SetAngle( OzRotation angle)
    {
      _angle = angle;
      // Example: Angle 30 degrees with HomeAngle 0 becomes -30.00 after the sign flip and is
      // written as rotate(-30.00deg). Invariant culture keeps the decimal point.
      var normalizedAngle = _angle + HomeAngle;
      var correctedAngle = normalizedAngle.ToDegrees() * -1.0;
      var formattedAngle = correctedAngle.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
      OnLoad = "InitCompass('" + ID + "', '" + formattedAngle + "');";
      CSS.Transform.Transform = "rotate(" + formattedAngle + "deg)";
      RefreshStyle();
    }
  }
}
