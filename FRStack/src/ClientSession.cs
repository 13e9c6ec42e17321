using System;
using System.Diagnostics;

/// <summary>
/// Run state of a rotor link's worker loops.
/// </summary>
public enum FastLoopStatus
{
    ON,
    OFF
}

/// <summary>
/// Base of the rotor links, RotorConnection (TCP) and SerialRotorLink (serial port): settings,
/// tracing, run flag, heartbeat, the heading the rotor reports, and the one current session.
/// </summary>
public abstract class ClientSession
{
    public static readonly TraceSource traceSource = TraceManager.GetInstance().GetRadioTrace();
    protected static readonly object sendLock = new object();
    private static DateTime lastContact;
    private static ClientSession current;

    protected RotorSettings _rotor;
    protected volatile FastLoopStatus _runComms = FastLoopStatus.OFF;
    private EventHandler connectionChanged;

    /// <summary>
    /// Last heading in degrees reported by the rotor, -1 until one arrives.
    /// </summary>
    public int Heading { get; private set; } = -1;

    /// <summary>
    /// The current rotor session, or null before CreateCurrent.
    /// </summary>
    public static ClientSession GetCurrent() => current;

    /// <summary>
    /// Makes a new current session from the rotor settings (rotor.json): a serial link when
    /// rotorAddr names a serial port (COMn, /dev/...), else a TCP link to host[:port].
    /// </summary>
    public static void CreateCurrent()
    {
        RotorSettings rotor = RotorSettings.LoadSettings(null);
        string addr = rotor.rotorAddr ?? string.Empty;
        if (addr.StartsWith("COM", StringComparison.OrdinalIgnoreCase) || addr.StartsWith("/dev/"))
            current = new SerialRotorLink(rotor);
        else
            current = new RotorConnection(rotor);
    }

    /// <summary>Adds a handler for the link going up or down.</summary>
    public void AddConnectionChanged(EventHandler handler) => connectionChanged += handler;

    /// <summary>Removes a handler added with AddConnectionChanged.</summary>
    public void RemoveConnectionChanged(EventHandler handler) => connectionChanged -= handler;

    protected void OnConnectionChanged() => connectionChanged?.Invoke(this, EventArgs.Empty);

    protected static void SetTimeOfContact(DateTime time) => lastContact = time;

    /// <summary>
    /// Heartbeat: asks the rotor for its heading (DCU-1 "AI1"); the "NNN;" reply goes to
    /// SetHeading.
    /// </summary>
    protected void SendPing() => Send("AI1");

    protected void SetHeading(int heading) => Heading = heading;

    protected void TraceMessage(string message) => traceSource?.TraceEvent(TraceEventType.Information, 800, message);

    protected abstract bool HasClient();
    protected abstract bool IsActive();
    protected abstract void Send(string command);
    public abstract void Reconnect();
    public abstract void Disconnect();
}
