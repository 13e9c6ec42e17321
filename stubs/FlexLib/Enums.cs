// Stand-in for the radio vendor's client library (a device library), written from the project's
// call sites: the enums and the members that the project names.
namespace Flex.Smoothlake.FlexLib
{
    public enum InterlockState { Ready, PTTRequested, Transmitting }

    public enum ATUTuneStatus { NotStarted, InProgress, Successful, FailBypass, ManualBypass }

    // The project spells dBm both ways; both names stand for the same unit.
    public enum MeterUnits { None, Dbm, dBm = Dbm }

    public enum EqualizerSelect { RX, TX }

    public enum AGCMode { None, Off, Slow, Medium, Fast }

    public enum FMTXOffsetDirection { Simplex, Down, Up }

    public enum FMToneMode { Off, CTCSS_TX }

    // The project only compares with the raw value 6.
    public enum PTTSource { None }

    public enum MessageSeverity { Info }
}
