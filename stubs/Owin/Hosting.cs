// Small working replacement of the OWIN host packages (Microsoft.Owin.Hosting and its Tracing part), which
// no registry here serves: WebApp.Start runs the Startup's pipeline on System.Net.HttpListener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Hosting.Tracing;
using Owin;

namespace Microsoft.Owin.Hosting.Tracing
{
    public interface ITraceOutputFactory
    {
        TextWriter Create(string outputFile);
    }
}

namespace Microsoft.Owin.Hosting
{
    /// <summary>
    /// The package's StartOptions also has Port, AppStartup and ServerFactory; this one has none of
    /// them.
    /// </summary>
    public class StartOptions
    {
        public IList<string> Urls { get; } = new List<string>();
        public IDictionary<string, string> Settings { get; } = new Dictionary<string, string>();
    }

    public static class WebApp
    {
        sealed class AppBuilder : IAppBuilder
        {
            public readonly List<Func<IOwinContext, Func<Task>, Task>> Steps = new List<Func<IOwinContext, Func<Task>, Task>>();
            /// <summary>
            /// Owin's IAppBuilder takes any middleware object and has Properties, New and Build;
            /// this builder only records context-and-next steps, which run in the order added.
            /// </summary>
            public IAppBuilder Use(Func<IOwinContext, Func<Task>, Task> step) { Steps.Add(step); return this; }
        }

        public static IDisposable Start<TStartup>(StartOptions options)
        {
            TextWriter trace = Console.Error;
            if (options.Settings.TryGetValue(typeof(ITraceOutputFactory).FullName, out var factory))
                trace = ((ITraceOutputFactory)Activator.CreateInstance(Type.GetType(factory, true))).Create(null);

            var app = new AppBuilder();
            typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) })
                .Invoke(Activator.CreateInstance<TStartup>(), new object[] { app });

            var listener = new HttpListener();
            foreach (var url in options.Urls)
                listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext http;
                    try { http = await listener.GetContextAsync(); }
                    catch (Exception) { break; }
                    _ = Handle(new OwinContext(http), app.Steps, trace);
                }
            });
            return listener;
        }

        static async Task Handle(OwinContext ctx, List<Func<IOwinContext, Func<Task>, Task>> steps, TextWriter trace)
        {
            Task Run(int i)
            {
                if (i < steps.Count) return steps[i](ctx, () => Run(i + 1));
                ctx.Answer(HttpStatusCode.NotFound);
                return Task.CompletedTask;
            }
            try
            {
                await Run(0);
            }
            catch (Exception ex)
            {
                trace.WriteLine(ex);
                try { ctx.Answer(HttpStatusCode.InternalServerError); } catch (Exception) { }
            }
        }
    }
}
