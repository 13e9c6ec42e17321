/*
 * Holds the editable receive settings for one radio slice view on top of the inherited band,
 * frequency and mode state. It fills the pick lists (AGC modes, antennas, modes, tone rows and
 * tone modes) and keeps the receive filter, its nine preset buttons and its display text in step.
 * LoadFromRadio must run first, because it builds the preset tables through FilterInit before
 * naming the buttons with LoadFilterNames. Filter edits made through this class then reach
 * SetFilterBounds, either directly or via FilterLow2, FilterHigh2 and ApplyPresetFilter.
 * SetFilterBounds clamps the edges for the current Mode, refreshes the text through SetStrings and
 * rematches the preset with UpdatePresetIndex. Mode2, RefreshFilterState and the next and previous
 * preset methods reuse the same chain.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

using Flex.Smoothlake.FlexLib;
using FRStack;

/// <summary>
/// Mode, the filter edges, the RTTY and digital offsets, the AGC fields, Copy and OnPropertyChanged
/// are not declared here and come from the BandFreqMode base. The nested classes are the row types
/// for the preset tables and the pick lists.
/// </summary>
public sealed class RadioFilterViewModel : FRStack.Model.BandFreqMode
{
    /// <summary>
    /// Backing stores for the pick lists. LoadFromRadio clears and refills them in place, so
    /// bindings to the collections see the new items without the properties being reassigned.
    /// </summary>
    private ObservableCollection<FmToneModeItem> _FMToneModeList = new ObservableCollection<FmToneModeItem>();
    private ObservableCollection<ToneFrequencyRow> _FMToneValueList = new ObservableCollection<ToneFrequencyRow>();

    private ObservableCollection<string> _modeList = new ObservableCollection<string>();
    private ObservableCollection<AgcModeItem> _AGCModeList = new ObservableCollection<AgcModeItem>();
    private ObservableCollection<AntennaItem> _rxAntennaList = new ObservableCollection<AntennaItem>();
    private ObservableCollection<AntennaItem> _txAntennaList = new ObservableCollection<AntennaItem>();
    private int _RadioCWPitch;
    private bool _RadioCWL_Enabled;
    /// <summary>
    /// Fixed ten-entry list exposed through DAXList, with an empty first entry. This class never
    /// reassigns it.
    /// </summary>
    private string[] _DAXList = {String.Empty,
                                 "Slice A",
                                 "Slice B",
                                 "Slice C",
                                 "Slice D",
                                 "Slice E",
                                 "Slice F",
                                 "Slice G",
                                 "Slice H",
                                 "Reduced BW 0"};

    /// <summary>
    /// Sets the CW pitch and CWL defaults, then copies the given mode state through the inherited
    /// Copy. The preset tables stay null until LoadFromRadio runs FilterInit.
    /// </summary>
    public RadioFilterViewModel(FRStack.Model.BandFreqMode freqMode)
    {
        RadioCWPitch = 600;
        RadioCWL_Enabled = false;

        this.Copy(freqMode);
    }

    /// <summary>
    /// Sets the same defaults without copying. Filter work on this instance also needs
    /// LoadFromRadio first, because the preset tables are still null.
    /// </summary>
    public RadioFilterViewModel()
    {
        RadioCWPitch = 600;
        RadioCWL_Enabled = false;
    }

    /// <summary>
    /// Rebuilds all pick lists and the preset tables for the given radio and slice, either of which
    /// may be null. Each list is cleared before it is refilled, so calling this again replaces the
    /// items rather than appending to them. It ends by naming the preset buttons for the current
    /// Mode, which needs the tables built by FilterInit, so that call must stay ahead of
    /// LoadFilterNames.
    /// </summary>
    public void LoadFromRadio(Radio radio, Slice slice)
    {
        // With no radio, the pitch and CWL flag keep their current values, which are 600 Hz and
        // off from either constructor unless something changed them since.
        if (radio != null)
        {
            RadioCWPitch = radio.CWPitch;
            RadioCWL_Enabled = radio.CWL_Enabled;
        }

        // Only an all-zero pair counts as unset, so a mark of 2125 with a shift of 0 is kept as it
        // is. These values feed the LSB clamping and presets, where the defaults give a center of
        // 2125 - 170 / 2 = 2040.
        if (RTTYMark == 0 && RTTYShift == 0)
        {
            RTTYMark = 2125;
            RTTYShift = 170;
        }

        // Builds fresh preset tables on every call, replacing any earlier arrays.
        FilterInit();

        // Each FlexLib enum value is paired with a display label, so the shown text can differ
        // from the enum name, for example Normal for Medium.
        AGCModeList.Clear();
        AGCModeList.Add(new AgcModeItem(Flex.Smoothlake.FlexLib.AGCMode.Fast, "Fast"));
        AGCModeList.Add(new AgcModeItem(Flex.Smoothlake.FlexLib.AGCMode.Medium, "Normal"));
        AGCModeList.Add(new AgcModeItem(Flex.Smoothlake.FlexLib.AGCMode.Slow, "Slow"));
        AGCModeList.Add(new AgcModeItem(Flex.Smoothlake.FlexLib.AGCMode.Off, "OFF"));

        TXAntennaList.Clear();

        if (slice != null)
        {
            // The slice's own names are kept as the radio name, and only the label swaps
            // underscores for spaces, so RX_A is shown as RX A.
            foreach (string str in slice.TXAntList)
            {
                var ant = new AntennaItem(str, str.Replace('_', ' '));

                TXAntennaList.Add(ant);
            }
        }
        else
        {
            // Fallback used when no slice is given. Here the radio name and the label are the same
            // text, underscores included.
            TXAntennaList.Add(new AntennaItem("ANT1", "ANT1"));
            TXAntennaList.Add(new AntennaItem("ANT2", "ANT2"));
            TXAntennaList.Add(new AntennaItem("ANT3", "ANT3"));
            TXAntennaList.Add(new AntennaItem("XVTR", "XVTR"));
            TXAntennaList.Add(new AntennaItem("NONE", "NONE"));
        }

        RXAntennaList.Clear();

        if (slice != null)
        {
            foreach (string str in slice.RXAntList)
            {
                var ant = new AntennaItem(str, str.Replace('_', ' '));

                RXAntennaList.Add(ant);
            }
        }
        else
        {
            RXAntennaList.Add(new AntennaItem("ANT1", "ANT1"));
            RXAntennaList.Add(new AntennaItem("ANT2", "ANT2"));
            RXAntennaList.Add(new AntennaItem("RX_A", "RX_A"));
            RXAntennaList.Add(new AntennaItem("XVIRT", "XVIRT"));
            RXAntennaList.Add(new AntennaItem("ANT3", "ANT3"));
            RXAntennaList.Add(new AntennaItem("XVTR", "XVTR"));
            RXAntennaList.Add(new AntennaItem("NONE", "NONE"));
        }

        // The filter switches compare Mode by exact, case-sensitive text, so a mode name that
        // matches none of their cases takes their default branch.
        ModeList.Clear();

        if (slice != null)
        {
            foreach (string str in slice.ModeList)
            {
                ModeList.Add(str);
            }
        }
        else
        {
            ModeList.Add("FM S");
            ModeList.Add("FM N");
            ModeList.Add("FM FDV");
            ModeList.Add("FM SDV");
            ModeList.Add("AM");
            ModeList.Add("SAM");
            ModeList.Add("CW");
            ModeList.Add("CWL");
            ModeList.Add("CWU");
            ModeList.Add("SSB");
            ModeList.Add("LSB");
            ModeList.Add("USB");
            ModeList.Add("DRM");
        }

        // Each row gives three columns as text, and the row constructor builds its display Name
        // from them once. Rows appear in the order they are added here, not sorted.
        FMToneValueList.Clear();
        FMToneValueList.Add(new ToneFrequencyRow("67.0", "G1", "0.3"));
        FMToneValueList.Add(new ToneFrequencyRow(String.Empty, "141.3", "1.2"));
        FMToneValueList.Add(new ToneFrequencyRow("82.5", "H3", "1.8"));
        FMToneValueList.Add(new ToneFrequencyRow("85.4", "OPEN", "2.0"));
        FMToneValueList.Add(new ToneFrequencyRow("88.5", "OPEN_L", "2.2"));
        FMToneValueList.Add(new ToneFrequencyRow("91.5", "OPEN_2", "2.5"));
        FMToneValueList.Add(new ToneFrequencyRow("94.8", "OPEN_2L", "2.8"));
        FMToneValueList.Add(new ToneFrequencyRow("97.4", "J3", "3.1"));
        FMToneValueList.Add(new ToneFrequencyRow("100", "OPEN_3", "3.5"));
        FMToneValueList.Add(new ToneFrequencyRow("103.5", "OPEN_3L", "3.8"));
        FMToneValueList.Add(new ToneFrequencyRow("107.2", "K3", "4.2"));
        FMToneValueList.Add(new ToneFrequencyRow("110.9", "OPEN_4", "4.6"));
        FMToneValueList.Add(new ToneFrequencyRow("114.8", "OPEN_4L", "5.0"));
        FMToneValueList.Add(new ToneFrequencyRow("118.8", "OPEN_5", "5.5"));
        FMToneValueList.Add(new ToneFrequencyRow("123.0", "N4", "6.0"));
        FMToneValueList.Add(new ToneFrequencyRow("127.3", "OPEN_6", "6.5"));
        FMToneValueList.Add(new ToneFrequencyRow("131.8", "OPEN_7", "7.1"));
        FMToneValueList.Add(new ToneFrequencyRow("136.5", "OPEN_8", "7.7"));
        FMToneValueList.Add(new ToneFrequencyRow("146.2", "OPEN_9", "8.5"));
        FMToneValueList.Add(new ToneFrequencyRow("151.4", "O4", "9.1"));
        FMToneValueList.Add(new ToneFrequencyRow("156.7", "OPEN_SPARE", "10.0"));
        FMToneValueList.Add(new ToneFrequencyRow("162.2", "P4", "10.9"));
        FMToneValueList.Add(new ToneFrequencyRow("167.9", "P5", "11.8"));
        FMToneValueList.Add(new ToneFrequencyRow("173.8", "OPEN_10", "12.9"));
        FMToneValueList.Add(new ToneFrequencyRow("179.9", String.Empty, "14.0"));
        FMToneValueList.Add(new ToneFrequencyRow("186.2", "Q5", "15.5"));
        FMToneValueList.Add(new ToneFrequencyRow("192.8", "OPEN_12", "17.0"));
        FMToneValueList.Add(new ToneFrequencyRow("203.5", "R5", "18.8"));
        FMToneValueList.Add(new ToneFrequencyRow("210.7", "OPEN_13", "20.7"));
        FMToneValueList.Add(new ToneFrequencyRow("218.1", "OPEN_14", "22.7"));
        FMToneValueList.Add(new ToneFrequencyRow("225.7", "OPEN_15", "25.0"));
        FMToneValueList.Add(new ToneFrequencyRow("233.6", "S5", "28.0"));
        FMToneValueList.Add(new ToneFrequencyRow("241.8", "OPEN_16", "30.5"));
        FMToneValueList.Add(new ToneFrequencyRow(String.Empty, String.Empty, "33.5"));
        FMToneValueList.Add(new ToneFrequencyRow(String.Empty, "159.8", "10.3"));
        FMToneValueList.Add(new ToneFrequencyRow(String.Empty, String.Empty, "11.0"));
        FMToneValueList.Add(new ToneFrequencyRow(String.Empty, String.Empty, "11.7"));
        FMToneValueList.Add(new ToneFrequencyRow(String.Empty, "OPEN_X2", "12.4"));
        FMToneValueList.Add(new ToneFrequencyRow(String.Empty, String.Empty, "13.2"));
        FMToneValueList.Add(new ToneFrequencyRow(String.Empty, String.Empty, "14.1"));
        FMToneValueList.Add(new ToneFrequencyRow(String.Empty, "T5", "15.0"));
        FMToneValueList.Add(new ToneFrequencyRow(String.Empty, String.Empty, "16.0"));
        FMToneValueList.Add(new ToneFrequencyRow(String.Empty, String.Empty, "17.2"));
        FMToneValueList.Add(new ToneFrequencyRow(String.Empty, String.Empty, "18.5"));
        FMToneValueList.Add(new ToneFrequencyRow(String.Empty, String.Empty, "20.0"));
        FMToneValueList.Add(new ToneFrequencyRow(String.Empty, String.Empty, "22.0"));
        FMToneValueList.Add(new ToneFrequencyRow(String.Empty, String.Empty, "24.5"));
        FMToneValueList.Add(new ToneFrequencyRow(String.Empty, String.Empty, "27.5"));
        FMToneValueList.Add(new ToneFrequencyRow("254.1", "OPEN_18", "36.5"));
        FMToneValueList.Add(new ToneFrequencyRow("257.5", "OPEN_19", "39.5"));
        FMToneValueList.Add(new ToneFrequencyRow("261.0", "OPEN_20", "42.5"));
        FMToneValueList.Add(new ToneFrequencyRow("264.5", "OPEN_21", "45.5"));
        FMToneValueList.Add(new ToneFrequencyRow("268.0", "OPEN_22", "48.5"));
        FMToneValueList.Add(new ToneFrequencyRow("271.5", "OPEN_23", "51.5"));
        FMToneValueList.Add(new ToneFrequencyRow("275.0", "OPEN_24", "54.5"));

        // Clears through the backing field and adds through the property. Both refer to the same
        // collection unless FMToneModeList was assigned a different instance.
        _FMToneModeList.Clear();

        // Lists every FMToneMode value in enum order, each labeled with its name with underscores
        // turned into spaces.
        foreach (FMToneMode mode in Enum.GetValues(typeof(FMToneMode)).Cast<FMToneMode>())
        {
            FMToneModeList.Add(new FmToneModeItem(mode.ToString().Replace('_', ' '), mode));
        }

        // Passes the inherited Mode, so the nine button captions match the current mode right
        // after loading.
        LoadFilterNames(Mode);
    }

    /// <summary>
    /// Replacing the collection raises a notification only when a different instance is assigned.
    /// ModeList, AGCModeList and the antenna lists below raise one on every assignment, even of the
    /// same instance.
    /// </summary>
    public ObservableCollection<FmToneModeItem> FMToneModeList
    {
        get { return _FMToneModeList; }
        set
        {
            if (_FMToneModeList != value)
            {
                _FMToneModeList = value;
                OnPropertyChanged("FMToneModeList");
            }
        }
    }

    public ObservableCollection<ToneFrequencyRow> FMToneValueList
    {
        get { return _FMToneValueList; }
        set
        {
            if (_FMToneValueList != value)
            {
                _FMToneValueList = value;
                OnPropertyChanged("FMToneValueList");
            }
        }
    }

    public ObservableCollection<string> ModeList
    {
        get { return _modeList; }
        set
        {
            _modeList = value;
            OnPropertyChanged("ModeList");
        }
    }

    public ObservableCollection<AgcModeItem> AGCModeList
    {
        get { return _AGCModeList; }
        set
        {
            _AGCModeList = value;
            OnPropertyChanged("AGCModeList");
        }
    }

    
    /// <summary>
    /// A single slider value backed by two inherited fields. It uses AGCOffLevel while the
    /// inherited AGCMode text is OFF in any letter case, and AGCThreshold otherwise. Changing
    /// AGCMode therefore changes which stored value this returns, without any write here.
    /// </summary>
    public int AGCLevel
    {
        get
        {
            if (AGCMode.ToUpper() == "OFF")
                return AGCOffLevel;
            return AGCThreshold;
        }

        set
        {
            // The notification is raised even when the value is unchanged, so a binding rereads
            // AGCLevel after every set.
            if (AGCMode.ToUpper() == "OFF")
            {
                if  (value != AGCOffLevel)
                    AGCOffLevel = value;
                OnPropertyChanged("AGCLevel");
            }
            else
            {
                if (value != AGCThreshold)
                    AGCThreshold = value;
                OnPropertyChanged("AGCLevel");
            }
        }
    }

    public ObservableCollection<AntennaItem> RXAntennaList
    {
        get { return _rxAntennaList; }
        set
        {
            _rxAntennaList = value;
            OnPropertyChanged("RXAntennaList");
        }
    }

    public ObservableCollection<AntennaItem> TXAntennaList
    {
        get { return _txAntennaList; }
        set
        {
            _txAntennaList = value;
            OnPropertyChanged("TXAntennaList");
        }
    }

    /// <summary>
    /// Clamps a requested low and high edge for the current Mode, stores them in FilterLow and
    /// FilterHigh, then refreshes the text and the preset match. Each clamping branch limits the
    /// low edge first, then the high edge, then enforces a width of at least 50 Hz. For example, in
    /// the default branch a request of -500..30 becomes 0..50.
    /// </summary>
    public void SetFilterBounds(int MinF, int MaxF)
    {
        // CWL and CWU skip clamping entirely, so any pair is stored as given, even one with the
        // low edge above the high edge.
        if (Mode != "CWL" && Mode != "CWU")
        {
            switch (Mode)
            {
                // Limits here are on the negative side: the low edge is no lower than -12000 and
                // the high edge no higher than 0. In this branch the width rule moves the low edge
                // down instead, so -20..0 becomes -50..0.
                case "FM S":
                case "AM":
                    if (MinF < -12000)
                        MinF = -12000;
                    if (MaxF > 0)
                        MaxF = 0;

                    if (MaxF - MinF < 50)
                        MinF = MaxF - 50;
                    break;
                // The limits follow the inherited RTTYMark. With the 2125 default, the low edge
                // stops at -9875 and the high edge at 2125.
                case "LSB":
                    if (MinF < -12000 + RTTYMark)
                        MinF = -12000 + RTTYMark;
                    if (MaxF > RTTYMark)
                        MaxF = RTTYMark;

                    if (MaxF - MinF < 50)
                        MaxF = MinF + 50;
                    break;
                // The limits follow the CW pitch. At 600 Hz the allowed window is -12600 to 11400.
                case "FM SDV":
                    if (MinF < -12000 - RadioCWPitch)
                        MinF = -12000 - RadioCWPitch;
                    if (MaxF > 12000 - RadioCWPitch)
                        MaxF = 12000 - RadioCWPitch;

                    if (MaxF - MinF < 50)
                        MaxF = MinF + 50;
                    break;
                // These modes get symmetric limits of plus or minus 12000 Hz.
                case "FM":
                case "CW":
                case "FM FDV":
                case "SSB":
                case "DRM":
                    if (MinF < -12000)
                        MinF = -12000;
                    if (MaxF > 12000)
                        MaxF = 12000;

                    if (MaxF - MinF < 50)
                        MaxF = MinF + 50;
                    break;
                // Any other mode text, including a null Mode, gets limits of 0 to 12000 Hz.
                default:
                    if (MinF < 0)
                        MinF = 0;
                    if (MaxF > 12000)
                        MaxF = 12000;

                    if (MaxF - MinF < 50)
                        MaxF = MinF + 50;
                    break;
            }
        }

        // The values are stored even when they are unchanged, and the steps after this read them
        // back.
        this.FilterLow = MinF;
        this.FilterHigh = MaxF;

        // SetStrings and UpdatePresetIndex both read FilterLow and FilterHigh, so they must follow
        // the assignments above. The Filter and Mode notifications go out on every call, including
        // a call that changed nothing.
        SetStrings();
        UpdatePresetIndex();

        OnPropertyChanged("Filter");
        OnPropertyChanged("Mode");
    }

    /// <summary>
    /// Preset tables, one per group of modes, built by FilterInit. The button index 0..8 is used
    /// directly as the array index, so each table must hold nine entries in button order.
    /// </summary>
    private FilterPreset[] rxFilterAll;
    private FilterPreset[] rxFilterLSB;
    private FilterPreset[] rxFilterUSB;
    private FilterPreset[] rxFilterCW;
    private FilterPreset[] rxFilterAM;
    private FilterPreset[] rxFilterDigU;
    private FilterPreset[] rxFilterDigL;
    private FilterPreset[] rxFilterRTTY;
    private FilterPreset[] rxFilterSpec;

    /// <summary>
    /// Each preset gives a caption followed by low and high edges in Hz. Captions are only shown on
    /// the buttons, while UpdatePresetIndex matches on the numbers alone.
    /// </summary>
    private void FilterInit()
    {
        rxFilterAll = new FilterPreset[]{ new FilterPreset("3.0k", -2800, 2800),
                                          new FilterPreset("6.0k", -3000, 3000),
                                          new FilterPreset("4.0k", -4000, 4000),
                                          new FilterPreset("5.0k", -5000, 5000),
                                          new FilterPreset("6.0k", -6000, 6000),
                                          new FilterPreset("7.0k", -7000, 7000),
                                          new FilterPreset("8.0k", -8000, 8000),
                                          new FilterPreset("9.0k", -9000, 9000),
                                          new FilterPreset("10k", -10000, 10000) };
        rxFilterLSB = new FilterPreset[]{ new FilterPreset("1.8k", -1700, -100),
                                          new FilterPreset("1.8k", -1900, -100),
                                          new FilterPreset("2.1k", -2200, -100),
                                          new FilterPreset("2.4k", -2500, -100),
                                          new FilterPreset("2.7k", -2800, -100),
                                          new FilterPreset("3.0k", -3000, -100),
                                          new FilterPreset("3.3k", -3400, -100),
                                          new FilterPreset("4.0k", -4100, -100),
                                          new FilterPreset("6.0k", -6100, -100) };
        rxFilterUSB = new FilterPreset[]{ new FilterPreset("1.8k", 100, 1700),
                                          new FilterPreset("1.8k", 100, 1900),
                                          new FilterPreset("2.1k", 100, 2200),
                                          new FilterPreset("2.4k", 100, 2500),
                                          new FilterPreset("2.7k", 100, 2800),
                                          new FilterPreset("3.0k", 100, 3000),
                                          new FilterPreset("3.3k", 100, 3400),
                                          new FilterPreset("4.0k", 100, 4100),
                                          new FilterPreset("6.0k", 100, 6100) };
        // The digital and RTTY tables are centered on zero. ApplyPresetFilter moves them onto an
        // offset, which is why UpdatePresetIndex matches those modes by width only.
        rxFilterDigU = new FilterPreset[]{ new FilterPreset("100 Hz", -50, 50),
                                           new FilterPreset("300 Hz", -150, 150),
                                           new FilterPreset("600 Hz", -300, 300),
                                           new FilterPreset("1k", -500, 500),
                                           new FilterPreset("1.5k", -750, 750),
                                           new FilterPreset("2k", -1000, 1000),
                                           new FilterPreset("3k", -1500, 1500),
                                           new FilterPreset("4.0k", -2000, 2000),
                                           new FilterPreset("6.0k", -3000, 3000) };
        rxFilterDigL = new FilterPreset[]{ new FilterPreset("100 Hz", -50, 50),
                                           new FilterPreset("300 Hz", -150, 150),
                                           new FilterPreset("600 Hz", -300, 300),
                                           new FilterPreset("1k", -500, 500),
                                           new FilterPreset("1.5k", -750, 750),
                                           new FilterPreset("2k", -1000, 1000),
                                           new FilterPreset("3k", -1500, 1500),
                                           new FilterPreset("4.0k", -2000, 2000),
                                           new FilterPreset("6.0k", -3000, 3000) };
        rxFilterRTTY = new FilterPreset[]{ new FilterPreset("250 Hz", -125, 125),
                                           new FilterPreset("300 Hz", -150, 150),
                                           new FilterPreset("350 Hz", -175, 175),
                                           new FilterPreset("400 Hz", -200, 200),
                                           new FilterPreset("500 Hz", -250, 250),
                                           new FilterPreset("600 Hz", -300, 300),
                                           new FilterPreset("1k", -500, 500),
                                           new FilterPreset("1.5k", -750, 750),
                                           new FilterPreset("3k", -1500, 1500) };
        rxFilterCW = new FilterPreset[]{ new FilterPreset("50 Hz", -25, 25),
                                         new FilterPreset("100 Hz", -50, 50),
                                         new FilterPreset("250 Hz", -125, 125),
                                         new FilterPreset("400 Hz", -200, 200),
                                         new FilterPreset("500 Hz", -250, 250),
                                         new FilterPreset("700 Hz", -350, 350),
                                         new FilterPreset("1k", -500, 500),
                                         new FilterPreset("1.5k", -750, 750),
                                         new FilterPreset("3k", -1500, 1500) };
        rxFilterAM = new FilterPreset[]{ new FilterPreset("6.0k", -3000, 3000),
                                         new FilterPreset("8.0k", -4000, 4000),
                                         new FilterPreset("10k", -5000, 5000),
                                         new FilterPreset("12k", -6000, 6000),
                                         new FilterPreset("14k", -7000, 7000),
                                         new FilterPreset("16k", -8000, 8000),
                                         new FilterPreset("18k", -9000, 9000),
                                         new FilterPreset("20k", -10000, 10000),
                                         new FilterPreset("24k", -12000, 12000) };
        // Placeholders with empty captions and zero width, used for CWL and CWU, where
        // LoadFilterNames turns the preset buttons off.
        rxFilterSpec = new FilterPreset[]{ new FilterPreset(String.Empty, 0, 0),
                                           new FilterPreset(String.Empty, 0, 0),
                                           new FilterPreset(String.Empty, 0, 0),
                                           new FilterPreset(String.Empty, 0, 0),
                                           new FilterPreset(String.Empty, 0, 0),
                                           new FilterPreset(String.Empty, 0, 0),
                                           new FilterPreset(String.Empty, 0, 0),
                                           new FilterPreset(String.Empty, 0, 0),
                                           new FilterPreset(String.Empty, 0, 0) };
    }

    /// <summary>
    /// Read by SetFilterBounds and ApplyPresetFilter in the FM SDV case. It is set without a change
    /// notification.
    /// </summary>
    public int RadioCWPitch
    {
        get { return _RadioCWPitch; }
        set { _RadioCWPitch = value; }
    }

    public bool RadioCWL_Enabled
    {
        get { return _RadioCWL_Enabled; }
        set { _RadioCWL_Enabled = value; }
    }

    /// <summary>
    /// The property is read-only, but it returns the array itself.
    /// </summary>
    public string[] DAXList
    {
        get { return _DAXList; }
    }

    /// <summary>
    /// Turns a button index into new filter edges for the current Mode by choosing a table and, for
    /// some modes, shifting the entry. It writes FilterLow2 and then FilterHigh2, so
    /// SetFilterBounds can run twice: first with the new low edge and the old high edge, then with
    /// both new edges. An edge equal to the current one is skipped by those setters.
    /// </summary>
    public void ApplyPresetFilter(int index)
    {
        // Indexes outside 0..8, including -1 for no match, leave the filter untouched.
        if (index < 0 || index > 8)
            return;

        switch (Mode)
        {
            case "FM S":
                FilterLow2 = rxFilterLSB[index].LowCut;
                FilterHigh2 = rxFilterLSB[index].HighCut;
                break;
            case "FM":
            case "CW":
            case "FM FDV":
                FilterLow2 = rxFilterAll[index].LowCut;
                FilterHigh2 = rxFilterAll[index].HighCut;
                break;
            case "FM SDV":
                // Shifts the CW entry up so its low edge is not below minus the pitch. At a pitch
                // of 600, index 8 (-1500..1500) gives a shift of max(600, 1500) - 600 = 900 and
                // edges of -600..2400. Index 2 (-125..125) gives a shift of 0 and stays at
                // -125..125.
                if (!RadioCWL_Enabled)
                {
                    int shift = Math.Max(RadioCWPitch, -rxFilterCW[index].LowCut) - RadioCWPitch;
                    FilterLow2 = rxFilterCW[index].LowCut + shift;
                    FilterHigh2 = rxFilterCW[index].HighCut + shift;
                }
                else
                {
                    // This is the mirror case, which keeps the high edge at or below plus the
                    // pitch. At a pitch of 600, index 8 gives a shift of 900 and edges of
                    // -2400..600.
                    int shift = Math.Max(RadioCWPitch, rxFilterCW[index].HighCut) - RadioCWPitch;
                    FilterLow2 = rxFilterCW[index].LowCut - shift;
                    FilterHigh2 = rxFilterCW[index].HighCut - shift;
                }
                break;
            case "SAM":
            case "USB":
                {
                    // Centers the entry on DIGUOffset unless that would push the low edge below 0,
                    // in which case the low edge is pinned at 0. With an offset of 1500, index 8
                    // (-3000..3000) gives a shift of 1500 and edges of 0..6000. Index 3
                    // (-500..500) gives a shift of 0 and edges of 1000..2000.
                    int shift = Math.Max(DIGUOffset, -rxFilterDigU[index].LowCut) - DIGUOffset;
                    FilterLow2 = rxFilterDigU[index].LowCut + shift + DIGUOffset;
                    FilterHigh2 = rxFilterDigU[index].HighCut + shift + DIGUOffset;
                }
                break;
            case "LSB":
                {
                    // Uses RTTYMark - RTTYShift / 2 with integer division as the reference. The
                    // shift is nonzero only when the entry's high edge exceeds that value, and
                    // both edges also move down by RTTYShift / 2. With 2125 and 170 the reference
                    // is 2040, and index 0 (-125..125) gives edges of -210..40.
                    int shift = Math.Max(RTTYMark - RTTYShift / 2, rxFilterRTTY[index].HighCut) - (RTTYMark - RTTYShift / 2);
                    FilterLow2 = rxFilterRTTY[index].LowCut - shift - RTTYShift / 2;
                    FilterHigh2 = rxFilterRTTY[index].HighCut - shift - RTTYShift / 2;
                }
                break;
            case "AM":
                {
                    // Mirrors the DIGU case on the negative side. The entry is centered on
                    // -DIGLOffset, and the high edge is pinned at 0 when the half-width exceeds
                    // the offset. With an offset of 1500, index 8 gives edges of -6000..0.
                    int shift = Math.Max(DIGLOffset, rxFilterDigL[index].HighCut) - DIGLOffset;
                    FilterLow2 = rxFilterDigL[index].LowCut - shift - DIGLOffset;
                    FilterHigh2 = rxFilterDigL[index].HighCut - shift - DIGLOffset;
                }
                break;
            case "CWL":
            case "CWU":
                // These edges are fixed whatever the index. SetFilterBounds does not clamp these
                // modes, so the values are stored as they are.
                FilterLow2 = -8000;
                FilterHigh2 = 8000;
                break;
            case "SSB":
                FilterLow2 = rxFilterAM[index].LowCut;
                FilterHigh2 = rxFilterAM[index].HighCut;
                break;
            default:
                // Any unlisted mode, including a null Mode, uses rxFilterUSB without a shift.
                FilterLow2 = rxFilterUSB[index].LowCut;
                FilterHigh2 = rxFilterUSB[index].HighCut;
                break;
        }
    }

    private bool _rxFilterPresetsEnabled = true;

    /// <summary>
    /// Bound state of the preset buttons. LoadFilterNames writes the field directly and raises this
    /// notification itself.
    /// </summary>
    public bool RXFilterPresetsEnabled
    {
        get { return _rxFilterPresetsEnabled; }
        set
        {
            _rxFilterPresetsEnabled = value;
            OnPropertyChanged("RXFilterPresetsEnabled");
        }
    }

    /// <summary>
    /// Check flags for the nine preset buttons. Their setters raise nothing; instead
    /// UpdatePresetIndex sets all nine and then raises their notifications together.
    /// </summary>
    private bool _chkFilter0;

    public bool ChkFilter0
    {
        get { return _chkFilter0; }
        set { _chkFilter0 = value; }
    }

    private bool _chkFilter1;

    public bool ChkFilter1
    {
        get { return _chkFilter1; }
        set { _chkFilter1 = value; }
    }

    private bool _chkFilter2;

    public bool ChkFilter2
    {
        get { return _chkFilter2; }
        set { _chkFilter2 = value; }
    }

    private bool _chkFilter3;

    public bool ChkFilter3
    {
        get { return _chkFilter3; }
        set { _chkFilter3 = value; }
    }

    private bool _chkFilter4;

    public bool ChkFilter4
    {
        get { return _chkFilter4; }
        set { _chkFilter4 = value; }
    }

    private bool _chkFilter5;

    public bool ChkFilter5
    {
        get { return _chkFilter5; }
        set { _chkFilter5 = value; }
    }

    private bool _chkFilter6;

    public bool ChkFilter6
    {
        get { return _chkFilter6; }
        set { _chkFilter6 = value; }
    }

    private bool _chkFilter7;

    public bool ChkFilter7
    {
        get { return _chkFilter7; }
        set { _chkFilter7 = value; }
    }

    private bool _chkFilter8;

    public bool ChkFilter8
    {
        get { return _chkFilter8; }
        set { _chkFilter8 = value; }
    }

    /// <summary>
    /// Button captions, filled by LoadFilterNames from the active table.
    /// </summary>
    private string _Filter0Str;

    public string Filter0Str
    {
        get { return _Filter0Str; }
        set
        {
            _Filter0Str = value;
            OnPropertyChanged("Filter0Str");
        }
    }

    private string _Filter1Str;

    public string Filter1Str
    {
        get { return _Filter1Str; }
        set
        {
            _Filter1Str = value;
            OnPropertyChanged("Filter1Str");
        }
    }

    private string _Filter2Str;

    public string Filter2Str
    {
        get { return _Filter2Str; }
        set
        {
            _Filter2Str = value;
            OnPropertyChanged("Filter2Str");
        }
    }

    private string _Filter3Str;

    public string Filter3Str
    {
        get { return _Filter3Str; }
        set
        {
            _Filter3Str = value;
            OnPropertyChanged("Filter3Str");
        }
    }

    private string _Filter4Str;

    public string Filter4Str
    {
        get { return _Filter4Str; }
        set
        {
            _Filter4Str = value;
            OnPropertyChanged("Filter4Str");
        }
    }

    private string _Filter5Str;

    public string Filter5Str
    {
        get { return _Filter5Str; }
        set
        {
            _Filter5Str = value;
            OnPropertyChanged("Filter5Str");
        }
    }

    private string _Filter6Str;

    public string Filter6Str
    {
        get { return _Filter6Str; }
        set
        {
            _Filter6Str = value;
            OnPropertyChanged("Filter6Str");
        }
    }

    private string _Filter7Str;

    public string Filter7Str
    {
        get { return _Filter7Str; }
        set
        {
            _Filter7Str = value;
            OnPropertyChanged("Filter7Str");
        }
    }

    private string _Filter8Str;

    public string Filter8Str
    {
        get { return _Filter8Str; }
        set
        {
            _Filter8Str = value;
            OnPropertyChanged("Filter8Str");
        }
    }

    /// <summary>
    /// Bandwidth and center text, which this class writes only in SetStrings.
    /// </summary>
    private string _FilterBWStr;

    public string FilterBWStr
    {
        get { return _FilterBWStr; }
        set
        {
            _FilterBWStr = value;
            OnPropertyChanged("FilterBWStr");
        }
    }

    private string _FilterCenterStr;

    public string FilterCenterStr
    {
        get { return _FilterCenterStr; }
        set
        {
            _FilterCenterStr = value;
            OnPropertyChanged("FilterCenterStr");
        }
    }

    /// <summary>
    /// Bindable high edge that reads the inherited FilterHigh. A changed value goes through
    /// SetFilterBounds together with the current low edge, so the stored value may be the clamped
    /// one rather than the value that was set.
    /// </summary>
    public int FilterHigh2
    {
        get { return FilterHigh; }
        set
        {
            // An equal value skips SetFilterBounds entirely, so the strings, the preset match and
            // the notifications are not refreshed.
            if (FilterHigh != value)
            {
                this.SetFilterBounds(FilterLow, value);
            }
        }
    }

    private string _FilterHighStr;

    public string FilterHighStr
    {
        get { return _FilterHighStr; }
        set
        {
            _FilterHighStr = value;
            OnPropertyChanged("FilterHighStr");
        }
    }

    /// <summary>
    /// Works like FilterHigh2 for the low edge, paired with the current FilterHigh.
    /// </summary>
    public int FilterLow2
    {
        get { return FilterLow; }
        set
        {
            if (FilterLow != value)
            {
                this.SetFilterBounds(value, FilterHigh);
            }
        }
    }

    private string _FilterLowStr;

    public string FilterLowStr
    {
        get { return _FilterLowStr; }
        set
        {
            _FilterLowStr = value;
            OnPropertyChanged("FilterLowStr");
        }
    }

    /// <summary>
    /// Rebuilds the four text fields from the stored edges, and each setter raises its own
    /// notification.
    /// </summary>
    private void SetStrings()
    {
        // Edges are shown without their sign, so -2800 reads 2800, and they switch to kHz only
        // from 10000 Hz up.
        FilterLowStr = PassbandToText(Math.Abs(FilterLow), 4);
        FilterHighStr = PassbandToText(Math.Abs(FilterHigh), 4);
        // Width and center switch to kHz from 1000 Hz up. A -200..2800 filter gives a width of
        // 3.0k and a center of 1300 Hz shown as 1.3k. The center keeps its sign, so -3000..-200
        // shows -1.6k.
        FilterBWStr = PassbandToText(FilterHigh - FilterLow, 3);
        FilterCenterStr = PassbandToText((FilterLow + FilterHigh) * .5, 3);
    }

    /// <summary>
    /// Formats a frequency given in Hz. The format argument picks the kHz threshold, 1000 for 3 and
    /// 10000 for 4, and any other value yields Error.
    /// </summary>
    private static string PassbandToText(double f, int format)
    {
        string retVal = String.Empty;
        switch (format)
        {
            case 3:
                if (Math.Abs(f) < 1000)
                {
                    // Below the threshold the whole-Hz text uses the current culture. The kHz text
                    // uses the invariant culture, which gives a period as the decimal point.
                    retVal = f.ToString("0");
                }
                else
                {
                    retVal = (f / 1000).ToString("0.0", CultureInfo.InvariantCulture) + "k";
                }
                break;
            case 4:
                if (Math.Abs(f) < 10000)
                {
                    retVal = f.ToString("0");
                }
                else
                {
                    retVal = (f / 1000).ToString("0.0", CultureInfo.InvariantCulture) + "k";
                }
                break;
            default:
                retVal = "Error";
                break;
        }
        return retVal;
    }

    /// <summary>
    /// Finds which preset button, if any, the stored edges correspond to, and keeps
    /// PresetFilterIndex and the nine check flags in step. Array.FindIndex returns the first
    /// matching entry or -1, so if two entries match, the lower index wins.
    /// </summary>
    public void UpdatePresetIndex()
    {
        int oldfilterIndex = PresetFilterIndex;

        FilterPreset[] rxModeFilter;

        // This table choice mirrors the one in ApplyPresetFilter, which lets a preset that was
        // just applied be recognized here.
        switch (Mode)
        {
            case "FM S":
                rxModeFilter = rxFilterLSB;
                break;
            case "FM":
            case "CW":
            case "FM FDV":
                rxModeFilter = rxFilterAll;
                break;
            case "FM SDV":
                rxModeFilter = rxFilterCW;
                break;
            case "SAM":
            case "USB":
                rxModeFilter = rxFilterDigU;
                break;
            case "LSB":
                rxModeFilter = rxFilterRTTY;
                break;
            case "AM":
                rxModeFilter = rxFilterDigL;
                break;
            case "CWL":
            case "CWU":
                rxModeFilter = rxFilterSpec;
                break;
            case "SSB":
                rxModeFilter = rxFilterAM;
                break;
            default:
                rxModeFilter = rxFilterUSB;
                break;
        }

        try
        {
            // Contains("CW") covers CW, CWL and CWU. For CWL and CWU the table holds only
            // zero-width entries, so a width of 0 to 2 Hz would match index 0. SAM and AM
            // presets are shifted by an offset when applied, so they match on width too.
            if (Mode == "FM SDV" || Mode.Contains("CW") || Mode == "LSB" || Mode == "USB" || Mode == "SAM" || Mode == "AM")
            {
                // Matches on width alone, with a tolerance of 2 Hz. In USB a 0..6000 filter has a
                // width of 6000 and matches index 8 of rxFilterDigU (-3000..3000), wherever the
                // filter sits.
                int filterW = Math.Abs(FilterHigh - FilterLow);
                PresetFilterIndex = Array.FindIndex(rxModeFilter, delegate (FilterPreset item)
                {
                    return Math.Abs(Math.Abs(item.LowCut - item.HighCut) - filterW) <= 2;
                });
            }
            else
            {
                // The other modes need both edges within 2 Hz of an entry. For example, 100..2798
                // matches rxFilterUSB index 4 (100..2800), but 150..2800 matches nothing.
                PresetFilterIndex = Array.FindIndex(rxModeFilter, delegate (FilterPreset item)
                {
                    if (Math.Abs(item.LowCut - FilterLow) > 2)
                        return false;
                    return Math.Abs(item.HighCut - FilterHigh) <= 2;
                });
            }
        }
        catch (Exception ex)
        {
            // A lookup that throws counts as no match. This happens when the tables have not been
            // built by FilterInit yet, because Array.FindIndex rejects a null array, or when Mode
            // is null.
            PresetFilterIndex = -1;
            OnPropertyChanged("PresetFilterIndex");
        }

        // The check flags and their notifications are refreshed only when the index changed. An
        // index of -1 leaves all nine flags false.
        if (oldfilterIndex != PresetFilterIndex)
        {
            OnPropertyChanged("PresetFilterIndex");

            ChkFilter0 = false;
            ChkFilter1 = false;
            ChkFilter2 = false;
            ChkFilter3 = false;
            ChkFilter4 = false;
            ChkFilter5 = false;
            ChkFilter6 = false;
            ChkFilter7 = false;
            ChkFilter8 = false;

            switch (PresetFilterIndex)
            {
                case 0:
                    ChkFilter0 = true;
                    break;
                case 1:
                    ChkFilter1 = true;
                    break;
                case 2:
                    ChkFilter2 = true;
                    break;
                case 3:
                    ChkFilter3 = true;
                    break;
                case 4:
                    ChkFilter4 = true;
                    break;
                case 5:
                    ChkFilter5 = true;
                    break;
                case 6:
                    ChkFilter6 = true;
                    break;
                case 7:
                    ChkFilter7 = true;
                    break;
                case 8:
                    ChkFilter8 = true;
                    break;
            }

            // Raised for all nine flags, because the setters above raise nothing.
            OnPropertyChanged("ChkFilter0");
            OnPropertyChanged("ChkFilter1");
            OnPropertyChanged("ChkFilter2");
            OnPropertyChanged("ChkFilter3");
            OnPropertyChanged("ChkFilter4");
            OnPropertyChanged("ChkFilter5");
            OnPropertyChanged("ChkFilter6");
            OnPropertyChanged("ChkFilter7");
            OnPropertyChanged("ChkFilter8");
        }
    }

    /// <summary>
    /// Fills the nine button captions from the table that matches the given mode text, and enables
    /// the buttons except for CWL and CWU. The parameter hides the inherited Mode, so the caller
    /// chooses which mode is named. The tables must already exist, because indexing a null table
    /// here throws.
    /// </summary>
    public void LoadFilterNames(string Mode)
    {
        // Reset through the field, so the single notification at the end reports the final state.
        _rxFilterPresetsEnabled = true;

        switch (Mode)
        {
            case "FM S":
                Filter0Str = rxFilterLSB[0].Name;
                Filter1Str = rxFilterLSB[1].Name;
                Filter2Str = rxFilterLSB[2].Name;
                Filter3Str = rxFilterLSB[3].Name;
                Filter4Str = rxFilterLSB[4].Name;
                Filter5Str = rxFilterLSB[5].Name;
                Filter6Str = rxFilterLSB[6].Name;
                Filter7Str = rxFilterLSB[7].Name;
                Filter8Str = rxFilterLSB[8].Name;
                break;
            case "FM":
            case "CW":
            case "FM FDV":
                Filter0Str = rxFilterAll[0].Name;
                Filter1Str = rxFilterAll[1].Name;
                Filter2Str = rxFilterAll[2].Name;
                Filter3Str = rxFilterAll[3].Name;
                Filter4Str = rxFilterAll[4].Name;
                Filter5Str = rxFilterAll[5].Name;
                Filter6Str = rxFilterAll[6].Name;
                Filter7Str = rxFilterAll[7].Name;
                Filter8Str = rxFilterAll[8].Name;
                break;
            case "FM SDV":
                Filter0Str = rxFilterCW[0].Name;
                Filter1Str = rxFilterCW[1].Name;
                Filter2Str = rxFilterCW[2].Name;
                Filter3Str = rxFilterCW[3].Name;
                Filter4Str = rxFilterCW[4].Name;
                Filter5Str = rxFilterCW[5].Name;
                Filter6Str = rxFilterCW[6].Name;
                Filter7Str = rxFilterCW[7].Name;
                Filter8Str = rxFilterCW[8].Name;
                break;
            case "SAM":
            case "USB":
                Filter0Str = rxFilterDigU[0].Name;
                Filter1Str = rxFilterDigU[1].Name;
                Filter2Str = rxFilterDigU[2].Name;
                Filter3Str = rxFilterDigU[3].Name;
                Filter4Str = rxFilterDigU[4].Name;
                Filter5Str = rxFilterDigU[5].Name;
                Filter6Str = rxFilterDigU[6].Name;
                Filter7Str = rxFilterDigU[7].Name;
                Filter8Str = rxFilterDigU[8].Name;
                break;
            case "LSB":
                Filter0Str = rxFilterRTTY[0].Name;
                Filter1Str = rxFilterRTTY[1].Name;
                Filter2Str = rxFilterRTTY[2].Name;
                Filter3Str = rxFilterRTTY[3].Name;
                Filter4Str = rxFilterRTTY[4].Name;
                Filter5Str = rxFilterRTTY[5].Name;
                Filter6Str = rxFilterRTTY[6].Name;
                Filter7Str = rxFilterRTTY[7].Name;
                Filter8Str = rxFilterRTTY[8].Name;
                break;
            case "AM":
                Filter0Str = rxFilterDigL[0].Name;
                Filter1Str = rxFilterDigL[1].Name;
                Filter2Str = rxFilterDigL[2].Name;
                Filter3Str = rxFilterDigL[3].Name;
                Filter4Str = rxFilterDigL[4].Name;
                Filter5Str = rxFilterDigL[5].Name;
                Filter6Str = rxFilterDigL[6].Name;
                Filter7Str = rxFilterDigL[7].Name;
                Filter8Str = rxFilterDigL[8].Name;
                break;
            case "CWL":
            case "CWU":
                Filter0Str = rxFilterSpec[0].Name;
                Filter1Str = rxFilterSpec[1].Name;
                Filter2Str = rxFilterSpec[2].Name;
                Filter3Str = rxFilterSpec[3].Name;
                Filter4Str = rxFilterSpec[4].Name;
                Filter5Str = rxFilterSpec[5].Name;
                Filter6Str = rxFilterSpec[6].Name;
                Filter7Str = rxFilterSpec[7].Name;
                Filter8Str = rxFilterSpec[8].Name;
                _rxFilterPresetsEnabled = false;
                break;
            case "SSB":
                Filter0Str = rxFilterAM[0].Name;
                Filter1Str = rxFilterAM[1].Name;
                Filter2Str = rxFilterAM[2].Name;
                Filter3Str = rxFilterAM[3].Name;
                Filter4Str = rxFilterAM[4].Name;
                Filter5Str = rxFilterAM[5].Name;
                Filter6Str = rxFilterAM[6].Name;
                Filter7Str = rxFilterAM[7].Name;
                Filter8Str = rxFilterAM[8].Name;
                break;
            default:
                Filter0Str = rxFilterUSB[0].Name;
                Filter1Str = rxFilterUSB[1].Name;
                Filter2Str = rxFilterUSB[2].Name;
                Filter3Str = rxFilterUSB[3].Name;
                Filter4Str = rxFilterUSB[4].Name;
                Filter5Str = rxFilterUSB[5].Name;
                Filter6Str = rxFilterUSB[6].Name;
                Filter7Str = rxFilterUSB[7].Name;
                Filter8Str = rxFilterUSB[8].Name;
                break;
        }

        OnPropertyChanged("RXFilterPresetsEnabled");
    }

    /// <summary>
    /// Bindable mode. On a real change it renames the buttons, rebuilds the text and rematches the
    /// preset before announcing Mode. It does not call SetFilterBounds, so the stored edges are
    /// kept as they are and only their preset match is recomputed.
    /// </summary>
    public string Mode2
    {
        get { return Mode; }
        set
        {
            if (value != Mode)
            {
                Mode = value;
                LoadFilterNames(Mode);
                SetStrings();
                UpdatePresetIndex();
                OnPropertyChanged("Mode");
            }
        }
    }

    /// <summary>
    /// Index 0..8 of the matched preset, or -1 when none matches. UpdatePresetIndex and the next
    /// and previous methods write it, and it raises no notification of its own.
    /// </summary>
    private int _presetFilterIndex;

    public int PresetFilterIndex
    {
        get { return _presetFilterIndex; }
        set { _presetFilterIndex = value; }
    }

    /// <summary>
    /// Runs the same refresh as a mode change without changing Mode and without raising the Mode
    /// notification.
    /// </summary>
    public void RefreshFilterState()
    {
        LoadFilterNames(Mode);
        SetStrings();
        UpdatePresetIndex();
    }

    /// <summary>
    /// Steps to the next button and applies it, wrapping from 8 to 0. From -1 it goes to 0.
    /// </summary>
    public void SelectNextPreset()
    {
        int idx = PresetFilterIndex;
        if (idx >= 8)
            idx = 0;
        else
            idx++;

        PresetFilterIndex = idx;
        ApplyPresetFilter(idx);
    }

    /// <summary>
    /// Wraps the other way: from 0, or from -1 when nothing matched, it goes to 8.
    /// </summary>
    public void SelectPreviousPreset()
    {
        int idx = PresetFilterIndex;
        if (idx <= 0)
            idx = 8;
        else
            idx--;

        // The index is stored before ApplyPresetFilter runs, and UpdatePresetIndex then recomputes
        // it from the resulting edges.
        PresetFilterIndex = idx;

        ApplyPresetFilter(idx);
    }

    /// <summary>
    /// Fixed preset entry. The setters are private and only the constructor assigns the fields, so
    /// the change event is never raised.
    /// </summary>
    public sealed class FilterPreset : INotifyPropertyChanged
    {
        public FilterPreset(string name, int low, int high)
        {
            _name   = name;
            _lowCut = low;
            _highCut = high;
        }

        private int _highCut;

        public int HighCut
        {
            get { return _highCut; }
            private set
            {
                _highCut = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HighCut"));
            }
        }

        private int _lowCut;

        public int LowCut
        {
            get { return _lowCut; }
            private set
            {
                _lowCut = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LowCut"));
            }
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            private set
            {
                _name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Pairs an FMToneMode value with the label shown in the tone mode list.
    /// </summary>
    public sealed class FmToneModeItem : INotifyPropertyChanged
    {
        public FmToneModeItem(string name, FMToneMode tone)
        {
            _Name = name;
            _Mode = tone;
        }

        private FMToneMode _Mode;

        public FMToneMode Mode
        {
            get { return _Mode; }
            set
            {
                _Mode = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Type"));
            }
        }

        private string _Name;

        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Pairs a FlexLib AGC mode with its display label.
    /// </summary>
    public sealed class AgcModeItem : INotifyPropertyChanged
    {
        public AgcModeItem(AGCMode mode, string name)
        {
            _Name = name;
            _Mode = mode;
        }

        private AGCMode _Mode;

        public AGCMode Mode
        {
            get { return _Mode; }
            set
            {
                _Mode = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Type"));
            }
        }

        private string _Name;

        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// RadioName holds the antenna name as given, and ViewName holds the label shown in the list.
    /// </summary>
    public sealed class AntennaItem : INotifyPropertyChanged
    {
        public AntennaItem(string RadioName, string ViewName)
        {
            _RadioName = RadioName;
            _ViewName = ViewName;
        }

        private string _RadioName;

        public string RadioName
        {
            get { return _RadioName; }
            set
            {
                _RadioName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RadioName"));
            }
        }

        private string _ViewName;

        public string ViewName
        {
            get { return _ViewName; }
            set
            {
                _ViewName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ViewName"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// One row of the tone list. The three columns are kept as text and joined into Name once, in
    /// the constructor.
    /// </summary>
    public sealed class ToneFrequencyRow : INotifyPropertyChanged
    {
        public ToneFrequencyRow(string ns, string pl, string hz)
        {
            _NS = ns;
            _PL = pl;
            _Hz = hz;
            // Pads the first two columns to at least two characters and right-aligns the last one
            // in five. For example, ("67.0", "G1", "0.3") gives "67.0 Hz G1 Hz   0.3", and an
            // empty first column becomes two spaces before " Hz ". Null arguments throw here.
            _Name = String.Concat(_NS.PadRight(2, ' '), " Hz ", _PL.PadRight(2, ' '), " Hz ", _Hz.PadLeft(5, ' '));
        }

        private string _Name;

        public string Name
        {
            get { return _Name; }
            // Name is not rebuilt when NoiseSquelch, PlTone or Frequency change later, so setting
            // those leaves Name as it was.
            set
            {
                _Name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
            }
        }

        private string _NS;

        public string NoiseSquelch
        {
            get { return _NS; }
            set
            {
                _NS = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NoiseSquelch"));
            }
        }

        private string _PL;

        public string PlTone
        {
            get { return _PL; }
            set
            {
                _PL = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PlTone"));
            }
        }

        private string _Hz;

        public string Frequency
        {
            get { return _Hz; }
            set
            {
                _Hz = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Frequency"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
