/*
 * Supporting types for the app: shortcut entries stored as pipe-delimited records, a serial link
 * to the antenna rotor, rotor settings read from JSON, a native window that turns WM_HOTKEY
 * messages into events, a process-wide band stack holder, shared JSON serializer settings, a
 * WebSocket connection that registers with a broadcaster, meter items whose visibility lives as
 * bits in a saved settings mask, and small rectangle and triple value types. The rotor link runs
 * two background threads over one shared port reference and one run flag. The outgoing thread
 * pings the port once a second, or reopens it and starts a new reader when it is gone. The
 * incoming thread reads one byte at a time, rebuilds replies and turns "ddd;" replies into
 * headings. Disconnect clears the run flag, so both loops end at their next check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using Owin.WebSocket;
using FRStack;

#region Action Support

/// <summary>
/// Holds one shortcut: its position, the action it runs and a user-chosen name. Every setter that
/// changes a value sets Modified, so callers know the entry needs saving.
/// </summary>
public sealed class ShortcutEntry
{
    #region Variable Declarations
    private int _order;
    private ActionList _act;
    private string _name;
    private string _displayName;

    #endregion

    #region Constructors

    /// <summary>
    /// The constructor goes through the property setters, so a new entry starts with Modified
    /// already true: Name changes from null to empty text.
    /// </summary>
    public ShortcutEntry()
    {
        SpotAction = ActionList.None;
        Name = string.Empty;
    }

    #endregion

    #region Properties

    public int Order
    {
        get => _order;
        set
        {
            if (_order != value)
            {
                _order = value;
                Modified = true;
            }
        }
    }

    public ActionList SpotAction
    {
        get => _act;
        set
        {
            if (_act != value)
            {
                _act = value;
                // The action's delegate is resolved once here, when the action changes, so
                // RunSpotAction only invokes the cached delegate. None leaves it null, and
                // RunSpotAction then does nothing.
                SpotActionProc = (_act != ActionList.None) ? RadioHotkeyHelper.ActBind(_act) : null;
                Modified = true;
            }
        }
    }

    public string Name
    {
        get => _name;
        set
        {
            if (value != _name)
            {
                _name = value;
                Modified = true;
            }
        }
    }

    /// <summary>
    /// Only the SpotAction setter assigns this, and since the class is sealed, outside code cannot
    /// replace it.
    /// </summary>
    public Action SpotActionProc { get; protected set; }

    public Func<ShortcutEntry, bool> ShowMenuFunc { get; set; }

    /// <summary>
    /// flag to indicate unsaved changes
    /// </summary>
    public bool Modified { get; set; }

    /// <summary>
    /// Fallback order: an explicit display name, else Name, else the action's enum name. The
    /// explicit value is not tracked by Modified and is not written by ToString, so it is never
    /// saved.
    /// </summary>
    public string DisplayName
    {
        get
        {
            if (!string.IsNullOrEmpty(_displayName))
                return _displayName;

            return string.IsNullOrEmpty(Name) ? SpotAction.ToString() : Name;
        }
        set => _displayName = value;
    }

    #endregion

    #region Methods

    public void RunSpotAction()
    {
        SpotActionProc?.Invoke();
    }

    public override string ToString()
    {
        // Writes the record as Order|action number|Name, for example "2|15|Tune"; Name is written
        // as it stands.
        return string.Format("{0}|{1}|{2}", Order, (int)SpotAction, Name);
    }

    /// <summary>
    /// Reverses ToString. Exactly three fields give an entry and any other count gives null.
    /// Non-numeric order or action text makes Convert.ToInt32 throw FormatException instead of
    /// returning null. Parsed entries come back with Modified set.
    /// </summary>
    public static ShortcutEntry ParseEntry(string s)
    {
        var parts = s.Split('|');
        if (parts.Length == 3)
        {
            ShortcutEntry entry = new ShortcutEntry();
            entry.Order      = Convert.ToInt32(parts[0]);
            entry.SpotAction = (ActionList)Convert.ToInt32(parts[1]);
            entry.Name       = parts[2];
            return entry;
        }

        return null;
    }

    /// <summary>
    /// Reads several entries packed end to end in one string, three fields each; for example
    /// "0|3|A|1|7|B" gives two entries. A field count not divisible by three gives no entries, and
    /// an empty string splits into one field, so it also gives none. No entries are returned as
    /// null, not as an empty list.
    /// </summary>
    public static List<ShortcutEntry> ParseEntries(string s)
    {
        List<ShortcutEntry> list = new List<ShortcutEntry>();
        var parts = s.Split('|');
        ShortcutEntry entry;
        if (parts.Length > 0 && (parts.Length % 3) == 0)
        {
            // The index advances by three at the bottom of the loop, so each pass consumes one
            // Order|action|Name group.
            for (int i = 0; i < parts.Length; )
            {
                entry               = new ShortcutEntry();
                entry.Order         = Convert.ToInt32(parts[i + 0]);
                entry.SpotAction = (ActionList)Convert.ToInt32(parts[i + 1]);
                entry.Name          = parts[i + 2];
                list.Add(entry);
                i                   += 3;
            }
        }

        return list.Count == 0 ? null : list;
    }

    #endregion
}
#endregion

#region Serial Port
/// <summary>
/// Serial port link to the antenna rotor.
/// </summary>
public sealed class SerialRotorLink : ClientSession
{
   #region Variable Declarations
   /// <summary>
   /// Port shared by both monitor threads and Send; null means no connection is held, and
   /// MonitorOut tries to reopen it on its next pass.
   /// </summary>
   private SerialPort _port;
   #endregion

    #region Constructors
    public SerialRotorLink(RotorSettings rotor) : base()
    {
        // _rotor is held by the base class. Send and Reconnect return early when it is null, which
        // leaves the link idle.
        _rotor          = rotor;
    }

    #endregion

    #region Properties
    public SerialPort GetSerialPort()
    {
        return _port;
    }

    public void SetSerialPort(SerialPort port)
    {
        _port = port;
    }

    #endregion

    #region Virtual Methods
    /// <summary>
    /// Writes an error event with id 800 when the shared trace source exists; otherwise it does
    /// nothing.
    /// </summary>
    public void LogError(string sErr)
    {
       if ( traceSource == null )
          return;
       traceSource.TraceEvent(TraceEventType.Error, 800, sErr);
    }
    #endregion

    /// <summary>
    /// Being active needs a port, settings and the enabled flag; HasClient checks only the first
    /// two.
    /// </summary>
    protected override bool IsActive()
    {
       return ( GetSerialPort() != null && _rotor != null && _rotor.enabled );
    }

    /// <summary>
    /// True exactly when both the port and the settings are present; the enabled flag is not
    /// consulted.
    /// </summary>
    protected override bool HasClient()
    {
       return ( GetSerialPort() == null || _rotor == null ) ? false : ( GetSerialPort() != null );
    }

    /// <summary>
    /// The run flag is set before either thread starts, because both loops test it on entry and
    /// would exit at once if it were still off.
    /// </summary>
    protected void StartWorkers()
    {
       _runComms = FastLoopStatus.ON;
       StartReaderThread();

       // The outgoing monitor is started apart from the reader because MonitorOut restarts only
       // the reader when it reopens a port.
       Thread thd = new Thread(new ThreadStart(MonitorOut));
       thd.Name = "SerialPortMgr_out";
       thd.IsBackground = true;
       thd.Priority = ThreadPriority.Normal;
       thd.Start();
    }

    protected void StartReaderThread()
    {
       SerialPort sp = GetSerialPort();
       if  (sp != null)
       {
          // Background threads do not keep the process alive when it exits.
          Thread thd = new Thread(new ThreadStart(MonitorIn));
          thd.Name = "SerialPortMgr_in";
          thd.IsBackground = true;
          thd.Priority = ThreadPriority.Normal;
          thd.Start();
       }
    }
    //---------------------------------------------------------------------------
    // Keep the rotor port alive: ping it once a second and reopen it when lost.
    private void MonitorOut()
    {
       // The loop sleeps first, so the first ping goes out about a second after StartWorkers.
       while ( _runComms != FastLoopStatus.OFF )
       {
          Thread.Sleep(1000);
          SerialPort sp;
          SerialPort local_port;
          try
          {
             sp = GetSerialPort();
             if  (sp != null)
             {
                SendPing();
             }
             else
             {
                SetSerialPort(null);
                // A lost port is reopened from the saved address. On success a new reader thread
                // starts, and a 100 ms pause separates that start from the ping. If opening fails,
                // FindRotorPort calls Disconnect, which turns the run flag off, so this loop ends
                // after the current pass and the link stays down until Reconnect.
                local_port = FindRotorPort();
                if  (local_port != null)
                {
                   SetSerialPort(local_port);
                   StartReaderThread();
                   Thread.Sleep(100);
                   SendPing();
                }
             }
          }
          catch ( Exception e )
          {
             LogError("ping: " + e.Message);
          }

          // Contact time is stamped on every pass, even when the ping threw.
          SetTimeOfContact(DateTime.Now);
       }
    }

    //---------------------------------------------------------------------------
    // Monitor input from the serial port.
    private void MonitorIn()
    {
       SerialPort sp = GetSerialPort();

       // Each Read returns at most one byte, so replies are built up across iterations in sb. For
       // example, bytes '1','2','3',';' become "1", "12", "123" and then "123;".
       byte[]           buffer = new byte[1];
       StringBuilder    sb = null;
       string           sReply;
       // Counts consecutive reads that returned no bytes; any byte that arrives resets it.
       int              emptyReadCount = 0;
       int              cbRead;
       String           sIn;

       // The loop ends when the run flag goes off, when the port closes, or when ten empty reads
       // in a row call Disconnect.
       while ( _runComms != FastLoopStatus.OFF && GetSerialPort().IsOpen )
       {
          try
          {
             cbRead = GetSerialPort().Read(buffer, 0, buffer.Length);
             if  (cbRead > 0)
             {
                emptyReadCount = 0;
                sIn = Encoding.UTF8.GetString(buffer, 0, cbRead);
                sReply = sIn.Trim();
                // Whitespace bytes such as CR and LF trim to nothing and are skipped, so they
                // never enter the pending text; "12 3;" reads the same as "123;".
                if  (sReply.Length == 0)
                {
                   continue;
                }

                // Puts the partial reply kept from earlier bytes in front; for example, pending
                // "12" plus byte "3" becomes "123".
                if  (sb != null)
                {
                   sReply = sb.ToString() + sReply;
                   sb   = null;
                }

                // With no ';' yet, text shorter than 20 characters is kept for the next byte. At
                // 20 characters it falls through, fails the heading test and is dropped.
                if  (! (sReply.IndexOf(';') >= 0))
                {
                   if  (sReply.Length < 20)
                   {
                      sb = new StringBuilder(sReply);
                      Debug.Print("SerialPortMgr::_serialMonitorIn_1 Incomplete Data: " + sReply + "");
                      continue;
                   }
                }

                Debug.Print("SerialPortMgr::_serialMonitorIn_1 Read: " + sReply + "");
                // A heading reply is three digits with ';' at index 3, so "123;" sets heading 123.
                // Anything else is only printed, and sb is already cleared for the next reply.
                if  (sReply.Length > 3 && sReply[3] == ';' && char.IsDigit(sReply[0]) && char.IsDigit(sReply[1]) && char.IsDigit(sReply[2]))
                {
                   SetHeading(Convert.ToInt32(sReply.Substring(0, 3)));
                }
             }
             else
             {
                emptyReadCount++;
                // nothing read after a bit so break out to close the port
                if ( emptyReadCount >= 10 )
                {
                   Disconnect();
                   break;
                }
             }
          }
          catch ( Exception x )
          {
             // A read exception is traced and the loop goes on; the loop condition then decides
             // whether to keep reading.
             TraceMessage("SerialPortMgr::_serialMonitorIn_1 Error Reading: " + x.Message);
          }
       }
       // Runs when the loop exits. After an earlier Disconnect the port is already null, so this
       // call only clears the run flag again.
       Disconnect();
    }

    #region Serial Out 

    // Send command to the rotor on the COM port
    protected override void Send(string sCmd)
    {
       // Commands are dropped without notice when there is no port, no settings, or the rotor is
       // disabled.
       if  (GetSerialPort() == null || _rotor == null)
       {
          return;
       }

       if ( !_rotor.enabled ) return;

       // A fixed suffix taken from StringTable is appended to every command before it is written.
       string sCmdFull = sCmd + StringTable.GetString(-648323555);
       // The full transmitted text is traced only when the switch level includes Verbose.
       if  ((traceSource.Switch.Level & SourceLevels.Verbose) == (SourceLevels.Verbose))
          TraceMessage("Rotor Tx: " + sCmdFull);

       // sendLock serialises writes, so concurrent callers cannot interleave the characters of two
       // commands on the port.
       lock ( sendLock )
       {
          try
          {
             GetSerialPort().Write(sCmdFull);
          }
          catch ( Exception x )
          {
             LogError("Failed to write command: " + sCmdFull + " (" + x.Message);
          }
       }

       // Contact time is stamped even when the write failed.
       SetTimeOfContact(DateTime.Now);
    }
    #endregion

    /// <summary>
    /// Disconnects first, which also stops any running monitor loops, and then opens the configured
    /// port. Workers start and listeners are notified only when that port comes back open.
    /// </summary>
    public override void Reconnect()
    {
       Disconnect();
       if  (_rotor == null)
       {
          return;
       }

       SerialPort local_port = null;
       // cPorts can only reach one; it records whether the single candidate port opened.
       int        cPorts     = 0;

       local_port = FindRotorPort();
       if  (local_port != null && local_port.IsOpen)
       {
          cPorts++;
       }

       if  (cPorts > 0)
       {
          SetSerialPort(local_port);
          StartWorkers();
          OnConnectionChanged();
       }
    }

    /// <summary>
    /// Clearing the run flag first makes both monitor loops stop at their next check. The port
    /// reference is cleared before closing, so other threads see no port while it shuts down.
    /// </summary>
    public override void Disconnect()
    {
       _runComms = FastLoopStatus.OFF;
       if  (GetSerialPort() != null)
       {
          SerialPort sp = GetSerialPort();
          SetSerialPort(null);
          if  (sp != null)
          {
             traceSource?.TraceEvent(TraceEventType.Information, 800, "Serial Port Close " + _rotor?.rotorAddr);
             try
             {
                // Close errors are ignored so that Dispose and the change notification still run.
                sp.Close();
             }
             catch
             {
             }

             sp.Dispose();
          }

          // Listeners are told of the change only when a port was actually held, after a 100 ms
          // pause.
          Thread.Sleep(100);
          OnConnectionChanged();
       }
    }

    /// <summary>
    /// Opens the configured address at 9600 baud, 8 data bits, no parity, one stop bit and no
    /// handshake. Returns null when the rotor is disabled or when opening throws.
    /// </summary>
    private SerialPort FindRotorPort()
    {
       if  (! _rotor.enabled)
       {
          return null;
       }

       SerialPort local_port = null;

       local_port = new SerialPort(_rotor.rotorAddr, 9600, Parity.None, 8, StopBits.One);
       local_port.Handshake = Handshake.None;

       try
       {
          local_port.Open();
          traceSource?.TraceEvent(TraceEventType.Information, 800, "Rotor port Open: " + _rotor.rotorAddr);
          Thread.Sleep(100);
       }
       catch ( Exception x )
       {
          // A failed open calls Disconnect, which turns the run flag off and drops any port still
          // held, so a running monitor loop stops as well.
          Disconnect();
          local_port = null;
          traceSource?.TraceEvent(TraceEventType.Error, 800, "Error opening rotor port: " + x.Message);
       }

       return local_port;
    }
}
#endregion

#region Rotor

/// <summary>
/// Rotor configuration stored as JSON: callsign, enabled flag, serial address, and an image
/// resource name with a centre point and radius.
/// </summary>
public sealed class RotorSettings 
{
  #region Variable Declarations
  private string _callsign;
  private bool _enabled;
    private string _rotorAddr;
    private string _image;
    private int _centerX;
    private int _centerY;
    private int _radius;
    #endregion


    #region Static Methods
    /// <summary>
    /// Starts from defaults: disabled, COM1, centre 255,255 and radius 233. It then parses the
    /// given JSON or, when none is given, rotor.json beside the executing assembly. A missing file
    /// or bad JSON leaves the defaults in place.
    /// </summary>
    public static RotorSettings LoadSettings(string s)
    {
        RotorSettings rot = new RotorSettings();
        rot.callsign = string.Empty;
        rot.enabled = false;
        rot.rotorAddr = "COM1";
        rot.image = "FRStack.R5_ROTOR.BMP";
        rot.centerX = 255;
        rot.centerY = 255;
        rot.radius = 233;

        // try loading from disk if not provided
        if (string.IsNullOrEmpty(s))
        {
            try
            {
                string json_file_path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "rotor.json");
                // Read errors such as a missing file are swallowed, which leaves s empty and skips
                // parsing.
                s = File.ReadAllText(json_file_path);
            }
            catch { }
        }

        // an empty string would make the json parse fail
        if (!string.IsNullOrEmpty(s))
        { 
            try
            {
                // A parsed object replaces the defaults whole, so fields missing from the JSON
                // take the type's zero values (null, false, 0), not the defaults set above.
                RotorSettings loaded = JsonConvert.DeserializeObject<RotorSettings>(s);
                if (loaded != null)
                    rot = loaded;
            }
            catch (Exception x)
            {
                // Parse errors are traced through the shared ClientSession trace source, and the
                // defaults are returned.
                ClientSession.traceSource.TraceEvent(TraceEventType.Error, 800, "Exception in Rotor.FromString: " + x.Message);
            }

        }

        return rot;
    }

    #endregion

  public string callsign
  {
     get => _callsign;
     set => _callsign = value;
  }

  public bool enabled
  {
     get => _enabled;
     set => _enabled = value;
  }

    public string rotorAddr
    {
        get => _rotorAddr;
        set => _rotorAddr = value;
    }

    public string image
    {
        get => _image;
        set => _image = value;
    }

    public int centerX
    {
        get => _centerX;
        set => _centerX = value;
    }

    public int centerY
    {
        get => _centerY;
        set => _centerY = value;
    }

    public int radius
    {
        get => _radius;
        set => _radius = value;
    }

 
#region Override Methods

    /// <summary>
    /// Serialises to the JSON that LoadSettings reads back, and throws ApplicationException when no
    /// rotor address is set.
    /// </summary>
    public override string ToString()
    {
        if (string.IsNullOrEmpty(rotorAddr))
            throw new ApplicationException("Rotor Settings Requires rotorAddress");

        return JsonConvert.SerializeObject(this);
    }
    #endregion
}
#endregion

#region Hot Key Support
#region eventargsclasses
/// <summary>
/// Carries the hotkey decoded from one WM_HOTKEY message to handlers; it is set once, in the
/// constructor.
/// </summary>
internal sealed class HotkeyEventArgs : EventArgs
{
  #region Variable Declarations
  private Shortcut.Hotkey _hotkey;

  #endregion

  #region Constructors

  internal HotkeyEventArgs(Shortcut.Hotkey hotKey)
  {
     SetHotkey(hotKey);
  }

  #endregion

  internal Shortcut.Hotkey GetHotkey()
  {
     return _hotkey;
  }
  private void SetHotkey(Shortcut.Hotkey value)
  {
     _hotkey = value;
  }
}

#endregion

#region KeyboardMessageHook

/// <summary>
/// This class uses a separate windows message queue to
/// field keyboard events and return them to the class that
/// registered the shortcut in the first place.
/// </summary>
/// 
internal sealed class HotkeyWindow : NativeWindow, IDisposable
{
  #region Variable Declarations

  /// <summary>
  /// Starts as an empty delegate, so the Invoke in WndProc never meets a null handler list even
  /// when nothing has subscribed.
  /// </summary>
  private EventHandler<HotkeyEventArgs> keyBoardHandler = delegate { };

  #endregion

  #region Constructors

  internal HotkeyWindow()
  {
     // An empty CreateParams creates a window without the visible style, used only to receive
     // messages.
     base.CreateHandle(new CreateParams());
  }

  #endregion
#region WndProc Overrides
  protected override void WndProc(ref Message m)
  {
     switch ( m.Msg )
     {
        // WM_HOTKEY (786) will be raised whenever a key press matches a hotkey registered with 
        // the system.
        case 0x312:
           Shortcut.Hotkey hotKey = GetHotkeyFromMessage(m);
           // fire the event
           keyBoardHandler.Invoke(this, new HotkeyEventArgs(hotKey));
           break;
     }

     // Every message, hotkey or not, is still passed to the base window procedure.
     base.WndProc(ref m);
  }
  #endregion
  #region Helper methods
  private static Shortcut.Hotkey GetHotkeyFromMessage(Message m)
  {
     // The Modifiers are contained in the first byte and the keycode in the others (see the 
     // RegisterHotkey function in Win32). LPARAM.LowPart = Modifiers, LPARAM.HiPart = KeyCode
     Shortcut.Modifiers modifiers = (Shortcut.Modifiers)((int)m.LParam & 0xffff);
     // Shifting right by 16 takes the high word as the key code; for example, a high word of 0x74
     // maps to Keys.F5.
     Keys key = (Keys)((int)m.LParam >> 16);
     return new Shortcut.Hotkey(modifiers, key);
  }
  #endregion
  #region IDisposable implementation

  /// <summary>
  /// As this class inherits from IDisposable it is important to remember to
  /// free the underlying Window Handle when were done with it. Otherwise all
  /// hell will break loose.
  /// </summary>
  public void Dispose()
  {
     base.DestroyHandle();
  }
  #endregion
  #region Event accessors
  /// <summary>
  /// Handlers added here run on the thread that pumps this window's messages, in the order they
  /// were added.
  /// </summary>
  internal void AddHotkeyHandler(EventHandler<HotkeyEventArgs> handler)
  {
     keyBoardHandler += handler;
  }

  internal void RemoveHotkeyHandler(EventHandler<HotkeyEventArgs> handler)
  {
     keyBoardHandler -= handler;
  }
  #endregion
}
#endregion
#endregion

#region BandStack Data Management

// Track last frequencies for bands
public sealed class SharedModel
{
  #region Variable Declarations
  private FRStack.Model.BandStacks _bandstacks;

  #region Constructors
  protected SharedModel()
  {
     bandstacks = new FRStack.Model.BandStacks();
  }

  #endregion

  #endregion

  // Class instance
  public static SharedModel Instance { get; protected set; }
  /// <summary>
  /// The static constructor creates the single instance on first use of the type. The protected
  /// constructor and setters keep outside code from making another instance or swapping its band
  /// stacks.
  /// </summary>
  static SharedModel()
    {
        Instance = new SharedModel();
    }
  public FRStack.Model.BandStacks bandstacks
  {
     get => _bandstacks;
     protected set => _bandstacks = value;
  }
}
#endregion

#region JSON Converters
public sealed class JsonConfig
{
    #region Variable Declarations
    /// <summary>
    /// Built once by the static constructor with the IP address and endpoint converters and
    /// indented output; the field is public, so a reassignment is seen by every caller.
    /// </summary>
    public static JsonSerializerSettings jsonSettings;

    #endregion

    #region Static Methods
    private static JsonSerializerSettings _getSerializers()
    {
        JsonSerializerSettings newJSSettings = new JsonSerializerSettings();
        newJSSettings.Converters.Add(new JsonIPAddressConverter());
        newJSSettings.Converters.Add(new IPEndPointJsonConverter());
        newJSSettings.Formatting = Formatting.Indented;
        return newJSSettings;
    }

    #endregion
    static JsonConfig()
    {
        jsonSettings = _getSerializers();
    }
}
#endregion

#region WebSockets

public sealed class ClientSocket : WebSocketConnection
{
    #region Constructors

    public ClientSocket() : base(65536)
    {
    }

    #endregion

    #region Virtual Methods
    public override Task OnMessageReceived(ArraySegment<byte> message, WebSocketMessageType type)
    {
        string result = Encoding.UTF8.GetString(message.Array, message.Offset, message.Count);
        byte[] data = Encoding.UTF8.GetBytes(result);
        return Task.FromResult(string.Empty);
    }

    public override void OnOpen()
    {
        // Pairs with OnClose, so each socket is added to WebSocketBroadcaster when it opens and
        // removed when it closes.
        WebSocketBroadcaster.AddConnection(this);
    }

    public override void OnClose(WebSocketCloseStatus? closeStatus, string closeStatusDescription)
    {
        WebSocketBroadcaster.RemoveConnection(this);
    }

    public override bool AuthenticateRequest(Microsoft.Owin.IOwinRequest request)
    {
        return true; // authenticated
    }

    #endregion
}

#endregion

#region MeterData

/// <summary>
/// The mini meter window's view of a meter. Visibility is stored as bits in the saved MiniMeters
/// setting, and amplifier meters are hidden when the window's main window reports no amplifiers.
/// </summary>
public sealed class MeterViewModel : MeterItem
{
    #region Variable Declarations
    private FRStack.MeterMiniWindow _meterWin;

    #endregion

    #region Constructors
    public MeterViewModel(FRStack.MeterMiniWindow meterWin)
    {
        MeterWin = meterWin;
    }

    #endregion

    #region Properties
    public FRStack.MeterMiniWindow MeterWin
    {
        get => _meterWin;
        protected set => _meterWin = value;
    }

    public bool IsMeterVisible
    {
        get
        {
            // For example, an AmpSWR meter enabled in MiniMeters still reports false while
            // HasAmplifiers is false. Meters that are not amplifier types follow IsVisible alone.
            bool visible = IsVisible;
            if (visible // only check further if meter is actually display
                && IsAmpMeterType // is this an amp meter?
                && !HasAmplifiers) // if we dont have amplifier it cant be visible
            {
                visible = false;
            }

            return visible;
        }
    }
    public bool IsVisible
    {
        get
        {
            // A meter type of 0 matches no flag bit and is always visible. Otherwise the type's
            // bit is tested in the mask: SWR is 4, so a mask of 5 shows PowerFwd and SWR.
            if (MeterType == 0) // this is a normal state
            {
                return true;
            }
            else /* compare armed with our own type */
            {
                return (FRStack.Properties.Settings.Default.MiniMeters & (int)MeterType) != 0;
            }
        }
        set
        {
            // only if changed
            if (value != IsVisible)
            {
                // Setting ORs in the type's bit and clearing ANDs with its complement, so other
                // meters' bits are untouched. The setting changes in memory only; no Save is
                // called here.
                if (value)
                    FRStack.Properties.Settings.Default.MiniMeters |= (int)MeterType;
                else
                    FRStack.Properties.Settings.Default.MiniMeters &= ~(int)MeterType;

                RaisePropertyChanged("IsVisible");
                RaisePropertyChanged("MeterShow");
            }

        }
    }

    public bool HasAmplifiers
    {
      
        get
        {
            // A null main window counts as having no amplifiers.
            return MeterWin.mainWindow?.HasAmplifiers ?? false;
        }
    }
    #endregion
}

