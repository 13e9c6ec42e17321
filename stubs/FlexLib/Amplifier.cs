// Stand-in for the radio vendor's client library (a device library), written from the project's
// call sites. The amplifier attached to the stand-in radio: operate/standby state and its meters,
// which follow the radio's transmit state.
using System;
using System.Linq;

namespace Flex.Smoothlake.FlexLib
{
    public class Amplifier : ObservableObject
    {
        public delegate void MeterAddedEventHandler(Amplifier amp, Meter m);
        public delegate void MeterRemovedEventHandler(Amplifier amp, Meter m);

        public event MeterAddedEventHandler MeterAdded;
        public event MeterRemovedEventHandler MeterRemoved;

        // The meter names the project looks for.
        private readonly Meter[] meters =
        {
            new Meter("FWD_PWR", MeterUnits.Dbm, 0, 63), new Meter("AMP FWD PWR", MeterUnits.Dbm, 0, 63),
            new Meter("SWR", MeterUnits.None, 1, 3), new Meter("AMP SWR", MeterUnits.None, 1, 3),
            new Meter("TEMP", MeterUnits.None, 0, 100), new Meter("AMP FAN", MeterUnits.None, 0, 100),
            new Meter("AMP", MeterUnits.None, 0, 60), new Meter("AMP AMP", MeterUnits.None, 0, 60),
        };

        internal Amplifier()
        {
        }

        public string Model { get; } = "AMP-1";
        public string SerialNumber { get; } = "AMP-0001";
        public string IP { get; } = "127.0.0.1";
        public int Port { get; } = 9008;
        public string Ant { get; } = "ANT1";
        public bool IsOperate { get => Get<bool>(); set { if (Set(value)) OnPropertyChanged(nameof(State)); } }
        public string State => IsOperate ? "OPERATE" : "STANDBY";

        public Meter FindMeterByName(string name)
        {
            return meters.FirstOrDefault(m => m.Name == name);
        }

        // Forward power in watts; the power meters read dBm, the SWR meters the return loss in dB
        // (forward over reflected power; the load sends back 1% of it: 20 dB, SWR 1.2).
        internal void Report(float forward, bool transmitting)
        {
            float dbm = forward > 0 ? (float)(10 * Math.Log10(forward) + 30) : 0f;
            float reflected = forward / 100;
            foreach (Meter m in meters)
                m.Report(m.Units == MeterUnits.Dbm ? dbm : m.Name.EndsWith("SWR") ? (transmitting && forward > 0 ? (float)(10 * Math.Log10(forward / reflected)) : 0f) : 0f);
        }
    }
}
