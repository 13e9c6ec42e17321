// Small working replacement of the OWIN host packages (Owin, Microsoft.Owin and the Web API OWIN adapter),
// which no registry here serves: the app builder, the request context and UseWebApi.
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Web.Http.Hosting;
using Microsoft.Owin;

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        IOwinRequest Request { get; }
    }

    public interface IOwinRequest
    {
        string RemoteIpAddress { get; }
    }

    // One request as the host's pipeline steps see it.
    internal sealed class OwinContext : IOwinContext, IOwinRequest
    {
        public OwinContext(HttpListenerContext http) { Http = http; }
        public HttpListenerContext Http { get; }
        public IOwinRequest Request => this;
        public string RemoteIpAddress => Http.Request.RemoteEndPoint?.Address.ToString();

        public void Answer(HttpStatusCode status)
        {
            Http.Response.StatusCode = (int)status;
            Http.Response.Close();
        }
    }
}

namespace Owin
{
    public interface IAppBuilder
    {
        // Adds a pipeline step; the step calls next() to hand the request on.
        IAppBuilder Use(Func<IOwinContext, Func<Task>, Task> step);
    }

    // The request context controllers see; as the adapter's, its Request property is the request message.
    internal sealed class OwinHttpRequestContext : HttpRequestContext
    {
        public OwinHttpRequestContext(HttpRequestMessage request, HttpConfiguration config, bool isLocal)
        {
            Request = request;
            Configuration = config;
            IsLocal = isLocal;
            IncludeErrorDetail = config.IncludeErrorDetailPolicy == IncludeErrorDetailPolicy.Always
                || (config.IncludeErrorDetailPolicy != IncludeErrorDetailPolicy.Never && isLocal);
            VirtualPathRoot = "/";
        }

        public HttpRequestMessage Request { get; }
    }

    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            // Web API's own controller test, except that a type which cannot be loaded (on Mono, one whose
            // fields name WPF) is no controller instead of failing every request.
            configuration.Services.Replace(typeof(IHttpControllerTypeResolver), new DefaultHttpControllerTypeResolver(t =>
            {
                try { return t.IsClass && t.IsVisible && !t.IsAbstract && typeof(IHttpController).IsAssignableFrom(t)
                        && t.Name.Length > 10 && t.Name.EndsWith("Controller", StringComparison.OrdinalIgnoreCase); }
                catch (TypeLoadException) { return false; }
            }));
            var invoker = new HttpMessageInvoker(new HttpServer(configuration), true);
            return builder.Use(async (ctx, next) =>
            {
                var http = ((OwinContext)ctx).Http;
                var req = http.Request;
                using (var msg = new HttpRequestMessage(new HttpMethod(req.HttpMethod), req.Url))
                {
                    msg.Content = new StreamContent(req.InputStream);
                    foreach (string name in req.Headers)
                    {
                        var values = req.Headers.GetValues(name);
                        if (!msg.Headers.TryAddWithoutValidation(name, values))
                            msg.Content.Headers.TryAddWithoutValidation(name, values);
                    }
                    msg.Properties[OwinHttpRequestMessageExtensions.OwinContextKey] = ctx;
                    msg.SetRequestContext(new OwinHttpRequestContext(msg, configuration, req.IsLocal));
                    using (var resp = await invoker.SendAsync(msg, CancellationToken.None))
                    {
                        // As the Web API OWIN adapter does: no route matched, so the next step may take it.
                        if (resp.StatusCode == HttpStatusCode.NotFound
                            && msg.Properties.TryGetValue(HttpPropertyKeys.NoRouteMatched, out var nrm) && nrm is bool b && b)
                        {
                            await next();
                            return;
                        }
                        var body = resp.Content == null ? new byte[0] : await resp.Content.ReadAsByteArrayAsync();
                        var o = http.Response;
                        o.StatusCode = (int)resp.StatusCode;
                        if (resp.ReasonPhrase != null) o.StatusDescription = resp.ReasonPhrase;
                        foreach (var h in resp.Headers)
                            if (h.Key != "Transfer-Encoding") o.AddHeader(h.Key, string.Join(", ", h.Value));
                        if (resp.Content != null)
                            foreach (var h in resp.Content.Headers)
                                if (h.Key != "Content-Length") o.AddHeader(h.Key, string.Join(", ", h.Value));
                        o.ContentLength64 = body.Length;
                        await o.OutputStream.WriteAsync(body, 0, body.Length);
                        o.Close();
                    }
                }
            });
        }
    }
}

namespace System.Net.Http
{
    // As the Web API OWIN adapter's: the OWIN context a request message came in with.
    public static class OwinHttpRequestMessageExtensions
    {
        internal const string OwinContextKey = "MS_OwinContext";

        public static IOwinContext GetOwinContext(this HttpRequestMessage request) =>
            request.Properties.TryGetValue(OwinContextKey, out object context) ? context as IOwinContext : null;
    }
}