/// <summary>
/// One meter (type, name, title, units, value, high/low alarms, changed flag) as MeterBroadcaster
/// sends it; MeterViewModel adds the mini meter window's view of it.
/// </summary>
public class MeterItem : INotifyPropertyChanged
{
    #region Variable Declarations
  private MeterTypes _meterType;
  private string _meterName;
  private string _title;
    private string _value = string.Empty;
    private string _units;
  private double _meterMax;
  private bool _meterHigh;
  private bool _meterLow;
    private double _bWidth;

    #endregion

    #region Properties
    /// <summary>
    /// Set when Value changes, cleared once the value has been sent.
    /// </summary>
    public bool Changed { get; set; }

    /// <summary>
    /// True for the four amplifier meter types (bits 5 to 8); MeterViewModel uses it to hide them
    /// when no amplifier is present.
    /// </summary>
    public bool IsAmpMeterType
    {
        get
        {
            if ((MeterType == MeterTypes.AmpAmp)
                || (MeterType == MeterTypes.AmpPowerFwd)
                || (MeterType == MeterTypes.AmpSWR)
                || (MeterType == MeterTypes.AmpTemp))
            {
                return true;
            }

            return false;
        }
    }


  public MeterTypes MeterType
  {
     get => _meterType;
     set => _meterType = value;
  }

