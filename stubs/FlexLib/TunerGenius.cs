// Stand-in for the radio vendor's client library (a device library), written from the project's
// call sites. The network antenna tuner found beside the stand-in radio: connection and bypass state
// only (nothing is tuned).
namespace Flex.Smoothlake.FlexLib
{
    public class TunerGeniusStatus : ObservableObject
    {
        public bool Bypass { get => Get<bool>(); protected set => Set(value); }
    }

    public class TunerGenius : TunerGeniusStatus
    {
        internal TunerGenius(string serialNumber, string nickname)
        {
            SerialNumber = serialNumber;
            Nickname = nickname;
        }

        public string SerialNumber { get; }
        public string Nickname { get; }
        public bool Connected { get => Get<bool>(); private set => Set(value); }

        // The stand-in has no status to poll, so the poll rate is not used.
        public void Connect(int pollRate)
        {
            Connected = true;
        }

        public void Disconnect()
        {
            Connected = false;
        }

        public void ToggleBypass()
        {
            Bypass = !Bypass;
        }

        // A tune puts the tuner in line.
        public void StartAutoTune()
        {
            Bypass = false;
        }
    }
}
