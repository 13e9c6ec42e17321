/*
 * Pairs a menu label and enabled and hidden flags with an async function taking object arguments.
 */
using System;
using System.Threading.Tasks;

namespace FRStack
{
    public class RadioFunctionItem
    {
        public string menu { get; set; }
        public bool enabled { get; set; }
        public bool hidden { get; set; }

        public Func<object[], Task<object>> rfunct { get; set; }
    }
}
