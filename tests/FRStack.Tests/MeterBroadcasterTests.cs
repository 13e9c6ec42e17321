/*
 * Checks that MeterBroadcaster sends radio meters as JSON over UDP. The first datagram is a full
 * update with station details and every meter; later ones carry only meters whose value changed,
 * and nothing is sent when none did. The settings are saved as a BroadcastSettings string, and the
 * process-wide broadcaster is reset and pointed at the radio. Each PublishMeters call is made
 * directly by the test.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Flex.Smoothlake.FlexLib;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FRStack.Tests
{
    [Collection(StandInRadio.Name)]
    public class MeterBroadcasterTests
    {
        [Fact]
        public void MeterValuesReachUdpAsJsonAndThenOnlyChangedMeters()
        {
            Radio radio = StandInRadio.Bound(out Slice a, out Slice b);
            // Binds a free loopback port, which StandInRadio.Port reads back for the settings.
            using (var rx = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Saved the way the Options window saves it.
                var settings = new BroadcastSettings
                {
                    enabledMeter = new[] { true },
                    networkAddress = new[] { IPAddress.Loopback },
                    networkPort = new[] { StandInRadio.Port(rx) }
                };
                StandInRadio.SetSetting("UDPMeterSettings", settings.ToString());
                MeterBroadcaster broadcaster = MeterBroadcaster.Instance();
                broadcaster.Reset();
                broadcaster.fradio = radio;
                // The broadcaster is one for the process: an earlier test may have had its full update.
                typeof(MeterBroadcaster).GetField("nextFullUpdate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .SetValue(broadcaster, DateTime.MinValue);
                try
                {
                    // The stand-in reports its meters when it starts transmitting.
                    radio.MoxRadio = true;
                    MeterBroadcaster.PublishMeters();
                    JObject info = JObject.Parse(StandInRadio.Receive(rx));
                    Assert.Equal(Environment.MachineName, (string)info["station"]);
                    Assert.Equal(radio.Callsign, (string)info["callsign"]);
                    Assert.Equal(radio.Nickname, (string)info["nickname"]);
                    Assert.Equal("127.0.0.1", (string)info["ipaddr"]);
                    // Meter names and number formats are hidden strings.
                    var meters = (JObject)info["meters"];
                    // A full update carries 12 meters; the change-only update further down carries
                    // just 2.
                    Assert.Equal(12, meters.Count);
                    Assert.Equal("S648342766", (string)meters["S648342743"]); // volts
                    Assert.Equal("S648342676", (string)meters["S648342846"]); // forward power
                    Assert.Equal("", (string)meters["S648342900"]);           // amplifier power: no reading
                    Assert.Equal("S648327668", (string)meters["S648336019"]); // MOX on

                    // No meter has changed, so this publish is expected to send no datagram.
                    MeterBroadcaster.PublishMeters();
                    Assert.True(StandInRadio.NothingReceived(rx));

                    radio.MoxRadio = false;
                    // Ending transmit changes only the SWR and MOX meters, so the update lists
                    // just those two keys.
                    MeterBroadcaster.PublishMeters();
                    meters = (JObject)JObject.Parse(StandInRadio.Receive(rx))["meters"];
                    Assert.Equal(new[] { "S648320406", "S648336019" }, meters.Properties().Select(p => p.Name).OrderBy(n => n));
                    Assert.Equal("", (string)meters["S648320406"]);           // SWR below 1 is blank
                    Assert.Equal("S648329974", (string)meters["S648336019"]); // MOX off
                }
                finally
                {
                    // Transmit is turned off and the radio detached so later tests start from an
                    // idle broadcaster; CloseSockets is called last.
                    radio.MoxRadio = false;
                    broadcaster.fradio = null;
                    broadcaster.CloseSockets();
                }
            }
        }
    }
}
