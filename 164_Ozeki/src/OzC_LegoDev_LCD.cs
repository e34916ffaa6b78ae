/*
 * Turns text commands into EV3 LCD drawing bytecodes and sends them through the Lego protocol of
 * the device manager. In passes each message along a fixed chain: uploaded-file system messages,
 * then draw commands, then emoji, then image file paths, then the help and system handlers, and
 * finally the base class. Each text parser splits the command, checks the numbers and the color
 * word, and calls a typed overload. That overload joins an opcode constant, a packed color byte
 * and packed 2-byte values. Emoji and images become a 1-bit bitmap queued with EnqueueRequestLCD.
 * The LegoLCD event handler is attached when a device manager is set and detached on disposal.
 */
namespace Ozeki
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;

    /// <summary>
    /// Lego brick LCD device for Ozeki.
    /// </summary>
    [DataContract(Name = nameof(OzC_LegoDev_LCD), Namespace = "Ozeki")]
    [OzA_NiceTypeName("LCD")]
    [OzA_Icon
        ( "EV3_Brick_TypeIcon.svg"
        , Mini16x16 = "EV3_Brick.svg" )]
    [OzA_FormHeader(DescriptionLabel = "Configure your Lego LCD.")]
    [OzA_Description(
        "Draw text or shapes on the EV3 LCD display, on you may also send Emojis and Images files to upload and show on the brick display.")]
    public class OzC_LegoDev_LCD : OzC_LegoDev, IOzLegoLCD
    {

        /// <summary>
        /// Resolves the protocol on every read. It yields null when no device manager is set or
        /// when its protocol is not the Lego queue type, so every caller null-checks the result.
        /// </summary>
        private OzProtocolWithQ_DeviceManager_Lego LegoProtocol
        {
            get
            {
                if (DeviceManager == null)
                {
                    return null;
                }
                return DeviceManager.Protocol as OzProtocolWithQ_DeviceManager_Lego;
            }
        }

        /// <summary>
        /// Gets the string representation to address an extender/device.
        /// </summary>
        public override string Address => LCDADDRESS;


        /// <summary>
        /// Called on the device manager set.
        /// </summary>
        protected override void CallOnDeviceManagerSet()
        {
            base.CallOnDeviceManagerSet();

            // Detaching before attaching keeps the handler attached at most once to the current
            // protocol when this runs more than once, because removing a handler that is not
            // attached does nothing.
            UnSubscribeLegoPortocol();

            var legoProtocol = LegoProtocol;
            if (legoProtocol != null)
            {
                legoProtocol.LegoLCD += this.LegoProtocol_LegoLCD;
            }
        }

        /// <summary>
        /// Both UI helpers return the shared opcode arrays themselves. ConcatByteArrays copies them
        /// into a new array before they are sent.
        /// </summary>
        private byte[] CleanUI()
        {
            return OzProtocolLego.UIDRAWCLEAN;
        }

        private byte[] UpdateUI()
        {
            return OzProtocolLego.UIDRAWUPDATE;
        }

        /// <summary>
        /// Parses "topline on/off". Any second word other than "on" (case-insensitive) turns the
        /// top line off, and a single-word command yields null, which handleDrawMessage treats as a
        /// rejection.
        /// </summary>
        private byte[] EnableTopLine(string str)
        {
            var parts = str.Split();
            if (parts.Length < 2)
            {
                return null;
            }

            return EnableTopLine(parts[1].Trim().ToLowerInvariant() == "on");
        }

        /// <summary>
        /// The command is the top-line opcode followed by the flag packed as a 1-byte value: 1 for
        /// enabled, 0 for disabled.
        /// </summary>
        private byte[] EnableTopLine(bool enabled)
        {
            var pp = OzProtocolLego.getPackedOutputHexString(enabled ? 1 : 0, 1);
            return CyneTraStrings.ConcatByteArrays(OzProtocolLego.UIDRAWTOPLINE, pp);
        }

        /// <summary>
        /// Only small, medium or large is accepted as the second word. For example, "fontsize
        /// Large" becomes SelectFont(OzLCDFontType.Large), and an unknown size or a missing word
        /// returns null.
        /// </summary>
        private byte[] SelectFont(string str)
        {
            var parts = str.Split();
            if (parts.Length < 2)
            {
                return null;
            }

            switch (parts[1].Trim().ToLowerInvariant())
            {
                case "small":
                    return SelectFont(OzLCDFontType.Small);
                case "medium":
                    return SelectFont(OzLCDFontType.Medium);
                case "large":
                    return SelectFont(OzLCDFontType.Large);
            }

            return null;
        }

        /// <summary>
        /// The enum value is cast to byte and packed as a 1-byte parameter after the select-font
        /// opcode.
        /// </summary>
        private byte[] SelectFont(OzLCDFontType fontType)
        {
            var pc = OzProtocolLego.getPackedOutputHexString((byte)fontType, 1);
            return CyneTraStrings.ConcatByteArrays(OzProtocolLego.UIDRAWSELECTFONT, pc);
        }

        /// <summary>
        /// Expects "draw pixel color x y". Split() splits on every whitespace character without
        /// dropping empties, so doubled spaces create empty parts that move the fields and usually
        /// make TryParse fail, which gives null.
        /// </summary>
        private byte[] DrawPixel(string str)
        {
            var parts = str.Split();
            // draw pixel background 0 0
            if (parts.Length < 5)
            {
                return null;
            }

            // The color is read before the coordinates are parsed but is only checked in the
            // switch below. A bad color therefore still returns null after both numbers parse.
            var colorStr = parts[2].Trim().ToLowerInvariant();
            if (!ushort.TryParse(parts[3], out var x))
            {
                return null;
            }

            if (!ushort.TryParse(parts[4], out var y))
            {
                return null;
            }

            switch (colorStr)
            {
                case "background":
                    return DrawPixel(OzLCDColorType.LCD_COLOR_BACKGROUND, x, y);
                case "foreground":
                    return DrawPixel(OzLCDColorType.LCD_COLOR_FOREGROUND, x, y);
            }

            return null;
        }

        /// <summary>
        /// Layout: pixel opcode, the color as 1 byte, then x and y each packed as 2 bytes in that
        /// order.
        /// </summary>
        private byte[] DrawPixel(OzLCDColorType colorType, ushort x, ushort y)
        {
            var pc = OzProtocolLego.getPackedOutputHexString((byte)colorType, 1);
            var pm = Params(x, y);

            return CyneTraStrings.ConcatByteArrays(OzProtocolLego.UIDRAWPIXEL, pc, pm);
        }

        /// <summary>
        /// Everything from index 5 on is joined back with single spaces, so a path that contains
        /// spaces survives. For example, "draw image foreground 0 0 my file.rgf" gives the path "my
        /// file.rgf".
        /// </summary>
        private byte[] DrawImage(string str)
        {
            var parts = str.Split();
            // EV3 draw image foreground 0 0 inputfile
            if (parts.Length < 6)
            {
                return null;
            }

            var colorStr = parts[2].Trim().ToLowerInvariant();
            if (!ushort.TryParse(parts[3], out var x))
            {
                return null;
            }

            if (!ushort.TryParse(parts[4], out var y))
            {
                return null;
            }

            var path = string.Join(" ", parts, 5, parts.Length - 5);

            switch (colorStr)
            {
                case "background":
                    return DrawImage(OzLCDColorType.LCD_COLOR_BACKGROUND, x, y, path);
                case "foreground":
                    return DrawImage(OzLCDColorType.LCD_COLOR_FOREGROUND, x, y, path);
            }

            return null;
        }

        private byte[] DrawImage(OzLCDColorType colorType, ushort x, ushort y, string devicePath)
        {
            //EV3 draw image background x y inputFile : Use colorType=0 when erasing the file
            //EV3 draw image foreground x y inputFile : Use colorType=1 when drawing the file

            var pc = OzProtocolLego.getPackedOutputHexString((byte)colorType, 1);
            var pm = Params(x, y);
            // The device path goes through the string overload of getPackedOutputHexString with
            // true, the same packing DrawText uses for its text.
            var path = OzProtocolLego.getPackedOutputHexString(devicePath, true);

            return CyneTraStrings.ConcatByteArrays(OzProtocolLego.UIDRAWBMPFILE, pc, pm, path);
        }

        /// <summary>
        /// Packs each value as a 2-byte parameter and appends them in argument order, so Params(10,
        /// 20) gives packed 10 followed by packed 20. With no arguments it returns an empty array.
        /// </summary>
        private byte[] Params(params ushort[] values)
        {
            // variable x y ...
            var pm = new byte[0];
            foreach (var value in values)
            {
                var p = OzProtocolLego.getPackedOutputHexString(value, 2);
                pm = CyneTraStrings.ConcatByteArrays(pm, p);
            }

            return pm;
        }

        /// <summary>
        /// Unlike draw commands, the bitmap is not given DIRECT_COMMAND_REPLY_PREFIX1 or passed to
        /// SendLegoData. It is handed to EnqueueRequestLCD and silently dropped when no Lego
        /// protocol is available.
        /// </summary>
        private void SendEmoji(OzImage image)
        {
            var data = BuildImage(image);

            var legoProtocol = LegoProtocol;
            if (legoProtocol != null)
            {
                legoProtocol.EnqueueRequestLCD(data);
            }
        }

        /// <summary>
        /// Builds a 1-bit bitmap: two header bytes for width and height, each cast to byte, then
        /// rows of ceil(width/8) bytes. For example, a 10x2 image needs (10+7)/8 = 2 bytes per row,
        /// giving 4 data bytes plus 2 header bytes, 6 in total.
        /// </summary>
        private byte[] BuildImage(OzImage image)
        {
            var widthLCD = image.Width;
            var heightLCD = image.Height;
            var imageData = new byte[(widthLCD + 7) / 8 * heightLCD + 2];
            imageData[0] = (byte)widthLCD;
            imageData[1] = (byte)heightLCD;

            var byteIndex = 2;
            for (var y = 0; y < heightLCD; y++)
            {
                // Each pass packs the 8 horizontal pixels starting at x into one byte. The last
                // group of a row may cover fewer real pixels.
                for (var x = 0; x < widthLCD; x += 8) // 8 pixels 1 byte
                {
                    var emojiByte = 0;
                    // Walking i from 7 down to 0 while shifting left means pixel x+7 ends up in
                    // bit 7 and pixel x in bit 0, so the leftmost pixel of each group is the least
                    // significant bit.
                    for (var i = 7; i >= 0; i--)
                    {
                        emojiByte <<= 1;
                        var pixelX = x + i;
                        // Positions past the right edge still get shifted but receive no bit, so
                        // padding bits are always 0.
                        if (pixelX < widthLCD) // Make sure we don't go beyond the right side of image
                        {
                            var bit = PixelToBinary(image.GetPixel(pixelX, y));
                            emojiByte |= bit;
                        }
                    }

                    imageData[byteIndex++] = (byte)emojiByte;
                }
            }

            return imageData;
        }

        /// <summary>
        /// Gray values below this threshold become set bits, and values at or above it become clear
        /// bits.
        /// </summary>
        private const int grayThreshold = 165;

        private byte PixelToBinary(OzColor color)
        {
            var r = color.R;
            var g = color.G;
            var b = color.B;
            // Weighted luminance, truncated to int. White (255,255,255) gives 255 and maps to 0,
            // black gives 0 and maps to 1, and mid gray (128,128,128) gives 128 and maps to 1.
            int gray = (int)(r * 0.3 + g * 0.59 + b * 0.11);

            // Gray scale threshold
            return gray < grayThreshold ? (byte)1 : (byte)0;
        }

        /// <summary>
        /// Reacts to the protocol's LegoLCD event by sending three prefixed commands in sequence:
        /// hide the top line, draw the image file at 0,0 in foreground, and finally update, which
        /// is the same update command offered to users.
        /// </summary>
        private void LegoProtocol_LegoLCD(object sender, EventArgs e)
        {
            var disableTopLine = EnableTopLine(false);
            var disableTopLine2 = CyneTraStrings.ConcatByteArrays(OzProtocolLego.DIRECT_COMMAND_REPLY_PREFIX1, disableTopLine);
            SendLegoData(disableTopLine2, null);

            // Goes through the text parser with a fixed command, so the path after "0 0" reaches
            // DrawImage(string) as parts 5 onward.
            var drawFish = DrawImage("draw image foreground 0 0 ../prjs/Ozeki/OzEmoji.rgf");
            var drawFish2 = CyneTraStrings.ConcatByteArrays(OzProtocolLego.DIRECT_COMMAND_REPLY_PREFIX1, drawFish);
            SendLegoData(drawFish2, null);

            var ui = UpdateUI();
            var immediateResponse = CyneTraStrings.ConcatByteArrays(OzProtocolLego.DIRECT_COMMAND_REPLY_PREFIX1, ui);
            SendLegoData(immediateResponse, null);
        }

        /// <summary>
        /// Expects "draw line color x0 y0 x1 y1", seven parts in total. Each coordinate must parse
        /// as ushort (0 to 65535), so negative or non-numeric values make the method return null.
        /// </summary>
        private byte[] DrawLine(string str)
        {
            var parts = str.Split();
            // draw line background 0 0 10 10
            if (parts.Length < 7)
            {
                return null;
            }

            var colorStr = parts[2].Trim().ToLowerInvariant();
            if (!ushort.TryParse(parts[3], out var x0))
            {
                return null;
            }

            if (!ushort.TryParse(parts[4], out var y0))
            {
                return null;
            }

            if (!ushort.TryParse(parts[5], out var x1))
            {
                return null;
            }

            if (!ushort.TryParse(parts[6], out var y1))
            {
                return null;
            }

            switch (colorStr)
            {
                case "background":
                    return DrawLine(OzLCDColorType.LCD_COLOR_BACKGROUND, x0, y0, x1, y1);
                case "foreground":
                    return DrawLine(OzLCDColorType.LCD_COLOR_FOREGROUND, x0, y0, x1, y1);
            }

            return null;
        }

        /// <summary>
        /// Layout: line opcode, the 1-byte color, then x0, y0, x1 and y1 as 2-byte values.
        /// </summary>
        private byte[] DrawLine(OzLCDColorType colorType, ushort x0, ushort y0, ushort x1, ushort y1)
        {
            var pc = OzProtocolLego.getPackedOutputHexString((byte)colorType, 1);
            var pm = Params(x0, y0, x1, y1);

            return CyneTraStrings.ConcatByteArrays(OzProtocolLego.UIDRAWLINE, pc, pm);
        }

        /// <summary>
        /// Expects eight parts. The last word only matters when it equals "filled"
        /// (case-insensitive); any other word such as "empty" still passes and draws an outline.
        /// </summary>
        private byte[] DrawRectangle(string str)
        {
            var parts = str.Split();
            // EV3 draw rectangle color x0 y0 width height fill
            if (parts.Length < 8)
            {
                return null;
            }

            var colorStr = parts[2].Trim().ToLowerInvariant();
            if (!ushort.TryParse(parts[3], out var x0))
            {
                return null;
            }

            if (!ushort.TryParse(parts[4], out var y0))
            {
                return null;
            }

            if (!ushort.TryParse(parts[5], out var width))
            {
                return null;
            }

            if (!ushort.TryParse(parts[6], out var height))
            {
                return null;
            }

            var filled = parts[7].Trim().ToLowerInvariant() == "filled";

            switch (colorStr)
            {
                case "background":
                    return DrawRectangle(OzLCDColorType.LCD_COLOR_BACKGROUND, x0, y0, width, height, filled);
                case "foreground":
                    return DrawRectangle(OzLCDColorType.LCD_COLOR_FOREGROUND, x0, y0, width, height, filled);
            }

            return null;
        }

        /// <summary>
        /// The fill flag chooses between two opcodes rather than adding a parameter, so both
        /// variants share the same color, x, y, width and height layout.
        /// </summary>
        private byte[] DrawRectangle(OzLCDColorType colorType, ushort x, ushort y, ushort width, ushort height,
            bool filled)
        {
            // EV3 draw rectangle color x y width height fill
            var pipe = filled ? OzProtocolLego.UIDRAWFILLRECT : OzProtocolLego.UIDRAWRECT;
            var pc = OzProtocolLego.getPackedOutputHexString((byte)colorType, 1);
            var pm = Params(x, y, width, height);

            return CyneTraStrings.ConcatByteArrays(pipe, pc, pm);
        }

        /// <summary>
        /// Expects seven parts: color, center x, center y, radius and a fill word, for example
        /// "draw circle foreground 100 70 20 filled".
        /// </summary>
        private byte[] DrawCircle(string str)
        {
            var parts = str.Split();
            // EV3 draw circle color x0 y0 radius fill
            if (parts.Length < 7)
            {
                return null;
            }

            var colorStr = parts[2].Trim().ToLowerInvariant();
            if (!ushort.TryParse(parts[3], out var x0))
            {
                return null;
            }

            if (!ushort.TryParse(parts[4], out var y0))
            {
                return null;
            }

            if (!ushort.TryParse(parts[5], out var radius))
            {
                return null;
            }

            var filled = parts[6].Trim().ToLowerInvariant() == "filled";

            switch (colorStr)
            {
                case "background":
                    return DrawCircle(OzLCDColorType.LCD_COLOR_BACKGROUND, x0, y0, radius, filled);
                case "foreground":
                    return DrawCircle(OzLCDColorType.LCD_COLOR_FOREGROUND, x0, y0, radius, filled);
            }

            return null;
        }

        /// <summary>
        /// As with rectangles, filled selects the fill-circle opcode. The parameters are the 1-byte
        /// color followed by x, y and radius as 2-byte values.
        /// </summary>
        private byte[] DrawCircle(OzLCDColorType colorType, ushort x, ushort y, ushort radius, bool filled)
        {
            // EV3 draw circle color x0 y0 radius fill
            var pipe = filled ? OzProtocolLego.UIDRAWFILLCIRCLE : OzProtocolLego.UIDRAWCIRCLE;
            var pc = OzProtocolLego.getPackedOutputHexString((byte)colorType, 1);
            var pm = Params(x, y, radius);

            return CyneTraStrings.ConcatByteArrays(pipe, pc, pm);
        }

        /// <summary>
        /// "draw invers rectangle" takes up three words, so the numbers start at index 3 and there
        /// is no color field. For example, "draw invers rectangle 0 0 50 70" gives x=0, y=0,
        /// width=50, height=70.
        /// </summary>
        private byte[] DrawInverseRectangle(string str)
        {
            var parts = str.Split();
            // draw invers rectangle 0 0 50 70 
            if (parts.Length < 7)
            {
                return null;
            }

            if (!ushort.TryParse(parts[3], out var x0))
            {
                return null;
            }

            if (!ushort.TryParse(parts[4], out var y0))
            {
                return null;
            }

            if (!ushort.TryParse(parts[5], out var width))
            {
                return null;
            }

            if (!ushort.TryParse(parts[6], out var height))
            {
                return null;
            }

            return DrawInverseRectangle(x0, y0, width, height);
        }

        /// <summary>
        /// The only draw command without a color byte: the opcode is followed directly by the four
        /// 2-byte values.
        /// </summary>
        private byte[] DrawInverseRectangle(ushort x, ushort y, ushort width, ushort height)
        {
            // EV3 draw invers rectangle x y width height
            var pm = Params(x, y, width, height);

            return CyneTraStrings.ConcatByteArrays(OzProtocolLego.UIDRAWINVERSERECT, pm);
        }

        /// <summary>
        /// With the three-word keyword, every field sits one index later than in the plain line
        /// command. Parts 3 to 9 are color, x0, y0, x1, y1, on length and off length, ten parts in
        /// total.
        /// </summary>
        private byte[] DrawDottedLine(string str)
        {
            var parts = str.Split();
            // EV3 draw dotted line color x0 y0 x1 y1 on off
            if (parts.Length < 10)
            {
                return null;
            }

            var colorStr = parts[3].Trim().ToLowerInvariant();
            if (!ushort.TryParse(parts[4], out var x0))
            {
                return null;
            }

            if (!ushort.TryParse(parts[5], out var y0))
            {
                return null;
            }

            if (!ushort.TryParse(parts[6], out var x1))
            {
                return null;
            }

            if (!ushort.TryParse(parts[7], out var y1))
            {
                return null;
            }

            if (!ushort.TryParse(parts[8], out var onPixels))
            {
                return null;
            }

            if (!ushort.TryParse(parts[9], out var offPixels))
            {
                return null;
            }

            switch (colorStr)
            {
                case "background":
                    return DrawDottedLine(OzLCDColorType.LCD_COLOR_BACKGROUND, x0, y0, x1, y1, onPixels, offPixels);
                case "foreground":
                    return DrawDottedLine(OzLCDColorType.LCD_COLOR_FOREGROUND, x0, y0, x1, y1, onPixels, offPixels);
            }

            return null;
        }

        /// <summary>
        /// The on and off pixel counts are packed as 2-byte values after the end point, six values
        /// in total.
        /// </summary>
        private byte[] DrawDottedLine(OzLCDColorType colorType, ushort x0, ushort y0, ushort x1, ushort y1,
            ushort onPixels, ushort offPixels)
        {
            // EV3 draw dotted line color x0 y0 x1 y1 on off
            var pc = OzProtocolLego.getPackedOutputHexString((byte)colorType, 1);
            var pm = Params(x0, y0, x1, y1, onPixels, offPixels);

            return CyneTraStrings.ConcatByteArrays(OzProtocolLego.UIDRAWDOTLINE, pc, pm);
        }

        /// <summary>
        /// Also a three-word keyword: the color is at index 3 and y0 and y1 at 4 and 5, for example
        /// "draw fill window background 0 24".
        /// </summary>
        private byte[] DrawFillWindow(string str)
        {
            var parts = str.Split();
            // draw fill window background 0 24
            if (parts.Length < 6)
            {
                return null;
            }

            var colorStr = parts[3].Trim().ToLowerInvariant();
            if (!ushort.TryParse(parts[4], out var y0))
            {
                return null;
            }

            if (!ushort.TryParse(parts[5], out var y1))
            {
                return null;
            }

            switch (colorStr)
            {
                case "background":
                    return DrawFillWindow(OzLCDColorType.LCD_COLOR_BACKGROUND, y0, y1);
                case "foreground":
                    return DrawFillWindow(OzLCDColorType.LCD_COLOR_FOREGROUND, y0, y1);
            }

            return null;
        }

        /// <summary>
        /// Only two row bounds are packed after the color. No x values are taken.
        /// </summary>
        private byte[] DrawFillWindow(OzLCDColorType colorType, ushort y0, ushort y1)
        {
            // EV3 draw fill window color y0 y1
            var pc = OzProtocolLego.getPackedOutputHexString((byte)colorType, 1);
            var pm = Params(y0, y1);

            return CyneTraStrings.ConcatByteArrays(OzProtocolLego.UIDRAWFILLWINDOW, pc, pm);
        }

        /// <summary>
        /// As with image paths, the text is rebuilt from part 5 onward with single spaces, so "draw
        /// text foreground 20 40 Hello world" draws "Hello world".
        /// </summary>
        private byte[] DrawText(string str)
        {
            var parts = str.Split();
            // EV3 draw text color x0 y0 textstring
            if (parts.Length < 6)
            {
                return null;
            }

            var colorStr = parts[2].Trim().ToLowerInvariant();
            if (!ushort.TryParse(parts[3], out var x))
            {
                return null;
            }

            if (!ushort.TryParse(parts[4], out var y))
            {
                return null;
            }

            var text = string.Join(" ", parts, 5, parts.Length - 5);

            switch (colorStr)
            {
                case "background":
                    return DrawText(OzLCDColorType.LCD_COLOR_BACKGROUND, x, y, text);
                case "foreground":
                    return DrawText(OzLCDColorType.LCD_COLOR_FOREGROUND, x, y, text);
            }

            return null;
        }

        /// <summary>
        /// Layout: text opcode, the 1-byte color, x and y as 2-byte values, then the packed string.
        /// </summary>
        private byte[] DrawText(OzLCDColorType colorType, ushort x, ushort y, string text)
        {
            var pc = OzProtocolLego.getPackedOutputHexString((byte)colorType, 1);
            var pm = Params(x, y);
            var pstr = OzProtocolLego.getPackedOutputHexString(text, true);

            return CyneTraStrings.ConcatByteArrays(OzProtocolLego.UIDRAWTEXT, pc, pm, pstr);
        }

        /// <summary>
        /// Handles messages from the QManager, (the messages which are put into the QManager). 
        /// </summary>
        /// <param name="task">The OzMessageDeliveryTask to check.</param>
        /// <returns>OzProcResult: OzProcResult.OK or OzProcResult.Rejected.</returns>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            // Uploaded-file system messages are tried first, because the next check rejects every
            // other system message before the text handlers run.
            if (handleFileMessage(task.Message) == OzProcResult.OK)
            {
                return OzProcResult.OK;
            }

            if (task.Message.IsSystemMessage())
            {
                return OzProcResult.Rejected;
            }

            // Trimming here lets the handlers below compare the whole text exactly, such as an
            // emoji name or a file path, without stray edge whitespace.
            var text = task.Message.Text.Trim();

            if (handleDrawMessage(text) == OzProcResult.OK)
            {
                return OzProcResult.OK;
            }

            // Emoji are tried only after draw commands are rejected. A text that matches both is
            // therefore treated as a draw command.
            if (handleEmojiMessage(text) == OzProcResult.OK)
            {
                return OzProcResult.OK;
            }

            if (handleFilePath(text) == OzProcResult.OK)
            {
                return OzProcResult.OK;
            }

            if (OzMH_Help.In(this, text, task.Message) == OzProcResult.OK)
            {
                return OzProcResult.OK;
            }

            if (OzMH_SystemMessages.In(this, text, task.Message) == OzProcResult.OK)
            {
                return OzProcResult.OK;
            }

            // Anything that none of the handlers accepted is passed to the base device.
            return base.In(task);
        }

        /// <summary>
        /// Parses the first word (and, for draw, the second and third words) and builds command
        /// bytes. Any null result, whether from an unknown keyword, a wrong part count, a bad
        /// number or a bad color, becomes Rejected, so later handlers still get a chance at the
        /// text.
        /// </summary>
        private OzProcResult handleDrawMessage(string message)
        {
            byte[] data = null;
            // Empty entries are dropped here, so keyword detection tolerates doubled spaces,
            // whereas the per-command parsers receive the raw message and split it again without
            // dropping empties.
            var words = message.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return OzProcResult.Rejected;
            }

            var first = words[0].Trim().ToLowerInvariant();
            switch (first)
            {
                case "clean":
                    data = CleanUI();
                    break;
                case "update":
                    data = UpdateUI();
                    break;
                case "topline":
                    data = EnableTopLine(message);
                    break;
                case "fontsize":
                    data = SelectFont(message);
                    break;
                case "draw":
                    if (words.Length < 2)
                    {
                        // wrong use of draw
                        break;
                    }

                    // The comparison is on the first two words joined by one space, so the keyword
                    // match ignores extra spacing between them.
                    var second = (words[0] + " " + words[1]).ToLowerInvariant();
                    switch (second)
                    {
                        case "draw pixel":
                            data = DrawPixel(message);
                            break;
                        case "draw line":
                            data = DrawLine(message);
                            break;
                        case "draw rectangle":
                            data = DrawRectangle(message);
                            break;
                        case "draw circle":
                            data = DrawCircle(message);
                            break;
                        case "draw text":
                            data = DrawText(message);
                            break;
                        case "draw image":
                            data = DrawImage(message);
                            break;
                    }

                    // The three-word keywords are checked after the two-word ones and override
                    // data when they match. Their first two words, such as "draw dotted", match no
                    // two-word case, so the two lookups never compete for one command.
                    if (words.Length >= 3)
                    {
                        second = (words[0] + " " + words[1] + " " + words[2]).ToLowerInvariant();
                        switch (second)
                        {
                            case "draw invers rectangle":
                                data = DrawInverseRectangle(message);
                                break;
                            case "draw dotted line":
                                data = DrawDottedLine(message);
                                break;
                            case "draw fill window":
                                data = DrawFillWindow(message);
                                break;
                        }
                    }

                    break;
                default:
                    return OzProcResult.Rejected;
            }

            // A "draw" with no recognized keyword also ends here, because data stays null after
            // both switches.
            if (data == null)
            {
                return OzProcResult.Rejected;
            }

            OzLogger.Log(LogSource, LogLevel.Info, $"Setting LCD to {message}");
            // Every draw command gets the direct-command prefix before it is sent, the same prefix
            // the LegoLCD event handler uses.
            var data2 = CyneTraStrings.ConcatByteArrays(OzProtocolLego.DIRECT_COMMAND_REPLY_PREFIX1, data);
            SendLegoData(data2, null);

            return OzProcResult.OK;
        }

        /// <summary>
        /// Accepts either a text-only emoji string or an emoji name, which is looked up by exact
        /// Name in OzEmojiManager and converted to its Unicode string. An unknown name is rejected
        /// so that file-path handling can try the text next.
        /// </summary>
        private OzProcResult handleEmojiMessage(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return OzProcResult.Rejected;
            }

            if (OzLegoImageFactory.Instance == null)
            {
                return OzProcResult.Rejected;
            }

            if (!OzEmoji.IsTextOnlyEmoji(text))
            {
                var emoji = OzEmojiManager.Instance.FirstOrDefault(x => x.Name == text);
                if (emoji == null)
                {
                    return OzProcResult.Rejected;
                }

                text = OzEmoji.GetEmojiByUnicode(emoji.Unicode);
            }

            string emojiText;
            // Keeping up to two UTF-16 characters covers an emoji stored as a surrogate pair.
            // Anything after the first two characters is ignored, and a one-character text is used
            // as is.
            if (text.Length > 1)
            {
                emojiText = text.Substring(0, 2);
            }
            else
            {
                emojiText = text.Substring(0, 1);
            }

            // A null image from the factory means the emoji could not be rendered, so the message
            // is rejected instead of sending an empty bitmap.
            var img = OzLegoImageFactory.Instance.CreateImageFromEmoji(emojiText);
            if (img == null)
            {
                return OzProcResult.Rejected;
            }

            SendEmoji(img);

            return OzProcResult.OK;
        }

        /// <summary>
        /// Succeeds only for an existing local file whose extension maps to a MIME type starting
        /// with "image". For example, a .png file passes, while a .txt file or a missing path is
        /// rejected.
        /// </summary>
        private OzProcResult handleFilePath(string text)
        {
            if (string.IsNullOrEmpty(text) || !File.Exists(text))
            {
                return OzProcResult.Rejected;
            }

            if (OzLegoImageFactory.Instance == null)
            {
                return OzProcResult.Rejected;
            }

            // The decision rests only on the file extension; the file contents are not inspected
            // before CreateImageFromPath runs.
            var mimeType = OzHTTPContentType.GetMimeType(Path.GetExtension(text));
            if (!mimeType.StartsWith("image"))
            {
                return OzProcResult.Rejected;
            }

            var img = OzLegoImageFactory.Instance.CreateImageFromPath(text);
            if (img == null)
            {
                return OzProcResult.Rejected;
            }

            SendEmoji(img);

            return OzProcResult.OK;
        }

        /// <summary>
        /// Handles FILE_MESSAGE system commands. Both CONVID and CONTENT must be present; they name
        /// a conversation folder and a file under the uploads directory, which is then displayed
        /// like a typed file path.
        /// </summary>
        private OzProcResult handleFileMessage(OzMessage msg)
        {
            if (!msg.IsSystemMessage())
            {
                return OzProcResult.Rejected;
            }

            var sysMsg = OzMessageSystem.Decode(msg);
            if (sysMsg == null || sysMsg.Command != "FILE_MESSAGE")
            {
                return OzProcResult.Rejected;
            }

            // Check required parameters
            if (!sysMsg.Params.ContainsKey("CONVID") || !sysMsg.Params.ContainsKey("CONTENT"))
            {
                return OzProcResult.Rejected;
            }

            var convId = sysMsg.Params["CONVID"];
            var filename = sysMsg.Params["CONTENT"];
            // For example, CONVID "42" and CONTENT "pic.png" resolve to
            // ConversationUploadsDir/42/pic.png, which must then pass the existence and MIME
            // checks in handleFilePath.
            var fullPath = Path.Combine(OzConversation.ConversationUploadsDir, convId, filename);

            return handleFilePath(fullPath);
        }

        /// <summary>
        /// Appends the LCD command syntax to the base help text. Each example line matches the part
        /// counts that the corresponding parser requires.
        /// </summary>
        public override string GetHelpMsg()
        {
            var stringBuilder = new StringBuilder(base.GetHelpMsg());
            stringBuilder.AppendLine("***************************************");
            stringBuilder.AppendLine("   Lego brick LCD");
            stringBuilder.AppendLine("***************************************");
            stringBuilder.AppendLine("clean - Clean the LCD");
            stringBuilder.AppendLine("update - Update the LCD");
            stringBuilder.AppendLine("topline on/off");
            stringBuilder.AppendLine("fontsize large/medium/small");
            stringBuilder.AppendLine("draw pixel background/foreground 0 0");
            stringBuilder.AppendLine("draw line background/foreground 0 0 10 10");
            stringBuilder.AppendLine("draw rectangle background/foreground 70 70 20 20 filled");
            stringBuilder.AppendLine("draw circle background/foreground 100 70 20 filled");
            stringBuilder.AppendLine("draw text background/foreground 20 40 TEXT");
            stringBuilder.AppendLine("draw image background/foreground 0 0 legopath");
            stringBuilder.AppendLine("draw invers rectangle 0 0 50 70");
            stringBuilder.AppendLine("draw dotted line background/foreground 10 0 10 100 5 5");
            stringBuilder.AppendLine("draw fill window background/foreground 0 24");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Called on destruction. For disposing managed resources.
        /// </summary>
        protected override void SafeDispose()
        {
            // Detaching before base disposal reads LegoProtocol before the base cleanup runs, so
            // the protocol stops calling this device's handler.
            UnSubscribeLegoPortocol();

            base.SafeDispose();
        }

        /// <summary>
        /// Removes the LegoLCD handler from whichever protocol LegoProtocol currently resolves to.
        /// It does nothing when there is none.
        /// </summary>
        private void UnSubscribeLegoPortocol()
        {
            var legoProtocol = LegoProtocol;
            if (legoProtocol != null)
            {
                legoProtocol.LegoLCD -= this.LegoProtocol_LegoLCD;
            }
        }

        //Device ADDRESS
        public const string LCDADDRESS = "LEGO__LCD";
        /// <summary>
        /// A draw-image prefix with foreground color at 0,0. A path must be appended to reach the
        /// six parts that DrawImage(string) requires.
        /// </summary>
        private const string LCDDRAWIMAGE = "draw image foreground 0 0";
    }
}
