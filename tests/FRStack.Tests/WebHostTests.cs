using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Flex.Smoothlake.FlexLib;
using FRStack.OWIN;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FRStack.Tests
{
    // The program's Startup served as WebAppHost serves it, on a loopback port the test picks.
    // The test project's app.config sets WebAllowIpList to 127.0.0.1.
    [Collection(StandInRadio.Name)]
    public class WebHostTests
    {
        static IDisposable Start(out int port)
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            // Port 0 lets the system pick a free port, which is read and released so the web host
            // can bind to it.
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var options = new StartOptions();
            options.Urls.Add($"http://127.0.0.1:{port}/");
            // The trace output setting names MyTraceOutputFactory by its assembly-qualified name,
            // so the hosting layer uses that factory for its trace output.
            options.Settings.Add(typeof(Microsoft.Owin.Hosting.Tracing.ITraceOutputFactory).FullName, typeof(MyTraceOutputFactory).AssemblyQualifiedName);
            return WebApp.Start<Startup>(options);
        }

        [Fact]
        public async Task GetReachesAControllerAsTextAndTheAllowListRefusesOtherCallers()
        {
            Radio radio = StandInRadio.Connected();
            radio.RequestTNF(14.1, 0);
            radio.RequestTNF(14.2, 0);
            // The two notches just requested are the last two entries in the list: the first is
            // removed through the API, and the second must survive the refused request.
            TNF removed = radio.TNFList[radio.TNFList.Count - 2], kept = radio.TNFList[radio.TNFList.Count - 1];
            string remove = $"/api/TNF/{StandInRadio.Text(-648334050)}?param="; // the hidden "remove notch" id
            WebAppHost.GlobalRadio = radio;
            try
            {
                using (Start(out int port))
                using (var http = new HttpClient())
                {
                    var reply = await http.GetAsync($"http://127.0.0.1:{port}{remove}{removed.ID}");
                    Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
                    Assert.Equal("text/plain", reply.Content.Headers.ContentType.MediaType);
                    Assert.Equal(StandInRadio.Text(-648336622), await reply.Content.ReadAsStringAsync());
                    Assert.DoesNotContain(removed, radio.TNFList);

                    // the same command from 127.0.0.2, which is not on the list
                    using (var tcp = new TcpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0)))
                    {
                        tcp.Connect(IPAddress.Loopback, port);
                        var stream = tcp.GetStream();
                        var request = Encoding.ASCII.GetBytes($"GET {remove}{kept.ID} HTTP/1.1\r\nHost: 127.0.0.1:{port}\r\nConnection: close\r\n\r\n");
                        stream.Write(request, 0, request.Length);
                        // A caller off the allow list gets status 500 instead of having the
                        // command run.
                        Assert.StartsWith("HTTP/1.1 500", new StreamReader(stream).ReadLine());
                    }
                    Assert.Contains(kept, radio.TNFList);
                }
            }
            finally
            {
                WebAppHost.GlobalRadio = null;
                kept.Close();
            }
        }

        [Fact]
        public async Task WebSocketClientReceivesTheMeters()
        {
            Radio radio = StandInRadio.Bound(out _, out _);
            MeterBroadcaster broadcaster = MeterBroadcaster.Instance();
            broadcaster.Reset();
            broadcaster.fradio = radio;
            try
            {
                using (Start(out int port))
                using (var ws = new ClientWebSocket())
                {
                    await ws.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/ws"), CancellationToken.None);
                    // Waiting up to 2 s, in 200 steps of 10 ms, for the server to register the
                    // socket keeps the publish from going out before anyone is listening.
                    for (int i = 0; i < 200 && !WebSocketBroadcaster.HasConnections(); i++)
                        await Task.Delay(10);
                    // The stand-in reports its meters when it starts transmitting.
                    radio.MoxRadio = true;
                    MeterBroadcaster.PublishMeters();

                    var buffer = new byte[65536];
                    int count = 0;
                    WebSocketReceiveResult part;
                    do
                    {
                        // A message can arrive in several frames, so each read appends at offset
                        // count, with a fresh 5 s timeout, until EndOfMessage.
                        part = await ws.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), new CancellationTokenSource(5000).Token);
                        count += part.Count;
                    } while (!part.EndOfMessage);
                    JObject info = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, count));
                    Assert.Equal(radio.Callsign, (string)info["callsign"]);
                    Assert.Equal("S648327668", (string)info["meters"]["S648336019"]); // MOX on (hidden texts)
                }
            }
            finally
            {
                radio.MoxRadio = false;
                broadcaster.fradio = null;
                broadcaster.CloseSockets();
            }
        }
    }
}
