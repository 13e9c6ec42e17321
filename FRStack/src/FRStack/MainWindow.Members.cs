/*
 * Holds the main window's shared state and the steps that move it: the connected radio (fradio),
 * the working-slice list, the GUI client list and the flags that the poll tick reads. Loaded
 * starts the servers, the rotor, the devices and the poll timer, and Closing and Closed stop and
 * save them. ConnectRadio hooks the radio's events and replays what the radio already holds
 * through the same handlers, and ChooseRadio only disconnects and names the next radio. Menu
 * handlers change the band stacks or set SpotMenuStartChanged and favoritesUpdated, which later
 * work picks up. ConstructContextMenus builds the tab lists and their per-element context menus in
 * code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using Flex.Smoothlake.FlexLib;
using Flex.UiWpfFramework;
using FRStack.Controls;
using FRStack.Model;
using FRStack.OWIN;
using FRStack.Properties;
using FRStack.SmartLink;
using FRStack.SPE;
using FRStack.STEPPIR;

namespace FRStack
{
    /// <summary>
    /// The members of the main window that the other partial files use: its properties and their
    /// joins, start and stop, the radio connect, the menu handlers and the slice/stack templates.
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged, IDisposable, IComponentConnector, IStyleConnector
    {
        #region properties

        public event PropertyChangedEventHandler PropertyChanged;

        public static MainWindow Instance { get; private set; }

        private SmartLinkWan smartLinkWan;
        private BandFreqMode currentBandFreqMode;
        private uint controlClientHandle;
        private SortedObservableCollection<BandFreqModeTime> workingFreqs;
        private SortedObservableCollection<GUIClient> guiClientList;
        /// <summary>
        /// Backing field of HasSpotMenu; the two fields below record which lists the spot menu
        /// items chose.
        /// </summary>
        private bool hasSpotMenu;
        private bool spotFavorites;
        private bool spotMemories;
        /// <summary>
        /// Marks the spots AddSpot puts on the radio, so DeinitSpots removes only these and leaves
        /// spots from other sources alone.
        /// </summary>
        private const string SpotSourcePrefix = "FRStack_";

        /// <summary>
        /// logger.trace writes to the window's trace source.
        /// </summary>
        private sealed class TraceLogger
        {
            /// <summary>
            /// Writes under event id 501 and does nothing while mainLog is null.
            /// </summary>
            internal void trace(string message) => mainLog?.TraceEvent(TraceEventType.Information, 501, message);
        }

        private static readonly TraceLogger logger = new TraceLogger();

        public void NotifyPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>
        /// The connected radio (held in connectedRadio); null when disconnected. The REST host and
        /// the command server follow it.
        /// </summary>
        public Radio fradio
        {
            get => connectedRadio;
            // connectedRadio is set first, so the getter and fradioON already agree when the web
            // host and command server get the radio; a null value clears it in all of them.
            set
            {
                connectedRadio = value;
                fradioON = value != null;
                WebAppHost.GlobalRadio = value;
                CommandServer.GetInstance().fradio = value;
            }
        }

        public bool fradioON
        {
            // A dependency property, so XAML bindings can follow whether a radio is connected.
            get => (bool)GetValue(fradioONProperty);
            set => SetValue(fradioONProperty, value);
        }

        /// <summary>
        /// Also read off the UI thread (REST, meters), so the collection is kept in a field beside
        /// its dependency property.
        /// </summary>
        public SortedObservableCollection<BandFreqModeTime> WorkingFreqs
        {
            get => workingFreqs;
            // The getter reads the field, because reading a dependency property off the UI thread
            // throws; the setter keeps both in step.
            set { workingFreqs = value; SetValue(workingFreqsProperty, value); }
        }

        public SortedObservableCollection<GUIClient> guiClients
        {
            get => guiClientList;
            set { guiClientList = value; SetValue(guiClientsProperty, value); }
        }

        /// <summary>
        /// Slice A/B tracking between two GUI clients (SliceSyncHandler) follows the slice-track
        /// setting.
        /// </summary>
        public bool ClientRadioSliceSync => Settings.Default.SliceTrackEnabled;

        /// <summary>
        /// Each is true while its window field is set; ConnectRadio uses them to pass a new radio
        /// to the open windows.
        /// </summary>
        public bool IsCmdWindow => commandWindow != null;
        public bool IsPlotWindow => plotWindow != null;
        public bool IsMeterWindow => meterMiniWindow != null;
        public bool IsCwxWindow => cwxWindow != null;

        public bool HasAmplifiers => activeAmplifier != null;

        /// <summary>
        /// One DAX channel per slice index (slice n uses channel n + 1), eight in all.
        /// </summary>
        public int DAXCount => 8;

        /// <summary>
        /// Spots and band/segment zoom need this firmware or later.
        /// </summary>
        public bool SpotsSupported => fradio != null && fradio.Version >= 566265668173824ul;

        /// <summary>
        /// Set by any change that affects the published spots; UpdateSpots clears it and
        /// republishes.
        /// </summary>
        public bool SpotMenuStartChanged;

        public SpotMenuLevels SpotMenuStartIndex { get; set; }

        /// <summary>
        /// True while stored frequencies are shown as spots on the radio; a change republishes them
        /// on the next tick.
        /// </summary>
        public bool HasSpotMenu
        {
            get => hasSpotMenu;
            // Any assignment flags a republish, even one that keeps the same value.
            set { hasSpotMenu = value; SpotMenuStartChanged = true; }
        }

        public void Dispose()
        {
            // The tray icon is nulled after disposal, so a later TrayMenuItem_Click would create a
            // new one.
            trayIcon?.Dispose();
            trayIcon = null;
            components?.Dispose();
        }

        /// <summary>
        /// The window and its templates are built in code (InitializeComponent,
        /// ConstructContextMenus), so no BAML connection ids reach these.
        /// </summary>
        void IComponentConnector.Connect(int connectionId, object target)
        {
        }

        void IStyleConnector.Connect(int connectionId, object target)
        {
        }

        #endregion

        #region start and stop

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The sound is read from the embedded BandEdge.wav resource once, when the window
            // loads.
            bandEdgeSound = new System.Media.SoundPlayer(typeof(MainWindow).Assembly.GetManifestResourceStream("FRStack.BandEdge.wav"));

            WebAppHost.StartWebServer();
            CommandServer.GetInstance().Start();
            ClusterClient.GetInstance().Connect();

            // CreateCurrent picks a serial or TCP rotor link from the rotor address. The handler
            // is added before Reconnect, so the first connection change is already logged.
            ClientSession.CreateCurrent();
            if (ClientSession.GetCurrent() != null)
            {
                ClientSession.GetCurrent().AddConnectionChanged(new EventHandler(OnRotorConnectionChanged));
                ClientSession.GetCurrent().Reconnect();
            }

            connectSerialPort();

            // Hotkeys load when the setting is on or when /hotkeys was given on the command line.
            if (Settings.Default.EnableHotkeys || startInf.Hotkeys)
            {
                ReloadHotkeys();
            }

            // A failure to load the custom functions is logged and start-up goes on;
            // HasFunctionItems is raised either way, so the menu reflects the result.
            try
            {
                CustomRadioFunctions = CreateCustomRadioFunctions();
            }
            catch (Exception ex)
            {
                mainLog?.TraceEvent(TraceEventType.Error, 500, "Custom functions not loaded: " + ex.Message);
            }
            NotifyPropertyChanged(nameof(HasFunctionItems));

            // The poll timer and the update check start last, after the servers, rotor, serial
            // port, hotkeys and custom functions are set up.
            StartPollTimer();
            UpdateSettings.Start();
        }

        /// <summary>
        /// Records which secondary windows are open (MainWinState bits 16-512, restored on the next
        /// connect), closes them and saves the band stacks and settings.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // The poll timer stops before any window closes or anything is saved.
            StopPollTimer();

            // The low four bits of MainWinState are kept and bits 16 to 512 are rebuilt. Example:
            // with the mini window and the CWX window open and low bits 3, the value is 3 | 16 |
            // 128 = 147.
            int state = Settings.Default.MainWinState & 15;
            if (miniWindow != null) state |= 16;
            if (commandWindow != null) state |= 32;
            if (meterMiniWindow != null) state |= 64;
            if (cwxWindow != null) state |= 128;
            if (speWindow != null) state |= 256;
            if (steppIrWindow != null) state |= 512;
            Settings.Default.MainWinState = state;

            miniWindow?.Close();
            mainMiniWindow?.Close();
            commandWindow?.Close();
            meterMiniWindow?.CloseWindow();
            cwxWindow?.SaveAndClose();
            speWindow?.CloseWindow();
            kpaWindow?.CloseWindow();
            steppIrWindow?.CloseWindow();
            plotWindow?.CloseWnd();
            bandSettingsWindow?.Close();
            spotsWindow?.Close();
            radiosWindow?.Close();

            // A failed band-stack save is only logged, so the settings are still saved below.
            try
            {
                SharedModel.Instance.bandstacks.Save(bandstackpath);
            }
            catch (Exception ex)
            {
                mainLog?.TraceEvent(TraceEventType.Error, 500, "Band stack not saved: " + ex.Message);
            }
            Settings.Default.Save();
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // also closes the SteppIR link
            DisconnectRadio();

            WebAppHost.StopWebServer();
            CommandServer.GetInstance().Stop();
            ClusterClient.GetInstance().Disconnect();

            if (ClientSession.GetCurrent() != null)
            {
                // A new delegate over the same method and target compares equal to the one added
                // in Loaded, so this removes the handler.
                ClientSession.GetCurrent().RemoveConnectionChanged(new EventHandler(OnRotorConnectionChanged));
                ClientSession.GetCurrent().Disconnect();
            }

            RadioHotkeyHelper.HotkeysUnload();
            closeSerialPort();
            SPEAmplifier.CloseAmp();
            // The KPA port is closed only when the amplifier has answered.
            if (AmplifierHelper.Instance.IsValid)
            {
                AmplifierHelper.ClosePort();
            }
            CustomRadioFunctions?.Cleanup();
            Dispose();
        }

        /// <summary>
        /// Re-registers the hotkeys (after the shortcut editor, or at start when enabled).
        /// </summary>
        private void ReloadHotkeys()
        {
            RadioHotkeyHelper.HotkeysLoad();
        }

        private void OnRotorConnectionChanged(object sender, EventArgs e)
        {
            mainLog?.TraceEvent(TraceEventType.Information, 501, "Rotor connection changed");
        }

        #endregion

        #region radio connect

        /// <summary>
        /// Connects a radio: hooks the events that DisconnectRadio unhooks, takes over the clients,
        /// slices, panadapters and TX band settings it already has, and hands the radio to the
        /// servers, windows and devices.
        /// </summary>
        private void ConnectRadio(Radio r)
        {
            // A null radio, a failed connect or a thrown exception leaves fradio unchanged; the
            // failure is logged.
            if (r == null)
            {
                return;
            }

            try
            {
                if (!r.Connected && !r.Connect())
                {
                    mainLog?.TraceEvent(TraceEventType.Warning, 500, "Connect failed: " + r.Nickname);
                    return;
                }
            }
            catch (Exception ex)
            {
                mainLog?.TraceEvent(TraceEventType.Error, 500, "Connect failed: " + ex.Message);
                return;
            }

            // fradio is set before the replays below, because AddGuiClient ignores clients while
            // fradio is null.
            fradio = r;
            isConfigured = false;

            r.TxBandSettingsAdded += OnTxBandSettingsAdded;
            r.TxBandSettingsRemoved += OnTxBandSettingsRemoved;
            r.PanadapterAdded += OnPanadapterAdded;
            r.PanadapterRemoved += OnPanadapterRemoved;
            r.GUIClientUpdated += OnGuiClientUpdated;
            r.GUIClientAdded += OnGuiClientAdded;
            r.GUIClientRemoved += OnGuiClientRemoved;
            r.AmplifierAdded += OnAmplifierAdded;
            r.AmplifierRemoved += OnAmplifierRemoved;
            r.MessageReceived += LogMessage;
            r.PropertyChanged += OnRadioPropertyChanged;
            r.MemoryAdded += queueRadioMemoryCreation;
            r.SliceAdded += OnSliceAdded;
            r.SliceRemoved += OnSliceRemoved;

            // Clients, slices, panadapters, TX band settings and the amplifier that were present
            // before the hooks are passed through the same handlers as later additions. ToList
            // copies each list, so it can change during the loop.
            foreach (GUIClient client in r.GuiClients.ToList())
            {
                AddGuiClient(client, null);
            }
            foreach (Slice slice in r.SliceList.ToList())
            {
                OnSliceAdded(slice);
            }
            foreach (Panadapter pan in r.PanadapterList.ToList())
            {
                OnPanadapterAdded(pan);
            }
            foreach (TxBandSettings settings in r.TxBandSettingsList.ToList())
            {
                OnTxBandSettingsAdded(settings);
            }
            if (r.ActiveAmplifier != null)
            {
                OnAmplifierAdded(r.ActiveAmplifier);
            }
            // Each equalizer is detached before it is attached, so a reconnect to the same radio
            // does not hook it twice.
            foreach (EqualizerSelect select in new[] { EqualizerSelect.RX, EqualizerSelect.TX })
            {
                Equalizer equalizer = r.FindEqualizerByEQSelect(select);
                DetachEqualizer(equalizer);
                AttachEqualizer(equalizer);
            }
            refreshTxpList();
            refreshMicPList();
            refreshGlobalPList();
            refreshRadioMemory();

            // Open secondary windows switch to the new radio; closed ones are skipped.
            if (IsCmdWindow) commandWindow.fradio = r;
            if (IsPlotWindow) plotWindow.fradio = r;
            if (IsMeterWindow) meterMiniWindow.fradio = r;
            if (IsCwxWindow) cwxWindow.fradio = r;

            // the same devices the Options dialog reopens while a radio is present
            if (SPEAmplifier.IsConfigured() && Settings.Default.SPEAutoOpen && !SPEAmplifier.Instance.IsValid)
            {
                // Removing before adding keeps a single subscription across reconnects.
                SPEAmplifier.Instance.PropertyChanged -= OnSpeInstancePropertyChanged;
                SPEAmplifier.Instance.PropertyChanged += OnSpeInstancePropertyChanged;
                SPEAmplifier.OpenAmp();
            }
            // The SteppIR configuration is loaded again for each connected radio.
            SteppIR.LoadConfig();

            InitializeRadioFunctions();
            NotifyPropertyChanged(nameof(HasFunctionItems));

            // The spots are republished for the new radio on the next UpdateSpots.
            SpotMenuStartChanged = true;
            Title = StringTable.GetString(-648347436) + " - " + r.Nickname;
            mainLog?.TraceEvent(TraceEventType.Information, 501, "Connected to " + r.Nickname + " " + r.Serial);
            NotifyPropertyChanged(StringTable.GetString(-648347144));
        }

        /// <summary>
        /// Takes a GUI client station into the list and selects it when nothing is selected yet or
        /// when it is the station last bound.
        /// </summary>
        private void AddGuiClient(GUIClient client, object unused)
        {
            // Clients with no station name, or with the station name from the string table, are
            // not listed, and nothing is added while no radio is connected.
            if (fradio == null || client == null || string.IsNullOrEmpty(client.Station) ||
                string.Compare(client.Station, StringTable.GetString(-648347180), true) == 0)
            {
                return;
            }

            // ClientID keeps one entry per client when the same client is reported again.
            if (!guiClients.Any(c => c.ClientID == client.ClientID))
            {
                guiClients.Add(client);
            }

            // && binds tighter than ||: a client is selected when nothing is selected yet, or when
            // its station matches LastClientBindName and it is not already the selected client.
            if (clientComboBox.SelectedItem == null ||
                string.Compare(client.Station, Settings.Default.LastClientBindName, true) == 0 &&
                (clientComboBox.SelectedItem as GUIClient)?.ClientID != client.ClientID)
            {
                clientComboBox.SelectedItem = guiClients.First(c => c.ClientID == client.ClientID);
            }
        }

        /// <summary>
        /// Drops the stations that are no longer on the radio.
        /// </summary>
        private void cleanTheClients()
        {
            // With no radio the current list is empty, so every listed client is removed.
            List<GUIClient> current = fradio?.GuiClients.ToList() ?? new List<GUIClient>();
            foreach (GUIClient client in guiClients.ToList())
            {
                if (!current.Any(c => c.ClientID == client.ClientID))
                {
                    guiClients.Remove(client);
                }
            }
        }

        private void GuiClientListChanged(string name)
        {
            // Stale clients go first, then the radio's clients are added again, so the list and
            // the selection match the radio before the change is raised.
            cleanTheClients();
            if (fradio != null)
            {
                foreach (GUIClient client in fradio.GuiClients.ToList())
                {
                    AddGuiClient(client, null);
                }
            }
            NotifyPropertyChanged(name);
        }

        /// <summary>
        /// A newly bound client starts with fresh favourites and republished spots.
        /// </summary>
        private void SetFavoritesMode()
        {
            // Rebuilds the favourites and flags both the favourites display and the spots for an
            // update.
            SharedModel.Instance.bandstacks.UpdateFavorites();
            favoritesUpdated = true;
            SpotMenuStartChanged = true;
        }

        /// <summary>
        /// Rebuilds the A/B slice pairs used by SliceSyncHandler: row 0 holds the A slices, row 1 the
        /// B slices, one column per client.
        /// </summary>
        private void RebuildSliceMatrix()
        {
            // The matrix is replaced even with no radio, so a disconnect clears every pair.
            Radio radio = fradio;
            lock (sliceLock)
            {
                sliceMatrix = new Slice[2, 2];
                if (radio == null)
                {
                    return;
                }

                lock (radio.SliceList)
                {
                    foreach (Slice slice in radio.SliceList)
                    {
                        // Only slices lettered A or B take part; any other letter, or none, is
                        // skipped.
                        if (string.IsNullOrEmpty(slice.Letter) || slice.Letter[0] > 'B' || slice.Letter[0] < 'A')
                        {
                            continue;
                        }
                        // Rows fill in SliceList order and later slices are dropped. Example: A
                        // (index 0), B (index 1), A (index 2), A (index 3) give [0,0] = slice 0,
                        // [1,0] = slice 1, [0,1] = slice 2; slice 3 is ignored.
                        int row = slice.Letter[0] - 'A';
                        if (sliceMatrix[row, 0] == null)
                            sliceMatrix[row, 0] = slice;
                        else if (sliceMatrix[row, 1] == null)
                            sliceMatrix[row, 1] = slice;
                    }
                }
            }
        }

        /// <summary>
        /// Slice property change: hands the new value to SliceSyncHandler for the partner slice.
        /// </summary>
        private void OnSliceSyncPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Slice slice = sender as Slice;
            // Does nothing while slice tracking is off or the event names no property.
            if (slice == null || e.PropertyName == null || !ClientRadioSliceSync)
            {
                return;
            }

            // The new value is read by reflection under the event's property name, so a name with
            // no readable property of that slice is ignored.
            var property = slice.GetType().GetProperty(e.PropertyName);
            if (property == null || !property.CanRead)
            {
                return;
            }

            // A new handler carries each change, so changes are applied one by one.
            SliceSyncHandler handler = new SliceSyncHandler();
            handler.Owner = this;
            handler.Slice = slice;
            handler.PropertyArgs = e;
            handler.Value = property.GetValue(slice, null);
            handler.Apply();
        }

        private void ClearActiveSlice()
        {
            SetActiveSlice(-1);
        }

        private void OnTxBandSettingsAdded(TxBandSettings settings)
        {
            // The add runs on the UI thread, and BandId keeps one entry per band when the same
            // settings are reported twice.
            InvokeHelper.BeginInvokeIfNeeded(Dispatcher, new Action(() =>
            {
                lock (txBandSettingsList)
                {
                    if (!txBandSettingsList.Any(t => t.BandId == settings.BandId))
                    {
                        txBandSettingsList.Add(settings);
                    }
                }
            }));
        }

        private void OnTxBandSettingsRemoved(TxBandSettings settings)
        {
            // The removal runs on the UI thread through a TxBandRemover that carries the settings.
            TxBandRemover remover = new TxBandRemover();
            remover.Owner = this;
            remover.BandSettings = settings;
            InvokeHelper.BeginInvokeIfNeeded(Dispatcher, new Action(remover.RemoveMatchingTxBand));
        }

        private void OnPanadapterAdded(Panadapter pan)
        {
            // Removing first makes a repeated add for the same panadapter, as in ConnectRadio's
            // replay, keep a single subscription.
            pan.PropertyChanged -= OnPanadapterPropertyChanged;
            pan.PropertyChanged += OnPanadapterPropertyChanged;
        }

        private void OnPanadapterRemoved(Panadapter pan)
        {
            pan.PropertyChanged -= OnPanadapterPropertyChanged;
        }

        private void OnPanadapterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender is passed through as, so a sender that is not a Panadapter arrives as
            // null, which RefreshPanadapterSlices ignores.
            PanadapterPropertyHandler handler = new PanadapterPropertyHandler();
            handler.Owner = this;
            handler.Panadapter = sender as Panadapter;
            handler.PropertyArgs = e;
            InvokeHelper.BeginInvokeIfNeeded(Dispatcher, new Action(handler.Invoke));
        }

        /// <summary>
        /// A panadapter change (band, bandwidth, gain) refreshes the rows of the slices on it.
        /// </summary>
        private void RefreshPanadapterSlices(Panadapter pan, PropertyChangedEventArgs e)
        {
            // The radio is read once, so a disconnect during the loop does not change which radio
            // is searched.
            Radio radio = fradio;
            if (radio == null || pan == null)
            {
                return;
            }

            lock (radio.SliceList)
            {
                foreach (Slice slice in radio.SliceList)
                {
                    // Only slices on this panadapter that are ready get their rows refreshed;
                    // GetBFMT may find no row, which is skipped.
                    if (slice.Panadapter == pan && slice.IsReady)
                    {
                        BandFreqModeTime row = GetBFMT(slice.Index);
                        row?.CopySliceInfo(slice);
                    }
                }
            }
        }

        private void SmartLinkWan_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // SmartLink property names are raised again as this window's own, so bindings on the
            // window follow them.
            NotifyPropertyChanged(e.PropertyName);
        }

        #endregion

        #region spots

        /// <summary>
        /// Publishes the favourites and memories as spots (a click on one tunes the slice) when the
        /// spot menu changed.
        /// </summary>
        public void UpdateSpots()
        {
            // With no radio the flag stays set, so the republish waits for the next connect.
            // Otherwise the flag is cleared first, and one change gives one republish.
            if (!SpotMenuStartChanged || fradio == null)
            {
                return;
            }
            SpotMenuStartChanged = false;

            // The old spots are removed before the check, so turning the menu off, or losing spot
            // support, clears them.
            DeinitSpots();
            if (!HasSpotMenu || !SpotsSupported)
            {
                return;
            }

            // with neither list chosen from the spot menu items, both are shown
            bool both = !spotFavorites && !spotMemories;
            BandStacks stacks = SharedModel.Instance.bandstacks;
            if (spotFavorites || both)
            {
                // Copies of the lists are walked, so a change to the stacks during publishing does
                // not break the loop.
                foreach (BandFreqMode entry in stacks.favorites.ToList())
                {
                    AddSpot(entry, Settings.Default.SpotFavoriteColor);
                }
            }
            if (spotMemories || both)
            {
                foreach (BandStack stack in stacks.memories.ToList())
                {
                    foreach (BandFreqMode entry in stack.Stack.ToList())
                    {
                        AddSpot(entry, Settings.Default.SpotMemoryColor);
                    }
                }
            }
        }

        private void AddSpot(BandFreqMode entry, uint color)
        {
            // Entries with no frequency (zero or below) are not published.
            if (entry.Frequency <= 0)
            {
                return;
            }

            Spot spot = new Spot();
            spot.RXFrequency = spot.TXFrequency = entry.Frequency;
            // Example: an entry at 14.074 gives Source "FRStack_14.074000", in invariant culture
            // so the decimal point does not depend on the locale.
            spot.Source = SpotSourcePrefix + entry.Frequency.ToString("F6", CultureInfo.InvariantCulture);
            // The spot shows the entry's name, or its mode when it has no name.
            spot.Callsign = string.IsNullOrEmpty(entry.Name) ? entry.Mode : entry.Name;
            spot.Mode = entry.Mode ?? string.Empty;
            // Example: a colour of 0xFF00FF00 gives "#FF00FF00", eight hex digits with the high
            // byte first.
            spot.Color = "#" + color.ToString("X8", CultureInfo.InvariantCulture);
            // Example: a SpotMemoryTime of 5 gives a 300-second lifetime.
            spot.LifetimeSeconds = 60 * Settings.Default.SpotMemoryTime;
            spot.TriggerAction = "TUNE";
            spot.Priority = 1;
            spot.Timestamp = DateTime.UtcNow;
            fradio.RequestSpot(spot);
        }

        /// <summary>
        /// Removes the spots this window put on the radio.
        /// </summary>
        public void DeinitSpots()
        {
            Radio radio = fradio;
            if (radio == null)
            {
                return;
            }

            // A copy of the spot list is walked, so each Remove call does not disturb the loop.
            foreach (Spot spot in radio.SpotsList.ToArray())
            {
                if (spot.Source != null && spot.Source.StartsWith(SpotSourcePrefix, StringComparison.Ordinal))
                {
                    spot.Remove();
                }
            }
        }

        private void RadioClearSpots_Click(object sender, RoutedEventArgs e)
        {
            // Clears every spot on the radio, not only the ones from AddSpot.
            fradio?.ClearAllSpots();
        }

        private void RadioSpotsFavClr_Click(object sender, RoutedEventArgs e)
        {
            // Turns both lists off, and HasSpotMenu false makes UpdateSpots only remove the spots.
            spotFavorites = false;
            spotMemories = false;
            HasSpotMenu = false;
        }

        private void RadioSpotsFav_Click(object sender, RoutedEventArgs e)
        {
            // Example: with memories on, turning favourites on leaves HasSpotMenu true and shows
            // both lists; turning both off sets it false.
            spotFavorites = !spotFavorites;
            HasSpotMenu = spotFavorites || spotMemories;
        }

        private void RadioSpotsMem_Click(object sender, RoutedEventArgs e)
        {
            spotMemories = !spotMemories;
            HasSpotMenu = spotFavorites || spotMemories;
        }

        /// <summary>
        /// Opens or closes the cluster console.
        /// </summary>
        private void SpotContextMenuItemA_Click(object sender, RoutedEventArgs e)
        {
            // The Closed handler clears the field, so a click after the user closes the console
            // opens a new one.
            if (spotsWindow == null)
            {
                spotsWindow = new SpotsWindow();
                spotsWindow.Owner = this;
                spotsWindow.Closed += (s, a) => spotsWindow = null;
                spotsWindow.Show();
            }
            else
            {
                spotsWindow.Close();
            }
        }

        /// <summary>
        /// Reconnects the cluster client with the current settings (ReloadSettings disconnects it).
        /// </summary>
        private void SpotContextMenuItemB_Click(object sender, RoutedEventArgs e)
        {
            // Connect runs after ReloadSettings, so the new settings apply.
            ClusterClient.GetInstance().ReloadSettings();
            ClusterClient.GetInstance().Connect();
        }

        #endregion

        #region scan

        /// <summary>
        /// One scan step for a scanning slice: stays while the dwell (plus the resume time when a
        /// signal is above the slice's level) runs, then tunes to the next entry of the scan bank.
        /// PauseHold holds while a signal is present; PauseStop ends the scan on a signal.
        /// </summary>
        private void ScanStep(BandFreqModeTime wf, Slice slice, ref bool mruTimedOut, ref bool freqMoved)
        {
            // scanned frequencies are not saved to the MRU stacks
            mruTimedOut = false;
            // Both flags are cleared on every path, including an empty bank, so the caller never
            // stores a scanned frequency.
            freqMoved = false;

            ScanSettings settings = SharedModel.Instance.bandstacks.scanSettings;
            var entries = wf.ScanBandStack.Stack;
            if (entries.Count == 0)
            {
                return;
            }

            // A slice with no meter reading counts as having no signal.
            bool signal = SliceMeter.TryGetValue(slice.Index, out float level) && level >= settings.GetSignalLevelByIndex(slice.Index);
            if (signal && settings.ScanMode == ScanSettings.ScanModes.PauseStop)
            {
                // PauseStop ends every scan at the first signal, through the same path as the stop
                // menu item.
                ScanStopMenuItem_Click(null, null);
                return;
            }
            if (signal && settings.ScanMode == ScanSettings.ScanModes.PauseHold)
            {
                // PauseHold restarts the dwell on each step while the signal lasts, so the slice
                // stays until the signal drops and the wait runs out.
                wf.LastUpdate = DateTime.Now;
            }

            // Example: a dwell of 2 and a resume of 3 wait 5 seconds on a signal and 2 without
            // one, counted from LastUpdate.
            double wait = settings.ScanDwell + (signal ? settings.ScanResume : 0);
            if ((DateTime.Now - wf.LastUpdate).TotalSeconds < wait)
            {
                return;
            }

            // The next entry follows the one the slice is on, matched within 0.0000005, and wraps
            // at the end. Example: with 3 entries and the slice on the third, next is 0. If no
            // entry matches, the scan starts again at entry 0.
            int next = 0;
            for (int i = 0; i < entries.Count; i++)
            {
                if (Math.Abs(entries[i].Frequency - slice.Freq) < 0.0000005)
                {
                    next = (i + 1) % entries.Count;
                    break;
                }
            }
            // The entry is applied with the slice's current transmit flag, and LastUpdate starts
            // the next dwell.
            entries[next].ApplyModeToSlice(slice, slice.IsTransmitSlice);
            wf.LastUpdate = DateTime.Now;
        }

        /// <summary>
        /// Starts scanning the scan bank with this sort order on the slice.
        /// </summary>
        public void ScanBanksScan(BandFreqModeTime bfmt, int order)
        {
            if (bfmt == null || fradio == null)
            {
                return;
            }

            BandStack bank = SharedModel.Instance.bandstacks.scanBanks.FindStackByOrder(order);
            // A bank that does not exist, or has no entries, starts no scan.
            if (bank == null || bank.Stack.Count == 0)
            {
                return;
            }

            // Any running scan is stopped first, so ScanSlice holds one scanning slice.
            ScanStopMenuItem_Click(null, null);
            bfmt.ScanBandStack = bank;
            bfmt.Scanning = true;
            // MinValue makes the first ScanStep find the dwell already passed and move at once.
            bfmt.LastUpdate = DateTime.MinValue;
            ScanSlice = bfmt;
        }

        private void ScanStopMenuItem_Click(object sender, RoutedEventArgs e)
        {
            List<BandFreqModeTime> scanning;
            // The list is read under WorkingFreqsLock into a copy, and the reset runs outside the
            // lock.
            lock (WorkingFreqsLock)
            {
                scanning = WorkingFreqs.Where(w => w.Scanning).ToList();
            }
            // ScanSlice is reset even when its Scanning flag is already off.
            if (ScanSlice != null && !scanning.Contains(ScanSlice))
            {
                scanning.Add(ScanSlice);
            }

            foreach (BandFreqModeTime wf in scanning)
            {
                wf.ScanReset();
                Slice slice = fradio?.FindSliceByIndex(wf.Index);
                // Scanned slices that are left muted are unmuted when the scan stops.
                if (slice != null && slice.Mute)
                {
                    slice.Mute = false;
                }
            }
            ScanSlice = null;
        }

        /// <summary>
        /// Scan dwell in seconds (the item's parameter).
        /// </summary>
        private void ScanOptionA_Click(object sender, RoutedEventArgs e)
        {
            // ConstructContextMenus gives these items parameters 1 to 4.
            SharedModel.Instance.bandstacks.scanSettings.ScanDwell = Convert.ToInt32(((MenuItem)sender).CommandParameter);
        }

        /// <summary>
        /// Scan resume time in seconds (the item's parameter).
        /// </summary>
        private void ScanOptionB_Click(object sender, RoutedEventArgs e)
        {
            SharedModel.Instance.bandstacks.scanSettings.ScanResume = Convert.ToInt32(((MenuItem)sender).CommandParameter);
        }

        /// <summary>
        /// Scan mode: pause, pause and hold, pause and stop.
        /// </summary>
        private void ScanOptionC_Click(object sender, RoutedEventArgs e)
        {
            // The parameter is 0, 1 or 2, as set in ConstructContextMenus, and is cast to
            // ScanModes.
            SharedModel.Instance.bandstacks.scanSettings.ScanMode = (ScanSettings.ScanModes)Convert.ToInt32(((MenuItem)sender).CommandParameter);
        }

        private void StoreToSlotMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            BandFreqModeTime bfmt = item?.DataContext as BandFreqModeTime;
            if (bfmt == null)
            {
                return;
            }

            // The slot number comes from the item; entries per bank are capped by MaxBandMemory,
            // and null gives no description.
            SharedModel.Instance.bandstacks.scanBanks.AddOrUpdateStack(Convert.ToInt32(item.CommandParameter), bfmt, Settings.Default.MaxBandMemory, null);
            SharedModel.Instance.bandstacks.ClearMemoryLabelCache();
            favoritesUpdated = true;
        }

        /// <summary>
        /// Moves a scan bank (the item's DataContext is its entry list) to another slot.
        /// </summary>
        private void ScanBankSlotMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            var banks = SharedModel.Instance.bandstacks.scanBanks;
            // The item's DataContext is the bank's entry list, so the bank is found by reference
            // to that list.
            BandStack bank = banks.FirstOrDefault(b => ReferenceEquals(b.Stack, item?.DataContext));
            if (bank == null)
            {
                return;
            }

            int slot = Convert.ToInt32(item.CommandParameter);
            // The entries are copied into the new slot with the old description, and the old bank
            // is removed afterwards.
            foreach (BandFreqMode entry in bank.Stack.ToList())
            {
                banks.AddOrUpdateStack(slot, entry, Settings.Default.MaxBandMemory, bank.Desc);
            }
            banks.Remove(bank);
            SharedModel.Instance.bandstacks.ClearMemoryLabelCache();
            favoritesUpdated = true;
        }

        #endregion

        #region stacks and memories

        /// <summary>
        /// Tunes the slice to a stored entry; an entry without a frequency asks for one.
        /// </summary>
        public void SetFreqButtonClick(BandFreqMode bfm, int sliceIndex)
        {
            Slice slice = fradio?.FindSliceByIndex(sliceIndex);
            if (bfm == null || slice == null)
            {
                return;
            }

            // A scan on this slice is stopped first, so the next scan step does not move the slice
            // away from the chosen entry.
            if (ScanSlice != null && ScanSlice.Index == sliceIndex)
            {
                ScanStopMenuItem_Click(null, null);
            }

            double freq = bfm.Frequency;
            // Entries with no frequency ask for one; a cancelled dialog leaves the slice
            // unchanged.
            if (freq <= 0)
            {
                FreqInputDialog dialog = new FreqInputDialog();
                dialog.Owner = this;
                if (dialog.ShowDialog() != true)
                {
                    return;
                }
                freq = dialog.Freq;
            }

            // The entry's mode and settings are applied first, and only an entry with no frequency
            // of its own then gets the typed one.
            bfm.ApplyModeToSlice(slice, slice.IsTransmitSlice);
            if (bfm.Frequency <= 0)
            {
                slice.Freq = freq;
            }
        }

        public void StackFreqButton_Click(object sender, RoutedEventArgs e)
        {
            // Both stack lists tune the active slice, as found by GetActiveSliceIndex.
            SetFreqButtonClick((sender as FrameworkElement)?.DataContext as BandFreqMode, GetActiveSliceIndex(uint.MaxValue));
        }

        public void MemoryStackFreqButton_Click(object sender, RoutedEventArgs e)
        {
            SetFreqButtonClick((sender as FrameworkElement)?.DataContext as BandFreqMode, GetActiveSliceIndex(uint.MaxValue));
        }

        /// <summary>
        /// Makes the clicked slice the active one; with the settings for it, it also takes transmit
        /// and mutes the client's other slices.
        /// </summary>
        public void Slice_MouseClick(object sender, RoutedEventArgs e)
        {
            BandFreqModeTime bfmt = (sender as FrameworkElement)?.DataContext as BandFreqModeTime;
            Radio radio = fradio;
            if (bfmt == null || radio == null)
            {
                return;
            }

            // The slice becomes active even when the radio has no slice with that index.
            SetActiveSlice(bfmt.Index);

            Slice slice = radio.FindSliceByIndex(bfmt.Index);
            if (slice == null)
            {
                return;
            }

            // Diversity child slices never take transmit here.
            if (Settings.Default.EnableTxOnSliceActive && !slice.IsTransmitSlice && !slice.DiversityChild)
            {
                slice.IsTransmitSlice = true;
            }

            if (Settings.Default.MuteOthersOnSliceActive)
            {
                lock (radio.SliceList)
                {
                    foreach (Slice other in radio.SliceList)
                    {
                        // Only ready slices of the clicked slice's client are touched: the clicked
                        // one is unmuted and the others are muted.
                        if (other.IsReady && other.ClientHandle == slice.ClientHandle)
                        {
                            other.Mute = other != slice;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the slice (the sender's DataContext) to its band stack, or, with toMemory, after
        /// an edit in MemoryEditWindow to the memories. Returns true when the entry could not be
        /// stored (it exists or is write-protected).
        /// </summary>
        public bool SliceSaveMenuItem(object sender, bool toMemory)
        {
            BandFreqMode entry = (sender as FrameworkElement)?.DataContext as BandFreqMode;
            if (entry == null)
            {
                // An element without a stored entry is reported as stored, not as a failure.
                return false;
            }

            BandStacks stacks = SharedModel.Instance.bandstacks;
            bool saved;
            if (toMemory)
            {
                // The edit works on a copy made from the live slice; a cancelled dialog stores
                // nothing and returns false. Entries that are not slice rows, or whose slice is
                // gone, are stored as they are.
                if (entry is BandFreqModeTime wf && fradio?.FindSliceByIndex(wf.Index) is Slice slice)
                {
                    BandFreqModeTime copy = new BandFreqModeTime();
                    copy.CopySliceInfo(slice);
                    MemoryEditWindow dialog = new MemoryEditWindow();
                    dialog.Owner = this;
                    dialog.DataContext = copy;
                    if (dialog.ShowDialog() != true)
                    {
                        return false;
                    }
                    entry = copy;
                }
                saved = stacks.memories.UpdateStackFrequency(entry, Settings.Default.MaxBandMemory, true);
            }
            else
            {
                // The MRU stack holds at most MaxBandFreq entries and matches existing ones within
                // MRUMatchDelta.
                saved = stacks.stacks.UpdateMruFrequency(entry, Settings.Default.MaxBandFreq, Settings.Default.MRUMatchDelta);
            }

            if (saved)
            {
                SliceSaveRefresh(toMemory);
            }
            // The result is inverted: true means nothing was stored.
            return !saved;
        }

        private void SliceSaveRefresh(bool toMemory)
        {
            SharedModel.Instance.bandstacks.ClearMemoryLabelCache();
            if (toMemory)
            {
                // Only a memory save can change the favourites, so they are rebuilt only then.
                SharedModel.Instance.bandstacks.UpdateFavorites();
            }
            favoritesUpdated = true;
        }

        /// <summary>
        /// Stores the entry in a radio memory: the memory is requested and, once the radio adds
        /// it, queueRadioMemoryCreation applies this source.
        /// </summary>
        public void RadioSaveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            BandFreqMode entry = (sender as FrameworkElement)?.DataContext as BandFreqMode;
            if (entry == null || fradio == null)
            {
                return;
            }

            // The source is set before the request, so the MemoryAdded handler finds it when the
            // radio adds the memory.
            NewRadioMemorySource = entry;
            fradio.RequestMemory();
        }

        public void FavoriteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            BandFreqMode entry = (sender as FrameworkElement)?.DataContext as BandFreqMode;
            if (entry == null)
            {
                return;
            }

            // a favourite is a named memory: naming the entry adds it, clearing the name removes it
            if (!string.IsNullOrEmpty(entry.Name))
            {
                // A favourite loses its name; an unnamed entry asks for one, with its frequency as
                // the default text.
                entry.Name = null;
            }
            else
            {
                InputStringWindow dialog = new InputStringWindow(Strings.EnterName, entry.Frequency.ToString("F6", CultureInfo.InvariantCulture));
                dialog.Owner = this;
                if (dialog.ShowDialog() != true || string.IsNullOrEmpty(dialog.GetInputText()))
                {
                    return;
                }
                entry.Name = dialog.GetInputText();
            }
            // The favourites, their display and the spots are all refreshed after the change.
            SharedModel.Instance.bandstacks.UpdateFavorites();
            favoritesUpdated = true;
            SpotMenuStartChanged = true;
        }

        public void MemoryButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            BandFreqMode entry = (sender as FrameworkElement)?.DataContext as BandFreqMode;
            if (entry == null)
            {
                return;
            }

            // The favourites are rebuilt, as the deleted entry may have been one.
            SharedModel.Instance.bandstacks.memories.RemoveFrequencyFromStacks(entry);
            SharedModel.Instance.bandstacks.UpdateFavorites();
            favoritesUpdated = true;
        }

        public void MRUBandRemove_Click(object sender, RoutedEventArgs e)
        {
            BandFreqMode entry = (sender as FrameworkElement)?.DataContext as BandFreqMode;
            if (entry != null)
            {
                SharedModel.Instance.bandstacks.stacks.RemoveFrequencyFromMru(entry);
            }
        }

        /// <summary>
        /// Lists the global profiles; a choice selects it and tunes to the entry.
        /// </summary>
        public void MemoryLinkToMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // The chosen profile is set on the radio, which must still be connected when the item
            // is clicked.
            FillProfileLinks(sender as MenuItem, GlobalPList, name => fradio.ProfileGlobalSelection = name);
        }

        /// <summary>
        /// Lists the mic profiles; a choice selects it and tunes to the entry.
        /// </summary>
        public void MemoryMicLinkToMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            FillProfileLinks(sender as MenuItem, MicPList, name => fradio.ProfileMICSelection = name);
        }

        private void FillProfileLinks(MenuItem menu, IEnumerable<string> profiles, Action<string> select)
        {
            if (menu == null)
            {
                return;
            }

            // Items are rebuilt on each opening, so they follow the current profile lists; the
            // submenu's DataContext is the entry to tune.
            menu.Items.Clear();
            BandFreqMode entry = menu.DataContext as BandFreqMode;
            foreach (string profile in profiles.ToList())
            {
                MenuItem item = new MenuItem { Header = profile };
                item.Click += (s, a) =>
                {
                    // Nothing is changed while the radio transmits or after it has gone.
                    if (fradio == null || fradio.InterlockState == InterlockState.Transmitting)
                        return;
                    select(profile);
                    SetFreqButtonClick(entry, GetActiveSliceIndex(uint.MaxValue));
                    a.Handled = true;
                };
                menu.Items.Add(item);
            }
            if (menu.Items.Count == 0)
            {
                // A disabled empty item keeps the submenu openable when there are no profiles.
                menu.Items.Add(new MenuItem { IsEnabled = false });
            }
        }

        /// <summary>
        /// Band tab: stores the active slice in its band's MRU stack.
        /// </summary>
        private void BandMenuItemA_Click(object sender, RoutedEventArgs e)
        {
            // The three band items act on the active slice row, and do nothing when there is none.
            BandFreqModeTime wf = GetActiveBFMT(uint.MaxValue);
            if (wf != null)
            {
                SharedModel.Instance.bandstacks.stacks.UpdateMruFrequency(wf, Settings.Default.MaxBandFreq, Settings.Default.MRUMatchDelta);
            }
        }

        /// <summary>
        /// Band tab: write-protects the active slice's entry in its band's MRU stack.
        /// </summary>
        private void BandMenuItemB_Click(object sender, RoutedEventArgs e)
        {
            BandFreqModeTime wf = GetActiveBFMT(uint.MaxValue);
            if (wf != null)
            {
                SharedModel.Instance.bandstacks.stacks.ResetMruFrequency(wf);
            }
        }

        /// <summary>
        /// Band tab: tunes the active slice to the first (lowest) entry of its band's MRU stack.
        /// </summary>
        private void BandMenuItemC_Click(object sender, RoutedEventArgs e)
        {
            BandFreqModeTime wf = GetActiveBFMT(uint.MaxValue);
            // The band is found from the slice's frequency in the US band plan, and the MRU stack
            // from that band's name; a missing band, stack or entry does nothing.
            BandDefinition band = wf == null ? null : Bands.US_Bands.FindBandByFrequency(wf.Frequency);
            BandStackMRU mru = band == null ? null : SharedModel.Instance.bandstacks.stacks.FindMruByName(band.Name);
            if (mru != null && mru.Stack.Count > 0)
            {
                SetFreqButtonClick(mru.Stack[0], wf.Index);
            }
        }

        /// <summary>
        /// Mode menu (its items are the stored modes): tunes the active slice to the chosen one.
        /// </summary>
        private void ModeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SelectModeFromMenu(e);
        }

        private void ModeContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SelectModeFromMenu(e);
        }

        private void SelectModeFromMenu(RoutedEventArgs e)
        {
            BandFreqMode mode = (e.OriginalSource as FrameworkElement)?.DataContext as BandFreqMode;
            // The mode is found by its place in the modes list, so an entry not in that list, or
            // no active slice, does nothing.
            int index = mode == null ? -1 : SharedModel.Instance.bandstacks.modes.IndexOf(mode);
            if (index < 0 || fradio?.ActiveSlice == null)
            {
                return;
            }

            BandStackSelector selector = new BandStackSelector();
            selector.Index = index;
            // The selector reaches this window through two closure objects.
            selector.Owner = new BandMenuClosure { Outer = new WindowClosure { Window = this } };
            selector.SelectBand();
        }

        #endregion

        #region menus

        private void TuneMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Toggles transmit tune from the radio's current state.
            fradio?.TXTuneSet(!fradio.TXTune);
        }

        private void TGTuneClick(object sender, RoutedEventArgs e)
        {
            ((sender as MenuItem)?.Tag as TunerGenius)?.StartAutoTune();
            // Handled stops the click from bubbling to the parent menu items.
            e.Handled = true;
        }

        /// <summary>
        /// Switches the window's log and the radio library's log between verbose and warnings.
        /// </summary>
        private void LogMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Both logs always get the same level: Verbose becomes Warning, and any other level
            // becomes Verbose.
            SourceLevels level = mainLog.Switch.Level == SourceLevels.Verbose ? SourceLevels.Warning : SourceLevels.Verbose;
            mainLog.Switch.Level = level;
            flexlibLog.Switch.Level = level;
            logMenu.IsChecked = level == SourceLevels.Verbose;
        }

        /// <summary>
        /// Puts the window into the notification area (double-click brings it back), or takes it
        /// out again.
        /// </summary>
        private void TrayMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (trayIcon == null)
            {
                // The container is made once and disposed in Dispose.
                components = components ?? new Container();
                trayIcon = new System.Windows.Forms.NotifyIcon(components);
                trayIcon.Icon = System.Drawing.SystemIcons.Application;
                // Longer titles are cut to their first 63 characters for the tray tip.
                trayIcon.Text = Title.Length > 63 ? Title.Substring(0, 63) : Title;
                trayIcon.DoubleClick += (s, a) =>
                {
                    Show();
                    WindowState = WindowState.Normal;
                    Activate();
                };
                trayIcon.Visible = true;
                // The window leaves the taskbar and hides; the double-click handler shows it again
                // in Normal state.
                ShowInTaskbar = false;
                Hide();
            }
            else
            {
                trayIcon.Visible = false;
                trayIcon.Dispose();
                trayIcon = null;
                ShowInTaskbar = true;
                Show();
            }
            // The check mark follows whether the icon exists after the toggle.
            trayMenu.IsChecked = trayIcon != null;
        }

        private void UpdateMenuItem_Click(object sender, RoutedEventArgs e)
        {
            UpdateSettings.Start();
        }

        /// <summary>
        /// Profile menu (its items are the global profiles): selects the chosen profile.
        /// </summary>
        private void ProfileMenuItem_Click(object sender, RoutedEventArgs e)
        {
            string name = (e.OriginalSource as FrameworkElement)?.DataContext as string;
            // The profile is not changed while the radio transmits.
            if (fradio != null && !string.IsNullOrEmpty(name) && fradio.InterlockState != InterlockState.Transmitting)
            {
                fradio.ProfileGlobalSelection = name;
            }
        }

        private void FontMenuItem_Checked(object sender, RoutedEventArgs e)
        {
            FontSize = 16;
        }

        private void FontMenuItem_Unchecked(object sender, RoutedEventArgs e)
        {
            // Clearing the value returns to the inherited font size instead of fixing a new one.
            ClearValue(FontSizeProperty);
        }

        /// <summary>
        /// Opens or closes the radio chooser for the radios on the network.
        /// </summary>
        private void NetworkMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The Closed handler clears the field, so a click after the chooser closes opens a new
            // one.
            if (radiosWindow == null)
            {
                radiosWindow = new RadiosWindow();
                radiosWindow.Owner = this;
                radiosWindow.Closed += (s, a) => radiosWindow = null;
                radiosWindow.Show();
            }
            else
            {
                radiosWindow.Close();
            }
        }

        private void AutoConnectMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.AutoConnect = !Settings.Default.AutoConnect;
            autoConnectMenuItem.IsChecked = Settings.Default.AutoConnect;
            // Saved at once, so the choice holds even if the program does not close normally.
            Settings.Default.Save();
        }

        private void HotkeyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.EnableHotkeys = !Settings.Default.EnableHotkeys;
            // Turning the setting on loads the hotkeys, and turning it off unloads them.
            if (Settings.Default.EnableHotkeys)
                ReloadHotkeys();
            else
                RadioHotkeyHelper.HotkeysUnload();
            hotkeyMenu.IsChecked = Settings.Default.EnableHotkeys;
        }

        /// <summary>
        /// Lists the radios found; a choice connects to it.
        /// </summary>
        private void RadioSubmenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            // SubmenuOpened bubbles, so openings of nested submenus are ignored and only this menu
            // is rebuilt.
            if (menu == null || e.Source != menu)
            {
                return;
            }

            menu.Items.Clear();
            // The radio list is locked while it is read, and the connected radio is shown checked.
            lock (API.RadioList)
            {
                foreach (Radio radio in API.RadioList)
                {
                    MenuItem item = new MenuItem { Header = radio.Nickname + " " + radio.Serial, Tag = radio, IsChecked = radio == fradio };
                    item.Click += RadioChooseMenuItem_Click;
                    menu.Items.Add(item);
                }
            }
            if (menu.Items.Count == 0)
            {
                // A disabled empty item keeps the submenu openable when no radio is found.
                menu.Items.Add(new MenuItem { IsEnabled = false });
            }
        }

        private void RadioChooseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ChooseRadio((sender as MenuItem)?.Tag as Radio);
        }

        // also the radio chooser's Connect
        internal void ChooseRadio(Radio radio)
        {
            // Choosing the connected radio, or none, does nothing.
            if (radio == null || radio == fradio)
            {
                return;
            }

            // the poll tick connects it, as a radio named on the command line
            if (fradio != null)
            {
                DisconnectRadio();
            }
            // Only the serial is stored, so the next radio is found by serial, as a name from the
            // command line is.
            initRadioName = radio.Serial;
        }

        #endregion

        #region templates

        /// <summary>
        /// Fills the tabs: the lists and their item templates (buttons with their context menus),
        /// with the handlers that the generated style connector used to attach; also the data of
        /// the client box and the mode/profile/scan menus.
        /// </summary>
        private void ConstructContextMenus()
        {
            BandStacks stacks = SharedModel.Instance.bandstacks;

            // Clients show their station name, and SelectedValue is the ClientID.
            clientComboBox.ItemsSource = guiClients;
            clientComboBox.DisplayMemberPath = "Station";
            clientComboBox.SelectedValuePath = "ClientID";

            modeMenu.ItemsSource = stacks.modes;
            ((MenuItem)modeScroller.ContextMenu.Items[0]).ItemsSource = stacks.modes;
            profileMenu.ItemsSource = GlobalPList;
            fontMenu.IsCheckable = true;
            // Two-way bindings make these items check and uncheck their source properties
            // directly.
            CheckItem(muteMenu, this, "MeterLevelMute");
            CheckItem(volumeMenu, this, "MeterLevelMuteDax");
            CheckItem(regionMenu, Settings.Default, "BandEdge");

            // each slice's level-mute threshold, through the stacks object (Load replaces the scan
            // settings), over the meter bars' -150..0 range
            initMeterArrays();
            for (int i = 0; i < meterSliders.Length; i++)
            {
                meterSliders[i].Minimum = -150;
                meterSliders[i].Maximum = 0;
                // Example: slider 0 binds to scanSettings.SignalLevel and slider 1 to
                // scanSettings.SignalLevel2.
                meterSliders[i].SetBinding(RangeBase.ValueProperty, new Binding("scanSettings.SignalLevel" + (i == 0 ? "" : (i + 1).ToString(CultureInfo.InvariantCulture)))
                    { Source = stacks, Mode = BindingMode.TwoWay });
            }

            // scan dwell 1-4 s, resume 1-4 s, the three scan modes, then stop, the radio list and
            // the custom functions
            int first = mainMenu.Items.IndexOf(snapshotMenu) + 1;
            // Eleven items follow the snapshot menu. Example: k = 2 gives 3 (dwell), k = 5 gives 2
            // (resume), k = 9 gives 1, shown under its ScanModes name.
            for (int k = 0; k < 11; k++)
            {
                MenuItem option = (MenuItem)mainMenu.Items[first + k];
                int value = k < 4 ? k + 1 : k < 8 ? k - 3 : k - 8;
                option.CommandParameter = value;
                option.Header = k < 8 ? value.ToString(CultureInfo.InvariantCulture) : ((ScanSettings.ScanModes)value).ToString();
            }
            // filter sharpness: voice, CW, digital, each level 3 down to 0, the texts
            // SetFilterSharpnessMenuItem_Click compares
            int[] sharpnessIds = { -648345369, -648345443, -648345453, -648345463, -648345409, -648345419, -648345429, -648345439, -648345513, -648345523, -648345533, -648345479 };
            MenuItem[] sharpnessItems = { syncMenu, cloudMenu, remoteMenu, localMenu, toolMenu, optionMenu, settingMenu, advancedMenu, legacyMenu, betaMenu, unitsMenu, metricMenu };
            for (int k = 0; k < sharpnessItems.Length; k++)
            {
                sharpnessItems[k].CommandParameter = StringTable.GetString(sharpnessIds[k]);
                // Headers run 3, 2, 1, 0 within each group of four. Example: k = 5 gives 3 - 1 =
                // 2.
                sharpnessItems[k].Header = (3 - k % 4).ToString(CultureInfo.InvariantCulture);
            }

            // a child makes each of these a submenu, so that SubmenuOpened fills it
            foreach (MenuItem submenu in new[] { serialMenu, importMenu, pinMenu, snapMenu, (MenuItem)mainMenu.Items[first + 12], (MenuItem)mainMenu.Items[first + 13] })
            {
                // The empty child is a placeholder that each SubmenuOpened handler replaces with
                // the real items.
                submenu.Items.Add(new MenuItem());
            }

            // Band stacks are headed groups; each button tunes or saves, and the group menu
            // deletes the stack.
            bandScroller.Content = NewList(stacks.stacks, Group(
                Entry(StackFreqButton_Click, StackFreqButton_KeyDown, () => NewMenu(NewItem("Remove", MRUBandRemove_Click), NewItem("Save to Radio Memory", RadioSaveMenuItem_Click))),
                () => NewMenu(NewItem("Delete", MRUStackDeleteMenuItem_Click))));

            modeScroller.Content = NewList(stacks.modes, Entry(StackFreqButton_Click, null, null));

            StackPanel memoryPanel = new StackPanel();
            // Favourites use the favourite button style; the memories and scan banks below are
            // headed groups.
            memoryPanel.Children.Add(NewList(stacks.favorites, Entry(MemoryStackFreqButton_Click, null,
                () => NewMenu(NewItem("Favorite", FavoriteMenuItem_Click), NewItem("Save to Radio Memory", RadioSaveMenuItem_Click)), true)));
            memoryPanel.Children.Add(NewList(stacks.memories, Group(
                Entry(MemoryStackFreqButton_Click, MemoryStackFreqButton_KeyDown, () => NewMenu(NewItem("Favorite", FavoriteMenuItem_Click),
                    NewSubmenu("Link To", MemoryLinkToMenuItem_SubmenuOpened), NewSubmenu("Mic Link To", MemoryMicLinkToMenuItem_SubmenuOpened),
                    NewItem("Save to Radio Memory", RadioSaveMenuItem_Click), NewItem("Delete", MemoryButtonDelete_Click))),
                () => NewMenu(NewItem("Remove", MemoryRemoveMenuItem_Click)))));
            memoryPanel.Children.Add(NewList(stacks.scanBanks, Group(
                Entry(MemoryStackFreqButton_Click, null, null),
                () => NewMenu(NewSubmenu("Move To", ScanBankMoveToMenuItem_SubmenuOpened), NewItem("Remove", ScanBankRemoveMenuItem_Click)))));
            memoryScroller.Content = memoryPanel;

            // The slice list binds to WorkingFreqs as it is now, so replacing that collection
            // later needs a new list.
            sliceScroller.Content = NewList(WorkingFreqs, SliceEntry());

            // Each profile list has a button that selects the profile and a Delete item.
            antennaScroller.Content = NewList(TXPList, ProfileEntry(TxProfileButton_Click, DeleteTxProfileMenuItem_Click));
            ampScroller.Content = NewList(MicPList, ProfileEntry(MicProfileButton_Click, onDeleteMicProfileClick));
            tunerScroller.Content = NewList(GlobalPList, ProfileEntry(onSelectGlobalProfile, onDeleteGlobalProfileClick));
        }

        private static void CheckItem(MenuItem item, object source, string path)
        {
            item.IsCheckable = true;
            item.SetBinding(MenuItem.IsCheckedProperty, new Binding(path) { Source = source, Mode = BindingMode.TwoWay });
        }

        private static ItemsControl NewList(System.Collections.IEnumerable source, FrameworkElementFactory item)
        {
            // Each item is built from the given factory, so every row gets its own elements.
            return new ItemsControl { ItemsSource = source, ItemTemplate = new DataTemplate { VisualTree = item } };
        }

        private static MenuItem NewItem(string header, RoutedEventHandler click, object parameter = null)
        {
            MenuItem item = new MenuItem { Header = header, CommandParameter = parameter };
            // The handler is attached before the item is returned, and the optional parameter is
            // the item's CommandParameter.
            item.Click += click;
            return item;
        }

        /// <summary>
        /// A submenu that is filled when it opens and emptied again when it closes.
        /// </summary>
        private MenuItem NewSubmenu(string header, RoutedEventHandler opened)
        {
            MenuItem item = new MenuItem { Header = header };
            item.Items.Add(new MenuItem());
            item.SubmenuOpened += opened;
            // Closing runs ResetSubmenu_SubmenuOpened, which pairs with the placeholder child so
            // the next opening fills the submenu again.
            item.SubmenuClosed += ResetSubmenu_SubmenuOpened;
            return item;
        }

        private static ContextMenu NewMenu(params MenuItem[] items)
        {
            ContextMenu menu = new ContextMenu();
            foreach (MenuItem item in items)
            {
                menu.Items.Add(item);
            }
            return menu;
        }

        /// <summary>
        /// Each templated element gets its own context menu when it loads; the menu takes the
        /// element's DataContext.
        /// </summary>
        private static void WithMenu(FrameworkElementFactory element, Func<ContextMenu> menu)
        {
            // Templates without a menu get none.
            if (menu == null)
            {
                return;
            }
            element.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler((s, a) =>
            {
                FrameworkElement target = (FrameworkElement)s;
                // The menu factory runs once per element; an element that loads again keeps its
                // menu.
                if (target.ContextMenu == null)
                {
                    target.ContextMenu = menu();
                }
            }));
        }

        /// <summary>
        /// A button for one stored entry, in the button styles of FRButtonInfo as they are when it
        /// loads (the lists are refilled after Options, so their buttons load again).
        /// </summary>
        private static FrameworkElementFactory Entry(RoutedEventHandler click, KeyEventHandler keyDown, Func<ContextMenu> menu, bool favorite = false)
        {
            FrameworkElementFactory button = new FrameworkElementFactory(typeof(Button));
            button.SetBinding(ContentControl.ContentProperty, new Binding("."));
            button.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler((s, a) => ApplyButtonStyle((Button)s, favorite)));
            // Click and optional KeyDown handlers go on each generated button, and the entry
            // itself is its content.
            button.AddHandler(ButtonBase.ClickEvent, click);
            if (keyDown != null)
            {
                button.AddHandler(UIElement.KeyDownEvent, keyDown);
            }
            WithMenu(button, menu);
            return button;
        }

        /// <summary>
        /// Font size and fore brush of the button style (or the favourite style), the back brush by
        /// the entry's mode.
        /// </summary>
        private static void ApplyButtonStyle(Button button, bool favorite)
        {
            // Example: an entry with mode CWL gets the CW back brush; a null or unknown mode gets
            // the plain back brush, and favourites always get the favourite brushes.
            string mode = (button.DataContext as BandFreqMode)?.Mode;
            button.FontSize = favorite ? FRButtonInfo.FavoriteFontSize : FRButtonInfo.ButtonFontSize;
            button.Foreground = favorite ? FRButtonInfo.FavoriteForeBrush : FRButtonInfo.ButtonForeBrush;
            button.Background = favorite ? FRButtonInfo.FavoriteBackBrush
                : mode == "USB" || mode == "LSB" ? FRButtonInfo.ButtonSsbBackBrush
                : mode == "CW" || mode == "CWL" ? FRButtonInfo.ButtonCwBackBrush
                : mode == "FDV" ? FRButtonInfo.ButtonDvBackBrush
                : mode == "DIGU" || mode == "DIGL" || mode == "RTTY" ? FRButtonInfo.ButtonDigBackBrush
                : FRButtonInfo.ButtonBackBrush;
        }

        /// <summary>
        /// A named stack (header) with its entries.
        /// </summary>
        private static FrameworkElementFactory Group(FrameworkElementFactory entry, Func<ContextMenu> menu)
        {
            FrameworkElementFactory group = new FrameworkElementFactory(typeof(HeaderedItemsControl));
            // The stack's Name is the header, and its Stack entries are the items, each in the
            // entry template.
            group.SetBinding(HeaderedItemsControl.HeaderProperty, new Binding("Name"));
            group.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Stack"));
            group.SetValue(ItemsControl.ItemTemplateProperty, new DataTemplate { VisualTree = entry });
            WithMenu(group, menu);
            return group;
        }

        /// <summary>
        /// A profile button (its content is the name in a TextBlock) with a delete item.
        /// </summary>
        private static FrameworkElementFactory ProfileEntry(RoutedEventHandler select, RoutedEventHandler delete)
        {
            FrameworkElementFactory button = new FrameworkElementFactory(typeof(Button));
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding("."));
            button.AppendChild(text);
            button.AddHandler(ButtonBase.ClickEvent, select);
            WithMenu(button, () =>
            {
                MenuItem item = NewItem("Delete", delete);
                // The Delete item's parameter is bound to the profile name that the menu takes
                // from its button.
                item.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                return NewMenu(item);
            });
            return button;
        }

        /// <summary>
        /// One row of the slice list: the letter (click toggles transmit), the slice button (click
        /// activates, wheel tunes, context menu) and the frequency box.
        /// </summary>
        private FrameworkElementFactory SliceEntry()
        {
            FrameworkElementFactory row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            FrameworkElementFactory letter = new FrameworkElementFactory(typeof(TextBlock));
            letter.SetBinding(TextBlock.TextProperty, new Binding("Letter"));
            // Clicking the letter goes to the transmit toggle, and the wheel on the button tunes.
            letter.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(SliceTxTextBlock_MouseLeftButtonUp));
            row.AppendChild(letter);

            FrameworkElementFactory button = new FrameworkElementFactory(typeof(Button));
            button.SetBinding(ContentControl.ContentProperty, new Binding("ClientName"));
            button.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Slice_MouseClick));
            button.AddHandler(UIElement.MouseWheelEvent, new MouseWheelEventHandler(Slice_MouseWheel));
            WithMenu(button, SliceMenu);
            row.AppendChild(button);

            FrameworkElementFactory frequency = new FrameworkElementFactory(typeof(TextBox));
            // The box shows the frequency one way; a typed value is taken when the box loses
            // focus, and PreviewTextInput filters the keys.
            frequency.SetBinding(TextBox.TextProperty, new Binding("Frequency") { Mode = BindingMode.OneWay });
            frequency.AddHandler(UIElement.PreviewTextInputEvent, new TextCompositionEventHandler(FrequencyInput_PreviewTextInput));
            frequency.AddHandler(UIElement.LostKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(SliceFreqTextBox_LostKeyboardFocus));
            row.AppendChild(frequency);

            return row;
        }

        private ContextMenu SliceMenu()
        {
            // SliceContextMenu_Opened finds the named items (names from the string table), enables
            // them and fills the submenus; the zoom submenu holds band zoom, then segment zoom.
            MenuItem zoom = Named(-648346252, new MenuItem { Header = "Zoom" });
            zoom.Items.Add(NewItem("Band Zoom", SlicePanBandZoom_Click));
            zoom.Items.Add(NewItem("Segment Zoom", SlicePanSegmentZoom_Click));
            ContextMenu menu = NewMenu(
                NewItem("Mute", SliceMuteMenuItem_Click), NewItem("Mute Others", SliceMuteOtherMenuItem_Click), NewItem("Transmit", SliceEnableTxMenuItem_Click),
                NewItem("Lock", SliceLockMenuItem_Click), NewItem("WNB", SliceWNBMenuItem_Click), NewItem("NB", SliceNBMenuItem_Click),
                NewItem("NR", SliceNRMenuItem_Click), NewItem("ANF", SliceANFMenuItem_Click), NewItem("APF", SliceAPFMenuItem_Click),
                NewItem("Loop A", SliceLoopAMenuItem_Click), NewItem("Loop B", SliceLoopBMenuItem_Click),
                Named(-648346124, NewItem("Diversity", SliceDivMenuItem_Click)), NewItem("Reverse", SliceReverseMenuItem_Click),
                Named(-648346573, new MenuItem { Header = "Mode" }), Named(-648344613, new MenuItem { Header = "Tune Step" }),
                Named(-648346615, new MenuItem { Header = "Filter" }), Named(-648346394, new MenuItem { Header = "RX Antenna" }),
                Named(-648346435, new MenuItem { Header = "TX Antenna" }), Named(-648346559, new MenuItem { Header = "RF Gain" }),
                Named(-648346333, NewSubmenu("Swap With", SwapSliceMenuItem_SubmenuOpened)), Named(-648346309, NewSubmenu("Copy To", CopyToSliceMenuItem_SubmenuOpened)),
                NewSubmenu("Band", BandSubmenu_SubmenuOpened), NewSubmenu("Scan Bank", ScanBanksMenuItem_SubmenuOpened),
                NewSubmenu("Store to Scan Bank Slot", ScanBankSlotsMenuItem_SubmenuOpened),
                NewItem("Save to Memory", SliceSaveMemoryMenuItem_Click), NewItem("Save to Radio Memory", RadioSaveMenuItem_Click),
                Named(-648346348, NewItem("Split", SplitSliceMenuItem_Click)), Named(-648346429, NewItem("Close Slice", SliceCloseMenuItem_Click)),
                Named(-648346287, NewItem("Close Panadapter", ClosePanMenuItem_Click)), Named(-648346233, NewItem("Center", SlicePanCenter_Click)), zoom,
                Named(-648346211, NewItem("Min Bandwidth", Slice_PanBandwidthMenuItemClick, 0)), Named(-648346193, NewItem("Max Bandwidth", Slice_PanBandwidthMenuItemClick, 9999)));
            // Every slice button gets its own menu, and each one is prepared as it opens.
            menu.Opened += SliceContextMenu_Opened;
            return menu;
        }

        private static MenuItem Named(int nameId, MenuItem item)
        {
            // The name comes from the string table, so the Opened handler can find the item by the
            // same name.
            item.Name = StringTable.GetString(nameId);
            return item;
        }

        #endregion

        #region nested

        private sealed partial class SliceSyncHandler
        {
            /// <summary>
            /// Filled field by field by OnSliceSyncPropertyChanged before Apply runs.
            /// </summary>
            public MainWindow Owner;

            public Slice Slice;

            public PropertyChangedEventArgs PropertyArgs;

            public object Value;
        }

        private sealed class WindowClosure
        {
            public MainWindow Window;
        }

        private sealed class BandMenuClosure
        {
            /// <summary>
            /// Carries this window to the BandStackSelector through WindowClosure.
            /// </summary>
            public WindowClosure Outer;
        }

        private sealed class FunctionResultClosure
        {
            public RadioFunctionClosure Owner;

            public object Result;

            /// <summary>
            /// Shows the function's text result.
            /// </summary>
            internal void ShowResult()
            {
                // The result is shown only as text; a result that is not a string shows as null,
                // and the dialog title is the function's menu text.
                new MessageDialog().Show(Result as string, Owner.Function.menu, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private sealed class HotkeyInvoker
        {
            public string FunctionName;
        }

        #endregion
    }
}
