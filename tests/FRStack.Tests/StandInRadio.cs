using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Flex.Smoothlake.FlexLib;
using Xunit;

namespace FRStack.Tests
{
    /// <summary>
    /// The one stand-in radio of API.Init(), shared by the tests of this collection (run one at a time).
    /// </summary>
    [CollectionDefinition(Name)]
    public class StandInRadio
    {
        public const string Name = "stand-in radio";

        public static Radio Connected()
        {
            API.Init();
            Radio radio = API.RadioList[0];
            radio.Connect();
            return radio;
        }

        /// <summary>The program's text for a StringTable id (the stand-in table gives the id).</summary>
        public static string Text(int id) => StringTable.GetString(id);

        /// <summary>The radio connected and bound to its GUI client, with that client's slices A and B.</summary>
        public static Radio Bound(out Slice a, out Slice b)
        {
            Radio radio = Connected();
            GUIClient client = radio.GuiClients[0];
            radio.BoundClientID = client.ClientID;
            Slice[] slices = radio.SliceList.Where(s => s.ClientHandle == client.ClientHandle).OrderBy(s => s.Index).ToArray();
            a = slices[0];
            b = slices.Length > 1 ? slices[1] : radio.RequestSliceBlocking(a.Panadapter, 7.1, "LSB", "ANT2", false);
            return radio;
        }

        /// <summary>Sets one of the program's (internal) user settings.</summary>
        public static void SetSetting(string name, object value)
        {
            FRStack.Properties.Settings.Default[name] = value;
        }

        public static string Receive(UdpClient rx, int timeoutMs = 5000)
        {
            rx.Client.ReceiveTimeout = timeoutMs;
            IPEndPoint from = null;
            return Encoding.UTF8.GetString(rx.Receive(ref from));
        }

        public static bool NothingReceived(UdpClient rx, int waitMs = 500)
        {
            Thread.Sleep(waitMs);
            return rx.Available == 0;
        }

        public static int Port(UdpClient rx) => ((IPEndPoint)rx.Client.LocalEndPoint).Port;
    }
}
