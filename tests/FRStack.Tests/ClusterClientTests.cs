/*
 * Drives the DX-cluster client against a local TcpListener that plays the cluster server. The
 * first test saves a SpotsTelnetConfig into the settings and has the client log in. It then feeds
 * the client spot lines and checks which spots PublishSpots hands to the radio, and what appears
 * in the client's first output queue. The second test enables two servers, one of which starts
 * listening only later, and uses SetLastActivity to make the keep-alive pass due. ClusterClient is
 * one instance for the process, so each test disconnects it in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Flex.Smoothlake.FlexLib;
using Xunit;

namespace FRStack.Tests
{
    [Collection(StandInRadio.Name)]
    public class ClusterClientTests
    {
        [Fact]
        public void LogsInParsesSpotsAndPublishesThoseInsideAPanadapter()
        {
            Radio radio = StandInRadio.Bound(out Slice a, out Slice b);
            // Spots left by earlier tests are cleared, so the single-spot assertion counts only
            // this test's spots.
            radio.ClearAllSpots();
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint for the
            // config URL.
            var cluster = new TcpListener(IPAddress.Loopback, 0);
            cluster.Start();
            try
            {
                // Saved the way the Options window saves it: modes applied, digital spots excluded.
                var config = new SpotsTelnetConfig
                {
                    callsign = "N0TEST",
                    applyModes = true,
                    excludeDigital = true,
                    enabled = new[] { true, false, false, false },
                    urls = new[] { "127.0.0.1:" + ((IPEndPoint)cluster.LocalEndpoint).Port, "", "", "" },
                    ssids = new[] { 2, 0, 0, 0 },
                    spotLife = 5
                };
                StandInRadio.SetSetting("SpotsTelnetSettings", config.ToString());
                ClusterClient client = ClusterClient.GetInstance();
                client.ReloadSettings();
                client.Connect();
                var shown = client.GetOutputQueues()[0];

                using (TcpClient peer = cluster.AcceptTcpClient())
                {
                    peer.ReceiveTimeout = 5000;
                    var reader = new StreamReader(peer.GetStream());
                    var writer = new StreamWriter(peer.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                    // The client is expected to answer the prompt with callsign and SSID: ssids[0]
                    // = 2 gives N0TEST-2.
                    writer.Write("login: ");
                    // Returns the next non-empty line, so blank lines from the client do not shift
                    // the expected order.
                    string Line() { string l; while ((l = reader.ReadLine()) == "") { } return l; }
                    Assert.Equal("N0TEST-2", Line());
                    writer.WriteLine("DX de W1AW: no spot here");
                    writer.WriteLine("DX de W1AW:     14025.0  K1ABC        cw 599                         1234Z");
                    writer.WriteLine("DX de W1AW:      7010.0  K2XYZ        cw                             1235Z");
                    writer.WriteLine("DX de W1AW:     14074.0  K3DIG        -10 dB                         1236Z");
                    Assert.Equal("set/nodx", Line());

                    // Polls up to 50 times at 100 ms, about 5 s, for the first spot to reach the
                    // radio. Spots are moved to the radio by calling PublishSpots on each pass.
                    for (int i = 0; i < 50 && radio.SpotsList.Count == 0; i++)
                    {
                        Thread.Sleep(100);
                        ClusterClient.PublishSpots(radio);
                    }
                    // A last pause and publish give the remaining lines time to be parsed, so a
                    // spot that should have been filtered out would show up in SpotsList before
                    // the assertions.
                    Thread.Sleep(300);
                    ClusterClient.PublishSpots(radio);
                    client.Disconnect();
                }

                // The panadapter shows 14.0-14.2 MHz: 7.010 stays out, 14.074 is in the digital segment.
                Spot spot = Assert.Single(radio.SpotsList);
                Assert.Equal("K1ABC", spot.Callsign);
                Assert.Equal("W1AW", spot.SpotterCallsign);
                Assert.Equal(14.025, spot.RXFrequency, 6);
                Assert.Equal("cw", spot.Mode);
                Assert.Equal("TUNE,XVTR", spot.TriggerAction);
                // spotLife 5 in the config becomes 300 seconds, so the setting is taken as minutes
                // (5 × 60).
                Assert.Equal(300, spot.LifetimeSeconds);
                // A "DX de" line that is no spot is shown as an unknown line.
                Assert.Contains("> DX de W1AW: no spot here", shown);
                // No trace level is configured here: the client's log still takes warnings.
                Assert.Equal(SourceLevels.Warning, TraceManager.GetInstance().GetAudioTrace().Switch.Level);
            }
            finally
            {
                ClusterClient.GetInstance().Disconnect();
                cluster.Stop();
                radio.ClearAllSpots();
            }
        }

        /// <summary>
        /// Waits at most 5 s for a connection, so a client that never connects fails the test
        /// instead of blocking it. The accepted socket also gets a 5 s receive timeout.
        /// </summary>
        static TcpClient Accept(TcpListener listener)
        {
            var accept = listener.AcceptTcpClientAsync();
            Assert.True(accept.Wait(5000), "no connection");
            accept.Result.ReceiveTimeout = 5000;
            return accept.Result;
        }

        /// <summary>
        /// Sends the login prompt and returns the first line the client writes back, its login
        /// name.
        /// </summary>
        static string LogIn(TcpClient peer)
        {
            var writer = new StreamWriter(peer.GetStream()) { AutoFlush = true };
            writer.Write("login: ");
            return new StreamReader(peer.GetStream()).ReadLine();
        }

        [Fact]
        public void ConnectIfEnabledLogsInAlsoWhereTheServerComesUpLater()
        {
            // Finds a port that is free now by binding port 0 and stopping again. The second
            // server listens on that port only later, so nothing is listening there on the
            // client's first pass.
            var first = new TcpListener(IPAddress.Loopback, 0);
            first.Start();
            int freePort = ((IPEndPoint)first.LocalEndpoint).Port;
            first.Stop();
            var later = new TcpListener(IPAddress.Loopback, freePort);
            first = new TcpListener(IPAddress.Loopback, 0);
            first.Start();
            try
            {
                var config = new SpotsTelnetConfig
                {
                    callsign = "N0TEST",
                    enabled = new[] { true, true, false, false },
                    urls = new[] { "127.0.0.1:" + ((IPEndPoint)first.LocalEndpoint).Port, "127.0.0.1:" + freePort, "", "" },
                    ssids = new[] { 0, 0, 0, 0 },
                    spotLife = 5
                };
                StandInRadio.SetSetting("SpotsTelnetSettings", config.ToString());
                ClusterClient.GetInstance().ReloadSettings();
                ClusterClient.ConnectIfEnabled();

                using (TcpClient peer = Accept(first))
                {
                    Assert.Equal("N0TEST", LogIn(peer));
                    // The second server is up now; the keep-alive pass, made due, reconnects it.
                    later.Start();
                    // Each pass sets the last activity to DateTime.MinValue so the keep-alive pass
                    // counts as due. The loop ends once a connection is pending on the second
                    // listener, or after about 5 s.
                    for (int i = 0; i < 50 && !later.Pending(); i++)
                    {
                        ClusterClient.SetLastActivity(DateTime.MinValue);
                        Thread.Sleep(100);
                    }
                    using (TcpClient peer2 = Accept(later))
                        Assert.Equal("N0TEST", LogIn(peer2));
                    ClusterClient.GetInstance().Disconnect();
                }
            }
            finally
            {
                // Repeated here so that a failing assertion still leaves the shared client
                // disconnected.
                ClusterClient.GetInstance().Disconnect();
                first.Stop();
                later.Stop();
            }
        }
    }
}
