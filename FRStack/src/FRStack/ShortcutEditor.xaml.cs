using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FRStack.Properties;

namespace FRStack
{
    /// <summary>
    /// Editor of the hotkey list (ShortcutEntry: order, action, name), kept in Settings.Hotkeys as
    /// the entries' ToString texts joined with '|', which ShortcutEntry.ParseEntries reads back. A
    /// name written as a key ("Control + F1") makes the entry a global hotkey. Rows are added in the
    /// grid's last row and removed with the Delete key.
    /// </summary>
    public sealed partial class ShortcutEditor : Window
    {
        private readonly ObservableCollection<ShortcutEntry> entries;

        public ShortcutEditor()
        {
            InitializeComponent();
            actionColumn.ItemsSource = Enum.GetValues(typeof(ActionList));
            entries = new ObservableCollection<ShortcutEntry>(ShortcutEntry.ParseEntries(Settings.Default.Hotkeys) ?? Enumerable.Empty<ShortcutEntry>());
            entryGrid.ItemsSource = entries;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            entryGrid.CommitEdit(DataGridEditingUnit.Row, true);
            Settings.Default.Hotkeys = string.Join("|", entries);
            Settings.Default.Save();
            Close();
        }
    }
}
