// Stand-in for the radio vendor's client library (a device library), written from the project's
// call sites. A meter of the stand-in radio or amplifier; DataReady is raised with each new reading.
namespace Flex.Smoothlake.FlexLib
{
    public class Meter
    {
        public delegate void DataReadyEventHandler(Meter meter, float data);

        public event DataReadyEventHandler DataReady;

        internal Meter(string name, MeterUnits units, double low, double high)
        {
            Name = name;
            Units = units;
            Low = low;
            High = high;
        }

        public string Name { get; }
        public MeterUnits Units { get; }
        public double Low { get; }
        public double High { get; }

        internal void Report(float value)
        {
            DataReady?.Invoke(this, value);
        }
    }
}
