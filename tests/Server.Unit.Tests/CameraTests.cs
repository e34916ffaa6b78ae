/*
 * Runs the camera device connection against a fake MJPEG camera and checks what comes back out.
 * MjpegCamera serves an endless multipart stream of small JPEGs built by Jpeg, on a loopback port
 * chosen by FreePort. The first test reads the device's frames through the MJPEG request filter,
 * and the second drives a manual recording job with messages. The last two call a job's timer
 * handler and the frame reader directly. Each test adds things to shared singletons (the MJPEG
 * filter, the recording job manager) and takes them out again in finally.
 */
using System.Net;
using System.Net.Sockets;
using Ozeki;
using Ozeki.Camera;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// The camera device connection (073) on an IP camera serving MJPEG over HTTP (a listener on a free
/// port stands in for the camera): the MJPEG stream filter hands its frames to a browser, and a
/// manual recording job of the Camera Recorder (135) writes them to a file between its start and
/// stop messages.
/// </summary>
[Collection("Connection manager")]
public class CameraTests
{
    /// <summary>A JPEG of 64x48 (start of frame segment) whose body carries n.</summary>
    static byte[] Jpeg(int n) =>
        new byte[] { 0xFF, 0xD8, 0xFF, 0xC0, 0x00, 0x11, 0x08, 0x00, 0x30, 0x00, 0x40, 0x03, 0x01, 0x22, 0x00, 0x02, 0x11, 0x01, 0x03, 0x11, 0x01,
            (byte)(n % 200), (byte)(n / 200 % 200), 0x10, 0xFF, 0xD9 };

    /// <summary>
    /// Binding port 0 lets the operating system pick a free loopback port. The listener is stopped
    /// at once so an HttpListener can take the same port.
    /// </summary>
    static int FreePort()
    {
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();
        return port;
    }

