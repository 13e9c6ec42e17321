/*
 * Runs the main poll tick and filters radio property-change notifications. With no radio
 * connected, the tick first tries to pick a discovered radio and connect to it, reopening the
 * auxiliary windows whose bits are set in MainWinState. With a radio connected, each tick enforces
 * amplifier power limits, binds the radio to the client chosen in the combo box, and walks the
 * slices under a lock. That walk keeps the WorkingFreqs entries up to date (MRU saves, scanning,
 * band-edge sound, DAX switching) and fills per-slice meter data, after which meters and spots are
 * published. Property changes from the radio are either dropped, handled in a tune-state sequence
 * when CWPitch changes, or forwarded to the UI thread.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;

using CommonServiceLocator;

using Flex.Smoothlake.FlexLib;
using Flex.UiWpfFramework;

using FRStack.Model;
using FRStack.Properties;
using FRStack.SPE;
using FRStack.STEPPIR;

using Microsoft.Owin.Hosting;

using Newtonsoft.Json;

using Owin;

using Util;

namespace FRStack
{

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged, IDisposable
    {
        // timer Tick
        private void UpdateRadioState(object sender, EventArgs e)
        {
            // pollCounter alternates 0, 1, 0, 1: it is incremented and then masked to its low bit.
            // Ticks where it is 0 run the amplifier status polls, so those polls happen on every
            // second tick.
            pollCounter = (byte)(pollCounter + 1);
            pollCounter &= 1;
            try
            {
                // Auto-connect runs only while no radio is connected. initRadioName is cleared
                // after a single attempt, so a name from the command line is tried on one tick
                // only, and later ticks connect only when AutoConnect is set.
                if (fradio == null && (Settings.Default.AutoConnect || !string.IsNullOrEmpty(initRadioName)))
                {
                    // try to find the radio specified on cmd line, or last used radio, or the first radio
                    Radio rLast = null;
                    // After the scan, r holds the chosen radio or null. radioIndex keeps its list
                    // position so that this entry can be removed if the connect fails.
                    Radio r = null;
                    int radioIndex = 0;
                    // The scan and the later removal both lock the same RadioList object, so each
                    // works on a stable list.
                    lock (Flex.Smoothlake.FlexLib.API.RadioList)
                    {
                        for (; radioIndex < Flex.Smoothlake.FlexLib.API.RadioList.Count; radioIndex++)
                        {
                            r = Flex.Smoothlake.FlexLib.API.RadioList[radioIndex];
                            // Radios that need an update are never chosen. Order of preference:
                            // the command-line name, then LastRadioName, then the first eligible
                            // radio; names match Nickname or Serial, ignoring case.
                            if (!r.UpdateRequired)
                            {
                                if (!string.IsNullOrEmpty(initRadioName))
                                {
                                    if (string.Compare(r.Nickname, initRadioName, true) == 0 ||
                                        string.Compare(r.Serial, initRadioName, true) == 0)
                                    {
                                        break;
                                    }
                                }
                                else if (!string.IsNullOrEmpty(Settings.Default.LastRadioName))
                                {
                                    // rLast keeps the first eligible radio as a fallback when
                                    // LastRadioName matches none. Example: eligible radios A and B
                                    // with LastRadioName "C" end the loop with r null and rLast A,
                                    // so A is used. A command-line name that matches nothing has
                                    // no fallback.
                                    if (r != null && rLast == null) rLast = r;
                                    if (string.Compare(r.Nickname, Settings.Default.LastRadioName, true) == 0 ||
                                        string.Compare(r.Serial, Settings.Default.LastRadioName, true) == 0)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                            // Clearing r here means that only a break leaves it non-null; running
                            // off the end of the loop yields null.
                            r = null;

                        }
                        // In the fallback case radioIndex equals the list count, so a failed
                        // connect to rLast removes nothing below.
                        if (r == null) r = rLast;
                    }
                    initRadioName = null;



                    if (r != null)
                    {
                        // The timer is stopped during the connect so a second tick cannot start
                        // another connect while ConnectRadio runs.
                        StopPollTimer();
                        // Any open radio chooser windows are closed before connecting.
                        if (smartLinkWan?.RadioChooser?.IsVisible == true) smartLinkWan.RadioChooser.Hide();
                        if (radiosWindow?.IsVisible == true) radiosWindow.Close();

                        // Whether the connect succeeded is judged only afterwards, by fradio being
                        // non-null.
                        ConnectRadio(r);

                        StartPollTimer();

                        // A failed radio is dropped from RadioList so that the next tick can try
                        // another one. The count check guards the RemoveAt against the list having
                        // shrunk, or against the fallback index being past its end.
                        if (fradio == null)
                        {
                            lock (Flex.Smoothlake.FlexLib.API.RadioList)
                            {
                                if (Flex.Smoothlake.FlexLib.API.RadioList.Count > radioIndex)
                                {
                                    Flex.Smoothlake.FlexLib.API.RadioList.RemoveAt(radioIndex);
                                }
                            }
                            return;
                        }

                        // Bits 16 to 512 of MainWinState mark auxiliary windows to reopen. All
                        // flags are read before any branch runs Settings.Default.MainWinState &=
                        // 15, so clearing in one branch does not hide the others. Example: 53 (32
                        // + 16 + 5) opens the mini and command windows and leaves 5.
                        bool showMiniWindow = (Settings.Default.MainWinState & 16) != 0;
                        bool showCommandWindow = (Settings.Default.MainWinState & 32) != 0;
                        bool showMeterWindow = (Settings.Default.MainWinState & 64) != 0;
                        bool showCwxWindow = (Settings.Default.MainWinState & 128) != 0;
                        bool showSpeWindow = (Settings.Default.MainWinState & 256) != 0;
                        bool showSteppIrWindow = (Settings.Default.MainWinState & 512) != 0;

                        if (showMiniWindow)
                        {
                            Settings.Default.MainWinState &= 15;
                            if (miniWindow == null)
                            {
                                ShowMiniWindow2(false);
                            }
                        }
                        if (showCommandWindow)
                        {
                            Settings.Default.MainWinState &= 15;
                            if (commandWindow == null)
                            {
                                ShowCommandWindow(false);
                            }
                        }

                        if (showMeterWindow)
                        {
                            Settings.Default.MainWinState &= 15;
                            if (meterMiniWindow == null)
                            {
                                ShowMeterWindow();
                            }
                        }

                        if (showCwxWindow)
                        {
                            Settings.Default.MainWinState &= 15;
                            if (cwxWindow == null)
                            {
                                ShowCwxWindow();
                            }
                        }

                        if (showSpeWindow)
                        {
                            Settings.Default.MainWinState &= 15;
                            if (speWindow == null)
                            {
                                ShowSpeWindow();
                            }
                        }

                        if (showSteppIrWindow)
                        {
                            Settings.Default.MainWinState &= 15;
                            if (steppIrWindow == null)
                            {
                                ShowSteppIrWindow();
                            }
                        }

                    }

                    // The serial, not the nickname, is saved as LastRadioName for the next start.
                    // The case-insensitive compare avoids rewriting an unchanged value.
                    if (fradio != null)
                    {
                        if (string.Compare(Settings.Default.LastRadioName, fradio.Serial, true) != 0)
                        {
                            Settings.Default.LastRadioName = fradio.Serial;
                        }
                    }
                }

                if (fradio != null)
                {
                    // The controlling client handle is forgotten once 3000 ms pass since
                    // lastUtcSync. Example: a last sync 3.2 s ago sets it to 0.
                    if (ClientRadioSliceSync) // Check for a controlling gui client change
                    {
                        if (controlClientHandle != 0)
                        {
                            if ((DateTime.UtcNow - lastUtcSync).TotalMilliseconds >= 3000)
                            {

                                controlClientHandle = 0;
                            }
                        }
                    }

                    // Amplifier limits, where a limit of 0 or less disables the check. In operate,
                    // power above PgxlRadioMaxPower is replaced by the saved OperateRFPower when
                    // that lies between 0 and the limit, else clamped to the limit. Power within
                    // the limit is saved. Example: limit 50, saved 40, user sets 80, result 40.
                    if (fradio.ActiveAmplifier != null)
                    {
                        if (fradio.ActiveAmplifier.IsOperate)
                        {
                            int powerLimit = Settings.Default.PgxlRadioMaxPower;
                            if (powerLimit > 0)
                            {
                                if (fradio.RFPower > powerLimit)
                                {
                                    if (ConfigStore.Instance.OperateRFPower > 0 && ConfigStore.Instance.OperateRFPower < powerLimit)
                                        fradio.RFPower = ConfigStore.Instance.OperateRFPower;
                                    else
                                        fradio.RFPower = powerLimit;
                                }
                                else
                                {
                                    ConfigStore.Instance.OperateRFPower = fradio.RFPower;
                                }
                            }
                        }
                        else
                        {
                            // In standby, power is clamped to PgxlRadioStandbyPower and the
                            // resulting value is always stored as StandbyRFPower.
                            int oldPower = fradio.RFPower;

                            int standbyLimit = Settings.Default.PgxlRadioStandbyPower;
                            if (standbyLimit > 0)
                            {
                                if (oldPower > standbyLimit)
                                {
                                    fradio.RFPower = standbyLimit;
                                }
                                ConfigStore.Instance.StandbyRFPower = fradio.RFPower;
                            }
                        }
                    }

                    // An empty combo selection leaves the current binding as it is. Changing the
                    // bound client clears TxBandSettingsList first.
                    string clientid = (clientComboBox.SelectedValue as string);
                    if (!string.IsNullOrEmpty(clientid))
                    {
                        if (string.Compare(fradio.BoundClientID, clientid, true) != 0)
                        {
                            fradio.TxBandSettingsList.Clear();
                            fradio.BoundClientID = clientid;
                        }
                    }

                    // With no bound client, this return skips the slice pass as well as the spot
                    // and meter publishing and the amplifier polls for this tick.
                    if (string.IsNullOrEmpty(fradio.BoundClientID)) return;


                    // Slices are walked from the last to the first while SliceList is locked. If
                    // the count changes during the walk, the loop stops with a warning and the
                    // remaining slices wait for the next tick.
                    lock (fradio.SliceList)
                    {
                        // The active slice index is read once before the walk. It is passed to
                        // every updateSliceMeter call and checked again afterwards.
                        int index = GetActiveSliceIndex(uint.MaxValue);
                        // One flag per slice index 0 to 7. It records which slices were processed,
                        // and that drives the meterGrids visibility after the walk.
                        bool[] usedPannedoptimizers = new bool[8];

                        // smi collects one meter entry per slice index and is published once the
                        // walk ends.
                        SMeterInfo smi = new SMeterInfo();

                        int i = fradio.SliceList.Count() - 1;
                        int scount = i + 1;

                        while (i >= 0)
                        {
                            if (fradio.SliceList.Count() != scount)
                            {
                                mainLog?.TraceEvent(TraceEventType.Warning, 500, "fradio.SliceList Count Changed !!");
                                break;
                            }
                            var slice = fradio.SliceList[i];

                            // Slices that are not ready, have no frequency, or have an index
                            // outside 0 to 7 are skipped without being marked as used.
                            if (!slice.IsReady ||
                                slice.Freq <= 0 ||
                                slice.Index < 0 || slice.Index >= usedPannedoptimizers.Length)
                            {
                                i--;
                                continue;
                            }

                            usedPannedoptimizers[slice.Index] = true;

                            BandFreqModeTime wf = null;
                            // lock workingfreqs during update
                            lock (WorkingFreqsLock)
                            {
                                // WorkingFreqs entries are matched by slice index; if there are
                                // several, the first one is used.
                                var wfs = WorkingFreqs.Where(x => x.Index == slice.Index).ToList();
                                if (wfs.Count == 0)
                                {
                                    GUIClient cl = null;
                                    if (slice.ClientHandle != 0)
                                    {
                                        cl = fradio.FindGUIClientByClientHandle(slice.ClientHandle);
                                    }
                                    // Because && binds tighter than ||, a new entry is created
                                    // when the owning client has a Station name, or when the
                                    // firmware is older than RequiredVersion3. Otherwise wf stays
                                    // null, so this slice gets no meter entry this tick. A new
                                    // entry skips the MRU, scan and band-edge work until the next
                                    // tick.
                                    if (cl != null && !string.IsNullOrEmpty(cl.Station) || fradio.Version < FirmwareRequiredVersion.RequiredVersion3)
                                    {
                                        wf = new BandFreqModeTime();
                                        wf.CopySliceInfo(slice);
                                        wf.LastUpdate = DateTime.Now;
                                        wf.Index = slice.Index;
                                        wf.Letter = slice.Letter;
                                        wf.ClientHandle = slice.ClientHandle;
                                        wf.ClientID = cl?.ClientID ?? string.Empty;
                                        wf.ClientName = cl?.Station ?? string.Empty;
                                        WorkingFreqs.Add(wf);
                                        if (mainLog?.Switch.Level >= SourceLevels.Information) mainLog.TraceEvent(TraceEventType.Information, 501, $"Added WorkingFreqs entry for {wf.Index}{wf.Letter} for '{wf.ClientName}'");
                                    }
                                }
                                else
                                {
                                    // An existing entry still holds last tick's values, so
                                    // freqMoved and mruTimedOut are computed from it before the
                                    // slice data is copied in.
                                    wf = wfs.First();



                                    // If frequency is changed by other client, save info to MRU
                                    bool freqMoved = Math.Abs(slice.Freq - wf.Frequency) > Settings.Default.MRUMatchDelta;
                                    // mruTimedOut is true after 15 seconds without an update and triggers
                                    // the MRU save below. freqMoved is true on a frequency move larger
                                    // than MRUMatchDelta and only restarts that 15-second wait.
                                    bool mruTimedOut = (DateTime.Now - wf.LastUpdate).TotalSeconds > 15;
                                    // The band-edge check compares the stored wf.Frequency with
                                    // the new slice.Freq, so it has to run before CopySliceInfo
                                    // overwrites the entry. The sound plays only when the sound is
                                    // loaded, BandEdge is enabled and no HoldOff is active.
                                    if (bandEdgeSound != null && Settings.Default.BandEdge && BandEdgeMonitor.Instance.HoldOff == null)
                                    {
                                        if (wf.Frequency != slice.Freq && BandEdgeMonitor.Instance.CrossesBandEdge(wf.Index, wf.Frequency, slice.Freq))
                                        {
                                            bandEdgeSound.Play();
                                        }
                                    }

                                    // While the radio transmits on this scanning slice, the scan
                                    // is reset, ScanSlice is cleared and the slice is unmuted.
                                    // When not transmitting, ScanStep runs if a band stack is set
                                    // and may change mruTimedOut and freqMoved through ref.
                                    if (wf.Scanning)
                                    {

                                        if (fradio.InterlockState == InterlockState.Transmitting)
                                        {
                                            if (slice.IsTransmitSlice)
                                            {
                                                wf.ScanReset();
                                                ScanSlice = null;
                                                if (slice.Mute) slice.Mute = false;
                                            }
                                        }
                                        else
                                        {
                                            if (wf.ScanBandStack != null)
                                                ScanStep(wf, slice, ref mruTimedOut, ref freqMoved);
                                        }
                                    }

                                    // update stored info
                                    wf.CopySliceInfo(slice);
                                    // The owning client is looked up again on every tick. An
                                    // unknown owner is shown as "<unknown>" here, while new
                                    // entries above use an empty string.
                                    wf.Letter = slice.Letter;
                                    wf.ClientHandle = slice.ClientHandle;
                                    GUIClient cl2 = fradio.FindGUIClientByClientHandle(slice.ClientHandle);
                                    wf.ClientID = cl2?.ClientID ?? string.Empty;
                                    wf.ClientName = cl2?.Station ?? "<unknown>";
                                    // A move larger than MRUMatchDelta pushes LastUpdate forward,
                                    // so a save happens only after 15 s without such a move.
                                    // Scanning entries and diversity children are never saved, but
                                    // their timer still restarts.
                                    if (mruTimedOut)
                                    {
                                        // Save to MRU if needed
                                        if (!wf.Scanning && !slice.DiversityChild)
                                            BandStackExtensions.UpdateMruFrequency(SharedModel.Instance.bandstacks.stacks, wf, Settings.Default.MaxBandFreq, Settings.Default.MRUMatchDelta);
                                        wf.LastUpdate = DateTime.Now;
                                    }
                                    else if (freqMoved)
                                    {
                                        wf.LastUpdate = DateTime.Now;
                                    }
                                    // Each slice meter is updated with the active index that was
                                    // read before the walk.
                                    updateSliceMeter(slice, index);
                                    // For the transmit slice of the bound client, bit 1 of
                                    // ModeSetsDax turns DAX on in DIGU or DIGL, and bit 2 turns it
                                    // off in any other mode.
                                    if (slice.IsTransmitSlice && (string.IsNullOrEmpty(fradio.BoundClientID) || fradio.BoundClientID == cl2?.ClientID))
                                    {
                                        if (slice.DemodMode == "DIGU" || slice.DemodMode == "DIGL")
                                        {
                                            if (!fradio.DAXOn && (Settings.Default.ModeSetsDax & 1) != 0) fradio.DAXOn = true;
                                        }
                                        else
                                        {
                                            if (fradio.DAXOn && (Settings.Default.ModeSetsDax & 2) != 0) fradio.DAXOn = false;
                                        }
                                    }
                                }

                                // While favoritesUpdated is set, every entry reached in this pass
                                // refreshes its label; the flag is cleared after the pass.
                                if (favoritesUpdated && wf != null) wf.onLabelPropChanged();
                                // The entry's letter, level, S-unit text and client name fill the
                                // meter slot for its slice index.
                                if (wf != null && wf.Index >= 0 && wf.Index < 8)
                                {
                                    var mi = smi.smeters[wf.Index];
                                    mi.letter = wf.Letter;
                                    mi.dbm = wf.dBm;
                                    mi.sunit = wf.SUnit?.Trim() ?? string.Empty;
                                    mi.client = wf.ClientName ?? string.Empty;
                                }
                            }
                            // A null wf gives a null ClientID, which cannot equal the non-empty
                            // bound ID, so the SteppIR check runs only for slices whose entry
                            // belongs to the bound client.
                            if (fradio.BoundClientID == wf?.ClientID)
                            {
                                SteppIR.CheckSlice(slice);

                            }

                            // Every valid slice is sent over UDP, whether or not it has an entry.
                            RadioUdpSender.UpdateSlice(slice);

                            if (mainLog?.Switch.Level.HasFlag(SourceLevels.Verbose) == true)
                            {
                                mainLog.TraceEvent(TraceEventType.Verbose, 501, $"Processed Slice {slice.Index}{slice.Letter} {slice.Freq}MHz");
                            }

                            i--;
                        }
                        // smi is created before the walk and is never null here, so the meter info
                        // is published on every pass.
                        if (smi != null) MeterBroadcaster.PublishMeterInfo(smi);

                        // When no slice is active but entries exist, slice -1 is activated, the
                        // index is read again and the event is logged.
                        if (index == -1 && WorkingFreqs.Count > 0) // no active slice
                        {
                            // Verify active slice
                            SetActiveSlice(-1);
                            index = GetActiveSliceIndex(uint.MaxValue);
                            HandleRadioEvent(fradio, "FRStack: Reactivated slice -1");
                        }

                        // With ShowScanLevel on, a meter grid is shown only for the slice indexes
                        // processed in this pass; with it off, all eight are hidden. Visibility is
                        // set only when it changes.
                        if (ShowScanLevel)
                        {
                            for (int i2 = 0; i2 < 8; i2++)
                            {
                                bool b = usedPannedoptimizers[i2];
                                if (meterGrids[i2].Visibility == Visibility.Visible && !b)
                                {
                                    meterGrids[i2].Visibility = Visibility.Collapsed;
                                }
                                else if (meterGrids[i2].Visibility == Visibility.Collapsed && b)
                                {
                                    meterGrids[i2].Visibility = Visibility.Visible;
                                }
                            }
                        }
                        else
                        {
                            for (int i2 = 0; i2 < 8; i2++)
                            {
                                if (meterGrids[i2].Visibility == Visibility.Visible)
                                {
                                    meterGrids[i2].Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                    }

                    // The flag is cleared only after every entry has had its chance to refresh its
                    // label.
                    favoritesUpdated = false;
                    UpdateSpots();

                    ClusterClient.PublishSpots(fradio);

                    // Amplifier status is polled on every second tick, the same as in the branch
                    // with no radio connected.
                    if (pollCounter == 0)
                    {
                        SPEAmplifier.Instance?.GetStatus(); // Get SPE status
                        AmplifierHelper.Instance?.PollStatus();
                    }

                    FullDuplexSettings.Instance.ApplyFullDuplexRouting(fradio);

                    // The broadcaster's radio reference is replaced when it differs from fradio,
                    // so a new connection is picked up before meters are published.
                    if (MeterBroadcaster.Instance().fradio != fradio)
                    {
                        MeterBroadcaster.Instance().fradio = fradio;
                    }
                    MeterBroadcaster.PublishMeters();

                    try
                    {
                        // Errors from the custom functions are swallowed so that they never reach
                        // the outer catch, which would disconnect the radio.
                        CustomRadioFunctions?.Poll();
                    }
                    catch { }

                }
                else
                {

                    // Amplifiers are still polled on every second tick while no radio is
                    // connected.
                    if (pollCounter == 0)
                    {
                        SPEAmplifier.Instance?.GetStatus(); // Get SPE status


                        AmplifierHelper.Instance?.PollStatus();
                    }
                }
            }
            catch (Exception ee)
            {
                // Any other exception in the tick is logged and the radio is disconnected, which
                // lets the auto-connect path above run again on a later tick.
                mainLog?.TraceEvent(TraceEventType.Error, 500, "Exception in MainTimer:" + ee.Message);
                DisconnectRadio();
            }

        }


        /// <summary>
        /// Filters radio notifications, logs them, drives a tune-state sequence on CWPitch changes,
        /// and forwards all other changes to the UI thread.
        /// </summary>
        private void OnRadioPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string propertyName = e?.PropertyName;
            // A null name and the frequent RefreshGUIClient, RefreshSlice, DirtyFilterPending and
            // TransmitModel notifications are dropped before any logging.
            if (propertyName == null ||
                propertyName.StartsWith("RefreshGUIClient") ||
                propertyName.StartsWith("RefreshSlice") ||
                propertyName == "DirtyFilterPending" ||
                propertyName.StartsWith("TransmitModel"))
            {
                return;
            }

            if (flexlibLog?.Switch.Level.HasFlag(SourceLevels.Information) == true)
            {
                // At Information level the current value is read by reflection from the sender's
                // public property of the same name.
                var property = sender.GetType().GetProperty(e.PropertyName);
                var value = property.GetValue(sender, null);
                flexlibLog.TraceEvent(TraceEventType.Information, 502, $"property changed: {e.PropertyName} = {value}");
            }

            // Only notifications from a Radio go further, and InterlockState changes are dropped.
            if (!(sender is Radio rr)) return;
            if (propertyName == "InterlockState") return;
            // A CWPitch change while TXTune is off moves the tune state on once the interlock is
            // Ready. From FRStackSetTuneOn it returns to TuneState0 and checks SO2R options; from
            // InterlockStateReadyRestore it sets FRStackSetTuneOn, broadcasts an empty message and
            // turns tune on. These CWPitch changes are never forwarded to the UI.
            if (propertyName == "CWPitch" && rr.TXTune == false)
            {
                try
                {
                    if (ConfigStore.Instance.TuneState == ConfigStore.tuneCommand.FRStackSetTuneOn && rr.InterlockState == InterlockState.Ready)
                    {
                        ConfigStore.Instance.TuneState = ConfigStore.tuneCommand.TuneState0;
                        ConfigStore.Instance.CheckSO2ROptions(rr, false, "Stat trans done, not tuned");
                    }
                    else if (ConfigStore.Instance.TuneState == ConfigStore.tuneCommand.InterlockStateReadyRestore && rr.InterlockState == InterlockState.Ready)
                    {
                        ConfigStore.Instance.TuneState = ConfigStore.tuneCommand.FRStackSetTuneOn;
                        ConfigStore.Instance.BroadcastMessage(rr, string.Empty);

                        rr.TXTuneSet(true);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are shown in a message box on the UI thread, using the inner
                    // exception's message when there is one.
                    InvokeHelper.BeginInvokeIfNeeded(Dispatcher, () => Util.WpfHelpers.ThreadSpacedMessageBox(ex.InnerException?.Message ?? ex.Message));
                }
            }
            else
            {
                // A SliceList change flags the spot menu as changed when one exists.
                if (propertyName == "SliceList" && HasSpotMenu)
                {
                    SpotMenuStartChanged = true;
                }
                // Every remaining change is wrapped with its sender and args and dispatched to the
                // UI thread through BeginInvokeIfNeeded.
                PropertyChangedDispatcher dispatcher = new PropertyChangedDispatcher { Owner = this, Sender = sender, PropertyArgs = e };
                InvokeHelper.BeginInvokeIfNeeded(Dispatcher, new Action(dispatcher.Dispatch));
            }
        }
    }
}
