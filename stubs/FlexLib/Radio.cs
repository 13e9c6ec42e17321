// Stand-in for the radio vendor's client library (a device library), written from the project's
// call sites. One radio: its state is kept in memory, setters raise PropertyChanged, and the events
// the project subscribes are raised when that state changes. Commands that a real radio carries out
// on air (transmit, tune, ATU) only change this state.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Flex.Smoothlake.FlexLib
{
    public class Radio : ObservableObject
    {
        private const int MaxSlices = 8;
        private const int MaxPanadapters = 8;
        private static readonly string[] TxBands = { "160", "80", "60", "40", "30", "20", "17", "15", "12", "10", "6" };

        public delegate void MeterDataReadyEventHandler(float data);
        public delegate void AmplifierAddedEventHandler(Amplifier amp);
        public delegate void AmplifierRemovedEventHandler(Amplifier amp);

        public event MeterDataReadyEventHandler VoltsDataReady;
        public event MeterDataReadyEventHandler PATempDataReady;
        public event MeterDataReadyEventHandler ForwardPowerDataReady;
        public event MeterDataReadyEventHandler ReflectedPowerDataReady;
        public event MeterDataReadyEventHandler SWRDataReady;
        public event AmplifierAddedEventHandler AmplifierAdded;
        public event AmplifierRemovedEventHandler AmplifierRemoved;
        public event Action<Slice> SliceAdded;
        public event Action<Slice> SliceRemoved;
        public event Action<GUIClient> GUIClientAdded;
        public event Action<GUIClient> GUIClientRemoved;
        public event Action<GUIClient> GUIClientUpdated;
        public event Action<MessageSeverity, string> MessageReceived;
        public event Action<Memory> MemoryAdded;
        public event Action<Panadapter> PanadapterAdded;
        public event Action<Panadapter> PanadapterRemoved;
        public event Action<TxBandSettings> TxBandSettingsAdded;
        public event Action<TxBandSettings> TxBandSettingsRemoved;

        // The library writes its own log here.
        public static TraceSource flexlibLog { get; set; }

        private readonly CWX cwx = new CWX();
        private readonly Meter atuMeter = new Meter("AT_ON", MeterUnits.None, 0, 10);
        private readonly Amplifier amplifier = new Amplifier();
        private readonly Equalizer[] equalizers = { new Equalizer(EqualizerSelect.RX), new Equalizer(EqualizerSelect.TX) };
        private readonly object spotLock = new object();
        private uint nextClientHandle = 0x10000001;
        private uint nextStreamID = 0x40000000;
        private uint nextTnfID = 1;
        private int nextSpotIndex = 1;

        internal Radio(string nickname, string serial)
        {
            Nickname = nickname;
            Serial = serial;
            SpotsList = ImmutableList<Spot>.Empty;
            ProfileGlobalSelection = ProfileTXSelection = ProfileMICSelection = "Default";
            MicInput = "MIC";
            RFPower = 100;
            TunePower = 10;
            CWPitch = 600;
            CWSpeed = 20;
            TXFilterLow = 100;
            TXFilterHigh = 2900;
        }

        public string Nickname { get; }
        public string Serial { get; }
        /// <summary>
        /// Fixed in this stub, whereas the real library reports the callsign set in the radio.
        /// </summary>
        public string Callsign { get; } = "N0CALL";
        public IPAddress IP { get; } = IPAddress.Loopback;
        // Firmware 4.0.0.0: new enough for every firmware check the project makes.
        public ulong Version { get; } = 0x0004000000000000UL;
        /// <summary>
        /// Always false in this stub, so no firmware update is ever reported as needed, unlike the
        /// real library.
        /// </summary>
        public bool UpdateRequired { get; }
        public bool Connected { get => Get<bool>(); private set => Set(value); }

        public List<Slice> SliceList { get; } = new List<Slice>();
        public List<Panadapter> PanadapterList { get; } = new List<Panadapter>();
        public List<GUIClient> GuiClients { get; } = new List<GUIClient>();
        public List<Memory> MemoryList { get; } = new List<Memory>();
        public ImmutableList<Spot> SpotsList { get => Get<ImmutableList<Spot>>(); private set => Set(value); }
        public List<TNF> TNFList { get; } = new List<TNF>();
        public List<Xvtr> Xvtrs { get; } = new List<Xvtr>();
        public List<TxBandSettings> TxBandSettingsList { get; } = new List<TxBandSettings>();
        public List<Amplifier> AmplifierList { get; } = new List<Amplifier>();
        public List<string> ProfileTXList { get; } = new List<string> { "Default" };
        public List<string> ProfileMICList { get; } = new List<string> { "Default" };
        public List<string> ProfileGlobalList { get; } = new List<string> { "Default" };
        public List<string> MicInputList { get; } = new List<string> { "MIC", "BAL", "LINE", "ACC" };
        public string[] RXAntList { get; } = { "ANT1", "ANT2", "RX_A" };

        public Slice ActiveSlice { get { lock (SliceList) return SliceList.FirstOrDefault(s => s.Active); } }
        public Slice TransmitSlice { get { lock (SliceList) return SliceList.FirstOrDefault(s => s.IsTransmitSlice); } }
        public int SlicesRemaining { get { lock (SliceList) return MaxSlices - SliceList.Count; } }
        public int PanadaptersRemaining { get { lock (PanadapterList) return MaxPanadapters - PanadapterList.Count; } }
        public Amplifier ActiveAmplifier { get => Get<Amplifier>(); private set => Set(value); }
        public uint TXClientHandle => TransmitSlice?.ClientHandle ?? 0;

        public string BoundClientID { get => Get<string>(); set { if (Set(value)) LoadTxBandSettings(); } }
        public string ProfileGlobalSelection { get => Get<string>(); set => Set(value); }
        public string ProfileTXSelection { get => Get<string>(); set => Set(value); }
        public string ProfileMICSelection { get => Get<string>(); set => Set(value); }
        public string MicInput { get => Get<string>(); set => Set(value); }

        // Transmit state: MOX and TX tune key the stand-in; nothing goes on air.
        public bool MoxRadio { get => Get<bool>(); set { if (Set(value)) TransmitChanged(); } }
        public bool TXTune { get => Get<bool>(); private set { if (Set(value)) TransmitChanged(); } }
        public bool Mox { get => Get<bool>(); private set => Set(value); }
        public InterlockState InterlockState { get => Get<InterlockState>(); private set => Set(value); }
        public PTTSource PTTSource { get; }
        public ATUTuneStatus ATUTuneStatus { get => Get<ATUTuneStatus>(); private set => Set(value); }
        public bool ATUEnabled { get => Get<bool>(); private set => Set(value); }
        public bool DiversityIsAllowed { get; } = true;
        public bool TxMonAvailable { get; } = true;
        public bool CWL_Enabled { get; }

        public int RFPower { get => Get<int>(); set => Set(value); }
        public int TunePower { get => Get<int>(); set => Set(value); }
        public int AMCarrierLevel { get => Get<int>(); set => Set(value); }
        public int MicLevel { get => Get<int>(); set => Set(value); }
        public int CompanderLevel { get => Get<int>(); set => Set(value); }
        public int LineoutGain { get => Get<int>(); set => Set(value); }
        public int HeadphoneGain { get => Get<int>(); set => Set(value); }
        public int TXCWMonitorGain { get => Get<int>(); set => Set(value); }
        public int TXCWMonitorPan { get => Get<int>(); set => Set(value); }
        public int TXSBMonitorGain { get => Get<int>(); set => Set(value); }
        public int TXSBMonitorPan { get => Get<int>(); set => Set(value); }
        public int SimpleVOXLevel { get => Get<int>(); set => Set(value); }
        public int SimpleVOXDelay { get => Get<int>(); set => Set(value); }
        public int CWPitch { get => Get<int>(); set => Set(value); }
        public int CWSpeed { get => Get<int>(); set => Set(value); }
        public int CWDelay { get => Get<int>(); set => Set(value); }
        public int TXFilterLow { get => Get<int>(); set => Set(value); }
        public int TXFilterHigh { get => Get<int>(); set => Set(value); }
        public int FilterSharpnessVoice { get => Get<int>(); set => Set(value); }
        public int FilterSharpnessCW { get => Get<int>(); set => Set(value); }
        public int FilterSharpnessDigital { get => Get<int>(); set => Set(value); }
        public bool FilterSharpnessVoiceAuto { get => Get<bool>(); set => Set(value); }
        public bool FilterSharpnessCWAuto { get => Get<bool>(); set => Set(value); }
        public bool FilterSharpnessDigitalAuto { get => Get<bool>(); set => Set(value); }
        public uint SpeechProcessorLevel { get => Get<uint>(); set => Set(value); }
        public bool SpeechProcessorEnable { get => Get<bool>(); set => Set(value); }
        public bool SimpleVOXEnable { get => Get<bool>(); set => Set(value); }
        public bool MicBoost { get => Get<bool>(); set => Set(value); }
        public bool MicBias { get => Get<bool>(); set => Set(value); }
        public bool MetInRX { get => Get<bool>(); set => Set(value); }
        public bool LineoutMute { get => Get<bool>(); set => Set(value); }
        public bool HeadphoneMute { get => Get<bool>(); set => Set(value); }
        public bool CompanderOn { get => Get<bool>(); set => Set(value); }
        public bool CWSwapPaddles { get => Get<bool>(); set => Set(value); }
        public bool CWSidetone { get => Get<bool>(); set => Set(value); }
        public bool CWIambicModeA { get => Get<bool>(); set => Set(value); }
        public bool CWIambicModeB { get => Get<bool>(); set => Set(value); }
        public bool CWBreakIn { get => Get<bool>(); set => Set(value); }
        public bool BinauralRX { get => Get<bool>(); set => Set(value); }
        public bool TXMonitor { get => Get<bool>(); set => Set(value); }
        public bool ACCOn { get => Get<bool>(); set => Set(value); }
        public bool ATUMemoriesEnabled { get => Get<bool>(); set => Set(value); }
        public bool DAXOn { get => Get<bool>(); set => Set(value); }
        public bool FullDuplexEnabled { get => Get<bool>(); set => Set(value); }
        public bool TXInhibit { get => Get<bool>(); set => Set(value); }
        public bool StartOffsetEnabled { get => Get<bool>(); set => Set(value); }

        // Connecting gives one GUI client station with a panadapter and slice A; the amplifier
        // attached to the radio shows up too.
        public bool Connect()
        {
            if (Connected)
                return true;
            Connected = true;
            flexlibLog?.TraceEvent(TraceEventType.Information, 0, "Connected to " + Nickname);
            var client = new GUIClient(nextClientHandle++, Guid.NewGuid().ToString().ToUpperInvariant(), Environment.MachineName);
            lock (GuiClients)
                GuiClients.Add(client);
            GUIClientAdded?.Invoke(client);
            RequestPanafall();
            lock (AmplifierList)
                AmplifierList.Add(amplifier);
            ActiveAmplifier = amplifier;
            AmplifierAdded?.Invoke(amplifier);
            return true;
        }

        public void Disconnect()
        {
            if (!Connected)
                return;
            DisconnectAllGuiClients();
            lock (AmplifierList)
                AmplifierList.Remove(amplifier);
            ActiveAmplifier = null;
            AmplifierRemoved?.Invoke(amplifier);
            MoxRadio = false;
            TXTune = false;
            Connected = false;
            flexlibLog?.TraceEvent(TraceEventType.Information, 0, "Disconnected from " + Nickname);
        }

        /// <summary>
        /// Only disconnects in this stub; the real library asks the radio itself to restart.
        /// </summary>
        public void RebootRadio()
        {
            Disconnect();
        }

        // The handle comes as text, e.g. "0x10000001".
        public void DisconnectClientByHandle(string handle)
        {
            string hex = handle?.Trim() ?? string.Empty;
            if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                hex = hex.Substring(2);
            if (uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
            {
                GUIClient client = FindGUIClientByClientHandle(value);
                if (client != null)
                    RemoveClient(client);
            }
        }

        public void DisconnectAllGuiClients()
        {
            GUIClient[] clients;
            lock (GuiClients)
                clients = GuiClients.ToArray();
            foreach (GUIClient client in clients)
                RemoveClient(client);
        }

        private void RemoveClient(GUIClient client)
        {
            foreach (Panadapter pan in Snapshot(PanadapterList).Where(p => p.ClientHandle == client.ClientHandle))
                pan.Close();
            foreach (Slice slice in Snapshot(SliceList).Where(s => s.ClientHandle == client.ClientHandle))
                slice.Close();
            lock (GuiClients)
                GuiClients.Remove(client);
            GUIClientRemoved?.Invoke(client);
        }

        public GUIClient FindGUIClientByClientID(string id)
        {
            lock (GuiClients)
                return GuiClients.FirstOrDefault(c => c.ClientID == id);
        }

        public GUIClient FindGUIClientByClientHandle(uint handle)
        {
            lock (GuiClients)
                return GuiClients.FirstOrDefault(c => c.ClientHandle == handle);
        }

        public Slice FindSliceByIndex(int index)
        {
            lock (SliceList)
                return SliceList.FirstOrDefault(s => s.Index == index);
        }

        public Slice FindSliceByLetter(string letter, uint clientHandle)
        {
            lock (SliceList)
                return SliceList.FirstOrDefault(s => s.Letter == letter && s.ClientHandle == clientHandle);
        }

        // Counts the client's slices (the project passes no list to fill).
        public int FindSlicesByClientHandle(uint clientHandle, List<Slice> slices)
        {
            return Snapshot(SliceList).Count(s => s.ClientHandle == clientHandle);
        }

        /// <summary>
        /// Only AT_ON is known in this stub and any other name gives null, whereas the real radio
        /// offers every meter it reports.
        /// </summary>
        public Meter FindMeterByName(string name)
        {
            return name == atuMeter.Name ? atuMeter : null;
        }

        public Equalizer FindEqualizerByEQSelect(EqualizerSelect select)
        {
            return equalizers.First(e => e.EQ_select == select);
        }

        public CWX GetCWX()
        {
            return cwx;
        }

        public void TXTuneSet(bool tune)
        {
            TXTune = tune;
        }

        private void TransmitChanged()
        {
            Mox = MoxRadio || TXTune;
            InterlockState = Mox ? InterlockState.Transmitting : InterlockState.Ready;
            float forward = Mox ? (TXTune ? TunePower : RFPower) : 0f;
            // Volts and PA temperature are fixed values here and, like the other readings, are
            // sent only when transmit state changes, while the real radio streams measured values
            // continuously.
            VoltsDataReady?.Invoke(13.8f);
            PATempDataReady?.Invoke(30f);
            ForwardPowerDataReady?.Invoke(forward);
            ReflectedPowerDataReady?.Invoke(0f);
            SWRDataReady?.Invoke(Mox ? 1f : 0f);
            ActiveAmplifier?.Report(forward, Mox);
        }

        // The tune runs for a second; the AT_ON meter reports the seconds so far.
        public void ATUTuneStart()
        {
            ATUTuneStatus = ATUTuneStatus.InProgress;
            Task.Run(async () =>
            {
                for (int i = 1; i <= 4; i++)
                {
                    await Task.Delay(250);
                    atuMeter.Report(i * 0.25f);
                }
                ATUEnabled = true;
                ATUTuneStatus = ATUTuneStatus.Successful;
            });
        }

        public void ATUTuneBypass()
        {
            ATUEnabled = false;
            ATUTuneStatus = ATUTuneStatus.ManualBypass;
        }

        // The stand-in keeps no tuner memories, so there is nothing to clear.
        public void ATUClearMemories()
        {
        }

        public void RequestPanafall()
        {
            GUIClient client = SliceOwner();
            if (client == null)
                return;
            Panadapter pan;
            lock (PanadapterList)
            {
                if (PanadapterList.Count >= MaxPanadapters)
                    return;
                pan = new Panadapter(this, nextStreamID++, client.ClientHandle);
                PanadapterList.Add(pan);
            }
            OnPropertyChanged(nameof(PanadapterList));
            PanadapterAdded?.Invoke(pan);
            AddSlice(pan, 0, null, null, null);
        }

        // The last argument is always false at the project's call site; the stand-in ignores it.
        public Slice RequestSliceBlocking(Panadapter pan, double freq, string mode, string ant, bool unused)
        {
            return AddSlice(pan, freq, mode, ant, null);
        }

        public Slice RequestCloneSliceBlocking(Slice slice)
        {
            return AddSlice(slice.Panadapter, slice.Freq, slice.DemodMode, slice.RXAnt, slice);
        }

        // New slices belong to the bound GUI client, or else to the first one.
        private GUIClient SliceOwner()
        {
            lock (GuiClients)
                return GuiClients.FirstOrDefault(c => c.ClientID == BoundClientID) ?? GuiClients.FirstOrDefault();
        }

        private Slice AddSlice(Panadapter pan, double freq, string mode, string ant, Slice source)
        {
            GUIClient client = SliceOwner();
            if (client == null)
                return null;
            Slice slice;
            lock (SliceList)
            {
                if (SliceList.Count >= MaxSlices)
                    return null;
                int index = Enumerable.Range(0, MaxSlices).First(i => SliceList.All(s => s.Index != i));
                string letter = Enumerable.Range(0, MaxSlices).Select(i => ((char)('A' + i)).ToString())
                    .First(l => !SliceList.Any(s => s.ClientHandle == client.ClientHandle && s.Letter == l));
                slice = new Slice(this, pan, index, letter, client.ClientHandle,
                    freq > 0 ? freq : pan?.CenterFreq ?? 14.1,
                    string.IsNullOrEmpty(mode) ? "USB" : mode,
                    string.IsNullOrEmpty(ant) ? "ANT1" : ant, source);
                SliceList.Add(slice);
            }
            if (ActiveSlice == null)
                slice.Active = true;
            if (TransmitSlice == null)
                slice.IsTransmitSlice = true;
            OnPropertyChanged(nameof(SliceList));
            SliceAdded?.Invoke(slice);
            return slice;
        }

        internal void RemoveSlice(Slice slice)
        {
            lock (SliceList)
                if (!SliceList.Remove(slice))
                    return;
            OnPropertyChanged(nameof(SliceList));
            SliceRemoved?.Invoke(slice);
        }

        internal void RemovePanadapter(Panadapter pan)
        {
            foreach (Slice slice in Snapshot(SliceList).Where(s => s.Panadapter == pan))
                slice.Close();
            lock (PanadapterList)
                if (!PanadapterList.Remove(pan))
                    return;
            OnPropertyChanged(nameof(PanadapterList));
            PanadapterRemoved?.Invoke(pan);
        }

        // Only one slice is active and only one transmits.
        internal void SliceFlagSet(Slice slice, bool value, string flag)
        {
            foreach (Slice other in value ? Snapshot(SliceList).Where(s => s != slice) : Enumerable.Empty<Slice>())
            {
                if (flag == nameof(ActiveSlice))
                    other.Active = false;
                else
                    other.IsTransmitSlice = false;
            }
            OnPropertyChanged(flag);
        }

        /// <summary>
        /// The frequency and panadapter arguments are ignored in this stub, so the notch has no
        /// position; the real library asks the radio for a notch at that frequency.
        /// </summary>
        public void RequestTNF(double freq, uint panStreamID)
        {
            lock (TNFList)
                TNFList.Add(new TNF(this, nextTnfID++));
            OnPropertyChanged(nameof(TNFList));
        }

        internal void RemoveTNF(TNF tnf)
        {
            lock (TNFList)
                if (!TNFList.Remove(tnf))
                    return;
            OnPropertyChanged(nameof(TNFList));
        }

        public void RequestSpot(Spot spot)
        {
            lock (spotLock)
            {
                spot.Attach(this, nextSpotIndex++);
                SpotsList = SpotsList.Add(spot);
            }
        }

        internal void RemoveSpot(Spot spot)
        {
            lock (spotLock)
                SpotsList = SpotsList.Remove(spot);
        }

        public void ClearAllSpots()
        {
            lock (spotLock)
                SpotsList = ImmutableList<Spot>.Empty;
        }

        // Stores the active slice's settings as a new memory.
        public void RequestMemory()
        {
            Slice slice = ActiveSlice ?? Snapshot(SliceList).FirstOrDefault();
            string owner = slice == null ? string.Empty : FindGUIClientByClientHandle(slice.ClientHandle)?.Station;
            Memory memory;
            lock (MemoryList)
            {
                memory = new Memory(this, MemoryList.Count == 0 ? 0 : MemoryList.Max(m => m.Index) + 1, slice, owner);
                MemoryList.Add(memory);
            }
            OnPropertyChanged(nameof(MemoryList));
            MemoryAdded?.Invoke(memory);
        }

        internal void RemoveMemory(Memory memory)
        {
            lock (MemoryList)
                if (!MemoryList.Remove(memory))
                    return;
            OnPropertyChanged(nameof(MemoryList));
        }

        public void SaveGlobalProfile(string name)
        {
            AddProfile(ProfileGlobalList, name, nameof(ProfileGlobalList));
            ProfileGlobalSelection = name;
        }

        public void CreateTXProfile(string name)
        {
            AddProfile(ProfileTXList, name, nameof(ProfileTXList));
            ProfileTXSelection = name;
        }

        public void CreateMICProfile(string name)
        {
            AddProfile(ProfileMICList, name, nameof(ProfileMICList));
            ProfileMICSelection = name;
        }

        public void DeleteGlobalProfile(string name)
        {
            RemoveProfile(ProfileGlobalList, name, nameof(ProfileGlobalList));
        }

        public void DeleteTXProfile(string name)
        {
            RemoveProfile(ProfileTXList, name, nameof(ProfileTXList));
        }

        public void DeleteMICProfile(string name)
        {
            RemoveProfile(ProfileMICList, name, nameof(ProfileMICList));
        }

        private void AddProfile(List<string> list, string name, string listName)
        {
            lock (list)
            {
                if (list.Contains(name))
                    return;
                list.Add(name);
            }
            OnPropertyChanged(listName);
        }

        private void RemoveProfile(List<string> list, string name, string listName)
        {
            lock (list)
                if (!list.Remove(name))
                    return;
            OnPropertyChanged(listName);
        }

        // The TX band settings belong to the bound client: binding a client loads them anew.
        private void LoadTxBandSettings()
        {
            TxBandSettings[] removed, added;
            lock (TxBandSettingsList)
            {
                removed = TxBandSettingsList.ToArray();
                added = string.IsNullOrEmpty(BoundClientID) ? new TxBandSettings[0]
                    : TxBands.Select((band, i) => new TxBandSettings(i, band)).ToArray();
                TxBandSettingsList.Clear();
                TxBandSettingsList.AddRange(added);
            }
            foreach (TxBandSettings settings in removed)
                TxBandSettingsRemoved?.Invoke(settings);
            foreach (TxBandSettings settings in added)
                TxBandSettingsAdded?.Invoke(settings);
        }

        private static T[] Snapshot<T>(List<T> list)
        {
            lock (list)
                return list.ToArray();
        }
    }
}
