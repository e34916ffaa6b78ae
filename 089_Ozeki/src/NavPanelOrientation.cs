/*
 * Left or Right placement in a byte, with Left as 0.
 */
namespace Ozeki
{
    public enum NavPanelOrientation : byte
    {
        Left, Right
    }
}
