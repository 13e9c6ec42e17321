/*
 * Wraps one FlexLib Slice and exposes its tuning, filter, audio, antenna and state values under
 * upper-case names, with value types made nullable.
 */
using Flex.Smoothlake.FlexLib;

namespace FRStack.Models
{
    public class SliceInfo
    {
        private Slice fslice;

        public SliceInfo(Slice slice)
        {
            fslice = slice;
        }

        /// <summary>
        /// Each value reads from the slice on every access, and yields null when no slice was given.
        /// </summary>
        public string LETTER => fslice?.Letter;
        public int? INDEX => fslice?.Index;
        public double? FREQ => fslice?.Freq;
        public string MODE => fslice?.DemodMode;
        public int? FILTERLOW => fslice?.FilterLow;
        public int? FILTERHIGH => fslice?.FilterHigh;
        public int? TUNESTEP => fslice?.TuneStep;
        public bool? ACTIVE => fslice?.Active;
        /// <summary>
        /// True when this slice is the radio's transmit slice.
        /// </summary>
        public bool? TX => fslice?.IsTransmitSlice;
        public bool? MUTE => fslice?.Mute;
        public bool? LOCK => fslice?.Lock;
        public string RXANT => fslice?.RXAnt;
        public string TXANT => fslice?.TXAnt;
        public int? VOL => fslice?.AudioGain;
        public int? PAN => fslice?.AudioPan;
        /// <summary>
        /// The AGC mode enum is given as its name text.
        /// </summary>
        public string AGC => fslice?.AGCMode.ToString();
        public int? DAXCH => fslice?.DAXChannel;
    }
}
