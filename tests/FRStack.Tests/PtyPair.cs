using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

namespace FRStack.Tests
{
    /// <summary>A virtual serial cable: socat joins two ptys; Near is given to the code, Far plays the device.</summary>
    public sealed class PtyPair : IDisposable
    {
        readonly Process socat;
        public string Near { get; }
        public string Far { get; }

        public PtyPair()
        {
            socat = Process.Start(new ProcessStartInfo("socat", "-d -d pty,raw,echo=0 pty,raw,echo=0")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
            });
            var names = new string[2];
            for (int i = 0; i < 2;)
            {
                var line = socat.StandardError.ReadLine() ?? throw new InvalidOperationException("socat ended");
                var m = Regex.Match(line, @"PTY is (\S+)");
                if (m.Success) names[i++] = m.Groups[1].Value;
            }
            Near = names[0];
            Far = names[1];
        }

        /// <summary>Opens the far end (socat made it raw).</summary>
        public FileStream OpenFar() => new FileStream(Far, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);

        /// <summary>Reads exactly count bytes from the far end, or fails after the timeout.</summary>
        public static byte[] ReadBytes(Stream far, int count, int timeoutMs = 5000)
        {
            var buf = new byte[count];
            var read = Task.Run(() => { for (int n = 0; n < count;) n += far.Read(buf, n, count - n); });
            if (!read.Wait(timeoutMs)) throw new TimeoutException("expected " + count + " bytes");
            return buf;
        }

        public void Dispose()
        {
            try { if (!socat.HasExited) socat.Kill(); } catch (InvalidOperationException) { }
            socat.Dispose();
        }
    }
}
