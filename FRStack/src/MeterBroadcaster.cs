/*
 * Collects radio and amplifier meter readings into a fixed, index-ordered list of MeterItem
 * entries and publishes them as JSON over UDP and WebSocket. The static constructor creates the
 * single instance. Assigning fradio subscribes the radio's meter events and, through
 * SetActiveAmplifier, the active amplifier's named meters. Their handlers round, clamp, smooth and
 * format each reading into its own slot while holding a lock on the list. PublishMeters and
 * PublishMeterInfo are the static entry points: each opens UDP sockets on demand from
 * BroadcastSettings, serializes once, and reuses that string for the UDP send and for connected
 * WebSocket clients. CloseSockets and Reset drop the sockets and the cached station lookup, so the
 * next publish rebuilds them.
 */
using System;
using System.Net;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using Flex.Smoothlake.FlexLib;
using Newtonsoft.Json;
using FRStack;
using FRStack.Views;

/// <summary>
/// All state lives in one instance. Event handlers write meter slots and serialization reads them,
/// and both sides lock the same list object.
/// </summary>
public sealed class MeterBroadcaster
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="MeterBroadcaster"/> class.
    /// This constructor is private so that only a single instance of this class
    /// can be constructed.  The sole instance can be accessed through the
    /// <see cref="Instance"/> static method.
    /// </summary>
    private MeterBroadcaster()
    {

        // The stored UDPMeterSettings value is loaded here, before any socket exists; OpenSockets
        // reads these settings later.
        settings = BroadcastSettings.getInstance( FRStack.Properties.Settings.Default.UDPMeterSettings);


        // Each handler writes to a fixed position in this list, so the order of the Add calls
        // below defines the slot layout. Moving or inserting an entry would shift every index that
        // the handlers and their Count checks rely on.
        List<MeterItem> newmeters = new List<MeterItem>();

        // Index 0...
        MeterItem meter = new MeterItem();
        meter.MeterType = MeterItem.MeterTypes.Volts;
        // MeterName becomes the key of each entry that SerializeMeters adds. Title and Units are
        // not read anywhere in this class.
        meter.MeterName = StringTable.GetString(-648342743);
        meter.Title = StringTable.GetString(-648342820);
        meter.Units = StringTable.GetString(-648342829);
        newmeters.Add(meter);

        // Index 1...
        meter = new MeterItem();
        meter.MeterType = MeterItem.MeterTypes.PATemp;
        meter.MeterName = StringTable.GetString(-648286388);
        meter.Title = StringTable.GetString(-648286338);
        meter.Units = StringTable.GetString(-648336559);
        newmeters.Add(meter);

        // Index 2...
        meter = new MeterItem();
        meter.MeterType = MeterItem.MeterTypes.PowerFwd;
        meter.MeterName = StringTable.GetString(-648342846);
        meter.Title = StringTable.GetString(-648342795);
        meter.Units = StringTable.GetString(-648342805);
        newmeters.Add(meter);

        // Index 3...
        meter = new MeterItem();
        meter.MeterType = MeterItem.MeterTypes.PowerRev;
        meter.MeterName = StringTable.GetString(-648342813);
        meter.Title = StringTable.GetString(-648342890);
        meter.Units = StringTable.GetString(-648342805);
        newmeters.Add(meter);

        // Index 4...
        meter = new MeterItem();
        meter.MeterType = MeterItem.MeterTypes.SWR;
        meter.MeterName = StringTable.GetString(-648320406);
        meter.Title = StringTable.GetString(-648320406);
        // SWR is a ratio, so no units string is set.
        meter.Units = string.Empty;
        newmeters.Add(meter);

        // Index 5...
        meter = new MeterItem();
        meter.MeterType = MeterItem.MeterTypes.AmpPowerFwd;
        meter.MeterName = StringTable.GetString(-648342900);
        meter.Title = StringTable.GetString(-648342850);
        meter.Units = StringTable.GetString(-648342805);
        newmeters.Add(meter);

        // Index 6...
        meter = new MeterItem();
        meter.MeterType = MeterItem.MeterTypes.AmpAmp;
        meter.MeterName = StringTable.GetString(-648342861);
        meter.Title = StringTable.GetString(-648342874);
        meter.Units = StringTable.GetString(-648321371);
        newmeters.Add(meter);

        // Index 7...
        meter = new MeterItem();
        meter.MeterType = MeterItem.MeterTypes.AmpSWR;
        meter.MeterName = StringTable.GetString(-648342950);
        meter.Title = StringTable.GetString(-648342964);
        meter.Units = string.Empty;
        newmeters.Add(meter);

        // Index 8...
        meter = new MeterItem();
        meter.MeterType = MeterItem.MeterTypes.AmpTemp;
        meter.MeterName = StringTable.GetString(-648286349);
        meter.Title = StringTable.GetString(-648286365);
        meter.Units = StringTable.GetString(-648336559);
        newmeters.Add(meter);

        // Index 9...
        meter = new MeterItem();
        // Slot 9 repeats the amplifier temperature type with a different units string.
        // OnAmpTempDataReady writes the Fahrenheit conversion of slot 8 here.
        meter.MeterType = MeterItem.MeterTypes.AmpTemp;
        meter.MeterName = StringTable.GetString(-648286443);
        meter.Title = StringTable.GetString(-648286459);
        meter.Units = StringTable.GetString(-648336528);
        newmeters.Add(meter);

        // Index 10...
        meter = new MeterItem();
        // Slot 10 receives the Fahrenheit copy of the PA temperature that OnPATempDataReady writes
        // to slot 1.
        meter.MeterType = MeterItem.MeterTypes.PATemp;
        meter.MeterName = StringTable.GetString(-648286409);
        meter.Title = StringTable.GetString(-648286423);
        meter.Units = StringTable.GetString(-648336528);
        newmeters.Add(meter);

        // Ordinal 11...
        meter = new MeterItem();
        // No event feeds the Mox slot. SerializeMeters sets its value from the radio's MoxRadio
        // flag on every pass.
        meter.MeterType = MeterItem.MeterTypes.Mox;
        meter.MeterName = StringTable.GetString(-648336019);
        meter.Title = StringTable.GetString(-648336019);
        meter.Units = string.Empty;
        newmeters.Add(meter);

        // Goes through the property setter, which stores the list in meterItems.
        meters = newmeters;
    }

    #endregion

    #region SingletonController

    public static MeterBroadcaster Instance()
    {
        // Returns the object the static constructor stored. The runtime runs that constructor
        // before the first access to a static member.
        return instance;
    }
    
    protected static void SetInstance(MeterBroadcaster value
        )
    {
        instance = value;
    }
    
    /// <summary>
    /// Initializes the <see cref="MeterBroadcaster"/> class.  This static constructor makes the class lazily instantiated.
    /// </summary>
    static MeterBroadcaster()
    {
        SetInstance(new MeterBroadcaster());
    }
    #endregion

    #region Properties

    /// <summary>
    /// List of meters reported for the active radio.  This value should not be 'null'
    /// </summary>
    public List<MeterItem> meters
    {
        get {
            List<MeterItem> value = this.meterItems;
            return value;
        }
        protected set {
            // Uses reference comparison, so assigning the same list again changes nothing.
            bool same = (meterItems == value);
            if (!same) {
                meterItems = value;
            }
        }
    }

    #endregion

    #region Data Generation

    private void OnSwrDataReady(System.Single value)
    {
        // The list is read once into a local so the null check, the lock and the indexing all use
        // the same object.
        List<MeterItem> list = meters;
        if ((!((list == null) 
                    || (value == Single.NaN 
                        || fradio == null)))) {
            {
                lock ((list)) {
                    if ((list.Count > 4)) {
                        MeterItem meter = list[4];
                        // While the radio is not transmitting, the reading is forced to zero. An
                        // idle radio therefore shows an empty SWR field instead of a stale ratio.
                        if ((fradio.InterlockState != InterlockState.Transmitting)) {
                            value = 0;
                        }
                        // Rounded to one decimal before smoothing; for example, 1.84 becomes 1.8.
                        Single swr = ((float)(System.Math.Round(value, 1)));
                        if ((fradio.InterlockState != InterlockState.Transmitting)) {
                            swr = 0;
                            // The filter is reinitialized on every idle sample and is fed values
                            // only while transmitting.
                            swrFilter.ListInit();
                        }
                        else {
                            swr = swrFilter.ListUpdate(swr);
                        }
                        // Ratios of 2.5 and above are flagged high; meterLow is always false for
                        // this meter.
                        meter.meterHigh = (swr >= 2.5F);
                        meter.meterLow = false;
                        // Any ratio below 1.0, including the forced zero, leaves Value empty;
                        // otherwise the ratio is formatted.
                        meter.Value = ((swr < 1.0F) ? string.Empty : string.Format(StringTable.GetString(-648342676), swr));
                    }
                }
            }
        }
    }

    private void OnReflectedPowerDataReady(System.Single value)
    {
        List<MeterItem> list = meters;
        if ((!((list == null) 
                    || (value == Single.NaN 
                        || fradio == null)))) {
            {
                lock ((list)) {
                    if ((list.Count > 3)) {
                        MeterItem meter = list[3];
                        // Rounding happens before the negative clamp; for example, -0.26 rounds to
                        // -0.3 and is then set to 0.
                        Single power = ((float)(System.Math.Round(value, 1)));
                        if ((power < 0)) {
                            power = 0;
                        }
                        if ((fradio.InterlockState != InterlockState.Transmitting)) {
                            power = 0;
                        }
                        if ((fradio.InterlockState != InterlockState.Transmitting)) {
                            power = 0;
                            reflectedFilter.ListInit();
                        }
                        else {
                            power = reflectedFilter.ListUpdate(power);
                        }
                        // Reflected power of 20 or more is flagged high.
                        meter.meterHigh = (power >= 20F);
                        meter.meterLow = false;
                        meter.Value = string.Format(StringTable.GetString(-648342676), power);
                    }
                }
            }
        }
    }

    private void OnForwardPowerDataReady(System.Single value)
    {
        List<MeterItem> list = meters;
        if ((!((list == null) 
                    || (value == Single.NaN 
                        || fradio == null)))) {
            {
                lock ((list)) {
                    if ((list.Count > 2)) {
                        MeterItem meter = list[2];
                        // Rounded to one decimal, with negative results clamped to zero as in the
                        // reflected-power handler.
                        Single power = ((float)(System.Math.Round(value, 1)));
                        if ((power < 0)) {
                            power = 0;
                        }
                        if ((fradio.InterlockState != InterlockState.Transmitting)) {
                            power = 0;
                            forwardFilter.ListInit();
                        }
                        else {
                            // Only transmitting samples are capped, and the cap applies before
                            // smoothing. For example, 150.42 rounds to 150.4 and enters the filter
                            // as 120.
                            if ((power > 120)) {
                                power = 120;
                            }
                            power = forwardFilter.ListUpdate(power);
                        }
                        // The high threshold equals the cap, so the flag is set only when the
                        // smoothed value reaches 120.
                        meter.meterHigh = (power >= 120F);
                        meter.meterLow = false;
                        meter.Value = string.Format(StringTable.GetString(-648342676), power);
                    }
                }
            }
        }
    }

    private void OnPATempDataReady(System.Single value)
    {
        List<MeterItem> list = meters;
        // Unlike the power and SWR handlers, this one never reads InterlockState, so it runs even
        // when fradio is null.
        if (((list != null) 
                    && (value != Single.NaN))) {
            {
                lock ((list)) {
                    if ((list.Count > 1)) {
                        MeterItem meter = list[1];
                        // Celsius thresholds: 90 and above is high, 0 and below is low.
                        meter.meterHigh = (value >= 90);
                        meter.meterLow = (value <= 0);
                        meter.Value = string.Format(StringTable.GetString(-648342766), value);
                        // The Celsius item is kept so that slot 10 copies its flags. The
                        // Fahrenheit value is not tested against thresholds of its own.
                        MeterItem celsius = meter;
                        meter = list[10];
                        meter.meterHigh = celsius.meterHigh;
                        meter.meterLow = celsius.meterLow;
                        // Example: 40 °C gives 40 * 9 / 5 + 32 = 104 °F.
                        Single fahrenheit = ((value * 9f / 5F) + 32);
                        meter.Value = string.Format(StringTable.GetString(-648342766), fahrenheit);
                    }
                }
            }
        }
    }

    private void OnVoltsDataReady(System.Single value)
    {
        List<MeterItem> list = meters;
        if (((list != null) 
                    && (value != Single.NaN))) {
            {
                lock ((list)) {
                    if ((list.Count > 0)) {
                        MeterItem meter = list[0];
                        // Supply voltage is flagged high at 15 and above and low at 12 and below;
                        // for example, 13.8 sets neither flag.
                        meter.meterHigh = (value >= 15F);
                        meter.meterLow = (value <= 12F);
                        meter.Value = string.Format(StringTable.GetString(-648342766), value);
                    }
                }
            }
        }
    }

    private void OnAmpTempDataReady(
                Meter sender, 
                System.Single value)
    {
        List<MeterItem> list = meters;
        if (((list != null) 
                    && (value != Single.NaN))) {
            {
                lock ((list)) {
                    if ((list.Count > 8)) {
                        MeterItem meter = list[8];
                        // Uses the same Celsius thresholds as the PA temperature, applied to the
                        // amplifier's reading in slot 8.
                        meter.meterHigh = (value >= 90);
                        meter.meterLow = (value <= 0);
                        meter.Value = string.Format(StringTable.GetString(-648342766), value);
                        MeterItem celsius = meter;
                        meter = list[9];
                        meter.meterHigh = celsius.meterHigh;
                        meter.meterLow = celsius.meterLow;
                        // Uses the same conversion as the PA temperature; for example, 85 °C gives
                        // 185 °F, which is stored in slot 9.
                        Single fahrenheit = ((value * 9f / 5F) + 32);
                        meter.Value = string.Format(StringTable.GetString(-648342766), fahrenheit);
                    }
                }
            }
        }
    }

    private void OnAmpCurrentDataReady(
                Meter sender, 
                System.Single value)
    {
        List<MeterItem> list = meters;
        if ((!((list == null) 
                    || (value == Single.NaN 
                        || fradio == null)))) {
            {
                lock ((list)) {
                    if ((list.Count > 6)) {
                        MeterItem meter = list[6];
                        // Current is rounded to a whole number and smoothed on every sample.
                        // Transmit state does not affect it, although fradio must still be
                        // non-null to get past the guard.
                        Single current = ((float)(System.Math.Round(value, 0)));
                        current = ampCurrentFilter.ListUpdate(current);
                        // 60 and above is flagged high.
                        meter.meterHigh = (current >= 60F);
                        meter.meterLow = false;
                        meter.Value = string.Format(StringTable.GetString(-648342780), current);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Converts a return loss in dB to an SWR ratio through the reflection magnitude 10^(-RL/20)
    /// and then (1 + m) / (1 - m). Example: 20 dB gives m = 0.1 and 1.1 / 0.9 ≈ 1.22. A return loss
    /// of 0 gives m = 1, where the formula would divide by zero. In that case 0 is returned, and
    /// the caller displays it as empty.
    /// </summary>
    private double ReturnLossToSwr(double returnLoss)
    {
        double gainmag = System.Math.Pow(10, (-returnLoss / 20));
        double swr;
        if ((gainmag == 1)) {
            swr = 0;
        }
        else {
            swr = ((1 + gainmag) 
                        / (1 - gainmag));
        }
        return swr;
    }

    private void OnAmpSwrDataReady(
                Meter sender, 
                System.Single value)
    {
        // ratio starts as the raw reading and is replaced by the converted SWR once the guard
        // passes.
        double ratio = value;
        List<MeterItem> list = meters;
        if ((!((list == null) 
                    || (value == Single.NaN 
                        || fradio == null)))) {
            {
                // The conversion runs outside the lock; only the slot update is locked.
                ratio = ReturnLossToSwr(value);
                lock ((list)) {
                    if (list.Count > 7) {
                        MeterItem meter = list[7];
                        if ((fradio.InterlockState != InterlockState.Transmitting)) {
                            ratio = 0;
                        }
                        Single swr = ((float)(System.Math.Round(ratio, 1)));
                        if ((fradio.InterlockState != InterlockState.Transmitting)) {
                            swr = 0;
                            ampSwrFilter.ListInit();
                        }
                        else {
                            swr = ampSwrFilter.ListUpdate(swr);
                        }
                        // Same threshold and the same empty-below-1.0 display rule as the radio
                        // SWR meter in slot 4.
                        meter.meterHigh = (swr >= 2.5F);
                        meter.meterLow = false;
                        meter.Value = ((swr < 1.0F) ? string.Empty : string.Format(StringTable.GetString(-648342676), swr));
                    }
                }
            }
        }
    }

    private void OnAmpPowerDataReady(
                Meter sender, 
                System.Single value)
    {
        double watts = value;
        List<MeterItem> list = meters;
        if ((!((list == null) 
                    || (value == Single.NaN 
                        || fradio == null)))) {
            {
                lock ((list)) {
                    if ((list.Count > 5)) {
                        MeterItem meter = list[5];
                        Single power = 0f;
                        watts = 0f;
                        // The meter's High limit gets the same dBm-to-watts conversion as the
                        // reading, so the high flag compares like units. For example, a High of 63
                        // dBm gives 10^3.3 ≈ 1995 W.
                        Single highLimit = ((float)((sender.Units == MeterUnits.Dbm)
                                        ? System.Math.Pow(10, ((sender.High - 30) 
                                                        / 10))
                                        : sender.High));
                        // When idle, power stays 0 and the filter is reinitialized, so Value shows
                        // a formatted zero.
                        if ((fradio.InterlockState != InterlockState.Transmitting)) {
                            ampPowerFilter.ListInit();
                        }
                        else {
                            // Readings at or below the meter's Low stay at 0 W. Otherwise dBm is
                            // converted with 10^((dBm - 30) / 10); for example, 50 dBm gives 10^2
                            // = 100 W.
                            if ((value > sender.Low)) {
                                watts = ((sender.Units == MeterUnits.Dbm)
                                            ? System.Math.Pow(10, ((value - 30) 
                                                            / 10))
                                            : value);
                            }
                            // Rounded to whole watts before smoothing.
                            power = ((float)(System.Math.Round(watts, 0)));
                            power = ampPowerFilter.ListUpdate(power);
                        }
                        meter.meterHigh = (power >= highLimit);
                        meter.meterLow = false;
                        meter.Value = string.Format(StringTable.GetString(-648342780), power);
                    }
                }
            }
        }
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the <see cref="Radio"/> instance whose meters are reported. This value can be 'null'
    /// </summary>
    /// <value>The active radio.</value>
    public Radio fradio
    {
        get {
            Radio value = this.radio;
            return value;
        }
        set {
            // Assigning the same radio again does nothing, so a repeated set does not attach its
            // handlers a second time.
            if ((radio != value)) {
                // Handlers are detached from the outgoing radio before the field changes, so that
                // radio stops writing into the meter list.
                if ((radio != null)) {
                    fradio.AmplifierAdded -= new Flex.Smoothlake.FlexLib.Radio.AmplifierAddedEventHandler(this.OnAmplifierAdded);
                    fradio.AmplifierRemoved -= new Flex.Smoothlake.FlexLib.Radio.AmplifierRemovedEventHandler(this.OnAmplifierRemoved);
                    fradio.VoltsDataReady -= new Flex.Smoothlake.FlexLib.Radio.MeterDataReadyEventHandler(this.OnVoltsDataReady);
                    fradio.PATempDataReady -= new Flex.Smoothlake.FlexLib.Radio.MeterDataReadyEventHandler(this.OnPATempDataReady);
                    fradio.ForwardPowerDataReady -= new Flex.Smoothlake.FlexLib.Radio.MeterDataReadyEventHandler(this.OnForwardPowerDataReady);
                    fradio.ReflectedPowerDataReady -= new Flex.Smoothlake.FlexLib.Radio.MeterDataReadyEventHandler(this.OnReflectedPowerDataReady);
                    fradio.SWRDataReady -= new Flex.Smoothlake.FlexLib.Radio.MeterDataReadyEventHandler(this.OnSwrDataReady);
                }
                radio = value;
                if ((radio != null)) {
                    fradio.VoltsDataReady += new Flex.Smoothlake.FlexLib.Radio.MeterDataReadyEventHandler(this.OnVoltsDataReady);
                    fradio.PATempDataReady += new Flex.Smoothlake.FlexLib.Radio.MeterDataReadyEventHandler(this.OnPATempDataReady);
                    fradio.ForwardPowerDataReady += new Flex.Smoothlake.FlexLib.Radio.MeterDataReadyEventHandler(this.OnForwardPowerDataReady);
                    fradio.ReflectedPowerDataReady += new Flex.Smoothlake.FlexLib.Radio.MeterDataReadyEventHandler(this.OnReflectedPowerDataReady);
                    fradio.SWRDataReady += new Flex.Smoothlake.FlexLib.Radio.MeterDataReadyEventHandler(this.OnSwrDataReady);
                    fradio.AmplifierAdded += new Flex.Smoothlake.FlexLib.Radio.AmplifierAddedEventHandler(this.OnAmplifierAdded);
                    fradio.AmplifierRemoved += new Flex.Smoothlake.FlexLib.Radio.AmplifierRemovedEventHandler(this.OnAmplifierRemoved);
                }
                // This must come after radio is assigned, because SetActiveAmplifier attaches
                // handlers only when radio is non-null. With a null radio, the call only detaches
                // the previous amplifier.
                SetActiveAmplifier(radio?.ActiveAmplifier);
            }
        }
    }

    private void OnAmplifierRemoved(Amplifier sender)
    {
        // The sender is not compared with the current amplifier; any removal event clears the
        // active amplifier.
        SetActiveAmplifier(null);
    }

    private void OnAmplifierAdded(Amplifier sender)
    {
        // The newly added amplifier becomes the active one and replaces any previous amplifier.
        SetActiveAmplifier(sender);
    }

    /// <summary>
    /// Moves the amplifier subscriptions. It first detaches the four named meter handlers and the
    /// MeterAdded/MeterRemoved handlers from the current amplifier, then attaches them to value.
    /// Meters are looked up by name, and a name that is not found is skipped; OnAmpMeterAdded picks
    /// up meters that appear later. Passing null, or calling while no radio is set, leaves no
    /// amplifier attached.
    /// </summary>
    public void SetActiveAmplifier(Amplifier value)
    {
        if (this.amplifier != null) {
            this.amplifier.MeterAdded -= new Flex.Smoothlake.FlexLib.Amplifier.MeterAddedEventHandler(this.OnAmpMeterAdded);
            this.amplifier.MeterRemoved -= new Flex.Smoothlake.FlexLib.Amplifier.MeterRemovedEventHandler(this.OnAmpMeterRemoved);
            Meter meter = this.amplifier.FindMeterByName(StringTable.GetString(-648344540));
            if ((meter != null)) {
                meter.DataReady -= new Flex.Smoothlake.FlexLib.Meter.DataReadyEventHandler(this.OnAmpPowerDataReady);
            }
            meter = this.amplifier.FindMeterByName(StringTable.GetString(-648342566));
            if ((meter != null)) {
                meter.DataReady -= new Flex.Smoothlake.FlexLib.Meter.DataReadyEventHandler(this.OnAmpSwrDataReady);
            }
            meter = this.amplifier.FindMeterByName(StringTable.GetString(-648342575));
            if ((meter != null)) {
                meter.DataReady -= new Flex.Smoothlake.FlexLib.Meter.DataReadyEventHandler(this.OnAmpTempDataReady);
            }
            meter = this.amplifier.FindMeterByName(StringTable.GetString(-648342586));
            if ((meter != null)) {
                meter.DataReady -= new Flex.Smoothlake.FlexLib.Meter.DataReadyEventHandler(this.OnAmpCurrentDataReady);
            }
        }
        // Cleared before the check so that a skipped attach leaves no stale reference.
        this.amplifier = null;
        if (((radio != null) 
                    && (value != null))) {
            this.amplifier = value;
            Meter meter = this.amplifier.FindMeterByName(StringTable.GetString(-648344540));
            if ((meter != null)) {
                meter.DataReady += new Flex.Smoothlake.FlexLib.Meter.DataReadyEventHandler(this.OnAmpPowerDataReady);
            }
            meter = this.amplifier.FindMeterByName(StringTable.GetString(-648342566));
            if ((meter != null)) {
                meter.DataReady += new Flex.Smoothlake.FlexLib.Meter.DataReadyEventHandler(this.OnAmpSwrDataReady);
            }
            meter = this.amplifier.FindMeterByName(StringTable.GetString(-648342575));
            if ((meter != null)) {
                meter.DataReady += new Flex.Smoothlake.FlexLib.Meter.DataReadyEventHandler(this.OnAmpTempDataReady);
            }
            meter = this.amplifier.FindMeterByName(StringTable.GetString(-648342586));
            if ((meter != null)) {
                meter.DataReady += new Flex.Smoothlake.FlexLib.Meter.DataReadyEventHandler(this.OnAmpCurrentDataReady);
            }
            // Subscribed after the initial lookups, so meters added or removed later keep the
            // handler set matched to the amplifier.
            this.amplifier.MeterAdded += new Flex.Smoothlake.FlexLib.Amplifier.MeterAddedEventHandler(this.OnAmpMeterAdded);
            this.amplifier.MeterRemoved += new Flex.Smoothlake.FlexLib.Amplifier.MeterRemovedEventHandler(this.OnAmpMeterRemoved);
        }
    }

    private void OnAmpMeterRemoved(
                Amplifier sender, 
                Meter meter)
    {
        // Names are compared with the same four strings that SetActiveAmplifier looks up, and each
        // name maps to one handler.
        string name = meter.Name;
        if (name == StringTable.GetString(-648344540)) {
            meter.DataReady -= new Flex.Smoothlake.FlexLib.Meter.DataReadyEventHandler(this.OnAmpPowerDataReady);
        }
        else if (name == StringTable.GetString(-648342566)) {
            meter.DataReady -= new Flex.Smoothlake.FlexLib.Meter.DataReadyEventHandler(this.OnAmpSwrDataReady);
        }
        else if (name == StringTable.GetString(-648342575)) {
            meter.DataReady -= new Flex.Smoothlake.FlexLib.Meter.DataReadyEventHandler(this.OnAmpTempDataReady);
        }
        else if (name == StringTable.GetString(-648342586)) {
            meter.DataReady -= new Flex.Smoothlake.FlexLib.Meter.DataReadyEventHandler(this.OnAmpCurrentDataReady);
        }
        else {
            // Unrecognized meters are only written to debug output.
            Debug.WriteLine(StringTable.GetString(-648286498) + 
                meter.Name);
        }
    }

    private void OnAmpMeterAdded(
                Amplifier sender, 
                Meter meter)
    {
        // Mirrors OnAmpMeterRemoved: the same four names attach the matching handler.
        string name = meter.Name;
        if (name == StringTable.GetString(-648344540)) {
            meter.DataReady += new Flex.Smoothlake.FlexLib.Meter.DataReadyEventHandler(this.OnAmpPowerDataReady);
        }
        else if (name == StringTable.GetString(-648342566)) {
            meter.DataReady += new Flex.Smoothlake.FlexLib.Meter.DataReadyEventHandler(this.OnAmpSwrDataReady);
        }
        else if (name == StringTable.GetString(-648342575)) {
            meter.DataReady += new Flex.Smoothlake.FlexLib.Meter.DataReadyEventHandler(this.OnAmpTempDataReady);
        }
        else if (name == StringTable.GetString(-648342586)) {
            meter.DataReady += new Flex.Smoothlake.FlexLib.Meter.DataReadyEventHandler(this.OnAmpCurrentDataReady);
        }
        else {
            Debug.WriteLine(StringTable.GetString(-648286522) + meter.Name);
        }
    }

    /// <summary>
    /// Closes the sockets and reloads the broadcast settings.
    /// </summary>
    public void Reset()
    {
        // Settings are cleared, the sockets closed, and the settings reloaded, in that order.
        // Sockets are not reopened here: CloseSockets leaves UdpClients null, so the next publish
        // call opens them with the new settings.
        settings = null;
        CloseSockets();
        settings = BroadcastSettings.getInstance( FRStack.Properties.Settings.Default.UDPMeterSettings);
    }

    /// <summary>
    /// Static entry point for meter values. It opens sockets on first use or after a reset, then
    /// hands one serialized string to both UDP and WebSocket.
    /// </summary>
    public static void PublishMeters()
    {
        if (MeterBroadcaster.Instance().UdpClients == null) {
            MeterBroadcaster.Instance().OpenSockets();
        }

        String data = null;

        // If no socket could be opened, UDP is skipped, but WebSocket clients are still served
        // below.
        if (MeterBroadcaster.Instance().UdpClients != null) {
            data = MeterBroadcaster.Instance().SerializeMeters();
            MeterBroadcaster.Instance().SendDatagram(data);
        }

        if (WebSocketBroadcaster.HasConnections()) {
            // SerializeMeters clears each included item's Changed flag. A second call here would
            // therefore carry only items changed in between, so the string is produced at most
            // once per publish.
            if (data == null) {
                data = MeterBroadcaster.Instance().SerializeMeters();
            }
            // SerializeMeters returns null when no item was included, and then nothing is
            // broadcast.
            if (data != null) {
                WebSocketBroadcaster.BroadcastTextAsync(data);
            }
        }
    }

    /// <summary>
    /// Follows the same pattern as PublishMeters for an SMeterInfo payload, but sends over UDP
    /// through SendPayload.
    /// </summary>
    public static void PublishMeterInfo(SMeterInfo sMeterInfo)
    {
        if (MeterBroadcaster.Instance().UdpClients == null) {
            MeterBroadcaster.Instance().OpenSockets();
        }

        String data = null;

        // Meter info goes out over UDP only when settings.pollDirection is set. WebSocket clients receive it
        // regardless of that setting.
        if (MeterBroadcaster.Instance().UdpClients != null && MeterBroadcaster.Instance().settings.pollDirection) {
            data = MeterBroadcaster.Instance().SerializeMeterInfo(sMeterInfo);
            MeterBroadcaster.Instance().SendPayload(data);
        }

        if (WebSocketBroadcaster.HasConnections()) {
            if (data == null) {
                data = MeterBroadcaster.Instance().SerializeMeterInfo(sMeterInfo);
            }
            if (data != null) {
                WebSocketBroadcaster.BroadcastTextAsync(data);
            }
        }
    }

    /// <summary>
    /// Nothing is opened when the settings, or the first entry of enabledMeter, are missing or false. An
    /// entry is used only if its address is not IPAddress.None, it is enabled, and its port is
    /// positive. UdpClients is assigned only when at least one socket connected, so a complete
    /// failure leaves it null and the next publish tries again.
    /// </summary>
    public void OpenSockets()
    {

        if ((settings == null || settings.enabledMeter == null || settings.enabledMeter[0] == false)) {
            return;
        }

        // Existing sockets are closed before new ones are opened, which also clears the cached
        // station lookup.
        CloseSockets();

        // networkAddress, enabledMeter and networkPort are indexed in parallel, so clients[i]
        // corresponds to settings entry i.
        UdpClient[] clients = new UdpClient[settings.networkAddress.Length];
        int active = 0;

        for (int i = 0; i < settings.networkAddress.Length; i++) {
            IPAddress ip = settings.networkAddress[i];

            if ((ip != IPAddress.None) && settings.enabledMeter[i] && settings.networkPort[i] > 0) {
                clients[i] = new UdpClient();
                clients[i].EnableBroadcast = true;

                IPEndPoint ipep = new IPEndPoint(ip, settings.networkPort[i]);

                try {
                    // Connect on a UdpClient sets its default remote endpoint; the Send(bytes,
                    // length) calls in the send methods rely on this.
                    clients[i].Connect(ipep);
                    trace?.TraceEvent(TraceEventType.Information, 700, String.Format(StringTable.GetString(-648286481), ipep));
                    if (clients[i].Client.Connected) {
                        active++;
                    }
                }
                catch (System.Exception e) {
                    trace?.TraceEvent(TraceEventType.Error, 700, String.Format(StringTable.GetString(-648286578), i, e.Message));
                    // A failed entry is closed and left null in the array, which the send loops skip.
                    clients[i].Close();
                    clients[i] = null;
                }
            }
        }

        if (active > 0) {
            UdpClients = clients;
        }
    }

    public void CloseSockets()
    {
        if (UdpClients != null) {
            // Entries left null by skipped or failed settings are passed over. Close errors are
            // swallowed so that each remaining socket still gets a close attempt.
            foreach (UdpClient client in UdpClients) {
                if (client != null) {
                    trace?.TraceEvent(TraceEventType.Verbose, 700, String.Format(StringTable.GetString(-648286557), client?.Client?.LocalEndPoint));

                    try {
                        client.Close();
                    }
                    catch { };
                }
            }
        }
        // Clearing boundClientId and station makes SerializeMeters look the station up again.
        UdpClients = null;
        boundClientId = null;
        station = null;
    }

    public void SendDatagram(System.String json)
    {
        // With no sockets, this returns without doing anything.
        if (UdpClients == null) {
            return;
        }
        try {
            if (!String.IsNullOrEmpty(json)) {
                byte[] sendBytes = Encoding.UTF8.GetBytes(json);

                // The full JSON is traced only when the switch level includes Verbose.
                if (trace?.Switch.Level.HasFlag(SourceLevels.Verbose) == true) {
                    trace.TraceEvent(TraceEventType.Verbose, 700, json);
                }

                // The same bytes go to every non-null client. An exception from one send ends the
                // loop for the clients after it and is logged once.
                foreach(UdpClient udpc in UdpClients) {
                    if (udpc != null) {
                        udpc.Send(sendBytes, sendBytes.Length);
                    }
                }
            }
        }
        catch (Exception e) {
            trace?.TraceEvent(TraceEventType.Error, 700, StringTable.GetString(-648286649) + e.Message);
        }
    }
    /// <summary>
    /// The station name is looked up again only when the bound client id changes. The machine name
    /// is used when there is no station. Every 10 seconds all meters are sent. In between, only
    /// changed meters are included, and each item added is marked unchanged. Amplifier meters
    /// (IsAmpMeterType) are left out when the active amplifier has no serial
    /// number. Returns null when nothing is included or serialization throws.
    /// </summary>
    private string SerializeMeters()
    {
        // String.Compare treats two nulls as equal. With no bound client, the station therefore
        // stays null and the machine name is used.
        string previousClientId = boundClientId;
        string clientId = fradio?.BoundClientID;

        if (String.Compare(previousClientId, clientId) != 0) {
            boundClientId = fradio?.BoundClientID;
            station = fradio?.FindGUIClientByClientID(fradio?.BoundClientID)?.Station;
        }

        // Radio identity fields are refreshed on every call and fall back to empty strings when
        // there is no radio.
        callsign = fradio?.Callsign ?? string.Empty;
        nickname = fradio?.Nickname ?? string.Empty;
        ipAddress = fradio?.IP.ToString() ?? string.Empty;

        try {

            string name = station;
            if (name == null) {
                name = System.Environment.MachineName;
            }
            string stationName = name;

            bool hasAmplifier = (fradio?.ActiveAmplifier != null)
                            && (!String.IsNullOrEmpty(fradio?.ActiveAmplifier?.SerialNumber) == true);

            bool fullUpdate = false;

            // nextFullUpdate starts at DateTime.MinValue, so the first call is always a full
            // update.
            if (nextFullUpdate < DateTime.Now) {
                fullUpdate = true;
                nextFullUpdate = DateTime.Now.AddSeconds(10);
            }

            List<MeterItem> list = meters;
            RadioMeterInfo radioMeterInfo = new RadioMeterInfo();
            {
                // Locked on the same list as the data handlers, so values and Changed flags are
                // read together.
                lock ((list)) {
                    foreach (MeterItem meter in list) {
                        if ((meter.MeterType == MeterItem.MeterTypes.Mox)) {
                            // When fradio is null, the null-conditional yields null rather than
                            // true, so the first string is chosen.
                            meter.Value = (fradio?.MoxRadio != true ? StringTable.GetString(-648329974) : StringTable.GetString(-648327668));
                        }
                        if (((meter.Changed || fullUpdate) == true)) {
                            // Skipped amplifier items keep their Changed flag, so they are still
                            // pending once an amplifier with a serial number appears.
                            if (!(!hasAmplifier && meter.IsAmpMeterType)) {
                                // A null Value is sent as an empty string.
                                radioMeterInfo.meters.Add(meter.MeterName, meter.Value ?? "");
                                meter.Changed = false;
                            }
                        }
                    }
                }
            }

            string json = null;

            // Station and identity fields are attached only when at least one meter was included;
            // otherwise null is returned.
            if (radioMeterInfo.meters?.Count > 0) {
                radioMeterInfo.station = stationName;
                radioMeterInfo.callsign = callsign;
                radioMeterInfo.nickname = nickname;
                radioMeterInfo.ipaddr = ipAddress;
                json = JsonConvert.SerializeObject(radioMeterInfo);
            }
            return json;

        }
        catch (System.Exception e) {
            trace?.TraceEvent(TraceEventType.Error, 700, StringTable.GetString(-648286619) + 
                e.Message);
        }
        return null;
    }

    public void SendPayload(System.String json)
    {

        // Repeats the pollDirection check so a direct call also respects the setting that
        // PublishMeterInfo checks.
        if ((UdpClients == null || settings.pollDirection == false)) {
            return;
        }
        try {
            if (!String.IsNullOrEmpty(json)) {
                byte[] sendBytes = Encoding.UTF8.GetBytes(json);

                if (trace?.Switch.Level.HasFlag(SourceLevels.Verbose) == true) {
                    trace.TraceEvent(TraceEventType.Verbose, 700, json);
                }

                foreach (UdpClient udpc in UdpClients) {
                    if (udpc != null) {
                        udpc.Send(sendBytes, sendBytes.Length);
                    }
                }
            }
        }
        catch (Exception e) {
            trace?.TraceEvent(TraceEventType.Error, 700, StringTable.GetString(-648286717) + e.Message);
        }
    }
    /// <summary>
    /// Fills the caller's SMeterInfo in place with the machine name and radio identity, then
    /// serializes it. Unlike SerializeMeters, it does not use the station name.
    /// </summary>
    public string SerializeMeterInfo(SMeterInfo sMeterInfo)
    {               
        callsign = fradio?.Callsign ?? string.Empty;
        nickname = fradio?.Nickname ?? string.Empty;
        ipAddress = fradio?.IP.ToString() ?? string.Empty;

        try {

            String json = null;
            sMeterInfo.machinename = System.Environment.MachineName;
            sMeterInfo.callsign = callsign;
            sMeterInfo.nickname = nickname;
            sMeterInfo.ipaddr = ipAddress;

            json = JsonConvert.SerializeObject(sMeterInfo);

            // The JSON is also copied to the data dump window when info-message dumping is
            // switched on.
            if (DataDumpSwitch.DumpInfoMessages == true) DataDumpForm.GetWindow().EmitMessage(json);
	
            return json;

        }
        catch (Exception e) {
            trace?.TraceEvent(TraceEventType.Error, 700, StringTable.GetString(-648286687) + 
                e.Message);
        }
        return null;
    }

    #endregion

    #region Public Fields

    /// <summary>
    /// Null means no sockets are open. When set, the array holds at least one connected client and
    /// may contain null entries for settings that were skipped or failed.
    /// </summary>
    public System.Net.Sockets.UdpClient[] UdpClients;

    #endregion

    #region Private Fields

    private BroadcastSettings settings;
    /// <summary>
    /// Cache key for the station lookup in SerializeMeters; the lookup runs again only when the
    /// bound client id differs from this value.
    /// </summary>
    private String boundClientId;
    private String station;
    private string callsign;
    private string nickname;
    private string ipAddress;

    /// <summary>
    /// Shared by all instances; every use in this class is null-conditional.
    /// </summary>
    private static readonly System.Diagnostics.TraceSource trace = TraceManager.GetInstance().GetWaterfallTrace();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static MeterBroadcaster instance;

    /// <summary>
    /// Each smoothed meter has its own filter so their histories stay separate; all six are
    /// constructed with the same arguments.
    /// </summary>
    private SmoothFilter swrFilter = new SmoothFilter(0.8F, 8);
    private SmoothFilter reflectedFilter = new SmoothFilter(0.8F, 8);
    private SmoothFilter forwardFilter = new SmoothFilter(0.8F, 8);
    private SmoothFilter ampCurrentFilter = new SmoothFilter(0.8F, 8);
    private SmoothFilter ampSwrFilter = new SmoothFilter(0.8F, 8);
    private SmoothFilter ampPowerFilter = new SmoothFilter(0.8F, 8);

    /// <summary>
    /// Backing store for meters; the constructor fills it with the twelve fixed slots.
    /// </summary>
    private List<MeterItem> meterItems;
    private Radio radio;
    private Amplifier amplifier = null;

    private DateTime nextFullUpdate = DateTime.MinValue;

    #endregion
}
