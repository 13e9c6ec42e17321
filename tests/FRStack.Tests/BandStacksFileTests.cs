/*
 * Round-trips a BandStacks set through its file format. Every list the set holds gets one entry,
 * and the set is saved, loaded into a fresh instance and saved again. The two files must match as
 * text, and the reloaded counts, filter, protection, favourite identity and scan dwell are checked
 * as well.
 */
using System.IO;
using FRStack.Model;
using Xunit;

namespace FRStack.Tests
{
    public class BandStacksFileTests
    {
        static BandFreqMode Entry(double mhz, string mode) => new BandFreqMode { Frequency = mhz, Mode = mode };

        [Fact]
        public void SavedSetLoadsBackEqual()
        {
            var set = new BandStacks();
            BandFreqMode cw = Entry(14.025, "CW");
            cw.FilterLow = -250;
            cw.FilterHigh = 250;
            // The stack is empty, so this CW entry opens its band's stack with a 10-entry limit
            // and a 0.001 MHz match window.
            set.stacks.UpdateMruFrequency(cw, 10, 0.001);
            BandFreqMode named = Entry(7.074, "DIGU");
            named.Name = "FT8";
            // The final true is expected to protect the memory, since the loaded copy's
            // WriteProtect is asserted below.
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
                // The reloaded set is saved again, so the text comparison covers everything the
                // format writes and not only the fields asserted.
                back.Load(first, false);
                back.Save(second);

                // Equal files mean loading loses or reorders nothing that saving writes.
                Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));
                Assert.Equal(new[] { 1, 1, 1, 1, 1, 1 }, new[] { back.stacks.Count, back.favorites.Count, back.modes.Count,
                    back.memories.Count, back.scanBanks.Count, back.ProgramsToLaunch.Count });
                Assert.Equal(-250, back.stacks[0].Stack[0].FilterLow);
                Assert.True(back.memories[0].Stack[0].WriteProtect);
                // a favourite is the named memory itself, so naming/unnaming it acts on the memory
                Assert.Same(back.memories[0].Stack[0], back.favorites[0]);
                Assert.Equal(7, back.scanSettings.ScanDwell);
            }
            finally
            {
                // The temporary files are deleted even when an assertion fails.
                File.Delete(first);
                File.Delete(second);
            }
        }
    }
}
