// Stand-in for the radio vendor's client library (a device library), written from the project's
// call sites. A panadapter of the stand-in radio: its settings are kept in memory.
namespace Flex.Smoothlake.FlexLib
{
    public class Panadapter : ObservableObject
    {
        private readonly Radio radio;

        internal Panadapter(Radio radio, uint streamID, uint clientHandle)
        {
            this.radio = radio;
            StreamID = streamID;
            ClientHandle = clientHandle;
            CenterFreq = 14.1;
            Bandwidth = 0.2;
            Band = "20";
        }

        internal uint ClientHandle { get; }
        public uint StreamID { get; }
        public double CenterFreq { get => Get<double>(); set => Set(value); }
        public double Bandwidth { get => Get<double>(); set => Set(value); }
        public double MinBandwidth { get; } = 0.001;
        public double MaxBandwidth { get; } = 14.0;
        public bool AutoCenter { get => Get<bool>(); set => Set(value); }
        public bool IsBandZoomOn { get => Get<bool>(); set => Set(value); }
        public bool IsSegmentZoomOn { get => Get<bool>(); set => Set(value); }
        public string Band { get => Get<string>(); set => Set(value); }
        public int RFGain { get => Get<int>(); set => Set(value); }
        public int RFGainLow { get => Get<int>(); private set => Set(value); }
        public int RFGainHigh { get => Get<int>(); private set => Set(value); }
        public int RFGainStep { get => Get<int>(); private set => Set(value); }

        // The gain range is known once asked for.
        public void GetRFGainInfo()
        {
            RFGainLow = -10;
            RFGainHigh = 30;
            RFGainStep = 10;
        }

        public void Close()
        {
            radio.RemovePanadapter(this);
        }
    }
}
