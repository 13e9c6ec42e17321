// Stand-in for the radio vendor's client library (a device library), written from the project's
// call sites: number parsing used by the project's text converters.
using System.Globalization;

namespace Flex.Util
{
    public static class StringHelper
    {
        // Callers turn ',' into '.' first, so by default the text is read culture-invariant.
        public static bool TryParseDouble(string s, out double d, bool currentCulture = false)
        {
            return double.TryParse(s, NumberStyles.Float, Culture(currentCulture), out d);
        }

        public static bool TryParseFloat(string s, out float f, bool currentCulture)
        {
            return float.TryParse(s, NumberStyles.Float, Culture(currentCulture), out f);
        }

        private static CultureInfo Culture(bool currentCulture)
        {
            return currentCulture ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture;
        }
    }
}
