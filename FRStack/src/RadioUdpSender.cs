using Flex.Smoothlake.FlexLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

/// <summary>
/// This class implements our UDP Multicast Services
/// </summary>
public sealed class RadioUdpSender
{
    /// <summary>
    /// The UDP clients, one per configured destination
    /// </summary>
    public UdpClient[] Clients;

    /// <summary>
    /// The current UDP settings
    /// </summary>
    private UdpConfig settings;

    /// <summary>
    /// The cached bound client ID
    /// </summary>
    private string currentClientID;

    /// <summary>
    /// The cached station name of the bound client
    /// </summary>
    private string currentStation;

    /// <summary>
    /// The cached client handle of the bound client
    /// </summary>
    private uint currentHandle;

    /// <summary>
    /// The shared log object for multicast services
    /// </summary>
    private static readonly TraceSource log;

    /// <summary>
    /// The singleton instance of this class
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static RadioUdpSender instance;

    /// <summary>
    /// Lock object used while sending
    /// </summary>
    private object lockHandle = new object();

    /// <summary>
    /// The last state sent for each slice
    /// </summary>
    private Dictionary<int, SentSliceState> sliceInfo = new Dictionary<int, SentSliceState>();

    /// <summary>
    /// Static constructor, creates the singleton instance of this class
    /// </summary>
    static RadioUdpSender()
    {
        RadioUdpSender.log = TraceManager.GetInstance().GetPanadapterTrace();

        SetInstance(new RadioUdpSender());
    }

    /// <summary>
    /// Private constructor for singleton instance of this class
    /// </summary>
    private RadioUdpSender()
    {
        this.settings = UdpConfig.FromJson(FRStack.Properties.Settings.Default.UDPSettings);
    }

    /// <summary>
    /// Get singleton instance of this class.
    /// </summary>
    /// <returns>Returns the singleton instance.</returns>
    public static RadioUdpSender GetInstance()
    {
        return RadioUdpSender.instance;
    }
    /// <summary>
    /// Protected method to set the instance.
    /// </summary>
    protected static void SetInstance(RadioUdpSender instance)
    {
        RadioUdpSender.instance = instance;
    }

    /// <summary>
    /// Called to reinitialize the settings
    /// </summary>
    public void ReloadSettings()
    {
        // Settings are cleared before the clients close, and clients are only reopened on the next
        // UpdateSlice, so a reload between slice changes sends nothing.
        this.settings = null;
        this.CloseClients();
        this.settings = UdpConfig.FromJson(FRStack.Properties.Settings.Default.UDPSettings);
    }

    /// <summary>
    /// Static method to update the Multicast services whenever there is a change in the slice list.
    /// Checks and initializes the multicast services if necessary, and then send the slice information.
    /// </summary>
    /// <param name="slice">The active slice.</param>
    public static void UpdateSlice(Slice slice)
    {
        // Clients are opened lazily on the first slice update. If all destinations are disabled
        // they stay null and nothing is broadcast.
        if (GetInstance().Clients == null)
        {
            // initialize Multicast services
            GetInstance().OpenClients();
        }

        if (GetInstance().Clients != null)
        {
            // update datagrams with slice information
            GetInstance().BroadcastSliceStatus(slice);
        }
    }

    /// <summary>
    /// Called to initialize the current multicast targets
    /// typically this is done after the radio connection is made
    /// </summary>
    public void OpenClients()
    {
        // Nothing is opened unless at least one of the first four destinations is enabled. Clients
        // then stays null, so UpdateSlice calls this again on every slice change.
        if (settings == null || settings.UdpEnabled == null
            || (settings.UdpEnabled[0] == false && settings.UdpEnabled[1] == false && settings.UdpEnabled[2] == false && settings.UdpEnabled[3] == false))
        {
            return;
        }

        // tear down the existing services if they are up
        this.CloseClients();

        // create the new Datagram list
        this.Clients = new UdpClient[4];

        // create a new UDP datagram object
        for (int i = 0; i < settings.UdpAddress.Length; i++)
        {
            IPAddress udpAddress = settings.UdpAddress[i];
            // make sure we have a valid UDP destination
            if (udpAddress != IPAddress.None && settings.UdpEnabled[i] && settings.UdpPort[i] > 0)
            {
                // Only destinations with a usable address, the enabled flag and a positive port
                // get a client. The others stay null in the array and every send loop skips them.
                this.Clients[i] = new UdpClient();
                this.Clients[i].EnableBroadcast = true;

                IPEndPoint ep = new IPEndPoint(udpAddress, settings.UdpPort[i]);
                try
                {
                    // Connect fixes the default remote endpoint, which is why the send calls later
                    // pass no address. A failure leaves that slot null instead of aborting the
                    // other destinations.
                    this.Clients[i].Connect(ep);
                    log?.TraceEvent(TraceEventType.Information, 600, String.Format("New UDP Datagram for {0}", ep));
                }
                catch (Exception ex)
                {
                    log?.TraceEvent(TraceEventType.Error, 600, String.Format("Unable to open UDP datagram for destination index {0} ==> {1}", i, ex.Message));
                    // Clearing the slot keeps a client that never connected out of the send loops.
                    this.Clients[i].Close();
                    this.Clients[i] = null;
                }
            }
        }
    }