  public string MeterName
  {
     get => _meterName;
     set => _meterName = value;
  }

  public string Title
  {
     get => _title;
     set => _title = value;
  }

  public string Units
  {
     get => _units;
     set
     {
        if (value != _units)
        {
           _units = value;
           RaisePropertyChanged("Units");
        }
     }
  }

  public string Value
  {
     get => _value;
     set
     {
        // A change marks the item Changed and raises Value plus the MeterAlert, MeterAlert2 and
        // MeterSuccess notifications that depend on it. Writing the same string raises nothing.
        if (_value != value)
        {
           _value = value;
           Changed = true;
           RaisePropertyChanged("Value");
           RaisePropertyChanged("MeterAlert");
           RaisePropertyChanged("MeterAlert2");
           RaisePropertyChanged("MeterSuccess");
        }
     }
  }

  public double meterMax
  {
     get => _meterMax;
     set => _meterMax = value;
  }

  public bool meterHigh
  {
     get => _meterHigh;
     set => _meterHigh = value;
  }

  public bool meterLow
  {
     get => _meterLow;
     set => _meterLow = value;
  }

  public double BarWidth
  {
     get => _bWidth;
     set => _bWidth = value;
  }

    /// <summary>
    /// Each type is a distinct bit, so types combine into a mask such as MiniMeters.
    /// </summary>
    public enum MeterTypes
    {
        PowerFwd = 1 << 0,
        PowerRev = 1 << 1,
        SWR = 1 << 2,
        PATemp = 1 << 3,
        Volts = 1 << 4,

