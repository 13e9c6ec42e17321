using System.Net;
using Newtonsoft.Json;

/// <summary>
/// Settings of the UDP meter broadcast, stored as JSON in Settings.UDPMeterSettings. The Options
/// window writes the named members, MeterBroadcaster reads qb/qc/qd/qe; each pair is one value.
/// </summary>
public sealed class BroadcastSettings
{
    public bool[] enabledMeter = new bool[1];
    public IPAddress[] networkAddress = { IPAddress.Loopback };
    public int[] networkPort = new int[1];
    /// <summary>Also send the slice S-meter info over UDP.</summary>
    public bool pollDirection;

    [JsonIgnore] public bool[] qb { get => enabledMeter; set => enabledMeter = value; }
    [JsonIgnore] public IPAddress[] qc { get => networkAddress; set => networkAddress = value; }
    [JsonIgnore] public int[] qd { get => networkPort; set => networkPort = value; }
    [JsonIgnore] public bool qe { get => pollDirection; set => pollDirection = value; }

    /// <summary>
    /// An empty setting gives the defaults: broadcast off.
    /// </summary>
    public static BroadcastSettings getInstance(string json)
    {
        return (string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<BroadcastSettings>(json, JsonConfig.jsonSettings)) ?? new BroadcastSettings();
    }

    public static BroadcastSettings qf(string json) => getInstance(json);

    public override string ToString() => JsonConvert.SerializeObject(this, JsonConfig.jsonSettings);
}
