using System.Diagnostics;
using Flex.Smoothlake.FlexLib;

/// <summary>
/// One store shared by every path that starts a transmit tune (REST radio and TGXL controllers, the
/// tune sweep, the SO2R check and the CWPitch step in MainWindow) and by the PGXL power guard.
/// A path may start a tune only while TuneState is TuneState0; it claims the tune by setting
/// FRStackSetTuneOn, and MainWindow sets it back to TuneState0 once the radio is Ready again.
/// </summary>
public sealed class ConfigStore
{
    public enum tuneCommand
    {
        TuneState0,
        FRStackSetTuneOn,
        InterlockStateReadyRestore
    }

    public static ConfigStore Instance { get; } = new ConfigStore();

    public tuneCommand TuneState { get; set; }

    /// <summary>Last RF power kept below the PGXL operate cap (0 = none).</summary>
    public int OperateRFPower;

    /// <summary>RF power held while the PGXL is in standby (0 = none).</summary>
    public int StandbyRFPower;

    /// <summary>0 (the only mode): follow the client that asks to tune.</summary>
    public int SO2RMode;

    /// <summary>
    /// Tells whether FRStack may follow another client's tune request: only when one is requested
    /// and no tune is claimed here. Returns 1 to follow, 0 not to.
    /// </summary>
    public int CheckSO2ROptions(Radio radio, bool requested, string reason)
    {
        BroadcastMessage(radio, reason);
        return requested && TuneState == tuneCommand.TuneState0 ? 1 : 0;
    }

    /// <summary>Reports who asked for a tune (or why the state changed) in the client trace.</summary>
    public void BroadcastMessage(Radio radio, string message)
    {
        TraceManager.GetInstance().GetClientTrace()?.TraceEvent(TraceEventType.Information, 0x1f5, $"{radio?.Nickname}: {TuneState} {message}");
    }
}
