namespace FRStack
{
    /// <summary>
    /// The level the spot menu starts at (MainWindow.SpotMenuStartIndex).
    /// </summary>
    public enum SpotMenuLevels
    {
        SpotMenu,
        SpeInfoMenu
    }
}
