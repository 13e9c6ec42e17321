/*
 * Checks the band-stack model and memory recall against FlexLib slices. UpdateMruFrequency files
 * each entry into a per-band MRU stack, overwrites an entry inside the match window, and refuses
 * entries once ResetMruFrequency has protected the stack's entry. ApplyModeToSlice pushes a stored
 * frequency, mode, filter and FM settings onto a live slice. The class joins the StandInRadio
 * collection, so xUnit runs it one at a time with the other classes that share that radio.
 */
using System.Linq;
using Flex.Smoothlake.FlexLib;
using FRStack.Model;
using Xunit;

namespace FRStack.Tests
{
    [Collection(StandInRadio.Name)]
    public class BandStackTests
    {
        /// <summary>
        /// Builds an unnamed entry from a frequency in MHz and a demodulation mode, leaving filters
        /// and the other fields unset.
        /// </summary>
        static BandFreqMode Entry(double mhz, string mode) => new BandFreqMode { Frequency = mhz, Mode = mode };

        [Fact]
        public void UpdateMruFrequencyFilesEntriesByBandAndKeepsProtectedOnes()
        {
            var stacks = new SortedObservableCollection<BandStackMRU>();
            Assert.True(stacks.UpdateMruFrequency(Entry(14.2, "USB"), 10, 0.001));
            Assert.True(stacks.UpdateMruFrequency(Entry(7.1, "LSB"), 10, 0.001));
            // 4e6 is read as MHz like the other values, so the test expects it to fall in no band
            // and be refused.
            Assert.False(stacks.UpdateMruFrequency(Entry(4e6, "USB"), 10, 0.001));

            string band20 = Bands.US_Bands.FindBandByFrequency(14.2).Name;
            // The collection is sorted, so the 7.1 MHz band's stack comes first although it was
            // added second.
            Assert.Equal(new[] { Bands.US_Bands.FindBandByFrequency(7.1).Name, band20 }, stacks.Select(s => s.Name));

            // within the match window the entry is overwritten, not added
            Assert.True(stacks.UpdateMruFrequency(Entry(14.2005, "CW"), 10, 0.001));
            BandStackMRU mru = stacks.FindMruByName(band20);
            Assert.Equal("CW", Assert.Single(mru.Stack).Mode);

            // Protects the single entry in this band's stack. After that, 14.2 lies inside the
            // window of the 14.2005 entry (0.0005 apart against 0.001), yet the update is refused,
            // and the stored mode stays CW.
            stacks.ResetMruFrequency(mru.Stack[0]);
            Assert.False(stacks.UpdateMruFrequency(Entry(14.2, "AM"), 10, 0.001));
            // a full stack whose only entry is protected takes nothing either
            Assert.False(stacks.UpdateMruFrequency(Entry(14.3, "AM"), 1, 0.001));
            Assert.Equal(14.2005, Assert.Single(mru.Stack).Frequency);
            Assert.Equal("CW", mru.Stack[0].Mode);
        }

        [Fact]
        public void MemoryRecalledOntoSliceSetsFrequencyModeAndFilter()
        {
            Radio radio = StandInRadio.Connected();
            // Opens a second slice on the first panadapter at 7.2 MHz LSB on ANT1. The finally
            // block closes it so later tests in the collection find the radio as before.
            Slice slice = radio.RequestSliceBlocking(radio.PanadapterList[0], 7.2, "LSB", "ANT1", false);
            try
            {
                var memory = new BandFreqMode { Name = "FT8", Frequency = 14.074, Mode = "DIGU", FilterLow = 100, FilterHigh = 3100 };
                memory.ApplyModeToSlice(slice, false);
                // All four values are compared in one array, so a failure shows frequency, mode
                // and both filter edges together.
                Assert.Equal(new object[] { 14.074, "DIGU", 100, 3100 }, new object[] { slice.Freq, slice.DemodMode, slice.FilterLow, slice.FilterHigh });

                // an entry without a frequency (a mode) keeps the slice where it is
                new BandFreqMode { Mode = "CW", FilterLow = -250, FilterHigh = 250 }.ApplyModeToSlice(slice, false);
                Assert.Equal(new object[] { 14.074, "CW", -250, 250 }, new object[] { slice.Freq, slice.DemodMode, slice.FilterLow, slice.FilterHigh });

                // an FM entry brings its squelch and repeater offset
                new BandFreqMode { Frequency = 146.94, Mode = "FM", SquelchOn = true, SquelchLevel = 40, RepeaterOffsetDirection = "Down" }.ApplyModeToSlice(slice, false);
                Assert.Equal(new object[] { 40, FMTXOffsetDirection.Down }, new object[] { slice.SquelchLevel, slice.RepeaterOffsetDirection });
            }
            finally
            {
                slice.Close();
            }
        }
    }
}
