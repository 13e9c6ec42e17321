/*
 * Keeps one shared list of option strings. A static constructor fills it once from StringTable
 * lookups, and the static Options property reads it or replaces it. The runtime runs that
 * constructor before the first use of Options, so readers always see the filled list. The setter
 * swaps in a whole new list, and the list is mutable by every caller.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace FRStack.Model
{
    internal sealed class UdpSliceDataOptions
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static List<string> options;

        static UdpSliceDataOptions()
        {
            // Nineteen entries are added in a fixed order, so each entry's index in the list
            // follows the order of these calls.
            Options = new List<string>();
			Options.Add(StringTable.GetString(-648336549));
			Options.Add(StringTable.GetString(-648329974));
			Options.Add(StringTable.GetString(-648327668));
			Options.Add(StringTable.GetString(-648327716));
			Options.Add(StringTable.GetString(-648327744));
			Options.Add(StringTable.GetString(-648327708));
			Options.Add(StringTable.GetString(-648327800));
			Options.Add(StringTable.GetString(-648327764));
			Options.Add(StringTable.GetString(-648327856));
			Options.Add(StringTable.GetString(-648321371));
			Options.Add(StringTable.GetString(-648318070));
			Options.Add(StringTable.GetString(-648321443));
			Options.Add(StringTable.GetString(-648336559));
			Options.Add(StringTable.GetString(-648336567));
			Options.Add(StringTable.GetString(-648336576));
			Options.Add(StringTable.GetString(-648336520));
			Options.Add(StringTable.GetString(-648336528));
			Options.Add(StringTable.GetString(-648316593));
			Options.Add(StringTable.GetString(-648336536));
        }

        public static List<string> Options
        {
            get
            {
                return options;
            }
            set
            {
                options = value;
            }
        }
    }
}
