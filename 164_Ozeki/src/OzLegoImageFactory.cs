/*
 * Base class for the platform image factories that produce images for the brick's 178 by 128 LCD.
 * A subclass installs itself as the shared Instance through SetInstance. CalculateDimensions fits
 * a source image inside the LCD, keeping its aspect ratio and centring it.
 */
using System;
using System.Security.AccessControl;
using Ozeki.Ext.FileManager;
using Ozeki.Ext.HW;

namespace Ozeki
{
    public abstract class OzLegoImageFactory
    {
        protected const Int32 LCD_WIDTH = 178;
        protected const Int32 LCD_HEIGHT = 128;

        public abstract OzImage CreateImageFromEmoji(string emoji);

        public abstract OzImage CreateImageFromPath(string path);

        public static OzLegoImageFactory Instance { get; private set; }

        protected static void SetInstance(OzLegoImageFactory instance)
        {
            Instance = instance;
        }

        /// <summary>
        /// For example, a 100 by 100 image has ratio 1.0, while the LCD has 178/128 = 1.390625. The
        /// LCD is wider, so destWidth is round(1/1.390625*178) = 128 and left is (178-128)/2 = 25.
        /// The height stays 128 with top 0. Equal ratios fill the whole screen.
        /// </summary>
        protected void CalculateDimensions(int width, int height, out int destWidth, out int destHeight, out int top, out int left)
        {
            double inputRatio = width / (double)height;
            double lcdRatio = LCD_WIDTH / (double)LCD_HEIGHT;

            left = 0;
            top = 0;

            destWidth = LCD_WIDTH;
            destHeight = LCD_HEIGHT;
            if (lcdRatio > inputRatio)
            {
                destWidth = (int)Math.Round(inputRatio / lcdRatio * LCD_WIDTH);
                left = Math.Abs(LCD_WIDTH - destWidth) / 2;
            }
            else
            if (lcdRatio < inputRatio)
            {
                destHeight = (int)Math.Round(lcdRatio / inputRatio * LCD_HEIGHT);
                top = Math.Abs(LCD_HEIGHT - destHeight) / 2;
            }
        }
    }
}
