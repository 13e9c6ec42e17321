/*
 * Hosts the OWIN self-hosted REST API and decides which clients may use it. StartWebServer chooses
 * a port, binds it for http and optionally https, and keeps the returned host in webServerInstance
 * so that StopWebServer can dispose it later. If startup fails, the whole exception chain is
 * traced and also shown in a dialog. AllowIP checks each client's IP address against the
 * comma-separated "WebAllowIpList" setting. GetAllLocalIPs collects the addresses of network
 * interfaces that are up.
 */
using Microsoft.Owin.Hosting;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Web.Http.Controllers;
using Microsoft.Owin;
using Newtonsoft.Json;
using System.Net.Http;
using System.Windows;
using Flex.UiWpfFramework.Config;
using Newtonsoft.Json.Linq;
using Owin;
using Flex.Smoothlake.FlexLib;

namespace FRStack.OWIN
{
    public class WebAppHost
    {
        // Keep a reference to the web app
        public static IDisposable webServerInstance = null;

        public static Flex.Smoothlake.FlexLib.Radio GlobalRadio { get; set; }

        /// <summary>
        /// Start the WEB Server
        /// </summary>
        public static void StartWebServer()
        {
            // Default Port
            int PortNbr = 13522;

            // Set the szPort number the Owin Servier uses to listen for requests
            var szPort = ConfigurationManager.AppSettings["webport"];

            // use the startup configuration value entered to override config file 
            bool startConfigEntered = !string.IsNullOrEmpty(startInf.GetWebPort());
            // A port given at startup overrides the "webport" config value, even when it is not
            // numeric.
            if (startConfigEntered)
            {
                szPort = startInf.GetWebPort();
            }

            try
            {
                // A non-numeric value such as "abc" throws here, and the catch leaves 13522 in
                // place.
                PortNbr = Convert.ToInt32(szPort);
            }
            catch { /* Gobble up any conversion exceptions, assume port default always works*/ }

            // Create and populate the WEP API configuration structure
            StartOptions options = new StartOptions();

            #region Use Only http and not both http and https
            // The null-conditional treats a missing setting as not "true", so both schemes are
            // bound; "True" also matches because the value is lowercased.
            bool httpOnly = (ConfigurationManager.AppSettings["httpOnly"]?.ToLower() == "true");
            if (httpOnly)
            {
                options.Urls.Add(string.Format("http://*:{0}/", PortNbr));
            }
            else
            {
                // Listen to anyone who asks, on the port specified
                options.Urls.Add(string.Format("http://*:{0}/", PortNbr));
                // http and https share the same port number, with "*" matching any host name.
                options.Urls.Add(string.Format("https://*:{0}/", PortNbr));
            }
            #endregion

            // Registers MyTraceOutputFactory by its assembly-qualified name under the
            // ITraceOutputFactory key, so the OWIN host creates its trace output from that type.
            options.Settings.Add(typeof(Microsoft.Owin.Hosting.Tracing.ITraceOutputFactory).FullName, typeof(MyTraceOutputFactory).AssemblyQualifiedName);
            try
            {
                // Start the service host listener
                // HttpServer/Startup.cs describes and configures the web service
                webServerInstance = WebApp.Start<Startup>(options);
            }
            catch (Exception ex)
            {
                string s = "OWIN WEB SERVER ERROR:";

                // Walks the exception and its inner exceptions so every message goes into one
                // report.
                Exception e = ex;
                while (e != null)
                {
                    s += "\n" + e.Message;
                    // Only an HttpListenerException with this HResult adds the port-reservation
                    // advice, which names the chosen port.
                    if (e is HttpListenerException && ((HttpListenerException)e).HResult == -2147467259)  // url in use
                    {
                        s += string.Format("\n\nThe most common cause of the access being denied is that the TCP port {0} selected in configuration has been reserved and is not available.  Attempt to change the port in configuration or restart the box.\n\nVerify Port with the Admin > Show Netsh Commands menu item command netsh http show urlacl.  If port is not present issue reserve command from Admin > Netsh Commands > Add urlacl and select Port {0}", PortNbr);
                    }
                    e = e.InnerException;
                }

                // The error is written to the core trace as event 102 before the dialog blocks on
                // the user.
                TraceSource debugTraceSource = TraceManager.GetInstance().GetCoreTrace();
                debugTraceSource.TraceEvent(TraceEventType.Error, 102, s);

                var DialogStatusEntry = new MessageDialog(0);
                DialogStatusEntry.Show(s, "FRStack REST API", MessageBoxButton.OK, MessageBoxImage.Warning);
                    
            }
        }

        /// <summary>
        /// Appends to the lists the caller supplies and never clears them, so calling it twice with
        /// the same lists adds each address twice.
        /// </summary>
        private static void GetAllLocalIPs(List<string> ipv4, List<string> ipv6)
        {
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface adapter in nics)
            {
                // Interfaces that are down or in any other state contribute nothing.
                if (adapter.OperationalStatus == OperationalStatus.Up)
                {
                    IPInterfaceProperties properties = adapter.GetIPProperties();
                    // Addresses that are neither IPv4 nor IPv6 are ignored.
                    foreach (UnicastIPAddressInformation unicastIPAddressInformation in properties.UnicastAddresses)
                    {
                        if (unicastIPAddressInformation.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            // IPv4
                            ipv4.Add(unicastIPAddressInformation.Address.ToString());
                        }
                        else if (unicastIPAddressInformation.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                        {
                            // IPv6
                            ipv6.Add(unicastIPAddressInformation.Address.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stop the Web Server
        /// </summary>
        public static void StopWebServer()
        {
            // Setting the field to null makes a second call do nothing and lets StartWebServer run
            // again.
            if (webServerInstance != null) webServerInstance.Dispose();
            webServerInstance = null;
        }
		/// <summary>
		/// Returns true when the allow-list setting is empty or missing. Otherwise it returns true
		/// only when the caller's remote address matches an entry in the list.
		/// </summary>
		public static bool AllowIP(HttpRequestContext ctx)
        {
            // Gets the client ip address and accept the request only if it is in the list
            string WebAllowIpList = ConfigurationManager.AppSettings["WebAllowIpList"];
            if (!string.IsNullOrEmpty(WebAllowIpList))
            {
                var _IpList = WebAllowIpList.Split(',').ToList();
                // Reflection reads the public instance Request property of the context's runtime
                // type; if that property is absent, the request is denied.
                var prop = ctx.GetType().GetProperty("Request", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetProperty);
                if (prop == null) return false;
                var request = (prop.GetValue(ctx) as HttpRequestMessage)?.GetOwinContext();
                string ip = request?.Request?.RemoteIpAddress;
                // If no remote address can be reached through the OWIN context, the request is
                // denied.
                if (ip == null) return false;
                // Ipv6 parsing
                var ipas = IPAddress.Parse(ip);
                var _Ipexist = _IpList.Where(a => a.Trim().Equals(ip, StringComparison.InvariantCultureIgnoreCase)).Any();
                return  _Ipexist;
            }
            else
            {
                // A missing or empty allow-list admits every client.
                return true;
            }
        }
    }
}
