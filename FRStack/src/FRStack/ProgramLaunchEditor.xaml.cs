/*
 * Runs a window for editing the shared list of programs to launch,
 * SharedModel.Instance.bandstacks.ProgramsToLaunch. Selecting an entry puts a separate
 * ProgramLaunch into PLItem for the details panel, and Save writes that item back as a new entry.
 * Copy From, Add Global and the serial-port menus build entries or change fields directly in the
 * shared collection. Several handlers set the list's ItemsSource to null and back around changes,
 * then select the relevant entry again.
 */
using FRStack.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;

namespace FRStack
{
    /// <summary>
    /// Interaction logic for ProgramLaunchEditor.xaml
    /// </summary>
    public sealed partial class ProgramLaunchEditor : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The object the details panel edits; it is never the list entry itself.
        /// </summary>
        ProgramLaunch plitem;
        /// <summary>
        /// Global profile names supplied by the caller; AddGlobal makes a launch entry for each one
        /// that has none.
        /// </summary>
        SortedObservableCollection<String> globalplist;

        public ProgramLaunchEditor()
        {
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ProgramLaunch PLItem
        {
            get { return plitem; }
            set { plitem = value; notify("PLItem"); }
        }

        public SortedObservableCollection<String> GlobalPList
        {
            get { return globalplist; }
            set { globalplist = value; notify("GlobalPList"); }
        }

        /// <summary>
        /// Raises PropertyChanged with the property's name so that bindings to PLItem or
        /// GlobalPList read the new value.
        /// </summary>
        void notify(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {

        }

        /// <summary>
        /// The list is bound to the shared collection with nothing selected, and the panel starts
        /// on a blank item, so a first Save adds a new entry.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            programList.ItemsSource = SharedModel.Instance.bandstacks.ProgramsToLaunch;
            programList.SelectedIndex = -1;
            SetDetailsPanel(null);
        }

        /// <summary>
        /// Both branches build a new instance, so edits in the panel do not reach the shared
        /// collection until Save adds its own copy.
        /// </summary>
        void SetDetailsPanel(ProgramLaunch item)
        {
            if (item == null)
                PLItem = new ProgramLaunch();
            else
                PLItem = new ProgramLaunch(item);
        }

        private void ProgramList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that only removes a selection has no added items. It leaves the panel's
            // current values in place rather than clearing them.
            if (e.AddedItems.Count == 0)
                return;

            SetDetailsPanel(e.AddedItems[0] as ProgramLaunch);
        }

        private void CopyFrom_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            MenuItem mit = sender as MenuItem;
            // The submenu is rebuilt each time it opens, so it follows the current list and
            // selection.
            mit.Items.Clear();

