/*
 * Builds eleven TraceSource objects from application settings once per process and hands them out
 * through one shared instance. For each source, the constructor reads a level key and adds its own
 * text file listener when a file key exists. It also attaches one event-log listener and one
 * console listener, each shared by all sources. The radio source is also handed to the FlexLib
 * Radio class as its log. Callers reach the sources only through GetInstance and the Get...Trace
 * methods; only the constructors call the setters.
 */
using Flex.Smoothlake.FlexLib;
using System;
using System.Configuration;
using System.Diagnostics;

/// <summary>
/// The constructor is private, so the instance made by the static constructor is the only one.
/// </summary>
public sealed class TraceManager
{
    private static TraceManager _instance;

    private TraceSource _coreTrace;

    private TraceSource _networkTrace;

    private TraceSource _protocolTrace;

    private TraceSource _radioTrace;

    private TraceSource _sliceTrace;

    private TraceSource _panadapterTrace;

    private TraceSource _waterfallTrace;

    private TraceSource _audioTrace;

    private TraceSource _meterTrace;

    private TraceSource _clientTrace;

    private TraceSource _apiTrace;

    /// <summary>
    /// Runs once, before TraceManager is first used. An exception while reading configuration
    /// surfaces as a TypeInitializationException, and the type then stays unusable.
    /// </summary>
    static TraceManager()
    {
        SetInstance(new TraceManager());
    }

