/*
 * Runs a TCP command server that maps framed text commands onto the first two slices of the
 * radio's bound GUI client. Start launches a listener thread, and each accepted client gets its
 * own thread. That thread waits for data, then takes the lock shared with the fradio setter and
 * handles one frame: a 16-byte header, UTF-16 command text, uppercased, then dispatched. A "STATUS
 * *" query builds its reply from slice and radio state, and a "C1" command changes settings. Every
 * frame that is handled fully gets one response frame. Stop sets the exit event, stops the
 * listener, joins its thread and closes every tracked client.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using Flex.Smoothlake.FlexLib;

public sealed class CommandServer
{

    /// <summary>
    /// Single instance, created by the static constructor and returned by GetInstance. The
    /// attribute hides it from the debugger's variable views.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  static  CommandServer m_objInstance;
    Radio g_objRadio;  // Active FlexRadio Handle
    const int DEFAULT_LISTEN_PORT = 7809;  // Default TCP listen port

    TcpListener m_objListener;  // TCP listener
    int m_nPort = DEFAULT_LISTEN_PORT;  // Listen Port
    bool bConnectLocally = true;  // Flag to restrict connections to local only
    Thread m_objThread = null;  // Host Thread
    /// <summary>
    /// Serializes command handling across all client threads and also guards replacement of the
    /// radio handle, so the radio cannot be swapped in the middle of a command.
    /// </summary>
    object lockCommwithPython = new object();
    /// <summary>
    /// Set means stopped. It starts set, Start resets it, and Stop sets it again; the listener loop
    /// and client loops exit once they see it set.
    /// </summary>
    private ManualResetEvent m_exitThread = new ManualResetEvent(true);
    readonly System.Collections.Generic.List<TcpClient> m_clients = new System.Collections.Generic.List<TcpClient>();  // connected clients, closed by Stop


    /// <summary>
    /// Runs once, before first use of the class, so GetInstance never returns null unless
    /// SetInstance later replaces the instance with null.
    /// </summary>
    static CommandServer() => SetInstance(new CommandServer());

    protected CommandServer() =>
        m_nPort = DEFAULT_LISTEN_PORT;

    /// <summary>
    /// Every caller shares the one instance; the constructor is protected, so outside code cannot
    /// make another.
    /// </summary>
    public static CommandServer GetInstance() =>
        m_objInstance;

    protected static void SetInstance( CommandServer value) =>
        m_objInstance = value;

    // FlexRadio Handle
    public Radio fradio
    {
        get
        {
            return this.g_objRadio;
        }
        set
        {
            // Takes the command lock, so the new handle becomes visible only between commands. The
            // getter reads without the lock.
            lock (lockCommwithPython)
            {
                if (!object.ReferenceEquals(this.g_objRadio, value))
                {
                    this.g_objRadio = value;
                }
            }
        }
    }

    // Start Listening
    public void Start()
    {
        // Stopping first ensures at most one listener thread, even when Start is called twice.
        Stop();

        // Must be reset before the thread starts; otherwise Listen's loop would see the stopped
        // state and exit at once.
        m_exitThread.Reset();

        // Start the listening thread
        this.m_objThread = new Thread(new ThreadStart(Listen));

        this.m_objThread.Start();
    }

    // Stop Listening
    public void Stop()
    {
        // Setting the event first means the listener and client loops exit instead of looping
        // again once they are unblocked.
        m_exitThread.Set();

        if (this.m_objThread != null)
        {
            // Stopping the listener makes the blocked AcceptTcpClient throw, which lets the
            // listener thread reach its loop check and end, so Join can return.
            if (this.m_objListener != null)
                this.m_objListener.Stop();

            // Waits for the listener thread to finish before clearing the reference, so a
            // following Start cannot overlap it.
            this.m_objThread.Join();

            this.m_objThread = null;
        }

        // A client thread blocks in a read; closing its connection ends it, so the process can exit.
        lock (m_clients)
        {
            // Client threads remove themselves from this list when their read fails, so the list
            // holds only connections that are still being served.
            m_clients.ForEach(c => c.Close());
            m_clients.Clear();
        }
    }

    // Listen (Background thread)
    private void Listen()
    {
        // With bConnectLocally true, which is how it is initialized, only loopback connections on
        // port 7809 are accepted.
        this.m_objListener = new TcpListener(this.bConnectLocally ? IPAddress.Loopback : IPAddress.Any, this.m_nPort);

        // If binding fails, the event is set, so the loop below never runs and the thread ends
        // after clearing the listener.
        try { this.m_objListener.Start(); }
        catch (Exception ex) { Debug.WriteLine(StringTable.GetString(-648323912) + ex.Message); m_exitThread.Set(); }

        // WaitOne(1) returns true once the event is set. The wait itself is short; the loop
        // actually blocks inside AcceptTcpClient.
        while (!m_exitThread.WaitOne(1))
        {
            try
            {
                TcpClient objClient = this.m_objListener.AcceptTcpClient();

                if (objClient != null)
                {
                    // The client is tracked before its thread starts, so a Stop racing with the
                    // accept still closes it.
                    lock (m_clients) m_clients.Add(objClient);
                    Thread objThread = new Thread(new ParameterizedThreadStart(ClientThread));  // Create a thread to handle this client
                    objThread.Start(objClient);
                }
                else
                    break;
            }
            catch
            {  // eat the exception, it fires when the listener is stopped

            }
        }
        this.m_objListener = null;
    }

    // Client Thread (Background thread)
    private void ClientThread(object objClient)
    {
        // The client loop checks the exit event every 20 ms, so it notices a stop within about
        // that long even without traffic.
        TcpClient client = objClient as TcpClient;
        // Each client has its own thread, but the shared lock means only one command from any
        // client is handled at a time. The lock is taken only once the client has sent data (or
        // closed), so an idle client does not hold it while its read waits.
        while (!m_exitThread.WaitOne(20))
        {
            try
            {
                var stream = client.GetStream();
                // Poll with a zero timeout reports readable both when data is waiting and when the
                // peer has closed. On a close, the header read then throws and the catch ends this
                // thread.
                if (stream.CanRead && client.Client.Poll(0, SelectMode.SelectRead))
                {
                    lock (lockCommwithPython)
                    {

                        // A fresh BinaryReader is made for each frame and never disposed, since
                        // disposing a BinaryReader closes the stream underneath it. Any exception
                        // while handling, such as a short read or a parse failure, leaves the loop
                        // through the catch below.
                        HandleOneClient(client, new BinaryReader(client.GetStream()));

                    }
                }

            }
            catch
            {
                // The client is dropped from the tracked list and the thread returns, so one bad
                // frame or disconnect ends only this client's session.
                lock (m_clients) m_clients.Remove(client);
                return;
            }


        }

    }

    /// <summary>
    /// Reads one whole frame, answers it, and writes exactly one response frame, unless an
    /// exception ends the client thread first.
    /// </summary>
    private void HandleOneClient(TcpClient client, BinaryReader objReader)
    {
        // read the header
        Packet objHeader = new Packet();
        // The header is four little-endian UInt32 values, 16 bytes in all. The length counts the
        // header too, so a length of 48 means 32 payload bytes.
        objHeader.flLength = objReader.ReadUInt32();
        objHeader.flSeq = objReader.ReadUInt32();
        objHeader.flSource = objReader.ReadUInt32();
        objHeader.flCode = objReader.ReadUInt32();

        // read and decode the command text
        var payloadBuffer = objHeader.plContent = ReadPayload(objReader, objHeader.flLength);
        // The payload is decoded as UTF-16, so 32 bytes give 16 characters. An odd trailing byte
        // is left undecoded.
        string commStrings = new string(Encoding.Unicode.GetChars(payloadBuffer));
        int terminatorIndex = commStrings.IndexOf('\0');
        // Text is cut at the first NUL only when the NUL is not the first character. With a NUL at
        // index 0, or no NUL at all, the whole string is kept and uppercased.
        if (terminatorIndex > 0)
        {
            commStrings = commStrings.Substring(0, terminatorIndex).ToUpper();
        }
        else
        {
            commStrings = commStrings.ToUpper();
        }

        Debug.WriteLine("command received: "+commStrings);

        // open stream writer for response
        BinaryWriter objWriter = new BinaryWriter(client.GetStream());

        Slice slcA;
        Slice slcB;
        // Slices come from the client bound to the radio. fradio must already be set, or this call
        // throws and the client thread ends.
        GetTwoSlices(out slcA, out slcB);
        if (slcA == null && slcB == null)
        {
            // With neither slice available, every command, whatever its family, gets an empty
            // reply.
            objWriter.Write(Packet.SequencedResponse(string.Empty).ToBuffer());
        }
        else
        {
            // At most the first 8 characters are examined. "STATUS *" is itself 8 characters, so
            // the first test matches only when the text starts with it. "C1" may appear anywhere
            // in those 8 characters.
            string subHeader = commStrings.Substring(0, Math.Min(8, commStrings.Length));
            if (subHeader.Contains("STATUS *"))
            {

                var builder = new StringBuilder();
                // Tab-separated items are answered in order and appended back to back. Any
                // separation in the reply comes from the appended text itself.
                var commands = commStrings.Split('\t');
                foreach (var command in commands)
                {
                    // Items are matched by substring, in this order, and the first hit wins. This
                    // is why an item containing "FREQ" never reaches the later tests.
                    if (command.Contains("FREQ"))
                    {
                        WriteQuerystatus(builder, slcA, slcB);
                    }
                    else if (command.Contains("RFGAIN"))
                    {
                        // Both RFGAIN and XIT items are answered with slice frequencies: RFGAIN
                        // with slice A and B in Hz, XIT with slice A only.
                        WriteSliceRFGain(command, builder, slcA, slcB, true);
                    }
                    else if (command.Contains("XIT"))
                    {
                        WriteSliceRFGain(command, builder, slcA, slcB, false);
                    }
                    else if (command.Contains("MODE"))
                    {
                        builder.Append("LSB,USB,CW,DIGL,DIGU,AM,SAM,FM,NFM,DFM,RTTY");
                    }
                    else if (command.Contains("AGC-T"))
                    {
                        builder.Append("[0, 'Off'],[2, 'Low'],[3, 'Medium'],[4, 'High']");
                    }
                    else if (command.Contains("AGC"))
                    {
                        builder.Append("OFF,LOW,MED,HIGH");
                    }
                    else if (command.Contains(StringTable.GetString(-648322164)))
                    {
                        builder.Append(StringTable.GetString(-648327969));
                    }
                    else if (command.Contains(StringTable.GetString(-648322118)))
                    {
                        WriteSliceStatus(command, builder, slcA, slcB);
                    }
                    else if (command.Contains(StringTable.GetString(-648322142)))
                    {
                        WriteSliceFilter(command, builder, slcA, slcB);
                    }
                    else if (command.Contains(StringTable.GetString(-648322230)))
                    {
                        WriteCheckStatus(command, builder, slcA, slcB);
                    }
                    else if (command.Contains(StringTable.GetString(-648322190)))
                    {
                        WriteAllClick(builder, slcA, slcB);
                    }
                    else if (command.Contains(StringTable.GetString(-648322208)))
                    {
                        WriteFixedStatus(command, builder, slcA, slcB);
                    }
                    else if (command.Contains(StringTable.GetString(-648322292)))
                    {
                        builder.Append('2');
                    }
                    else if (command.Contains(StringTable.GetString(-648322248)))
                    {
                        builder.Append(StringTable.GetString(-648322261));
                    }
                    else
                    {
                        // An item that matches no test contributes a single "0".
                        builder.Append('0');
                    }
                    
                }
                objWriter.Write(Packet.SequencedResponse(builder.ToString()).ToBuffer());
            }
            else if (subHeader.Contains("C1"))
            {
                if (commStrings.Contains("SLC 0 HELLO"))
                {
                    ApplySliceSetting(commStrings, slcA, slcB);
                   
                }
                else if (commStrings.Contains("SLC 1 FREQ"))
                {
                    // Finds the first place in the whole command where two digit runs are
                    // separated only by whitespace, so digits earlier in the text can be taken
                    // instead.
                    var match = Regex.Match(commStrings, @"(\d+)\s+(\d+)");
                    if (match.Success)
                    {
                        // Values arrive in Hz and slices take MHz: "14074000 7074000" becomes
                        // 14.074 and 7.074. A run too long for a long makes Parse throw, which
                        // ends the client thread.
                        double aFreq = long.Parse(match.Groups[1].Value) / 1000000.0;
                        double bFreq = long.Parse(match.Groups[2].Value) / 1000000.0;

                        // A zero value leaves that slice's frequency untouched, so the client can
                        // change just one of the two.
                        if ((slcA != null) && aFreq > 0) slcA.Freq = aFreq;
                        if ((slcB != null) && bFreq > 0) slcB.Freq = bFreq;
                    }

                }
                else if (commStrings.Contains("DISPLAY PAN 0X40000000 WATERFALL 0X42000000"))
                {

                    ToggleSliceFeature(commStrings, slcA, slcB);

                }
                else if (commStrings.Contains("SLC 1 RX_ANT_LIST"))
                {
                    var match = Regex.Match(commStrings, @"(\d+)\s+(\d+)");
                    if (match.Success)
                    {
                        // Only the first number is used here, and it applies to slice A alone.
                        double freq = long.Parse(match.Groups[1].Value) / 1000000.0;

                        if (slcA != null && freq > 0)
                        {
                            slcA.Freq = freq;
                        }
                    }
                }

                // Every C1 command gets the same fixed acknowledgement, including ones that
                // matched no branch or carried no frequencies.
                objWriter.Write(Packet.SequencedResponse(StringTable.GetString(-648322443)).ToBuffer());


            }
            else
            {
                // A command of neither family gets an empty reply, so the client is not left
                // waiting for a response frame.
                objWriter.Write(Packet.SequencedResponse(string.Empty).ToBuffer());
            }
        }

    }



    /// <summary>
    /// Returns the frameLength minus 16 bytes that follow the header, read in chunks of up to 4096
    /// bytes. A length of 16 gives an empty payload, and a length below 16 throws.
    /// </summary>
    private static byte[] ReadPayload(BinaryReader reader, uint frameLength)
    {
        if (frameLength < 16) throw new InvalidDataException();
        long remaining = frameLength - 16L;
        using (var buffer = new MemoryStream())
        {
            var chunk = new byte[4096];
            while (remaining > 0)
            {
                int read = reader.Read(chunk, 0, (int)Math.Min(chunk.Length, remaining));
                // If the stream ends early, the loop stops and the shorter buffer read so far is
                // returned instead of throwing.
                if (read <= 0) break;
                buffer.Write(chunk, 0, read);
                remaining -= read;
            }
            return buffer.ToArray();
        }
    }

    /// <summary>
    /// Frequencies are converted from MHz to whole Hz before formatting: 7.0 becomes 7000000. A
    /// missing slice counts as 0.
    /// </summary>
    void WriteSliceRFGain(string message, StringBuilder builder, Slice slcA, Slice slcB, bool isRFgain)
    {
        
        string hzA = Math.Floor((slcA?.Freq ?? 0) * 1000000).ToString(StringTable.GetString(-648322452));
        // With isRFgain false only slice A's value is written. With it true, both values are
        // written, separated by a comma.
        if (!isRFgain) builder.Append(hzA);
        else
        {
            string hzB = Math.Floor((slcB?.Freq ?? 0) * 1000000).ToString(StringTable.GetString(-648322452));
            builder.Append($"{hzA},{hzB}");
        }
    }

    void WriteQuerystatus(StringBuilder builder, Slice slA, Slice slB)
    {
    }

    /// <summary>
    /// Appends the same fixed text whatever the command or slices.
    /// </summary>
    void WriteFixedStatus(string message, StringBuilder builder, Slice slcA, Slice slcB)
    {
        builder.Append(StringTable.GetString(-648322533));
    }

    /// <summary>
    /// The table pattern's first group selects the setting, and its second group carries the value.
    /// A command that does not match changes nothing.
    /// </summary>
    void ApplySliceSetting(string message, Slice slcA, Slice slcB)
    {
        var match = Regex.Match(message, StringTable.GetString(-648322524), RegexOptions.Compiled);
        if (!match.Success) return;

        // Filter changes are judged against slice A, or against slice B when A is missing.
        Slice slice = slcA;
        if (slice == null) slice = slcB;

        var tag = match.Groups[1].Value;
        bool applyFilter = false;

        if (tag == StringTable.GetString(-648322567))
        {
            string mode = match.Groups[2].Value;
            if (slcA != null) slcA.DemodMode = mode;
            // Slice B's mode is changed only when it sits on a different panadapter from A. Two
            // slices on one panadapter get the mode only through A.
            if (slcB != null && slcA?.Panadapter != slcB.Panadapter)
            {
                slcB.DemodMode = mode;
            }
        }
        else if (tag == StringTable.GetString(-648322578))
        {
            // Each of these filter tags applies only when the chosen slice is in one of its listed
            // modes. Otherwise the filter name is ignored.
            applyFilter = slice != null && (slice.DemodMode == StringTable.GetString(-648327493) || slice.DemodMode == StringTable.GetString(-648327503));
        }
        else if (tag == StringTable.GetString(-648322657))
        {
            applyFilter = slice != null && (slice.DemodMode == StringTable.GetString(-648327513) || slice.DemodMode == StringTable.GetString(-648327597));
        }
        else if (tag == StringTable.GetString(-648322671))
        {
            applyFilter = slice != null && slice.DemodMode == StringTable.GetString(-648328715);
        }
        else if (tag == StringTable.GetString(-648322685))
        {
            applyFilter = slice != null && (slice.DemodMode == StringTable.GetString(-648328724) || slice.DemodMode == StringTable.GetString(-648327586));
        }
        else if (tag == StringTable.GetString(-648322637))
        {
            // This tag applies the filter whatever the slice's mode.
            applyFilter = true;
        }
        else if (tag == StringTable.GetString(-648322650))
        {
            // Any AGC value not in the list falls back to Medium.
            var mode = AGCMode.Medium;
            string agc = match.Groups[2].Value;
            if (agc == StringTable.GetString(-648322735))
                mode = AGCMode.None;
            else if (agc == StringTable.GetString(-648330659))
                mode = AGCMode.Slow;
            else if (agc == StringTable.GetString(-648330574))
                mode = AGCMode.Fast;
            else if (agc == StringTable.GetString(-648330670))
                mode = AGCMode.Off;

            if (slcA != null)
            {
                slcA.AGCMode = mode;
            }
            if (slcB != null)
            {
                slcB.AGCMode = mode;
            }
        }
        else if (tag == StringTable.GetString(-648322724))
        {
            string band = match.Groups[2].Value;
            if (slcA != null)
            {
                // Two band names are translated into other stored names; any other value is stored
                // unchanged. WriteSliceStatus reverses the same translation when reporting.
                if (band.Equals(StringTable.GetString(-648322746)))
                {
                    slcA.Panadapter.Band = StringTable.GetString(-648326840);
                }
                else if (band.Equals(StringTable.GetString(-648322692)))
                {
                    slcA.Panadapter.Band = StringTable.GetString(-648326746);
                }
                else
                {
                    slcA.Panadapter.Band = band;
                }
            }

            if (slcB != null)
            {
                if (band.Equals(StringTable.GetString(-648322746)))
                {
                    slcB.Panadapter.Band = StringTable.GetString(-648326840);
                }
                else if (band.Equals(StringTable.GetString(-648322692)))
                {
                    slcB.Panadapter.Band = StringTable.GetString(-648326746);
                }
                else
                {
                    slcB.Panadapter.Band = band;
                }
            }
        }

        if (applyFilter && slice != null)
        {
            // The filter name is looked up in the nine preset names in order from 0 to 8, and the
            // first match wins. An unknown name returns without touching either slice.
            string filterName = match.Groups[2].Value;
            var preset = CreatePreset(slice.DemodMode, slcA, slcB);
            if (preset.Filter0Str == filterName) preset.ApplyPresetFilter(0);
            else if (preset.Filter1Str == filterName) preset.ApplyPresetFilter(1);
            else if (preset.Filter2Str == filterName) preset.ApplyPresetFilter(2);
            else if (preset.Filter3Str == filterName) preset.ApplyPresetFilter(3);
            else if (preset.Filter4Str == filterName) preset.ApplyPresetFilter(4);
            else if (preset.Filter5Str == filterName) preset.ApplyPresetFilter(5);
            else if (preset.Filter6Str == filterName) preset.ApplyPresetFilter(6);
            else if (preset.Filter7Str == filterName) preset.ApplyPresetFilter(7);
            else if (preset.Filter8Str == filterName) preset.ApplyPresetFilter(8);
            else return;
            // The preset's resulting edges are pushed to both slices, so A and B end up with the
            // same filter even if they differed before.
            int low = preset.FilterLow2;
            int high = preset.FilterHigh2;
            if (slcA != null) slcA.UpdateFilter(low, high);
            if (slcB != null) slcB.UpdateFilter(low, high);
        }
    }

    /// <summary>
    /// Builds filter presets for the given mode. When a slice is available, the preset is
    /// synchronized with that slice's current edges.
    /// </summary>
    RadioFilterViewModel CreatePreset(string demodMode, Slice slA, Slice slB)
    {
        Slice slc = slA;
        if (slc == null) slc = slB;
        RadioFilterViewModel preset = new RadioFilterViewModel();
        preset.Mode = demodMode;
        // LoadFromRadio is called even when both slices are null, as WriteSliceFilter does. In
        // that case only the mode's names are loaded.
        preset.LoadFromRadio(fradio, slc);
        preset.LoadFilterNames(demodMode);
        if (slc != null)
        {
            // The slice's current edges are copied in so that UpdatePresetIndex can find which
            // preset, if any, they match.
            preset.FilterLow2 = slc.FilterLow;
            preset.FilterHigh2 = slc.FilterHigh;
            preset.UpdatePresetIndex();
            // When the current edges match no preset, preset 4 is applied as the starting point.
            if (preset.PresetFilterIndex < 0)
                preset.ApplyPresetFilter(4);
        }


        return preset;
    }

    /// <summary>
    /// Reports one slice setting selected by the table pattern, reading slice A, or slice B when A
    /// is missing. With no slice, or no match, nothing is appended.
    /// </summary>
    void WriteSliceStatus(string message, StringBuilder builder, Slice slcA, Slice slcB)
    {
        Slice slice = slcA;
        if (slice == null) slice = slcB;
        if (slice == null) return;

        var match = Regex.Match(message, StringTable.GetString(-648322702), RegexOptions.Compiled);
        if (!match.Success) return;

        var tag = match.Groups[1].Value;
        string suffix = StringTable.GetString(-648322814);

        if (tag == StringTable.GetString(-648322567))
        {
            builder.Append(StringTable.GetString(-648322801) + slice.DemodMode + suffix);
        }
        else if (tag == StringTable.GetString(-648322724))
        {
            string band;
            // This is the reverse of the band translation in ApplySliceSetting, so a band set
            // through that translation is reported back under the name the client sent.
            if (slice.Panadapter.Band == StringTable.GetString(-648326746))
                band = StringTable.GetString(-648322692);
            else if (slice.Panadapter.Band == StringTable.GetString(-648326840))
                band = StringTable.GetString(-648322746);
            else
                band = slice.Panadapter.Band;
            builder.Append(StringTable.GetString(-648322758) + band + suffix);
        }
        else if (tag == StringTable.GetString(-648322650))
        {
            builder.Append(string.Format(StringTable.GetString(-648322771), slice.AGCMode));
        }
        else if (tag == StringTable.GetString(-648322578))
        {
            // For each filter tag, the width is reported only when the slice is in that tag's
            // modes. Otherwise a fixed text is appended.
            if (slice.DemodMode == StringTable.GetString(-648327493) || slice.DemodMode == StringTable.GetString(-648327503))
                builder.Append(StringTable.GetString(-648322851) + GetFilterDisplayString(slice) + suffix);
            else
                builder.Append(StringTable.GetString(-648322868));
        }
        else if (tag == StringTable.GetString(-648322671))
        {
            if (slice.DemodMode == StringTable.GetString(-648328715))
                builder.Append(StringTable.GetString(-648322822) + GetFilterDisplayString(slice) + suffix);
            else
                builder.Append(StringTable.GetString(-648322838));
        }
        else if (tag == StringTable.GetString(-648322685))
        {
            if (slice.DemodMode == StringTable.GetString(-648328724) || slice.DemodMode == StringTable.GetString(-648327586))
                builder.Append(StringTable.GetString(-648322919) + GetFilterDisplayString(slice) + suffix);
            else
                builder.Append(StringTable.GetString(-648322937));
        }
        else if (tag == StringTable.GetString(-648322657))
        {
            if (slice.DemodMode == StringTable.GetString(-648327513) || slice.DemodMode == StringTable.GetString(-648327597))
                builder.Append(StringTable.GetString(-648322892) + GetFilterDisplayString(slice) + suffix);
            else
                builder.Append(StringTable.GetString(-648322908));
        }
        else
        {
            // An unrecognized tag is echoed back, followed by a fixed text.
            builder.Append(match.Groups[1].Value + StringTable.GetString(-648322989));
        }
    }

    string GetFilterDisplayString(Slice slice)
    {
        string strFilterString;
        // The width ignores which edge is higher. Edges 100 and 2900 give 2800, shown as "2.8kHz";
        // 500 is shown as "500Hz"; 1000 as "1kHz", since "0.#" drops a zero decimal.
        int nWidth = Math.Abs(slice.FilterHigh - slice.FilterLow);

        if (nWidth < 1000)
            strFilterString = string.Format("{0}Hz", nWidth);
        else
        {
            double dValue = nWidth / 1000.0;
            strFilterString = dValue.ToString("0.#") + "kHz";
        }
        return strFilterString;
    }

    void WriteSliceFilter(string message, StringBuilder builder, Slice slcA, Slice slcB)
    {
        // The tag is the text between the first marker and the second marker. If the second marker
        // is missing, Substring gets a negative length and throws, which ends the client thread.
        int start = message.IndexOf(StringTable.GetString(-648322966));
        string tag = message.Substring(start + 1, message.IndexOf(StringTable.GetString(-648322974)) - start - 1);
        string result = string.Empty;
        string separator = StringTable.GetString(-648325956);

        Slice slice = slcA;
        if (slice == null) slice = slcB;

        if (tag == StringTable.GetString(-648322567))
        {
            if (slice != null)
            {
                // The mode list comes from the live slice. With no slice, the result stays empty.
                result = string.Join(separator, slice.ModeList);
            }
        }
        else if (tag == StringTable.GetString(-648322650))
        {
            // Lists four AGC values; Off is not among them.
            result = string.Format(StringTable.GetString(-648321071), AGCMode.None, AGCMode.Slow, AGCMode.Medium, AGCMode.Fast);
        }
        else if (tag == StringTable.GetString(-648322724))
        {
            result = StringTable.GetString(-648321029);
        }
        else if (tag == StringTable.GetString(-648323046))
        {
            result = StringTable.GetString(-648321149);
        }
        else if (tag == StringTable.GetString(-648323060))
        {
            // Each filter-list tag builds a preset for one fixed mode without slices and joins its
            // nine names, indexes 0 to 8.
            var preset = CreatePreset(StringTable.GetString(-648327503), null, null);
            result = string.Join(separator, preset.Filter0Str, preset.Filter1Str, preset.Filter2Str, preset.Filter3Str, preset.Filter4Str, preset.Filter5Str, preset.Filter6Str, preset.Filter7Str, preset.Filter8Str);
        }
        else if (tag == StringTable.GetString(-648323011))
        {
            var preset = CreatePreset(StringTable.GetString(-648327513), null, null);
            result = string.Join(separator, preset.Filter0Str, preset.Filter1Str, preset.Filter2Str, preset.Filter3Str, preset.Filter4Str, preset.Filter5Str, preset.Filter6Str, preset.Filter7Str, preset.Filter8Str);
        }
        else if (tag == StringTable.GetString(-648323025))
        {
            var preset = CreatePreset(StringTable.GetString(-648328724), null, null);
            result = string.Join(separator, preset.Filter0Str, preset.Filter1Str, preset.Filter2Str, preset.Filter3Str, preset.Filter4Str, preset.Filter5Str, preset.Filter6Str, preset.Filter7Str, preset.Filter8Str);
        }
        else if (tag == StringTable.GetString(-648321057))
        {
            var preset = CreatePreset(StringTable.GetString(-648328715), null, null);
            result = string.Join(separator, preset.Filter0Str, preset.Filter1Str, preset.Filter2Str, preset.Filter3Str, preset.Filter4Str, preset.Filter5Str, preset.Filter6Str, preset.Filter7Str, preset.Filter8Str);
        }

        // A tag matching no branch appends an empty string.
        builder.Append(result);
    }


    /// <summary>
    /// Answers one on/off query as "1" or "0" plus a suffix, taken from slice A, or B when A is
    /// missing. The transmit queries read their own slice directly, and the MOX query reads the
    /// radio.
    /// </summary>
    void WriteCheckStatus(string message, StringBuilder builder, Slice slcA, Slice slcB)
    {
        Slice slice = slcA;
        if (slice == null) slice = slcB;
        if (slice == null) return;

        var match = Regex.Match(message, StringTable.GetString(-648321154), RegexOptions.Compiled);
        if (!match.Success) return;

        var tag = match.Groups[1].Value;
        string suffix = StringTable.GetString(-648322814);

        if (tag == StringTable.GetString(-648321253))
            builder.Append((slice.NROn ? "1" : "0") + suffix);
        else if (tag == StringTable.GetString(-648321262))
            builder.Append((slice.NBOn ? "1" : "0") + suffix);
        else if (tag == StringTable.GetString(-648321271))
            builder.Append((slice.WNBOn ? "1" : "0") + suffix);
        else if (tag == StringTable.GetString(-648321217))
            builder.Append((slice.ANFOn ? "1" : "0") + suffix);
        else if (tag == StringTable.GetString(-648321227))
            builder.Append((slice.RITOn ? "1" : "0") + suffix);
        else if (tag == StringTable.GetString(-648321237))
            builder.Append((slice.XITOn ? "1" : "0") + suffix);
        else if (tag == StringTable.GetString(-648321247))
            builder.Append((fradio.MoxRadio ? "1" : "0") + suffix);
        else if (tag == StringTable.GetString(-648321320))
            builder.Append((slcA != null && slcA.IsTransmitSlice ? "1" : "0") + suffix);
        else if (tag == StringTable.GetString(-648321333))
            builder.Append((slcB != null && slcB.IsTransmitSlice ? "1" : "0") + suffix);
        else
            builder.Append(StringTable.GetString(-648321282));

    }

    /// <summary>
    /// Appends the same fixed text whatever the slices.
    /// </summary>
    void WriteAllClick(StringBuilder builder, Slice slcA, Slice slcB)
    {
        builder.Append(StringTable.GetString(-648321291));
    }

    /// <summary>
    /// Flips one feature chosen by the table pattern. Each slice is inverted separately, so slices
    /// that differ before a toggle still differ after it.
    /// </summary>
    void ToggleSliceFeature(string commStrings, Slice slcA, Slice slcB)
    {
        var match = Regex.Match(commStrings, StringTable.GetString(-648321400), RegexOptions.Compiled);
        if (!match.Success) return;

        var tag = match.Groups[1].Value;

        if (tag == StringTable.GetString(-648321247))
        {
            fradio.MoxRadio = !fradio.MoxRadio;
        }
        else if (tag == StringTable.GetString(-648321217))
        {
            if (slcA != null) slcA.ANFOn = !slcA.ANFOn;
            if (slcB != null) slcB.ANFOn = !slcB.ANFOn;
        }
        else if (tag == StringTable.GetString(-648321253))
        {
            if (slcA != null) slcA.NROn = !slcA.NROn;
            if (slcB != null) slcB.NROn = !slcB.NROn;
        }
        else if (tag == StringTable.GetString(-648321262))
        {
            if (slcA != null) slcA.NBOn = !slcA.NBOn;
            if (slcB != null) slcB.NBOn = !slcB.NBOn;
        }
        else if (tag == StringTable.GetString(-648321271))
        {
            if (slcA != null) slcA.WNBOn = !slcA.WNBOn;
            if (slcB != null) slcB.WNBOn = !slcB.WNBOn;
        }
        else if (tag == StringTable.GetString(-648321227))
        {
            if (slcA != null) slcA.RITOn = !slcA.RITOn;
            if (slcB != null) slcB.RITOn = !slcB.RITOn;
        }
        else if (tag == StringTable.GetString(-648321237))
        {
            if (slcA != null) slcA.XITOn = !slcA.XITOn;
            if (slcB != null) slcB.XITOn = !slcB.XITOn;
        }
        else if (tag == StringTable.GetString(-648321320))
        {
            // The transmit tags set the flag on their slice rather than toggling it, so repeating
            // the command has no further effect.
            if (slcA != null) slcA.IsTransmitSlice = true;
        }
        else if (tag == StringTable.GetString(-648321333))
        {
            if (slcB != null) slcB.IsTransmitSlice = true;
        }
    }

    /// <summary>
    /// Both slices stay null when no client is bound, or when the bound client cannot be found.
    /// Either case makes HandleOneClient send an empty reply.
    /// </summary>
    void GetTwoSlices(out Slice slcA, out Slice slcB)
    {
        slcA = null;
        slcB = null;
        if (!string.IsNullOrEmpty(fradio.BoundClientID))
        {
            GUIClient guiClient = fradio.FindGUIClientByClientID(fradio.BoundClientID);
            if (guiClient != null)
            {
                // Each slice is looked up by a letter from the string table, within the bound
                // client's handle only.
                slcA = fradio.FindSliceByLetter(StringTable.GetString(-648321371), guiClient.ClientHandle);
                slcB = fradio.FindSliceByLetter(StringTable.GetString(-648321443), guiClient.ClientHandle);
            }
        }
    }

}
