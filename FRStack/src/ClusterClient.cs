/*
 * Keeps up to four telnet links to DX cluster servers, logs in on each with the configured
 * callsign, parses incoming "DX de" lines into spots, and pushes the spots that fall inside a
 * panadapter's span onto the radio. Connect opens one TcpClient per enabled slot, then starts one
 * listener thread per open link and one keep-alive thread. Listeners add parsed spots to the
 * _spots dictionary under its own lock, and PublishSpots drains that dictionary one panadapter at
 * a time through TakeSpotsInRange. Each slot's output queue logs sent commands and received lines.
 * Every socket write runs under the static SyncRoot lock and stamps the shared last-activity time
 * that the keep-alive loop reads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Flex.Smoothlake.FlexLib;

public sealed class ClusterClient
{
    /// <summary>
    /// One queue per slot index, created in Connect and set to null by Disconnect; it holds sent
    /// commands without their line ends, received spot lines, and unrecognised lines prefixed with
    /// "&gt; ".
    /// </summary>
    private Dictionary<int, ConcurrentQueue<string>> _outputQueues;
    /// <summary>
    /// One entry per server slot, where null means no open link. Connect builds four entries, and
    /// IsConnected reads indexes 0 to 3 directly, so the array length must stay at four.
    /// </summary>
    private TcpClient[] _clients;
    private SpotsTelnetConfig _settings;
    private SpotStore _spotStore;
    /// <summary>
    /// Pending spots keyed by the upper-cased callsign followed by the frequency. The dictionary
    /// object is also the lock for every read and write of it, because listener threads add to it
    /// while PublishSpots removes from it.
    /// </summary>
    System.Collections.Generic.Dictionary<string, ClusterSpot> _spots = new System.Collections.Generic.Dictionary<string, ClusterSpot>();
    /// <summary>
    /// Nonzero while links should run; ListenLoop and KeepAliveLoop check it on each pass and leave
    /// once Disconnect sets it to 0.
    /// </summary>
    private Byte _clientsEnabled=0;
    private int _keepAliveRun;  // the run number of the keep-alive loop that may go on

    /// <summary>
    /// Static and shared by all slots, so a send on any one link postpones the keep-alive round for
    /// every link.
    /// </summary>
    private static DateTime _lastActivity;
    /// <summary>
    /// Serialises socket sends from listener threads, the keep-alive thread and external callers of
    /// SendLine.
    /// </summary>
    public static Object SyncRoot;
    private static readonly TraceSource _trace;
    private static ClusterClient _instance;

    /// <summary>
    /// Builds the only instance when the type is first used, so the first call to any static member
    /// also loads the settings.
    /// </summary>
    static ClusterClient()
    {
        SyncRoot = new Object();
        _trace = TraceManager.GetInstance().GetAudioTrace();
        SetInstance(new ClusterClient());
    }

    private ClusterClient()
    {
        _settings = SpotsTelnetConfig.LoadSettings(FRStack.Properties.Settings.Default.SpotsTelnetSettings);
        SetSpotStore(SpotStore.GetInstance());
    }

    #region ACCESSORS
    public Dictionary<int, ConcurrentQueue<string>> GetOutputQueues()
    {
        return _outputQueues;
    }

    public void SetOutputQueues(Dictionary<int, ConcurrentQueue<string>> value)
    {
        _outputQueues = value;
    }

    public TcpClient[] GetConnections()
    {
        return _clients;
    }

    public void SetConnections(TcpClient[] value)
    {
        _clients = value;
    }

    public SpotStore GetSpotStore()
    {
        return _spotStore;
    }

    protected void SetSpotStore(SpotStore value)
    {
        _spotStore = value;
    }

    public string Callsign
    {
        get {
            // Yields an empty string, never null, when settings or the stored callsign are
            // missing.
            var callsign = _settings?.callsign ?? string.Empty;

            return callsign; }
       
    }

    public static DateTime GetLastActivity()
    {
        return _lastActivity;
    }

    public static void SetLastActivity(DateTime value)
    {
        _lastActivity = value;
    }

    public static ClusterClient GetInstance()
    {
        return _instance;
    }

    private static void SetInstance(ClusterClient value)
    {
        _instance = value;
    }
    #endregion

    private EventHandler TelnetSpotsUpdatedHandler;
    /// <summary>
    /// Lock-free add: it rebuilds the combined delegate from the value it read and retries until
    /// CompareExchange finds the field unchanged, so concurrent add and remove calls do not drop
    /// each other's handlers.
    /// </summary>
    public void AddStatusChanged(EventHandler handler)
    {
        EventHandler current, next;
        do
        {
            current = this.TelnetSpotsUpdatedHandler;
            next = (EventHandler)Delegate.Combine(current, handler);
        }
        while (Interlocked.CompareExchange(ref this.TelnetSpotsUpdatedHandler, next, current) != current);
    }
    /// <summary>
    /// Same retry pattern as AddStatusChanged; removing a handler that is not in the list leaves
    /// the list unchanged.
    /// </summary>
    public void RemoveStatusChanged(EventHandler handler)
    {
        EventHandler current, next;
        do
        {
            current = this.TelnetSpotsUpdatedHandler;
            next = (EventHandler)Delegate.Remove(current, handler);
        }
        while (Interlocked.CompareExchange(ref this.TelnetSpotsUpdatedHandler, next, current) != current); 
    }
    public void RaiseStatusChanged()
    {
        // The null-conditional reads the field once, so a handler removed on another thread
        // between the check and the call cannot cause a null invoke.
        TelnetSpotsUpdatedHandler?.Invoke(this, new EventArgs());
    }





    #region GESTION RECEPTION SPOTS

    /// <summary>
    /// Removes spots older than 30 minutes, returns everything that is left, and empties the store.
    /// This age limit is fixed, unlike TakeSpotsInRange, which uses the configured pruneMin.
    /// </summary>
    public ClusterSpot[] FlushSpots()
    {
        ClusterSpot[] spots = null;
        DateTime maxSpotTime = DateTime.UtcNow.AddMinutes(-30);

        lock (_spots)
        {
            // Keys are copied to an array first because removing from a Dictionary while
            // enumerating it throws.
            string[] keys = _spots.Keys.ToArray();
            foreach (string key in keys)
            {
                ClusterSpot data = _spots[key];
                if (data.GetTimestamp() < maxSpotTime)
                {
                    _spots.Remove(key);
                }
            }
            spots = _spots.Values.ToArray();
            _spots.Clear();
        }

        return spots;
    }

    /// <summary>
    /// Removes and returns the spots whose frequency lies in the inclusive range freqMin to
    /// freqMax. On the same pass it discards expired spots at any frequency. Spots outside the
    /// range stay stored for a later panadapter or a later call. Example: with pruneMin 10, an
    /// 11-minute-old spot is dropped even when it is in range.
    /// </summary>
    public ClusterSpot[] TakeSpotsInRange(double freqMin, double freqMax)
    {
        ClusterSpot[] spots = null;

        DateTime maxSpotTime = DateTime.UtcNow.AddMinutes(-_settings.pruneMin);

        lock (_spots)
        {
            string[] keys = _spots.Keys.ToArray();
            List<ClusterSpot> inRange = new List<ClusterSpot>();
            foreach (string key in keys)
            {
                ClusterSpot data = _spots[key];
                if (data.GetTimestamp() < maxSpotTime)
                {
                    _spots.Remove(key);
                }
                else if (data.GetFrequency() >= freqMin && data.GetFrequency() <= freqMax)
                {
                    inRange.Add(data);
                    _spots.Remove(key);
                }
            }
            spots = inRange.ToArray();
        }

        return spots;
    }

    public static bool IsSpottingEnabled()
    {
        bool enabled = false;
        // True only when a link is open and applyModes is set. When settings are null, IsConnected
        // returns false first, so _settings.applyModes is not read.
        if (GetInstance().IsConnected() && GetInstance()._settings.applyModes)
            enabled = true;

        return enabled;
    }

    public static int GetSpotLimit()
    {
        var limit = GetInstance()._settings?.spotLimit;

        // Falls back to 0 when settings are null.
        return limit ?? 0;
    }

    /// <summary>
    /// Retourne true si au moins une connexion telnet est ouverte
    /// </summary>
    /// <returns></returns>
    public static bool HasConnections()
    {
        return GetInstance().IsConnected();
    }

    

    public static bool HasEnabledServers()
    {
        return GetInstance().IsAnyServerEnabled();
    }

    public static void ConnectIfEnabled()
    {
        if (HasEnabledServers())
            GetInstance().Connect();
    }

    private bool IsConnected()
    {
        // A missing callsign makes this false even when sockets are open, matching the guard
        // Connect uses before opening any.
        if (GetConnections() == null || _settings == null || _settings.enabled == null || string.IsNullOrEmpty(_settings.callsign))
            return false;

        return GetConnections()[0] != null || GetConnections()[1] != null || GetConnections()[2] != null || GetConnections()[3] != null;
    }

    private bool IsAnyServerEnabled()
    {
        if (_settings == null || _settings.enabled == null || string.IsNullOrEmpty(_settings.callsign))
            return false;

        // Reads enabled slots 0 to 3 directly, so enabled must hold at least four entries.
        return _settings.enabled[0] || _settings.enabled[1] || _settings.enabled[2] || _settings.enabled[3];
    }

    /// <summary>
    /// For each panadapter, takes the pending spots within its centre plus or minus half its
    /// bandwidth. Spots it finds that match an existing radio spot update that spot in place; all
    /// other spots are sent to the radio as new spots. It does nothing without connections or a
    /// connected radio.
    /// </summary>
    public static void PublishSpots(Radio radio)
    {
        ClusterSpot[] inRange;

        if (GetInstance().GetConnections() == null || radio == null || !radio.Connected)
            return;

        bool applyMode = GetInstance()._settings.applyModes;

        Spot spotFromList;
        // Snapshot of the radio's spot list, taken once per call, so spots requested later in this
        // call are not found in it.
        Spot[] spotsList = radio.SpotsList.ToArray();
        Panadapter[] padapters = radio.PanadapterList.ToArray();
        foreach (Panadapter pan in padapters)
        {
            // Example: centre 14.070 and bandwidth 0.2 give delta 0.1 and a range of 13.970 to
            // 14.170.
            double delta = pan.Bandwidth / 2;
            // Spots taken here leave the store, so when two panadapters overlap, only the first
            // one in the list receives a shared spot.
            inRange = GetInstance().TakeSpotsInRange(pan.CenterFreq - delta, pan.CenterFreq + delta);
            if (inRange == null || inRange.Length == 0)
                continue;

            foreach (ClusterSpot spot in inRange)
            {
                bool bSpotExist = false;
                // The source name "CALL_frequency" identifies the radio spot created for a
                // callsign and frequency. Matching it case-insensitively lets a repeated report
                // update that spot instead of adding a duplicate.
                string sourceName = string.Format("{0}_{1}", 
                                                    spot.GetCallsign().ToUpper(), 
                                                    spot.GetFrequency());
                spotFromList = null;

                //On recherche dans la liste des spots déjà créés si le spot existe
                foreach (Spot sp in spotsList)
                {
                    if (string.Compare(sourceName, sp.Source, true) == 0)
                    {
                        spotFromList = sp;

                        // spotLife is in minutes; for example, 5 becomes a lifetime of 300
                        // seconds.
                        spotFromList.LifetimeSeconds = 60 * GetInstance()._settings.spotLife;
                        spotFromList.Comment = spot.GetComment() ?? string.Empty;
                        
                        if (applyMode)
                        {
                            spotFromList.Mode = spot.GetMode() ?? string.Empty;
                        }
                        else
                        {
                            spotFromList.Mode = string.Empty;
                        }
                        spotFromList.Color = spot.GetColor();
                        spotFromList.SpotterCallsign = spot.GetSpotter();
                        spotFromList.Timestamp = spot.GetTimestamp();
                        // The trigger action includes XVTR only when modes are applied.
                        spotFromList.TriggerAction = (applyMode) ? "TUNE,XVTR" : "TUNE";


                        bSpotExist = true;
                        break;
                    }
                }

                if (!bSpotExist)
                {
                    // A new spot gets priority 2 and the configured background colour; only new
                    // spots go through RequestSpot, while existing ones are changed through their
                    // property setters above.
                    spotFromList = new Spot();
                    spotFromList.RXFrequency = spotFromList.TXFrequency = spot.GetFrequency();
                    spotFromList.Source = sourceName;
                    spotFromList.Priority = 2;
                    spotFromList.Callsign = spot.GetCallsign();
                    spotFromList.Color = spot.GetColor();
                    spotFromList.BackgroundColor = GetInstance()._settings.backcolor;
                    
                    spotFromList.Comment = spot.GetComment() ?? string.Empty;

                    spotFromList.LifetimeSeconds = 60 * GetInstance()._settings.spotLife;

                    if (applyMode)
                    {
                        spotFromList.Mode = spot.GetMode() ?? string.Empty;
                    }
                    else
                    {
                        spotFromList.Mode = string.Empty;
                    }

                    spotFromList.SpotterCallsign = spot.GetSpotter();
                    spotFromList.Timestamp = spot.GetTimestamp();
                    spotFromList.TriggerAction = (applyMode) ? "TUNE,XVTR" : "TUNE";

                    radio.RequestSpot(spotFromList);
                }
            }
        }
    }
    #endregion

    public void ReloadSettings()
    {
        // Settings are cleared before Disconnect, so Disconnect's null-conditional URL lookup logs
        // an empty URL. Links stay closed until Connect is called again.
        _settings = null;
        Disconnect();
        _settings = SpotsTelnetConfig.LoadSettings(FRStack.Properties.Settings.Default.SpotsTelnetSettings);
    }


    #region MANAGE TELNET CNX

    private void ConnectionStartup()
    {
        // Must be set before the threads start, since Disconnect left it at 0 and the loops would
        // otherwise exit at once.
        _clientsEnabled = 1;
        for (var i = 0; i < GetConnections().Length; i++)
        {
            ConnectionStartup(i);
        }

        var listenThread = new Thread(KeepAliveLoop)
        {
            Name = "Telnet Spots ManagerInit Thread",
            IsBackground = true,
            Priority = ThreadPriority.Normal
        };
        // The pre-increment gives this keep-alive thread a new run number, so any older keep-alive
        // thread sees the mismatch on its next check and exits.
        listenThread.Start(++_keepAliveRun);
    }

    private void ConnectionStartup(int index)
    {
        // Starts a listener only for a slot holding a client; the boxed index tells the thread
        // which slot to read.
        var client = GetConnections()[index];

        if (client != null)
        {
            var listenThread = new Thread(ListenLoop)
            {
                Name = "ListenForData " + index.ToString(),
                IsBackground = true,
                Priority = ThreadPriority.Normal
            };

            listenThread.Start(index);
        }
    }

    /// <summary>
    /// Background loop that wakes every 2 s. Once 300 s have passed since the last send on any
    /// link, it sends a blank line on each live link and tries to reconnect each empty slot. Every
    /// send resets the timer, so with regular traffic no keep-alive is sent. A loop whose run
    /// number is no longer the latest (Connect was called again while it slept) leaves.
    /// </summary>
    private static void KeepAliveLoop(object run)
    {
        DateTime lastLoop;

        // Both conditions are checked once per 2-second sleep, so the loop stops within about two
        // seconds of Disconnect or of a newer run starting.
        while (GetInstance()._clientsEnabled != 0 && (int)run == GetInstance()._keepAliveRun)
        {
            Thread.Sleep(2000);
            lastLoop = DateTime.Now;
            // Uses local time, as SetLastActivity is also fed DateTime.Now throughout, so the
            // difference stays consistent.
            TimeSpan interval = lastLoop - GetLastActivity();

            // Toutes les 5 min, envois d'un keep alive
            if (interval.TotalSeconds > 300)
            {
                for (int index = 0; index < GetInstance().GetConnections().Length; index++)
                {
                    try
                    {
                        var client = GetInstance().GetConnections()[index];
                        // A live slot gets a blank line. A slot without a socket is cleared and
                        // redialled, and a successful redial gets its own listener thread.
                        if (client != null && client.Client!=null)
                            GetInstance().IntervalSendNoop(index, true);
                        else
                        {
                            GetInstance().GetConnections()[index] = null;

                            // Returns null for disabled slots, so a disabled server's slot stays
                            // empty round after round.
                            TcpClient newClient = GetInstance().SetupTcpChannel(index);

                            if (newClient != null)
                            {
                                GetInstance().GetConnections()[index] = newClient;
                                GetInstance().ConnectionStartup(index);
                            }
                        }
                    }
                    catch (SocketException se)
                    {
                        // HandleError closes the slot when the socket error is in the network-down
                        // to connection-reset range, which leaves the slot empty for the next
                        // round to redial.
                        GetInstance().HandleError(string.Format("ListenFromTelnet:: SocketException ErrorCode[{0}] - SocketErrorCode[{1}] - Message: {2}", se.ErrorCode, se.SocketErrorCode, se.Message), index, se.SocketErrorCode);
                    }
                    catch (Exception e)
                    {
                        GetInstance().HandleError("ListenFromTelnet:: Exception " + e.Message, -1, SocketError.Success);
                    }
                }
                // The timer restarts after the whole round even if sends or redials failed, so the
                // next round comes no sooner than 300 seconds later.
                SetLastActivity(DateTime.Now);
            }
        }
    }

    /// <summary>
    /// Reads chunks of up to 2048 bytes from one slot and normalises line ends. It answers the
    /// callsign or login prompt once, sends the init command on the chunk after that, and splits
    /// the rest into lines that are parsed as spots. A partial last line is carried into the next
    /// chunk.
    /// </summary>
    private static void ListenLoop(object boxedIndex)
    {
        int index = (int)boxedIndex;

        TcpClient client = GetInstance().GetConnections()[index];
        // The socket is captured once, so this thread keeps reading the same socket until it
        // closes, even if the slot is later given a new client.
        Socket conn = client.Client;
        bool foundCall = false;
        bool firstCommandSent = false;
        bool userIdSent = false;
        Byte[] bytes = new Byte[2048];
        string rxString = null;
        // On TCP a zero-byte receive means the peer has closed; ten in a row close the slot and
        // end the thread.
        int nbConsecutiveZeros = 0;



        while (GetInstance()._clientsEnabled!=0 && conn.Connected)
        {
            try
            {
                SocketError errorCode;
                int count = conn.Receive(bytes, 0, 2048, SocketFlags.None, out errorCode);

                if (count > 0)
                {
                    nbConsecutiveZeros = 0;
                    // Timer-WD, we did hear from the hardware..

                    string received = Encoding.UTF8.GetString(bytes, 0, count);

                    // CRLF is replaced first, then any lone CR: "a\r\nb" becomes "a\nb" rather
                    // than "a\n\nb".
                    received = received.Replace(Environment.NewLine, "\n").Replace('\r', '\n');

                    // Joins the partial line held over from the previous chunk to the front of
                    // this one.
                    if (rxString != null)
                    {
                        received = rxString + received;
                        rxString = null;
                    }

                    // "whoami" anywhere in the chunk closes the slot and ends this thread; the
                    // keep-alive loop can redial it later.
                    if (received.IndexOf("whoami", StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        GetInstance().CloseConnection(index);
                        break;
                    }
                    else if (!foundCall && !((received.IndexOf("Enter your callsign:", StringComparison.InvariantCultureIgnoreCase) < 0)))
                    {
                        if (received.EndsWith("\n"))
                            userIdSent = true;

                        try
                        {
                            GetInstance().SendCallsign(index, received, userIdSent);
                            foundCall = true;
                            firstCommandSent = true;
                        }
                        catch (SocketException se)
                        {
                            GetInstance().HandleError(string.Format("ListenFromTelnet:: SocketException ErrorCode[{0}] - SocketErrorCode[{1}] - Message: {2}", se.ErrorCode, se.SocketErrorCode, se.Message), index, se.SocketErrorCode);
                        }
                        catch (Exception e)
                        {
                            GetInstance().HandleError("ListenFromTelnet:: Exception " + e.Message, -1, SocketError.Success);
                        }

                        // Skips line parsing for the prompt chunk, so lines arriving in the same
                        // chunk as the prompt are not read as spots.
                        continue;
                    }
                    else if (!foundCall && !(received.IndexOf("login:", System.StringComparison.InvariantCultureIgnoreCase) < 0))
                    {
                        userIdSent = true;
                        try
                        {
                            GetInstance().SendCallsign(index, received, userIdSent);
                            foundCall = true;
                            firstCommandSent = true;
                        }
                        catch (SocketException se)
                        {
                            GetInstance().HandleError(string.Format("ListenFromTelnet:: SocketException ErrorCode[{0}] - SocketErrorCode[{1}] - Message: {2}", se.ErrorCode, se.SocketErrorCode, se.Message), index, se.SocketErrorCode);
                        }
                        catch (Exception e)
                        {
                            GetInstance().HandleError("ListenFromTelnet:: Exception " + e.Message, -1, SocketError.Success);
                        }

                        continue;
                    }
                    else if (firstCommandSent)
                    {
                        try
                        {
                            GetInstance().SendFirstCommand(index, userIdSent);
                        }
                        catch (SocketException se)
                        {
                            GetInstance().HandleError(string.Format("ListenFromTelnet:: SocketException ErrorCode[{0}] - SocketErrorCode[{1}] - Message: {2}", se.ErrorCode, se.SocketErrorCode, se.Message), index, se.SocketErrorCode);
                        }
                        catch (Exception e)
                        {
                            GetInstance().HandleError("ListenFromTelnet:: Exception " + e.Message, -1, SocketError.Success);
                        }

                        firstCommandSent = false;
                    }

                    bool endsWithLinefeed = false;
                    string[] spotlines;

                    if (received.EndsWith("\n"))
                    {
                        endsWithLinefeed = true;
                        spotlines = received.Split('\n');
                    }
                    else
                        spotlines = received.Split('\n');

                    //Traitement des spots reçus
                    int length = spotlines.Length;
                    // When the chunk does not end in a newline, its last piece is held back and
                    // joined to the next chunk. Example: "DX de A: ...\nDX de B" parses the first
                    // line and keeps "DX de B". When the chunk does end in a newline, Split leaves
                    // a trailing empty string, which the spot handler rejects.
                    if (!endsWithLinefeed && count > 1)
                    {
                        rxString = spotlines[length - 1];
                        length--;
                    }
                    for (int i = 0; i < length; i++)
                    {
                        // A parsed spot also marks the call as found, so a server that sends spots
                        // before any prompt is never sent the callsign later.
                        bool spotReceived = GetInstance().HandlingSpotFromTelnetCluster(spotlines[i], index);

                        if (spotReceived)
                        {
                            if (!foundCall)
                                foundCall = true;
                        }
                    }
                }
                else
                {
                    nbConsecutiveZeros++;

                    if (nbConsecutiveZeros >= 10)
                    {
                        // Time-WD, we didn't hear from the hardware after `x` attempts
                        GetInstance().CloseConnection(index);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are only traced; the loop keeps going while the link is connected and
                // the flag is set.
                GetInstance().TraceVerbose("ReadTelnet::Exception: " + e.Message);
            }
        }
    }
    #endregion

    #region TcpClient MANAGE

    // Creer les cnx TCP avec les differents serveurs telnet
    //
    public void Connect()
    {
        // Closes any existing links and clears the run flag first, so earlier listeners lose their
        // sockets before new ones start.
        Disconnect();

        // Ne rien faire si le telnet n'est pas activé
        if (_settings == null || _settings.enabled==null || string.IsNullOrEmpty(_settings.callsign))
            return;


        SetOutputQueues(new Dictionary<int, ConcurrentQueue<string>>());
        // Four slots, the count IsConnected and IsAnyServerEnabled check.
        TcpClient[] clients = new TcpClient[4];

        int connected = 0;
        for (var index = 0; index < _settings.urls.Length; index++)
        {
            clients[index] = SetupTcpChannel(index);
            // Every slot gets an output queue, also one whose server is down now and is
            // reconnected later by the keep-alive loop. If no link opens, connections stay null
            // and no thread is started.
            GetOutputQueues().Add(index, new ConcurrentQueue<string>());
            // Counts only links that actually opened; disabled or failed slots hold null.
            if (clients[index] != null && clients[index].Connected)
            {
                connected++;
            }
        }


        // Si au moins une cnx est active alors
        // creation des threads
        //
        if (connected > 0)
        {
            // Connections are stored, threads started and the status event raised only when at
            // least one link opened.
            SetConnections(clients);
            ConnectionStartup();
            RaiseStatusChanged();
        }
    }

    /// <summary>
    /// Parses "host:port" from the slot's URL and connects. The port defaults to 23; a non-numeric
    /// port such as "host:abc" leaves it at 0 because TryParse resets it, and a URL with more than
    /// one colon keeps 23. It returns null for a disabled slot, an empty host or a failed connect.
    /// </summary>
    private TcpClient SetupTcpChannel(int index)
    {
        if (!_settings.enabled[index])
            return null;

        TcpClient newConnection = null;
        string url = _settings.urls[index];
        string[] items = url?.Split(':');

        if (items != null && items.Length > 0 && !string.IsNullOrEmpty(items[0]))
        {
            int port = 23;
            if (items.Length == 2)
                int.TryParse(items[1], out port);

            newConnection = new TcpClient();
            try
            {
                newConnection.Connect(items[0], port);

                _trace?.TraceEvent(TraceEventType.Information,
                    800,
                    $"Telnet Spots Client {index + 1} Connected at {items[0]}:{port}.");

                Thread.Sleep(100);
            }
            catch (Exception eConn)
            {
                newConnection = null;
                HandleError($"Telnet Spots Client {index + 1} cound not connect: {eConn.Message}", -1, SocketError.Success);
            }
        }

        return newConnection;
    }

    // Ferme la connexion avec un serveur telnet suite a une perte de connexion,
    // elle sera rouverte par la boucle de keep alive
    //
    public void CloseConnection(int index)
    {
        // Writes a blank line into the slot's output queue as a break marker, closes the socket
        // and empties the slot. The listener then stops, and the keep-alive loop redials the slot
        // in a later round.
        TcpClient client = GetConnections()[index];
        string url = _settings.urls[index];

        Socket conn = client.Client;
        var queue = GetOutputQueues()[index];

        queue?.Enqueue(Environment.NewLine);

        _trace?.TraceEvent(TraceEventType.Information, 800,
            string.Format("Telnet Spots Connection Reset - url[{0}] RemotePoint[{1}] LocalPoint[{2}]", url, conn?.RemoteEndPoint, conn?.LocalEndPoint));

        try
        {
            conn.Close();
        }
        catch
        { }
        GetConnections()[index] = null;
    }

    //  Fermer les cnx des serveurs telnet
    //  stopper les threads
    public void Disconnect()
    {
        // The flag drops first so every loop stops on its next check while the sockets are being
        // closed.
        _clientsEnabled = 0;

        if (GetConnections() != null)
        {
            for (int index = 0; index < GetConnections().Length; index++)
            {
                var client = GetConnections()[index];

                if (client != null)
                {
                    string url = _settings?.urls[index];
                    Socket conn = client.Client;

                    _trace?.TraceEvent(TraceEventType.Information, 800,
                        string.Format("Telnet Spots Connection ShutDown - url[{0}] RemotePoint[{1}] localPoint[{2}]", url, conn?.RemoteEndPoint, conn?.LocalEndPoint));

                    try
                    {
                        client.Close();
                    }
                    catch
                    { }
                }
            }

            // The short pause and the status event happen only when connections existed; both
            // fields are set to null in every case.
            Thread.Sleep(100);

            RaiseStatusChanged();
        }
        SetConnections(null);
        SetOutputQueues(null);
    }
    #endregion

    #region COMM TELNET

    // Envois du callsign
    private void SendCallsign(int index, string prompt, bool userIdSent)
    {
        // A positive SSID adds a suffix: SSID 2 turns the callsign into "callsign-2". Zero or a
        // missing entry sends the plain callsign.
        string ssidSuffix = string.Empty;

        if (_settings.ssids != null && _settings.ssids.Length > index && _settings.ssids[index] > 0)
            ssidSuffix = $"-{_settings.ssids[index]}";

        GetOutputQueues()[index]?.Enqueue(_settings.callsign + ssidSuffix);

        string logLine = _settings.callsign + ssidSuffix + Environment.NewLine + (userIdSent ? "\n" : string.Empty);
        if ((_trace.Switch.Level & SourceLevels.Verbose) == SourceLevels.Verbose)
        {
            TraceVerbose($"Client->Send({index + 1}): telnet_id[{prompt}]");
            TraceVerbose($"Client{index + 1}->Send: user[{logLine}]");
        }

        lock (SyncRoot)
        {
            // Socket exceptions are not caught here; they reach the handlers in ListenLoop, which
            // pass them to HandleError.
            GetConnections()[index].Client.Send(Encoding.UTF8.GetBytes(logLine));
        }

        SetLastActivity(DateTime.Now);
    }

    // Envois de la commande de configuration des spots
    private void SendFirstCommand(int index, bool userIdSent)
    {

        // An empty initString falls back to "set/nodx".
        string cmd = _settings.initString;
        if (string.IsNullOrEmpty(cmd))
            cmd = "set/nodx";

        GetOutputQueues()[index]?.Enqueue(cmd);
        string line = cmd + Environment.NewLine + (userIdSent ? "\n" : string.Empty);

        if ((_trace.Switch.Level & SourceLevels.Verbose) == SourceLevels.Verbose)
            TraceVerbose($"Client{index + 1}->Send: option[{line}]");

        lock (SyncRoot)
        {
            GetConnections()[index].Client.Send(Encoding.UTF8.GetBytes(line));
        }

        SetLastActivity(DateTime.Now);
    }


    // Envois de la commande de keepalive sans condition d'intervale
    // Utilisé pour gérer les déconexion intempestive du telnet
    private void IntervalSendNoop(int index, bool userIdSent)
    {
        string cmd = string.Empty;
        GetOutputQueues()[index]?.Enqueue(cmd);

        // A blank line: only the line end, plus an extra "\n" when userIdSent is true, which
        // KeepAliveLoop always passes.
        string line = cmd + Environment.NewLine + (userIdSent ? "\n" : string.Empty);
        if ((_trace.Switch.Level & SourceLevels.Verbose) == SourceLevels.Verbose)
            TraceVerbose("Client->Send: Noop");

        lock (SyncRoot)
        {
            // Null-conditional, so a slot emptied meanwhile is skipped silently, yet the activity
            // time is still stamped below.
            GetConnections()[index]?.Client?.Send(Encoding.UTF8.GetBytes(line));
        }

        SetLastActivity(DateTime.Now);
    }
    #endregion

    #region TELNET SERVER TCP
    /// <summary>
    /// Envois d'une commande vers un serveur Telnet externe
    /// </summary>
    /// <param name="index"></param>
    /// <param name="userIdSent"></param>
    /// <param name="cmd"></param>
    public void SendLine(int index, bool userIdSent, string cmd)
    {
        // Returns without sending when there are no connections, no settings, or the slot is
        // disabled. Send failures go to HandleError, which can close the slot.
        if (GetConnections() == null || _settings == null || _settings.enabled == null)
            return;

        if (!_settings.enabled[index])
            return;

        GetOutputQueues()[index]?.Enqueue(cmd);

        string line = cmd + Environment.NewLine + (userIdSent ? "\n" : string.Empty);

        if ((_trace.Switch.Level & SourceLevels.Verbose) == SourceLevels.Verbose)
            TraceVerbose($"Client{index + 1}->Send: cmd[{line}]");

        lock (SyncRoot)
        {
            try
            {
                GetConnections()[index].Client.Send(Encoding.UTF8.GetBytes(line));
            }
            catch (SocketException se)
            {
                HandleError(string.Format("SendTelnet[{0}]::SocketException ErrorCode[{1}] - SocketErrorCode[{2}] - Message: {3}", cmd, se.ErrorCode, se.SocketErrorCode, se.Message), index, se.SocketErrorCode);
            }
            catch (Exception e)
            {
                HandleError("SendTelnet::Exception: " + cmd + " || " + e.Message, -1, SocketError.Success);
            }
        }

        SetLastActivity(DateTime.Now);
    }
    #endregion

    public void TraceVerbose(string message)
    {
        _trace?.TraceEvent(TraceEventType.Verbose, 800, message);
    }

    public void HandleError(string message, int index, SocketError socketError )
    {
        _trace?.TraceEvent(TraceEventType.Error, 800, message);

        // Closes the slot only for a real index and a socket error from NetworkDown through
        // ConnectionReset in the SocketError enum; callers pass -1 with Success to log without
        // closing.
        if(index>=0 && socketError>=SocketError.NetworkDown && socketError <= SocketError.ConnectionReset)
            CloseConnection(index);
    }

    // Permet de mettre a jour ou ajouter un spot dans la liste des spots recus
    private void ManageSpotReceived(ClusterSpot data)
    {
        lock (_spots)
        {
            // This key has no separator, unlike the "CALL_frequency" source name in PublishSpots;
            // a later report with the same call and frequency replaces the earlier one.
            string key = string.Format("{0}{1}", data.GetCallsign().ToUpper(), data.GetFrequency());
            if (_spots.ContainsKey(key))
                _spots[key] = data;
            else
                _spots.Add(key, data);
        }
    }

    //Traitement des spots reçus du serveur Telnet
    private bool HandlingSpotFromTelnetCluster(string lineTelnet, int index)
    {
        // Returns true only when the line parsed as a spot and passed both filters. Lines that are
        // rejected, including filtered spots, are traced and echoed to the output queue with a ">
        // " prefix.
        bool isSpotRead = false;
        ConcurrentQueue<string> inQueue;

        // Si ligne vide, on ne fait rien
        if (string.IsNullOrEmpty(lineTelnet))
            return false;

        // Trim
        string line = lineTelnet.Trim(new char[] { ' ', '\a' });
        string trimLine = line.Clone() as string;

        inQueue = GetOutputQueues()[index];

        // InvariantCulture comparison is case-sensitive, so only "DX de" with that exact casing
        // starts this branch.
        if (line.StartsWith("DX de", StringComparison.InvariantCulture))
        {
            // Groups: 1 spotter, 2 frequency, 3 spotted call, 4 comment, 6 optional "Z". Group 5,
            // the four-digit time, is not passed on. A line that does not match is no spot.
            var regEx = new Regex(@"DX\s+de\s+(\S+):\s+(\d+\.?\d+)\s+(\S+)\s+(.+)?(\d{4})(Z?)");
            Match match = regEx.Match(line);

            if (match.Success)
            {
                ClusterSpot spotData = new ClusterSpot(match.Groups[1].Value, match.Groups[3].Value, match.Groups[2].Value, match.Groups[4].Value, match.Groups[6].Value);

                // The digital and special filters each apply only when their setting is on.
                if (!_settings.excludeDigital
                        || !spotData.GetIsDigital())
                {
                    if (!_settings.excludeSpecial
                            || !spotData.GetIsSpecial())
                    {
                        ManageSpotReceived(spotData);
                        if ((_trace.Switch.Level & SourceLevels.Verbose) == SourceLevels.Verbose)
                            TraceVerbose(string.Format("Client({0})->Read: Telnet spot received[{1}]", index + 1, line));

                        // The queue is capped at 300 entries by dequeuing the oldest ones after
                        // each added spot.
                        inQueue?.Enqueue(trimLine);

                        while (inQueue != null
                               && inQueue.Count > 300)
                        {
                            string spot;
                            if (!inQueue.TryDequeue(out spot))
                                break;
                        }

                        isSpotRead = true;
                    }
                }
            }
        }
        else if (line.EndsWith(">"))
        {
            var regEx = new Regex(@"(\s*)(\S+):\s+(.+)(>)");
            Match match = regEx.Match(line);

            if (match.Groups.Count == 6)
            {
                ClusterSpot spotData = new ClusterSpot(match.Groups[5].Value, match.Groups[2].Value, match.Groups[1].Value, match.Groups[4].Value, match.Groups[3].Value, null);

                if (!_settings.excludeDigital
                        || !spotData.GetIsDigital())
                {
                    if (!_settings.excludeSpecial || !spotData.GetIsSpecial())
                    {
                        ManageSpotReceived(spotData);
                        if ((_trace.Switch.Level & SourceLevels.Verbose) == SourceLevels.Verbose)
                            TraceVerbose(string.Format("Client({0})->Read: Telnet spot received[{1}]", index + 1, line));

                        inQueue?.Enqueue(trimLine);

                        while (inQueue != null
                               && inQueue.Count > 300)
                        {
                            string spot;
                            if (!inQueue.TryDequeue(out spot))
                                break;
                        }

                        isSpotRead = true;
                    }
                }
            }
            else
            {
                regEx = new Regex(@"(\s*)(.+)(>)(\d+)(\s+Hz)\s+(\w+)(\s+)(.+)");
                match = regEx.Match(line);

                if (match.Groups.Count == 6)
                {
                    string spotter = match.Groups[5].Value;
                    string call = match.Groups[2].Value;
                    string freq = match.Groups[1].Value;
                    string comment = match.Groups[4].Value;
                    string time = DateTime.UtcNow.ToString("HHmm") + match.Groups[3].Value;

                    ClusterSpot spotData = new ClusterSpot(spotter, call, freq, comment, time, null);

                    if (!_settings.excludeDigital
                        || !spotData.GetIsDigital())
                    {
                        if (!_settings.excludeSpecial || !spotData.GetIsSpecial())
                        {
                            ManageSpotReceived(spotData);
                            if ((_trace.Switch.Level & SourceLevels.Verbose) == SourceLevels.Verbose)
                                TraceVerbose(string.Format("Client({0})->Read: Telnet spot received[{1}]", index + 1, line));

                            inQueue?.Enqueue(trimLine);

                            while (inQueue != null
                                   && inQueue.Count > 300)
                            {
                                string spot;
                                if (!inQueue.TryDequeue(out spot))
                                    break;
                            }

                            isSpotRead = true;
                        }
                    }
                }
            }
        }
        // Also reached by empty-trimmed lines, "DX de" lines that fail the regex, and filtered
        // spots.
        if (!isSpotRead)
        {
            _trace?.TraceEvent(TraceEventType.Information, 800, string.Format("Client({0})->Read: Unknown response not handled[{1}]", index + 1, line));
            GetOutputQueues()[index]?.Enqueue("> " + trimLine);
        }

        return isSpotRead;
    }
}
