/*
 * Holds only string constants, each spelled exactly as its own identifier, so text taken from here
 * names the colour it was declared for, and a misspelt constant fails when compiling rather than
 * when the name is looked up.
 */
namespace FRStack
{
    /// <summary>
    /// Colour names accepted in a MatchStringToSolidColorBrush parameter; each is the name of the
    /// System.Windows.Media.Colors member it selects.
    /// </summary>
    public static class WpfColors
    {
        public const string Black = "Black";
        public const string Blue = "Blue";
        public const string Brown = "Brown";
        public const string Cyan = "Cyan";
        public const string DarkGray = "DarkGray";
        public const string Firebrick = "Firebrick";
        public const string Gray = "Gray";
        public const string Green = "Green";
        public const string LightBlue = "LightBlue";
        public const string LightGray = "LightGray";
        public const string LightGreen = "LightGreen";
        public const string Orange = "Orange";
        public const string Red = "Red";
        public const string Transparent = "Transparent";
        public const string Violet = "Violet";
        public const string White = "White";
        public const string Yellow = "Yellow";
    }
}
