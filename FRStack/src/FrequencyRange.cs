/*
 * Parses text into a low and high frequency pair, reading numbers with the invariant culture so
 * '.' is the decimal mark whatever the machine's locale.
 */
using System;
using System.Globalization;

public sealed class FrequencyRange
{
    public double FreqLow { get; set; }
    public double FreqHigh { get; set; }

    public static FrequencyRange Parse(string text)
    {
        FrequencyRange range = new FrequencyRange();
        string[] parts = text.Split(new char[] { '|' });
        if (parts.Length == 1)
        {
            range.FreqLow = range.FreqHigh = Convert.ToDouble(parts[0], NumberFormatInfo.InvariantInfo);
        }
        else if (parts.Length == 2)
        {
            range.FreqLow = Convert.ToDouble(parts[0], NumberFormatInfo.InvariantInfo);
            range.FreqHigh = Convert.ToDouble(parts[1], NumberFormatInfo.InvariantInfo);
        }
        return range;
    }
}
