using System.Windows.Interop;

/// <summary>
/// Counts the dialogs the program has open (each caller adds one before ShowDialog and takes it
/// off after), so auto-shrink leaves the main window alone while a dialog is up.
/// </summary>
internal static class DialogDepth
{
    static int depth;

    public static int GetDepth() => depth;

    public static void SetDepth(int value) => depth = value;

    /// <summary>True while any WPF window of this thread is shown with ShowDialog.</summary>
    public static bool IsModalActive() => ComponentDispatcher.IsThreadModal;
}
