/*
 * Tests device control over a PtyPair serial link: the SPE amplifier's status poll and operate
 * key, the tune claim in ConfigStore, and the SteppIR controller following the transmit slice.
 * Each serial test stores the near pty name in a setting and opens the device from that setting.
 * It then plays the device from the far end, and in finally closes the device and blanks the
 * setting so later tests in the shared collection do not open it.
 */
using System.Text;
using System.Threading;
using FRStack.SPE;
using FRStack.STEPPIR;
using Xunit;

namespace FRStack.Tests
{
    [Collection(StandInRadio.Name)]
    public class DeviceTests
    {
        [Fact]
        public void SpeStatusPollReadsAFrameInPiecesAndOperateSendsItsKey()
        {
            using (var pair = new PtyPair())
            using (var far = pair.OpenFar())
            {
                StandInRadio.SetSetting("SPEComPort", pair.Near);
                SPEAmplifier.OpenAmp();
                try
                {
                    var amp = SPEAmplifier.Instance;
                    var status = Encoding.ASCII.GetBytes("13K,O,T,A,2,20m,1a,3r,M,0450,1.20,1.35,48.5,12.3");
                    // Only the frame's header and the first status character are written before
                    // the first poll, so that poll sees a partial frame and the amplifier must not
                    // be valid yet. The rest of the status text is written next.
                    far.Write(new byte[] { 0xAA, 0xAA, 0xAA, (byte)status.Length, (byte)'1' }, 0, 5);
                    amp.GetStatus();
                    Assert.False(amp.IsValid);
                    far.Write(status, 1, status.Length - 1);
                    // Counts GetStatus calls, starting at 1 for the call already made. The loop
                    // stops after 50 calls or once the frame is complete.
                    int polls = 1;
                    for (; polls < 50 && !amp.IsValid; polls++)
                    {
                        Thread.Sleep(100);
                        amp.GetStatus();
                    }
                    Assert.Equal("13K", amp.Model);
                    Assert.True(amp.Operate && amp.TX);
                    Assert.Equal(2, amp.Input);
                    Assert.Equal(3, amp.RXAntenna);
                    Assert.Equal(450, amp.OutputPower);
                    Assert.Equal(1.35, amp.SWR_Antenna);
                    Assert.Equal(12.3, amp.I_PA);
                    // Each GetStatus call is expected to have sent one 6-byte poll frame, so
                    // exactly that many frames are read back from the far end.
                    for (int i = 0; i < polls; i++)
                        Assert.Equal(new byte[] { 0x55, 0x55, 0x55, 1, 0x90, 0x90 }, PtyPair.ReadBytes(far, 6));

                    amp.PressOperate();
                    Assert.Equal(new byte[] { 0x55, 0x55, 0x55, 1, 0x0D, 0x0D }, PtyPair.ReadBytes(far, 6));
                }
                finally
                {
                    SPEAmplifier.CloseAmp();
                    StandInRadio.SetSetting("SPEComPort", string.Empty);
                }
            }
        }

        [Fact]
        public void TuneClaimedByOneUserIsRefusedToAnother()
        {
            var store = ConfigStore.Instance;
            // With no tune claimed, the request is allowed (1). Once TuneState is set, the same
            // request is refused (0).
            Assert.Equal(1, store.CheckSO2ROptions(null, true, "other client asks to tune"));
            store.TuneState = ConfigStore.tuneCommand.FRStackSetTuneOn; // claimed as the REST tune does
            try
            {
                Assert.Equal(0, store.CheckSO2ROptions(null, true, "other client asks to tune"));
            }
            finally
            {
                // Reset so the claim does not carry over into other tests.
                store.TuneState = ConfigStore.tuneCommand.TuneState0;
            }
        }

        [Fact]
        public void SteppIrFollowsTheTransmitSliceUntilTheStatusMatches()
        {
            using (var pair = new PtyPair())
            using (var far = pair.OpenFar())
            {
                var config = new SteppIR.SteppIrConfig();
                config.setPortName(pair.Near);
                StandInRadio.SetSetting("SteppIRComPort", SteppIR.MakeConfig(config));
                SteppIR.LoadConfig();
                try
                {
                    var slice = StandInRadio.Connected().TransmitSlice;
                    slice.Freq = 14.2;

                    // Before any status has come from the controller, checking the slice sends one
                    // 9-byte command frame.
                    SteppIR.CheckSlice(slice);
                    var go = new byte[] { (byte)'@', (byte)'A', 0x00, 0x15, 0xAA, 0xE0, 0x00, (byte)'F', 13 };
                    Assert.Equal(go, PtyPair.ReadBytes(far, 9));

                    // the controller reports 14.2 MHz, reversed, elements moving: nothing to resend
                    far.Write(new byte[] { (byte)'@', (byte)'S', 0x00, 0x15, 0xAA, 0xE0, 0x40, 0x01, 13 }, 0, 9);
                    Thread.Sleep(200);
                    // The status frame has had 200 ms to be read. Checking again then sends a
                    // 9-byte frame whose eighth byte is '?' instead of the 'F' in the first
                    // command.
                    SteppIR.CheckSlice(slice);
                    Assert.True(SteppIR.Instance.TxInhibit);
                    Assert.Equal("Reverse", SteppIR.Instance.AntStateStr);
                    Assert.Equal((byte)'?', PtyPair.ReadBytes(far, 9)[7]);
                }
                finally
                {
                    SteppIR.CloseSIR();
                    StandInRadio.SetSetting("SteppIRComPort", string.Empty);
                }
            }
        }
    }
}
