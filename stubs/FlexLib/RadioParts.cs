// Stand-in for the radio vendor's client library (a device library), written from the project's
// call sites. Small parts of the stand-in radio: GUI client stations, equalizers, notch filters,
// transverters and TX band settings.
namespace Flex.Smoothlake.FlexLib
{
    public class GUIClient
    {
        internal GUIClient(uint clientHandle, string clientID, string station)
        {
            ClientHandle = clientHandle;
            ClientID = clientID;
            Station = station;
        }

        public uint ClientHandle { get; }
        public string ClientID { get; }
        public string Station { get; }
    }

    public class Equalizer : ObservableObject
    {
        internal Equalizer(EqualizerSelect select)
        {
            EQ_select = select;
        }

        public EqualizerSelect EQ_select { get; }
    }

    public class TNF
    {
        private readonly Radio radio;

        internal TNF(Radio radio, uint id)
        {
            this.radio = radio;
            ID = id;
        }

        public uint ID { get; }

        public void Close()
        {
            radio.RemoveTNF(this);
        }
    }

    // The stand-in radio has no transverters.
    public class Xvtr
    {
        internal Xvtr()
        {
        }

        public string Name { get; }
        public int Index { get; }
    }

    public class TxBandSettings
    {
        internal TxBandSettings(int bandId, string bandName)
        {
            BandId = bandId;
            BandName = bandName;
        }

        public int BandId { get; }
        public string BandName { get; }
    }
}
