// The program's own texts are kept in a hidden string table that is not part of these sources.
// This class stands in for it: GetString returns the id itself as text, "S" followed by the id's
// digits, so that a text used as an element name is a valid one. Nothing is decoded and no text
// is recovered.
using System.Globalization;

internal static class StringTable
{
    public static string GetString(int id)
    {
        return "S" + id.ToString(CultureInfo.InvariantCulture).TrimStart('-');
    }
}
