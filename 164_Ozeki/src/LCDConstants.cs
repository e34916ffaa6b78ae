/*
 * Byte codes for LCD drawing: colour (background or foreground) and font size (small, medium or
 * large).
 */
namespace Ozeki
{
    internal enum OzLCDColorType : byte
    {
        LCD_COLOR_BACKGROUND = 0x00,
        LCD_COLOR_FOREGROUND = 0x01,
    }

    internal enum OzLCDFontType : byte
    {
        Small = 0x00,
        Medium = 0x01,
        Large = 0x02,
    }
}
