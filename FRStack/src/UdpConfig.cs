using System.Net;
using Newtonsoft.Json;

/// <summary>
/// Settings of the UDP slice-status sender for four destinations, stored as JSON in
/// Settings.UDPSettings. RadioUdpSender reads the Udp* names, the Options window writes the
/// lower-case names; each pair is one value.
/// </summary>
public sealed class UdpConfig
{
    public bool[] UdpEnabled = new bool[4];
    public IPAddress[] UdpAddress = { IPAddress.Loopback, IPAddress.Loopback, IPAddress.Loopback, IPAddress.Loopback };
    public int[] UdpPort = new int[4];
    public string[] UdpFilter = { "*", "*", "*", "*" };
    public bool TxSliceMarker;
    public double UdpDelayResendSeconds = 10;

    [JsonIgnore] public bool[] enabled { get => UdpEnabled; set => UdpEnabled = value; }
    [JsonIgnore] public IPAddress[] networkAddress { get => UdpAddress; set => UdpAddress = value; }
    [JsonIgnore] public int[] networkPort { get => UdpPort; set => UdpPort = value; }
    [JsonIgnore] public string[] networkFormat { get => UdpFilter; set => UdpFilter = value; }
    [JsonIgnore] public bool onlyWhenFocused { get => TxSliceMarker; set => TxSliceMarker = value; }
    [JsonIgnore] public int sendCount { get => (int)UdpDelayResendSeconds; set => UdpDelayResendSeconds = value; }

    /// <summary>
    /// An empty setting gives the defaults: all destinations off.
    /// </summary>
    public static UdpConfig FromJson(string json)
    {
        return (string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<UdpConfig>(json, JsonConfig.jsonSettings)) ?? new UdpConfig();
    }

    public static UdpConfig getInstance(string json) => FromJson(json);

    public override string ToString() => JsonConvert.SerializeObject(this, JsonConfig.jsonSettings);
}