    private TraceManager()
    {
        // With a debugger attached, the console listener is never created, whatever the setting
        // says.
        bool isAttached = Debugger.IsAttached;

        // Any non-empty value other than the exact, case-sensitive "OFF" turns the console
        // listener on, so both "ON" and "off" enable it.
        ConsoleTraceListener consoleTracelistener = isAttached || 
                                                    string.IsNullOrEmpty(ConfigurationManager.AppSettings["PortOpenConsoleListenerUtilityLogs"]) || 
                                                    ConfigurationManager.AppSettings["PortOpenConsoleListenerUtilityLogs"] == "OFF" 
                                                    ? 
                                                    null : new ConsoleTraceListener();

        // The event-log listener follows the same rule but ignores the debugger. Its single
        // instance is added to all eleven sources.
        EventLogTraceListener eventLogTracelistener = string.IsNullOrEmpty(ConfigurationManager.AppSettings["PortEventLogListenerUtilityLogs"]) || ConfigurationManager.AppSettings["PortEventLogListenerUtilityLogs"] == "OFF" ? null : new EventLogTraceListener("DAX Club N1MM TCP Client Open Port");
        SourceLevels level = SourceLevels.Warning;
        // An unparsable or missing level leaves the source at Warning (a failed TryParse sets Off,
        // so Warning is put back).
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelUtilityLogs"], true, out level)) level = SourceLevels.Warning;
        // Level names match in any case, so "information" gives Information. This block feeds
        // GetCoreTrace.
        SetCoreTrace(new TraceSource("DAXCLUB.COM", level));

        // A file listener is added whenever the key exists. Each source gets its own
        // TextWriterTraceListener, unlike the shared event-log and console listeners.
        if (ConfigurationManager.AppSettings["PortOpenFileListenerUtilityLogs"] != null)
        {
            GetCoreTrace().Listeners.Add(new TextWriterTraceListener(ConfigurationManager.AppSettings["PortOpenFileListenerUtilityLogs"]));
        }

        // Each source adds its listeners in the order file, event log, console. The event-log and
        // console objects are the same in every source's collection.
        if (eventLogTracelistener != null)
        {
            GetCoreTrace().Listeners.Add(eventLogTracelistener);
        }

        if (consoleTracelistener != null)
        {
            GetCoreTrace().Listeners.Add(consoleTracelistener);
        }

        level = SourceLevels.Warning;
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelMessageLogs"], true, out level)) level = SourceLevels.Warning;
        // Feeds GetNetworkTrace: the level comes from PortOpenSourceTraceLevelMessageLogs and the
        // file from portOpenFileListenerMessageLogs.
        SetNetworkTrace(new TraceSource("DAXClub.TcpMessage", level));

        if (ConfigurationManager.AppSettings["portOpenFileListenerMessageLogs"] != null)
        {
            GetNetworkTrace().Listeners.Add(new TextWriterTraceListener(ConfigurationManager.AppSettings["portOpenFileListenerMessageLogs"]));
        }

        if (eventLogTracelistener != null)
        {
            GetNetworkTrace().Listeners.Add(eventLogTracelistener);
        }

        if (consoleTracelistener != null)
        {
            GetNetworkTrace().Listeners.Add(consoleTracelistener);
        }

        level = SourceLevels.Warning;
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelArchiveLogs"], true, out level)) level = SourceLevels.Warning;
        // Feeds GetProtocolTrace: the level and file come from the ...ArchiveLogs keys.
        SetProtocolTrace(new TraceSource("DaxClub.SliceData", level));

        if (ConfigurationManager.AppSettings["PortOpenFileListenerArchiveLogs"] != null)
        {
            GetProtocolTrace().Listeners.Add(new TextWriterTraceListener(ConfigurationManager.AppSettings["PortOpenFileListenerArchiveLogs"]));
        }

        if (eventLogTracelistener != null)
        {
            GetProtocolTrace().Listeners.Add(eventLogTracelistener);
        }

        if (consoleTracelistener != null)
        {
            GetProtocolTrace().Listeners.Add(consoleTracelistener);
        }

        level = SourceLevels.Warning;
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelArchiveToOneLine"], true, out level)) level = SourceLevels.Warning;
        // Feeds GetRadioTrace: the level key ends in ArchiveToOneLine, but the file key ends in
        // ArchiveOneLine.
        SetRadioTrace(new TraceSource("DAXClub.SliceDataOneLine", level));

        if (ConfigurationManager.AppSettings["PortOpenFileListenerArchiveOneLine"] != null)
        {
            GetRadioTrace().Listeners.Add(new TextWriterTraceListener(ConfigurationManager.AppSettings["PortOpenFileListenerArchiveOneLine"]));
        }

        if (eventLogTracelistener != null)
        {
            GetRadioTrace().Listeners.Add(eventLogTracelistener);
        }

        if (consoleTracelistener != null)
        {
            GetRadioTrace().Listeners.Add(consoleTracelistener);
        }

        // Radio.flexlibLog gets this same TraceSource object, so its messages go to the listeners
        // added above and to any a caller adds later.
        Radio.flexlibLog = GetRadioTrace();

        level = SourceLevels.Warning;
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelPowerAmp1SettingsLogs"], true, out level)) level = SourceLevels.Warning;
        // Feeds GetSliceTrace from the ...PowerAmp1SettingsLogs level and file keys.
        SetSliceTrace(new TraceSource("DAXClub.PowerAmp1Settings", level));

        if (ConfigurationManager.AppSettings["PortOpenFileListenerPowerAmp1SettingsLogs"] != null)
        {
            GetSliceTrace().Listeners.Add(new TextWriterTraceListener(ConfigurationManager.AppSettings["PortOpenFileListenerPowerAmp1SettingsLogs"]));
        }

        if (eventLogTracelistener != null)
        {
            GetSliceTrace().Listeners.Add(eventLogTracelistener);
        }

        if (consoleTracelistener != null)
        {
            GetSliceTrace().Listeners.Add(consoleTracelistener);
        }

        level = SourceLevels.Warning;
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelPowerAmp2SettingsLogs"], true, out level)) level = SourceLevels.Warning;
        // Feeds GetPanadapterTrace from the ...PowerAmp2SettingsLogs keys.
        SetPanadapterTrace(new TraceSource("DAXClub.PowerAmp2Settings", level));

        if (ConfigurationManager.AppSettings["PortOpenFileListenerPowerAmp2SettingsLogs"] != null)
        {
            GetPanadapterTrace().Listeners.Add(new TextWriterTraceListener(ConfigurationManager.AppSettings["PortOpenFileListenerPowerAmp2SettingsLogs"]));
        }

        if (eventLogTracelistener != null)
        {
            GetPanadapterTrace().Listeners.Add(eventLogTracelistener);
        }

        if (consoleTracelistener != null)
        {
            GetPanadapterTrace().Listeners.Add(consoleTracelistener);
        }

        level = SourceLevels.Warning;
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelGateSettingsLogs"], true, out level)) level = SourceLevels.Warning;
        // Feeds GetWaterfallTrace from the ...GateSettingsLogs keys.
        SetWaterfallTrace(new TraceSource("DAXClub.GateStatus", level));

        if (ConfigurationManager.AppSettings["PortOpenFileListenerGateSettingsLogs"] != null)
        {
            GetWaterfallTrace().Listeners.Add(new TextWriterTraceListener(ConfigurationManager.AppSettings["PortOpenFileListenerGateSettingsLogs"]));
        }

        if (eventLogTracelistener != null)
        {
            GetWaterfallTrace().Listeners.Add(eventLogTracelistener);
        }

        if (consoleTracelistener != null)
        {
            GetWaterfallTrace().Listeners.Add(consoleTracelistener);
        }

        level = SourceLevels.Warning;
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelHardwareSettingsLogs"], true, out level)) level = SourceLevels.Warning;
        // Feeds GetAudioTrace from the ...HardwareSettingsLogs keys.
        SetAudioTrace(new TraceSource("DAXClub.HardwareSettings", level));

        if (ConfigurationManager.AppSettings["PortOpenFileListenerHardwareSettingsLogs"] != null)
        {
            GetAudioTrace().Listeners.Add(new TextWriterTraceListener(ConfigurationManager.AppSettings["PortOpenFileListenerHardwareSettingsLogs"]));
        }

        if (eventLogTracelistener != null)
        {
            GetAudioTrace().Listeners.Add(eventLogTracelistener);
        }

        if (consoleTracelistener != null)
        {
            GetAudioTrace().Listeners.Add(consoleTracelistener);
        }

        level = SourceLevels.Warning;
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelPollingLogs"], true, out level)) level = SourceLevels.Warning;
        // Feeds GetMeterTrace from the ...PollingLogs keys, which are separate from the
        // ...PollerLogs keys used below.
        SetMeterTrace(new TraceSource("DAXClub.Polling", level));

        if (ConfigurationManager.AppSettings["PortOpenFileListenerPollingLogs"] != null)
        {
            GetMeterTrace().Listeners.Add(new TextWriterTraceListener(ConfigurationManager.AppSettings["PortOpenFileListenerPollingLogs"]));
        }

        if (eventLogTracelistener != null)
        {
            GetMeterTrace().Listeners.Add(eventLogTracelistener);
        }

        if (consoleTracelistener != null)
        {
            GetMeterTrace().Listeners.Add(consoleTracelistener);
        }

        level = SourceLevels.Warning;
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelVerboseLogs"], true, out level)) level = SourceLevels.Warning;
        // Feeds GetClientTrace from the ...VerboseLogs keys. The source still defaults to Warning
        // when its level key is missing.
        SetClientTrace(new TraceSource("DAXClub.Verbose", level));

        if (ConfigurationManager.AppSettings["PortOpenFileListenerVerboseLogs"] != null)
        {
            GetClientTrace().Listeners.Add(new TextWriterTraceListener(ConfigurationManager.AppSettings["PortOpenFileListenerVerboseLogs"]));
        }

        if (eventLogTracelistener != null)
        {
            GetClientTrace().Listeners.Add(eventLogTracelistener);
        }

        if (consoleTracelistener != null)
        {
            GetClientTrace().Listeners.Add(consoleTracelistener);
        }

        level = SourceLevels.Warning;
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelPollerLogs"], true, out level)) level = SourceLevels.Warning;
        // Feeds GetApiTrace from the ...PollerLogs keys.
        SetApiTrace(new TraceSource("DAXClub.Poller", level));

        if (ConfigurationManager.AppSettings["PortOpenFileListenerPollerLogs"] != null)
        {
            GetApiTrace().Listeners.Add(new TextWriterTraceListener(ConfigurationManager.AppSettings["PortOpenFileListenerPollerLogs"]));
        }

        if (eventLogTracelistener != null)
        {
            GetApiTrace().Listeners.Add(eventLogTracelistener);
        }

        if (consoleTracelistener != null)
        {
            GetApiTrace().Listeners.Add(consoleTracelistener);
        }
    }

