using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Text;
using FRStack.Properties;

namespace FRStack.SPE
{
    /// <summary>
    /// Serial link to the SPE linear amplifier (port SPEComPort, 8N1, 115200 baud or 9600 with
    /// SPEProtocolV1). With SPEUseDTR, DTR is raised while the port is open, which switches the
    /// amplifier on, and drops on close, which switches it off.
    /// Command (front-panel key): 55 55 55 01 key key (sync, length 1, key, checksum = key).
    ///   Keys: 01 input, 04 antenna, 09 tune, 0B power level, 0D operate (toggles operate/standby),
    ///   82 backlight on, 83 backlight off, 90 status request.
    /// Status: AA AA AA n, then n ASCII bytes of comma-separated fields: model, S|O (standby/operate),
    ///   R|T (receive/transmit), memory bank, input, band, TX antenna + mode (e.g. 1a), RX antenna +
    ///   mode (0 = none), power level (L|M|H), output power W, SWR ATU, SWR antenna, V PA, I PA.
    /// GetStatus, called every second by the poll tick, takes the newest status that has arrived
    /// and sends the next status request.
    /// </summary>
    public sealed class SPEAmplifier : INotifyPropertyChanged
    {
        public static SPEAmplifier Instance { get; } = new SPEAmplifier();

        readonly object sync = new object();
        SerialPort port;
        string received = string.Empty, lastStatus;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The port is open and the amplifier has answered.</summary>
        public bool IsValid => port != null && lastStatus != null;
        public string Model { get; private set; }
        public bool Operate { get; private set; }
        public bool Standby => !Operate;
        public bool TX { get; private set; }
        public bool RX => !TX;
        public string MemoryBank { get; private set; }
        public int Input { get; private set; }
        public string BandStr { get; private set; }
        public int TXAntenna { get; private set; }
        public string TXAntMode { get; private set; }
        public int RXAntenna { get; private set; }
        public string RXAntMode { get; private set; }
        public string PowerLevel { get; private set; }
        public int OutputPower { get; private set; }
        public double SWR_ATU { get; private set; }
        public double SWR_Antenna { get; private set; }
        public double V_PA { get; private set; }
        public double I_PA { get; private set; }

        public static bool IsConfigured() => !string.IsNullOrEmpty(Settings.Default.SPEComPort);

        public static void OpenAmp()
        {
            var amp = Instance;
            lock (amp.sync)
            {
                if (amp.port != null || !IsConfigured()) return;
                var p = new SerialPort(Settings.Default.SPEComPort, Settings.Default.SPEProtocolV1 ? 9600 : 115200, Parity.None, 8, StopBits.One)
                {
                    DtrEnable = Settings.Default.SPEUseDTR
                };
                try
                {
                    p.Open();
                    amp.port = p;
                }
                catch (Exception e)
                {
                    TraceManager.GetInstance().GetClientTrace()?.TraceEvent(TraceEventType.Warning, 0x1f5, "SPE port: " + e.Message);
                }
            }
        }

        public static void CloseAmp()
        {
            var amp = Instance;
            lock (amp.sync)
            {
                if (amp.port == null) return;
                amp.port.Close();
                amp.port = null;
                amp.received = string.Empty;
                amp.lastStatus = null;
            }
            amp.PropertyChanged?.Invoke(amp, new PropertyChangedEventArgs(string.Empty));
        }

        public void GetStatus()
        {
            string status = null;
            lock (sync)
            {
                if (port == null) return;
                var buf = new byte[port.BytesToRead];
                if (buf.Length > 0)
                    received += Encoding.GetEncoding(28591).GetString(buf, 0, port.Read(buf, 0, buf.Length));
                int i;
                while ((i = received.IndexOf("\u00AA\u00AA\u00AA", StringComparison.Ordinal)) >= 0 && received.Length > i + 3 && received.Length >= i + 4 + received[i + 3])
                {
                    status = received.Substring(i + 4, received[i + 3]);
                    received = received.Substring(i + 4 + received[i + 3]);
                }
                Send(0x90);
            }
            if (status == null || status == lastStatus) return;
            try
            {
                var f = status.Split(',');
                var c = CultureInfo.InvariantCulture;
                Model = f[0];
                Operate = f[1] == "O";
                TX = f[2] == "T";
                MemoryBank = f[3];
                Input = int.Parse(f[4], c);
                BandStr = f[5];
                TXAntenna = f[6][0] - '0';
                TXAntMode = f[6].Substring(1);
                RXAntenna = f[7][0] - '0';
                RXAntMode = f[7].Substring(1);
                PowerLevel = f[8];
                OutputPower = int.Parse(f[9], c);
                SWR_ATU = double.Parse(f[10], c);
                SWR_Antenna = double.Parse(f[11], c);
                V_PA = double.Parse(f[12], c);
                I_PA = double.Parse(f[13], c);
                lastStatus = status;
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                return; // a garbled frame is dropped; the next poll brings another
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        public void PressInput() => Send(0x01);
        public void PressAntenna() => Send(0x04);
        public void PressTune() => Send(0x09);
        public void PressPowerLevel() => Send(0x0B);
        public void PressOperate() => Send(0x0D);
        public void BacklightOn() => Send(0x82);
        public void BacklightOff() => Send(0x83);

        void Send(byte key)
        {
            lock (sync)
                port?.Write(new byte[] { 0x55, 0x55, 0x55, 0x01, key, key }, 0, 6);
        }
    }
}
