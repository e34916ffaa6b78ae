/*
 * Opens a media file through a native reader handle, records the audio and video formats that the
 * native side reports, and then pulls decoded video frames and audio buffers one at a time into
 * managed byte arrays. The constructor creates the handle. The two Get methods run their native
 * calls under a shared lock and return null on any failure, on a missing stream or after disposal.
 * Dispose releases the handle only once. The disposed flag is checked both before and inside the
 * lock, so a disposal that lands between the first check and the lock never reaches the native
 * reader.
 */
namespace Ozeki.Media;

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Ozeki.Common;
using Ozeki;

public class AVReader : IDisposable
{
    private IntPtr instance;
    private readonly object sync;
    private int _disposed;

    public AudioFormat AudioFormat { get; private set; }

    public VideoFormat VideoFormat { get; private set; }

    public AVReader(string filePath)
    {
        sync = new object();

        // A null or empty path skips all native setup, so the instance stays zero and both formats
        // stay null, which makes every Get call return null.
        if (!string.IsNullOrEmpty(filePath))
        {
            if (!File.Exists(filePath))
            {
                throw new MediaException(20017, "File not found. Path: "+filePath);
            }

            var status = NativeAPI.CreateReader(filePath, out instance);
            // The error code tells an unsupported format (20018) apart from any other creation
            // failure (20005).
            if (status != StatusCode.OK)
            {
                if (status == StatusCode.UNSUPPORTED)
                {
                    throw new MediaException(20018, "Unsupported file format.");
                }

                throw new MediaException(20005, "Cannot create reader.");
            }

            // Each stream is optional: a format is set only when the native side reports that
            // stream, and the Get methods treat a null format as meaning there is no such stream.
            if (NativeAPI.GetAudioInfo(instance, out AudioStreamInfo audio_info) == StatusCode.OK)
            {
                AudioFormat = new AudioFormat(audio_info.SampleRate, audio_info.Channels, audio_info.BitsPerSample);
            }

            if (NativeAPI.GetVideoInfo(instance, out VideoStreamInfo video_info) == StatusCode.OK)
            {
                // The advertised video format always uses an unknown video type and 24 bits per
                // pixel RGB, whatever the file holds.
                VideoFormat = new VideoFormat(VideoType.Unknown, video_info.FrameRate, new OzResolution(video_info.Width, video_info.Height), OzPixelFormat.Format24bppRgb);
            }
        }
    }

    ~AVReader()
    {
        Dispose(false);
    }

    public byte[] GetNextVideoData(out double timeStamp)
    {
        timeStamp = 0;

        try
        {
            if (_disposed == 1)
            {
                return null;
            }
            if (VideoFormat == null)
            {
                return null;
            }

            lock (sync)
            {
                // This is checked again under the lock because Dispose may have set the flag after
                // the first check but before this thread got the lock.
                if (_disposed == 1)
                {
                    return null;
                }
                var status = NativeAPI.GetNextVideoData(instance, out VideoPacket pkt);
                if (status != StatusCode.OK)
                {
                    return null;
                }

                // Copies pkt.DataSize bytes from the native packet into a new managed array, and
                // only then takes the timestamp.
                var pixels = new byte[pkt.DataSize];
                Marshal.Copy(pkt.DataPtr, pixels, 0, pkt.DataSize);
                timeStamp = pkt.TimeStamp;

                return pixels;
            }
        }
        catch
        {
            return null;
        }
    }

    public byte[] GetNextAudioData()
    {
        try
        {
            if (_disposed == 1)
            {
                return null;
            }
            if (AudioFormat == null)
            {
                return null;
            }

            lock (sync)
            {
                if (_disposed == 1)
                {
                    return null;
                }
                var status = NativeAPI.GetNextAudioData(instance, out AudioPacket pkt);
                if (status != StatusCode.OK)
                {
                    return null;
                }

                var array = new byte[pkt.DataSize];
                Marshal.Copy(pkt.DataPtr, array, 0, pkt.DataSize);
                
                return array;
            }
        }
        catch
        {
            return null;
        }
    }
    
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // The atomic exchange lets only the first of Dispose and the finalizer release the reader,
        // so the release never runs twice.
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
        {
            return;
        }

        // Taking the lock makes the release wait until any read in progress has finished.
        lock (sync)
        {
            NativeAPI.ReleaseReader(instance);
        }
    }
}