    /// <summary>
    /// Called to close the UDP clients.
    /// This will typically only be called when the Radio Connection goes down.
    /// </summary>
    public void CloseClients()
    {
        if (this.Clients != null)
        {
            foreach (UdpClient? udpClient in this.Clients)
            {
                if (udpClient != null)
                {
                    log?.TraceEvent(System.Diagnostics.TraceEventType.Information, 600, String.Format("UDP Datagram close Socket {0}", udpClient?.Client?.LocalEndPoint));
                    try
                    {
                        udpClient.Close();
                    }
                    catch
                    {
                        // do nothing
                    }
                }
            }
        }

        // Clearing the cached binding and the per-slice history makes the first report after a
        // reopen go out in full instead of being suppressed as unchanged.
        this.Clients = null;
        this.currentClientID = null;
        this.currentStation = null;
        this.currentHandle = 0;
        this.sliceInfo.Clear();
    }

    /// <summary>
    /// Multicast destination update routine.  Expects a slice as argument
    /// </summary>
    /// <param name="slice">Active slice</param>
    public void BroadcastSliceInfo(Slice slice)
    {
        if (this.Clients == null || slice == null)
        {
            return;
        }

        // Slice indexes are zero-based on the radio but reported one-based, so slice 0 goes out as
        // 1.
        int sliceIndex = slice.Index + 1;
        double rxF = slice.Freq;
        // The transmit frequency is the receive frequency plus the slice's transmit offset, so
        // with no offset both fields carry the same value.
        double txF = slice.TXOffsetFreq + slice.Freq;
        string mode = slice.DemodMode;

        try
        {

            // Frequency in MHz times 100000 gives tens of hertz, truncated toward negative
            // infinity; 14.074 MHz becomes 1407400. The cast assumes the product fits in an int.
            int rxFreqE6 = (int)Math.Floor(rxF * 100000d);
            int txFreqE6 = (int)Math.Floor(txF * 100000d);

            string message = String.Format("M{0} {1} {2} {3}", sliceIndex, rxFreqE6, txFreqE6, mode);

            byte[] sendBytes = Encoding.UTF8.GetBytes(message);

            if (log != null && (log.Switch.Level & SourceLevels.Verbose) == SourceLevels.Verbose)
            {
                log.TraceEvent(TraceEventType.Verbose, 600, message);
            }

            // Lock here... who knows who is listening
            lock (this.lockHandle)
            {
                // send out the datagram
                for (int i = 0; i < this.Clients.Length; i++)
                {
                    UdpClient? udpClient = this.Clients[i];
                    if (udpClient != null)
                    {
                        // The same bytes go to every open destination, with no per-destination
                        // filter. A send failure on one client stops the loop and skips the later
                        // destinations.
                        udpClient.Client.Send(sendBytes);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            log?.TraceEvent(TraceEventType.Error, 600, "UDP Exception: " + ex.Message);
        }
    }

    /// <summary>
    /// Multicast destination update routine.  Expects a slice as argument
    /// </summary>
    /// <param name="slice">Active slice</param>
    public void BroadcastSliceStatus(Slice slice)
    {
        if (this.Clients == null || slice == null)
        {
            return;
        }

        // see if the Client ID is set for the binding. If it has changed, then update the cached value
        if (string.Compare(this.currentClientID, slice.Radio?.BoundClientID) != 0)
        {
            // A change of bound client resets the handle and station before lookup, so a failed
            // lookup never leaves the previous client's identity behind.
            this.currentClientID = slice.Radio?.BoundClientID;
            this.currentHandle = 0;
            this.currentStation = string.Empty;
            // attempt to resolve the radio station name 
            if (!string.IsNullOrEmpty(this.currentClientID))
            {
                GUIClient? client = slice.Radio?.FindGUIClientByClientID(this.currentClientID);
                if (client != null)
                {
                    this.currentStation = client.Station;
                    this.currentHandle = client.ClientHandle;
                }
                else
                {
                    // Clearing the ID to empty, not null, makes the next call compare different
                    // again and retry the lookup.
                    this.currentClientID = string.Empty;
                }
            }
        }

        try
        {
            // currentStation is set to empty rather than null whenever the binding changes, so the
            // machine name is used only before the first binding check.
            string station = this.currentStation ?? Environment.MachineName;
            int sliceIndex = slice.Index + 1;
            string mode = slice.DemodMode;
            // Only the first two receive antennas are numbered. Anything else is 0, and the
            // antenna field is then left out of the message.
            int ant = slice.RXAnt == "ANT1" ? 1 : slice.RXAnt == "ANT2" ? 2 : 0;
            int activeSlice = (slice.Radio?.ActiveSlice?.Index + 1) ?? 0;
            int txSlice = (slice.Radio?.TransmitSlice?.Index + 1) ?? 0;
            bool mox = slice.Radio?.Mox ?? false;
            bool radioMox = slice.Radio?.MoxRadio ?? false;
            int rxFreqE6 = (int)Math.Floor(slice.Freq * 100000d);
            int txFreqE6 = (int)Math.Floor((slice.TXOffsetFreq + slice.Freq) * 100000d);

            SentSliceState? info = null;

            string txSliceIndicator = String.Empty;
            // indicates if we know the number of slices using the active client handle
            bool multipleSlices = false;
            if (settings.TxSliceMarker)
            {
                if (this.currentHandle != 0)
                {
                    // The slice count for the bound client handle only runs when the marker is
                    // enabled and a handle is known. Otherwise multipleSlices stays false in both
                    // the message and the cache.
                    int count = slice.Radio.FindSlicesByClientHandle(this.currentHandle, null);
                    multipleSlices = count > 1;
                    txSliceIndicator = $" M={multipleSlices}";
                }
            }

            if (this.sliceInfo.ContainsKey(sliceIndex))
            {
                info = this.sliceInfo[sliceIndex];
                // The report is skipped only when every tracked field matches and the resend
                // interval has not passed. radioMox and mode are not part of this comparison, so
                // changes to them alone wait for expiry.
                if (info.RxFrequency == rxFreqE6 && info.TxFrequency == txFreqE6 && info.RxAntenna == ant && info.RxSliceIndex == activeSlice && info.TxSliceIndex == txSlice && info.SharedClient == multipleSlices && info.Transmitting == mox)
                {
                    if (info.Expiry > DateTime.Now)
                    {
                        return;
                    }
                }
            }

            // if we don't have a place to store this info yet, create one
            if (info == null)
            {
                // The cache is updated before the send, so a send that throws still counts as sent
                // until the interval expires.
                this.sliceInfo.Add(sliceIndex, new SentSliceState()
                {
                    RxFrequency = rxFreqE6,
                    TxFrequency = txFreqE6,
                    RxAntenna = ant,
                    RxSliceIndex = activeSlice,
                    TxSliceIndex = txSlice,
                    SharedClient = multipleSlices,
                    Transmitting = mox,
                    Expiry = DateTime.Now.AddSeconds(settings.UdpDelayResendSeconds)
                });
            }
            else
            {
                info.RxFrequency = rxFreqE6;
                info.TxFrequency = txFreqE6;
                info.RxAntenna = ant;
                info.RxSliceIndex = activeSlice;
                info.TxSliceIndex = txSlice;
                info.SharedClient = multipleSlices;
                info.Transmitting = mox;
                info.Expiry = DateTime.Now.AddSeconds(settings.UdpDelayResendSeconds);
            }

            string message = String.Concat(
                String.Format(StringTable.GetString(-648287114), station, sliceIndex, rxFreqE6, txFreqE6, mode, radioMox ? "u" : "d"),
                ant <= 0 ? String.Empty : String.Format(StringTable.GetString(-648285268), ant),
                String.Format(StringTable.GetString(-648285361), activeSlice),
                String.Format(StringTable.GetString(-648285336), txSlice, mox ? "u" : "d"),
                txSliceIndicator,
                StringTable.GetString(-648285477));
            byte[] sendBytes = Encoding.UTF8.GetBytes(message);

            if (log != null && (log.Switch.Level & SourceLevels.Verbose) == SourceLevels.Verbose)
            {
                log.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 600, message);
            }

            // Lock here... who knows who is listening
            lock (this.lockHandle)
            {
                // send out the datagram
                for (int i = 0; i < this.Clients.Length; i++)
                {
                    UdpClient? udpClient = this.Clients[i];
                    string filter = this.settings.UdpFilter[i];

                    // Each destination filter admits a slice by "*", by its zero-based index as
                    // text, or by containing the slice letter when the slice belongs to the bound
                    // client handle.
                    if (udpClient != null &&
                            (filter == "*" // * == all slices
                            || filter == slice.Index.ToString() // string match
                            || (filter.IndexOf(slice.Letter) >= 0 && slice.ClientHandle == this.currentHandle)) // client handle
                            )
                    {
                        udpClient.Send(sendBytes, sendBytes.Length);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            log?.TraceEvent(TraceEventType.Error, 600, "UDP Exception: " + ex.Message);
        }
    }

    /// <summary>
    /// The last state sent for a slice
    /// </summary>
    private sealed class SentSliceState
    {
        public int RxFrequency;
        public int TxFrequency;
        public int RxAntenna;
        public int RxSliceIndex;
        public int TxSliceIndex;
        public bool SharedClient;
        public bool Transmitting;
        public DateTime Expiry;
    }
}
