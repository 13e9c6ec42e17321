using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Flex.Smoothlake.FlexLib;

namespace FRStack.Model
{
    /// <summary>
    /// The stored properties that PropertyMatch can test.
    /// </summary>
    public enum BandFreqModeProperty
    {
        Band,
        TXAnt,
        RXAnt,
        Freq,
        Mode
    }

    /// <summary>
    /// One stored slice setup: the element of every band stack, memory, favourite and mode list,
    /// saved as XML attributes. Frequency is in MHz, filter edges and offsets in Hz; AGCMode, ToneMode
    /// and RepeaterOffsetDirection hold the radio's enum names. Entries sort by Frequency.
    /// </summary>
    public class BandFreqMode : INotifyPropertyChanged, IComparable
    {
        private string name, band, mode, rxAnt, txAnt, agcMode = "Medium", toneMode = default(FMToneMode).ToString(), fmToneValue, repeaterOffsetDirection = "Simplex";
        private double frequency, fmRepeaterOffsetFreq;
        private int filterLow, filterHigh, audioPan = 50, audioGain = 50, anfLevel, wnbLevel, nbLevel, nrLevel, apfLevel, diglOffset, diguOffset,
            rttyMark, rttyShift, ritFreq, xitFreq, agcThreshold, agcOffLevel, squelchLevel, daxChannel, panWidth;
        private bool mute, rxEqSet, rxEqIsValid, loopA, loopB, anfOn, wnbOn, nbOn, nrOn, apfOn, ritOn, xitOn, squelchOn, transmit, diversityOn, locked, writeProtect;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }

        [XmlAttribute] public string Name { get => name; set => Set(ref name, value); }
        [XmlAttribute] public string Band { get => band; set => Set(ref band, value); }
        [XmlAttribute] public double Frequency { get => frequency; set => Set(ref frequency, value); }
        public double Freq => Frequency;
        [XmlAttribute] public string Mode { get => mode; set => Set(ref mode, value); }
        [XmlAttribute] public int FilterLow { get => filterLow; set => Set(ref filterLow, value); }
        [XmlAttribute] public int FilterHigh { get => filterHigh; set => Set(ref filterHigh, value); }
        [XmlAttribute] public int AudioPan { get => audioPan; set => Set(ref audioPan, value); }
        [XmlAttribute] public int AudioGain { get => audioGain; set => Set(ref audioGain, value); }
        [XmlAttribute] public bool Mute { get => mute; set => Set(ref mute, value); }
        [XmlAttribute] public bool RxEqSet { get => rxEqSet; set => Set(ref rxEqSet, value); }
        [XmlAttribute] public bool RxEqIsValid { get => rxEqIsValid; set => Set(ref rxEqIsValid, value); }
        [XmlAttribute] public string RXAnt { get => rxAnt; set => Set(ref rxAnt, value); }
        [XmlAttribute] public string TXAnt { get => txAnt; set => Set(ref txAnt, value); }
        [XmlAttribute] public bool LoopA { get => loopA; set => Set(ref loopA, value); }
        [XmlAttribute] public bool LoopB { get => loopB; set => Set(ref loopB, value); }
        [XmlAttribute] public int ANFLevel { get => anfLevel; set => Set(ref anfLevel, value); }
        [XmlAttribute] public bool ANFOn { get => anfOn; set => Set(ref anfOn, value); }
        [XmlAttribute] public int WNBLevel { get => wnbLevel; set => Set(ref wnbLevel, value); }
        [XmlAttribute] public bool WNBOn { get => wnbOn; set => Set(ref wnbOn, value); }
        [XmlAttribute] public int NBLevel { get => nbLevel; set => Set(ref nbLevel, value); }
        [XmlAttribute] public bool NBOn { get => nbOn; set => Set(ref nbOn, value); }
        [XmlAttribute] public int NRLevel { get => nrLevel; set => Set(ref nrLevel, value); }
        [XmlAttribute] public bool NROn { get => nrOn; set => Set(ref nrOn, value); }
        [XmlAttribute] public int APFLevel { get => apfLevel; set => Set(ref apfLevel, value); }
        [XmlAttribute] public bool APFOn { get => apfOn; set => Set(ref apfOn, value); }
        [XmlAttribute] public int DIGLOffset { get => diglOffset; set => Set(ref diglOffset, value); }
        [XmlAttribute] public int DIGUOffset { get => diguOffset; set => Set(ref diguOffset, value); }
        [XmlAttribute] public int RTTYMark { get => rttyMark; set => Set(ref rttyMark, value); }
        [XmlAttribute] public int RTTYShift { get => rttyShift; set => Set(ref rttyShift, value); }
        [XmlAttribute] public int RITFreq { get => ritFreq; set => Set(ref ritFreq, value); }
        [XmlAttribute] public bool RITOn { get => ritOn; set => Set(ref ritOn, value); }
        [XmlAttribute] public int XITFreq { get => xitFreq; set => Set(ref xitFreq, value); }
        [XmlAttribute] public bool XITOn { get => xitOn; set => Set(ref xitOn, value); }
        [XmlAttribute] public int AGCThreshold { get => agcThreshold; set => Set(ref agcThreshold, value); }
        [XmlAttribute] public int AGCOffLevel { get => agcOffLevel; set => Set(ref agcOffLevel, value); }
        [XmlAttribute] public string AGCMode { get => agcMode; set => Set(ref agcMode, value); }
        [XmlAttribute] public string ToneMode { get => toneMode; set => Set(ref toneMode, value); }
        [XmlAttribute] public string FMToneValue { get => fmToneValue; set => Set(ref fmToneValue, value); }
        [XmlAttribute] public bool SquelchOn { get => squelchOn; set => Set(ref squelchOn, value); }
        [XmlAttribute] public int SquelchLevel { get => squelchLevel; set => Set(ref squelchLevel, value); }
        [XmlAttribute] public double FMRepeaterOffsetFreq { get => fmRepeaterOffsetFreq; set => Set(ref fmRepeaterOffsetFreq, value); }
        [XmlAttribute] public string RepeaterOffsetDirection { get => repeaterOffsetDirection; set => Set(ref repeaterOffsetDirection, value); }
        [XmlAttribute] public int DAXChannel { get => daxChannel; set => Set(ref daxChannel, value); }
        [XmlAttribute] public bool Transmit { get => transmit; set => Set(ref transmit, value); }
        [XmlAttribute] public bool DiversityOn { get => diversityOn; set => Set(ref diversityOn, value); }
        [XmlAttribute] public bool Lock { get => locked; set => Set(ref locked, value); }
        /// <summary>Pan width in Hz; 1 = minimum and 2 = maximum bandwidth, 0 leaves the panadapter alone.</summary>
        [XmlAttribute] public int PanWidth { get => panWidth; set => Set(ref panWidth, value); }
        /// <summary>A write-protected entry is not overwritten by later updates of its stack.</summary>
        [XmlAttribute] public bool WriteProtect { get => writeProtect; set => Set(ref writeProtect, value); }

