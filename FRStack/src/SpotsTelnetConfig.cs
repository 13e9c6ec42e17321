using Newtonsoft.Json;

/// <summary>
/// DX-cluster telnet settings (four servers), stored as JSON in Settings.SpotsTelnetSettings.
/// ClusterClient reads applyModes/excludeDigital/excludeSpecial/spotLimit, the Options window
/// writes them as showHex/markFavorites/onlyTones/style; each pair is one value.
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

    [JsonIgnore] public bool showHex { get => applyModes; set => applyModes = value; }
    [JsonIgnore] public bool markFavorites { get => excludeDigital; set => excludeDigital = value; }
    [JsonIgnore] public bool onlyTones { get => excludeSpecial; set => excludeSpecial = value; }
    [JsonIgnore] public int style { get => spotLimit; set => spotLimit = value; }

    /// <summary>
    /// An empty setting gives the defaults: no server enabled.
    /// </summary>
    public static SpotsTelnetConfig LoadSettings(string json)
    {
        return (string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<SpotsTelnetConfig>(json)) ?? new SpotsTelnetConfig();
    }

    public static SpotsTelnetConfig fromString(string json) => LoadSettings(json);

    public override string ToString() => JsonConvert.SerializeObject(this);
}
