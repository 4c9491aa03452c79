using System;
using System.Collections.Generic;
using System.Windows;

namespace ZalvaTro.PlayerViewWpf.Gestures
{
  /// <summary>
  /// Keeps the most recent input samples (time stamps in milliseconds) and estimates the pointer's
  /// velocity from them, in DIPs per second, as EmulatedInputProvider needs when a drag ends.
  /// </summary>
  internal class Sampler
  {
    private readonly int _maxSamples;
    private readonly LinkedList<Sample> _samples = new LinkedList<Sample>();

    public Sampler(int maxSamples)
    {
      _maxSamples = maxSamples;
    }

    public int Count => _samples.Count;

    public void AddSample(Sample sample)
    {
      _samples.AddLast(sample);
      if (_samples.Count > _maxSamples)
        _samples.RemoveFirst();
    }

    public void AddSample(double x, double y, long timeStamp)
    {
      AddSample(new Sample { X = x, Y = y, TimeStamp = timeStamp });
    }

    public Sample Last()
    {
      if (_samples.Count == 0)
        throw new InvalidOperationException("Sampler: no samples.");
      return _samples.Last.Value;
    }

    /// <summary>
    /// Measures the velocity over windows ending at <paramref name="now"/>, from
    /// <paramref name="minWindowMs"/> to <paramref name="maxWindowMs"/> in steps of
    /// <paramref name="windowStepMs"/>, and returns the fastest. A pointer whose last sample is
    /// older than <paramref name="maxIdleMs"/> has stopped, so its velocity is zero.
    /// </summary>
    public Vector GetMaximumVelocity(int minWindowMs, int maxWindowMs, int windowStepMs, int maxIdleMs, long now)
    {
      var best = new Vector(0, 0);
      if (_samples.Count < 2 || now - Last().TimeStamp > maxIdleMs)
        return best;

      var newest = Last();
      for (var window = minWindowMs; window <= maxWindowMs; window += windowStepMs)
      {
        Sample? oldest = null;
        foreach (var sample in _samples)
        {
          if (sample.TimeStamp >= now - window)
          {
            oldest = sample;
            break;
          }
        }

        if (oldest == null || newest.TimeStamp <= oldest.Value.TimeStamp)
          continue;

        var seconds = (newest.TimeStamp - oldest.Value.TimeStamp) / 1000.0;
        var velocity = new Vector((newest.X - oldest.Value.X) / seconds, (newest.Y - oldest.Value.Y) / seconds);
        if (velocity.Length > best.Length)
          best = velocity;
      }

      return best;
    }
  }
}
