using Flex.Smoothlake.FlexLib;
using System;
using System.Configuration;
using System.Diagnostics;

/// <summary>
/// Process-wide holder of the trace sources, all built once in the static constructor from
/// appSettings.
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

    static TraceManager()
    {
        SetInstance(new TraceManager());
    }

    private TraceManager()
    {
        bool isAttached = Debugger.IsAttached;

        // The console listener is skipped whenever a debugger is attached, and also when its
        // setting is missing, empty or "OFF".
        ConsoleTraceListener consoleTracelistener = isAttached || 
                                                    string.IsNullOrEmpty(ConfigurationManager.AppSettings["PortOpenConsoleListenerUtilityLogs"]) || 
                                                    ConfigurationManager.AppSettings["PortOpenConsoleListenerUtilityLogs"] == "OFF" 
                                                    ? 
                                                    null : new ConsoleTraceListener();

        // One event log listener instance is shared by every source below, so all their entries go
        // to the same event source name.
        EventLogTraceListener eventLogTracelistener = string.IsNullOrEmpty(ConfigurationManager.AppSettings["PortEventLogListenerUtilityLogs"]) || ConfigurationManager.AppSettings["PortEventLogListenerUtilityLogs"] == "OFF" ? null : new EventLogTraceListener("DAX Club N1MM TCP Client Open Port");
        SourceLevels warning = SourceLevels.Warning;
        // An unparsable or missing level leaves the source at Warning (a failed TryParse sets Off,
        // so Warning is put back).
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelUtilityLogs"], true, out warning)) warning = SourceLevels.Warning;
        SetCoreTrace(new TraceSource("DAXCLUB.COM", warning));

        // Each source with a file setting gets its own TextWriterTraceListener; two settings
        // naming the same path would open that file twice.
        if (ConfigurationManager.AppSettings["PortOpenFileListenerUtilityLogs"] != null)
        {
            GetCoreTrace().Listeners.Add(new TextWriterTraceListener(ConfigurationManager.AppSettings["PortOpenFileListenerUtilityLogs"]));
        }

        if (eventLogTracelistener != null)
        {
            GetCoreTrace().Listeners.Add(eventLogTracelistener);
        }

        if (consoleTracelistener != null)
        {
            GetCoreTrace().Listeners.Add(consoleTracelistener);
        }

        warning = SourceLevels.Warning;
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelMessageLogs"], true, out warning)) warning = SourceLevels.Warning;
        SetNetworkTrace(new TraceSource("DAXClub.TcpMessage", warning));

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

        warning = SourceLevels.Warning;
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelArchiveLogs"], true, out warning)) warning = SourceLevels.Warning;
        SetProtocolTrace(new TraceSource("DaxClub.SliceData", warning));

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

        warning = SourceLevels.Warning;
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelArchiveToOneLine"], true, out warning)) warning = SourceLevels.Warning;
        SetRadioTrace(new TraceSource("DAXClub.SliceDataOneLine", warning));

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

        // FlexLib's Radio class writes its own log to this one-line source, so that setting also
        // governs library output.
        Radio.flexlibLog = GetRadioTrace();

        warning = SourceLevels.Warning;
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelPowerAmp1SettingsLogs"], true, out warning)) warning = SourceLevels.Warning;
        SetSliceTrace(new TraceSource("DAXClub.PowerAmp1Settings", warning));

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

        warning = SourceLevels.Warning;
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelPowerAmp2SettingsLogs"], true, out warning)) warning = SourceLevels.Warning;
        SetPanadapterTrace(new TraceSource("DAXClub.PowerAmp2Settings", warning));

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

        warning = SourceLevels.Warning;
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelGateSettingsLogs"], true, out warning)) warning = SourceLevels.Warning;
        SetWaterfallTrace(new TraceSource("DAXClub.GateStatus", warning));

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

        warning = SourceLevels.Warning;
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelHardwareSettingsLogs"], true, out warning)) warning = SourceLevels.Warning;
        SetAudioTrace(new TraceSource("DAXClub.HardwareSettings", warning));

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

        warning = SourceLevels.Warning;
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelPollingLogs"], true, out warning)) warning = SourceLevels.Warning;
        SetMeterTrace(new TraceSource("DAXClub.Polling", warning));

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

        warning = SourceLevels.Warning;
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelVerboseLogs"], true, out warning)) warning = SourceLevels.Warning;
        SetClientTrace(new TraceSource("DAXClub.Verbose", warning));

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

        warning = SourceLevels.Warning;
        if (!Enum.TryParse<SourceLevels>(ConfigurationManager.AppSettings["PortOpenSourceTraceLevelPollerLogs"], true, out warning)) warning = SourceLevels.Warning;
        SetApiTrace(new TraceSource("DAXClub.Poller", warning));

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

    public static TraceManager GetInstance()
    {
        return _instance;
    }

    protected static void SetInstance(TraceManager a)
    {
        _instance = a;
    }

    public TraceSource GetCoreTrace()
    {
        return _coreTrace;
    }

    protected void SetCoreTrace(TraceSource a)
    {
        _coreTrace = a;
    }

    public TraceSource GetNetworkTrace()
    {
        return _networkTrace;
    }

    protected void SetNetworkTrace(TraceSource a)
    {
        _networkTrace = a;
    }

    public TraceSource GetProtocolTrace()
    {
        return _protocolTrace;
    }

    protected void SetProtocolTrace(TraceSource a)
    {
        _protocolTrace = a;
    }

    public TraceSource GetRadioTrace()
    {
        return _radioTrace;
    }

    protected void SetRadioTrace(TraceSource a)
    {
        _radioTrace = a;
    }

    public TraceSource GetSliceTrace()
    {
        return _sliceTrace;
    }

    protected void SetSliceTrace(TraceSource a)
    {
        _sliceTrace = a;
    }

    public TraceSource GetPanadapterTrace()
    {
        return _panadapterTrace;
    }

    protected void SetPanadapterTrace(TraceSource a)
    {
        _panadapterTrace = a;
    }

    public TraceSource GetWaterfallTrace()
    {
        return _waterfallTrace;
    }

    protected void SetWaterfallTrace(TraceSource a)
    {
        _waterfallTrace = a;
    }

    public TraceSource GetAudioTrace()
    {
        return _audioTrace;
    }

    protected void SetAudioTrace(TraceSource a)
    {
        _audioTrace = a;
    }

    public TraceSource GetMeterTrace()
    {
        return _meterTrace;
    }

    protected void SetMeterTrace(TraceSource a)
    {
        _meterTrace = a;
    }

    public TraceSource GetClientTrace()
    {
        return _clientTrace;
    }

    protected void SetClientTrace(TraceSource a)
    {
        _clientTrace = a;
    }

    public TraceSource GetApiTrace()
    {
        return _apiTrace;
    }

    protected void SetApiTrace(TraceSource a)
    {
        _apiTrace = a;
    }
}
