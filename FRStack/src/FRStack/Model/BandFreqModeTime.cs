using System;
using Flex.Smoothlake.FlexLib;

namespace FRStack.Model
{
    /// <summary>
    /// A live working-frequency row: one slice of the connected radio (its setup, copied by
    /// CopySliceInfo) plus its client, scan and S-meter state. dt is the creation time, by which
    /// MainWindow.WorkingFreqs is ordered.
    /// </summary>
    public sealed class BandFreqModeTime : BandFreqMode
    {
        private bool active, isTxSlice, diversityChild, reverse, bandLabelVisible, antennasLabelVisible;
        private float dbm = -150f;

        public DateTime dt { get; } = DateTime.Now;
        public DateTime LastUpdate { get; set; }
        public int Index { get; set; }
        public string Letter { get; set; }
        public uint ClientHandle { get; set; }
        public string ClientID { get; set; }
        public string ClientName { get; set; }

        public bool Active { get => active; set { active = value; OnPropertyChanged(nameof(Active)); } }
        public bool IsTxSlice { get => isTxSlice; set { isTxSlice = value; OnPropertyChanged(nameof(IsTxSlice)); } }
        public bool DiversityChild { get => diversityChild; set { diversityChild = value; OnPropertyChanged(nameof(DiversityChild)); } }
        public bool Reverse { get => reverse; set { reverse = value; OnPropertyChanged(nameof(Reverse)); } }
        public bool BandLabelVisible { get => bandLabelVisible; set { bandLabelVisible = value; OnPropertyChanged(nameof(BandLabelVisible)); } }
        public bool AntennasLabelVisible { get => antennasLabelVisible; set { antennasLabelVisible = value; OnPropertyChanged(nameof(AntennasLabelVisible)); } }

        /// <summary>A repeater offset can be reversed only when one is set.</summary>
        public bool ReverseAllowed => FMRepeaterOffsetFreq != 0 && RepeaterOffsetDirection != nameof(FMTXOffsetDirection.Simplex);

        /// <summary>Set while this slice steps through ScanBandStack.</summary>
        public bool Scanning { get; set; }
        public BandStack ScanBandStack { get; set; }

        public void ScanReset()
        {
            Scanning = false;
            ScanBandStack = null;
        }

        /// <summary>Last S-meter reading of the slice in dBm.</summary>
        public float dBm => dbm;

        /// <summary>S units from dBm: S9 is -73 dBm and one S unit is 6 dB; above S9 as "S9+dB".</summary>
        public string SUnit => dbm > -73f ? $"S9+{(int)(dbm + 73f)}" : $"S{Math.Max(0, (int)Math.Floor((dbm + 127f) / 6f))}";

        /// <summary>Meter bar width 0..150 for -150..0 dBm.</summary>
        public float MeterWidth => Math.Max(0f, Math.Min(150f, dbm + 150f));

        public void SetMeterWidth(float dbmValue)
        {
            dbm = dbmValue;
            OnPropertyChanged(nameof(dBm));
            OnPropertyChanged(nameof(SUnit));
            OnPropertyChanged(nameof(MeterWidth));
        }

        /// <summary>The name of the memory or favourite on this frequency, if any.</summary>
        public string MemoryLabel => SharedModel.Instance.bandstacks.FindMemoryLabel(Frequency);

        public void onLabelPropChanged()
        {
            OnPropertyChanged(nameof(MemoryLabel));
        }

        /// <summary>
        /// Copies the slice's current setup (everything ApplyModeToSlice writes back) into this row.
        /// </summary>
        public void CopySliceInfo(Slice slice)
        {
            Frequency = slice.Freq;
            Mode = slice.DemodMode;
            Band = slice.Band;
            FilterLow = slice.FilterLow;
            FilterHigh = slice.FilterHigh;
            AudioPan = slice.AudioPan;
            AudioGain = slice.AudioGain;
            Mute = slice.Mute;
            RXAnt = slice.RXAnt;
            TXAnt = slice.TXAnt;
            LoopA = slice.LoopA;
            LoopB = slice.LoopB;
            ANFLevel = slice.ANFLevel;
            ANFOn = slice.ANFOn;
            WNBLevel = slice.WNBLevel;
            WNBOn = slice.WNBOn;
            NBLevel = slice.NBLevel;
            NBOn = slice.NBOn;
            NRLevel = slice.NRLevel;
            NROn = slice.NROn;
            APFLevel = slice.APFLevel;
            APFOn = slice.APFOn;
            DIGLOffset = slice.DIGLOffset;
            DIGUOffset = slice.DIGUOffset;
            RTTYMark = slice.RTTYMark;
            RTTYShift = slice.RTTYShift;
            RITFreq = slice.RITFreq;
            RITOn = slice.RITOn;
            XITFreq = slice.XITFreq;
            XITOn = slice.XITOn;
            AGCThreshold = slice.AGCThreshold;
            AGCOffLevel = slice.AGCOffLevel;
            AGCMode = slice.AGCMode.ToString();
            ToneMode = slice.ToneMode.ToString();
            FMToneValue = slice.FMToneValue;
            SquelchOn = slice.SquelchOn;
            SquelchLevel = slice.SquelchLevel;
            FMRepeaterOffsetFreq = slice.FMRepeaterOffsetFreq;
            RepeaterOffsetDirection = slice.RepeaterOffsetDirection.ToString();
            DAXChannel = slice.DAXChannel;
            Transmit = slice.IsTransmitSlice;
            DiversityOn = slice.DiversityOn;
            DiversityChild = slice.DiversityChild;
            Lock = slice.Lock;
        }
    }
}
