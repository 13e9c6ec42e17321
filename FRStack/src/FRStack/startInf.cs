/*
 * Holds process-wide startup settings in static fields behind getter and setter pairs, so every
 * caller shares a single copy. Setters store values as given without checks. Every value is null
 * until it is set, except the band-stack file, which the static constructor fills, and the Hotkeys
 * flag.
 */
using System;

namespace FRStack
{
    public sealed class startInf
    {
        /// <summary>
        /// The band-stack file name defaults to "respondTab" until a caller overrides it.
        /// </summary>
        static startInf()
        {
            SetBandStackFile("respondTab");
        }

        private static string appName;
        public static string GetAppName()
        {
            return appName;
        }

        public static void SetAppName(string value)
        {
            appName = value;
        }

        private static string appPath;
        public static string GetAppPath()
        {
            return appPath;
        }

        public static void SetAppPath(string value)
        {
            appPath = value;
        }

        private static string webPort;
        public static string GetWebPort()
        {
            return webPort;
        }

        public static void SetWebPort(string value)
        {
            webPort = value;
        }

        /// <summary>
        /// An auto-property that defaults to false; unlike the other settings, it has no getter and
        /// setter methods.
        /// </summary>
        public static bool Hotkeys { get; set; } = false;

        private static string launchArguments;
        public static string GetLaunchArguments()
        {
            return launchArguments;
        }

        public static void SetLaunchArguments(string value)
        {
            launchArguments = value;
        }

        /// <summary>
        /// Assigned by the static constructor before any member of the class is first used, so
        /// GetBandStackFile does not return null unless null is set later.
        /// </summary>
        private static string bandStackFile;
        public static string GetBandStackFile()
        {
            return bandStackFile;
        }

        public static void SetBandStackFile(string value)
        {
            bandStackFile = value;
        }

        /// <summary>
        /// Nullable, so that null can mean that no window state has been set.
        /// </summary>
        private static System.Nullable<System.Windows.WindowState> windowState;
        public static System.Nullable<System.Windows.WindowState> GetWindowState()
        {
            return windowState;
        }

        public static void SetWindowState(System.Nullable<System.Windows.WindowState> value)
        {
            windowState = value;
        }
    }
}
