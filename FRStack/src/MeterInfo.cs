using System.Collections.Generic;

/// <summary>
/// The radio meters MeterBroadcaster sends as JSON: meter name to value, with the station and radio.
/// </summary>
public sealed class RadioMeterInfo
{
    public string station;
    public string callsign;
    public string nickname;
    public string ipaddr;
    public Dictionary<string, string> meters = new Dictionary<string, string>();
}

/// <summary>
/// The S-meters of up to eight slices (by slice index) that MeterBroadcaster sends as JSON.
/// </summary>
public sealed class SMeterInfo
{
    public string machinename;
    public string callsign;
    public string nickname;
    public string ipaddr;
    public SMeterItem[] smeters = new SMeterItem[8];

    public SMeterInfo()
    {
        for (int i = 0; i < smeters.Length; i++)
            smeters[i] = new SMeterItem();
    }
}

public sealed class SMeterItem
{
    public string letter;
    public float dbm;
    public string sunit;
    public string client;
}
