/*
 * Pairs modifier flags with a Windows Forms key and gives them value equality. Two instances with
 * the same combination compare equal and share a hash, so they can serve as keys. Both parts are
 * set only by the constructor.
 */
using System;

namespace Shortcut
{
    [Serializable]
    public sealed class Hotkey : IEquatable<Hotkey>
    {

        public Hotkey(Shortcut.Modifiers modifiers, System.Windows.Forms.Keys key)
        {
            Key = key;
            SetModifiers(modifiers);
        }

        private Shortcut.Modifiers modifiers;

        public Shortcut.Modifiers GetModifiers()
        {
            return modifiers;
        }

        private void SetModifiers(Shortcut.Modifiers value)
        {
            modifiers = value;
        }

        public System.Windows.Forms.Keys Key { get; private set; }

        public bool Equals(Hotkey other)
        {
            if ((object)other == null)
                return false;
            return ((object)this == (object)other) || (GetModifiers().Equals(other.GetModifiers()) &&
                Key.Equals(other.Key));
        }
        public override bool Equals(object other)
        {
            if (other == null)
                return false;
            if ((object)this == other)
                return true;
            if (other.GetType() != GetType())
                return false;
            return Equals((Hotkey)other);
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than ^, so this computes (modifiers hash * 397) XOR key
            // hash; equal hotkeys get equal hashes, as Equals requires.
            return GetModifiers().GetHashCode() * 397 ^ Key.GetHashCode();
        }

        public override string ToString()
        {
            // A Flags enum prints its combined names; for example, Control | Shift with key A
            // gives Control, Shift + A.
            return GetModifiers().ToString() + " + " + Key.ToString();
        }

        /// <summary>
        /// Object.Equals handles null on either side before it calls the overridden Equals, so ==
        /// and != accept null operands.
        /// </summary>
        public static bool operator ==(Hotkey left, Hotkey right)
        {
            return Object.Equals(left, right);
        }
        public static bool operator !=(Hotkey left, Hotkey right)
        {
            return !Object.Equals(left, right);
        }
    }
}
