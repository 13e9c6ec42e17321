/*
 * Handles radio events and the pan and slice actions of the main window's menus. HandleRadioEvent
 * is the dispatcher: it matches the event name against string-table names, then refreshes lists,
 * updates the transmit flags of WorkingFreqs rows, or rebinds the GUI client in an SO2R case. The
 * menu handlers read a slice index from the item's DataContext (a BandFreqModeTime row) or its
 * CommandParameter. They find the slice with that index in fradio.SliceList and change one setting
 * on it. Swap and copy check both WorkingFreqs and SliceList under their locks, then call
 * HandleRadioEvent again once they finish.
 */
using Flex.Smoothlake.FlexLib;
using FRStack.Model;
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace FRStack
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Dispatches one radio event by name. Most comparisons ignore case; the two that use ==
        /// need an exact match. Any exception raised here is swallowed by the outer catch, so a
        /// failing branch ends the call silently.
        /// </summary>
        private void HandleRadioEvent(object sender, string eventName)
        {
            try
            {
                // The sender may not be a Radio; radio is then null, and only the first event
                // below is still handled.
                Flex.Smoothlake.FlexLib.Radio radio = sender as Flex.Smoothlake.FlexLib.Radio;

                if (string.Compare(eventName, StringTable.GetString(-648345966), true) == 0)
                {
                    GuiClientListChanged(StringTable.GetString(-648345966));//must be fired before checking for validity
                    return;
                }

                // Every event below this point needs a live radio: a null sender ends the call,
                // and a disconnected radio triggers DisconnectRadio instead of the event's own
                // handling.
                if (radio is null)
                    return;

                if (!radio.Connected)
                {
                    DisconnectRadio();
                    return;
                }

                // This event only re-runs the client selection logic when it comes from the radio
                // this window is bound to (fradio); events from other radios fall through to the
                // later comparisons.
                if (eventName == StringTable.GetString(-648319802) && radio == fradio)
                    ClientComboBox_SelectionChanged(null, null);
                else if (string.Compare(eventName, StringTable.GetString(-648318903), true) == 0)
                    return;//nothing to do here
                else if (string.Compare(eventName, StringTable.GetString(-648345927), true) == 0)
                    refreshTxpList();
                else if (string.Compare(eventName, StringTable.GetString(-648345947), true) == 0)
                    refreshMicPList();
                else if (string.Compare(eventName, StringTable.GetString(-648346032), true) == 0)
                {
                    // The list is refreshed first, so it shows the new set before the program tied
                    // to the current global profile selection is launched.
                    refreshGlobalPList();
                    GlobalProfileLaunchProgram(radio.ProfileGlobalSelection);
                }
                else if (string.Compare(eventName, StringTable.GetString(-648345992), true) == 0)
                    refreshRadioMemory();
                else if (string.Compare(eventName, StringTable.GetString(-648318921), true) == 0)
                {
                    // The flag is set before GuiClientListChanged runs, so that handler already
                    // sees it.
                    isCwxActive = true;
                    GuiClientListChanged(StringTable.GetString(-648318921));
                }
                else if (string.Compare(eventName, StringTable.GetString(-648346009), true) == 0)
                {
                    // This event forwards a different string-table name to GuiClientListChanged
                    // than the one that matched. The meter window's amplifier meters are rewired
                    // only when that window is in use.
                    GuiClientListChanged(StringTable.GetString(-648346095));
                    if (IsMeterWindow)
                        meterMiniWindow.RewireAmplifierMeters();
                }
                else if (eventName == StringTable.GetString(-648319755))
                {
                    // Recomputes the IsTxSlice flag of each WorkingFreqs row from the radio's
                    // interlock state. The state is read once, so every slice in this pass is
                    // judged against the same snapshot.
                    bool interLockActivate = radio.InterlockState == InterlockState.Transmitting;
                    lock (radio.SliceList)
                        foreach (Flex.Smoothlake.FlexLib.Slice sl in radio.SliceList)
                        {
                            if (!sl.IsReady)
                                continue;

                            lock (WorkingFreqsLock)
                            {
                                // Rows are matched by slice index, and only the first match is
                                // updated. Slices with no row are skipped.
                                var items = WorkingFreqs.Where(by => by.Index == sl.Index).ToList();
                                BandFreqModeTime currItem = null;
                                if (items.Count > 0)
                                {
                                    currItem = items[0];
                                    // A row is marked as the transmit slice only when three things
                                    // hold: the slice is the transmit slice, the radio's TX client
                                    // handle equals the row's client handle, and the interlock is
                                    // transmitting. For example, a transmit slice owned by handle
                                    // 5 while TXClientHandle is 7 stays unmarked.
                                    currItem.IsTxSlice = sl.IsTransmitSlice && radio.TXClientHandle == currItem.ClientHandle && interLockActivate;
                                }

                            }
                        }
                }

                else if (string.Compare(eventName, StringTable.GetString(-648346051), true) == 0)
                {
                    // This branch runs only when four conditions all hold: SO2RMode has its
                    // default value, the interlock is PTTRequested, the PTT source has the enum
                    // value 6, and TXTune is set.
                    if (ConfigStore.Instance.SO2RMode == default && radio.InterlockState == InterlockState.PTTRequested
                        && radio.PTTSource == (PTTSource)6 && radio.TXTune)
                    {

                        try
                        {
                            // guiClient ends up holding the client that currently holds transmit,
                            // but only if that client is not the one this window is bound to. In
                            // every other case it stays null.
                            GUIClient guiClient = null;
                            if (radio.TXClientHandle != 0)
                            {
                                guiClient = radio.FindGUIClientByClientHandle(radio.TXClientHandle);
                                if (guiClient?.ClientID == radio.BoundClientID)
                                    guiClient = null;
                            }

                            // The SO2R check receives the radio and a trace text naming the
                            // current interlock state. A positive return permits the rebind below.
                            int ret = ConfigStore.Instance.CheckSO2ROptions(radio, true, $"In MainWindow.Fradio_MainWindowEvent since {nameof(radio.InterlockState)} == {radio.InterlockState}");

                            // The rebind happens only when the check returned a positive value and
                            // another client held transmit. Both the combo box and
                            // fradio.BoundClientID then move to that client.
                            if (ret > 0 && guiClient is not null && guiClient.ClientHandle != 0)
                            {
                                clientComboBox.SelectedValue = guiClient.ClientID;
                                fradio.BoundClientID = guiClient.ClientID;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures from the SO2R check or the rebind are shown in a warning
                            // dialog here, so they never reach the outer catch.
                            var mb = new MessageDialog();
                            mb.Show(ex.Message, "TxThresholdMet error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }

                    }

                }

            } catch
            {
                //do nothing
            }
        }

        /// <summary>
        /// A new pan needs at least one free slice on the radio, so this check is based on
        /// SlicesRemaining. It returns false whenever fradio is null.
        /// </summary>
        public bool CanAddPan()
        {
            return (fradio is not null) && (fradio.SlicesRemaining > 0);
        }

        /// <summary>
        /// A panafall is requested only if a slice is free and a panadapter is free as well.
        /// </summary>
        public void AddPan()
        {
            if (CanAddPan() && fradio.PanadaptersRemaining > 0)
                fradio.RequestPanafall();
        }

        /// <summary>
        /// Closes the panadapter of the active slice. If there is no active slice, or it has no
        /// panadapter, nothing happens.
        /// </summary>
        public void DelPan()
        {
            if (fradio is not null && fradio.PanadapterList.Count > 0)
                fradio.ActiveSlice?.Panadapter?.Close();
        }

        private void AddPanMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AddPan();
        }

        /// <summary>
        /// Closes the panadapter that holds the slice of the clicked row. An index with no slice
        /// leaves everything unchanged.
        /// </summary>
        private void ClosePanMenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            BandFreqModeTime bandtime = menuItem.DataContext as BandFreqModeTime;

            var idx = bandtime.Index;
            var slice = fradio.FindSliceByIndex(idx);

            if (slice == null)
                return;

            slice.Panadapter?.Close();

        }

        /// <summary>
        /// The slice index comes from CommandParameter and the mode string from the item's Header.
        /// The header text is passed to DemodMode unchanged.
        /// </summary>
        private void SetDemodModeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Slice sl;
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            // int.Parse throws if the CommandParameter is not an integer.
            int slEntry = int.Parse(menuItem.CommandParameter.ToString());
            string mode = menuItem.Header.ToString();

            sl = fradio.FindSliceByIndex(slEntry);
            if (sl is not null)
            {
                lock (sl)
                    sl.DemodMode = mode;


            }
        }

        /// <summary>
        /// Both numbers come from the menu item: the slice index from CommandParameter and the step
        /// from Header. A header that is not an integer makes int.Parse throw.
        /// </summary>
        private void SetTuneStepMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Slice sl;
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            int slEntry = int.Parse(menuItem.CommandParameter.ToString());
            int tuneStep = int.Parse(menuItem.Header.ToString());

            sl = fradio.FindSliceByIndex(slEntry);
            if (sl is not null)
            {
                lock (sl)
                    sl.TuneStep = tuneStep;


            }
        }

        /// <summary>
        /// Clones the slice at idx through a blocking request, but only while the radio has a free
        /// slice. The new clone is made the transmit slice and is muted. An unknown index, or a
        /// clone request that returns null, changes nothing.
        /// </summary>
        public void SplitSlice(int idx)
        {
            if (fradio is not null && fradio.SlicesRemaining > 0)
            {
                var slice = fradio.FindSliceByIndex(idx);
                if (slice is not null)
                {

                    var sl = fradio.RequestCloneSliceBlocking(slice);
                    if (sl is not null)
                    {
                        sl.IsTransmitSlice = true;
                        sl.Mute = true;
                    }
                }
            }
        }

        /// <summary>
        /// The new slice goes on the first panadapter, unless a slice is passed in; it then goes on
        /// that slice's panadapter. Nothing happens while the radio has no panadapter.
        /// </summary>
        public void AddSlice(Slice sl = null)
        {
            if (CanAddSlice() && fradio.PanadapterList.Count > 0)
            {
                Panadapter pan = fradio.PanadapterList[0];
                if (sl is not null)
                    pan = sl.Panadapter;
                fradio.RequestSliceBlocking(pan, 0, string.Empty,
                                            string.Empty, false);
            }
        }

        public bool CanAddSlice()
        {
            return (fradio is not null) && (fradio.SlicesRemaining > 0);
        }

        private void AddSliceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Uses the active slice, so the new slice opens on the same panadapter. If there is no
            // active slice, AddSlice falls back to the first panadapter.
            AddSlice(fradio.ActiveSlice);
        }

        private void SplitSliceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            BandFreqModeTime bandtime = menuItem.DataContext as BandFreqModeTime;

            SplitSlice(bandtime.Index);

        }


        /// <summary>
        /// The slice index comes from CommandParameter and the antenna name from Header.
        /// ActiveSliceSetTxAnt applies both.
        /// </summary>
        private void SetTxAntennaMenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            int slEntry = int.Parse(menuItem.CommandParameter.ToString());
            ActiveSliceSetTxAnt(menuItem.Header as string, slEntry);
        }

        /// <summary>
        /// Sets the RF gain of the panadapter that holds the chosen slice, since the gain belongs
        /// to the panadapter and not the slice. The Header must parse as an integer.
        /// </summary>
        private void SetRfGainMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Slice sl;
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            int slEntry = int.Parse(menuItem.CommandParameter.ToString());
            int rfGain = int.Parse(menuItem.Header.ToString());

            sl = fradio.FindSliceByIndex(slEntry);
            if (sl is not null && sl.Panadapter is not null)
            {
                lock(sl)
                    sl.Panadapter.RFGain = rfGain;
               
            }
        }

        /// <summary>
        /// Flips the WNB setting of the ready slice whose index matches the clicked row. This
        /// handler and the toggle handlers below all scan SliceList under its lock, skip slices
        /// that are not ready, and stop at the first match. If no ready slice matches, nothing
        /// changes.
        /// </summary>
        public void SliceWNBMenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            BandFreqModeTime bandtime = menuItem.DataContext as BandFreqModeTime;

            lock (fradio.SliceList)
                foreach (Slice sl in fradio.SliceList)
                {
                    if (!sl.IsReady)
                        continue;

                    if (bandtime.Index == sl.Index)
                    {
                        sl.WNBOn = sl.WNBOn ? false : true;
                        break;
                    }
                }

        }

        /// <summary>
        /// Flips noise blanking on the matching ready slice, scanning the same way as the WNB
        /// handler.
        /// </summary>
        public void SliceNBMenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            BandFreqModeTime bandtime = menuItem.DataContext as BandFreqModeTime;

            lock (fradio.SliceList)
                foreach (Slice sl in fradio.SliceList)
                {
                    if (!sl.IsReady)
                        continue;

                    if (bandtime.Index == sl.Index)
                    {
                        sl.NBOn = sl.NBOn ? false : true;
                        break;
                    }
                }

        }
        /// <summary>
        /// Flips noise reduction on the matching ready slice.
        /// </summary>
        public void SliceNRMenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            BandFreqModeTime bandtime = menuItem.DataContext as BandFreqModeTime;

            lock (fradio.SliceList)
                foreach (Slice sl in fradio.SliceList)
                {
                    if (!sl.IsReady)
                        continue;

                    if (bandtime.Index == sl.Index)
                    {
                        sl.NROn = sl.NROn ? false : true;
                        break;
                    }
                }

        }

        /// <summary>
        /// Flips ANF on the matching ready slice.
        /// </summary>
        public void SliceANFMenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            BandFreqModeTime bandtime = menuItem.DataContext as BandFreqModeTime;

            lock (fradio.SliceList)
                foreach (Slice sl in fradio.SliceList)
                {
                    if (!sl.IsReady)
                        continue;

                    if (bandtime.Index == sl.Index)
                    {
                        sl.ANFOn = sl.ANFOn ? false : true;
                        break;
                    }
                }

        }

        /// <summary>
        /// Flips APF on the matching ready slice.
        /// </summary>
        public void SliceAPFMenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            BandFreqModeTime bandtime = menuItem.DataContext as BandFreqModeTime;

            lock (fradio.SliceList)
                foreach (Slice sl in fradio.SliceList)
                {
                    if (!sl.IsReady)
                        continue;

                    if (bandtime.Index == sl.Index)
                    {
                        sl.APFOn = sl.APFOn ? false : true;
                        break;
                    }
                }

        }

        /// <summary>
        /// Flips the LoopA setting on the matching ready slice.
        /// </summary>
        public void SliceLoopAMenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            BandFreqModeTime bandtime = menuItem.DataContext as BandFreqModeTime;

            lock (fradio.SliceList)
                foreach (Slice sl in fradio.SliceList)
                {
                    if (!sl.IsReady)
                        continue;

                    if (bandtime.Index == sl.Index)
                    {
                        sl.LoopA = sl.LoopA ? false : true;
                        break;
                    }
                }

        }

        /// <summary>
        /// Flips the LoopB setting on the matching ready slice.
        /// </summary>
        public void SliceLoopBMenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            BandFreqModeTime bandtime = menuItem.DataContext as BandFreqModeTime;

            lock (fradio.SliceList)
                foreach (Slice sl in fradio.SliceList)
                {
                    if (!sl.IsReady)
                        continue;

                    if (bandtime.Index == sl.Index)
                    {
                        sl.LoopB = sl.LoopB ? false : true;
                        break;
                    }
                }

        }

        /// <summary>
        /// Flips diversity on the matching ready slice.
        /// </summary>
        public void SliceDivMenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            BandFreqModeTime bandtime = menuItem.DataContext as BandFreqModeTime;

            lock (fradio.SliceList)
                foreach (Slice sl in fradio.SliceList)
                {
                    if (!sl.IsReady)
                        continue;

                    if (bandtime.Index == sl.Index)
                    {
                        sl.DiversityOn = sl.DiversityOn ? false : true;
                        break;
                    }
                }

        }

        /// <summary>
        /// Flips the transmit-slice flag on the matching ready slice.
        /// </summary>
        public void SliceEnableTxMenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            BandFreqModeTime bandtime = menuItem.DataContext as BandFreqModeTime;

            lock (fradio.SliceList)
                foreach (Slice sl in fradio.SliceList)
                {
                    if (!sl.IsReady)
                        continue;

                    if (bandtime.Index == sl.Index)
                    {
                        sl.IsTransmitSlice = sl.IsTransmitSlice ? false : true;
                        break;
                    }
                }
        }

        /// <summary>
        /// Flips the lock on the matching ready slice.
        /// </summary>
        private void SliceLockMenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            BandFreqModeTime bandtime = menuItem.DataContext as BandFreqModeTime;

            lock (fradio.SliceList)
                foreach (Slice sl in fradio.SliceList)
                {
                    if (!sl.IsReady)
                        continue;

                    if (bandtime.Index == sl.Index)
                    {
                        sl.Lock = sl.Lock ? false : true;
                        break;
                    }
                }
        }

        /// <summary>
        /// Flips mute on the matching ready slice.
        /// </summary>
        public void SliceMuteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            BandFreqModeTime bandtime = menuItem.DataContext as BandFreqModeTime;

            lock (fradio.SliceList)
                foreach (Slice sl in fradio.SliceList)
                {
                    if (!sl.IsReady)
                        continue;

                    if (bandtime.Index == sl.Index)
                    {
                        sl.Mute = sl.Mute ? false : true;
                        break;
                    }
                }
        }

        /// <summary>
        /// Unmutes the chosen slice and mutes every other ready slice. Unlike the toggle handlers,
        /// this loop has no break, so it visits the whole list.
        /// </summary>
        public void SliceMuteOtherMenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            BandFreqModeTime bandtime = menuItem.DataContext as BandFreqModeTime;

            lock (fradio.SliceList)
                foreach (Slice sl in fradio.SliceList)
                {
                    if (!sl.IsReady)
                        continue;

                    if (bandtime.Index == sl.Index)
                        sl.Mute = false;
                    else
                        sl.Mute = true;

                }
        }

        /// <summary>
        /// Applies the frequency typed into a row's text box once the box loses focus. An empty box
        /// is ignored. Parse failures and all other exceptions are swallowed, so invalid text
        /// leaves the slice unchanged.
        /// </summary>
        public void SliceFreqTextBox_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            try
            {
                System.Windows.Controls.TextBox txtBx = sender as System.Windows.Controls.TextBox;

                if (txtBx is not null && txtBx.Text.Length > 0)
                {
                    BandFreqModeTime bandtime = txtBx.DataContext as BandFreqModeTime;
                    lock (fradio.SliceList)
                        foreach (Slice sl in fradio.SliceList)
                        {
                            if (!sl.IsReady)
                                continue;

                            if (bandtime.Index == sl.Index)
                            {
                                // The text is parsed with the current culture. The slice is
                                // written only when the value differs from its present frequency.
                                double freq = double.Parse(txtBx.Text);
                                if (freq != sl.Freq)
                                    sl.Freq = freq;
                                break;
                            }
                        }

                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Mutes every ready slice, but only while a radio is connected.
        /// </summary>
        public void RadioMuteAllSlicesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (fradio is not null && fradio.Connected)
                lock (fradio.SliceList)
                    foreach (Slice sl in fradio.SliceList)
                    {
                        if (!sl.IsReady)
                            continue;

                        sl.Mute = true;
                    }
        }

        /// <summary>
        /// Rebuilds the swap submenu each time it opens. Each WorkingFreqs row except the row
        /// itself is listed, and rows with DiversityOn or DiversityChild set are left out as well.
        /// </summary>
        public void SwapSliceMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            menuItem.Items.Clear();

            BandFreqModeTime bandtime = menuItem.DataContext as BandFreqModeTime;

            if (bandtime == null)
                return;

            lock (WorkingFreqsLock)
            {
                // With a single row there is nothing to swap with, so the list is skipped and the
                // disabled placeholder item below is added instead.
                if (WorkingFreqs.Count > 1)
                {

                    int i = 1;
                    foreach (var bandtime2 in WorkingFreqs)
                    {
                        if (bandtime.Index == bandtime2.Index || bandtime2.DiversityOn || bandtime2.DiversityChild)
                            continue;

                        // The counter i only makes item names unique. The header has the form
                        // "{client} {letter} Slice {index}", for example "Station B Slice 1", and
                        // the click handler reads the index back from its last character.
                        string newName = string.Format("SliceSwapMenuItem{0}", i++);
                        string newHeader = string.Format("{0} {1} Slice {2}", bandtime2.ClientName, bandtime2.Letter, bandtime2.Index);
                        System.Windows.Controls.MenuItem newMenuItem = new System.Windows.Controls.MenuItem() { Name = newName, Header = newHeader };
                        // The new item gets no DataContext of its own. The click handler relies on
                        // the DataContext it inherits from the submenu's row, which supplies the
                        // source index.
                        newMenuItem.Click += SliceSwapMenuItem_Click;
                        menuItem.Items.Add(newMenuItem);
                    }
                }

                //fill it up with a default item if nothing else happened
                if (menuItem.Items.Count == 0)
                    menuItem.Items.Add(new System.Windows.Controls.MenuItem { Header = StringTable.GetString(-648344714), IsEnabled = false });
            }




        }

        /// <summary>
        /// Swaps the settings of two slices. It does nothing while the radio is transmitting or
        /// when the item has no row as its DataContext.
        /// </summary>
        public void SliceSwapMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (fradio == null || fradio.InterlockState == InterlockState.Transmitting)
                return;


            var mItem = sender as System.Windows.Controls.MenuItem;
            var bfmt = mItem.DataContext as BandFreqModeTime;
            if (bfmt == null)
                return;


            var header = mItem.Header.ToString();
            // The slice number is read from the header's last character, so the header format
            // built in the submenu handler and this offset must change together.
            var lastChar = header.Length - 1;
            // Only the final character is converted, so just single-digit indexes 0 to 9 come
            // through. For "Station B Slice 3", '3' minus '0' gives 3.
            int iTargetSlice = header[lastChar] - '0';
            var iSourceSlice = bfmt.Index;

            SliceASwap(iTargetSlice, iSourceSlice);
        }

        /// <summary>
        /// Builds the copy submenu with the same filtering and header format as the swap submenu,
        /// but each item calls CopyToSliceMenuItem_Click.
        /// </summary>
        public void CopyToSliceMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            menuItem.Items.Clear();

            BandFreqModeTime bandtime = menuItem.DataContext as BandFreqModeTime;

            if (bandtime == null)
                return;

            lock (WorkingFreqsLock)
            {
                if (WorkingFreqs.Count > 1)
                {

                    int i = 1;
                    foreach (var bandtime2 in WorkingFreqs)
                    {
                        if (bandtime.Index == bandtime2.Index || bandtime2.DiversityOn || bandtime2.DiversityChild)
                            continue;

                        string newName = string.Format("SliceCopyMenuItem{0}", i++);
                        string newHeader = string.Format("{0} {1} Slice {2}", bandtime2.ClientName, bandtime2.Letter, bandtime2.Index);
                        System.Windows.Controls.MenuItem newMenuItem = new System.Windows.Controls.MenuItem() { Name = newName, Header = newHeader };
                        newMenuItem.Click += CopyToSliceMenuItem_Click;
                        menuItem.Items.Add(newMenuItem);
                    }
                }

                //fill it up with a default item if nothing else happened
                if (menuItem.Items.Count == 0)
                    menuItem.Items.Add(new System.Windows.Controls.MenuItem { Header = StringTable.GetString(-648344714), IsEnabled = false });
            }

        }

        public void CopyToSliceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var mItem = sender as System.Windows.Controls.MenuItem;
            var header = mItem.Header.ToString();
            // The slice number is read from the header's last character, so the header format
            // built in the submenu handler and this offset must change together.
            var lastChar = header.Length - 1;
            // The target index comes from the header's last digit, and the source index comes from
            // the inherited row.
            int iTargetSlice = header[lastChar] - '0';
            BandFreqModeTime bandtime = mItem.DataContext as BandFreqModeTime;

            if (bandtime == null)
                return;
            CopyToSlice(iTargetSlice, bandtime.Index);
        }

        /// <summary>
        /// Copies the settings of the slice at iSourceSlice onto the slice at iTargetSlice. The
        /// target keeps its own mute, lock and transmit state. It returns false while transmitting,
        /// when either index has no WorkingFreqs row, or when a slice is not ready. If neither
        /// index matches exactly one slice, nothing is copied but the method still returns true.
        /// </summary>
        public bool CopyToSlice(int iTargetSlice, int iSourceSlice)
        {
            if (fradio == null || fradio.InterlockState == InterlockState.Transmitting)
                return false;



            Slice TargetSlice;

            int iTx = -1;
            int iRx = -1;

            lock (WorkingFreqsLock)
            {
                // Because of the else-if, equal target and source indexes never set iRx. Copying a
                // slice onto itself therefore returns false.
                foreach (var bandtime2 in WorkingFreqs)
                {
                    if (iTargetSlice == bandtime2.Index)
                        iTx = iTargetSlice;
                    else if (iSourceSlice == bandtime2.Index)
                        iRx = iSourceSlice;
                }


                if (iTx < 0 || iRx < 0)
                    return false;

                lock (fradio.SliceList)
                {
                    var iTargets = fradio.SliceList.Where(x => x.Index == iTargetSlice);

                    var iSources = fradio.SliceList.Where(x => x.Index == iSourceSlice);
            
                    // Each index must match exactly one slice in SliceList. Zero or duplicate
                    // matches skip the copy.
                    if (iTargets.Count() == 1 && iSources.Count() == 1)
                    {
                        // The slice at iTargetSlice receives the settings read from the slice at
                        // iSourceSlice (CurrTarget is the slice copied from).
                        TargetSlice = iTargets.First();
                        Slice CurrTarget = iSources.First();

                        if (!TargetSlice.IsReady || !CurrTarget.IsReady)
                            return false;

                        // The target's transmit, mute and lock values are saved before anything
                        // changes. A locked target is unlocked so the new settings can be applied.
                        var tx1 = TargetSlice.IsTransmitSlice;
                        var m1 = TargetSlice.Mute;
                        var l1 = TargetSlice.Lock;
                        if (l1)
                            TargetSlice.Lock = false;

                        // The snapshot is built from the source, then carries the target's saved
                        // mute and lock. Its Transmit is set to false, and the target's own
                        // transmit flag is passed separately to ApplyModeToSlice.
                        BandFreqModeTime bfmTarget = new BandFreqModeTime();
                        bfmTarget.CopySliceInfo(CurrTarget);
                        bfmTarget.Transmit = false;
                        bfmTarget.Mute = m1;
                        bfmTarget.Lock = l1;

                        BandStackExtensions.ApplyModeToSlice(bfmTarget, TargetSlice, tx1);

                    }
                }
            }

            // This re-enters the dispatcher with the name whose branch returns without action.
            // Before that branch is reached, the dispatcher still disconnects if the radio is no
            // longer connected.
            HandleRadioEvent(fradio, StringTable.GetString(-648318903));

            return true;
        }

        /// <summary>
        /// Exchanges the settings of the slices at the two indexes. Each slice keeps its own mute
        /// and transmit flag, and iSourceSlice defaults to 0. The return rules match CopyToSlice:
        /// false while transmitting, on a missing WorkingFreqs row, on equal indexes, or when a
        /// slice is not ready.
        /// </summary>
        public bool SliceASwap(int iTargetSlice, int iSourceSlice = 0)
        {
            if (fradio == null || fradio.InterlockState == InterlockState.Transmitting)
                return false;



            Slice TargetSlice, SourceSlice;

            int iTx = -1;
            int iRx = -1;

            lock (WorkingFreqsLock)
            {
                foreach (var bandtime2 in WorkingFreqs)
                {
                    if (iTargetSlice == bandtime2.Index)
                        iTx = iTargetSlice;
                    else if (iSourceSlice == bandtime2.Index)
                        iRx = iSourceSlice;
                }


                if (iTx < 0 || iRx < 0)
                    return false;

                lock (fradio.SliceList)
                {
                    var iTargets = fradio.SliceList.Where(x => x.Index == iTargetSlice);

                    var iSources = fradio.SliceList.Where(x => x.Index == iSourceSlice);


                    if (iTargets.Count() == 1 && iSources.Count() == 1)
                    {
                        // SourceSlice is the slice at iTargetSlice, and TargetSlice is the slice
                        // at iSourceSlice. The snapshots below are each built from the other
                        // slice.
                        SourceSlice = iTargets.First();
                        TargetSlice = iSources.First(); 

                        if (!TargetSlice.IsReady || !SourceSlice.IsReady)
                            return false;

                        var tx1 = SourceSlice.IsTransmitSlice;
                        var tx2 = TargetSlice.IsTransmitSlice;

                        var m1 = SourceSlice.Mute;
                        var m2 = TargetSlice.Mute;

                        // bfmOSlice holds TargetSlice's settings and is applied to SourceSlice;
                        // bfmTarget holds the reverse. Each snapshot takes the mute of the slice
                        // it lands on, so mute states do not move.
                        BandFreqModeTime bfmOSlice = new BandFreqModeTime();
                        bfmOSlice.CopySliceInfo(TargetSlice);
                        bfmOSlice.Transmit = false;                        
                        BandFreqModeTime bfmTarget = new BandFreqModeTime();
                        bfmTarget.CopySliceInfo(SourceSlice);
                        bfmTarget.Transmit = false;

                        bfmOSlice.Mute = m1;
                        bfmTarget.Mute = m2;

                        // Locks are read and then cleared on both slices before either is changed,
                        // so each apply finds its slice unlocked.
                        var l1 = SourceSlice.Lock;
                        if (l1)
                            SourceSlice.Lock = false;

                        var l2 = TargetSlice.Lock;
                        if (l2)
                            TargetSlice.Lock = false;

                        BandStackExtensions.ApplyModeToSlice(bfmOSlice, SourceSlice, tx1);
                        BandStackExtensions.ApplyModeToSlice(bfmTarget, TargetSlice, tx2);
                    }
                }
            }

            // As in CopyToSlice, this calls the dispatcher with the name whose branch does
            // nothing; only the earlier connection check applies.
            HandleRadioEvent(fradio, StringTable.GetString(-648318903));

            return true;
        }
        /// <summary>
        /// Writes a radio status message to mainLog only when its switch level includes Verbose,
        /// using event id 503. The comparison with true turns a null mainLog into false, so nothing
        /// is logged.
        /// </summary>
        private void LogMessage(MessageSeverity sev, string msg)
        {
            if (mainLog?.Switch.Level.HasFlag(SourceLevels.Verbose) == true)
                mainLog?.TraceEvent(TraceEventType.Verbose, 503, $"Status message received from radio: Severity: {sev}, Msg: {msg}");
        }

    }
}
