using System.Globalization;
using System.Windows.Media;

namespace FRStack
{
    /// <summary>
    /// One button style: font size, text colour and back colour. It is kept in the Button*Style
    /// and FavoriteStyle settings as "size,#AARRGGBB,#AARRGGBB" (ToString writes it, Lookup reads
    /// it back); an empty or unreadable setting gives the default style.
    /// </summary>
    public sealed class StyleConfig
    {
        public int FontSize { get; set; } = 12;
        public Color ForeColor { get; set; } = Colors.Black;
        public Color BackColor { get; set; } = Colors.LightGray;

        public static StyleConfig Lookup(string setting)
        {
            var style = new StyleConfig();
            var parts = (setting ?? "").Split(',');
            if (parts.Length == 3 && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var size))
            {
                try
                {
                    var fore = (Color)ColorConverter.ConvertFromString(parts[1]);
                    var back = (Color)ColorConverter.ConvertFromString(parts[2]);
                    style.FontSize = size;
                    style.ForeColor = fore;
                    style.BackColor = back;
                }
                catch (System.FormatException)
                {
                }
            }
            return style;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", FontSize, ForeColor, BackColor);
        }
    }
}
