/*
 * Keeps the main window's view of a connected radio in step with radio events for GUI clients,
 * amplifiers, equalizers, slices and S-meter readings. Most of these events arrive off the UI
 * thread, so the handlers queue their work on the window's dispatcher before touching UI-bound
 * collections. Per-slice state lives in WorkingFreqs, guarded by WorkingFreqsLock. SetActiveSlice
 * marks which entry is active for a client, and GetActiveBFMT, GetActiveSliceIndex and GetBFMT
 * read that state back. The amplifier handlers keep one subscription on the radio's active
 * amplifier and adjust RF power when it changes state. DisconnectRadio clears local state, removes
 * the radio handlers, disconnects and nulls fradio everywhere, and the reboot and disconnect
 * commands stop the poll timer around it and then restart it.
 */
namespace FRStack {
using System;
        using System.Diagnostics;
        using System.Windows;
        using System.Windows.Controls;
        using System.Windows.Threading;
        using System.Collections.Generic;
        using System.Linq;
        using System.Collections.Concurrent;
        using System.ComponentModel;
        using System.Diagnostics.Eventing.Reader;
        using System.Windows.Media.Media3D;
        using System.Security.RightsManagement;
        using Microsoft.Win32;
        using System.Windows.Forms;
        using System.Runtime.ExceptionServices;
        using System.Net.Http;
        using System.Net.Http.Headers;
        using FRStack.Model;
        using FRStack.SmartLink;
        using FRStack.STEPPIR;
        using FRStack.Plots;
        using Flex.Util;
        using Flex.UiWpfFramework;
        using Flex.Smoothlake.FlexLib;
        using System.Linq.Expressions;
        using FRStack.SPE;
        using Newtonsoft.Json;
        using Xceed.Wpf.Toolkit;
        using Newtonsoft.Json.Linq;
        using System.Runtime.CompilerServices;
        using System.Security.Cryptography.X509Certificates;
        
public partial class MainWindow : Window, INotifyPropertyChanged, System.IDisposable, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
private void OnGuiClientRemoved(Flex.Smoothlake.FlexLib.GUIClient client)
        {
            // With no radio there is no client list to update, so the event is dropped.
            if (fradio == null)
            {
                return;
            }

            // The ID is captured before the work is queued, and the deferred delegate uses it only
            // for the trace message.
            String clientID = client.ClientID;

            // Must be InvokeRequired to prevent "TargetInvocationException"
            InvokeHelper.BeginInvokeIfNeeded
            (Dispatcher, new Action(delegate
            {
                // Exceptions from the removal are logged by message and swallowed, so they do not
                // propagate out of the dispatcher callback.
                try
                {
                    guiClients.Remove(client);

                    logger.trace("RadioWindow.guiClient On select client_removed on: " + clientID); 
                }
                catch (Exception ex)
                {
                    logger.trace(ex.Message);
                }
            })
            );
        }

        private void OnGuiClientUpdated(Flex.Smoothlake.FlexLib.GUIClient client)
        {
            // Updates are ignored without a radio, like additions and removals.
            if (fradio == null)
            {
                return;
            }

            // for some strange reason, we need to ignore empty or default stations!
            if (string.IsNullOrEmpty(client.Station) || string.Compare(client.Station, StringTable.GetString(-648347180), true) == 0)
            {
                // The comparison above ignores case, so a station equal to the table string in any
                // casing is skipped.
                return;
            }

            // Must be InvokeRequired to prevent "TargetInvocationException"

            InvokeHelper.BeginInvokeIfNeeded
            (Dispatcher, new Action(delegate
            {
                // An update goes straight to AddGuiClient with a null second argument, while an
                // addition goes through ClientConnectedHandler.
                AddGuiClient(client, null);
            }
            ));
        }

        private void OnGuiClientAdded(Flex.Smoothlake.FlexLib.GUIClient client)
        {
            if (fradio == null)
            {
                return;
            }

            // for some strange reason, we need to ignore empty or default stations!
            if  (string.IsNullOrEmpty (client.Station) || string.Compare(client.Station, StringTable.GetString(-648347180), true) == 0)
            {
                return;
            }

            // The client and this window are packed into a ClientConnectedHandler so that its
            // Handle method can run later on the dispatcher.
            ClientConnectedHandler handler = new ClientConnectedHandler();
            handler.Client = client;
            handler.Owner = this;

            // Must be InvokeRequired to prevent "TargetInvocationException"

            InvokeHelper.BeginInvokeIfNeeded(Dispatcher, new Action(handler.Handle));
        }

