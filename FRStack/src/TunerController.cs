/*
 * Steps a radio through a list of bands and, within each band, a fixed list of frequencies,
 * running an antenna-tuning pass at each one. StartTuning checks the setup and loads the first
 * band from BandOrder. Each BeginTuneOperation call then sets the transmit slice to the current
 * frequency and starts a background task for the chosen tuner type. When that task ends without
 * cancellation, it calls stepUp, which advances TuneStep, then BandStep, and sets Finished after
 * the last band. Progress reaches the UI through PropertyChanged, raised on the WPF dispatcher,
 * and through lines appended to StatusLog.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Flex.Smoothlake.FlexLib;
using System.Diagnostics;
using System.Threading;
using FRStack.SPE;

public sealed class TunerController : INotifyPropertyChanged
{
    public enum iTuningTypes
    {
        Radio_ATU,
        SpeAtu,
        Auto_Tuner
    }

    public string TuneBand { get; set; }
    /// <summary>
    /// Zero-based index into Freqs; StepStatus shows it plus one.
    /// </summary>
    public int TuneStep { get; set; }
    /// <summary>
    /// Zero-based index into BandOrder.
    /// </summary>
    public int BandStep { get; set; }
    public int[] Freqs { get; set; }
    /// <summary>
    /// Taken from Freqs[TuneStep] divided by 1000 and written to the transmit slice's Freq.
    /// </summary>
    public double Freq { get; set; }
    public bool IsAutoSequencePossible { get; set; }

    /// <summary>
    /// Set by StartTuning and read by BeginTuneOperation to pick the tuning routine.
    /// </summary>
    iTuningTypes tuningType = iTuningTypes.Radio_ATU;

    /// <summary>
    /// Gets one line per tuning start, finish, cancellation or setup failure.
    /// </summary>
    public List<string> StatusLog = new List<string>();
    /// <summary>
    /// Each entry must be a key of BandFrequencyTable, or StartTuning and stepUp throw
    /// KeyNotFoundException when they reach it.
    /// </summary>
    public List<string> BandOrder = new List<string>();

    public TunerController()
    {
    }

    public static readonly TraceSource TuningTrace = TraceManager.GetInstance().GetClientTrace();

    /// <summary>
    /// Entries are divided by 1000 to form Freq, so 1785 becomes 1.785.
    /// </summary>
    private static readonly int[] Freqs160 =
    {
        1785, 1795, 1805, 1815, 1825, 1835, 1845, 1855, 1865, 1875, 1885, 1895, 1905, 1915, 1925,
        1935, 1945, 1955, 1965, 1975, 1985, 1995, 2005, 2015
    };

    private static readonly int[] Freqs80 =
    {
        3470, 3490,
        3510, 3530, 3550, 3570, 3590, 3610, 3630, 3650, 3670, 3690,
        3710, 3730, 3750, 3770, 3790, 3810, 3830, 3850, 3870, 3890,
        3910, 3930, 3950, 3970, 3990, 4010, 4030
    };

    private static readonly int[] Freqs60 = { 5013, 5038, 5063, 5088, 5113, 5138, 5163, 5188, 5213, 5238, 5263, 5288, 5313, 5338, 5363, 5388, 5413, 5438, 5463, 5488 };

    private static readonly int[] Freqs40 = { 6963, 6988, 7013, 7038, 7063, 7088, 7113, 7138, 7163, 7188, 7213, 7238, 7263, 7288, 7313, 7338 };

    private static readonly int[] Freqs30 = { 10075, 10125, 10175 };

    private static readonly int[] Freqs20 = { 13975, 14025, 14075, 14125, 14175, 14225, 14275, 14325, 14375 };

    private static readonly int[] Freqs17 = { 18075, 18125, 18165 };

    private static readonly int[] Freqs15 = { 20975, 21025, 21075, 21125, 21175, 21225, 21275, 21325, 21375, 21425, 21475 };

    private static readonly int[] Freqs12 = { 24891, 24963, 25038 };

    private static readonly int[] Freqs10 = { 28050, 28150, 28250, 28350, 28450, 28550, 28650, 28750, 28850, 28950, 29050, 29150, 29250, 29350, 29450, 29550, 29650, 29750 };

    private static readonly int[] Freqs6 = { 49875, 50125, 50375, 50625, 50875, 51125, 51375, 51625, 51875, 52125, 52375, 52625, 52875, 53125, 53375, 53625, 53875, 54125 };

    /// <summary>
    /// Looked up by StartTuning and stepUp whenever the current band changes.
    /// </summary>
    public static Dictionary<string, int[]> BandFrequencyTable = new Dictionary<string, int[]>
        {
            { "160", Freqs160 },
            { "80", Freqs80 },
            { "60", Freqs60 },
            { "40", Freqs40 },
            { "20", Freqs20 },
            { "17", Freqs17 },
            { "15", Freqs15 },
            { "12", Freqs12 },
            { "10", Freqs10 },
            { "6M", Freqs6 }
        };

    public static string[] TuneModeNames = new string[3] { "RadioATU  |SPE ATU |Auto Tuner", "1.0 kW", "1.0 - 4.9 kW (Software Limited)" };

    public event PropertyChangedEventHandler PropertyChanged;
    private bool _Finished;
    public bool Finished
    {
        get { return _Finished; }
        set { _Finished = value; NotifyPropertyChanged("Finished"); }
    }

    private bool _Cancelled;
    public bool Cancelled
    {
        get { return _Cancelled; }
        set { _Cancelled = value; NotifyPropertyChanged("Cancelled"); }
    }

    /// <summary>
    /// The setter raises "Tuning", so bindings on Tuning are refreshed.
    /// </summary>
    private bool _Tuning;
    public bool Tuning
    {
        get { return _Tuning; }
        set { _Tuning = value; NotifyPropertyChanged("Tuning"); }
    }

    /// <summary>
    /// Computed with no backing field, so stepUp and StartTuning raise "StepStatus" themselves
    /// after changing the fields it reads. Finished is checked before Cancelled, so the
    /// setup-failure paths that set both show "Finished". The tuning text reads Freqs.Length, so it
    /// relies on StartTuning having assigned Freqs.
    /// </summary>
    public string StepStatus
    {
        get
        {
            if (Finished == true)
                return "Finished";
            else if (Cancelled == true)
                return "Cancelled";
            else return string.Format("Tuning {0} - {1:0.000} kHz {2}/{3}", TuneBand, Freq, TuneStep + 1, Freqs.Length);
        }
    }
    private double _TuningTime;

    /// <summary>
    /// Tuning tasks run on thread-pool threads, so events raised off the WPF UI thread are queued
    /// onto Application.Current.Dispatcher with BeginInvoke. On the UI thread they fire at once.
    /// Queued events arrive after the property value has already changed.
    /// </summary>
    private void NotifyPropertyChanged(String info)
    {
        if (Thread.CurrentThread != Application.Current.Dispatcher.Thread)
            Application.Current.Dispatcher.BeginInvoke(new Action(() => 
            { 
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info)); 
            }));
        else PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));

    }

    /// <summary>
    /// Moves to the next frequency and, after a band's last one, to the first frequency of the next
    /// band in BandOrder. Example: with BandOrder {"160","80"} and TuneStep 23, the increment
    /// reaches 24, equal to the 24 entries of Freqs160, so TuneStep resets to 0, BandStep becomes 1
    /// and Freq becomes 3.47. Returns false without moving when Cancelled, or after setting
    /// Finished once the last band is done.
    /// </summary>
    private bool stepUp()
    {
        if (this.Cancelled) return false;
        if (++TuneStep >= Freqs.Length)
        {
            TuneStep = 0;
            if (++BandStep >= BandOrder.Count)
            {
                Finished = true;
                NotifyPropertyChanged("StepStatus");
                return false;
            }
            TuneBand = BandOrder[BandStep];
            Freqs = BandFrequencyTable[TuneBand];
        }
        Freq = Freqs[TuneStep] / 1000.0;
        NotifyPropertyChanged("StepStatus");
        return true;
    }


    /// <summary>
    /// Resets the sequence to the first frequency of BandOrder[0] and returns true when tuning may
    /// begin. The missing-slice and missing-amplifier failures also set Cancelled and Finished. An
    /// empty BandOrder returns false with both left false. The SPE sleeps block the calling thread.
    /// </summary>
    public bool StartTuning(iTuningTypes TuningType, Radio radio)
    {
        Finished = false;
        Cancelled = false;
        if (BandOrder.Count == 0) return false;
        BandStep = TuneStep = 0;
        TuneBand = null;
        if (radio.TransmitSlice == null)
        {
            StatusLog.Add("Unable to Find Transmit Slice");
            Cancelled = true;
            Finished = true;
            NotifyPropertyChanged("StepStatus");
            return false;
        }
        // For SPE tuning the radio's own tuner is bypassed first, and Operate is pressed once if
        // the amplifier reports Operate, with pauses after each command.
        if (TuningType == iTuningTypes.SpeAtu)
        {
            if (!SPEAmplifier.Instance.IsValid)
            {
                StatusLog.Add("SPE Amplifier Not Connected");
                Cancelled = true;
                Finished = true;
                NotifyPropertyChanged("StepStatus");
                return false;
            }
            radio.ATUTuneBypass();
            Sleep(250);
            if (SPEAmplifier.Instance.Operate)
            {
                SPEAmplifier.Instance.PressOperate();
                Sleep(500);
            }
        }
        TuneBand = BandOrder[BandStep];
        Freqs = BandFrequencyTable[TuneBand];
        Freq = Freqs[TuneStep] / 1000.0;
        // Stored only on success, so a failed start keeps the previous type.
        tuningType = TuningType;
        NotifyPropertyChanged("StepStatus");
        return true;
    }

    private static void Sleep(int milliseconds)
    {
        Thread.Sleep(milliseconds);
    }

    /// <summary>
    /// Tunes the current step once and returns at once; the work runs in a Task, and a task that
    /// ends without cancellation calls stepUp so the next call tunes the next frequency. Returns
    /// false when the sequence is finished, cancelled or not started. Otherwise it returns true,
    /// even when there is no transmit slice and nothing is started.
    /// </summary>
    public bool BeginTuneOperation(Radio radio)
    {
        if (Finished || Cancelled || (Freq == 0) || Freqs == null || String.IsNullOrEmpty(TuneBand)) return false;

        Slice slice = radio.TransmitSlice;
        if (slice != null)
        {
            StatusLog.Add(String.Format("Tuning {0} - {1:0.000} kHz {2}/{3}", TuneBand, Freq, TuneStep + 1, Freqs.Length));
            // Set before the task starts. The SPE and Auto Tuner loops run only while it stays
            // true, and every task clears it when done, which marks the end of the step for bound
            // watchers.
            Tuning = true;
            slice.Freq = Freq;

            switch (tuningType)
            {
                case iTuningTypes.Radio_ATU:
                    Task.Run(() =>
                    {
                        _TuningTime = 0;
                        Meter AT_ON = radio.FindMeterByName("AT_ON");
                        // While subscribed, DataReady copies each positive AT_ON reading into
                        // _TuningTime, which the finish message prints as seconds. The handler is
                        // removed at the end of the task on both the cancelled and finished paths.
                        AT_ON.DataReady += DataReady;
                        ConfigStore.Instance.BroadcastMessage(radio, "Radio Antenna Tuner Activated");
                        ConfigStore.Instance.TuneState = ConfigStore.tuneCommand.FRStackSetTuneOn;
                        radio.ATUTuneStart();
                        // Without this wait, a status not yet InProgress would end the polling
                        // loop at once.
                        Sleep(500);
                        // Cancelled only stops this polling. Otherwise the loop ends when the
                        // radio's status leaves InProgress.
                        while (radio.ATUTuneStatus == ATUTuneStatus.InProgress)
                        {
                            Sleep(300);
                            if (Cancelled) break;
                        }
                        Tuning = false;
                        if (Cancelled)
                            StatusLog.Add(String.Format("Cancelled Radio ATU Tuning for {0} - {1:0.000} kHz", TuneBand, Freq));
                        else
                        {
                            // The SWR slot prints the final ATUTuneStatus value.
                            StatusLog.Add(String.Format("Finished Radio ATU {0} {1:0.000} kHz with {2:0.00} seconds and SWR {3}", TuneBand,
                               Freq, _TuningTime, radio.ATUTuneStatus));
                            stepUp();
                        }
                        AT_ON.DataReady -= DataReady;
                    });
                    break;

                case iTuningTypes.SpeAtu:
                    Task.Run(() =>
                    {
                        _TuningTime = 0;
                        SPEAmplifier.Instance.PressTune();
                        Sleep(100);
                        ConfigStore.Instance.BroadcastMessage(radio, "Radio Antenna Tuner Deactivated");
                        ConfigStore.Instance.TuneState = ConfigStore.tuneCommand.FRStackSetTuneOn;
                        radio.TXTuneSet(true);
                        Sleep(250);
                        // The loop ends once SWR_ATU stays the same for three polls in a row,
                        // about 900 ms. Example: readings 1.8, 1.3, 1.3, 1.3, 1.3 reset the count
                        // on 1.8 and on the first 1.3, then count 1, 2, 3 and break. A steady 0
                        // from the start also counts, since lastSWR begins at 0.
                        double lastSWR = 0;
                        int constantCount = 0;
                        while (Tuning)
                        {
                            Sleep(300);
                            double SWR = SPEAmplifier.Instance.SWR_ATU;
                            if (lastSWR != SWR)
                            {
                                lastSWR = SWR;
                                constantCount = 0;
                            }
                            else if (++constantCount >= 3)
                                break;
                            if (Cancelled) break;
                        }
                        // _TuningTime takes the SWR_ATU reading here, so the finish message's
                        // seconds slot shows that value.
                        _TuningTime = SPEAmplifier.Instance.SWR_ATU;
                        if (TuningTrace != null && TuningTrace.Switch.Level >= SourceLevels.Information)
                            TuningTrace.TraceEvent(TraceEventType.Information, 0x1f5, "SPE Tune Tuning Time " + _TuningTime);
                        // Transmit tune is switched off on both the cancelled and finished paths
                        // before Tuning is cleared.
                        radio.TXTuneSet(false);
                        Sleep(250);
                        Tuning = false;
                        if (Cancelled)
                            StatusLog.Add(String.Format("Cancelled SPE ATU Tuning for {0} - {1:0.000} kHz", TuneBand, Freq));
                        else
                        {
                            StatusLog.Add(String.Format("Finished SPE ATU {0} {1:0.000} kHz with {2:0.00} seconds and SWR {3}",
                                TuneBand, Freq, _TuningTime, SPEAmplifier.Instance.SWR_ATU));
                            stepUp();
                        }
                    });
                    break;

                case iTuningTypes.Auto_Tuner:
                    Task.Run(() =>
                    {
                        ConfigStore.Instance.BroadcastMessage(radio, "ANT2 Activated");
                        ConfigStore.Instance.TuneState = ConfigStore.tuneCommand.FRStackSetTuneOn;
                        radio.TXTuneSet(true);
                        Sleep(250);
                        DateTime tuneTime = DateTime.Now;
                        // Ends when Tuning is cleared elsewhere, Cancelled is set, or the Seconds
                        // component of the elapsed time reaches 20.
                        while (Tuning && (DateTime.Now - tuneTime).Seconds < 20)
                        {
                            Sleep(200);
                            if (Cancelled) break;
                        }
                        if (TuningTrace != null && TuningTrace.Switch.Level >= SourceLevels.Information)
                            TuningTrace.TraceEvent(TraceEventType.Information, 0x1f5, "Auto Tune Tuning Time " + (DateTime.Now - tuneTime).Seconds);
                        radio.TXTuneSet(false);
                        Sleep(250);
                        Tuning = false;
                        if (Cancelled)
                            StatusLog.Add(String.Format("Cancelled Auto Tuner Tuning for {0} - {1:0.000} kHz", TuneBand, Freq));
                        else
                        {
                            StatusLog.Add(String.Format("Finished Auto Tuner {0} {1:0.000} kHz", TuneBand, Freq));
                            stepUp();
                        }
                    });
                    break;
            }
        }
        return true;
    }

    /// <summary>
    /// Ignores zero and negative readings, so _TuningTime keeps the last positive value.
    /// </summary>
    private void DataReady(Meter sender, float newData)
    {
        if (newData <= 0) return;
        _TuningTime = newData;
    }
}
