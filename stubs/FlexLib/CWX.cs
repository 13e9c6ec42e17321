// Stand-in for the radio vendor's client library (a device library), written from the project's
// call sites. The radio's CW keyer: text handed to Send is keyed one character at a time at the set
// speed (nothing goes on air) and CharSent reports each character, off the caller's thread.
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Flex.Smoothlake.FlexLib
{
    public class CWX : ObservableObject
    {
        private readonly StringBuilder pending = new StringBuilder();
        private bool keying;
        private int sent;

        public event Action<int> CharSent;

        internal CWX()
        {
            Speed = 20;
        }

        public int Speed { get => Get<int>(); set => Set(value); }
        public int Delay { get => Get<int>(); set => Set(value); }
        public bool QskEnabled { get => Get<bool>(); set => Set(value); }
        public string[] Macros { get; } = Enumerable.Repeat(string.Empty, 12).ToArray();

        public void Send(string text)
        {
            lock (pending)
            {
                pending.Append(text);
                if (keying)
                    return;
                keying = true;
            }
            Task.Run(async () =>
            {
                while (true)
                {
                    // About ten dot lengths (1200 ms / WPM each) per character.
                    await Task.Delay(12000 / Math.Max(Speed, 1));
                    int count;
                    lock (pending)
                    {
                        if (pending.Length == 0)
                        {
                            keying = false;
                            return;
                        }
                        pending.Remove(0, 1);
                        count = ++sent;
                    }
                    CharSent?.Invoke(count);
                }
            });
        }

        // Macros are numbered from 1 here, while GetMacro/SetMacro take the slot from 0.
        public void SendMacro(int number)
        {
            Send(Macros[number - 1]);
        }

        public void GetMacro(int index, out string macro)
        {
            macro = Macros[index];
        }

        // "Functions" is the change the project watches for when the macro texts change.
        public void SetMacro(int index, string macro)
        {
            Macros[index] = macro;
            OnPropertyChanged("Functions");
        }

        public void ClearBuffer()
        {
            lock (pending)
                pending.Clear();
        }
    }
}
