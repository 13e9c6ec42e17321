using Xunit;

namespace FRStack.Tests
{
    /// <summary>The slice filter presets (the receiver panel's buttons and the command server's filter choice).</summary>
    public class FilterPresetTests
    {
        static RadioFilterViewModel Preset(string mode)
        {
            var preset = new RadioFilterViewModel { Mode = mode, DIGUOffset = 1500, DIGLOffset = 1500 };
            preset.LoadFromRadio(null, null);  // also loads the mode's button labels
            return preset;
        }

        [Fact]
        public void AnAppliedPresetIsTheHighlightedOneAndLabelledFromItsTable()
        {
            foreach (string mode in new[] { "SAM", "AM", "USB" })
            {
                RadioFilterViewModel preset = Preset(mode);
                preset.ApplyPresetFilter(3);
                Assert.Equal(3, preset.PresetFilterIndex);
            }
            // USB applies the digital table, so its buttons name that table's presets.
            Assert.Equal("1k", Preset("USB").Filter3Str);
        }
    }
}
