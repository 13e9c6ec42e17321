using System;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Threading;
using Flex.Smoothlake.FlexLib;
using FRStack.Properties;

namespace FRStack.STEPPIR
{
    /// <summary>
    /// Serial link to the SteppIR antenna controller; the port settings are SteppIRComPort (see
    /// MakeConfig). The antenna follows one slice (FollowAnt: 0 = the transmit slice, 1..8 = slice
    /// A..H) unless IsFrstackTrackManual is set.
    /// Every frame, both ways, is 9 bytes: '@', kind, frequency in 10 Hz units (4 bytes, big-endian),
    /// direction (00 forward, 40 reverse, 80 bidirectional or 3/4 wave), command or flags, CR.
    /// To the controller, kind 'A' with command 'F' (go to frequency and direction), 'H' (home),
    /// 'C' (calibrate), 'T' / 't' (autotrack on / off) or '?' (send status).
    /// From the controller, kind 'S' (status) with flags bit 0 = elements moving (transmit
    /// inhibit), bit 1 = autotrack on.
    /// </summary>
    public sealed class SteppIR
    {
        public static SteppIR Instance { get; } = new SteppIR();

        readonly object sync = new object();
        SerialPort port;
        int delay, followAnt;
        double sliceKHz;

        public bool IsValid => port != null;
        public bool IsFrstackTrackManual { get; set; }
        public string IsFrstackTrackManualStr => IsFrstackTrackManual ? "Manual" : "Track";
        public bool Autotrack { get; private set; }
        public bool TxInhibit { get; private set; }
        /// <summary>Direction byte of the antenna.</summary>
        public byte AntState { get; private set; }
        public string AntStateStr => AntState == 0x40 ? "Reverse" : AntState == 0x80 ? "BiDir" : "Forward";
        /// <summary>Antenna frequency in kHz.</summary>
        public int StepFreq { get; private set; }
        public string DispStepFreq => StepFreq.ToString(CultureInfo.InvariantCulture);
        public string DispSliceFreq { get; private set; } = string.Empty;
        public string FollowAntStr => followAnt == 0 ? "T" : ((char)('A' + followAnt - 1)).ToString();

        /// <summary>Port settings kept in SteppIRComPort; handshake, data bits and delay are combo indices.</summary>
        public sealed class SteppIrConfig
        {
            string portName;
            int baudRate = 9600, handshake, dataBits, delayBetweenCommands;
            Parity parity;
            StopBits stopBits = StopBits.One;
            bool useRTS, useDTROnOpen;

            public string getPortName() => portName;
            public void setPortName(string value) => portName = value;
            public int getBaudRate() => baudRate;
            public void setBaudRate(int value) => baudRate = value;
            public Parity getParity() => parity;
            public void setParity(Parity value) => parity = value;
            public StopBits getStopBits() => stopBits;
            public void setStopBits(StopBits value) => stopBits = value;
            /// <summary>Index of None, XOnXOff, RequestToSend, RequestToSendXOnXOff.</summary>
            public int getHandshake() => handshake;
            public void setHandshake(int value) => handshake = value;
            public bool getUseRTS() => useRTS;
            public void setUseRTS(bool value) => useRTS = value;
            public bool getUseDTROnOpen() => useDTROnOpen;
            public void setUseDTROnOpen(bool value) => useDTROnOpen = value;
            /// <summary>0 = 8 data bits, 1 = 7.</summary>
            public int getDataBits() => dataBits;
            public void setDataBits(int value) => dataBits = value;
            /// <summary>0, 1, 2 = 0, 50, 100 ms after each command.</summary>
            public int getDelayBetweenCommands() => delayBetweenCommands;
            public void setDelayBetweenCommands(int value) => delayBetweenCommands = value;
        }

        /// <summary>port,baud,parity,stop bits,handshake,RTS,DTR,data bits,delay - e.g. COM3,9600,None,One,0,True,False,0,0</summary>
        public static string MakeConfig(SteppIrConfig c) => string.Join(",", c.getPortName(), c.getBaudRate(), c.getParity(), c.getStopBits(),
            c.getHandshake(), c.getUseRTS(), c.getUseDTROnOpen(), c.getDataBits(), c.getDelayBetweenCommands());

        /// <summary>The config from SteppIRComPort, or null when none is set.</summary>
        public static SteppIrConfig ParseConfig()
        {
            var fields = (Settings.Default.SteppIRComPort ?? string.Empty).Split(',');
            if (fields.Length != 9 || fields[0].Length == 0) return null;
            var c = new SteppIrConfig();
            c.setPortName(fields[0]);
            c.setBaudRate(int.Parse(fields[1], CultureInfo.InvariantCulture));
            c.setParity((Parity)Enum.Parse(typeof(Parity), fields[2]));
            c.setStopBits((StopBits)Enum.Parse(typeof(StopBits), fields[3]));
            c.setHandshake(int.Parse(fields[4], CultureInfo.InvariantCulture));
            c.setUseRTS(bool.Parse(fields[5]));
            c.setUseDTROnOpen(bool.Parse(fields[6]));
            c.setDataBits(int.Parse(fields[7], CultureInfo.InvariantCulture));
            c.setDelayBetweenCommands(int.Parse(fields[8], CultureInfo.InvariantCulture));
            return c;
        }

