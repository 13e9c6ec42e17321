/*
 * Holds the font sizes and brushes shared by the station, radio and favorite buttons as static
 * state, which LoadButtonStyles fills from named styles in the user settings. Every value stays
 * null or zero until LoadButtonStyles has run, so it has to run before any button reads these
 * properties. Each call builds new SolidColorBrush objects and replaces the old ones, and a
 * reference read before a later call still points at the earlier brush.
 */
using System.Windows.Media;
using System.Diagnostics;
namespace FRStack.Model
{
    /// <summary>
    /// Has only static members, so every instance shares one set of values.
    /// </summary>
    public sealed class FRButtonInfo
    {
        #region button panel setup

        // station/radio buttons
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static int _buttonFontSize;
        public static int ButtonFontSize { get { return _buttonFontSize; } set { _buttonFontSize = value; } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static Brush _buttonForeBrush;
        public static Brush ButtonForeBrush { get { return _buttonForeBrush; } set { _buttonForeBrush = value; } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static Brush _buttonBackBrush;
        public static Brush ButtonBackBrush { get { return _buttonBackBrush; } set { _buttonBackBrush = value; } }

        /// <summary>
        /// The mode backgrounds differ only in fill. Buttons of every mode share ButtonFontSize and
        /// ButtonForeBrush.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static Brush _buttonSsbBackBrush;
        public static Brush ButtonSsbBackBrush { get { return _buttonSsbBackBrush; } set { _buttonSsbBackBrush = value; } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static Brush _buttonCwBackBrush;
        public static Brush ButtonCwBackBrush { get { return _buttonCwBackBrush; } set { _buttonCwBackBrush = value; } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static Brush _buttonDvBackBrush;
        public static Brush ButtonDvBackBrush { get { return _buttonDvBackBrush; } set { _buttonDvBackBrush = value; } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static Brush _buttonDigBackBrush;
        public static Brush ButtonDigBackBrush { get { return _buttonDigBackBrush; } set { _buttonDigBackBrush = value; } }
        /// <summary>
        /// Unlike the other brushes, this one comes from no setting and is always dark gray after
        /// loading.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static Brush _scanSkipBackBrush;
        public static Brush ScanSkipBackBrush { get { return _scanSkipBackBrush; } set { _scanSkipBackBrush = value; } }

        // favorite buttons
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static int _favoriteFontSize;
        /// <summary>
        /// Favorites have their own size and foreground, taken from FavoriteStyle rather than from
        /// ButtonStyle.
        /// </summary>
        public static int FavoriteFontSize { get { return _favoriteFontSize; } set { _favoriteFontSize = value; } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static Brush _favoriteForeBrush;
        public static Brush FavoriteForeBrush { get { return _favoriteForeBrush; } set { _favoriteForeBrush = value; } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static Brush _favoriteBackBrush;
        public static Brush FavoriteBackBrush { get { return _favoriteBackBrush; } set { _favoriteBackBrush = value; } }

        #endregion

        /// <summary>
        /// Resolves each style name from the settings through StyleConfig.Lookup and wraps its
        /// colors in new brushes. The same local is reused for every lookup. Only ButtonStyle and
        /// FavoriteStyle supply a font size and foreground color.
        /// </summary>
        public static void LoadButtonStyles()
        {
            // ButtonStyle is the base: it sets the size, the text color and the default background
            // for every station button.
            StyleConfig style = StyleConfig.Lookup( Properties.Settings.Default.ButtonStyle );
            ButtonFontSize = style.FontSize;
            ButtonForeBrush = new SolidColorBrush( style.ForeColor );
            ButtonBackBrush = new SolidColorBrush( style.BackColor );

            // Only BackColor is taken from the mode styles, so their font size and foreground have
            // no effect here.
            style = StyleConfig.Lookup( Properties.Settings.Default.ButtonSsbStyle );
            ButtonSsbBackBrush = new SolidColorBrush( style.BackColor );

            style = StyleConfig.Lookup( Properties.Settings.Default.ButtonCwStyle );
            ButtonCwBackBrush = new SolidColorBrush( style.BackColor );

            style = StyleConfig.Lookup( Properties.Settings.Default.ButtonDvStyle );
            ButtonDvBackBrush = new SolidColorBrush( style.BackColor );

            style = StyleConfig.Lookup( Properties.Settings.Default.ButtonDigStyle );
            ButtonDigBackBrush = new SolidColorBrush( style.BackColor );

            ScanSkipBackBrush = new SolidColorBrush( Colors.DarkGray );

            style = StyleConfig.Lookup( Properties.Settings.Default.FavoriteStyle );
            FavoriteFontSize = style.FontSize;
            FavoriteForeBrush = new SolidColorBrush( style.ForeColor );
            FavoriteBackBrush = new SolidColorBrush( style.BackColor );
        }
    }
}
