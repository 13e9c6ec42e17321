// Stand-in for the radio vendor's client library (a device library), written from the project's
// call sites. A spot shown on the stand-in radio's panadapters; the project fills it in and hands it
// to Radio.RequestSpot.
using System;

namespace Flex.Smoothlake.FlexLib
{
    public class Spot
    {
        private Radio radio;

        public int Index { get; private set; }
        public string Source { get; set; }
        public string Callsign { get; set; }
        public string SpotterCallsign { get; set; }
        public string Comment { get; set; }
        public string Mode { get; set; }
        public string Color { get; set; }
        public string BackgroundColor { get; set; }
        public string TriggerAction { get; set; }
        public double RXFrequency { get; set; }
        public double TXFrequency { get; set; }
        public int Priority { get; set; }
        public int LifetimeSeconds { get; set; }
        public DateTime Timestamp { get; set; }

        internal void Attach(Radio radio, int index)
        {
            this.radio = radio;
            Index = index;
        }

        public void Remove()
        {
            radio?.RemoveSpot(this);
        }

        // Clicking a spot: a TUNE action tunes the active slice to it.
        public void Trigger()
        {
            Slice slice = radio?.ActiveSlice;
            if (slice != null && (TriggerAction ?? string.Empty).Contains("TUNE"))
                slice.Freq = RXFrequency;
        }
    }
}