        AmpPowerFwd = 1 << 5,
        AmpSWR = 1 << 6,
        AmpTemp = 1 << 7,
        AmpAmp = 1 << 8,
        Mox = 1 << 9,
    }

    #endregion


    #region Public Methods
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises the event on the calling thread; with no subscribers it does nothing.
    /// </summary>
    public void RaisePropertyChanged(string name)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
    #endregion

}

#endregion

/// <summary>
/// Immutable rectangle of doubles: X and Y are the origin, and adding Width and Height gives the
/// right and bottom edges.
/// </summary>
public struct BoundsRect
{
    public BoundsRect(double x, double y, double width, double height)
    {
        _X            = x;
        _Y            = y;
        _Width        = width;
        _Height       = height;
    }
    public double X()
    {
        return _X;
    }

    public double Y()
    {
        return _Y;
    }

    public double Width()
    {
        return _Width;
    }

    public double Height()
    {
        return _Height;
    }

    public BoundsRect Intersect(BoundsRect r2)
    {
        double x = Math.Max(X(), r2.X());
        double y = Math.Max(Y(), r2.Y());

        // an empty intersection gives an all-zero rectangle
        double right  = Math.Min(X() + Width(), r2.X() + r2.Width());
        double bottom = Math.Min(Y() + Height(), r2.Y() + r2.Height());
        // Worked case: (0,0,10,10) and (5,5,10,10) give x=5, y=5, right=10, bottom=10, so the
        // result is (5,5,5,5). Edges that only touch pass the >= test and give zero width or
        // height, not the all-zero rectangle.
        if (right >= x && bottom >= y)
        {
            return new BoundsRect(x, y, right - x, bottom - y);
        }
        
        return new BoundsRect(0,0,0,0);

    }

