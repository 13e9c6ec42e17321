using System;
using System.ComponentModel;
using System.IO.Ports;

namespace FRStack
{
    /// <summary>
    /// Serial link to the KPA500 amplifier, 38400 baud 8N1. Commands and replies are ASCII,
    /// "^" + name + value + ";": ^RVM; asks the firmware version (reply ^RVM...;), ^OS1; operate,
    /// ^OS0; standby, ^OS; asks the state (reply ^OS1; or ^OS0;).
    /// No setting names the port: CheckPort looks for the one that answers ^RVM;. PollStatus, called every
    /// second by the poll tick, takes the replies that have arrived and asks the state again.
    /// </summary>
    public sealed class AmplifierHelper : INotifyPropertyChanged
    {
        public static AmplifierHelper Instance { get; } = new AmplifierHelper();

        readonly object sync = new object();
        SerialPort port;
        string portName, received = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The port is open and the amplifier has answered.</summary>
        public bool IsValid { get; private set; }
        public bool Operate { get; private set; }

        static SerialPort NewPort(string name) => new SerialPort(name, 38400, Parity.None, 8, StopBits.One) { ReadTimeout = 300 };

        public static bool CheckPort()
        {
            foreach (var name in SerialPort.GetPortNames())
            {
                try
                {
                    using (var p = NewPort(name))
                    {
                        p.Open();
                        p.Write("^RVM;");
                        if (p.ReadTo(";").Contains("^RVM"))
                        {
                            Instance.portName = name;
                            return true;
                        }
                    }
                }
                catch (Exception e) when (e is TimeoutException || e is System.IO.IOException || e is UnauthorizedAccessException) { }
            }
            return false;
        }

        public static void OpenPort()
        {
            var amp = Instance;
            lock (amp.sync)
            {
                if (amp.port != null || amp.portName == null) return;
                var p = NewPort(amp.portName);
                p.Open();
                amp.port = p;
            }
            amp.PollStatus();
        }

        public static void ClosePort()
        {
            var amp = Instance;
            lock (amp.sync)
            {
                if (amp.port == null) return;
                amp.port.Close();
                amp.port = null;
                amp.received = string.Empty;
                amp.IsValid = false;
            }
            amp.PropertyChanged?.Invoke(amp, new PropertyChangedEventArgs(string.Empty));
        }

        public void PollStatus()
        {
            bool wasValid = IsValid, wasOperate = Operate;
            lock (sync)
            {
                if (port == null) return;
                if (port.BytesToRead > 0)
                    received += port.ReadExisting();
                int end;
                while ((end = received.IndexOf(';')) >= 0)
                {
                    var reply = received.Substring(0, end);
                    received = received.Substring(end + 1);
                    if (reply.EndsWith("^OS1") || reply.EndsWith("^OS0"))
                    {
                        Operate = reply.EndsWith("1");
                        IsValid = true;
                    }
                }
                port.Write("^OS;");
            }
            if (wasValid != IsValid || wasOperate != Operate)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        public void SendKpaOperate() => Send("^OS1;");
        public void SendKpaStandby() => Send("^OS0;");

        void Send(string command)
        {
            lock (sync)
                port?.Write(command);
        }
    }
}
