// Stand-in for the radio vendor's client library (a device library), written from the project's
// call sites: the small WPF helpers that come with it. Only these name WPF types; the radio-side
// types do not, so that they load where WPF is missing.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;

namespace Flex.UiWpfFramework
{
    public static class InvokeHelper
    {
        // Runs the action now on the dispatcher's thread, or posts it there from any other thread.
        public static void BeginInvokeIfNeeded(Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(action);
        }
    }
}

namespace Flex.UiWpfFramework.Utils
{
    // A placement is "left,top,width,height,state" (invariant culture).
    public static class WindowPlacement
    {
        public static string GetPlacement(Window window)
        {
            Rect r = window.RestoreBounds.IsEmpty ? new Rect(window.Left, window.Top, window.Width, window.Height) : window.RestoreBounds;
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}", r.Left, r.Top, r.Width, r.Height, window.WindowState);
        }

        // Text that is not a placement leaves the window as it is.
        public static void SetPlacement(Window window, string placement)
        {
            string[] parts = (placement ?? string.Empty).Split(',');
            double[] v = new double[4];
            for (int i = 0; i < 4; i++)
                if (parts.Length != 5 || !double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                    return;
            if (!Enum.TryParse(parts[4], out WindowState state))
                return;
            window.Left = v[0];
            window.Top = v[1];
            window.Width = v[2];
            window.Height = v[3];
            window.WindowState = state == WindowState.Minimized ? WindowState.Normal : state;
        }
    }

    public static class WindowHelper
    {
        public static void SetTopMost(Window window)
        {
            window.Topmost = true;
        }
    }
}

namespace Flex.UiWpfFramework.Config
{
    // The project imports this namespace but uses nothing from it.
    internal static class NamespaceAnchor
    {
    }
}

namespace Util
{
    public static class WpfHelpers
    {
        public static void ThreadSpacedMessageBox(string message)
        {
            MessageBox.Show(message);
        }
    }
}
