/*
 * Combinable modifier-key bits whose values match user32's MOD_ flags.
 */
using System;

namespace Shortcut
{
    [Flags]
    public enum Modifiers
    {
        //Modifier masks
        Alt = 1,
        Control = 2,
        Shift = 4,
        Win = 8
    }
}
