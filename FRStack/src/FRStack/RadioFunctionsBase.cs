/*
 * Defines a contract for radio function sets and an abstract base that stores a radio and a
 * REST-call delegate. Init clears the items, saves the delegate, then assigns the radio; assigning
 * a different radio runs cleanup on the previous one first.
 */
using Flex.Smoothlake.FlexLib;
using System;
using System.Threading.Tasks;

namespace FRStack
{
    public interface IRadioFunctions
    {
        Radio radio { get; }
        void Init(Radio radio, Func<string, string, string, Task<object>> restcall);
        void Cleanup();
        void Poll();
        RadioFunctionItem[] Items { get; }
    }

    abstract public class RadioFunctionsBase : IRadioFunctions
    {
        protected Func<string,string,string,Task<object>> makeRestCall;
        protected Radio _radio;
        public Radio radio
        {
            get { return _radio; }
            protected set
            {
                // Compares references, so reassigning the same radio does nothing and skips
                // cleanup.
                if ((object)_radio != (object)value)
                {
                    // Cleanup is virtual, so subclass teardown runs before the old radio is
                    // replaced.
                    if (_radio != null) Cleanup();
                    _radio = value;
                }
            }
        }

        protected RadioFunctionItem[] _items;
        public virtual RadioFunctionItem[] Items
        {
            get { return _items;  }
        }

        abstract public void Poll();
        public virtual void Init(Radio radioIn, Func<string, string, string, Task<object>> restcall)
        {
            _items = null;
            makeRestCall = restcall;
            radio = radioIn;
        }
        public virtual void Cleanup()
        {
            _items = null;
            _radio = null;
        }
    }
}
