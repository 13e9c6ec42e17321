using System.Net;
using Newtonsoft.Json;

/// <summary>
/// Settings of the UDP slice-status sender for four destinations, stored as JSON in
/// Settings.UDPSettings. The Options window writes them and RadioUdpSender reads them.
/// </summary>
public sealed class UdpConfig
{
    public bool[] UdpEnabled = new bool[4];
    public IPAddress[] UdpAddress = { IPAddress.Loopback, IPAddress.Loopback, IPAddress.Loopback, IPAddress.Loopback };
    public int[] UdpPort = new int[4];
    public string[] UdpFilter = { "*", "*", "*", "*" };
    public bool TxSliceMarker;
    public double UdpDelayResendSeconds = 10;

    /// <summary>
    /// An empty setting gives the defaults: all destinations off.
    /// </summary>
    public static UdpConfig FromJson(string json)
    {
        return (string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<UdpConfig>(json, JsonConfig.jsonSettings)) ?? new UdpConfig();
    }

    public override string ToString() => JsonConvert.SerializeObject(this, JsonConfig.jsonSettings);
}
