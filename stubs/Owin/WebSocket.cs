// Small working replacement of the OWIN host packages (Owin.WebSocket and its Extensions), which no registry
// here serves: a websocket route on the host's pipeline that drives a WebSocketConnection.
using System;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Owin;
using Owin.WebSocket;

namespace Owin.WebSocket
{
    /// <summary>
    /// The library's class also offers SendBinary and Close; this one can send only text and leaves
    /// closing to the peer or to Run.
    /// </summary>
    public abstract class WebSocketConnection
    {
        readonly int maxMessageSize;
        readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        System.Net.WebSockets.WebSocket socket;

        protected WebSocketConnection(int maxMessageSize) { this.maxMessageSize = maxMessageSize; }

        public virtual Task OnMessageReceived(ArraySegment<byte> message, WebSocketMessageType type) => Task.CompletedTask;
        public virtual void OnOpen() { }
        public virtual void OnClose(WebSocketCloseStatus? closeStatus, string closeStatusDescription) { }
        public virtual bool AuthenticateRequest(IOwinRequest request) => true;

        // Sends one at a time, as the library's send queue does.
        public async Task SendText(byte[] buffer, bool endOfMessage)
        {
            await sendLock.WaitAsync();
            try { await socket.SendAsync(new ArraySegment<byte>(buffer), WebSocketMessageType.Text, endOfMessage, CancellationToken.None); }
            finally { sendLock.Release(); }
        }

        internal async Task Run(System.Net.WebSockets.WebSocket ws)
        {
            socket = ws;
            OnOpen();
            var buffer = new byte[maxMessageSize];
            try
            {
                while (ws.State == WebSocketState.Open)
                {
                    int count = 0;
                    WebSocketReceiveResult r;
                    do
                    {
                        if (count == buffer.Length)
                        {
                            await ws.CloseAsync(WebSocketCloseStatus.MessageTooBig, "", CancellationToken.None);
                            return;
                        }
                        r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), CancellationToken.None);
                        count += r.Count;
                    } while (!r.EndOfMessage);
                    if (r.MessageType == WebSocketMessageType.Close) break;
                    await OnMessageReceived(new ArraySegment<byte>(buffer, 0, count), r.MessageType);
                }
                if (ws.State == WebSocketState.CloseReceived)
                    await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            }
            catch (Exception) { } // the peer went away
            finally
            {
                OnClose(ws.CloseStatus, ws.CloseStatusDescription);
            }
        }
    }
}

namespace Owin.WebSocket.Extensions
{
    public static class OwinExtension
    {
        /// <summary>
        /// The library's overload also takes a service locator; here each matching request gets a
        /// new T from its parameterless constructor.
        /// </summary>
        public static void MapWebSocketRoute<T>(this IAppBuilder app, string route)
            where T : WebSocketConnection
        {
            app.Use(async (ctx, next) =>
            {
                var http = ((OwinContext)ctx).Http;
                var path = http.Request.Url.AbsolutePath;
                if (path != route && !path.StartsWith(route.TrimEnd('/') + "/", StringComparison.Ordinal))
                {
                    await next();
                    return;
                }
                var connection = Activator.CreateInstance<T>();
                if (!connection.AuthenticateRequest(ctx.Request))
                    ((OwinContext)ctx).Answer(HttpStatusCode.Unauthorized);
                else if (http.Request.IsWebSocketRequest)
                    using (var ws = (await http.AcceptWebSocketAsync(null)).WebSocket)
                        await connection.Run(ws);
                else if (string.Equals(http.Request.Headers["Upgrade"], "websocket", StringComparison.OrdinalIgnoreCase))
                    await MonoUpgrade(http, connection);
                else
                    ((OwinContext)ctx).Answer(HttpStatusCode.BadRequest);
            });
        }

        // Mono's HttpListener cannot accept websockets: answer 101 on its connection's stream and let Mono's
        // managed websocket run over that stream.
        static async Task MonoUpgrade(HttpListenerContext http, WebSocketConnection connection)
        {
            const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
            var cnc = typeof(HttpListenerContext).GetField("cnc", Private)?.GetValue(http);
            var stream = cnc?.GetType().GetField("stream", Private)?.GetValue(cnc) as Stream;
            var close = cnc?.GetType().GetMethod("Close", Private, null, new[] { typeof(bool) }, null);
            var create = typeof(System.Net.WebSockets.WebSocket).GetMethod("CreateFromStream",
                new[] { typeof(Stream), typeof(bool), typeof(string), typeof(TimeSpan) });
            if (stream == null || close == null || create == null)
                throw new PlatformNotSupportedException("This HttpListener cannot be upgraded to a websocket.");

            // The accept value is the base64 SHA-1 of the client's key followed by the fixed GUID
            // of the websocket standard, which the client checks before it treats the socket as
            // open.
            string accept;
            using (var sha1 = SHA1.Create())
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(
                    http.Request.Headers["Sec-WebSocket-Key"] + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            var head = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n"
                + "Sec-WebSocket-Accept: " + accept + "\r\n\r\n");
            await stream.WriteAsync(head, 0, head.Length);
            try
            {
                await connection.Run((System.Net.WebSockets.WebSocket)create.Invoke(null, new object[] { stream, true, null, TimeSpan.FromSeconds(30) }));
            }
            finally
            {
                close.Invoke(cnc, new object[] { true });
            }
        }
    }
}
