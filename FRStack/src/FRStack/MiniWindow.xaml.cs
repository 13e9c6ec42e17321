/*
 * Code-behind for a compact companion window that shows one band's stack list and memory list next
 * to the main window. Most menu and button handlers forward to the matching handlers on
 * MainWindow.Instance. The exceptions are the memory-save and drop handlers, which update the
 * shared band stacks or change the selected band here. The current band and stack type are read
 * from the two selectors, and initStackPanel rebuilds both grids from
 * SharedModel.Instance.bandstacks. Window placement is read from and written back to
 * Properties.Settings.Default.MiniPosition.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Collections.ObjectModel;
using FRStack.Model;
using System.Globalization;

namespace FRStack
{
    /// <summary>
    /// Interaction logic for MiniWindow.xaml
    /// </summary>
    public partial class MiniWindow : Window
    {

        /// <summary>
        /// Backing flag for editMemory; false until the property is first set to true.
        /// </summary>
        private bool edit;
        public MiniWindow()
        {
            InitializeComponent();

            this.DataContext = this;

            // The saved position is used only when it is non-empty and passes this prefix check,
            // so a missing or unexpected value leaves the XAML defaults.
            if (!String.IsNullOrEmpty(Properties.Settings.Default.MiniPosition) && Properties.Settings.Default.MiniPosition.StartsWith("                                                                                                                                                                    "))
            {
                // Expects four comma-separated numbers in Left, Top, Width, Height order, e.g.
                // "100,200,300,400" gives Left 100, Top 200, Width 300, Height 400; any other
                // count is ignored.
                String[] values = Properties.Settings.Default.MiniPosition.Split(',');

                if (values.Length == 4)
                {
                    this.Left = Convert.ToDouble(values[0], NumberFormatInfo.InvariantInfo);
                    this.Top = Convert.ToDouble(values[1], NumberFormatInfo.InvariantInfo);
                    this.Width = Convert.ToDouble(values[2], NumberFormatInfo.InvariantInfo);
                    this.Height = Convert.ToDouble(values[3], NumberFormatInfo.InvariantInfo);
                }
            }
        }

        #region property
        /// <summary>
        /// Every forwarding handler below reaches the main window through this property.
        /// </summary>
        public MainWindow mainWindow { get { return MainWindow.Instance; } }
        #endregion
        #region Properties

        /// <summary>
        /// Property flag for changes made in memory stack mode
        /// </summary>
        public bool editMemory
        {
            get
            {
                return edit;
            }
            set
            {
                // Setting the same value does nothing, so the save below runs only on a
                // true-to-false change.
                if (edit != value)
                {
                    edit = value;
                    NotifyPropertyChanged("editMemory");
                    if (!edit)
                    {
                        // Both grids are detached before saving and then re-attached to the
                        // current Stack and peer list, so they show the data again after the save.
                        stackList.ItemsSource = null;
                        memoryList.ItemsSource = null;
                        if (!edit)
                        {
                            // Leaving edit mode drops cached memory labels and writes the band
                            // stacks to the main window's band stack path.
                            SharedModel.Instance.bandstacks.ClearMemoryLabelCache();
                            SharedModel.Instance.bandstacks.Save(mainWindow.bandstackpath);
                        }
                        stackList.ItemsSource = Stack;
                        memoryList.ItemsSource = GetStackListItems();
                    }
                }
            }
        }
        private SortedObservableCollection<BandFreqMode> stack;

        public SortedObservableCollection<BandFreqMode> Stack
        {
            get
            {
                return stack;
            }
            set
            {
                // Notification fires only when the reference changes, not when items inside the
                // collection change.
                if (stack != value)
                {
                    stack = value;
                    NotifyPropertyChanged("Stack");
                }
            }
        }

        /// <summary>
        /// Returns the list held by SetStackListItems; initStackPanel binds it to memoryList.
        /// </summary>
        public ObservableCollection<BandFreqMode> GetStackListItems() { return peerMemories; }

        private ObservableCollection<BandFreqMode> peerMemories;
        /// <summary>
        /// Stores the list shown in memoryList; passing null clears it, as initStackPanel and
        /// Window_Closing do.
        /// </summary>
        public void SetStackListItems(ObservableCollection<BandFreqMode> items)
        {
            if (peerMemories != items)
            {
                peerMemories = items;
                NotifyPropertyChanged("PeerDataContext");
            }
        }

        /// <summary>
        /// Private change event; subscribers register through the two methods below.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;

        public void AddPropertyChangedHandler(PropertyChangedEventHandler handler)
        {
            propertyChanged += handler;
        }

        public void RemovePropertyChangedHandler(PropertyChangedEventHandler handler)
        {
            propertyChanged -= handler;
        }

        private void NotifyPropertyChanged(String info)
        {
            // With no subscribers the null-conditional call skips notification.
            propertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Re-applies the saved placement string through the framework helper, using the same
            // prefix check as the constructor.
            if (!String.IsNullOrEmpty(Properties.Settings.Default.MiniPosition) && Properties.Settings.Default.MiniPosition.StartsWith("                                                                                                                                                                    "))
            {
                Flex.UiWpfFramework.Utils.WindowPlacement.SetPlacement(this, Properties.Settings.Default.MiniPosition);
            }

            initMiniStackSelector();
        }

        /// <summary>
        /// Fill the stack type selector and select the band of the active slice
        /// </summary>
        private void initMiniStackSelector()
        {
            // The three entries are the stack types matched by the switch in initStackPanel; index
            // 0 selects MRU.
            bandSelector.Items.Add("MRU");
            bandSelector.Items.Add("Memories");
            bandSelector.Items.Add("Favorites");
            bandSelector.SelectedIndex = 0;
            // Favorites is not per-band, so the band selector is disabled whenever it is chosen.
            freqSelector.IsEnabled = bandSelector.SelectedValue as string != "Favorites";

            BandDefinition band = null;
            int active = mainWindow.GetActiveSliceIndex(uint.MaxValue);
            if (active >= 0)
            {
                // Looks up the working frequency whose slice index equals the active one and maps
                // its frequency to a US band; band stays null if there is no active slice or no
                // band contains the frequency.
                foreach (BandFreqModeTime slice in mainWindow.WorkingFreqs)
                {
                    if (slice.Index == active)
                    {
                        band = BandStackExtensions.FindBandByFrequency(Bands.US_Bands, slice.Frequency);
                        break;
                    }
                }
            }
            selectBand(band);
            initStackPanel();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            stackList.ItemsSource = null;
            memoryList.ItemsSource = null;

            // clear datacontext to prevent loops
            SetStackListItems(null);

            Stack = null;

            // save the size and position
            Properties.Settings.Default.MiniPosition = Flex.UiWpfFramework.Utils.WindowPlacement.GetPlacement(this);
            Properties.Settings.Default.Save();
        }

        private void memoryRadioButtons_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            freqSelector.IsEnabled = bandSelector.SelectedValue as string != "Favorites";
            initStackPanel();
        }

        private void StackFreqComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            initStackPanel();  // update the frequency column
        }
        /// <summary>
        /// Update the frequency combo-box with either the original identified band, or the previous selection
        /// </summary>
        /// <param name="band"></param>
        private void selectBand(BandDefinition band)
        {
            // A null band keeps an existing selection; only when nothing is selected yet does it
            // fall back to a fixed entry of Bands.US_Bands.
            BandDefinition currentSelection = freqSelector.SelectedValue as BandDefinition;
            if (currentSelection == null)
            {
                if (band != null)
                {
                    freqSelector.SelectedValue = band;
                }
                else
                {
                    freqSelector.SelectedValue = Bands.US_Bands[11];
                }
            }
            else
            {
                if (band != null)
                {
                    freqSelector.SelectedValue = band;
                }
            }
        }

        /// <summary>
        /// Determine the "type" of stack to be displayed
        /// </summary>
        private void initStackPanel()
        {
            // removes event notifications
            stackList.ItemsSource = null;
            // Sources are detached before the backing lists change so the grids do not react to
            // the intermediate state.
            memoryList.ItemsSource = null;

            // clear datacontext to prevent loops
            SetStackListItems(null);

            Stack = null;
            BandDefinition band = freqSelector.SelectedValue as BandDefinition;
            // Without a band or a stack type both grids stay empty.
            if (band == null)
            {
                return;
            }
            string stackType = bandSelector.SelectedValue as string;
            if (stackType == null)
            {
                return;
            }
            switch (stackType)
            {
                case ("MRU"):
                    foreach (BandStackMRU bs in SharedModel.Instance.bandstacks.stacks)
                    {
                        // Band names are compared case-insensitively; the first match wins, and
                        // with no match the grid stays empty.
                        if (String.Compare(bs.Name, band.Name, true) == 0)
                        {
                            // MRU data goes to the peer list (memoryList), while Memories and
                            // Favorites go to Stack (stackList).
                            SetStackListItems(bs.Stack);
                            break;
                        }
                    }
                    break;

                case ("Memories"):
                    foreach (BandStack bs in SharedModel.Instance.bandstacks.memories)
                    {
                        if (String.Compare(bs.Name, band.Name, true) == 0)
                        {
                            Stack = bs.Stack;
                            break;
                        }
                    }
                    break;


                case ("Favorites"):
                    // Favorites ignores the selected band and shows the single shared favorites
                    // list.
                    Stack = SharedModel.Instance.bandstacks.favorites;
                    break;
            }

            // wire the datagrids
            stackList.ItemsSource = Stack;
            memoryList.ItemsSource = GetStackListItems();
        }

        private void memoryItemDrop_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            // Uses the frequency of the context item the menu was opened on to pick its band.
            BandFreqModeTime freq = mi.DataContext as BandFreqModeTime;
            BandDefinition band = BandStackExtensions.FindBandByFrequency(Bands.US_Bands, freq.Frequency);
            // If the frequency lies in no known band, the current view is left unchanged.
            if (band != null)
            {
                selectBand(band);
                initStackPanel();
            }
        }

        /// <summary>
        /// The slice and memory handlers from here on pass sender and arguments straight to the
        /// main window's handlers, so they act on the same shared data.
        /// </summary>
        private void SliceMuteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.SliceMuteMenuItem_Click(sender, e);
        }

        private void SliceMuteOtherMenuItem_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.SliceMuteOtherMenuItem_Click(sender, e);
        }

        private void SliceTxMenuItem_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.SliceEnableTxMenuItem_Click(sender, e);
        }

        private void SliceSwapMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            mainWindow.SwapSliceMenuItem_SubmenuOpened(sender, e);
        }

        private void SliceSwapMenu_SubmenuClick(object sender, RoutedEventArgs e)
        {
            mainWindow.SliceSwapMenuItem_Click(sender, e);
        }

        private void SliceStackSave_Click(object sender, RoutedEventArgs e)
        {
            // false and true pick the two save variants of the main window; a true result shows
            // the cannot-overwrite warning.
            if (mainWindow.SliceSaveMenuItem(sender, false))
            {
                showNotSupported(false);
            }
        }

        private void SliceSave_Click(object sender, RoutedEventArgs e)
        {
            if (mainWindow.SliceSaveMenuItem(sender, true))
            {
                showNotSupported(false);
            }
        }

        private void SliceContext_MouseLeftClick(object sender, RoutedEventArgs e)
        {
            mainWindow.Slice_MouseClick(sender, e);
        }

        private void StackFreqButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.StackFreqButton_Click(sender, e);
        }

        private void MemoryStackFreqButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.MemoryStackFreqButton_Click(sender, e);
        }

        private void FavoriteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.FavoriteMenuItem_Click(sender, e);
        }

        private void MemoryLinkToMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            mainWindow.MemoryLinkToMenuItem_SubmenuOpened(sender, e);
        }

        /// <summary>
        /// Show message for memory
        /// </summary>
        /// <param name="pos"></param>
        private void showNotSupported(bool pos)
        {
            // pos chooses between the positional-memory and cannot-overwrite messages; every call
            // in this window passes false.
            MessageDialog mb = new MessageDialog();
            mb.Show(pos ? "Positional Memories are not supported" : "Memory exists, cannot overwrite", "Memory Save",
            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
        }

        private void RadioMemorySave_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.RadioSaveMenuItem_Click(sender, e);
        }

        private void MemoryButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.MemoryButtonDelete_Click(sender, e);
        }
        private void SliceMemorySave_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mm = sender as MenuItem;
            // The menu item's DataContext is the row the context menu belongs to; a
            // non-BandFreqMode row is only logged.
            BandFreqMode mode = mm.DataContext as BandFreqMode;

            if (mode != null)
            {
                // Adds or updates the entry in the shared memories, capped by the MaxBandMemory
                // setting; a false result means an existing memory blocked the save, so the
                // warning is shown.
                if (!BandStackExtensions.UpdateStackFrequency(SharedModel.Instance.bandstacks.memories, mode, Properties.Settings.Default.MaxBandMemory, true))
                {
                    showNotSupported(false);
                }
            }
            else
            {
                Debug.WriteLine("MiniBSWindow, invalid mode for menu item");
            }
        }

        private void MemoryMicLinkToMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            mainWindow.MemoryMicLinkToMenuItem_SubmenuOpened(sender, e);
        }

        private void MRUBandRemove_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.MRUBandRemove_Click(sender, e);
        }
    }

}
