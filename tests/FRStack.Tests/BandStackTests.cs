using System.IO;
using System.Linq;
using FRStack.Model;
using Xunit;

namespace FRStack.Tests
{
    public class BandStackTests
    {
        static BandFreqMode Entry(double mhz, string mode) => new BandFreqMode { Frequency = mhz, Mode = mode };

        [Fact]
        public void UpdateMruFrequencyFilesEntriesByBandAndKeepsProtectedOnes()
        {
            var stacks = new SortedObservableCollection<BandStackMRU>();
            Assert.True(stacks.UpdateMruFrequency(Entry(14.2, "USB"), 10, 0.001));
            Assert.True(stacks.UpdateMruFrequency(Entry(7.1, "LSB"), 10, 0.001));
            Assert.False(stacks.UpdateMruFrequency(Entry(4e6, "USB"), 10, 0.001));

            string band20 = Bands.US_Bands.FindBandByFrequency(14.2).Name;
            Assert.Equal(new[] { Bands.US_Bands.FindBandByFrequency(7.1).Name, band20 }, stacks.Select(s => s.Name));

            // within the match window the entry is overwritten, not added
            Assert.True(stacks.UpdateMruFrequency(Entry(14.2005, "CW"), 10, 0.001));
            BandStackMRU mru = stacks.FindMruByName(band20);
            Assert.Equal("CW", Assert.Single(mru.Stack).Mode);

            stacks.ResetMruFrequency(mru.Stack[0]);
            Assert.False(stacks.UpdateMruFrequency(Entry(14.2, "AM"), 10, 0.001));
            // a full stack whose only entry is protected takes nothing either
            Assert.False(stacks.UpdateMruFrequency(Entry(14.3, "AM"), 1, 0.001));
            Assert.Equal(14.2005, Assert.Single(mru.Stack).Frequency);
            Assert.Equal("CW", mru.Stack[0].Mode);
        }

        [Fact]
        public void SavedSetLoadsBackEqual()
        {
            var set = new BandStacks();
            BandFreqMode cw = Entry(14.025, "CW");
            cw.FilterLow = -250;
            cw.FilterHigh = 250;
            set.stacks.UpdateMruFrequency(cw, 10, 0.001);
            BandFreqMode named = Entry(7.074, "DIGU");
            named.Name = "FT8";
            set.memories.UpdateStackFrequency(named, 10, true);
            set.UpdateFavorites();
            set.modes.Add(new BandFreqMode { Name = "RTTY", Mode = "RTTY", RTTYMark = 2125, RTTYShift = 170 });
            set.scanBanks.AddOrUpdateStack(0, cw, 10, "bank");
            set.scanSettings.ScanDwell = 7;
            set.ProgramsToLaunch.Add(new ProgramLaunch { Name = "logger", Filename = "log.exe", Show = 1 });

            string first = Path.GetTempFileName(), second = Path.GetTempFileName();
            try
            {
                set.Save(first);
                var back = new BandStacks();
                back.Load(first, false);
                back.Save(second);

                Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));
                Assert.Equal(new[] { 1, 1, 1, 1, 1, 1 }, new[] { back.stacks.Count, back.favorites.Count, back.modes.Count,
                    back.memories.Count, back.scanBanks.Count, back.ProgramsToLaunch.Count });
                Assert.Equal(-250, back.stacks[0].Stack[0].FilterLow);
                Assert.True(back.memories[0].Stack[0].WriteProtect);
                Assert.Equal("FT8", back.favorites[0].Name);
                Assert.Equal(7, back.scanSettings.ScanDwell);
            }
            finally
            {
                File.Delete(first);
                File.Delete(second);
            }
        }
    }
}
