/*
 * Tracks the peak sample level of incoming audio. Add converts bytes to floats and keeps the
 * running minimum and maximum. Every 50 ms a timer checks whether the sample count has reached
 * NotificationCount, and if so it raises LevelCalculated with the larger magnitude and then
 * resets. Close stops and disposes the timer. Restart is raised only through RaiseRestart.
 */
namespace Ozeki.Media;

using System;
using System.Timers;
using Ozeki.Common;

internal class SampleAggregator
{
    private float _maxValue;
    private float _minValue;
    private int _notificationCount;
    private readonly Timer _timer;
    private int _counter;

    internal event EventHandler<GenericEventArgs<float>> LevelCalculated;

    /// <summary>
    /// Starts with an empty handler, so RaiseRestart can invoke it without a null check.
    /// </summary>
    internal event EventHandler Restart = (a, b) => { };

    public int NotificationCount
    {
        get => _notificationCount;
        set => _notificationCount = value;
    }

    public SampleAggregator(int notificationCount)
    {
        _timer = new Timer(50);
        _timer.Elapsed += _timer_Elapsed;
        _timer.Start();

        // Reset zeroes min and max, so an all-positive batch still reports its maximum, with the
        // minimum left at 0.
        Reset();
        _notificationCount = notificationCount;
    }

    private void _timer_Elapsed(object sender, ElapsedEventArgs e)
    {
        // A batch smaller than NotificationCount is held until later Add calls reach the count,
        // however many timer ticks pass.
        if (_counter >= _notificationCount)
        {
            OnLevelCalculated();
            Reset();
        }
    }

    public void RaiseRestart()
    {
        Restart(this, EventArgs.Empty);
    }

    private void Reset()
    {
        _maxValue = 0;
        _minValue = 0;
        _counter = 0;
    }

    public void Add(byte[] data)
    {
        float[] values = data.ToFloatArray();
        for (int i = 0; i < values.Length; i++)
        {
            Add(values[i]);
        }
    }

    private void Add(float value)
    {
        _maxValue = Math.Max(_maxValue, value);
        _minValue = Math.Min(_minValue, value);
        _counter++;
    }

    private void OnLevelCalculated()
    {
        // Uses the larger magnitude of the two extremes; for example, a min of -0.6 and a max of
        // 0.4 gives 0.6.
        var level = Math.Max(Math.Abs(_minValue), Math.Abs(_maxValue));

        LevelCalculated?.Invoke(this, new GenericEventArgs<float>(level));
    }

    public void Close()
    {
        _timer.Stop();
        _timer.Elapsed -= _timer_Elapsed;
        _timer.Dispose();
    }
}