    /// <summary>Serves multipart/x-mixed-replace JPEG frames, one each 40 ms, to every request.</summary>
    static HttpListener MjpegCamera(out string url)
    {
        int port = FreePort();
        url = $"http://127.0.0.1:{port}/video.mjpg";
        var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();
        // The accept loop runs until the listener is stopped. GetContextAsync then throws, and the
        // catch ends the loop.
        Task.Run(async () =>
        {
            while (http.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await http.GetContextAsync(); } catch { return; }
                // Each request streams on its own task, so a slow or second client does not hold
                // up accepting the next one.
                _ = Task.Run(async () =>
                {
                    ctx.Response.ContentType = "multipart/x-mixed-replace; boundary=frame";
                    // A write fails once the client goes away or the listener is closed. The empty
                    // catch then just ends this stream.
                    try
                    {
                        // n makes each frame's body differ. For example, n = 201 gives bytes 201 %
                        // 200 = 1 and 201 / 200 % 200 = 1.
                        for (int n = 0; ; n++)
                        {
                            var jpeg = Jpeg(n);
                            // Each part opens with the boundary "frame" and the JPEG's length,
                            // which is 26 for every n.
                            var head = System.Text.Encoding.ASCII.GetBytes($"--frame\r\nContent-Type: image/jpeg\r\nContent-Length: {jpeg.Length}\r\n\r\n");
                            await ctx.Response.OutputStream.WriteAsync(head);
                            await ctx.Response.OutputStream.WriteAsync(jpeg);
                            // The CRLF closes the part before the next boundary.
                            await ctx.Response.OutputStream.WriteAsync(new byte[] { 13, 10 });
                            await ctx.Response.OutputStream.FlushAsync();
                            // One frame each 40 ms is about 25 frames a second.
                            await Task.Delay(40);
                        }
                    }
                    catch { }
                });
            }
        });
        // The caller's using disposes the listener, which stops the accept loop and every
        // streaming task.
        return http;
    }

    [Fact]
    public async Task TheStreamFilterSendsTheCamerasJpegFramesToTheBrowser()
    {
        using var camera = MjpegCamera(out string url);
        var device = new OzC_CameraDevice { Name = "ipcam" };
        device.Config.CameraURL = url;
        new Loader_AvBase().CreateTypes(null);
        AppConnectionTests.RouteThrough(device);
        try
        {
            AppConnectionTests.WaitFor(() => device.DeviceState == CameraState.streaming, 30);
            // The channel is registered under "ipcamtest", the name the request path
            // /mjpeg/ipcamtest$x.jpg uses below.
            OzHttpRequestFilterStatic_MJPEGStream.Instance.Register("ipcamtest", device.VideoChannel);

            int port = FreePort();
            using var web = new HttpListener();
            web.Prefixes.Add($"http://127.0.0.1:{port}/");
            web.Start();
            using var client = new HttpClient();
            // ResponseHeadersRead lets GetAsync finish on the headers, since the body never ends.
            var getting = client.GetAsync($"http://127.0.0.1:{port}/mjpeg/ipcamtest$x.jpg", HttpCompletionOption.ResponseHeadersRead);
            // The test takes the request off its own listener and hands it straight to the filter,
            // which returns true when it handled it.
            Assert.True(OzHttpRequestFilterStatic_MJPEGStream.Instance.ProcessHttpRequest(new OzHttpListenerContextDotNet(await web.GetContextAsync())));
            using var response = await getting;
            Assert.StartsWith("multipart/x-mixed-replace", response.Content.Headers.ContentType.ToString());

            var stream = await response.Content.ReadAsStreamAsync();
            var reader = new MJPEGFrameReader();
            var buffer = new byte[4096];
            var frames = new List<byte[]>();
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
            // Reads go on until two whole frames are cut. If the stream stalls, the token cancels
            // the read after 20 seconds and the test fails.
            while (frames.Count < 2)
                frames.AddRange(reader.Add(buffer, await stream.ReadAsync(buffer, timeout.Token)));
            // Only the first 21 bytes are compared, the part of Jpeg that is the same for every n.
            // So any frame matches, whatever counter it carries.
            Assert.All(frames, f => Assert.Equal(Jpeg(0).Take(21), f.Take(21)));
        }
        finally
        {
            // The channel is unregistered before disconnecting, so the filter keeps no stream of a
            // device that is gone.
            OzHttpRequestFilterStatic_MJPEGStream.Instance.Unregister("ipcamtest", device.VideoChannel);
            device.Disconnect();
        }
    }

    [Fact]
    public void AManualRecordingJobWritesTheFramesBetweenItsStartAndStopMessages()
    {
        using var camera = MjpegCamera(out string url);
        string dir = Directory.CreateTempSubdirectory("recordings").FullName;
        var device = new OzC_CameraDevice { Name = "reccam" };
        device.Config.CameraURL = url;
        var phone = AppConnectionTests.RouteThrough(device);
        var job = new OzRecordingJob_Manual { MessageTextStart = "Start", MessageTextStop = "Stop", Enabled = true, SaveDirectory = dir, MaxFileSize = TimeSpan.FromMinutes(5) };
        OzRecordingJobManager.Instance.Add(job);
        // The job is already in the manager when its device is set.
        job.RecorderDevice = device;
        try
        {
            AppConnectionTests.WaitFor(() => device.DeviceState == CameraState.streaming, 30);
            AppConnectionTests.Send(phone, "start");
            // The file must exceed three frames' worth of bytes, 3 × 26 = 78, before stop is sent.
            // This makes the recording hold at least three frames.
            AppConnectionTests.WaitFor(() => job.IsRecording && Directory.GetFiles(dir).Any(f => new FileInfo(f).Length > 3 * Jpeg(0).Length), 30);
            AppConnectionTests.Send(phone, "stop");
            // The recording's entry for the job appears only after the stop message has ended the
            // recording.
            AppConnectionTests.WaitFor(() => OzVideoRecordingManager.Instance.Select().Query().Any(r => r.RecordingJobID == job.ID), 30);

            var recording = OzVideoRecordingManager.Instance.Select().Query().Single(r => r.RecordingJobID == job.ID);
            // The whole file is passed to the reader as one chunk.
            var frames = new MJPEGFrameReader().Add(File.ReadAllBytes(recording.AbsolutePath), (int)new FileInfo(recording.AbsolutePath).Length);
            Assert.True(frames.Count >= 3);
            Assert.False(job.IsRecording);
        }
        finally
        {
            OzRecordingJobManager.Instance.Remove(job);
            device.Disconnect();
            Directory.Delete(dir, true);
        }
    }

    /// <summary>A camera that reports itself streaming, with no channels.</summary>
    class StreamingCamera : OzC_CameraDevice
    {
        /// <summary>
        /// Overriding DeviceState makes the job see a streaming device without any camera behind
        /// it.
        /// </summary>
        public override CameraState DeviceState => CameraState.streaming;
    }

    /// <summary>
    /// A slice's timer that fires just after the job was stopped (it runs on a thread of its own)
    /// starts no new slice; it used to go on recording while the job showed not recording.
    /// </summary>
    [Fact]
    public void ASliceTimerFiringAfterTheJobStoppedStartsNoNewSlice()
    {
        var job = new OzRecordingJob_Manual { Enabled = true, SaveDirectory = Path.GetTempPath(), MaxFileSize = TimeSpan.FromMinutes(5) };
        OzRecordingJobManager.Instance.Add(job);
        job.RecorderDevice = new StreamingCamera { Name = "stoppedcam" };
        try
        {
            // The private timer handler is called directly, as if a slice's timer fired, on a job
            // that was never started.
            typeof(OzRecordingJob).GetMethod("Task_OnTimerElapsed", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(job, new object[] { new OzRecordingTask(), EventArgs.Empty });

            Assert.False(job.IsRecording);
            Assert.Empty(job.ActiveRecordings.Select().Query());
        }
        finally
        {
            OzRecordingJobManager.Instance.Remove(job);
        }
    }

    /// <summary>Frames are cut at the JPEG markers, also when a read ends inside a frame or a part header.</summary>
    [Fact]
    public void TheMjpegReaderCutsFramesAtTheJpegMarkersAcrossReads()
    {
        // The part header has no Content-Length, so the reader can find frames only by the JPEG
        // start and end markers. It is 33 bytes long.
        var part = System.Text.Encoding.ASCII.GetBytes("--b\r\nContent-Type: image/jpeg\r\n\r\n");
        // The stream ends with only the first 10 bytes of a third JPEG. That frame is incomplete
        // and must not be returned.
        var stream = part.Concat(Jpeg(1)).Concat(part).Concat(Jpeg(2)).Concat(part).Concat(Jpeg(3).Take(10)).ToArray();
        var reader = new MJPEGFrameReader();
        var frames = new List<byte[]>();
        // The stream is 33 + 26 + 33 + 26 + 33 + 10 = 161 bytes, read as 23 chunks of 7. The first
        // JPEG starts at byte 33, the sixth byte of the fifth chunk.
        for (int i = 0; i < stream.Length; i += 7)
        {
            var chunk = stream.Skip(i).Take(7).ToArray();
            frames.AddRange(reader.Add(chunk, chunk.Length));
        }

        // xUnit compares the byte arrays element by element, so each frame must be cut exactly at
        // its markers.
        Assert.Equal(new[] { Jpeg(1), Jpeg(2) }, frames);
        Assert.Equal(64, MJPEGFrameReader.ReadResolution(frames[0]).Width);
        Assert.Equal(48, MJPEGFrameReader.ReadResolution(frames[0]).Height);
    }
}
