using System.Net;
using Newtonsoft.Json;

/// <summary>
/// Settings of the UDP meter broadcast, stored as JSON in Settings.UDPMeterSettings. The Options
/// window writes them and MeterBroadcaster reads them.
/// </summary>
public sealed class BroadcastSettings
{
    public bool[] enabledMeter = new bool[1];
    public IPAddress[] networkAddress = { IPAddress.Loopback };
    public int[] networkPort = new int[1];
    /// <summary>Also send the slice S-meter info over UDP.</summary>
    public bool pollDirection;

    /// <summary>
    /// An empty setting gives the defaults: broadcast off.
    /// </summary>
    public static BroadcastSettings getInstance(string json)
    {
        return (string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<BroadcastSettings>(json, JsonConfig.jsonSettings)) ?? new BroadcastSettings();
    }

    public override string ToString() => JsonConvert.SerializeObject(this, JsonConfig.jsonSettings);
}