            // A list of zero or one entries has nothing besides the selected entry to copy from.
            if (programList.Items.Count <= 1)
            {
                mit.Items.Add(new MenuItem() { Header = "No other programs to copy from", IsEnabled = false });
            }
            else if (programList.SelectedIndex == -1)
            {
                mit.Items.Add(new MenuItem() { Header = "Select a program first", IsEnabled = false });
            }
            else
            {
                foreach (ProgramLaunch p in SharedModel.Instance.bandstacks.ProgramsToLaunch)
                {
                    // The selected entry is skipped by reference, so the submenu lists every other
                    // entry, including those with the same name.
                    if (p == programList.SelectedItem)
                        continue;

                    MenuItem itm = new MenuItem() { Header = p.Name, IsEnabled = true };
                    itm.Click += CopyFrom_Click;
                    // The source entry travels in CommandParameter, which CopyFrom_Click reads
                    // back.
                    itm.CommandParameter = p;
                    mit.Items.Add(itm);
                }
            }
        }

        private void CopyFrom_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mit = sender as MenuItem;
            ProgramLaunch source = mit.CommandParameter as ProgramLaunch;
            ProgramLaunch target = programList.SelectedItem as ProgramLaunch;

            // The list is detached while the target's fields change and attached again afterwards,
            // so it shows the copied values; the target is selected again, as detaching drops it.
            programList.ItemsSource = null;

            if (source != null && target != null)
            {
                // Six settings are copied from the source. The target keeps its own Name and
                // GlobalProfile, so it stays distinct in the list.
                target.Arguments = source.Arguments;
                target.CloseOnProfileChange = source.CloseOnProfileChange;
                target.Filename = source.Filename;
                target.IsRunningCheck = source.IsRunningCheck;
                target.IsMenu = source.IsMenu;
                target.Show = source.Show;
                SetDetailsPanel(target);
            }

            programList.ItemsSource = SharedModel.Instance.bandstacks.ProgramsToLaunch;
            programList.SelectedItem = target;
        }

        void Save(object sender, RoutedEventArgs e)
        {
            // The three checks run in order and stop at the first failure. A menu entry (IsMenu)
            // needs no global profile, but every entry needs a name and a filename.
            if (PLItem == null)
                return;

            if (string.IsNullOrEmpty(PLItem.Name))
            {
                MessageDialog msg = new MessageDialog();
                msg.Show("A name is required.", "Save", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (string.IsNullOrEmpty(PLItem.GlobalProfile) && !PLItem.IsMenu) // group can'tbe empy
            {
                MessageDialog msg = new MessageDialog();
                msg.Show("A global profile is required.", "Save", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (string.IsNullOrEmpty(PLItem.Filename))
            {
                MessageDialog msg = new MessageDialog();
                msg.Show("Full Path and filename to program is required.", "Save", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The list is read before it is detached, because detaching clears the selection.
            ProgramLaunch selectedPL = programList.SelectedItem as ProgramLaunch;

            programList.ItemsSource = null;

            if (selectedPL != null)
            {
                // Names are compared without regard to case. For example, with "Logger" selected
                // and "logger" in the panel, the old entry is removed and a copy of the panel item
                // takes its place. With a different name, the selected entry stays and the new one
                // is added alongside it.
                if (string.Compare(selectedPL.Name, PLItem.Name, true) == 0 ) //same name, just refresh
                    SharedModel.Instance.bandstacks.ProgramsToLaunch.Remove(selectedPL);
            }

            // if we made it here, then this is new or renamed item, so let's check if already exists before adding     
            foreach (ProgramLaunch p  in SharedModel.Instance.bandstacks.ProgramsToLaunch)
                if (string.Compare(p.Name, PLItem.Name, true) == 0)
                {
                    // The list is attached again before the error is shown. A same-name entry
                    // removed above is put back, so the failed save loses nothing.
                    if (selectedPL != null && !SharedModel.Instance.bandstacks.ProgramsToLaunch.Contains(selectedPL))
                        SharedModel.Instance.bandstacks.ProgramsToLaunch.Add(selectedPL);
                    programList.ItemsSource = SharedModel.Instance.bandstacks.ProgramsToLaunch;
                    MessageDialog msg = new MessageDialog();
                    msg.Show(String.Format("A Program Launch with this name `{0}` already exists.", PLItem.Name), "Save", MessageBoxButton.OK, MessageBoxImage.Error);
                 
                    return;
                }

            // A fresh copy is added, so PLItem can be edited further without changing the saved
            // entry.
            ProgramLaunch pl = new ProgramLaunch(PLItem);
            SharedModel.Instance.bandstacks.ProgramsToLaunch.Add(pl);
            programList.ItemsSource = SharedModel.Instance.bandstacks.ProgramsToLaunch;
            programList.SelectedItem= pl;

        }

        void Delete(object sender, RoutedEventArgs e)
        {
            ProgramLaunch selectedPL = programList.SelectedItem as ProgramLaunch;
            // Removal is by reference from the shared collection. The details panel keeps its
            // current values.
            if (selectedPL != null)
                SharedModel.Instance.bandstacks.ProgramsToLaunch.Remove(selectedPL);
        }

        void AddGlobal(object sender, RoutedEventArgs e)
        {
            MessageDialog msg = new MessageDialog();
            var res = msg.Show("This will add any missing global profiles to the Program Launch List.", "Add Global Missing", MessageBoxButton.YesNo, MessageBoxImage.Information);
            // Only a Yes answer changes anything; No leaves the list untouched.
            if (res == System.Windows.Forms.DialogResult.Yes)
            {
                // Holds the last entry added, if any. It decides whether the list is rebound and
                // what gets selected.
                ProgramLaunch pl = null;

                foreach (string s in GlobalPList)
                {
                    bool exists = false;
                    foreach(ProgramLaunch p in SharedModel.Instance.bandstacks.ProgramsToLaunch)
                    {
                        // A profile counts as present when any entry's GlobalProfile matches it,
                        // ignoring case. Example: GlobalPList {"A","B"} with an existing entry for
                        // "a" adds only "B", named and profiled "B", which then becomes selected.
                        if (string.Compare(p.GlobalProfile,s, true) == 0)
                            exists = true;
                    }

                    if (!exists)
                    {
                        pl = new ProgramLaunch();
                        pl.Name = s;
                        pl.GlobalProfile = s;
                        SharedModel.Instance.bandstacks.ProgramsToLaunch.Add(pl);
                    }
                }

                // Nothing added leaves pl null, so the list and selection stay as they were.
                if (pl != null)
                {
                    programList.ItemsSource = SharedModel.Instance.bandstacks.ProgramsToLaunch;
                    programList.SelectedItem = pl;
                }
            }

        }

        private void MenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // The parameter 0 selects the rigctl argument format in Item_Click.
            SerialPopulate(sender, 0);
        }

        private void RigCtrlMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // The parameter 1 selects the RigCtrl argument format in Item_Click.
            SerialPopulate(sender, 1);
        }

        public void SerialPopulate(object sender, int CommandParm)
        {
            MenuItem mit = sender as MenuItem;
            mit.Items.Clear();
            // The ports are read each time the submenu opens, so it lists only the ports present
            // at that moment.
            string[] avPortList = SerialPort.GetPortNames();
            if (avPortList == null || avPortList.Length < 1)
            {
                mit.Items.Add(new MenuItem() { Header = "No com ports found", IsEnabled = false });
            }
            else
            {
                foreach (string s in avPortList)
                {
                   
                    MenuItem itm = new MenuItem() { Header = s, IsEnabled = true };
                    itm.Click += Item_Click;
                    // The int is boxed here and unboxed by the (int) cast in Item_Click.
                    itm.CommandParameter = CommandParm;
                    mit.Items.Add(itm);

                }
            }
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mit = sender as MenuItem;
            // The format comes from which submenu built the item. For port COM3, parameter 0 gives
            // Arguments "rigctl -m 1 -r COM3" and parameter 1 gives "RigCtrl COM3".
            string prefix = (int)mit.CommandParameter == 1 ? "RigCtrl " : "rigctl -m 1 -r ";

            ProgramLaunch pl = new ProgramLaunch();
            pl.Name = string.Format("Generic Program - (Port: {0}) {1}", mit.Header, prefix);
            // As a menu entry with an empty global profile, this item meets Save's rules for a
            // menu entry, though it is added here without going through Save.
            pl.GlobalProfile = string.Empty;
            pl.Arguments = string.Format("{0}{1}", prefix, mit.Header);
            pl.Filename = "rigctl.exe";
            pl.IsMenu = true;
            pl.ShowName = "";

            // The entry goes straight into the shared collection. Unlike Save, this path has no
            // duplicate-name check.
            SharedModel.Instance.bandstacks.ProgramsToLaunch.Add(pl);
            programList.SelectedItem = pl;
        }
    }
}
