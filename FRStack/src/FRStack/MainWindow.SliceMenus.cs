/*
 * Handles mouse, keyboard and menu events for the slice rows and for the band-stack, memory,
 * scan-bank and profile controls in the main window. Most handlers take the BandFreqModeTime,
 * BandStack or BandFreqMode bound to the sender's DataContext, look up the matching Slice on
 * fradio by index, and change its properties. SliceContextMenu_Opened rebuilds its submenus each
 * time the menu opens, storing a slice index or a Triple of index and filter edges in each
 * generated item's CommandParameter for the matching click handler to read back. The filter click
 * handler reads that Triple through dynamic call sites that are created once and kept in
 * CallSiteCache. The reverse and transmit-toggle handlers lock fradio.SliceList, and the filter
 * handler locks the slice, while they change a slice.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Flex.Smoothlake.FlexLib;
using FRStack.Model;
using Microsoft.CSharp.RuntimeBinder;
using CSharpBinder = Microsoft.CSharp.RuntimeBinder.Binder;

namespace FRStack
{
    public partial class MainWindow
    {
        // cached dynamic call sites used by the filter menu
        private static class CallSiteCache
        {
            /// <summary>
            /// Each site stays null until SliceFilterMenuItem_Click first needs it, which then
            /// creates it once and reuses it on later clicks; the bound member names are read from
            /// StringTable.
            /// </summary>
            internal static CallSite<Func<CallSite, object, object>> IndexSite;
            /// <summary>
            /// Invokes a method on fradio with the value read through IndexSite; its result is
            /// passed to ToSliceSite.
            /// </summary>
            internal static CallSite<Func<CallSite, Radio, object, object>> FindSliceSite;
            /// <summary>
            /// Converts the dynamic lookup result to Slice so it can be null-checked and locked.
            /// </summary>
            internal static CallSite<Func<CallSite, object, Slice>> ToSliceSite;
            internal static CallSite<Func<CallSite, object, object>> FilterLowSite;
            internal static CallSite<Func<CallSite, object, object>> FilterHighSite;
            /// <summary>
            /// Invokes a method on the slice with the values read through FilterLowSite and
            /// FilterHighSite, discarding any result.
            /// </summary>
            internal static CallSite<Action<CallSite, Slice, object, object>> UpdateFilterSite;
        }

        // tune the slice by one step per wheel notch
        private void Slice_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            Button button = sender as Button;
            BandFreqModeTime bfmt = button.DataContext as BandFreqModeTime;
            // Marking the routed wheel event handled stops it from bubbling to parent controls, so
            // the notch only tunes.
            e.Handled = true;
            // Only the sign of Delta is used, so one event moves exactly one step whatever its
            // size.
            int step = e.Delta > 0 ? 1 : -1;
            Slice slice = fradio.FindSliceByIndex(bfmt.Index);
            step *= slice.TuneStep;
            // TuneStep is scaled by 1e-06 before being added to Freq: with TuneStep 100 and a
            // wheel-up notch, step is 100 and Freq rises by 0.0001; a wheel-down notch lowers it
            // by the same amount.
            slice.Freq = slice.Freq + step * 1e-06;
        }

        // fill the slice context menu from the current radio state
        private void SliceContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = sender as ContextMenu;
            BandFreqModeTime bfmt = menu.DataContext as BandFreqModeTime;
            // Some branches below test slice for null before building submenus from it.
            Slice slice = fradio.FindSliceByIndex(bfmt.Index);

            // Any exception while filling the items leaves the loop and is discarded by the empty
            // catch, so items after the one that threw keep their state from the previous opening.
            try
            {
                // Each entry is matched by its Name against names from StringTable; entries that
                // are not MenuItem are skipped.
                foreach (Control control in menu.Items)
                {
                    MenuItem item = control as MenuItem;
                    if (item == null)
                        continue;

                    if (item.Name == StringTable.GetString(-648346124))
                    {
                        // Enabled only when the radio allows diversity and the row is not itself a
                        // diversity child.
                        item.IsEnabled = fradio.DiversityIsAllowed && !bfmt.DiversityChild;
                    }
                    else if (item.Name == StringTable.GetString(-648346211) || item.Name == StringTable.GetString(-648346233) ||
                             item.Name == StringTable.GetString(-648346193) || item.Name == StringTable.GetString(-648346287) ||
                             item.Name == StringTable.GetString(-648346252))
                    {
                        // These items are disabled for a diversity child row; the last name in the
                        // test also gets its zoom submenu set below.
                        item.IsEnabled = !bfmt.DiversityChild;
                        if (item.Name == StringTable.GetString(-648346252))
                        {
                            // The submenu's first two entries are taken as the band and segment
                            // zoom items by position, so reordering them in the markup would swap
                            // their roles.
                            MenuItem bandZoom = item.Items.GetItemAt(0) as MenuItem;
                            MenuItem segmentZoom = item.Items.GetItemAt(1) as MenuItem;
                            // Only a radio reporting a Version at or above this value gets both
                            // zoom entries enabled and checked from the panadapter; otherwise both
                            // are disabled.
                            if (fradio.Version >= 566265668173824ul)
                            {
                                if (!bandZoom.IsEnabled)
                                    bandZoom.IsEnabled = true;
                                if (!segmentZoom.IsEnabled)
                                    segmentZoom.IsEnabled = true;
                                bandZoom.IsChecked = slice.Panadapter.IsBandZoomOn;
                                segmentZoom.IsChecked = slice.Panadapter.IsSegmentZoomOn;
                            }
                            else
                            {
                                bandZoom.IsEnabled = false;
                                segmentZoom.IsEnabled = false;
                            }
                        }
                    }
                    else if (item.Name == StringTable.GetString(-648346348))
                    {
                        // Re-evaluated from CanAddSlice every time the menu opens.
                        item.IsEnabled = CanAddSlice();
                    }
                    else if (item.Name == StringTable.GetString(-648346309) || item.Name == StringTable.GetString(-648346333) ||
                             item.Name == StringTable.GetString(-648346429))
                    {
                        // Disabled both for a diversity child and for a row with diversity on.
                        item.IsEnabled = !bfmt.DiversityChild && !bfmt.DiversityOn;
                    }
                    else if (item.Name == StringTable.GetString(-648346394) && slice != null)
                    {
                        // The header shows the current receive antenna, and the submenu is rebuilt
                        // with each other antenna from RXAntList, carrying the slice index for
                        // RxAntennaMenuItem_Click.
                        item.Header = StringTable.GetString(-648346483) + slice.RXAnt;
                        item.Items.Clear();
                        foreach (string ant in slice.RXAntList)
                        {
                            // The current antenna is left out so only a change can be picked: with
                            // list A, B, C and current B, the submenu holds A and C.
                            if (ant == slice.RXAnt)
                                continue;
                            MenuItem antItem = new MenuItem();
                            antItem.Header = ant;
                            antItem.CommandParameter = slice.Index;
                            antItem.Click += RxAntennaMenuItem_Click;
                            item.Items.Add(antItem);
                        }
                    }
                    else if (item.Name == StringTable.GetString(-648346435) && slice != null)
                    {
                        // A diversity child gets a fixed header and an empty submenu, so no
                        // transmit antenna can be chosen from it.
                        if (bfmt.DiversityChild)
                        {
                            item.Header = StringTable.GetString(-648346460);
                            item.Items.Clear();
                        }
                        else
                        {
                            // Same pattern as the receive list, using TXAnt, TXAntList and
                            // SetTxAntennaMenuItem_Click.
                            item.Header = StringTable.GetString(-648346543) + slice.TXAnt;
                            item.Items.Clear();
                            foreach (string ant in slice.TXAntList)
                            {
                                if (ant == slice.TXAnt)
                                    continue;
                                MenuItem antItem = new MenuItem();
                                antItem.Header = ant;
                                antItem.CommandParameter = slice.Index;
                                antItem.Click += SetTxAntennaMenuItem_Click;
                                item.Items.Add(antItem);
                            }
                        }
                    }
                    else if (item.Name == StringTable.GetString(-648346559) && slice != null && slice.Panadapter != null)
                    {
                        // The header formats the current panadapter RF gain; the submenu offers
                        // the other gain levels.
                        item.Header = string.Format(StringTable.GetString(-648346521), slice.Panadapter.RFGain);
                        item.Items.Clear();
                        Panadapter pan = slice.Panadapter;
                        // A positive step and a high above low are required before looping; a zero
                        // or negative step would never advance gain.
                        if (pan.RFGainStep > 0 && pan.RFGainHigh > pan.RFGainLow)
                        {
                            // Levels run from RFGainLow upward in RFGainStep increments, skipping
                            // the current gain: low 0, high 30, step 10 and gain 10 give 0, 20 and
                            // 30; with high 25 the loop stops after 20.
                            for (int gain = pan.RFGainLow; gain <= pan.RFGainHigh; gain += pan.RFGainStep)
                            {
                                if (slice.Panadapter.RFGain == gain)
                                    continue;
                                MenuItem gainItem = new MenuItem();
                                gainItem.Header = string.Format(StringTable.GetString(-648346605), gain);
                                gainItem.CommandParameter = slice.Index;
                                gainItem.Click += SetRfGainMenuItem_Click;
                                item.Items.Add(gainItem);
                            }
                        }
                    }
                    else if (item.Name == StringTable.GetString(-648346615))
                    {
                        // A new RadioFilterViewModel is built for this row on every opening and
                        // loaded from the radio and slice before any preset is read.
                        item.Items.Clear();
                        RadioFilterViewModel filters = new RadioFilterViewModel(bfmt);
                        filters.LoadFromRadio(fradio, slice);
                        // Nine presets, 0 through 8, are listed; each pass applies preset i so
                        // FilterLow2, FilterHigh2 and the name strings describe that preset.
                        for (int i = 0; i <= 8; i++)
                        {
                            filters.ApplyPresetFilter(i);
                            filters.LoadFilterNames(bfmt.Mode);
                            string header = string.Empty;
                            MenuItem filterItem = new MenuItem();
                            switch (i)
                            {
                                case 0: header = filters.Filter0Str; break;
                                case 1: header = filters.Filter1Str; break;
                                case 2: header = filters.Filter2Str; break;
                                case 3: header = filters.Filter3Str; break;
                                case 4: header = filters.Filter4Str; break;
                                case 5: header = filters.Filter5Str; break;
                                case 6: header = filters.Filter6Str; break;
                                case 7: header = filters.Filter7Str; break;
                                case 8: header = filters.Filter8Str; break;
                            }
                            filterItem.Header = header ?? string.Empty;
                            // The Triple holds the row index and the preset's low and high edges,
                            // which SliceFilterMenuItem_Click reads back dynamically.
                            filterItem.CommandParameter = new Triple<int, int, int>(bfmt.Index, filters.FilterLow2, filters.FilterHigh2);
                            // Checked only when both slice edges equal the preset's edges exactly.
                            filterItem.IsChecked = slice.FilterLow == filters.FilterLow2 && slice.FilterHigh == filters.FilterHigh2;
                            filterItem.Click += SliceFilterMenuItem_Click;
                            item.Items.Add(filterItem);
                        }
                    }
                    else if (item.Name == StringTable.GetString(-648346573))
                    {
                        item.Items.Clear();
                        // Every entry in ModeList is listed, including the current one, which is
                        // checked by a case-insensitive compare with DemodMode.
                        foreach (string mode in slice.ModeList)
                        {
                            MenuItem modeItem = new MenuItem();
                            modeItem.Header = mode ?? string.Empty;
                            modeItem.CommandParameter = slice.Index;
                            modeItem.Click += SetDemodModeMenuItem_Click;
                            modeItem.IsChecked = string.Compare(mode, slice.DemodMode, true) == 0;
                            item.Items.Add(modeItem);
                        }
                    }
                    else if (item.Name == StringTable.GetString(-648344613))
                    {
                        item.Items.Clear();
                        // Every step in TuneStepList is listed and the one equal to TuneStep is
                        // checked; the header uses the same format string as the RF gain items.
                        foreach (int step in slice.TuneStepList)
                        {
                            MenuItem stepItem = new MenuItem();
                            stepItem.Header = string.Format(StringTable.GetString(-648346605), step);
                            stepItem.CommandParameter = slice.Index;
                            stepItem.Click += SetTuneStepMenuItem_Click;
                            stepItem.IsChecked = slice.TuneStep == step;
                            item.Items.Add(stepItem);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Applies the antenna named in the clicked item's header to the slice whose index was
        /// stored in CommandParameter when the context menu was built.
        /// </summary>
        private void RxAntennaMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            // CommandParameter holds a boxed int, so ToString followed by int.Parse recovers the
            // slice index.
            int index = int.Parse(item.CommandParameter.ToString());
            ActiveSliceSetRxAnt(item.Header as string, index);
        }

        // apply the filter edges stored in the menu item to its slice
        private void SliceFilterMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            // This is the Triple built for the chosen preset; it is only accessed through the
            // dynamic sites below.
            object filter = item.CommandParameter;

            // Each site is created on the first click and cached, so later clicks skip creation.
            if (CallSiteCache.ToSliceSite == null)
                CallSiteCache.ToSliceSite = CallSite<Func<CallSite, object, Slice>>.Create(
                    CSharpBinder.Convert(CSharpBinderFlags.None, typeof(Slice), typeof(MainWindow)));
            if (CallSiteCache.FindSliceSite == null)
                CallSiteCache.FindSliceSite = CallSite<Func<CallSite, Radio, object, object>>.Create(
                    CSharpBinder.InvokeMember(CSharpBinderFlags.None, StringTable.GetString(-648344637), null, typeof(MainWindow),
                        new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
            if (CallSiteCache.IndexSite == null)
                CallSiteCache.IndexSite = CallSite<Func<CallSite, object, object>>.Create(
                    CSharpBinder.GetMember(CSharpBinderFlags.None, StringTable.GetString(-648344596), typeof(MainWindow),
                        new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));

            // The index is read from the parameter, passed to a method on fradio, and the result
            // converted to Slice, in that order, since each step needs the previous result.
            object index = CallSiteCache.IndexSite.Target(CallSiteCache.IndexSite, filter);
            object found = CallSiteCache.FindSliceSite.Target(CallSiteCache.FindSliceSite, fradio, index);
            Slice slice = CallSiteCache.ToSliceSite.Target(CallSiteCache.ToSliceSite, found);

            // A null slice leaves the filter unchanged.
            if (slice != null)
            {
                // Locking the slice serializes this update with any other code that locks the same
                // Slice object.
                lock (slice)
                {
                    if (CallSiteCache.UpdateFilterSite == null)
                        CallSiteCache.UpdateFilterSite = CallSite<Action<CallSite, Slice, object, object>>.Create(
                            CSharpBinder.InvokeMember(CSharpBinderFlags.ResultDiscarded, StringTable.GetString(-648344606), null, typeof(MainWindow),
                                new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                    if (CallSiteCache.FilterLowSite == null)
                        CallSiteCache.FilterLowSite = CallSite<Func<CallSite, object, object>>.Create(
                            CSharpBinder.GetMember(CSharpBinderFlags.None, StringTable.GetString(-648344689), typeof(MainWindow),
                                new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                    object low = CallSiteCache.FilterLowSite.Target(CallSiteCache.FilterLowSite, filter);
                    if (CallSiteCache.FilterHighSite == null)
                        CallSiteCache.FilterHighSite = CallSite<Func<CallSite, object, object>>.Create(
                            CSharpBinder.GetMember(CSharpBinderFlags.None, StringTable.GetString(-648344699), typeof(MainWindow),
                                new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                    object high = CallSiteCache.FilterHighSite.Target(CallSiteCache.FilterHighSite, filter);
                    // The slice method receives the low and high values read from the parameter,
                    // in that order.
                    CallSiteCache.UpdateFilterSite.Target(CallSiteCache.UpdateFilterSite, slice, low, high);
                }
            }
        }

        private void SliceSaveMemoryMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The memory list is refreshed only when SliceSaveMenuItem reports success; both calls
            // receive false.
            if (SliceSaveMenuItem(sender, false))
                SliceSaveRefresh(false);
        }

        // list the scan banks that can be scanned from this slice
        private void ScanBanksMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            // The submenu is rebuilt from scratch on every opening, so it reflects the current
            // scan bank collection.
            menu.Items.Clear();
            BandFreqModeTime bfmt = menu.DataContext as BandFreqModeTime;
            // With no row context or no radio, the submenu stays empty.
            if (bfmt == null || fradio == null)
                return;

            SortedObservableCollection<BandStack> banks = SharedModel.Instance.bandstacks.scanBanks;
            if (banks.Count == 0)
            {
                // An empty collection shows a single placeholder item with no click handler.
                MenuItem empty = new MenuItem() { Header = StringTable.GetString(-648316705) };
                menu.Items.Add(empty);
            }
            else
            {
                foreach (BandStack bank in banks)
                {
                    // Each bank item carries its SortOrder, which ScanBankScanMenuItem_Click
                    // converts back to an int.
                    MenuItem bankItem = new MenuItem() { Header = bank.Name, CommandParameter = bank.SortOrder };
                    bankItem.Click += ScanBankScanMenuItem_Click;
                    menu.Items.Add(bankItem);
                }
            }
        }

        private void ScanBankScanMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            item.Items.Clear();
            BandFreqModeTime bfmt = item.DataContext as BandFreqModeTime;
            // The stored SortOrder picks the bank, and the item's DataContext supplies the row to
            // scan from.
            int order = Convert.ToInt32(item.CommandParameter);
            ScanBanksScan(bfmt, order);
        }

        // swap repeater offset direction and retune the slice
        private void SliceReverseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            BandFreqModeTime bfmt = item.DataContext as BandFreqModeTime;
            // Serializes with other code that locks SliceList, such as the transmit toggle below,
            // while the row and the radio slice are updated.
            lock (fradio.SliceList)
            {
                // Reverse is toggled first; when reversal is not allowed it is forced back to
                // false and the row's frequency and direction stay as they were.
                bfmt.Reverse = !bfmt.Reverse;
                if (bfmt.ReverseAllowed)
                {
                    // Frequency and direction swap together: from the value that maps to Down
                    // below, the frequency drops by FMRepeaterOffsetFreq and the direction becomes
                    // the value that maps to Up, and the other branch undoes it, so 100 with
                    // offset 5 becomes 95 and a second click restores 100. Any other direction
                    // leaves the frequency unchanged.
                    if (bfmt.RepeaterOffsetDirection == StringTable.GetString(-648344646))
                    {
                        bfmt.Frequency -= bfmt.FMRepeaterOffsetFreq;
                        bfmt.RepeaterOffsetDirection = StringTable.GetString(-648344657);
                    }
                    else if (bfmt.RepeaterOffsetDirection == StringTable.GetString(-648344657))
                    {
                        bfmt.Frequency += bfmt.FMRepeaterOffsetFreq;
                        bfmt.RepeaterOffsetDirection = StringTable.GetString(-648344646);
                    }
                }
                else
                {
                    bfmt.Reverse = false;
                }

                // Only a ready slice with the row's index is updated, and the loop stops at the
                // first match.
                foreach (Slice slice in fradio.SliceList)
                {
                    if (!slice.IsReady)
                        continue;
                    if (bfmt.Index == slice.Index)
                    {
                        // The slice lock is released around the update and restored afterwards, so
                        // a locked slice still follows the reversed frequency and ends up locked
                        // again.
                        bool locked = slice.Lock;
                        if (locked)
                            slice.Lock = false;
                        if (bfmt.RepeaterOffsetDirection == StringTable.GetString(-648344646))
                            slice.RepeaterOffsetDirection = FMTXOffsetDirection.Down;
                        else if (bfmt.RepeaterOffsetDirection == StringTable.GetString(-648344657))
                            slice.RepeaterOffsetDirection = FMTXOffsetDirection.Up;
                        // The frequency is written after the offset direction has been set.
                        slice.Freq = bfmt.Frequency;
                        if (locked)
                            slice.Lock = true;
                        break;
                    }
                }
            }
        }

        // close the slice and hand transmit to the previous one
        private void SliceCloseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            BandFreqModeTime bfmt = item.DataContext as BandFreqModeTime;
            int index = bfmt.Index;
            Slice slice = fradio.FindSliceByIndex(index);
            // The slice is closed before the handoff, and the lookup below uses the closed index
            // minus one.
            slice.Close();
            // Index 0 has no predecessor; for index 2 the slice at index 1 becomes the transmit
            // slice if it is found.
            if (index > 0)
            {
                index--;
                Slice previous = fradio.FindSliceByIndex(index);
                if (previous != null)
                    previous.IsTransmitSlice = true;
            }
        }

        // toggle transmit on the clicked slice
        private void SliceTxTextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled keeps the click from also reaching parent elements.
            e.Handled = true;
            TextBlock text = sender as TextBlock;
            BandFreqModeTime bfmt = text.DataContext as BandFreqModeTime;
            if (bfmt != null)
            {
                // If this row is being scanned, the scan is stopped before the transmit state
                // changes.
                if (ScanSlice == bfmt)
                    ScanStopMenuItem_Click(null, new RoutedEventArgs());

                lock (fradio.SliceList)
                {
                    Slice slice = fradio.FindSliceByIndex(bfmt.Index);
                    // A missing or not-ready slice leaves transmit unchanged.
                    if (slice == null || !slice.IsReady)
                        return;
                    // A diversity child never changes transmit; any other slice flips
                    // IsTransmitSlice.
                    if (!slice.DiversityChild)
                    {
                        if (!slice.IsTransmitSlice)
                            slice.IsTransmitSlice = true;
                        else
                            slice.IsTransmitSlice = false;
                    }
                }
            }
        }

        private void MRUStackDeleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            // A DataContext that is not a BandStackMRU leaves the MRU stacks unchanged.
            BandStackMRU mru = item.DataContext as BandStackMRU;
            if (mru != null)
                SharedModel.Instance.bandstacks.stacks.Remove(mru);
        }

        private void StackFreqButton_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the Delete key is handled; other keys pass through untouched.
            if (e.Key == Key.Delete)
            {
                e.Handled = true;
                Button button = sender as Button;
                BandFreqMode bfm = button.DataContext as BandFreqMode;
                if (bfm == null)
                    return;
                // Focus moves to the next control, wrapping past the end, before the entry is
                // removed, so it lands on a control that remains rather than on the button being
                // removed.
                TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                request.Wrapped = true;
                button.MoveFocus(request);
                BandStackExtensions.RemoveFrequencyFromMru(SharedModel.Instance.bandstacks.stacks, bfm);
            }
        }

        private void MemoryRemoveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            BandStack stack = item.DataContext as BandStack;
            if (stack != null)
            {
                // After removal, favorites are rebuilt and favoritesUpdated is set.
                SharedModel.Instance.bandstacks.memories.Remove(stack);
                SharedModel.Instance.bandstacks.UpdateFavorites();
                favoritesUpdated = true;
            }
        }

        private void MemoryStackFreqButton_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                e.Handled = true;
                Button button = sender as Button;
                BandFreqMode bfm = button.DataContext as BandFreqMode;
                if (bfm == null)
                    return;
                // Same focus move as the MRU handler, then the frequency is removed from the
                // memory stacks and favorites are rebuilt.
                TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                request.Wrapped = true;
                button.MoveFocus(request);
                BandStackExtensions.RemoveFrequencyFromStacks(SharedModel.Instance.bandstacks.memories, bfm);
                SharedModel.Instance.bandstacks.UpdateFavorites();
                favoritesUpdated = true;
            }
        }

        // offer every scan bank slot except the current one
        private void ScanBankMoveToMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            menu.Items.Clear();
            BandStack stack = menu.DataContext as BandStack;
            if (stack == null)
                return;

            // Slots 0 to 19 are offered except the stack's own SortOrder; headers are 1-based, so
            // slot 4 shows as 5, while CommandParameter keeps the 0-based slot.
            for (int slot = 0; slot < 20; slot++)
            {
                if (slot == stack.SortOrder)
                    continue;
                MenuItem slotItem = new MenuItem() { Header = string.Format(StringTable.GetString(-648316621), slot + 1), CommandParameter = slot };
                slotItem.Click += ScanBankSlotMenuItem_Click;
                // The item's DataContext is set to the inner Stack for ScanBankSlotMenuItem_Click
                // to read.
                slotItem.DataContext = stack.Stack;
                menu.Items.Add(slotItem);
            }
        }

        private void ScanBankRemoveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            BandStack stack = item.DataContext as BandStack;
            if (stack != null)
            {
                // Removing a bank also clears the memory label cache and sets favoritesUpdated.
                SharedModel.Instance.bandstacks.scanBanks.Remove(stack);
                SharedModel.Instance.bandstacks.ClearMemoryLabelCache();
                favoritesUpdated = true;
            }
        }

        private void ScanBankSlotsMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            menu.Items.Clear();
            // All 20 slots are listed, including occupied ones, each wired to
            // StoreToSlotMenuItem_Click with its 0-based slot.
            for (int slot = 0; slot < 20; slot++)
            {
                MenuItem slotItem = new MenuItem() { Header = string.Format(StringTable.GetString(-648316621), slot + 1), CommandParameter = slot };
                slotItem.Click += StoreToSlotMenuItem_Click;
                menu.Items.Add(slotItem);
            }
        }

        // select the TX profile named on the button
        private void TxProfileButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // No change is made without a radio or while it is transmitting.
            if (fradio == null || fradio.InterlockState == InterlockState.Transmitting)
                return;

            // The profile name is read from the TextBlock that forms the button's content.
            TextBlock text = button.Content as TextBlock;
            string profile = text.Text;
            // A leading '*' on the label is removed before the profile name is compared. An empty
            // label is skipped below.
            if (!string.IsNullOrEmpty(profile) && profile[0] == '*')
                profile = profile.Substring(1);
            // The selection is written only when it differs ignoring case, so clicking the active
            // profile leaves ProfileTXSelection untouched.
            if (!string.IsNullOrEmpty(profile) &&
                (string.IsNullOrEmpty(fradio.ProfileTXSelection) || string.Compare(fradio.ProfileTXSelection, profile, true) != 0))
                fradio.ProfileTXSelection = profile;
        }

        private void DeleteTxProfileMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (connectedRadio != null && item != null)
            {
                // The profile name to delete comes from the item's CommandParameter.
                string profile = item.CommandParameter as string;
                fradio.DeleteTXProfile(profile);
            }
        }

        // select the mic profile named on the button
        private void MicProfileButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // No change is made without a radio or while it is transmitting.
            if (fradio == null || fradio.InterlockState == InterlockState.Transmitting)
                return;

            TextBlock text = button.Content as TextBlock;
            string profile = text.Text;
            // A leading '*' on the label is removed before the profile name is compared. An empty
            // label is skipped below.
            if (!string.IsNullOrEmpty(profile) && profile[0] == '*')
                profile = profile.Substring(1);
            // The selection is written only when it differs ignoring case, so clicking the active
            // profile leaves ProfileMICSelection untouched.
            if (!string.IsNullOrEmpty(profile) &&
                (string.IsNullOrEmpty(fradio.ProfileMICSelection) || string.Compare(fradio.ProfileMICSelection, profile, true) != 0))
                fradio.ProfileMICSelection = profile;
        }
    }
}
