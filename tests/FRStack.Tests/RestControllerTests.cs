using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Flex.Smoothlake.FlexLib;
using FRStack.OWIN;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FRStack.Tests
{
    /// <summary>
    /// The REST controllers through the program's own host (WebApp.Start&lt;Startup&gt;) on loopback,
    /// with WebAppHost.GlobalRadio set to the connected stand-in radio.
    /// </summary>
    [Collection(StandInRadio.Name)]
    public class RestControllerTests : IDisposable
    {
        private readonly Radio radio = StandInRadio.Connected();
        private readonly HttpClient http = new HttpClient();
        private readonly IDisposable host;
        private readonly string url;

        public RestControllerTests()
        {
            // Binding to port 0 lets the system pick a free port, and the listener is stopped
            // right away so the web host can take that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            url = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/";
            free.Stop();
            var options = new StartOptions();
            options.Urls.Add(url);
            host = WebApp.Start<Startup>(options);
            WebAppHost.GlobalRadio = radio;
        }

        public void Dispose()
        {
            WebAppHost.GlobalRadio = null;
            host.Dispose();
            http.Dispose();
        }

        /// <summary>
        /// GetStringAsync throws on a non-success status, so each call here also asserts that the
        /// controller answered with success.
        /// </summary>
        private string Get(string path) => http.GetStringAsync(url + path).Result;

        [Fact]
        public void RadioToggleAndLevel()
        {
            radio.MoxRadio = false;
            Assert.Equal(StandInRadio.Text(-648320662), Get("api/Radio/MOXRADIO?param=1"));
            Assert.True(radio.MoxRadio);
            radio.MoxRadio = false;

            // Status with no param reads the radio's MOX state.
            radio.MoxRadio = true;
            Assert.Equal(StandInRadio.Text(-648320662), Get("api/Radio/MOXRADIO"));
            radio.MoxRadio = false;

            radio.RFPower = 50;
            // One UP step from 50 gives 55, and the reply marks the value as approximate.
            Assert.Equal("≈55", Get("api/Radio/TXRFPOWER?param=UP"));
            Assert.Equal(55, radio.RFPower);
        }

        [Fact]
        public void ActiveSliceFreqModeAndUnknownId()
        {
            string bound = radio.BoundClientID;
            radio.BoundClientID = radio.GuiClients[0].ClientID;
            Slice other = radio.RequestSliceBlocking(radio.PanadapterList[0], 7.074, "LSB", "ANT1", false);
            try
            {
                Assert.StartsWith("14.074", Get("api/ActiveSlice/FREQ?param=14.074"));
                Assert.Equal(14.074, radio.ActiveSlice.Freq);
                // keypad entry with a decimal point
                foreach (string key in new[] { "B", "7", ".", "1", "5", "E" })
                    Get($"api/ActiveSlice/FREQE?param={key}");
                // Together, the six keys set the active slice to 7.15.
                Assert.Equal(7.15, radio.ActiveSlice.Freq);
                Assert.Equal("EXT1", Get("api/ActiveSlice/BW?param=EXT1"));
                Assert.Equal("EXT1", radio.ActiveSlice.Panadapter.Band);
                Assert.Equal("EXT12", Get("api/ActiveSlice/BW?param=EXT12"));
                // The letter parameter sends the mode to the second slice rather than to the
                // active one.
                Assert.Equal("USB", Get($"api/ActiveSlice/MODE?param=USB&letter={other.Letter}"));
                Assert.Equal("USB", other.DemodMode);
                // An unknown command still comes back with a success status, carrying the text Bad
                // Request.
                Assert.Equal("Bad Request", Get("api/ActiveSlice/NOSUCH"));
                other.Mute = false;
                Assert.Equal("ON", Get($"api/ActiveSlice/MUTEM?param={other.Index}"));
                Assert.True(other.Mute);
            }
            finally
            {
                other.Close();
                // Restoring the original bound client ID keeps later tests in the collection from
                // starting with this test's binding.
                radio.BoundClientID = bound;
            }
        }

        [Fact]
        public void RadioInfoWithNoAcceptHeaderIsJson()
        {
            Assert.Equal(radio.Serial, (string)JObject.Parse(Get("api/Radio/RADIOINFO"))["SERIAL"]);
        }

        [Fact]
        public void SteppIRNotConfigured()
        {
            Assert.Equal(StandInRadio.Text(-648336648), Get("api/SteppIR/Open?param=true"));
        }

        [Fact]
        public void StoredShortcutActionChangesRadio()
        {
            foreach (Slice s in radio.SliceList)
                s.Mute = false;
            var entry = new ShortcutEntry { Order = 1, SpotAction = ActionList.MUTEALL, Name = "mute" };
            // Stored as "order|action number|name" and read back, as the hotkey list is.
            ShortcutEntry.ParseEntry(entry.ToString()).RunSpotAction();
            Assert.True(radio.SliceList.All(s => s.Mute));
            foreach (Slice s in radio.SliceList)
                s.Mute = false;
        }

        [Fact]
        public void EveryActionTheShortcutEditorOffersIsBound()
        {
            foreach (ActionList act in Enum.GetValues(typeof(ActionList)))
                Assert.True(act == ActionList.None || RadioHotkeyHelper.ActBind(act) != null, act.ToString());
        }
    }
}
