// Stand-in for the radio vendor's client library (a device library), written from the project's
// call sites. A receiver slice of the stand-in radio: its settings are kept in memory and each change
// raises PropertyChanged with the property's name.
using System;

namespace Flex.Smoothlake.FlexLib
{
    public class Slice : ObservableObject
    {
        private readonly Meter level = new Meter("LEVEL", MeterUnits.Dbm, -150, 20);

        /// <summary>
        /// In this stub the event fires only when Freq is set to a new value, and it always reports
        /// a fixed -120 on the LEVEL meter, whatever the tuned signal. A real radio instead streams
        /// measured S-meter levels that change as the signal on the slice changes. Code that reacts
        /// to this event therefore sees one constant reading per retune here, never the ongoing
        /// variation a live slice would produce.
        /// </summary>
        public event Action<Slice, Meter, float> SMeterDataReady2;

        internal Slice(Radio radio, Panadapter pan, int index, string letter, uint clientHandle,
                       double freq, string mode, string ant, Slice source)
        {
            Radio = radio;
            Panadapter = pan;
            Index = index;
            Letter = letter;
            ClientHandle = clientHandle;
            Freq = freq;
            DemodMode = mode;
            RXAnt = ant;
            TXAnt = source?.TXAnt ?? "ANT1";
            FilterLow = source?.FilterLow ?? 100;
            FilterHigh = source?.FilterHigh ?? 2800;
            AGCMode = source?.AGCMode ?? AGCMode.Medium;
            AGCThreshold = source?.AGCThreshold ?? 65;
            AudioGain = source?.AudioGain ?? 50;
            AudioPan = source?.AudioPan ?? 50;
            TuneStep = source?.TuneStep ?? 100;
        }

        public Radio Radio { get; }
        public Panadapter Panadapter { get; }
        public int Index { get; }
        public string Letter { get; }
        public uint ClientHandle { get; }
        public bool IsReady { get; } = true;
        public bool DiversityChild { get; }
        public bool Wide { get; }
        public bool PlayEnabled { get => Get<bool>(); private set => Set(value); }

        public string[] RXAntList { get; } = { "ANT1", "ANT2", "RX_A" };
        public string[] TXAntList { get; } = { "ANT1", "ANT2" };
        public string[] ModeList { get; } = { "USB", "LSB", "CW", "AM", "SAM", "FM", "NFM", "DFM", "DIGU", "DIGL", "RTTY" };
        public int[] TuneStepList { get; } = { 10, 50, 100, 250, 500, 1000, 2000, 3000 };

        // The S-meter reads the (quiet) band each time the slice is tuned.
        public double Freq { get => Get<double>(); set { if (Set(value)) SMeterDataReady2?.Invoke(this, level, -120f); } }
        public double TXOffsetFreq { get => Get<double>(); set => Set(value); }
        public string DemodMode { get => Get<string>(); set => Set(value); }
        public string Band { get => Get<string>(); set => Set(value); }
        public int FilterLow { get => Get<int>(); set => Set(value); }
        public int FilterHigh { get => Get<int>(); set => Set(value); }
        public string RXAnt { get => Get<string>(); set => Set(value); }
        public string TXAnt { get => Get<string>(); set => Set(value); }
        public int TuneStep { get => Get<int>(); set => Set(value); }
        public bool Active { get => Get<bool>(); set { if (Set(value)) Radio.SliceFlagSet(this, value, nameof(Radio.ActiveSlice)); } }
        public bool IsTransmitSlice { get => Get<bool>(); set { if (Set(value)) Radio.SliceFlagSet(this, value, nameof(Radio.TransmitSlice)); } }
        public bool Mute { get => Get<bool>(); set => Set(value); }
        public bool Lock { get => Get<bool>(); set => Set(value); }
        public bool DiversityOn { get => Get<bool>(); set => Set(value); }
        public bool RITOn { get => Get<bool>(); set => Set(value); }
        public bool XITOn { get => Get<bool>(); set => Set(value); }
        public int RITFreq { get => Get<int>(); set => Set(value); }
        public int XITFreq { get => Get<int>(); set => Set(value); }
        public bool ANFOn { get => Get<bool>(); set => Set(value); }
        public bool NBOn { get => Get<bool>(); set => Set(value); }
        public bool NROn { get => Get<bool>(); set => Set(value); }
        public bool WNBOn { get => Get<bool>(); set => Set(value); }
        public bool APFOn { get => Get<bool>(); set => Set(value); }
        public bool SquelchOn { get => Get<bool>(); set => Set(value); }
        // Play becomes possible once something has been recorded.
        public bool RecordOn { get => Get<bool>(); set { if (Set(value) && !value) PlayEnabled = true; } }
        public bool PlayOn { get => Get<bool>(); set => Set(value); }
        public bool LoopA { get => Get<bool>(); set => Set(value); }
        public bool LoopB { get => Get<bool>(); set => Set(value); }
        public int AudioGain { get => Get<int>(); set => Set(value); }
        public int AudioPan { get => Get<int>(); set => Set(value); }
        public int ANFLevel { get => Get<int>(); set => Set(value); }
        public int NBLevel { get => Get<int>(); set => Set(value); }
        public int NRLevel { get => Get<int>(); set => Set(value); }
        public int WNBLevel { get => Get<int>(); set => Set(value); }
        public int APFLevel { get => Get<int>(); set => Set(value); }
        public int SquelchLevel { get => Get<int>(); set => Set(value); }
        public int AGCThreshold { get => Get<int>(); set => Set(value); }
        public int AGCOffLevel { get => Get<int>(); set => Set(value); }
        public AGCMode AGCMode { get => Get<AGCMode>(); set => Set(value); }
        public int DAXChannel { get => Get<int>(); set => Set(value); }
        public bool FMTX1750 { get => Get<bool>(); set => Set(value); }
        public int FMDeviation { get => Get<int>(); set => Set(value); }
        public double FMRepeaterOffsetFreq { get => Get<double>(); set => Set(value); }
        public string FMToneValue { get => Get<string>(); set => Set(value); }
        public FMToneMode ToneMode { get => Get<FMToneMode>(); set => Set(value); }
        public FMTXOffsetDirection RepeaterOffsetDirection { get => Get<FMTXOffsetDirection>(); set => Set(value); }
        public int RTTYMark { get => Get<int>(); set => Set(value); }
        public int RTTYShift { get => Get<int>(); set => Set(value); }
        public int DIGLOffset { get => Get<int>(); set => Set(value); }
        public int DIGUOffset { get => Get<int>(); set => Set(value); }

        public void UpdateFilter(int low, int high)
        {
            FilterLow = low;
            FilterHigh = high;
        }

        public void Close()
        {
            Radio.RemoveSlice(this);
        }
    }
}
