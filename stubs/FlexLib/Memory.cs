// Stand-in for the radio vendor's client library (a device library), written from the project's
// call sites. A memory channel of the stand-in radio: the settings of the slice it was made from.
namespace Flex.Smoothlake.FlexLib
{
    public class Memory
    {
        private readonly Radio radio;

        internal Memory(Radio radio, int index, Slice slice, string owner)
        {
            this.radio = radio;
            Index = index;
            Owner = owner ?? string.Empty;
            if (slice == null)
                return;
            Freq = slice.Freq;
            Mode = slice.DemodMode;
            RXFilterLow = slice.FilterLow;
            RXFilterHigh = slice.FilterHigh;
            OffsetDirection = slice.RepeaterOffsetDirection;
            RepeaterOffset = slice.FMRepeaterOffsetFreq;
            ToneMode = slice.ToneMode;
            ToneValue = slice.FMToneValue;
            SquelchOn = slice.SquelchOn;
            SquelchLevel = slice.SquelchLevel;
            Step = slice.TuneStep;
            RTTYMark = slice.RTTYMark;
            RTTYShift = slice.RTTYShift;
            DIGLOffset = slice.DIGLOffset;
            DIGUOffset = slice.DIGUOffset;
        }

        public int Index { get; }
        /// <summary>
        /// Name and Group are always empty in this stub and cannot be set, while the real library
        /// lets a memory be named and grouped.
        /// </summary>
        public string Name { get; } = string.Empty;
        public string Group { get; } = string.Empty;
        public string Owner { get; }
        public double Freq { get; }
        public string Mode { get; }
        public int RXFilterLow { get; }
        public int RXFilterHigh { get; }
        public FMTXOffsetDirection OffsetDirection { get; }
        public double RepeaterOffset { get; }
        public FMToneMode ToneMode { get; }
        public string ToneValue { get; }
        public bool SquelchOn { get; }
        public int SquelchLevel { get; }
        public int Step { get; }
        public int RTTYMark { get; }
        public int RTTYShift { get; }
        public int DIGLOffset { get; }
        public int DIGUOffset { get; }

        // Recalls the memory into the active slice.
        public void Select()
        {
            Slice slice = radio.ActiveSlice;
            if (slice == null)
                return;
            slice.Freq = Freq;
            slice.DemodMode = Mode;
            slice.UpdateFilter(RXFilterLow, RXFilterHigh);
            slice.RepeaterOffsetDirection = OffsetDirection;
            slice.FMRepeaterOffsetFreq = RepeaterOffset;
            slice.ToneMode = ToneMode;
            slice.FMToneValue = ToneValue;
            slice.SquelchOn = SquelchOn;
            slice.SquelchLevel = SquelchLevel;
            slice.TuneStep = Step;
            slice.RTTYMark = RTTYMark;
            slice.RTTYShift = RTTYShift;
            slice.DIGLOffset = DIGLOffset;
            slice.DIGUOffset = DIGUOffset;
        }

        public void Remove()
        {
            radio.RemoveMemory(this);
        }
    }
}
