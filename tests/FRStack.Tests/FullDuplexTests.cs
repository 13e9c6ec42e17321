using Flex.Smoothlake.FlexLib;
using Xunit;
using static FRStack.Tests.StandInRadio;

namespace FRStack.Tests
{
    [Collection(StandInRadio.Name)]
    public class FullDuplexTests
    {
        [Fact]
        public void ReceiverOnEndangeredAntennaMakesTheRuleActAsSet()
        {
            Radio radio = Connected();
            Slice tx = radio.TransmitSlice;
            Slice rx = radio.RequestSliceBlocking(tx.Panadapter, tx.Freq + 0.01, "CW", "ANT1", false);
            try
            {
                tx.TXAnt = Text(-648327480);
                rx.RXAnt = Text(-648327427);
                radio.FullDuplexEnabled = true;

                // a safe setup (receive antenna not protected) leaves the radio alone
                var unprotected = new FullDuplexSettings { Enabled = Text(-648339375), Ant1 = true };
                Assert.False(unprotected.ApplyFullDuplexRouting(radio));
                Assert.True(radio.FullDuplexEnabled);

                // the FDX switch turns full duplex off, and on again once the danger is gone
                var fdx = new FullDuplexSettings { Enabled = Text(-648339375), Ant2 = true };
                Assert.True(fdx.ApplyFullDuplexRouting(radio));
                Assert.False(radio.FullDuplexEnabled);
                rx.RXAnt = tx.TXAnt;
                Assert.False(fdx.ApplyFullDuplexRouting(radio));
                Assert.True(radio.FullDuplexEnabled);

                // the RX A switch moves the endangered receiver to RX A instead
                rx.RXAnt = Text(-648327427);
                var rxa = new FullDuplexSettings { Enabled = Text(-648339332), Ant2 = true };
                rxa.ApplyFullDuplexRouting(radio);
                Assert.Equal(Text(-648339352), rx.RXAnt);
                Assert.True(radio.FullDuplexEnabled);
                Assert.False(radio.TXInhibit);
            }
            finally
            {
                rx.Close();
                radio.FullDuplexEnabled = false;
            }
        }
    }
}
