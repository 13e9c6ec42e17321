using System;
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
        [Fact]
        public void HeartbeatQueryGoesOutWithSemicolonAndReplyGivesHeading()
        {
            var rotor = new TcpListener(IPAddress.Loopback, 0);
            rotor.Start();
            string json = Path.Combine(Path.GetDirectoryName(typeof(ClientSession).Assembly.Location), "rotor.json");
            File.WriteAllText(json, "{\"enabled\":true,\"rotorAddr\":\"127.0.0.1:" + ((IPEndPoint)rotor.LocalEndpoint).Port + "\"}");
            int changes = 0;
            try
            {
                ClientSession.aec();
                ClientSession session = ClientSession.adt();
                Assert.IsType<RotorConnection>(session);
                session.adv((s, e) => changes++);
                session.Reconnect();
                Assert.Equal(1, changes);

                using (TcpClient peer = rotor.AcceptTcpClient())
                {
                    peer.ReceiveTimeout = 5000;
                    var buffer = new byte[64];
                    int n = peer.GetStream().Read(buffer, 0, buffer.Length);
                    Assert.EndsWith(";", Encoding.UTF8.GetString(buffer, 0, n));
                    peer.GetStream().Write(Encoding.UTF8.GetBytes("123;"), 0, 4);
                    for (int i = 0; i < 50 && session.Heading != 123; i++)
                        Thread.Sleep(100);
                    Assert.Equal(123, session.Heading);
                    rotor.Stop();
                    session.Disconnect();
                    Assert.Equal(2, changes);
                }
            }
            finally
            {
                ClientSession.adt()?.Disconnect();
                File.Delete(json);
                rotor.Stop();
            }
        }
    }
}
