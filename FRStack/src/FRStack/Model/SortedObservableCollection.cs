using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FRStack.Model
{
    /// <summary>
    /// Observable collection kept in the order of its comparer: every Add (also XmlSerializer's)
    /// inserts after the last item that does not sort after the new one, so equal items keep their
    /// insertion order. Without a comparer, Comparer&lt;T&gt;.Default is used.
    /// </summary>
    public class SortedObservableCollection<T> : ObservableCollection<T>
    {
        private readonly IComparer<T> comparer;

        public SortedObservableCollection() : this(null)
        {
        }

        public SortedObservableCollection(IComparer<T> comparer)
        {
            this.comparer = comparer ?? Comparer<T>.Default;
        }

        protected override void InsertItem(int index, T item)
        {
            index = Count;
            while (index > 0 && comparer.Compare(this[index - 1], item) > 0)
                index--;
            base.InsertItem(index, item);
        }
    }
}
