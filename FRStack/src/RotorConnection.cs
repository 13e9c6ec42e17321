/*
 * Keeps a TCP link to the host:port in the rotor settings open, and passes three-digit values it
 * receives to SetHeading. Reconnect tears down any old link and connects. It then starts two
 * background threads: a monitor that pings or reconnects once a second, and a reader that builds
 * ';'-terminated replies one byte at a time. Both threads and Send share the _tcpClient field and
 * the inherited _runComms flag. closeSocket sets that flag OFF, nulls the client and raises
 * OnConnectionChanged, which ends both loops. Socket errors from 10050 to 10054 also lead to
 * closeSocket.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public sealed class RotorConnection : ClientSession
{
    /// <summary>
    /// The live connection. closeSocket sets it to null before closing the old client, so the
    /// monitor, StartReceiving and Send see no client rather than a closed one.
    /// </summary>
    private TcpClient _tcpClient;
    private Thread _monitorThread;  // the one monitor that may run; an older one leaves

    /// <summary>
    /// Only stores the settings in the inherited _rotor. No connection exists until Reconnect
    /// succeeds.
    /// </summary>
    public RotorConnection(RotorSettings settings)
    {
        _rotor = settings;
    }

    public TcpClient GetClient()
    {
        return _tcpClient;
    }

    public void SetClient(TcpClient client)
    {
        _tcpClient = client;
    }

    /// <summary>
    /// Traces msg as an error when a trace source exists. It closes the connection only for codes
    /// NetworkDown through ConnectionReset: ConnectionAborted closes it, but TimedOut (10060) or
    /// the Success passed for non-socket errors only logs.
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
        bool isNetworkFailure;
        if (se >= SocketError.NetworkDown)
        {
            isNetworkFailure = (se > SocketError.ConnectionReset ? false : true);
        }
        else
        {
            isNetworkFailure = false;
        }
        if (isNetworkFailure)
        {
            closeSocket();
        }
    }

    /// <summary>
    /// True when both a client and settings exist. Unlike IsActive, it ignores the enabled flag.
    /// </summary>
    protected override bool HasClient()
    {
        bool hasClient;
        if (GetClient() == null || _rotor == null)
        {
            hasClient = false;
        }
        else
        {
            if (GetClient() != null)
                hasClient = true;
            else
                hasClient = false;

        }
        return hasClient;
    }

    /// <summary>
    /// True only with a client, settings and enabled all present. A disabled rotor with an open
    /// client reports inactive.
    /// </summary>
    protected override bool IsActive()
    {
        bool isActive;
        if (GetClient() == null || _rotor == null)
        {
            isActive = false;
        }
        else
        {
            isActive = (!_rotor.enabled ? false : true);
        }
        return isActive;
    }

    /// <summary>
    /// Call only after the client is set. _runComms must be ON first, because the reader loop
    /// started next exits at once while the flag is OFF.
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
                    // A null client, or one whose Socket is gone, triggers a reconnect attempt.
                    // Otherwise the live link just gets a ping.
                    TcpClient client = this.GetClient();
                    if (client == null || client.Client == null)
                    {
                        this.SetClient(null);
                        TcpClient newClient = this.tryConnect();
                        if (newClient != null)
                        {
                            this.SetClient(newClient);
                            // A new client needs its own reader. The ping follows only after a 100
                            // ms pause.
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
                    // Exceptions are logged and the loop carries on. LogSocketError decides
                    // whether the error closes the link.
                    this.LogSocketError(string.Format("Another error code from the TCP server: {0} {1} {2}", socketException.ErrorCode, socketException.SocketErrorCode, socketException.Message), socketException.SocketErrorCode);
                }
                catch (Exception exception)
                {
                    this.LogSocketError("Unforseen error connecting to TCP server: " + exception.Message, SocketError.Success);
                }
                // The contact time is stamped every tick, whether or not the ping or reconnect
                // worked.
                ClientSession.SetTimeOfContact(DateTime.Now);
            }
        })
        {
            Name = "TcpClient2DaxNetworkControl_eachHeartbeat"
        };
        _workerThread.IsBackground = true;
        _workerThread.Priority = ThreadPriority.Normal;
        // Stored before Start, so the new thread passes its own identity check on its first pass
        // and any older monitor stops at its next one.
        _monitorThread = _workerThread;
        _workerThread.Start();
    }

    /// <summary>
    /// Starts a background reader for the current client, or does nothing if there is none. The
    /// thread keeps its own reference to that client's Socket, so a later SetClient does not
    /// redirect it.
    /// </summary>
    protected void StartReceiving()
    {
        TcpClient tcpClient = this.GetClient();
        if (tcpClient != null)
        {
            Thread readerThread = new Thread(() =>
            {
                string reply;
                byte[] tcpData;
                string pending = null;
                Socket client = tcpClient.Client;
                // With a one-byte buffer, each Receive yields at most one byte, so replies are
                // built byte by byte.
                tcpData = new byte[1];
                int emptyReads = 0;
                while (_runComms != FastLoopStatus.OFF && client.Connected)
                {
                    try
                    {
                        SocketError socketError = SocketError.Success;
                        int received = client.Receive(tcpData, 0, tcpData.Length, SocketFlags.None, out socketError);
                        if (received > 0)
                        {
                            emptyReads = 0;
                            // Trimming a single byte turns spaces and line breaks into an empty
                            // string, which is skipped without touching pending.
                            reply = Encoding.UTF8.GetString(tcpData, 0, received).Trim();
                            if (reply.Length == 0)
                            {
                                continue;
                            }
                            if (pending != null)
                            {
                                reply = pending + reply;
                                pending = null;
                            }
                            // Text without ';' is held while it is shorter than 20 characters. For
                            // example, '0', '4', '2' build pending "042", then ';' makes "042;",
                            // which passes the check below. If 20 characters gather with no ';',
                            // the text is printed and dropped, since the check needs ';' at index
                            // 3.
                            if (reply.IndexOf(';') < 0 && reply.Length < 20)
                            {
                                pending = reply;
                                Debug.Print("\u25AD " + reply + "\r");
                                continue;
                            }
                            else
                            {
                                Debug.Print("\u25A0 " + reply + "\r");
                            }
                            // Only a reply that starts with exactly three digits and a ';' is
                            // acted on; "042;" calls SetHeading(42), and any other assembled
                            // text is dropped after printing.
                            if (reply.Length > 3 && reply[3] == ';' && char.IsDigit(reply[0]) && char.IsDigit(reply[1]) && char.IsDigit(reply[2]))
                            {
                                SetHeading(Convert.ToInt32(reply.Substring(0, 3)));
                            }
                        }
                        else
                        {
                            // Receive returning 0 counts as an empty read. Ten in a row end the
                            // loop, and any received byte resets the count.
                            emptyReads++;
                            if (emptyReads >= 10)
                            {
                                break;
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // The error is traced and the loop retries while _runComms is not OFF and
                        // the socket still reports Connected.
                        TraceMessage("error on accepting fastReader commands: " + exception.Message);
                    }
                }
                // However the loop ended, the reader closes the connection. That also sets
                // _runComms OFF, so the monitor stops at its next check.
                closeSocket();
            })
            {
                Name = "TcpClient2DaxNetworkControl_fastReader",
                IsBackground = true,
                Priority = ThreadPriority.Normal
            };
            readerThread.Start();
        }
    }

    /// <summary>
    /// Returns quietly without a client, settings or the enabled flag. Otherwise it appends the ';'
    /// terminator, so "X" goes out as "X;".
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
        // True only when the switch level contains every Verbose bit, which means Verbose or All.
        if ((ClientSession.traceSource.Switch.Level & SourceLevels.Verbose) == SourceLevels.Verbose)
        {
            TraceMessage("Sending to TCP server: " + message);
        }
        // The shared lock keeps this write from interleaving with a send from another thread.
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
        // Contact time is updated even when the send failed.
        ClientSession.SetTimeOfContact(DateTime.Now);
    }

    /// <summary>
    /// Always disconnects first, which sets _runComms OFF and closes the old socket so the old
    /// loops stop. A failed connect leaves no client, and this call starts no monitor to retry.
    /// </summary>
    public override void Reconnect()
    {
        Disconnect();
        // Checked after Disconnect because tryConnect reads _rotor.enabled directly.
        if (_rotor == null)
        {
            return;
        }
        TcpClient client = tryConnect();
        // StartMonitor and OnConnectionChanged run only for a client that reports Connected.
        if (client != null && client.Connected)
        {
            SetClient(client);
            StartMonitor();
            OnConnectionChanged();
        }
    }

    /// <summary>
    /// Returns null when disabled, when the address is null or its host part is empty, or when
    /// connecting fails. Otherwise it returns the connected client.
    /// </summary>
    private TcpClient tryConnect()
    {
        if (!_rotor.enabled)
        {
            return null;
        }
        int port;
        string[] parts;
        TcpClient client = null;
        string rotorAddress = _rotor.rotorAddr;

        if (rotorAddress != null)
        {
            parts = rotorAddress.Split(':');
        }
        else
        {
            parts = null;
        }
        // Examples: "host" uses port 23 and "host:4001" uses 4001. "host:abc" ends with port 0,
        // because a failed TryParse writes 0. "a:b:c" keeps 23, since only a two-part address is
        // parsed. "::1" splits with an empty first part, so no connect is tried.
        if (parts != null && parts.Length != 0 && !string.IsNullOrEmpty(parts[0]))
        {
            port = 23;
            if (parts.Length == 2)
            {
                int.TryParse(parts[1], out port);
            }
            TcpClient newClient = new TcpClient()
            {
                NoDelay = true,
                ExclusiveAddressUse = false
            };
            client = newClient;
            try
            {
                client.Connect(parts[0], port);
                TraceSource traceSource = ClientSession.traceSource;
                if (traceSource != null)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 800, string.Format("Radio attached to {0}:{1}.", parts[0], port));
                }
                // A successful connect is followed by a 100 ms pause before the client is
                // returned.
                Thread.Sleep(100);
            }
            catch (SocketException socketException)
            {
                // The unconnected client is closed and null is returned, so no caller keeps it.
                newClient.Close();
                client = null;
                TraceSource traceSource = ClientSession.traceSource;
                if (traceSource != null)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 800, "Cannot connect - lost radio or N1MM: " + socketException.Message);
                }
                bool isNetworkFailure;
                // Compares the Winsock error code with 10050 to 10054, the same band
                // LogSocketError tests through the SocketError enum.
                if (socketException.ErrorCode >= (int)SocketError.NetworkDown)
                {
                    isNetworkFailure = (socketException.ErrorCode > (int)SocketError.ConnectionReset ? false : true);
                }
                else
                {
                    isNetworkFailure = false;
                }
                // When called from the monitor, this sets _runComms OFF, which ends that monitor's
                // loop at its next check.
                if (isNetworkFailure)
                {
                    closeSocket();
                }
            }
            catch (Exception exception)
            {
                newClient.Close();
                client = null;
                TraceSource traceSource = ClientSession.traceSource;
                if (traceSource != null)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 800, "Cannot connect - lost radio or N1MM: " + exception.Message);
                }
            }
        }
        return client;
    }

    /// <summary>
    /// Same teardown as Disconnect; only the reason text in the trace differs.
    /// </summary>
    private void closeSocket()
    {
        closeSocket("Unforseen TcpClient2DaxNetworkControl::closeSockets");
    }

    public override void Disconnect()
    {
        closeSocket("Requested TcpClient2DaxNetworkControl::closeSockets");
    }

    /// <summary>
    /// Sets _runComms OFF first so both loops stop, then nulls the field before closing so other
    /// threads stop picking up the old client. Close errors are ignored. The 100 ms wait and
    /// OnConnectionChanged happen only when a client existed; with none, only the flag changes.
    /// </summary>
    private void closeSocket(string reason)
    {
        _runComms = FastLoopStatus.OFF;
        if (GetClient() != null)
        {
            TcpClient oldClient = GetClient();
            SetClient(null);
            if (oldClient != null)
            {
                TraceSource source = ClientSession.traceSource;
                if (source != null)
                {
                    source.TraceEvent(TraceEventType.Information, 800, $"TCP session @ {reason} - disconnecting from {_rotor.rotorAddr} with {oldClient.Client?.RemoteEndPoint} to {oldClient.Client?.LocalEndPoint}.");
                }
                try
                {
                    oldClient.Close();
                }
                catch
                {
                }
                oldClient.Dispose();
            }
            Thread.Sleep(100);
            OnConnectionChanged();
        }
    }
}
