using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// Owns one TCP link to the rotor server, rebuilt on demand by a once-a-second monitor thread and
/// read by a separate receive thread; both stop when _runComms is set to OFF.
/// </summary>
public sealed class RotorConnection : ClientSession
{
    private TcpClient _tcpClient;
    private Thread _monitorThread;  // the one monitor that may run; an older one leaves

    public RotorConnection(RotorSettings a)
    {
        _rotor = a;
    }

    public TcpClient GetClient()
    {
        return _tcpClient;
    }

    public void SetClient(TcpClient a)
    {
        _tcpClient = a;
    }

    /// <summary>
    /// Traces the error, then tears the session down only for codes from NetworkDown through
    /// ConnectionReset; other codes, and Success passed for non-socket exceptions, leave the link
    /// in place for the monitor to retry.
    /// </summary>
    public void LogSocketError(string msg, SocketError se)
    {
        TraceSource source = ClientSession.traceSource;
        if (source == null)
        {
        }
        else
        {
            source.TraceEvent(TraceEventType.Error, 800, msg);
        }
        bool num;
        // The range test relies on the numeric order of SocketError, so
        // NetworkDown..ConnectionReset covers the network-down, unreachable, reset-on-reboot,
        // aborted and reset codes.
        if (se >= SocketError.NetworkDown)
        {
            num = (se > SocketError.ConnectionReset ? false : true);
        }
        else
        {
            num = false;
        }
        if (num)
        {
            closeSocket();
        }
    }

    /// <summary>
    /// True only when both a client and settings are present; the inner repeat of the client check
    /// always holds here.
    /// </summary>
    protected override bool HasClient()
    {
        bool flag;
        if (GetClient() == null || _rotor == null)
        {
            flag = false;
        }
        else
        {
            if (GetClient() != null)
                flag = true;
            else
                flag = false;

        }
        return flag;
    }

    /// <summary>
    /// Unlike HasClient this also requires the settings to be enabled, so a disabled rotor reads as
    /// inactive even with a socket open.
    /// </summary>
    protected override bool IsActive()
    {
        bool flag;
        if (GetClient() == null || _rotor == null)
        {
            flag = false;
        }
        else
        {
            bool flag1 = (!_rotor.enabled ? false : true);
            flag = flag1;
        }
        return flag;
    }

    /// <summary>
    /// Sets the run flag before starting the reader, because the reader loop exits at once while
    /// the flag is OFF.
    /// </summary>
    protected void StartMonitor()
    {
        _runComms = FastLoopStatus.ON;
        StartReceiving();
        Thread _workerThread = new Thread(() =>
        {
            // The loop ends when closeSocket sets _runComms to OFF, or when a newer monitor took
            // over (a reconnect within the one-second sleep); a failed reconnect just waits for
            // the next one-second tick.
            while (_runComms != FastLoopStatus.OFF && _monitorThread == Thread.CurrentThread)
            {
                Thread.Sleep(1000);
                try
                {
                    TcpClient _tempTcpClient = this.GetClient();
                    // A client whose Socket was released is treated as lost, so the field is
                    // cleared before a fresh connection is tried.
                    if (_tempTcpClient == null || _tempTcpClient.Client == null)
                    {
                        this.SetClient(null);
                        TcpClient tcpClient1 = this.tryConnect();
                        if (tcpClient1 != null)
                        {
                            this.SetClient(tcpClient1);
                            // Each new connection needs its own reader thread, since the old
                            // reader quits when its socket disconnects.
                            this.StartReceiving();
                            Thread.Sleep(100);
                            this.SendPing();
                        }
                    }
                    else
                    {
                        this.SendPing();
                    }
                }
                catch (SocketException socketException)
                {
                    this.LogSocketError(string.Format("Another error code from the TCP server: {0} {1} {2}", socketException.ErrorCode, socketException.SocketErrorCode, socketException.Message), socketException.SocketErrorCode);
                }
                catch (Exception exception)
                {
                    this.LogSocketError("Unforseen error connecting to TCP server: " + exception.Message, SocketError.Success);
                }
                // Recorded on every pass, including failed ones, so the timestamp marks monitor
                // activity rather than a successful reply.
                ClientSession.SetTimeOfContact(DateTime.Now);
            }
        })
        {
            Name = "TcpClient2DaxNetworkControl_eachHeartbeat"
        };
        _workerThread.IsBackground = true;
        _workerThread.Priority = ThreadPriority.Normal;
        _monitorThread = _workerThread;
        _workerThread.Start();
    }

