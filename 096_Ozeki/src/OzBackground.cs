using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ozeki;

/// <summary>
/// Runs jobs on dedicated STA threads that are created once per job.
/// </summary>
public static class OzBackground
{
    
    public const string LogSource = "Background";
    
    public static void RunJobAsync(string source,Action job)
    {
        OzLogger.Log(LogSource, LogLevel.Debug, "Running background job: " + source);
        // An exception from the job is stored in the returned task and logged by a continuation.
        StartSTATask(job).ContinueWith(t => OzLogger.Log(LogSource, LogLevel.Error, "Background job failed: " + source + " " + t.Exception), TaskContinuationOptions.OnlyOnFaulted);
    }
    
    private static Task StartSTATask(Action action)
    {
        var tcs = new TaskCompletionSource<object>();
        var thread = new Thread(() =>
        {
            try
            {
                action();
                tcs.SetResult(null);
            }
            catch (Exception e)
            {
                tcs.SetException(e);
            }
        });
        // The apartment state must be set before Start. STA exists on Windows only.
        if (OperatingSystem.IsWindows()) thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return tcs.Task;
    }
}
