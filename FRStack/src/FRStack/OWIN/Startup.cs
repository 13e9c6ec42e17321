/*
 * Builds the Web API pipeline for the OWIN host. Responses use JSON, with a plain-text formatter
 * placed ahead of it. Routing takes attribute routes plus two conventional routes, and a WebSocket
 * endpoint is served at /ws.
 */
using Microsoft.Owin;

using Owin;
using Owin.WebSocket.Extensions;
using System.Net.Http.Formatting;
using System.Web.Http;

namespace FRStack.OWIN
{
    public class Startup
    {

        // Use this method to add middleware.
        public void Configuration(IAppBuilder appBuilder)
        {
            var config = new HttpConfiguration();

            // remove xml
            config.Formatters.Clear();
            // add json
            config.Formatters.Add(new System.Net.Http.Formatting.JsonMediaTypeFormatter());

            // DefaultContractResolver keeps property names as they are declared on the returned
            // objects instead of camel-casing them.
            config.Formatters.JsonFormatter.SerializerSettings = new Newtonsoft.Json.JsonSerializerSettings()
            {
                ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver()
            };

            // normal attribute routes
            config.MapHttpAttributeRoutes();

            // legacy routes
            config.Routes.MapHttpRoute(
name: ("ActionApi"),
routeTemplate: ("api/{controller}/{action}/{id}/{param}"),
defaults: new { param = RouteParameter.Optional }
);

            // Conventional routes are tried in order, so "api/slice/GetSliceWorkerOne/5" matches
            // ActionApi first, with action GetSliceWorkerOne and id 5, and this shorter template
            // is reached only when that one fails.
            config.Routes.MapHttpRoute(
name: ("Api"),
routeTemplate: ("api/{controller}/{id}/{param}"),
defaults: new { param = RouteParameter.Optional }
 );

            // Putting the text formatter at index 0 ahead of JSON gives it precedence in content
            // negotiation whenever it can write the response type.
            config.Formatters.Insert(0, new PlainTextMediaTypeFormatter()); // use text as default

            appBuilder.UseWebApi(config);

            // Each connection to /ws is handled by ClientSocket, separately from the Web API
            // routes above.
            appBuilder.MapWebSocketRoute<ClientSocket>(("/ws"));
        }
    }
}
