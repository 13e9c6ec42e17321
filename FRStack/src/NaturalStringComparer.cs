using System;
using System.Collections.Generic;

/// <summary>
/// Comparer class used to sort Slice names
/// </summary>
internal sealed class NaturalStringComparer : IComparer<string>
{
    #region Member Variables

    /// <summary>
    /// Character markers separating slice numeral from slice letter
    /// </summary>
    private static readonly char[] seperatingChars;

    #endregion Member Variables

    #region Constructor

    /// <summary>
    /// Constructor for comparer class
    /// </summary>
    static NaturalStringComparer()
    {
        seperatingChars = "-_ ".ToCharArray();
    }

    #endregion Constructor

    #region Methods: Public

    /// <summary>
    /// Comparison function that compares two slice names in their correct relative position
    /// </summary>
    /// <param name="x">First slice name to compare</param>
    /// <param name="y">Second slice name to compare</param>
    /// <returns>1 if first name greater, -1 if first name is lesser and 0 if equal</returns>
    public int Compare(string? x, string? y)
    {
        // Surrounding whitespace of x is dropped.
        x = x?.Trim();

        int intX, intY = 0;

        try
        {
            intX = int.MaxValue;
            intY = int.MaxValue;

            int seperatingCharIndexInX = x!.ToLower().IndexOfAny(seperatingChars);
            int seperatingCharIndexInY = y!.ToLower().IndexOfAny(seperatingChars);

            // The numeric-prefix rule applies only when both names have a separator after at least
            // one leading character. "10-A" sorts after "2-B" because 10 > 2, where plain text
            // order would put it first.
            if (seperatingCharIndexInX > 0 && seperatingCharIndexInY > 0)
            {
                // contains a seperating character so compare the numeric prefixes first
                intX = Convert.ToInt32(x.Substring(0, seperatingCharIndexInX));
                intY = Convert.ToInt32(y!.Substring(0, seperatingCharIndexInY));

                if (intX == intY)
                {
                    // Equal numbers fall back to case-insensitive order of the remainder,
                    // separator included.
                    return String.Compare(x.Substring(seperatingCharIndexInX), y!.Substring(seperatingCharIndexInY), true);
                }
                else
                {
                    return intX - intY;
                }
            }
        }
        catch
        {
        }

        // Null input, a non-numeric prefix or a missing separator all land here as a plain
        // case-insensitive comparison. Null sorts before any string.
        return String.Compare(x, y, true);
    }

    #endregion Methods: Public
}
