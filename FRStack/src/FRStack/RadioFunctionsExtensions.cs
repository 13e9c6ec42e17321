using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FRStack
{
    public static class RadioFunctionsExtensions
    {
        /// <summary>
        /// Runs the item's function. Each argument goes in as a tag/value pair, the way the runner
        /// passes "FuncTrigger" and its argument; without arguments the function gets none.
        /// </summary>
        public static Task<object> Execute(this IRadioFunctions functions, RadioFunctionItem item, Dictionary<string, object> args = null)
        {
            return item.rfunct(args?.SelectMany(a => new[] { a.Key, a.Value }).ToArray() ?? new object[0]);
        }

        /// <summary>True when idx is a valid index of items.</summary>
        public static bool UBounds(this RadioFunctionItem[] items, int idx)
        {
            return items != null && idx >= 0 && idx < items.Length;
        }
    }
}