    /// <summary>
    /// Returns the instance the static constructor built. It is non-null once the type has
    /// initialized.
    /// </summary>
    public static TraceManager GetInstance()
    {
        return _instance;
    }

    protected static void SetInstance(TraceManager instance)
    {
        _instance = instance;
    }

    /// <summary>
    /// Each getter returns the same source object on every call. A level or listener changed by one
    /// caller therefore affects every user of that source.
    /// </summary>
    public TraceSource GetCoreTrace()
    {
        return _coreTrace;
    }

    protected void SetCoreTrace(TraceSource source)
    {
        _coreTrace = source;
    }

    public TraceSource GetNetworkTrace()
    {
        return _networkTrace;
    }

    protected void SetNetworkTrace(TraceSource source)
    {
        _networkTrace = source;
    }

    public TraceSource GetProtocolTrace()
    {
        return _protocolTrace;
    }

    protected void SetProtocolTrace(TraceSource source)
    {
        _protocolTrace = source;
    }

    public TraceSource GetRadioTrace()
    {
        return _radioTrace;
    }

    protected void SetRadioTrace(TraceSource source)
    {
        _radioTrace = source;
    }

    public TraceSource GetSliceTrace()
    {
        return _sliceTrace;
    }

    protected void SetSliceTrace(TraceSource source)
    {
        _sliceTrace = source;
    }

    public TraceSource GetPanadapterTrace()
    {
        return _panadapterTrace;
    }

    protected void SetPanadapterTrace(TraceSource source)
    {
        _panadapterTrace = source;
    }

    public TraceSource GetWaterfallTrace()
    {
        return _waterfallTrace;
    }

    protected void SetWaterfallTrace(TraceSource source)
    {
        _waterfallTrace = source;
    }

    public TraceSource GetAudioTrace()
    {
        return _audioTrace;
    }

    protected void SetAudioTrace(TraceSource source)
    {
        _audioTrace = source;
    }

    public TraceSource GetMeterTrace()
    {
        return _meterTrace;
    }

    protected void SetMeterTrace(TraceSource source)
    {
        _meterTrace = source;
    }

    public TraceSource GetClientTrace()
    {
        return _clientTrace;
    }

    protected void SetClientTrace(TraceSource source)
    {
        _clientTrace = source;
    }

    public TraceSource GetApiTrace()
    {
        return _apiTrace;
    }

    protected void SetApiTrace(TraceSource source)
    {
        _apiTrace = source;
    }
}
