using System;

namespace Ozeki.Media
{
  /// <summary>
  /// Maps between a millisecond system clock and an external stream clock ticking at ClockRate per
  /// second, wrapping at ExternalTsBits bits. One side is updated and the other is derived from the
  /// elapsed time since the stored start pair.
  /// </summary>
  public class TimeMapper
  {
    private double clockFactor;
    private uint startExternalTime;
    private uint startSystemTime;
    private bool started;
    private int clockRate;
    private uint externalTsMask;
    private int externalTsBits;

    /// <summary>
    /// Gets the internal system time
    /// </summary>
    public uint SystemTime { get; private set; }

    /// <summary>
    /// Gets the external time
    /// </summary>
    public uint ExternalTime { get; private set; }

    /// <summary>
    /// Gets and sets the clock rate in samples per second
    /// </summary>
    public int ClockRate
    {
      get
      {
        return clockRate;
      }
      set
      {
        clockRate = value;
        // Milliseconds per external tick: 8000 Hz gives 0.125, so 1000 ms equals 8000 ticks.
        // ClockRate must be nonzero.
        clockFactor = 1000.0 / clockRate;
        // Rebases the start pair at the current times so time already elapsed is not rescaled by
        // the new rate.
        startSystemTime = SystemTime;
        startExternalTime = ExternalTime;
      }
    }

    /// <summary>
    /// Gets and sets the bit count of the external time stamp
    /// </summary>
    public int ExternalTsBits
    {
      get
      {
        return externalTsBits;
      }
      set
      {
        // Clamped to 8..32 bits.
        if (value > 32)
        {
          externalTsBits = 32;
        }
        else
        {
          if (value < 8)
          {
            externalTsBits = 8;
          }
          else
          {
            externalTsBits = value;
          }
        }
        // Low externalTsBits bits set: 16 gives 0xFFFF, and 32 gives 0xFFFFFFFF because 1 << 31
        // cast to uint is the top bit.
        externalTsMask = 0;
        for (int i = 0; i < externalTsBits; i++)
        {
          externalTsMask |= (uint)(1 << i);
        }
      }
    }

    /// <summary>
    /// Creates a TimeMapper object
    /// </summary>
    /// <param name="clockRate">Clock rate of the external time in samples per second</param>
    /// <param name="externalStart">Start value of the external time</param>
    public TimeMapper(int clockRate, uint externalStart)
    {
      // InitTime runs last and overwrites the start pair that the ClockRate setter stored.
      ExternalTsBits = 32;
      ClockRate = clockRate;
      InitTime((uint)Environment.TickCount, externalStart);
    }

    /// <summary>
    /// Creates a TimeMapper object
    /// </summary>
    /// <param name="clockRate">Clock rate of the external time in samples per second</param>
    public TimeMapper(int clockRate) : this(clockRate, (uint)Environment.TickCount)
    {

    }

    /// <summary>
    /// Creates a TimeMapper object
    /// </summary>
    public TimeMapper() : this(1000, (uint)Environment.TickCount)
    {

    }

    /// <summary>
    /// Sets the start time of the external time
    /// </summary>
    /// <param name="externalStart">Start value of the external time</param>
    public void SetExternalStartTime(uint externalStart)
    {
      InitTime((uint)Environment.TickCount, externalStart);
    }

    /// <summary>
    /// Updates the internal system time and recalculates the external time.
    /// </summary>
    /// <param name="systemTime">Actual system time</param>
    /// <returns>Always true.</returns>
    public bool UpdateSystemTime(uint systemTime)
    {
      // The first update only records the start pair; ExternalTime keeps its current value and
      // nothing is derived yet.
      if (!started)
      {
        InitTime(systemTime, ExternalTime);
        started = true;
        return true;
      }
        uint elapsedTime = ElapsedTime(startSystemTime, systemTime);
        SystemTime = systemTime;
        // Example: at 8000 Hz, 20 ms elapsed adds 20 / 0.125 = 160 ticks to the start, then the
        // sum is masked to the configured bit width.
        ExternalTime = (uint)(startExternalTime + elapsedTime / clockFactor) & externalTsMask;
      return true;
    }

    /// <summary>
    /// Updates the external, transformable time and recalculates the system time.
    /// </summary>
    /// <param name="externalTime">Actual external stream time</param>
    /// <returns>Always true.</returns>
    public bool UpdateExternalTime(uint externalTime)
    {
      if (!started)
      {
        InitTime((uint)Environment.TickCount, externalTime);
        started = true;
        return true;
      }
        uint elapsedTime = ElapsedTime(startExternalTime, externalTime);
        // Inverse of the system update: 160 ticks * 0.125 = 20 ms added to the start. The result
        // wraps at 32 bits, not at the external mask.
        SystemTime = (uint)(startSystemTime + elapsedTime * clockFactor);
        ExternalTime = externalTime;
      return true;
    }

    /// <summary>
    /// Increments the external time stamp value by the number given as
    /// interval parameter.
    /// </summary>
    /// <param name="interval">The new external time is the current one incremented 
    ///   by this value</param>
    public void IncrementExternalTime(int interval)
    {
      UpdateExternalTime(this.ExternalTime + (uint)interval);
    }

    /// <summary>
    /// Calculates the elapsed started in the external time domain
    /// </summary>
    /// <param name="start">Start time</param>
    /// <param name="actual">Actual time</param>
    /// <returns>Elapsed time</returns>
    public uint ElapsedTime(uint start, uint actual)
    {
      // A smaller actual value is read as a wrap past the mask. With 16 bits, start 65530 and
      // actual 4 give 65535 - 65530 + 4 + 1 = 10.
      if (start > actual)
      {
        return externalTsMask - start + actual + 1;
      }
      else
      {
        return actual - start;
      }
    }

    /// <summary>
    /// Sets the start time of both internal system and external time
    /// </summary>
    /// <param name="systemTime">Initial value of the system time</param>
    /// <param name="externalTime">Initial value of the external time</param>
    private void InitTime(uint systemTime, uint externalTime)
    {
      startSystemTime = systemTime;
      startExternalTime = externalTime;
      SystemTime = startSystemTime;
      ExternalTime = startExternalTime;
    }

    /// <summary>
    /// Checks if the new and the actual times are valid.
    /// It works in both forward and backward directions.
    /// </summary>
    /// <param name="last">Last time value</param>
    /// <param name="actual">Actual time value</param>
    /// <returns>True if the actual time value is later than the last one,
    /// false otherwise</returns>
    private bool TimeIsValid(uint last, uint actual)
    {
      if (last > actual && (last - actual) <= uint.MaxValue / 2)
      {
        return false;
      }
      return true;
    }
  }

}
