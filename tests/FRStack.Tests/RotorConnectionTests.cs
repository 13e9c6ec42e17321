/*
 * Runs the rotor client against a local TCP listener that stands in for the rotor, configured
 * through a rotor.json written beside the program's assembly. Each test writes the file, creates
 * the current session and connects. It then cleans up by disconnecting, deleting the file and
 * stopping the listener, so the next test starts with no file. The checks cover the heartbeat
 * query and its reply, the connection-changed events, and that a second Reconnect does not leave
 * two heartbeats running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace FRStack.Tests
{
    public class RotorConnectionTests
    {
        static readonly string json = Path.Combine(Path.GetDirectoryName(typeof(ClientSession).Assembly.Location), "rotor.json");

        static TcpListener Rotor()
        {
            var rotor = new TcpListener(IPAddress.Loopback, 0);
            rotor.Start();
            // The address carries the listener's ephemeral port, so CreateCurrent picks up this
            // listener rather than a real rotor.
            File.WriteAllText(json, "{\"enabled\":true,\"rotorAddr\":\"127.0.0.1:" + ((IPEndPoint)rotor.LocalEndpoint).Port + "\"}");
            return rotor;
        }

        [Fact]
        public void HeartbeatQueryGoesOutWithSemicolonAndReplyGivesHeading()
        {
            var rotor = Rotor();
            int changes = 0;
            try
            {
                ClientSession.CreateCurrent();
                ClientSession session = ClientSession.GetCurrent();
                Assert.IsType<RotorConnection>(session);
                session.AddConnectionChanged((s, e) => changes++);
                session.Reconnect();
                Assert.Equal(1, changes);

                using (TcpClient peer = rotor.AcceptTcpClient())
                {
                    peer.ReceiveTimeout = 5000;
                    var buffer = new byte[64];
                    int n = peer.GetStream().Read(buffer, 0, buffer.Length);
                    Assert.EndsWith(";", Encoding.UTF8.GetString(buffer, 0, n));
                    peer.GetStream().Write(Encoding.UTF8.GetBytes("123;"), 0, 4);
                    // The heading is parsed on another thread, so the test polls for up to five
                    // seconds, in 50 tries of 100 ms.
                    for (int i = 0; i < 50 && session.Heading != 123; i++)
                        Thread.Sleep(100);
                    Assert.Equal(123, session.Heading);
                    rotor.Stop();
                    session.Disconnect();
                    // Stopping the listener and disconnecting raises the second connection-changed
                    // event.
                    Assert.Equal(2, changes);
                }
            }
            finally
            {
                ClientSession.GetCurrent()?.Disconnect();
                File.Delete(json);
                rotor.Stop();
            }
        }

        [Fact]
        public void AReconnectLeavesOneHeartbeat()
        {
            var rotor = Rotor();
            try
            {
                ClientSession.CreateCurrent();
                ClientSession session = ClientSession.GetCurrent();
                session.Reconnect();
                using (TcpClient first = rotor.AcceptTcpClient())
                {
                    session.Reconnect();
                    using (TcpClient peer = rotor.AcceptTcpClient())
                    {
                        // one heartbeat a second: three or four in 3.5 s, not one per monitor started
                        peer.ReceiveTimeout = 200;
                        var received = new StringBuilder();
                        var buffer = new byte[64];
                        for (var clock = Stopwatch.StartNew(); clock.ElapsedMilliseconds < 3500; )
                        {
                            // A read that hits the 200 ms timeout throws IOException, which is
                            // ignored so the loop keeps reading until 3.5 s have passed.
                            try { received.Append(Encoding.UTF8.GetString(buffer, 0, peer.GetStream().Read(buffer, 0, buffer.Length))); }
                            catch (IOException) { }
                        }
                        // Split gives one more part than there are semicolons; for example
                        // "q;q;q;" splits into four parts, which counts as three queries.
                        Assert.InRange(received.ToString().Split(';').Length - 1, 2, 4);
                    }
                }
            }
            finally
            {
                ClientSession.GetCurrent()?.Disconnect();
                File.Delete(json);
                rotor.Stop();
            }
        }
    }
}