        public static bool IsConfigured() => ParseConfig() != null;

        /// <summary>Takes the settings after a change: opens the port when one is configured.</summary>
        public static void LoadConfig()
        {
            if (IsConfigured()) OpenSIR();
        }

        public static void OpenSIR()
        {
            var c = ParseConfig();
            var s = Instance;
            lock (s.sync)
            {
                if (c == null || s.port != null) return;
                var p = new SerialPort(c.getPortName(), c.getBaudRate(), c.getParity(), c.getDataBits() == 1 ? 7 : 8, c.getStopBits())
                {
                    Handshake = (Handshake)c.getHandshake(),
                    RtsEnable = c.getUseRTS(),
                    DtrEnable = c.getUseDTROnOpen()
                };
                try
                {
                    p.Open();
                }
                catch (Exception e)
                {
                    TraceManager.GetInstance().GetClientTrace()?.TraceEvent(TraceEventType.Warning, 0x1f5, "SteppIR port: " + e.Message);
                    return;
                }
                s.delay = c.getDelayBetweenCommands() * 50;
                s.port = p;
            }
        }

        public static void CloseSIR()
        {
            var s = Instance;
            lock (s.sync)
            {
                s.port?.Close();
                s.port = null;
            }
        }

        /// <summary>
        /// Called each poll tick for the slices of the bound client. For the followed slice it takes
        /// the controller's status and sends the slice frequency when it moved (unless tracking is
        /// manual), else asks for status.
        /// </summary>
        public static void CheckSlice(Slice slice)
        {
            var s = Instance;
            if (s.followAnt == 0 ? !slice.IsTransmitSlice : slice.Index != s.followAnt - 1) return;
            s.sliceKHz = slice.Freq * 1000;
            s.DispSliceFreq = slice.Freq.ToString("F6", CultureInfo.InvariantCulture);
            if (!s.IsValid) return;
            s.ReadStatus();
            if (!s.IsFrstackTrackManual && (int)Math.Round(s.sliceKHz) != s.StepFreq)
                s.setFreq(s.sliceKHz);
            else
                s.Send('?');
        }

        void ReadStatus()
        {
            lock (sync)
            {
                var b = new byte[9];
                while (port.BytesToRead >= 9 && port.Read(b, 0, 1) == 1)
                {
                    if (b[0] != '@') continue;
                    for (int n = 1; n < 9;) n += port.Read(b, n, 9 - n);
                    if (b[1] != 'S') continue;
                    StepFreq = (int)Math.Round((b[2] << 24 | b[3] << 16 | b[4] << 8 | b[5]) / 100.0);
                    AntState = b[6];
                    TxInhibit = (b[7] & 1) != 0;
                    Autotrack = (b[7] & 2) != 0;
                }
            }
        }

        /// <summary>Sends the antenna to a frequency in kHz.</summary>
        public void setFreq(double kHz)
        {
            StepFreq = (int)Math.Round(kHz);
            Send('F', (int)Math.Round(kHz * 100));
        }

        public void setFreq(string kHz) => setFreq(double.Parse(kHz, CultureInfo.InvariantCulture));

        public void SetDirForward() => SetDir(0x00);
        public void SetDirReverse() => SetDir(0x40);
        public void SetDirBiDirOr34() => SetDir(0x80);

        void SetDir(byte dir)
        {
            AntState = dir;
            setFreq(StepFreq);
        }

        public void setHome() => Send('H');
        public void setCalibrate() => Send('C');

        public void setAutotrackState(bool on)
        {
            Autotrack = on;
            Send(on ? 'T' : 't');
        }

        /// <summary>Back to following the slice, at once.</summary>
        public void setSyncFrstackTrack()
        {
            IsFrstackTrackManual = false;
            setFreq(sliceKHz);
        }

        public void setFollowAnt(int index) => followAnt = index;

        void Send(char command, int freq10Hz = -1)
        {
            if (freq10Hz < 0) freq10Hz = StepFreq * 100;
            lock (sync)
            {
                if (port == null) return;
                port.Write(new[] { (byte)'@', (byte)'A', (byte)(freq10Hz >> 24), (byte)(freq10Hz >> 16), (byte)(freq10Hz >> 8), (byte)freq10Hz, AntState, (byte)command, (byte)'\r' }, 0, 9);
                Thread.Sleep(delay);
            }
        }
    }
}
