using System.Collections.Generic;

/// <summary>
/// Smooths meter readings: a moving average over the last n readings in which each older reading
/// weighs alpha times the next newer one (alpha 1, n 0 passes each reading through).
/// </summary>
public sealed class SmoothFilter
{
    private readonly float alpha;
    private readonly int size;
    private readonly List<float> readings = new List<float>();
    private double value;

    public SmoothFilter(float alpha, int n)
    {
        this.alpha = alpha;
        size = n < 1 ? 1 : n;
    }

    /// <summary>Current smoothed value.</summary>
    public double Value => value;

    /// <summary>Forgets all readings.</summary>
    public void ListInit()
    {
        readings.Clear();
        value = 0;
    }

    /// <summary>Adds a reading and returns the new smoothed value.</summary>
    public float ListUpdate(float reading)
    {
        readings.Insert(0, reading);
        if (readings.Count > size)
            readings.RemoveAt(size);

        double sum = 0, weights = 0, weight = 1;
        foreach (float r in readings)
        {
            sum += r * weight;
            weights += weight;
            weight *= alpha;
        }
        value = sum / weights;
        return (float)value;
    }
}