        private void OnSpeInstancePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the SPE singleton re-checks IsValid; the property name in e
            // is not inspected.
            bool apiversionsupported = SPEAmplifier.Instance.IsValid;

            if (!apiversionsupported)
            {
                // When the amplifier is not valid and the selected tab's header equals the table
                // string, the selection falls back to tab index 0.
                var item = mainTabControl.SelectedItem as TabItem;

                if (item != null && item.Header.ToString() == StringTable.GetString(-648347194))
                {
                    mainTabControl.SelectedIndex = 0;
                }
            }
            else
            {
                // When the amplifier is valid and the spot menu starts at the SPE info level, the
                // start is flagged as changed.
                if (SpotMenuStartIndex == SpotMenuLevels.SpeInfoMenu)
                {
                    SpotMenuStartChanged = true;
                }
            }

            // Raised in both branches, so bindings re-read the state after every change.
            NotifyPropertyChanged(StringTable.GetString(-648347144));
        }

        /// <summary>
        /// Unsubscribing and then calling NotifyPropertyChanged for the RX or TX equalizer lets bound views refresh
        /// after a detach as well.
        /// </summary>
        private void DetachEqualizer(Equalizer equalizer)
        {
            if (equalizer != null)
            {
                equalizer.PropertyChanged -= OnEqualizerPropertyChanged;

                if (equalizer.EQ_select == EqualizerSelect.RX)
                {
                    NotifyPropertyChanged(StringTable.GetString(-648346638));
                }

                if (equalizer.EQ_select == EqualizerSelect.TX)
                {
                    NotifyPropertyChanged(StringTable.GetString(-648346684));
                }
            }
        }

        /// <summary>
        /// Counterpart of DetachEqualizer: it subscribes and then raises the RX or TX notification
        /// that matches EQ_select, and it ignores null. Attach each equalizer only once, because a
        /// repeated += adds a second subscription and the handler then runs twice.
        /// </summary>
        private void AttachEqualizer(Equalizer equalizer)
        {
            if (equalizer != null)
            {
                equalizer.PropertyChanged += OnEqualizerPropertyChanged;

                if (equalizer.EQ_select == EqualizerSelect.RX)
                {
                    NotifyPropertyChanged(StringTable.GetString(-648346638));
                }

                if (equalizer.EQ_select == EqualizerSelect.TX)
                {
                    NotifyPropertyChanged(StringTable.GetString(-648346684));
                }
            }
        }

        private void OnEqualizerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Equalizer equalizer = sender as Equalizer;

            // Only one property name triggers a refresh, and the notified name depends on whether
            // the sender is the RX or TX equalizer.
            if (equalizer != null && e.PropertyName == StringTable.GetString(-648347167))
            {
                if (equalizer.EQ_select == EqualizerSelect.RX)
                {
                    NotifyPropertyChanged(StringTable.GetString(-648346638));
                }

                if (equalizer.EQ_select == EqualizerSelect.TX)
                {
                    NotifyPropertyChanged(StringTable.GetString(-648346684));
                }
            }
        }
       
        private void OnAmplifierRemoved(Amplifier amplifier)
        {
            // The removed amplifier is only logged; the subscription is then moved to whatever
            // fradio.ActiveAmplifier now reports, which may be another amplifier or none.
            if (amplifier != null && mainLog?.Switch.Level >= SourceLevels.Information)
            {
                mainLog.TraceEvent(TraceEventType.Information, 501, String.Format(StringTable.GetString(-648347248), amplifier.Model, amplifier.SerialNumber, amplifier.IP, amplifier.Port));
            }

            if (activeAmplifier != null)
            {
                // Unsubscribing before the field is reassigned stops OnAmplifierPropertyChanged
                // from firing for an amplifier that is no longer tracked.
                activeAmplifier.PropertyChanged -= OnAmplifierPropertyChanged;
                activeAmplifier = null;
            }

            if (fradio.ActiveAmplifier != null)
            {
                activeAmplifier = fradio.ActiveAmplifier;
                activeAmplifier.PropertyChanged += OnAmplifierPropertyChanged;
            }
        }

        private void OnAmplifierAdded(Amplifier amplifier)
        {
            if (activeAmplifier != null)
            {
                // If the tracked amplifier is already the radio's active one, the existing
                // subscription is kept, so no second += lands on the same object.
                if (activeAmplifier == fradio.ActiveAmplifier)
                {
                    return;
                }

                // Otherwise the old subscription is dropped before the new active amplifier is
                // picked up.
                activeAmplifier.PropertyChanged -= OnAmplifierPropertyChanged;
                activeAmplifier = null;
            }

            if (fradio.ActiveAmplifier != null)
            {
                if (mainLog?.Switch.Level >= SourceLevels.Information)
                {
                    // The log reads the added amplifier's fields, while the subscription goes to
                    // fradio.ActiveAmplifier; these need not be the same object.
                    mainLog.TraceEvent(TraceEventType.Information, 501, String.Format(StringTable.GetString(-648347218), amplifier.Model, amplifier.SerialNumber, amplifier.IP, amplifier.Port, amplifier.Ant, amplifier.State, amplifier.IsOperate));
                }

                activeAmplifier = fradio.ActiveAmplifier;
                activeAmplifier.PropertyChanged += OnAmplifierPropertyChanged;
            }
        }

        /// <summary>
        /// Acts only on the one property name read from the string table. In standby, the radio
        /// power is capped by StandbyRFPower when that is set and lower than the standby
        /// power, otherwise raised to the standby power. For example, with standby 50 and StandbyRFPower 0, a
        /// current power of 20 becomes 50 and a current power of 80 stays 80. With standby 50 and
        /// StandbyRFPower 30, the power becomes 30. In operate with OperateRFPower &gt; 0, the power is set to OperateRFPower.
        /// </summary>
        private void OnAmplifierPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (activeAmplifier != null && fradio != null && e.PropertyName == StringTable.GetString(-648347271))
            {
                int RFPower = Properties.Settings.Default.PgxlRadioStandbyPower;
                // The local named PgxlRadioOperatePower holds ConfigStore's StandbyRFPower, which
                // acts as the standby ceiling; RFPower holds the saved standby floor.
                int PgxlRadioOperatePower = ConfigStore.Instance.StandbyRFPower;

                if (!activeAmplifier.IsOperate && (RFPower > 0 || PgxlRadioOperatePower > 0))
                {
                    //We are in Standby
                    int CurrentRFPower = fradio.RFPower;
                    // The ceiling applies only when it is below the saved standby power. With
                    // standby 0 and StandbyRFPower 30, 30 < 0 fails and the second test needs
                    // RFPower > 0, so a current power of 50 stays 50.
                    if (PgxlRadioOperatePower > 0 && PgxlRadioOperatePower < RFPower)
                    {
                        CurrentRFPower = PgxlRadioOperatePower; //If Operating max is set use it
                    }
                    else if (RFPower > 0 && CurrentRFPower < RFPower)
                    {
                        CurrentRFPower = RFPower; //if standby power is set and current power is lower use it
                    }
                    // The power is written only when it differs, so a repeated event does not
                    // assign an unchanged value to the radio.
                    if (CurrentRFPower != fradio.RFPower)
                    {
                        fradio.RFPower = CurrentRFPower;
                    }
                }
                else if (activeAmplifier.IsOperate && ConfigStore.Instance.OperateRFPower > 0)
                {
                    fradio.RFPower = ConfigStore.Instance.OperateRFPower;
                }
                
            }

            // This logging runs for every property change of the tracked amplifier, not only the
            // watched one.
            if (activeAmplifier != null && mainLog?.Switch.Level >= SourceLevels.Information)
            {
                mainLog.TraceEvent(TraceEventType.Information, 501, String.Format(StringTable.GetString(-648347287), activeAmplifier.Model, activeAmplifier.SerialNumber, activeAmplifier.IP, activeAmplifier.Port, activeAmplifier.Ant, activeAmplifier.State, activeAmplifier.IsOperate));
            }
        }

        private void OnSliceRemoved(Slice slice)
        {
            SliceRemovedState state = new SliceRemovedState();
            state.Owner = this;
            state.Slice = slice;

            // The handlers are removed at once on the event thread, so no S-meter or sync callback
            // reaches the removed slice. The rest of the removal is deferred to
            // SliceRemovedState.ApplySlice.
            state.Slice.SMeterDataReady2 -= OnSMeterDataReady;
            state.Slice.PropertyChanged -= OnSliceSyncPropertyChanged;

            // Dispatcher.BeginInvoke always queues, so ApplySlice runs after this handler returns
            // even when it is already on the UI thread.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(state.ApplySlice));
        }

        private void OnSliceAdded(Slice slice)
        {
            slice.SMeterDataReady2 += OnSMeterDataReady;

            // A zero RFGainHigh makes the slice's panadapter request its RF gain information.
            if (slice.Panadapter != null && slice.Panadapter.RFGainHigh == 0)
            {
                slice.Panadapter.GetRFGainInfo();
            }

            // The matrix is rebuilt before the property subscription is added, so sync callbacks
            // from this subscription come after the rebuild.
            RebuildSliceMatrix();

            slice.PropertyChanged += OnSliceSyncPropertyChanged;

            // ClearActiveSlice is queued rather than called, so it runs later on the UI thread.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(ClearActiveSlice));
        }

        private void OnSMeterDataReady(Slice slice, Meter meter, float value)
        {
            // SliceMeter is written under its own lock because this event arrives from the radio;
            // readings are keyed by slice index.
            lock (SliceMeter)
            {
                SliceMeter[slice.Index] = value;
            }

            // The index is copied into a local so the queued lambda does not read slice.Index at a
            // later time.
            int index = slice.Index;

            InvokeHelper.BeginInvokeIfNeeded(Dispatcher, new Action(() => UpdateMeterWidth(index, value)));
        }

        /// <summary>
        /// Sets the meter width on the first WorkingFreqs entry with this index and stops there, so
        /// later entries with the same index are not updated. If no entry matches, the reading is
        /// dropped.
        /// </summary>
        private void UpdateMeterWidth(int index, float width)
        {
            lock (WorkingFreqsLock)
            {
                for (int i = 0; i < WorkingFreqs.Count; i++)
                {
                    if (WorkingFreqs[i].Index == index)
                    {
                        WorkingFreqs[i].SetMeterWidth(width);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Marks one WorkingFreqs entry of the client selected in clientComboBox as active. A
        /// negative idx keeps the radio's current active slice; otherwise the idx entry wins, with
        /// the current one as fallback when idx has no entry. Example: active slice 1, idx 2
        /// present: that client's entries are cleared, entry 2 is marked, and with
        /// FollowActiveSlice the radio's slice 2 is made active.
        /// </summary>
        public void SetActiveSlice(int idx)
        {
            // A radio that is connected and bound to a client is required; otherwise no entry
            // changes.
            if (fradio == null || !fradio.Connected || string.IsNullOrEmpty(fradio.BoundClientID))
            {
                return;
            }

            int activeIndex = -1;

            if (fradio?.ActiveSlice != null || !string.IsNullOrEmpty(fradio?.BoundClientID))
            {
                activeIndex = fradio?.ActiveSlice?.Index ?? -1;
            }

            // With no client selected the handle stays 0, so only entries whose ClientHandle is 0
            // take part.
            uint clientHandle = 0;
            GUIClient selectedClient = clientComboBox.SelectedItem as GUIClient;

            if (selectedClient != null)
            {
                clientHandle = selectedClient.ClientHandle;
            }

            BandFreqModeTime current = null;
            BandFreqModeTime requested = null;

            lock (WorkingFreqsLock)
            {
                for (int i = 0; i < WorkingFreqs.Count; i++)
                {
                    BandFreqModeTime bfmt = WorkingFreqs[i];

                    // Every entry of this client is cleared in the same pass that finds the
                    // current and requested entries, so after the branches below at most one of
                    // them is marked.
                    if (bfmt.ClientHandle == clientHandle)
                    {
                        bfmt.Active = false;
                    }

                    if (activeIndex >= 0 && activeIndex == bfmt.Index && bfmt.ClientHandle == clientHandle)
                    {
                        current = bfmt;
                    }

                    if (idx >= 0 && idx == bfmt.Index && bfmt.ClientHandle == clientHandle)
                    {
                        requested = bfmt;
                    }
                }

                if (idx < 0 && current != null)
                {
                    current.Active = true;
                }
                else if (requested != null)
                {
                    requested.Active = true;

                    // The radio is asked to switch only when the setting is on and idx differs
                    // from its active slice, so no request is made for a slice that is already
                    // active.
                    if (Properties.Settings.Default.FollowActiveSlice && idx != activeIndex)
                    {
                        Slice slice = fradio.FindSliceByIndex(idx);

                        if (slice != null)
                        {
                            slice.Active = true;
                        }
                    }
                }
                else if (current != null)
                {
                    current.Active = true;
                }
            }
        }

        /// <summary>
        /// Returns -1 when no entry is active for the handle; the uint.MaxValue default means the
        /// client selected in the combo box.
        /// </summary>
        public int GetActiveSliceIndex(uint clienthandle = uint.MaxValue)
        {
            BandFreqModeTime active = GetActiveBFMT(clienthandle);

            return active != null ? active.Index : -1;
        }

        public BandFreqModeTime GetActiveBFMT(uint clienthandle = uint.MaxValue)
        {
            // uint.MaxValue stands for the selected client. The combo box's SelectedValue is taken
            // as a client ID and resolved to a handle through the radio. If that fails, the search
            // runs with uint.MaxValue and matches only entries holding that handle.
            if (clienthandle == uint.MaxValue)
            {
                string clientId = clientComboBox?.SelectedValue as string;

                if (!string.IsNullOrEmpty(clientId))
                {
                    GUIClient client = fradio.FindGUIClientByClientID(clientId);

                    if (client != null)
                    {
                        clienthandle = client.ClientHandle;
                    }
                }
            }

            BandFreqModeTime result = null;

            lock (WorkingFreqsLock)
            {
                for (int i = 0; i < WorkingFreqs.Count; i++)
                {
                    // The first active entry for the handle is returned; null means none.
                    if (WorkingFreqs[i].Active && WorkingFreqs[i].ClientHandle == clienthandle)
                    {
                        result = WorkingFreqs[i];
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Matches on index alone, ignoring the client handle, and returns the first match or null.
        /// </summary>
        public BandFreqModeTime GetBFMT(int idx)
        {
            BandFreqModeTime result = null;

            lock (WorkingFreqsLock)
            {
                for (int i = 0; i < WorkingFreqs.Count; i++)
                {
                    if (WorkingFreqs[i].Index == idx)
                    {
                        result = WorkingFreqs[i];
                        break;
                    }
                }
            }

            return result;
        }

        private void RemoveSliceFreqs(Slice slice)
        {
            // A null slice gives index -1, which the lookup below treats like any other index.
            int idx = slice?.Index ?? -1;

            // Any exception in the removal or in the follow-up active-slice check is swallowed by
            // the empty catch.
            try
            {
            
                lock (WorkingFreqsLock)
                {
                    BandFreqModeTime entry = null;
                    // Only the first entry with this index is removed, even when more than one
                    // matches.
                    var active = WorkingFreqs.Where(s => s.Index == idx).ToList();

                    if (active.Count > 0)
                    {
                        entry = active[0];
                    }
                    if (entry != null)
                    {
                        if (mainLog?.Switch.Level >= SourceLevels.Information)
                        {
                            mainLog.TraceEvent(TraceEventType.Information, 501, String.Format(StringTable.GetString(-648347073), entry.Index, entry.Letter, entry.ClientName));
                        }
                        WorkingFreqs.Remove(entry);
                    }
                }
                // After the lock is released, if the slice's client has no active entry left,
                // SetActiveSlice(-1) re-marks the radio's current active slice for the client
                // selected in the combo box.
                if (GetActiveSliceIndex(slice.ClientHandle) < 0)
                {
                    SetActiveSlice(-1);
                }
            }
            catch
            {
                // do nothing
            }
        }

        private void DisconnectRadio()
        {
            isConfigured = true;
            // These collections are emptied even when fradio is already null.
            guiClients.Clear();
            RadioMemory.Clear();
            lock (WorkingFreqsLock)
            {
                WorkingFreqs.Clear();
            }
            TXPList.Clear();
            MicPList.Clear();
            GlobalPList.Clear();

            txBandSettingsList.Clear();

            if (fradio != null)
            {
                try
                {
                    // The shared UDP sender and meter broadcaster are closed and detached before
                    // the radio handlers are removed.
                    RadioUdpSender.GetInstance().CloseClients();
                    MeterBroadcaster.Instance().CloseSockets();

                    MeterBroadcaster.Instance().fradio = null;

                    DeinitSpots();

                    // Removing every handler before Disconnect keeps radio events from reaching
                    // this window while the connection is torn down.
                    fradio.TxBandSettingsAdded -= OnTxBandSettingsAdded;
                    fradio.TxBandSettingsRemoved -= OnTxBandSettingsRemoved;
                    fradio.PanadapterAdded -= OnPanadapterAdded;
                    fradio.PanadapterRemoved -= OnPanadapterRemoved;
                    fradio.GUIClientUpdated -= OnGuiClientUpdated;
                    fradio.GUIClientAdded -= OnGuiClientAdded;
                    fradio.GUIClientRemoved -= OnGuiClientRemoved;
                    fradio.AmplifierAdded -= OnAmplifierAdded;
                    fradio.AmplifierRemoved -= OnAmplifierRemoved;

                    if (activeAmplifier != null)
                    {
                        activeAmplifier.PropertyChanged -= OnAmplifierPropertyChanged;
                        activeAmplifier = null;
                    }

                    // With both limits zeroed, OnAmplifierPropertyChanged uses only the saved
                    // standby setting until they are set again.
                    ConfigStore.Instance.OperateRFPower = 0;
                    ConfigStore.Instance.StandbyRFPower = 0;
                    fradio.MessageReceived -= LogMessage;
                    fradio.PropertyChanged -= OnRadioPropertyChanged;
                    fradio.MemoryAdded -= queueRadioMemoryCreation;
                    fradio.SliceAdded -= OnSliceAdded;
                    fradio.SliceRemoved -= OnSliceRemoved;

                    fradio.Disconnect();
                }
                catch (Exception ex)
                {
                    if (mainLog != null)
                        mainLog.TraceEvent(TraceEventType.Error, 500, StringTable.GetString(-648347343) + ex.Message);
                }

                // Child windows lose their radio reference even if the teardown above threw.
                if (IsCmdWindow)
                {
                    commandWindow.fradio = null; 
                }

                if (IsPlotWindow)
                {
                    plotWindow.fradio = null; 
                }

                if (IsMeterWindow)
                {
                    meterMiniWindow.fradio = null;
                }

                if (IsCwxWindow)
                {
                    cwxWindow.fradio = null; 
                }
                // Once fradio is null, the handlers that test for it stop acting.
                fradio = null;


                smartLinkWan?.RadioChooser?.ClearConnectedRadio();
            }

            // The title is reset and logged even when no radio was connected.
            Title = StringTable.GetString(-648347436);

            if (mainLog != null)
                mainLog.TraceEvent(TraceEventType.Information, 501, StringTable.GetString(-648347415) + Title);
                
            // The SteppIR link is closed and bindings are notified on every call.
            SteppIR.CloseSIR();
            NotifyPropertyChanged(StringTable.GetString(-648347144));
        }

        private void OnAutoConnectMenuOpened(object sender, RoutedEventArgs e)
        {
            autoConnectMenuItem.IsChecked = Properties.Settings.Default.AutoConnect;

            // Manual connect is enabled only when auto-connect is off and a radio object exists.
            connectMenuItem.IsEnabled = !Properties.Settings.Default.AutoConnect && fradio != null;
        }

        /// <summary>
        /// With two or more GUI clients, only the first two are offered: Yes picks the first, No
        /// the second, and anything else cancels. With one client, OK disconnects all GUI clients
        /// on the radio, not only that one.
        /// </summary>
        private void OnDisconnectClientClick(object sender, RoutedEventArgs e)
        {
            MessageDialog mb = new MessageDialog();

            GUIClient guiClient1 = null, guiClient2 = null;

            if (guiClients.Count > 1)
            {
                // two gui clients are open
                guiClient1 = guiClients[0];
                guiClient2 = guiClients[1];

                var result = mb.Show(StringTable.GetString(-648318332) + guiClient1.Station
                    + StringTable.GetString(-648318383) + guiClient2.Station, StringTable.GetString(-648318398),
                    MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                switch (result)
                {
                    case System.Windows.Forms.DialogResult.Yes:
                        // already pointing to the first one
                        break;
                    case System.Windows.Forms.DialogResult.No:
                        guiClient1 = guiClient2;                            // choose option 2
                        break;
                    default:
                        guiClient1 = null;                                  // nada
                        break;
                }

                if (fradio != null && guiClient1 != null)
                {
                    // The client handle is formatted with a format string from the table and
                    // prefixed, and the resulting text is what DisconnectClientByHandle receives.
                    string handle = StringTable.GetString(-648318348) + guiClient1.ClientHandle.ToString(StringTable.GetString(-648318357));

                    try
                    {

                        fradio.DisconnectClientByHandle(handle);
                    }
                    catch (Exception ex)
                    {
                        if (mainLog != null)
                            mainLog.TraceEvent(TraceEventType.Error, 500, StringTable.GetString(-648347498) + handle + StringTable.GetString(-648347466) + ex.Message);
                    }
                }
            }
            else
            {
                if (guiClients.Count > 0)
                {
                    guiClient1 = guiClients[0];
                    
                    if (mb.Show(StringTable.GetString(-648318367) + guiClient1.Station + StringTable.GetString(-648318460), StringTable.GetString(-648318398),
                        MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) != System.Windows.Forms.DialogResult.OK)
                        return;
                    
                    // fradio is copied to a local so that DisconnectRadio nulling the field
                    // between the check and the call cannot affect this call.
                    Radio lradio = fradio;
                    if (lradio != null)
                    {
                        try
                        {

                            lradio.DisconnectAllGuiClients();
                        }
                        catch (Exception ex)
                        {
                            if (mainLog != null)
                                mainLog.TraceEvent(TraceEventType.Error, 500, StringTable.GetString(-648347485) + ex.Message);
                        }
                    }
                }
            }

        }

        // Reboot Radio
        private void OnRebootRadioClick(object sender, RoutedEventArgs e)
        {
            MessageDialog mb = new MessageDialog();

            if (mb.Show(StringTable.GetString(-648347527), StringTable.GetString(-648318398),
                MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == System.Windows.Forms.DialogResult.Yes)
            {
                // The poll timer is stopped while the radio reboots and local state is torn down,
                // and a fresh timer is started afterwards.
                StopPollTimer();

                Radio lradio = fradio;

                this.MeterLevelMute = false;
                if (lradio != null)
                {
                    try
                    {
                        lradio.RebootRadio();
                    }
                    catch (Exception ex)
                    {
                        if (mainLog != null)
                            mainLog.TraceEvent(TraceEventType.Error, 500, StringTable.GetString(-648347625) + ex.Message);
                    }
                }
                // DisconnectRadio runs whether or not RebootRadio threw.
                DisconnectRadio();

                StartPollTimer();
            }
        }

        // Disconnect client - this is the RAW disconnect without any trawling 
        public void RadioDisconnectMenuItem_Click(Object sender, RoutedEventArgs e)
        {
            StopPollTimer();
            // The radio is captured before DisconnectRadio nulls fradio, so lradio.Disconnect
            // below still has an object to call.
            Radio lradio = fradio;

            DisconnectRadio();

            this.MeterLevelMute = false;

            // Auto-connect is switched off in the settings before the poll timer restarts.
            Properties.Settings.Default.AutoConnect = false;

            if (lradio != null)
            {
                try
                {
                    lradio.Disconnect();
                }
                catch (Exception ex)
                {
                    if (mainLog != null)
                        mainLog.TraceEvent(TraceEventType.Error, 500, StringTable.GetString(-648347591) + ex.Message);
                }
            }
            StartPollTimer();
        }
        private void StartPollTimer()
        {
            // A new DispatcherTimer is created each time and ticks UpdateRadioState every 500 ms
            // on the UI thread. Call StopPollTimer first, because the field keeps only the newest
            // timer.
            pollTimer = new DispatcherTimer();
            pollTimer.Tick += UpdateRadioState;
            pollTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            pollTimer.Start();
    }

        private void StopPollTimer()
        {
            // When no timer exists, this only clears the field.
            if (pollTimer != null)                // protect from being called into null space
            {
                pollTimer.Stop();
            }

            pollTimer = null;
        }
}
}
