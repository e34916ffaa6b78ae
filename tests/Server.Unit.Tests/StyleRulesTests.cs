/*
 * Unit tests that pin how styling values become text: a rotation keeps a dot as its decimal
 * separator under a comma-decimal culture, colours always come out as hex, and a resolution picks
 * the candidate nearest in pixel count. The culture test changes the process-wide current culture
 * and restores it afterwards, so later tests run under the original culture.
 */
using System.Globalization;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

public class StyleRulesTests
{
    [Fact]
    public void RotateWritesTransformRuleWithInvariantNumbers()
    {
        // Kept so the finally block can put back the culture that other tests expect.
        var saved = CultureInfo.CurrentCulture;
        try
        {
            // A comma decimal separator must not reach the style text.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var css = new CSSGenerator();
            css.Transform.Rotate(-12.5);
            Assert.Equal("transform: rotate(-12.5deg);", css.ToString());
        }
        finally
        {
            CultureInfo.CurrentCulture = saved;
        }
    }

    [Fact]
    public void AveragedColourIsWrittenAsHex()
    {
        // Red and Blue averaged channel by channel give (255+0)/2 = 127.5 for red and blue, and
        // the expected 7F shows the half is dropped.
        Assert.Equal("#7F007F", OzColor.FormArgbAvg(OzColor.Red, OzColor.Blue).ToHexString());
        // Named colours are written as hex too, never by name.
        Assert.Equal("#FF4500", OzColor.OrangeRed.ToHexString());
    }

    [Fact]
    public void ClosestResolutionIsNearestInPixelCount()
    {
        var source = new OzResolution(1280, 720);
        var small = new OzResolution(640, 480);
        var large = new OzResolution(1920, 1080);
        // Source has 921,600 pixels, small 307,200 (614,400 away), large 2,073,600 (1,152,000
        // away), so small wins.
        Assert.Equal(small, source.GetClosest(large, small));
        // With the candidates swapped, 1,440,000 pixels is 633,600 from large and 1,132,800 from
        // small, so argument order does not decide the result.
        Assert.Equal(large, new OzResolution(1600, 900).GetClosest(small, large));
    }
}
