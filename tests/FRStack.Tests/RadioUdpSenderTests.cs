/*
 * Checks that the UDP sender, once its settings are reloaded, sends a slice's state the first
 * time, holds back an identical repeat and sends again as soon as the frequency changes.
 */
using System.Net;
using System.Net.Sockets;
using Flex.Smoothlake.FlexLib;
using Xunit;

namespace FRStack.Tests
{
    [Collection(StandInRadio.Name)]
    public class RadioUdpSenderTests
    {
        [Fact]
        public void ChangedSliceIsSentAndUnchangedSliceWaitsForItsDelay()
        {
            StandInRadio.Bound(out Slice a, out Slice b);
            using (var rx = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Saved the way the Options window saves it.
                var config = new UdpConfig
                {
                    UdpEnabled = new[] { true, false, false, false },
                    UdpAddress = new[] { IPAddress.Loopback, IPAddress.Loopback, IPAddress.Loopback, IPAddress.Loopback },
                    UdpPort = new[] { StandInRadio.Port(rx), 0, 0, 0 },
                    UdpFilter = new[] { "*", "*", "*", "*" },
                    TxSliceMarker = true,
                    UdpDelayResendSeconds = 20
                };
                StandInRadio.SetSetting("UDPSettings", config.ToString());
                // The settings are stored first and then reloaded, so the sender builds its
                // clients from this config, with only the first endpoint enabled and pointed at
                // the test's receiver.
                RadioUdpSender.GetInstance().ReloadSettings();
                try
                {
                    RadioUdpSender.UpdateSlice(a);
                    // The texts are hidden strings; the TX-slice marker says the bound client has two slices.
                    Assert.Equal("S648287114S648285268S648285361S648285336 M=TrueS648285477", StandInRadio.Receive(rx));

                    RadioUdpSender.UpdateSlice(a);
                    // With UdpDelayResendSeconds at 20, an unchanged slice is not resent within
                    // the half-second wait.
                    Assert.True(StandInRadio.NothingReceived(rx));

                    a.Freq += 0.001;
                    RadioUdpSender.UpdateSlice(a);
                    Assert.NotEmpty(StandInRadio.Receive(rx));
                }
                finally
                {
                    // Closing the clients keeps the sender from sending to this test's port after
                    // the receiver is disposed.
                    RadioUdpSender.GetInstance().CloseClients();
                }
            }
        }
    }
}
