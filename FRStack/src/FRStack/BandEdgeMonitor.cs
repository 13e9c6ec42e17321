using System.Threading;
using FRStack.Model;

namespace FRStack
{
    /// <summary>
    /// Band-edge alarm of the poll tick: CrossesBandEdge tells when a slice's move crossed from one band of
    /// Bands.US_Bands into another. After an alarm, HoldOff holds a one-second hold-off (null = none) so
    /// that several slices or quick moves give one sound.
    /// </summary>
    public sealed class BandEdgeMonitor
    {
        public static BandEdgeMonitor Instance { get; } = new BandEdgeMonitor();

        public Timer HoldOff;

        public bool CrossesBandEdge(int index, double oldFreq, double newFreq)
        {
            if (Bands.US_Bands.FindBandByFrequency(oldFreq) == Bands.US_Bands.FindBandByFrequency(newFreq)) return false;
            HoldOff = new Timer(_ => HoldOff = null, null, 1000, Timeout.Infinite);
            return true;
        }
    }
}