    protected void StartReceiving()
    {
        TcpClient tcpClient1 = this.GetClient();
        if (tcpClient1 != null)
        {
            // Reads one byte at a time and rebuilds replies; ten zero-byte reads in a row are
            // taken as a closed peer and end the loop.
            Thread _slowLoopThread = new Thread(() =>
            {
                string str;
                byte[] tcpData;
                string text = null;
                // Captures the socket once, so a later SetClient does not switch this thread to a
                // different connection.
                Socket client = tcpClient1.Client;
                tcpData = new byte[1];
                int num1 = 0;
                while (_runComms != FastLoopStatus.OFF && client.Connected)
                {
                    try
                    {
                        SocketError socketError = SocketError.Success;
                        int num2 = client.Receive(tcpData, 0, tcpData.Length, SocketFlags.None, out socketError);
                        if (num2 > 0)
                        {
                            num1 = 0;
                            string companionStr = Encoding.UTF8.GetString(tcpData, 0, num2);
                            // Trimming per byte drops every whitespace character, so spaces and
                            // line breaks never reach the assembled reply.
                            str = companionStr.Trim();
                            if (str.Length == 0)
                            {
                                continue;
                            }
                            if (text != null)
                            {
                                str = text + str;
                                text = null;
                            }
                            // Bytes are held until a ';' arrives or 20 characters pile up.
                            // Example: '1','2','3',';' arrive apart and are joined to "123;"
                            // before parsing.
                            if (str.IndexOf(';') < 0 && str.Length < 20)
                            {
                                text = str;
                                Debug.Print("\u25AD " + str + "\r");
                                continue;
                            }
                            else
                            {
                                Debug.Print("\u25A0 " + str + "\r");
                            }
                            // Only a reply that starts with exactly three digits and a ';' is
                            // acted on; "042;" calls parseCommand(42), and any other assembled
                            // text is dropped after printing.
                            if (str.Length > 3 && str[3] == ';' && char.IsDigit(str[0]) && char.IsDigit(str[1]) && char.IsDigit(str[2]))
                            {
                                parseCommand(Convert.ToInt32(str.Substring(0, 3)));
                            }
                        }
                        else
                        {
                            num1++;
                            if (num1 >= 10)
                            {
                                break;
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        TraceMessage("error on accepting fastReader commands: " + exception.Message);
                    }
                }
                // Any exit from the read loop shuts the whole session down, which also stops the
                // monitor thread.
                closeSocket();
            })
            {
                Name = "TcpClient2DaxNetworkControl_fastReader",
                IsBackground = true,
                Priority = ThreadPriority.Normal
            };
            _slowLoopThread.Start();
        }
    }

    /// <summary>
    /// Appends the ';' terminator the server expects; nothing is sent while there is no client, no
    /// settings or the rotor is disabled.
    /// </summary>
    protected override void Send(string command)
    {
        if (GetClient() == null || _rotor == null)
        {
            return;
        }
        if (!_rotor.enabled)
        {
            return;
        }
        string message = command + ";";
        if ((ClientSession.traceSource.Switch.Level & SourceLevels.Verbose) == SourceLevels.Verbose)
        {
            TraceMessage("Sending to TCP server: " + message);
        }
        // The shared lock keeps concurrent callers from interleaving bytes of two commands on the
        // socket.
        lock (ClientSession.sendLock)
        {
            try
            {
                GetClient().Client.Send(Encoding.UTF8.GetBytes(message));
            }
            catch (SocketException socketException)
            {
                LogSocketError(string.Format("Error code from the TCP server while sending {0}: {1} {2} {3}", message, socketException.ErrorCode, socketException.SocketErrorCode, socketException.Message), socketException.SocketErrorCode);
            }
            catch (Exception exception)
            {
                LogSocketError("Unforseen error sending " + message + " to TCP server: " + exception.Message, SocketError.Success);
            }
        }
        ClientSession.SetTimeOfContact(DateTime.Now);
    }

    /// <summary>
    /// Always drops the current session first; a new monitor starts only when the fresh client
    /// reports Connected.
    /// </summary>
    public override void Reconnect()
    {
        Disconnect();
        if (_rotor == null)
        {
            return;
        }
        TcpClient tcpClient1 = tryConnect();
        if (tcpClient1 != null && tcpClient1.Connected)
        {
            SetClient(tcpClient1);
            StartMonitor();
            OnConnectionChanged();
        }
    }

    /// <summary>
    /// rotorAddr is "host" or "host:port" with port 23 by default. An unparsable port makes
    /// TryParse leave 0, and a string with more than one ':' keeps port 23.
    /// </summary>
    private TcpClient tryConnect()
    {
        if (!_rotor.enabled)
        {
            return null;
        }
        int num;
        string[] strArrays;
        TcpClient tcpClient1 = null;
        string relayServer = _rotor.rotorAddr;

        if (relayServer != null)
        {
            strArrays = relayServer.Split(':');
        }
        else
        {
            strArrays = null;
        }
        string[] strArrays1 = strArrays;
        if (strArrays1 != null && strArrays1.Length != 0 && !string.IsNullOrEmpty(strArrays1[0]))
        {
            num = 23;
            if (strArrays1.Length == 2)
            {
                int.TryParse(strArrays1[1], out num);
            }
            TcpClient tcpClient2 = new TcpClient()
            {
                NoDelay = true,
                ExclusiveAddressUse = false
            };
            tcpClient1 = tcpClient2;
            try
            {
                tcpClient1.Connect(strArrays1[0], num);
                TraceSource traceSource = ClientSession.traceSource;
                if (traceSource != null)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 800, string.Format("Radio attached to {0}:{1}.", strArrays1[0], num));
                }
                Thread.Sleep(100);
            }
            catch (SocketException socketException)
            {
                tcpClient2.Close();
                tcpClient1 = null;
                TraceSource traceSource1 = ClientSession.traceSource;
                if (traceSource1 != null)
                {
                    traceSource1.TraceEvent(TraceEventType.Error, 800, "Cannot connect - lost radio or N1MM: " + socketException.Message);
                }
                bool num1;
                // Compares the Winsock error code with 10050 to 10054, the same band
                // LogSocketError tests through the SocketError enum.
                if (socketException.ErrorCode >= 10050)
                {
                    num1 = (socketException.ErrorCode > 10054 ? false : true);
                }
                else
                {
                    num1 = false;
                }
                if (num1)
                {
                    closeSocket();
                }
            }
            catch (Exception exception)
            {
                tcpClient2.Close();
                tcpClient1 = null;
                TraceSource traceSource2 = ClientSession.traceSource;
                if (traceSource2 != null)
                {
                    traceSource2.TraceEvent(TraceEventType.Error, 800, "Cannot connect - lost radio or N1MM: " + exception.Message);
                }
            }
        }
        return tcpClient1;
    }

    private void closeSocket()
    {
        closeSocket("Unforseen TcpClient2DaxNetworkControl::closeSockets");
    }

    public override void Disconnect()
    {
        closeSocket("Requested TcpClient2DaxNetworkControl::closeSockets");
    }

    /// <summary>
    /// Sets OFF before closing so both worker loops stop; the connection-changed notice fires only
    /// when a client was actually present.
    /// </summary>
    private void closeSocket(string reason)
    {
        _runComms = FastLoopStatus.OFF;
        if (GetClient() != null)
        {
            TcpClient temp = GetClient();
            // The field is cleared before closing, so other threads see no client while the old
            // one is being shut down.
            SetClient(null);
            if (temp != null)
            {
                TraceSource source = ClientSession.traceSource;
                if (source != null)
                {
                    source.TraceEvent(TraceEventType.Information, 800, $"TCP session @ {reason} - disconnecting from {_rotor.rotorAddr} with {temp.Client?.RemoteEndPoint} to {temp.Client?.LocalEndPoint}.");
                }
                try
                {
                    temp.Close();
                }
                catch
                {
                }
                temp.Dispose();
            }
            Thread.Sleep(100);
            OnConnectionChanged();
        }
    }
}
