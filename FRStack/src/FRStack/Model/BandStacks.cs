using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace FRStack.Model
{
    /// <summary>
    /// The whole band-stack set kept in the band-stack file (XmlSerializer): the five collections of
    /// the saved WorkspaceSnapshot (MRU stacks per band, favourites, modes, memories per band, scan
    /// banks), the scan settings and the programs to launch. Load fills the same collection
    /// instances, so views bound to them stay bound.
    /// </summary>
    public sealed class BandStacks : INotifyPropertyChanged
    {
        private readonly WorkspaceSnapshot<SortedObservableCollection<BandStackMRU>, SortedObservableCollection<BandFreqMode>,
            SortedObservableCollection<BandFreqMode>, SortedObservableCollection<BandStack>, SortedObservableCollection<BandStack>> saved =
            new WorkspaceSnapshot<SortedObservableCollection<BandStackMRU>, SortedObservableCollection<BandFreqMode>,
                SortedObservableCollection<BandFreqMode>, SortedObservableCollection<BandStack>, SortedObservableCollection<BandStack>>(
                new SortedObservableCollection<BandStackMRU>(), new SortedObservableCollection<BandFreqMode>(),
                new SortedObservableCollection<BandFreqMode>(), new SortedObservableCollection<BandStack>(), new SortedObservableCollection<BandStack>());

        private Dictionary<double, string> memoryLabels;

        public SortedObservableCollection<BandStackMRU> stacks => saved.stacks;
        public SortedObservableCollection<BandFreqMode> favorites => saved.favorites;
        public SortedObservableCollection<BandFreqMode> modes => saved.modes;
        public SortedObservableCollection<BandStack> memories => saved.memories;
        public SortedObservableCollection<BandStack> scanBanks => saved.scanbanks;
        public ScanSettings scanSettings { get; set; } = new ScanSettings();
        public event PropertyChangedEventHandler PropertyChanged;
        public SortedObservableCollection<ProgramLaunch> ProgramsToLaunch { get; } = new SortedObservableCollection<ProgramLaunch>();

        /// <summary>
        /// Replaces the set with the file's. With ignoreMissing a file that does not exist (first
        /// start) leaves the set as it is; otherwise it throws, as does a file that cannot be read,
        /// which then changes nothing.
        /// </summary>
        public void Load(string path, bool ignoreMissing)
        {
            if (ignoreMissing && !File.Exists(path))
                return;

            BandStacks loaded;
            using (FileStream file = File.OpenRead(path))
                loaded = (BandStacks)new XmlSerializer(typeof(BandStacks)).Deserialize(file);

            Refill(stacks, loaded.stacks);
            Refill(modes, loaded.modes);
            Refill(memories, loaded.memories);
            Refill(scanBanks, loaded.scanBanks);
            Refill(ProgramsToLaunch, loaded.ProgramsToLaunch);
            scanSettings = loaded.scanSettings ?? new ScanSettings();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(scanSettings)));
            // the file's favourites are copies; rebuilt, they are the memory entries themselves
            UpdateFavorites();
        }

        private static void Refill<T>(ICollection<T> target, IEnumerable<T> items)
        {
            target.Clear();
            foreach (T item in items)
                target.Add(item);
        }

        public void Save(string path)
        {
            using (FileStream file = File.Create(path))
                new XmlSerializer(typeof(BandStacks)).Serialize(file, this);
        }

        /// <summary>
        /// Favourites are the named memories: rebuilt from the memory stacks after these change.
        /// </summary>
        public void UpdateFavorites()
        {
            favorites.Clear();
            foreach (BandStack stack in memories)
            {
                foreach (BandFreqMode entry in stack.Stack)
                {
                    if (!string.IsNullOrEmpty(entry.Name))
                        favorites.Add(entry);
                }
            }
            ClearMemoryLabelCache();
        }

        public void ClearMemoryLabelCache()
        {
            memoryLabels = null;
        }

        /// <summary>
        /// The name of the first named memory or scan-bank entry on this frequency (favourites are
        /// the named memories), or null; looked up in a cache that ClearMemoryLabelCache drops
        /// after the lists change.
        /// </summary>
        public string FindMemoryLabel(double frequency)
        {
            if (memoryLabels == null)
            {
                Dictionary<double, string> labels = new Dictionary<double, string>();
                List<BandFreqMode> entries = new List<BandFreqMode>();
                foreach (BandStack stack in memories)
                    entries.AddRange(stack.Stack);
                foreach (BandStack stack in scanBanks)
                    entries.AddRange(stack.Stack);
                foreach (BandFreqMode entry in entries)
                {
                    if (!string.IsNullOrEmpty(entry.Name) && !labels.ContainsKey(entry.Frequency))
                        labels[entry.Frequency] = entry.Name;
                }
                memoryLabels = labels;
            }

            memoryLabels.TryGetValue(frequency, out string label);
            return label;
        }
    }
}