    public override string ToString()
    {
        return string.Format("{0},{1},{2},{3}", X(), Y(), Width(), Height());
    }

    private readonly double _X;
    private readonly double _Y;
    private readonly double _Width;
    private readonly double _Height;
}

/// <summary>
/// Immutable holder of an index plus a low/high pair, with value-based equality so it can serve as
/// a dictionary or set key.
/// </summary>
internal sealed class Triple<T0, T1, T2>
{
    private readonly T0 _idx;
    private readonly T1 _low;
    private readonly T2 _high;
    public Triple(T0 idx, T1 low, T2 high) { _idx = idx; _low = low; _high = high; }
    public T0 Index { get => _idx; }
    public T1 low { get => _low; }
    public T2 high { get => _high; }

    public override bool Equals(object obj)
    {
        var triplet = obj as Triple<T0, T1, T2>;
        // Reference equality short-circuits. Otherwise the other object must be a Triple with the
        // same type arguments, and each field must match under its type's default comparer, so
        // null fields equal null.
        return this == triplet ||
               (triplet != null &&
                EqualityComparer<T0>.Default.Equals(_idx, triplet._idx) &&
                EqualityComparer<T1>.Default.Equals(_low, triplet._low) &&
                EqualityComparer<T2>.Default.Equals(_high, triplet._high));
    }

    public override int GetHashCode()
    {
        // Combines the hashes of the same three fields that Equals compares, so equal triples
        // always hash alike.
        return ((70631595 + EqualityComparer<T0>.Default.GetHashCode(_idx)) * -1521134295 +
               EqualityComparer<T1>.Default.GetHashCode(_low)) * -1521134295 +
               EqualityComparer<T2>.Default.GetHashCode(_high);
    }

    public override string ToString()
    {
        // Null fields print as empty text; for example, (1, null, 5) gives "1,,5".
        return string.Format("{0},{1},{2}", _idx != null ? _idx.ToString() : null, _low != null ? _low.ToString() : null, _high != null ? _high.ToString() : null);
    }
}
