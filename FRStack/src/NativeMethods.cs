/*
 * Declares user32 functions for registering and releasing global hotkeys and for hiding a window's
 * caret; SetLastError lets callers read Marshal.GetLastWin32Error after a failure.
 */
using System;

internal static class NativeMethods
{
    [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
    internal static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

    [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
    internal static extern bool UnregisterHotKey(IntPtr hWnd, int id);

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    internal static extern bool HideCaret(IntPtr hWnd);
}
