using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Flex.Smoothlake.FlexLib;
using Xunit;

namespace FRStack.Tests
{
    [Collection(StandInRadio.Name)]
    public class CommandServerTests
    {
        static void Send(BinaryWriter w, string text)
        {
            // Example: "HELLO" plus the NUL is 6 UTF-16 units, or 12 bytes, so the length word is
            // 16 + 12 = 28.
            byte[] payload = Encoding.Unicode.GetBytes(text + "\0");
            w.Write((uint)(16 + payload.Length));
            // The three words after the length are sent as fixed values. In a reply, Read takes
            // the word in the first of these places as the sequence number.
            w.Write(7u);
            w.Write(1u);
            w.Write(2u);
            w.Write(payload);
            w.Flush();
        }

        static (uint seq, string text) Read(BinaryReader r)
        {
            uint length = r.ReadUInt32();
            uint seq = r.ReadUInt32();
            r.ReadUInt32();
            r.ReadUInt32();
            // The length includes the 16 header bytes, so only length − 16 bytes of text follow.
            return (seq, Encoding.Unicode.GetString(r.ReadBytes((int)length - 16)));
        }

        // The server finds slices A and B by their letters from the string table; the stand-in
        // table gives each text as its id, so the stand-in radio's slices carry those ids.
        static void Letter(Slice slice, string letter) =>
            typeof(Slice).GetField("<Letter>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(slice, letter);

        static TcpClient Connect()
        {
            var tcp = new TcpClient();
            // Retries up to 50 times at 100 ms while the server's listener comes up. The exception
            // filter lets the 51st failure propagate.
            for (int i = 0; !tcp.Connected; i++)
            {
                try { tcp.Connect("127.0.0.1", 7809); }
                catch (SocketException) when (i < 50) { Thread.Sleep(100); }
            }
            tcp.ReceiveTimeout = 5000;
            return tcp;
        }

        [Fact]
        public void StopClosesConnectedClients()
        {
            CommandServer server = CommandServer.GetInstance();
            server.Start();
            using (var tcp = Connect())
            {
                // Gives the server time to accept before Stop. A Read that returns 0 then means
                // the server closed the connection.
                Thread.Sleep(200);
                server.Stop();
                Assert.Equal(0, tcp.GetStream().Read(new byte[4], 0, 4));
            }
        }

        [Fact]
        public void AnIdleClientDoesNotHoldUpAnother()
        {
            CommandServer server = CommandServer.GetInstance();
            server.fradio = StandInRadio.Connected();
            server.Start();
            try
            {
                // The idle client connects first and never sends anything. The second client must
                // still get its reply within its 5 s receive timeout.
                using (var idle = Connect())
                using (var tcp = Connect())
                {
                    Thread.Sleep(200);
                    // A reply frame arrives (the read times out otherwise).
                    Send(new BinaryWriter(tcp.GetStream()), "status *\tMODE");
                    Read(new BinaryReader(tcp.GetStream()));
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void StatusQueriesAreAnsweredAndC1SetsSliceFrequencies()
        {
            Radio radio = StandInRadio.Bound(out Slice a, out Slice b);
            // The original letters are saved and restored in finally, because the radio is shared
            // with the rest of the collection.
            string letterA = a.Letter, letterB = b.Letter;
            Letter(a, StandInRadio.Text(-648321371));
            Letter(b, StandInRadio.Text(-648321443));
            CommandServer server = CommandServer.GetInstance();
            server.fradio = radio;
            server.Start();
            try
            {
                using (var tcp = Connect())
                {
                    var w = new BinaryWriter(tcp.GetStream());
                    var r = new BinaryReader(tcp.GetStream());

                    Send(w, "status *\tRFGAIN\tMODE\tAGC-T");
                    var status = Read(r);
                    // "STATUS *" itself is an unknown query ("0"); the frequency format is a hidden string.
                    Assert.Equal("0" + "S648322452,S648322452" + "LSB,USB,CW,DIGL,DIGU,AM,SAM,FM,NFM,DFM,RTTY"
                        + "[0, 'Off'],[2, 'Low'],[3, 'Medium'],[4, 'High']", status.text);

                    // Frequencies are in Hz: 14074000 is expected to set slice A to 14.074 MHz,
                    // and 0 in B's place to leave B unchanged. The next command does the reverse.
                    Send(w, "C1 SLC 1 FREQ 14074000 0");
                    var ack = Read(r);
                    Assert.Equal("S648322443", ack.text);
                    // Replies are numbered in order, so the acknowledgment comes one after the
                    // status reply.
                    Assert.Equal(status.seq + 1, ack.seq);
                    Send(w, "C1 SLC 1 FREQ 0 7074000");
                    Read(r);
                    Assert.Equal(14.074, a.Freq, 6);
                    Assert.Equal(7.074, b.Freq, 6);

                    // a C1 command without frequencies is still acknowledged; other text gets an empty reply
                    Send(w, "C1 SLC 1 FREQ");
                    Assert.Equal("S648322443", Read(r).text);
                    Send(w, "HELLO");
                    Assert.Equal(string.Empty, Read(r).text);
                }
            }
            finally
            {
                server.Stop();
                Letter(a, letterA);
                Letter(b, letterB);
            }
        }
    }
}