        /// <summary>
        /// The button text: the name when there is one, else frequency and mode.
        /// </summary>
        public override string ToString() => string.IsNullOrEmpty(Name) ? Frequency.ToString() + " " + Mode : Name.Trim();

        /// <summary>
        /// Copies every stored property of source (all read/write properties of this class).
        /// </summary>
        public void Copy(BandFreqMode source)
        {
            foreach (PropertyInfo p in typeof(BandFreqMode).GetProperties())
            {
                if (p.CanRead && p.CanWrite)
                    p.SetValue(this, p.GetValue(source));
            }
        }

        /// <summary>
        /// True when the selected property holds a value (a text that is not empty, a frequency above
        /// 0), i.e. when recalling this entry should set it.
        /// </summary>
        public bool PropertyMatch(BandFreqModeProperty property)
        {
            switch (property)
            {
                case BandFreqModeProperty.Band: return !string.IsNullOrEmpty(Band);
                case BandFreqModeProperty.TXAnt: return !string.IsNullOrEmpty(TXAnt);
                case BandFreqModeProperty.RXAnt: return !string.IsNullOrEmpty(RXAnt);
                case BandFreqModeProperty.Freq: return Frequency > 0;
                default: return !string.IsNullOrEmpty(Mode);
            }
        }

        /// <summary>
        /// Loads the entry's RX equalizer setting into eq. The program names no band level of the
        /// radio's equalizer, so an entry keeps only the RxEqSet/RxEqIsValid flags and there are no
        /// levels to load.
        /// </summary>
        public void EqualizerLoad(Equalizer eq)
        {
        }

        public int CompareTo(object obj)
        {
            return Frequency.CompareTo((obj as BandFreqMode)?.Frequency ?? double.MinValue);
        }
    }
}
