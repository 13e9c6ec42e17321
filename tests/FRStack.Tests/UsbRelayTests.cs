/*
 * Runs UsbRelay.exe under mono against one side of a pseudo-terminal pair and checks the bytes
 * read from the other side, the printed messages and the exit codes. The cases include exits that
 * happen before any port is opened.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace FRStack.Tests
{
    public class UsbRelayTests
    {
        static Process Run(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UsbRelay.exe");
            var p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            // The process must end within 20 s, and its output is read only after it exits.
            Assert.True(p.WaitForExit(20000));
            return p;
        }

        /// <summary>
        /// The exit status arrives as 0 to 255, so the cast to sbyte turns 255 into -1 and 254 into
        /// -2.
        /// </summary>
        static int ExitCode(Process p) => unchecked((sbyte)p.ExitCode);

        [Fact]
        public void OnAndTogWriteRelayFramesToThePort()
        {
            using (var pair = new PtyPair())
            using (var far = pair.OpenFar())
            {
                var on = Run("on", pair.Near);
                Assert.Equal(1, ExitCode(on));
                Assert.Contains("set on", on.StandardOutput.ReadToEnd());
                Assert.Equal(new byte[] { 0xA0, 0x01, 0x01, 0xA2 }, PtyPair.ReadBytes(far, 4));

                var tog = Run("TOG", pair.Near);
                Assert.Equal(1, ExitCode(tog));
                Assert.Contains("toggled", tog.StandardOutput.ReadToEnd());
                // TOG writes three four-byte frames, and the middle one matches the frame that on
                // wrote.
                Assert.Equal(new byte[] { 0xA0, 0x01, 0x00, 0xA1, 0xA0, 0x01, 0x01, 0xA2, 0xA0, 0x01, 0x00, 0xA1 },
                    PtyPair.ReadBytes(far, 12));
            }
        }

        [Fact]
        public void BadValueExitsBeforeThePortAndBadPortExitsWithSerialError()
        {
            // The invalid value is rejected with -1 before the nonexistent port is tried, unlike
            // in the last case.
            var bad = Run("maybe", "/dev/no-such-port");
            Assert.Equal(-1, ExitCode(bad));
            Assert.Contains("is not a valid value", bad.StandardError.ReadToEnd());

            var usage = Run("on");
            Assert.Equal(-1, ExitCode(usage));

            var port = Run("off", "/dev/no-such-port");
            Assert.Equal(-2, ExitCode(port));
            Assert.Contains("is not a valid COM PORT", port.StandardError.ReadToEnd());
        }
    }
}
