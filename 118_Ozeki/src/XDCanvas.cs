/*
 * Plain data holder for zoom factor, offset, width and height.
 */
namespace Ozeki;
public class XDCanvas
{
  public double ZoomFactor;

  public XDPoint Offset;

  public double Width;

  public double Height;
}
