using Newtonsoft.Json;

/// <summary>
/// DX-cluster telnet settings (four servers), stored as JSON in Settings.SpotsTelnetSettings.
/// The Options window writes them and ClusterClient reads them.
/// </summary>
public sealed class SpotsTelnetConfig
{
    public string callsign = string.Empty;
    public bool[] enabled = new bool[4];
    public string[] urls = { string.Empty, string.Empty, string.Empty, string.Empty };
    public int[] ssids = new int[4];
    public string initString = string.Empty;
    public string backcolor = "#B3D9ECFF";
    public int pruneMin = 30;
    public int spotLife = 30;
    public bool applyModes;
    public bool excludeDigital;
    public bool excludeSpecial;
    public int spotLimit;

    /// <summary>
    /// An empty setting gives the defaults: no server enabled.
    /// </summary>
    public static SpotsTelnetConfig LoadSettings(string json)
    {
        return (string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<SpotsTelnetConfig>(json)) ?? new SpotsTelnetConfig();
    }

    public override string ToString() => JsonConvert.SerializeObject(this);
}
