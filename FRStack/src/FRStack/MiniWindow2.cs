namespace FRStack
{
    /// <summary>
    /// The second band-stack mini window (menu "mini window 2", MainWinState bit 16): the same
    /// view as MiniWindow (MiniWindow.xaml and its code), opened and closed on its own.
    /// </summary>
    public sealed class MiniWindow2 : MiniWindow
    {
    }
}
