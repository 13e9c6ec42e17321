// Stand-in for the radio vendor's client library (a device library), written from the project's
// call sites. Base of the stand-in's objects: keeps their state in memory and raises PropertyChanged
// with the property's own name when a value changes.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Flex.Smoothlake.FlexLib
{
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T Get<T>([CallerMemberName] string name = null)
        {
            lock (values)
                return values.TryGetValue(name, out object v) ? (T)v : default(T);
        }

        // Returns false when the value was already set.
        protected bool Set<T>(T value, [CallerMemberName] string name = null)
        {
            lock (values)
            {
                if (EqualityComparer<T>.Default.Equals(Get<T>(name), value))
                    return false;
                values[name] = value;
            }
            OnPropertyChanged(name);
            return true;
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
