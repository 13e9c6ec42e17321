using System;
using System.Xml.Serialization;

namespace FRStack.Model
{
    /// <summary>
    /// A named list of stored entries (a band's memories, a scan bank), kept in frequency order.
    /// Stacks sort by SortOrder (the band's place in the band table, or the bank slot).
    /// </summary>
    public class BandStack : IComparable
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public int SortOrder { get; set; }
        [XmlAttribute]
        public string Desc { get; set; }

        public SortedObservableCollection<BandFreqMode> Stack { get; } = new SortedObservableCollection<BandFreqMode>();

        public void KeyValueInit(string name, int sortorder)
        {
            Name = name;
            SortOrder = sortorder;
        }

        /// <summary>
        /// Stores a copy of item, write-protected as asked. It replaces the entry within panwidth MHz
        /// of item's frequency (the match window; 0 = the same frequency) or, when the stack already
        /// holds maxEntries entries (the most it may hold), the nearest entry. Returns false, changing
        /// nothing, when that entry is write-protected or every entry of a full stack is.
        /// </summary>
        public bool OverwriteIfNotWriteProtected(BandFreqMode item, int maxEntries, double panwidth, bool writeprotect)
        {
            BandFreqMode target = null;
            foreach (BandFreqMode entry in Stack)
            {
                if (Math.Abs(entry.Frequency - item.Frequency) <= panwidth)
                {
                    if (entry.WriteProtect)
                        return false;
                    target = entry;
                    break;
                }
            }

            if (target == null && Stack.Count >= maxEntries)
            {
                foreach (BandFreqMode entry in Stack)
                {
                    if (!entry.WriteProtect && (target == null || Math.Abs(entry.Frequency - item.Frequency) < Math.Abs(target.Frequency - item.Frequency)))
                        target = entry;
                }
                if (target == null)
                    return false;
            }

            if (target != null)
                Stack.Remove(target);

            BandFreqMode copy = new BandFreqMode();
            copy.Copy(item);
            copy.WriteProtect = writeprotect;
            Stack.Add(copy);
            return true;
        }

        public int CompareTo(object obj)
        {
            return SortOrder.CompareTo((obj as BandStack)?.SortOrder ?? int.MinValue);
        }
    }

    /// <summary>
    /// The most-recently-used frequencies of one band.
    /// </summary>
    public sealed class BandStackMRU : BandStack
    {
        /// <summary>
        /// Write-protects the entry that is item or has its frequency, so later updates keep it.
        /// </summary>
        public void AssertIsWriteDenied(BandFreqMode item)
        {
            foreach (BandFreqMode entry in Stack)
            {
                if (entry == item || entry.Frequency == item.Frequency)
                {
                    entry.WriteProtect = true;
                    break;
                }
            }
        }
    }
}
