/// <summary>
/// What a DX spot's frequency or mode says about it: the mode of the band-plan segment a
/// frequency falls in, the colour a mode is shown in, and whether it is digital or special.
/// </summary>
public sealed class SpotStore
{
    public sealed class ModeMatch
    {
        public string mode;
        public string scolor;
        public bool isdigital;
        public bool isspecial;
    }

    private static readonly SpotStore instance = new SpotStore();

    // Amateur band-plan segments in MHz, lowest first: CW at the bottom of each band, then the
    // digital window, then phone (LSB below 10 MHz, USB above).
    private static readonly (double low, double high, string mode)[] segments =
    {
        (1.800, 1.838, "CW"), (1.838, 1.843, "DIGU"), (1.843, 2.000, "LSB"),
        (3.500, 3.570, "CW"), (3.570, 3.600, "DIGU"), (3.600, 4.000, "LSB"),
        (5.330, 5.407, "USB"),
        (7.000, 7.040, "CW"), (7.040, 7.080, "DIGU"), (7.080, 7.300, "LSB"),
        (10.100, 10.130, "CW"), (10.130, 10.150, "DIGU"),
        (14.000, 14.070, "CW"), (14.070, 14.100, "DIGU"), (14.100, 14.350, "USB"),
        (18.068, 18.095, "CW"), (18.095, 18.110, "DIGU"), (18.110, 18.168, "USB"),
        (21.000, 21.070, "CW"), (21.070, 21.150, "DIGU"), (21.150, 21.450, "USB"),
        (24.890, 24.915, "CW"), (24.915, 24.930, "DIGU"), (24.930, 24.990, "USB"),
        (28.000, 28.070, "CW"), (28.070, 28.300, "DIGU"), (28.300, 29.700, "USB"),
        (50.000, 50.100, "CW"), (50.100, 50.300, "USB"), (50.300, 50.350, "DIGU"), (50.350, 54.000, "USB"),
    };

    public static SpotStore GetInstance() => instance;

    /// <summary>
    /// The segment containing the frequency (MHz), or null outside the band plan.
    /// </summary>
    public ModeMatch FindByFrequency(float mhz)
    {
        foreach (var segment in segments)
        {
            if (mhz >= segment.low && mhz < segment.high)
            {
                return new ModeMatch { mode = segment.mode, scolor = GetModeColor(segment.mode), isdigital = segment.mode == "DIGU" };
            }
        }
        return null;
    }

    /// <summary>
    /// The spot colour (#AARRGGBB) for a mode.
    /// </summary>
    public string GetModeColor(string mode)
    {
        switch (mode?.ToUpperInvariant())
        {
            case "CW": return "#FFFFFF00";
            case "DIGU":
            case "DIGL": return "#FF00FFFF";
            case "RTTY": return "#FFFF80FF";
            case "USB":
            case "LSB": return "#FF80FF80";
            default: return "#FFFFFFFF";
        }
    }
}
