/*
 * Pairs a file byte position with a sample position and with sample and byte counts.
 */
namespace Ozeki.Media;

internal class Mp3Index
{
    public long FilePosition { get; set; }

    public int SamplePosition { get; set; }

    public int SampleCount { get; set; }

    public int ByteCount { get; set; }
}
