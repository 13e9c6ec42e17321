/*
 * Answers HTTP GET requests that read or change one slice of the radio held by
 * WebAppHost.GlobalRadio. Get checks the caller's IP, picks the slice by letter of the bound GUI
 * client, by single-digit index or as the active slice, and hands it to GetWorker, which switches
 * on the id command. A command usually treats an empty param as a read and otherwise applies a
 * set, a step or a toggle, then reads the value back and returns it as text through retFunc, which
 * also writes the verbose log. Numeric params are snapped, stepped or range-checked by shared
 * helpers, and rejected input is logged and ignored. The static FreqEntry buffer is the only state
 * kept between requests.
 */
using Flex.Smoothlake.FlexLib;
using FRStack.Model;
using FRStack.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace FRStack.OWIN
{
    /// <summary>
    /// Instances keep no fields of their own. The only state that outlives a request is the static
    /// FreqEntry buffer, so each request sees whatever earlier requests typed into it, whichever
    /// slice or caller they addressed.
    /// </summary>
    public class ActiveSliceController : ApiController
    {
        /// <summary>
        /// Shared freq entry value between rest requests
        /// </summary>
        public static string FreqEntry { get; set; }

        /// <summary>
        /// Returns retval unchanged, so each command can log and produce its reply in one
        /// expression. The trace line is written only when restLog exists and its switch level
        /// includes Verbose. The slot labelled IP receives the letter argument, or "?" when it is
        /// null. A null retval is logged as "[null]" but is still returned as null.
        /// </summary>
        private string retFunc(string id, string param, string letter, string retval)
        {
            if (FRStackController.restLog != null && FRStackController.restLog.Switch.Level.HasFlag(SourceLevels.Verbose))
                FRStackController.restLog.TraceEvent(TraceEventType.Verbose, 101, "{0} IP: {1} ID: {2} PARAM: {3} RETURN: {4}",
                    DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss.fff"), letter ?? "?", id, param ?? string.Empty, retval ?? "[null]");
            return retval;
        }

        /// <summary>
        /// Entry point for every GET. The slice comes from one else-if chain: a one-character
        /// letter, when a GUI client is bound, is looked up among that client's slices; failing
        /// that, a one-character index is looked up by number; failing that, the active slice is
        /// used. Once the letter branch is taken, a letter that matches no slice gives "NoAction".
        /// The index and the active slice are not tried as fallbacks.
        /// </summary>
        [HttpGet]
        public async Task<object> Get(string id, string param = null, string letter = null, string index = null)
        {
            // The caller's IP is checked before anything touches the radio. A refused caller gets
            // an UnauthorizedAccessException, not a string reply.
            if (!WebAppHost.AllowIP(this.RequestContext))
                throw new UnauthorizedAccessException();

            var fradio = WebAppHost.GlobalRadio;

            // With no radio connected or an empty id, the request returns an empty string and
            // never reaches GetWorker.
            if (fradio != null && !string.IsNullOrEmpty(id))
            {
                // This branch needs both conditions: a letter of exactly one character and a
                // non-empty BoundClientID. A letter such as "AB", or any letter when no client is
                // bound, drops through to the index and active-slice branches.
                if (!string.IsNullOrEmpty(letter) && letter.Length == 1 && !string.IsNullOrEmpty(fradio.BoundClientID))
                {
                    var g = fradio.FindGUIClientByClientID(fradio.BoundClientID);
                    if (g != null)
                    {
                        // The letter is uppercased here, so "a" and "A" find the same slice. The
                        // search covers only slices owned by the bound client's handle.
                        var s = fradio.FindSliceByLetter(letter.ToUpper(), g.ClientHandle);
                        if (s != null)
                            return await GetWorker(fradio, s, id, param);
                    }
                }
                else if (!string.IsNullOrEmpty(index) && index.Length == 1)
                {
                    // index is limited to one character, so only slice numbers 0 to 9 can be
                    // addressed. A non-digit character makes Convert.ToInt32 throw, and nothing in
                    // this method catches it.
                    var s = fradio.FindSliceByIndex(Convert.ToInt32(index));
                    if (s != null)
                        return await GetWorker(fradio, s, id, param);
                }
                else if (fradio.ActiveSlice != null)
                {
                    var s = fradio.ActiveSlice;
                    return await GetWorker(fradio, s, id, param);
                }
                // Reached when a letter or index was given but matched no slice, or when no slice
                // is active. The id is still logged, with "NoAction" as the reply.
                return retFunc(id, param, letter, "NoAction");
            }
            return retFunc(id, param, letter, string.Empty);
        }

        /// <summary>
        /// Dispatches on id. The id is uppercased first, so commands are case-insensitive. Most
        /// cases share one shape: an empty param only reads, a non-empty param changes the slice,
        /// and the final state is read back from s, so the reply reflects what the slice object
        /// holds after the change. Every call from Get passes a non-null slice. Cases that leave
        /// retVal null end in the empty-string return at the bottom.
        /// </summary>
        protected async Task<object> GetWorker(Radio fradio, Slice s, string id, string param)
        {
            // Stays null for MEMORYLOAD, RECALLLOAD and MEMORYADD, and for BW when the slice has
            // no panadapter. Those requests therefore reply with an empty string.
            object retVal = null;
            // Scratch string used by BW, both as its switch value and as its reply, and by
            // SCANSTART to build its reply.
            string sCmd = null;

            string sid = id.ToUpper();
            switch (sid)
            {
                // slice info
                case "X":
                    // Returns a model object rather than a string and does not go through retFunc,
                    // so this command leaves no verbose log entry.
                    retVal = new Models.SliceInfo(s);
                    break;

                // return slice letter / index
                case "#":
                    // For example, a slice with letter "A" and index 0 replies "A0".
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}{1}", s.Letter, s.Index));
                    break;

                case "ACTIVE":
                    // Only "1" has an effect. "0" or any other param does not clear Active, and
                    // the reply simply reports the current state.
                    if (param == "1")
                        s.Active = true;
                    retVal = retFunc(id, param, s?.Letter, s.Active ? "ON" : "OFF");
                    break;

                // Every on/off command below uses the same parsing: NR, NB, WNB, ANF, APF, SQ, MU,
                // DIVERSITY, LOCK, RECORD, PLAY, XIT and RIT. "1" sets the flag, "0" clears it,
                // and any other integer toggles it. A param that is not an integer makes
                // Convert.ToInt32 throw out of GetWorker, since no try surrounds it.
                case "TX":
                    if (!string.IsNullOrEmpty(param))
                    {
                        if (string.Compare(param, "1", true) == 0)
                        {
                            s.IsTransmitSlice = true;
                        }
                        else if (string.Compare(param, "0", true) == 0)
                        {
                            s.IsTransmitSlice = false;
                        }
                        else
                        {
                            // Reached by forms such as "01" or "00", which still parse to 1 or 0,
                            // and by every other integer.
                            int iret = Convert.ToInt32(param);
                            switch(iret)
                            {
                                case 0:
                                    s.IsTransmitSlice = false;
                                    break;

                                case 1:
                                    s.IsTransmitSlice = true;
                                    break;

                                default:
                                    // Any integer other than 0 or 1, such as "2" or "-1", flips
                                    // the flag. A slice that is not transmitting becomes the
                                    // transmit slice.
                                    s.IsTransmitSlice = s.IsTransmitSlice ? false : true;
                                    break;
                            }
                        }
                    }
                    // Read after any change, so "ON" or "OFF" reports the flag as the slice object
                    // now holds it.
                    retVal = retFunc(id, param, s?.Letter, s.IsTransmitSlice ? "ON" : "OFF");
                    break;

                case "FREQ":
                    // Selects the reply precision. It changes only when param is a single digit,
                    // so set and dial commands reply in the default format.
                    int freqDigits = 6;
                    if (!string.IsNullOrEmpty(param))
                    {
                        string val = param.ToUpper();
                        switch (val)
                        {
                            case "UP":
                                if (s != null)
                                {
                                    //Dial up one tune step
                                    int hzStep = s.TuneStep;
                                    // The frequency is handled as whole Hz so the step arithmetic
                                    // is exact: Freq is in MHz, so 14.074123 becomes 14074123.
                                    // With a 100 Hz step the remainder is 23, and the next line
                                    // adds 77, landing on 14074200 (14.0742 MHz). An already
                                    // aligned 14074100 has remainder 0 and moves a full step to
                                    // 14074200.
                                    int iFreq = (int)Math.Round((s.Freq * 1000000));
                                    int remStep = iFreq % hzStep;
                                    iFreq += (hzStep - remStep);
                                    // Multiplying by 0.000001 turns the Hz value back into MHz for
                                    // the slice.
                                    s.Freq = (iFreq * 0.000001);
                                }
                                break;

                            case "DOWN":
                                if (s != null)
                                {
                                    //Dial down one tune step
                                    int hzStep = s.TuneStep;
                                    int iFreq = (int)Math.Round((s.Freq * 1000000));
                                    int remStep = iFreq % hzStep;
                                    // Down mirrors up. An unaligned frequency drops to the step
                                    // below it, and an aligned one moves a whole step. With a 100
                                    // Hz step, 14074123 loses its remainder 23 and becomes
                                    // 14074100, while 14074100 becomes 14074000.
                                    iFreq -= (remStep == 0 ? hzStep : remStep);
                                    s.Freq = (iFreq * 0.000001);
                                }
                                break;

                            default:
                                // A parse or arithmetic failure in any of the three forms below is
                                // swallowed by the empty catch. The reply then shows the unchanged
                                // frequency.
                                try
                                {
                                    // A lone digit only selects the reply format and never tunes.
                                    // Only digits 1 to 6 are mapped in the format switch, so "0"
                                    // and "7" to "9" leave the reply empty.
                                    if (param.Length == 1 && char.IsDigit(param[0]))
                                    {
                                        //Number of digits in the returned value
                                        freqDigits = int.Parse(param.Substring(0, 1));
                                    }
                                    else if (param.Length > 1 && (param[0] == '+' || param[0] == ' ' || param[0] == '-'))
                                    {
                                        //Dial Step
                                        double dVal = double.Parse(param);
                                        // A leading space is accepted alongside '+' and '-', so a
                                        // '+' that arrives as a space after query decoding still
                                        // dials up. double.Parse uses the current culture and
                                        // accepts the leading space. The rounded magnitude is the
                                        // step in Hz, and its sign picks the direction.
                                        int signVal = (int)Math.Round(dVal);
                                        int iVal = Math.Abs(signVal);
                                        int iFreq = (int)Math.Round((s.Freq * 1000000));
                                        // Same snapping as UP and DOWN, but with the requested
                                        // step. At 7074300 Hz, "+500" finds remainder 300 and
                                        // moves to 7074500, and "-500" moves to 7074000. A step
                                        // that rounds to 0, such as "+0", divides by zero here,
                                        // and the catch leaves the frequency untouched.
                                        int remStep = iFreq % iVal;
                                        // signVal equals its own absolute value only when it is
                                        // zero or positive, so this test picks the direction.
                                        if (signVal == iVal)
                                        {
                                            //Dial up
                                            iFreq += (iVal - remStep); // always moves up to next mod Hz
                                        }
                                        else
                                        {
                                            //Dial down
                                            iFreq -= (remStep == 0 ? iVal : remStep); // always moves down to next mod Hz
                                        }
                                        // For example, 7074500 Hz is stored as 7.0745 MHz.
                                        s.Freq = (iFreq * 0.000001);
                                    }
                                    else
                                    {
                                        //Get value (commands default to MHz)
                                        double dVal = Convert.ToDouble(param, System.Globalization.NumberFormatInfo.InvariantInfo);
                                        // Values above 20000 are read as Hz and rounded to whole
                                        // Hz first, so "14074000" becomes 14.074 MHz. Smaller
                                        // values such as "14.074" or "7.1" are taken as MHz
                                        // unchanged.
                                        if (dVal > 20000d)
                                        {
                                            //Convert Hz to MHz
                                            double dfreq = Math.Round(dVal);
                                            dVal = (dfreq * 0.000001);
                                        }
                                        s.Freq = dVal;
                                    }
                                }
                                catch
                                {
                                }
                                break;
                        }
                    }
                    string freqRet = string.Empty;
                    // Cases 1 to 5 give fixed decimals, so 14.074 with 5 becomes "14.07400". Case
                    // 6 uses default double formatting, which drops trailing zeros and returns
                    // "14.074".
                    switch (freqDigits)
                    {
                        case 1:
                            freqRet = string.Format("{0:F1}", s.Freq);
                            break;
                        case 2:
                            freqRet = string.Format("{0:F2}", s.Freq);
                            break;
                        case 3:
                            freqRet = string.Format("{0:F3}", s.Freq);
                            break;
                        case 4:
                            freqRet = string.Format("{0:F4}", s.Freq);
                            break;
                        case 5:
                            freqRet = string.Format("{0:F5}", s.Freq);
                            break;
                        case 6:
                            freqRet = string.Format("{0}", s.Freq);
                            break;
                    }
                    retVal = retFunc(id, param, s?.Letter, freqRet);
                    break;

                // Builds a frequency one key at a time in the static FreqEntry buffer, which every
                // request and every slice shares, then tunes this slice when "E" arrives.
                case "FREQE":
                    if (!string.IsNullOrEmpty(param))
                    {
                        try
                        {
                            var cmd = param.ToUpper();
                            switch (cmd)
                            {
                                case "E":
                                    if (!string.IsNullOrEmpty(FreqEntry))
                                    {
                                        // The buffer is taken as MHz with no Hz conversion, unlike
                                        // FREQ. Parsing runs before the buffer is cleared, so a
                                        // buffer that fails to parse, such as "." alone, stays in
                                        // place and the catch swallows the error. Sending "1",
                                        // "4", ".", "0", "7", "4" and then "E" tunes to 14.074.
                                        var dFreq = Convert.ToDouble(FreqEntry, System.Globalization.NumberFormatInfo.InvariantInfo);
                                        FreqEntry = string.Empty;
                                        s.Freq = dFreq;
                                    }
                                    break;

                                case "B":
                                    FreqEntry = string.Empty;
                                    break;

                                default:
                                    // Only the first character of param is used, so "14" appends
                                    // just "1". Other characters append nothing but still go
                                    // through the double-point check below.
                                    bool isDigit = char.IsDigit(param[0]);
                                    bool isPoint = param[0] == '.';
                                    if (isDigit || isPoint)
                                    {
                                        // If FreqEntry is null, string concatenation treats it as
                                        // empty, so the first digit yields a one-character buffer.
                                        // When the buffer is null and nothing was appended, the
                                        // IndexOf call below throws, the catch leaves the buffer
                                        // null, and the reply maps null to an empty string.
                                        FreqEntry += param[0].ToString();
                                    }
                                    // The buffer is wiped when it gets a second '.', which no
                                    // frequency has; one decimal point is kept for "E".
                                    if (FreqEntry.IndexOf(".") != FreqEntry.LastIndexOf("."))
                                    {
                                        FreqEntry = string.Empty;
                                    }
                                    break;
                            }
                        }
                        catch
                        {
                        }
                    }
                    // The reply is the buffer as typed so far, not the slice frequency.
                    retVal = retFunc(id, param, s?.Letter, FreqEntry ?? string.Empty);
                    break;

                // UP and DOWN are left to RadioHotkeyHelper. A number is applied only if it
                // appears in the slice's TuneStepList.
                case "FSTEP":
                    if (!string.IsNullOrEmpty(param))
                    {
                        string val = param.ToUpper();
                        switch (val)
                        {
                            case "UP":
                                RadioHotkeyHelper.HotkeyStepInc(s);
                                break;
                            case "DOWN":
                                RadioHotkeyHelper.HotkeyStepDec(s);
                                break;
                            default:
                                try
                                {
                                    // RangeCheck returns 0, one below its low bound of 1, for text
                                    // or for values outside 1..15000, and the test below rejects
                                    // that. For example, with TuneStepList holding 10, 100 and
                                    // 1000, "500" leaves TuneStep as it was, because it is not in
                                    // the list.
                                    int profileStep = RangeCheck(1, 15000, param);
                                    if (profileStep >= 1)
                                    {
                                        var profileSteps = s.TuneStepList;
                                        // The loop stops at the first match. When the value equals
                                        // the current step, the loop runs to its end without
                                        // changing anything.
                                        for (int i = 0; i < profileSteps.Length; i++)
                                        {
                                            if (profileSteps[i] == profileStep && s.TuneStep != profileStep)
                                            {
                                                s.TuneStep = profileStep;
                                                break;
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                }
                                break;
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}", s.TuneStep));
                    break;

                // UP calls the Prev helper and DOWN calls the Next helper. Any other text is
                // handed to setSModeValue uppercased and trimmed, so " usb " and "USB" make the
                // same request. The reply is DemodMode, or an empty string when it is null.
                case "MODE":
                    if (!string.IsNullOrEmpty(param))
                    {
                        string val = param.ToUpper();
                        switch (val)
                        {
                            case "UP":
                                RadioHotkeyHelper.HotkeySModePrev(s);
                                break;

                            case "DOWN":
                                RadioHotkeyHelper.HotkeySModeNext(s);
                                break;

                            default:
                                RadioHotkeyHelper.setSModeValue(param.ToUpper().Trim(), s);
                                break;
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, s.DemodMode ?? string.Empty);
                    break;

                // NROn uses the TX parsing: "1" on, "0" off, and any other integer toggles it.
                case "NR":
                    if (!string.IsNullOrEmpty(param))
                    {
                        if (string.Compare(param, "1", true) == 0)
                        {
                            s.NROn = true;
                        }
                        else if (string.Compare(param, "0", true) == 0)
                        {
                            s.NROn = false;
                        }
                        else
                        {
                            int iret = Convert.ToInt32(param);
                            switch (iret)
                            {
                                case 0:
                                    s.NROn = false;
                                    break;

                                case 1:
                                    s.NROn = true;
                                    break;

                                default:
                                    s.NROn = s.NROn ? false : true;
                                    break;
                            }
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, s.NROn ? "ON" : "OFF");
                    break;

                // The level commands NRL, NBL, WNBL, ANFL, APFL, SQL, VOL and PAN share this
                // scheme on a 0..100 scale. UP and DOWN move to the next multiple of 10. Otherwise
                // IncrementCheck is tried first, so a bare value whose magnitude is 1, 2, 5, 10,
                // 20, 25 or 50 counts as a step: "10" means +10, not level 10. Anything else goes
                // to RangeCheck and becomes the level if it lies within 0..100, as "30" or "0" do.
                // Each such absolute value also leaves an INCREMENT-ERROR log entry.
                case "NRL":
                    if (!string.IsNullOrEmpty(param))
                    {
                        string val = param.ToUpper();
                        switch (val)
                        {
                            case "UP":
                                // The guard only stops stepping up from 100 itself. From below, a
                                // +10 snap lands at most on 100, because 10 divides 100: 95 goes
                                // to 100 and 40 goes to 50.
                                if (s.NRLevel < 100)
                                {
                                    s.NRLevel = ActiveSliceController.boundNumber(s.NRLevel, 10, 10);
                                }
                                break;

                            case "DOWN":
                                // From any level above 0, the snap lands at 0 or above. For
                                // example, 7 goes to 0 and 30 goes to 20.
                                if (s.NRLevel > 0)
                                {
                                    s.NRLevel = ActiveSliceController.boundNumber(s.NRLevel, -10, 10);
                                }
                                break;
                            default:
                                int? iretn = IncrementCheck(param);
                                // Comparisons on a null int? are false, so a null from
                                // IncrementCheck skips both step branches and reaches the absolute
                                // path. Every allowed increment divides 100, so stepping up from a
                                // non-negative level below 100 lands at most on 100. For example,
                                // 90 with "+25" gives 100, and 80 with "50" gives 100.
                                if (iretn >= 1)
                                {
                                    if (s.NRLevel < 100)
                                    {
                                        s.NRLevel = ActiveSliceController.boundNumber(
                                            s.NRLevel, iretn.Value, iretn.Value);
                                    }
                                }
                                else if (iretn <= -1)
                                {
                                    // A negative delta drops to the multiple below. For example, 3
                                    // with "-5" becomes 0, and 45 with "-20" becomes 40.
                                    if (s.NRLevel > 0)
                                    {
                                        s.NRLevel = ActiveSliceController.boundNumber(
                                            s.NRLevel, iretn.Value, Math.Abs(iretn.Value));
                                    }
                                }
                                else
                                {
                                    // RangeCheck yields -1 for anything unparsable or outside
                                    // 0..100, so those params leave the level unchanged.
                                    int irets = RangeCheck(0, 100, param);
                                    if (irets >= 0)
                                    {
                                        s.NRLevel = irets;
                                    }
                                }
                                break;
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}", s.NRLevel));
                    break;

                // NBOn follows the same 1/0/toggle parsing as TX.
                case "NB":
                    if (!string.IsNullOrEmpty(param))
                    {
                        if (string.Compare(param, "1", true) == 0)
                        {
                            s.NBOn = true;
                        }
                        else if (string.Compare(param, "0", true) == 0)
                        {
                            s.NBOn = false;
                        }
                        else
                        {
                            int iret = Convert.ToInt32(param);
                            switch (iret)
                            {
                                case 0:
                                    s.NBOn = false;
                                    break;

                                case 1:
                                    s.NBOn = true;
                                    break;

                                default:
                                    s.NBOn = s.NBOn ? false : true;
                                    break;
                            }
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, s.NBOn ? "ON" : "OFF");
                    break;

                // NBLevel uses the same 0..100 scheme as NRL. For example, NBLevel 63 with "DOWN"
                // snaps to 60, and with "+5" it moves to 65.
                case "NBL":
                    if (!string.IsNullOrEmpty(param))
                    {
                        string val = param.ToUpper();
                        switch (val)
                        {
                            case "UP":
                                if (s.NBLevel < 100)
                                {
                                    s.NBLevel = ActiveSliceController.boundNumber(s.NBLevel, 10, 10);
                                }
                                break;

                            case "DOWN":
                                if (s.NBLevel > 0)
                                {
                                    s.NBLevel = ActiveSliceController.boundNumber(s.NBLevel, -10, 10);
                                }
                                break;

                            default:
                                int? iretn = IncrementCheck(param);
                                if (iretn >= 1)
                                {
                                    if (s.NBLevel < 100)
                                    {
                                        s.NBLevel = ActiveSliceController.boundNumber(
                                            s.NBLevel, iretn.Value, iretn.Value);
                                    }
                                }
                                else if (iretn <= -1)
                                {
                                    if (s.NBLevel > 0)
                                    {
                                        s.NBLevel = ActiveSliceController.boundNumber(
                                            s.NBLevel, iretn.Value, Math.Abs(iretn.Value));
                                    }
                                }
                                else
                                {
                                    int irets = RangeCheck(0, 100, param);
                                    if (irets >= 0)
                                    {
                                        s.NBLevel = irets;
                                    }
                                }
                                break;
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}", s.NBLevel));
                    break;

                // WNBOn follows the same 1/0/toggle parsing as TX.
                case "WNB":
                    if (!string.IsNullOrEmpty(param))
                    {
                        if (string.Compare(param, "1", true) == 0)
                        {
                            s.WNBOn = true;
                        }
                        else if (string.Compare(param, "0", true) == 0)
                        {
                            s.WNBOn = false;
                        }
                        else
                        {
                            int iret = Convert.ToInt32(param);
                            switch (iret)
                            {
                                case 0:
                                    s.WNBOn = false;
                                    break;

                                case 1:
                                    s.WNBOn = true;
                                    break;

                                default:
                                    s.WNBOn = s.WNBOn ? false : true;
                                    break;
                            }
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, s.WNBOn ? "ON" : "OFF");
                    break;

                // WNBLevel follows the NRL rules. For example, "-25" from 60 gives 50, and from 50
                // it gives 25.
                case "WNBL":
                    if (!string.IsNullOrEmpty(param))
                    {
                        string val = param.ToUpper();
                        switch (val)
                        {
                            case "UP":
                                if (s.WNBLevel < 100)
                                {
                                    s.WNBLevel = ActiveSliceController.boundNumber(s.WNBLevel, 10, 10);
                                }
                                break;

                            case "DOWN":
                                if (s.WNBLevel > 0)
                                {
                                    s.WNBLevel = ActiveSliceController.boundNumber(s.WNBLevel, -10, 10);
                                }
                                break;

                            default:
                                int? iretn = IncrementCheck(param);
                                if (iretn >= 1)
                                {
                                    if (s.WNBLevel < 100)
                                    {
                                        s.WNBLevel = ActiveSliceController.boundNumber(
                                            s.WNBLevel, iretn.Value, iretn.Value);
                                    }
                                }
                                else if (iretn <= -1)
                                {
                                    if (s.WNBLevel > 0)
                                    {
                                        s.WNBLevel = ActiveSliceController.boundNumber(
                                            s.WNBLevel, iretn.Value, Math.Abs(iretn.Value));
                                    }
                                }
                                else
                                {
                                    int irets = RangeCheck(0, 100, param);
                                    if (irets >= 0)
                                    {
                                        s.WNBLevel = irets;
                                    }
                                }
                                break;
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}", s.WNBLevel));
                    break;

                // ANFOn follows the same 1/0/toggle parsing as TX.
                case "ANF":
                    if (!string.IsNullOrEmpty(param))
                    {
                        if (string.Compare(param, "1", true) == 0)
                        {
                            s.ANFOn = true;
                        }
                        else if (string.Compare(param, "0", true) == 0)
                        {
                            s.ANFOn = false;
                        }
                        else
                        {
                            int iret = Convert.ToInt32(param);
                            switch (iret)
                            {
                                case 0:
                                    s.ANFOn = false;
                                    break;

                                case 1:
                                    s.ANFOn = true;
                                    break;

                                default:
                                    s.ANFOn = s.ANFOn ? false : true;
                                    break;
                            }
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, s.ANFOn ? "ON" : "OFF");
                    break;

                // ANFLevel follows the NRL rules. "UP" from 100 does nothing because of the < 100
                // guard. "100" sets the level directly, because 100 is not an allowed increment.
                case "ANFL":
                    if (!string.IsNullOrEmpty(param))
                    {
                        string val = param.ToUpper();
                        switch (val)
                        {
                            case "UP":
                                if (s.ANFLevel < 100)
                                {
                                    s.ANFLevel = ActiveSliceController.boundNumber(s.ANFLevel, 10, 10);
                                }
                                break;

                            case "DOWN":
                                if (s.ANFLevel > 0)
                                {
                                    s.ANFLevel = ActiveSliceController.boundNumber(s.ANFLevel, -10, 10);
                                }
                                break;

                            default:
                                int? iretn = IncrementCheck(param);
                                if (iretn >= 1)
                                {
                                    if (s.ANFLevel < 100)
                                    {
                                        s.ANFLevel = ActiveSliceController.boundNumber(
                                            s.ANFLevel, iretn.Value, iretn.Value);
                                    }
                                }
                                else if (iretn <= -1)
                                {
                                    if (s.ANFLevel > 0)
                                    {
                                        s.ANFLevel = ActiveSliceController.boundNumber(
                                            s.ANFLevel, iretn.Value, Math.Abs(iretn.Value));
                                    }
                                }
                                else
                                {
                                    int irets = RangeCheck(0, 100, param);
                                    if (irets >= 0)
                                    {
                                        s.ANFLevel = irets;
                                    }
                                }
                                break;
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}", s.ANFLevel));
                    break;

                // APFOn follows the same 1/0/toggle parsing as TX.
                case "APF":
                    if (!string.IsNullOrEmpty(param))
                    {
                        if (string.Compare(param, "1", true) == 0)
                        {
                            s.APFOn = true;
                        }
                        else if (string.Compare(param, "0", true) == 0)
                        {
                            s.APFOn = false;
                        }
                        else
                        {
                            int iret = Convert.ToInt32(param);
                            switch (iret)
                            {
                                case 0:
                                    s.APFOn = false;
                                    break;

                                case 1:
                                    s.APFOn = true;
                                    break;

                                default:
                                    s.APFOn = s.APFOn ? false : true;
                                    break;
                            }
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, s.APFOn ? "ON" : "OFF");
                    break;

                // APFLevel follows the NRL rules. "2" is an increment, so a level of 41 becomes
                // 42; the level is not set to 2.
                case "APFL":
                    if (!string.IsNullOrEmpty(param))
                    {
                        string val = param.ToUpper();
                        switch (val)
                        {
                            case "UP":
                                if (s.APFLevel < 100)
                                {
                                    s.APFLevel = ActiveSliceController.boundNumber(s.APFLevel, 10, 10);
                                }
                                break;

                            case "DOWN":
                                if (s.APFLevel > 0)
                                {
                                    s.APFLevel = ActiveSliceController.boundNumber(s.APFLevel, -10, 10);
                                }
                                break;

                            default:
                                int? iretn = IncrementCheck(param);
                                if (iretn >= 1)
                                {
                                    if (s.APFLevel < 100)
                                    {
                                        s.APFLevel = ActiveSliceController.boundNumber(
                                            s.APFLevel, iretn.Value, iretn.Value);
                                    }
                                }
                                else if (iretn <= -1)
                                {
                                    if (s.APFLevel > 0)
                                    {
                                        s.APFLevel = ActiveSliceController.boundNumber(
                                            s.APFLevel, iretn.Value, Math.Abs(iretn.Value));
                                    }
                                }
                                else
                                {
                                    int irets = RangeCheck(0, 100, param);
                                    if (irets >= 0)
                                    {
                                        s.APFLevel = irets;
                                    }
                                }
                                break;
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}", s.APFLevel));
                    break;

                // SquelchOn follows the same 1/0/toggle parsing as TX.
                case "SQ":
                    if (!string.IsNullOrEmpty(param))
                    {
                        if (string.Compare(param, "1", true) == 0)
                        {
                            s.SquelchOn = true;

                        }
                        else if (string.Compare(param, "0", true) == 0)
                        {
                            s.SquelchOn = false;
                        }
                        else
                        {
                            int iret = Convert.ToInt32(param);
                            switch (iret)
                            {
                                case 0:
                                    s.SquelchOn = false;
                                    break;

                                case 1:
                                    s.SquelchOn = true;
                                    break;

                                default:
                                    s.SquelchOn = s.SquelchOn ? false : true;
                                    break;
                            }
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, s.SquelchOn ? "ON" : "OFF");
                    break;

                // SquelchLevel follows the NRL rules. "-1" from 20 gives 19. A value such as "101"
                // fails RangeCheck and leaves the level unchanged.
                case "SQL":
                    if (!string.IsNullOrEmpty(param))
                    {
                        string val = param.ToUpper();
                        switch (val)
                        {
                            case "UP":
                                if (s.SquelchLevel < 100)
                                {
                                    s.SquelchLevel = ActiveSliceController.boundNumber(s.SquelchLevel, 10, 10);
                                }
                                break;

                            case "DOWN":
                                if (s.SquelchLevel > 0)
                                {
                                    s.SquelchLevel = ActiveSliceController.boundNumber(s.SquelchLevel, -10, 10);
                                }
                                break;

                            default:
                                int? iretn = IncrementCheck(param);
                                if (iretn >= 1)
                                {
                                    if (s.SquelchLevel < 100)
                                    {
                                        s.SquelchLevel = ActiveSliceController.boundNumber(
                                            s.SquelchLevel, iretn.Value, iretn.Value);
                                    }
                                }
                                else if (iretn <= -1)
                                {
                                    if (s.SquelchLevel > 0)
                                    {
                                        s.SquelchLevel = ActiveSliceController.boundNumber(
                                            s.SquelchLevel, iretn.Value, Math.Abs(iretn.Value));
                                    }
                                }
                                else
                                {
                                    int irets = RangeCheck(0, 100, param);
                                    if (irets >= 0)
                                    {
                                        s.SquelchLevel = irets;
                                    }
                                }
                                break;
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}", s.SquelchLevel));
                    break;

                // Mutes or unmutes this slice with the TX-style parsing. MUTEM, by contrast, names
                // its slice by number in param.
                case "MU":
                    if (!string.IsNullOrEmpty(param))
                    {
                        if (string.Compare(param, "1", true) == 0)
                        {
                            s.Mute = true;
                        }
                        else if (string.Compare(param, "0", true) == 0)
                        {
                            s.Mute = false;
                        }
                        else
                        {
                            int iret = Convert.ToInt32(param);
                            switch (iret)
                            {
                                case 0:
                                    s.Mute = false;
                                    break;

                                case 1:
                                    s.Mute = true;
                                    break;

                                default:
                                    s.Mute = s.Mute ? false : true;
                                    break;
                            }
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, s.Mute ? "ON" : "OFF");
                    break;

                // param is a slice number from 0 to 7, independent of the slice s that Get chose.
                // The reply is "ON" or "OFF" from HotkeyMuteSlc. It is empty when that call
                // returns null, when the number is out of range, or when param does not parse.
                case "MUTEM": // Mute slices
                    string muteRet = string.Empty;
                    if (!string.IsNullOrEmpty(param))
                    {
                        try
                        {
                            var iret = Convert.ToInt32(param);
                            if ((iret >= 0) && (iret < 8))
                            {
                                var bRet = RadioHotkeyHelper.HotkeyMuteSlc(iret);
                                if (bRet != null)
                                {
                                    muteRet = bRet == true ? "ON" : "OFF";
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, muteRet ?? string.Empty);
                    break;

                // AudioGain follows the NRL rules. For example, "DOWN" from 7 goes to 0, the
                // multiple of 10 below it.
                case "VOL":
                    if (!string.IsNullOrEmpty(param))
                    {
                        string val = param.ToUpper();
                        switch (val)
                        {
                            case "UP":
                                if (s.AudioGain < 100)
                                {
                                    s.AudioGain = ActiveSliceController.boundNumber(s.AudioGain, 10, 10);
                                }
                                break;

                            case "DOWN":
                                if (s.AudioGain > 0)
                                {
                                    s.AudioGain = ActiveSliceController.boundNumber(s.AudioGain, -10, 10);
                                }
                                break;

                            default:
                                int? iretn = IncrementCheck(param);
                                if (iretn >= 1)
                                {
                                    if (s.AudioGain < 100)
                                    {
                                        s.AudioGain = ActiveSliceController.boundNumber(
                                            s.AudioGain, iretn.Value, iretn.Value);
                                    }
                                }
                                else if (iretn <= -1)
                                {
                                    if (s.AudioGain > 0)
                                    {
                                        s.AudioGain = ActiveSliceController.boundNumber(
                                            s.AudioGain, iretn.Value, Math.Abs(iretn.Value));
                                    }
                                }
                                else
                                {
                                    int irets = RangeCheck(0, 100, param);
                                    if (irets >= 0)
                                    {
                                        s.AudioGain = irets;
                                    }
                                }

                                break;
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}", s.AudioGain));
                    break;

                // AudioPan sits on the same 0..100 scale. "UP" from 50 gives 60, and "50" steps by
                // +50 to 100.
                case "PAN":
                    if (!string.IsNullOrEmpty(param))
                    {
                        string val = param.ToUpper();
                        switch (val)
                        {
                            case "UP":
                                if (s.AudioPan < 100)
                                {
                                    s.AudioPan = ActiveSliceController.boundNumber(s.AudioPan, 10, 10);
                                }
                                break;

                            case "DOWN":
                                if (s.AudioPan > 0)
                                {
                                    s.AudioPan = ActiveSliceController.boundNumber(s.AudioPan, -10, 10);
                                }
                                break;

                            default:
                                int? iretn = IncrementCheck(param);
                                if (iretn >= 1)
                                {
                                    if (s.AudioPan < 100)
                                    {
                                        s.AudioPan = ActiveSliceController.boundNumber(
                                            s.AudioPan, iretn.Value, iretn.Value);
                                    }
                                }
                                else if (iretn <= -1)
                                {
                                    if (s.AudioPan > 0)
                                    {
                                        s.AudioPan = ActiveSliceController.boundNumber(
                                            s.AudioPan, iretn.Value, Math.Abs(iretn.Value));
                                    }
                                }
                                else
                                {
                                    int irets = RangeCheck(0, 100, param);
                                    if (irets >= 0)
                                    {
                                        s.AudioPan = irets;
                                    }
                                }
                                break;
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}", s.AudioPan));
                    break;

                // Any non-empty param makes one HotkeyAgc call, whatever its text; the uppercased
                // val is not consulted. The reply is the AGCMode enum value, formatted by its
                // name.
                case "AGC":
                    if (!string.IsNullOrEmpty(param))
                    {
                        string val = param.ToUpper();
                        RadioHotkeyHelper.HotkeyAgc(s);
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}", s.AGCMode));
                    break;

                // Adjusts whichever level applies to the current AGC mode: AGCOffLevel when AGC is
                // off, AGCThreshold otherwise. The reply reports the same one. Unlike the 0..100
                // level commands, UP, DOWN and increments here have no upper or lower guard. Only
                // the absolute path is limited, by RangeCheck, to 0..100.
                case "AGCT":
                    if (!string.IsNullOrEmpty(param))
                    {
                        string val = param.ToUpper();
                        switch (val)
                        {
                            case "UP":
                                if (s.AGCMode == AGCMode.Off)
                                {
                                    s.AGCOffLevel = ActiveSliceController.boundNumber(s.AGCOffLevel, 10, 10);
                                }
                                else
                                {
                                    s.AGCThreshold = ActiveSliceController.boundNumber(s.AGCThreshold, 10, 10);
                                }
                                break;

                            case "DOWN":
                                if (s.AGCMode == AGCMode.Off)
                                {
                                    s.AGCOffLevel = ActiveSliceController.boundNumber(s.AGCOffLevel, -10, 10);
                                }
                                else
                                {
                                    s.AGCThreshold = ActiveSliceController.boundNumber(s.AGCThreshold, -10, 10);
                                }
                                break;

                            default:
                                int? iretn = IncrementCheck(param);
                                // Any non-null increment is used as it stands, so one call handles
                                // both directions. For example, "-5" passes delta -5 and modulus
                                // 5.
                                if (iretn != null)
                                {
                                    if (s.AGCMode == AGCMode.Off)
                                    {
                                        s.AGCOffLevel = ActiveSliceController.boundNumber(
                                            s.AGCOffLevel, iretn.Value, Math.Abs(iretn.Value));
                                    }
                                    else
                                    {
                                        s.AGCThreshold = ActiveSliceController.boundNumber(
                                            s.AGCThreshold, iretn.Value, Math.Abs(iretn.Value));
                                    }
                                }
                                else
                                {
                                    // Absolute values apply to whichever of the two levels matches
                                    // the current AGC mode.
                                    int irets = RangeCheck(0, 100, param);
                                    if (irets >= 0)
                                    {
                                        if (s.AGCMode == AGCMode.Off)
                                        {
                                            s.AGCOffLevel = irets;
                                        }
                                        else
                                        {
                                            s.AGCThreshold = irets;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}",
                        s.AGCMode == AGCMode.Off ? s.AGCOffLevel : s.AGCThreshold));
                    break;

                // The change is attempted only when the radio reports that diversity is allowed.
                // Otherwise param is ignored, but the reply still reports DiversityOn.
                case "DIVERSITY":
                    if (s.Radio.DiversityIsAllowed)
                    {
                        if (!string.IsNullOrEmpty(param))
                        {
                            if (string.Compare(param, "1", true) == 0)
                            {
                                s.DiversityOn = true;
                            }
                            else if (string.Compare(param, "0", true) == 0)
                            {
                                s.DiversityOn = false;
                            }
                            else
                            {
                                int iret = Convert.ToInt32(param);
                                switch (iret)
                                {
                                    case 0:
                                        s.DiversityOn = false;
                                        break;

                                    case 1:
                                        s.DiversityOn = true;
                                        break;

                                    default:
                                        s.DiversityOn = s.DiversityOn ? false : true;
                                        break;
                                }
                            }
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, s.DiversityOn ? "ON" : "OFF");
                    break;

                // Lock follows the same 1/0/toggle parsing as TX.
                case "LOCK":
                    if (!string.IsNullOrEmpty(param))
                    {
                        if (string.Compare(param, "1", true) == 0)
                        {
                            s.Lock = true;
                        }
                        else if (string.Compare(param, "0", true) == 0)
                        {
                            s.Lock = false;
                        }
                        else
                        {
                            int iret = Convert.ToInt32(param);
                            switch (iret)
                            {
                                case 0:
                                    s.Lock = false;
                                    break;

                                case 1:
                                    s.Lock = true;
                                    break;

                                default:
                                    s.Lock = s.Lock ? false : true;
                                    break;
                            }
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, s.Lock ? "ON" : "OFF");
                    break;

                // RecordOn follows the same 1/0/toggle parsing as TX.
                case "RECORD":
                    if (!string.IsNullOrEmpty(param))
                    {
                        if (string.Compare(param, "1", true) == 0)
                        {
                            s.RecordOn = true;
                        }
                        else if (string.Compare(param, "0", true) == 0)
                        {
                            s.RecordOn = false;
                        }
                        else
                        {
                            int iret = Convert.ToInt32(param);
                            switch (iret)
                            {
                                case 0:
                                    s.RecordOn = false;
                                    break;

                                case 1:
                                    s.RecordOn = true;
                                    break;

                                default:
                                    s.RecordOn = s.RecordOn ? false : true;
                                    break;
                            }
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, s.RecordOn ? "ON" : "OFF");
                    break;

                case "PLAY":
                    // Play requests are ignored unless PlayEnabled is true. The current PlayOn is
                    // still returned.
                    if (!string.IsNullOrEmpty(param) && s.PlayEnabled)
                    {
                        if (string.Compare(param, "1", true) == 0)
                        {
                            s.PlayOn = true;
                        }
                        else if (string.Compare(param, "0", true) == 0)
                        {
                            s.PlayOn = false;
                        }
                        else
                        {
                            int iret = Convert.ToInt32(param);
                            switch (iret)
                            {
                                case 0:
                                    s.PlayOn = false;
                                    break;

                                case 1:
                                    s.PlayOn = true;
                                    break;

                                default:
                                    s.PlayOn = s.PlayOn ? false : true;
                                    break;
                            }
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, s.PlayOn ? "ON" : "OFF");
                    break;

                // Looks up a band-stack mode by name, ignoring case, and applies the first match
                // to this slice by its index. No reply value is set, so the response is an empty
                // string whether or not a name matched. Errors are swallowed.
                case "MEMORYLOAD":
                    if (!string.IsNullOrEmpty(param))
                    {
                        try
                        {
                            BandFreqMode fMem = null;
                            foreach (var mode in SharedModel.Instance.bandstacks.modes)
                            {
                                if (string.Compare(mode.Name, param, true) == 0)
                                {
                                    fMem = mode;
                                    break;
                                }
                            }
                            if (fMem != null)
                            {
                                // The await keeps the request open until HotkeyMemorySet's task
                                // completes.
                                await RadioHotkeyHelper.HotkeyMemorySet(fMem, s.Index);
                            }
                        }
                        catch
                        {
                        }
                    }
                    break;

                // Searches every memory's Stack for an entry whose Frequency equals param read as
                // a number, or whose Name matches param ignoring case. The first hit ends both
                // loops.
                case "RECALLLOAD":
                    if (!string.IsNullOrEmpty(param))
                    {
                        try
                        {
                            // A param that is not a number leaves dFrequency at 0. Matching then
                            // relies on the name, or on an entry whose Frequency is exactly 0.
                            // Frequencies are compared as exact doubles.
                            double dFrequency = 0;
                            try
                            {
                                dFrequency = Convert.ToDouble(param, System.Globalization.NumberFormatInfo.InvariantInfo);
                            }
                            catch
                            {
                            }
                            BandFreqMode fMem = null;
                            foreach (var mem in SharedModel.Instance.bandstacks.memories)
                            {
                                foreach (var mode in mem.Stack)
                                {
                                    if (((mode.Frequency == dFrequency) || (string.Compare(mode.Name, param, true) == 0)))
                                    {
                                        fMem = mode;
                                        break;
                                    }
                                }
                                // The inner break leaves only the stack loop; this check stops the
                                // outer loop once a match exists.
                                if (fMem != null)
                                {
                                    break;
                                }
                            }
                            if (fMem != null)
                            {
                                await RadioHotkeyHelper.HotkeyMemorySet(fMem, s.Index);
                            }
                        }
                        catch
                        {
                        }
                    }
                    break;

                case "MEMORYADD":
                    // Only the exact param "1" adds the slice to memory. The reply is empty in
                    // every case.
                    if (!string.IsNullOrEmpty(param) && param == "1")
                    {
                        RadioHotkeyHelper.MemoryAddSlice(s);
                    }
                    break;

                // XITOn follows the same 1/0/toggle parsing as TX.
                case "XIT":
                    if (!string.IsNullOrEmpty(param))
                    {
                        if (string.Compare(param, "1", true) == 0)
                        {
                            s.XITOn = true;
                        }
                        else if (string.Compare(param, "0", true) == 0)
                        {
                            s.XITOn = false;
                        }
                        else
                        {
                            int iret = Convert.ToInt32(param);
                            switch (iret)
                            {
                                case 0:
                                    s.XITOn = false;
                                    break;

                                case 1:
                                    s.XITOn = true;
                                    break;

                                default:
                                    s.XITOn = s.XITOn ? false : true;
                                    break;
                            }
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, s.XITOn ? "ON" : "OFF");
                    break;

                // The offset here runs from -100000 to 100000 instead of 0..100. UP is skipped
                // from 99990 upward, so a +10 snap stays at or below 100000. An increment step is
                // allowed only while the offset is below 100000 minus the step, for example below
                // 99950 for "+50".
                case "XITF":
                    if (!string.IsNullOrEmpty(param))
                    {
                        string val = param.ToUpper();
                        switch (val)
                        {
                            case "UP":
                                if (s.XITFreq < 99990)
                                {
                                    s.XITFreq = ActiveSliceController.boundNumber(s.XITFreq, 10, 10);
                                }
                                break;

                            case "DOWN":
                                if (s.XITFreq > -100000)
                                {
                                    s.XITFreq = ActiveSliceController.boundNumber(s.XITFreq, -10, 10);
                                }
                                break;

                            default:
                                int? iretn = IncrementCheck(param);
                                if (iretn >= 1)
                                {
                                    if (s.XITFreq < 100000 - iretn.Value)
                                    {
                                        s.XITFreq = ActiveSliceController.boundNumber(
                                            s.XITFreq, iretn.Value, iretn.Value);
                                    }
                                }
                                else if (iretn <= -1)
                                {
                                    if (s.XITFreq > -100000)
                                    {
                                        s.XITFreq = ActiveSliceController.boundNumber(
                                            s.XITFreq, iretn.Value, Math.Abs(iretn.Value));
                                    }
                                }
                                else
                                {
                                    // RangeCheck returns -100001 on failure, and the >= -100000
                                    // test rejects that. For example, "-250" sets the offset to
                                    // -250 directly, because 250 is not an allowed increment.
                                    int irets = RangeCheck(-100000, 100000, param);
                                    if (irets >= -100000)
                                    {
                                        s.XITFreq = irets;
                                    }
                                }
                                break;
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}", s.XITFreq));
                    break;

                // RITOn follows the same 1/0/toggle parsing as TX.
                case "RIT":
                    if (!string.IsNullOrEmpty(param))
                    {
                        if (string.Compare(param, "1", true) == 0)
                        {
                            s.RITOn = true;
                        }
                        else if (string.Compare(param, "0", true) == 0)
                        {
                            s.RITOn = false;
                        }
                        else
                        {
                            int iret = Convert.ToInt32(param);
                            switch (iret)
                            {
                                case 0:
                                    s.RITOn = false;
                                    break;

                                case 1:
                                    s.RITOn = true;
                                    break;

                                default:
                                    s.RITOn = s.RITOn ? false : true;
                                    break;
                            }
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, s.RITOn ? "ON" : "OFF");
                    break;

                // Same range and step rules as XITF, applied to RITFreq.
                case "RITF":
                    if (!string.IsNullOrEmpty(param))
                    {
                        string val = param.ToUpper();
                        switch (val)
                        {
                            case "UP":
                                if (s.RITFreq < 99990)
                                {
                                    s.RITFreq = ActiveSliceController.boundNumber(s.RITFreq, 10, 10);
                                }
                                break;

                            case "DOWN":
                                if (s.RITFreq > -100000)
                                {
                                    s.RITFreq = ActiveSliceController.boundNumber(s.RITFreq, -10, 10);
                                }
                                break;

                            default:
                                int? iretn = IncrementCheck(param);
                                if (iretn >= 1)
                                {
                                    if (s.RITFreq < 100000 - iretn.Value)
                                    {
                                        s.RITFreq = ActiveSliceController.boundNumber(
                                            s.RITFreq, iretn.Value, iretn.Value);
                                    }
                                }
                                else if (iretn <= -1)
                                {
                                    if (s.RITFreq > -100000)
                                    {
                                        s.RITFreq = ActiveSliceController.boundNumber(
                                            s.RITFreq, iretn.Value, Math.Abs(iretn.Value));
                                    }
                                }
                                else
                                {
                                    int irets = RangeCheck(-100000, 100000, param);
                                    if (irets >= -100000)
                                    {
                                        s.RITFreq = irets;
                                    }
                                }
                                break;
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}", s.RITFreq));
                    break;

                // UP calls HotkeyFilterNext and DOWN calls HotkeyFilterPrev. The reply is the
                // passband width |FilterHigh - FilterLow|, so a low edge of 100 and a high edge of
                // 2900 give "2800".
                case "FILTER":
                    if (!string.IsNullOrEmpty(param))
                    {
                        string val = param.ToUpper();
                        switch (val)
                        {
                            case "UP":
                                RadioHotkeyHelper.HotkeyFilterNext(s);
                                break;

                            case "DOWN":
                                RadioHotkeyHelper.HotkeyFilterPrev(s);
                                break;

                            default:
                                try
                                {
                                    int iret = Convert.ToInt32(param);
                                    // Only 1..9 are passed on, converted to zero-based, so "1"
                                    // passes 0. "0", "10" and text are ignored by the range test
                                    // or the empty catch.
                                    if ((iret > 0) && (iret < 10))
                                    {
                                        RadioHotkeyHelper.HotkeyFilterNum(iret - 1, s);
                                    }
                                }
                                catch
                                {
                                }
                                break;
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}", Math.Abs(s.FilterHigh - s.FilterLow)));
                    break;

                // Sets the low filter edge. The reply is FilterLow after any change.
                case "FILTERL":
                    if (!string.IsNullOrEmpty(param))
                    {
                        string val = param.ToUpper();
                        switch (val)
                        {
                            case "UP":
                                // Stepping applies no bound to the edge. UP and DOWN move to the
                                // next multiple of 50 above or below, so 120 goes to 150 or 100.
                                s.FilterLow = ActiveSliceController.boundNumber(s.FilterLow, 50, 50);
                                break;

                            case "DOWN":
                                s.FilterLow = ActiveSliceController.boundNumber(s.FilterLow, -50, 50);
                                break;

                            default:
                                int? iretn = IncrementCheck(param);
                                // Increments come from the same IncrementCheck set, so "+25" moves
                                // the low edge to the next multiple of 25.
                                if (iretn >= 1)
                                {
                                    s.FilterLow = ActiveSliceController.boundNumber(
                                        s.FilterLow, iretn.Value, iretn.Value);
                                }
                                else if (iretn <= -1)
                                {
                                    s.FilterLow = ActiveSliceController.boundNumber(
                                        s.FilterLow, iretn.Value, Math.Abs(iretn.Value));
                                }
                                else
                                {
                                    // The absolute range depends on DemodMode: -15000..0 for AM
                                    // and SAM, 0..15000 for USB and DIGU, and -15000..15000 for
                                    // every other mode. RangeCheck returns one below the low bound
                                    // on failure, and each test rejects that value.
                                    if ((s.DemodMode == "AM") || (s.DemodMode == "SAM"))
                                    {
                                        int irets = RangeCheck(-15000, 0, param);
                                        if (irets >= -15000)
                                        {
                                            s.FilterLow = irets;
                                        }
                                    }
                                    else if ((s.DemodMode == "USB") || (s.DemodMode == "DIGU"))
                                    {
                                        int irets = RangeCheck(0, 15000, param);
                                        if (irets >= 0)
                                        {
                                            s.FilterLow = irets;
                                        }
                                    }
                                    else
                                    {
                                        int irets = RangeCheck(-15000, 15000, param);
                                        if (irets >= -15000)
                                        {
                                            s.FilterLow = irets;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}", s.FilterLow));
                    break;

                // The high edge uses the same steps and the same per-mode ranges as FILTERL.
                case "FILTERH":
                    if (!string.IsNullOrEmpty(param))
                    {
                        string val = param.ToUpper();
                        switch (val)
                        {
                            case "UP":
                                s.FilterHigh = ActiveSliceController.boundNumber(s.FilterHigh, 50, 50);
                                break;

                            case "DOWN":
                                s.FilterHigh = ActiveSliceController.boundNumber(s.FilterHigh, -50, 50);
                                break;

                            default:
                                int? iretn = IncrementCheck(param);
                                if (iretn >= 1)
                                {
                                    s.FilterHigh = ActiveSliceController.boundNumber(
                                        s.FilterHigh, iretn.Value, iretn.Value);
                                }
                                else if (iretn <= -1)
                                {
                                    s.FilterHigh = ActiveSliceController.boundNumber(
                                        s.FilterHigh, iretn.Value, Math.Abs(iretn.Value));
                                }
                                else
                                {
                                    if ((s.DemodMode == "AM") || (s.DemodMode == "SAM"))
                                    {
                                        int irets = RangeCheck(-15000, 0, param);
                                        if (irets >= -15000)
                                        {
                                            s.FilterHigh = irets;
                                        }
                                    }
                                    else if ((s.DemodMode == "USB") || (s.DemodMode == "DIGU"))
                                    {
                                        int irets = RangeCheck(0, 15000, param);
                                        if (irets >= 0)
                                        {
                                            s.FilterHigh = irets;
                                        }
                                    }
                                    else
                                    {
                                        int irets = RangeCheck(-15000, 15000, param);
                                        if (irets >= -15000)
                                        {
                                            s.FilterHigh = irets;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}", s.FilterHigh));
                    break;

                // The gain belongs to the panadapter, not the slice. UP and DOWN move by
                // RFGainStep and are refused if the result would leave RFGainLow..RFGainHigh.
                case "RFGAIN":
                    if (!string.IsNullOrEmpty(param))
                    {
                        string val = param.ToUpper();
                        switch (val)
                        {
                            case "UP":
                                if (s != null && s.Panadapter != null)
                                {
                                    var p = s.Panadapter;
                                    // Holds the slice's monitor across the read of RFGain and the
                                    // write. Other code locking the same slice object therefore
                                    // cannot run between this read and the write.
                                    lock (s)
                                    {
                                        int igain = p.RFGain + p.RFGainStep;
                                        if (igain <= p.RFGainHigh)
                                        {
                                            p.RFGain = igain;
                                        }
                                    }
                                }
                                break;

                            case "DOWN":
                                if (s != null && s.Panadapter != null)
                                {
                                    var p = s.Panadapter;
                                    lock (s)
                                    {
                                        int igain = p.RFGain - p.RFGainStep;
                                        if (igain >= p.RFGainLow)
                                        {
                                            p.RFGain = igain;
                                        }
                                    }
                                }
                                break;
                            default:
                                try
                                {
                                    var pan = s.Panadapter;
                                    // RangeCheck uses the panadapter's own limits. An out-of-range
                                    // value returns RFGainLow - 1, which the next test rejects.
                                    int irets = RangeCheck(pan.RFGainLow, pan.RFGainHigh, param);
                                    if (irets >= pan.RFGainLow)
                                    {
                                        // An absolute value is accepted only if it lies on the
                                        // step grid counted from RFGainLow. For example, with low
                                        // -10, high 30 and step 10, "20" is applied but "15" is
                                        // ignored.
                                        for (int iter = pan.RFGainLow; iter <= pan.RFGainHigh; iter += pan.RFGainStep)
                                        {
                                            if (iter == irets)
                                            {
                                                pan.RFGain = irets;
                                                break;
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                }
                                break;
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}", s.Panadapter.RFGain));
                    break;

                // param is either an antenna name from RXAntList, which is selected directly, or
                // one of two arrows that cycle through the list when it holds more than one entry.
                // "<=" moves to the next entry and "=>" to the previous one, and both wrap around.
                case "RXANT":
                    if (!string.IsNullOrEmpty(param))
                    {
                        int i = 0;
                        var icount = s.RXAntList.Count();
                        if (s.RXAntList.Contains(param))
                        {
                            s.RXAnt = param; // index match
                        }
                        else if ((icount > 1) && (string.Compare(param, "<=") == 0))
                        {
                            // next in list
                            for (i = 0; i < icount; i++)
                            {
                                // Stops at the current antenna and takes the entry after it,
                                // wrapping from the last entry to the first. With the list X1, X2,
                                // X3 and current X3, the result is X1. If the current antenna is
                                // not in the list, nothing changes.
                                if (string.Compare(s.RXAnt, s.RXAntList[i]) == 0)
                                {
                                    if (i + 1 < icount)
                                    {
                                        s.RXAnt = s.RXAntList[i + 1];
                                    }
                                    else
                                    {
                                        s.RXAnt = s.RXAntList[0];
                                    }
                                    break;
                                }
                            }
                        }
                        else if ((icount > 1) && (string.Compare(param, "=>") == 0))
                        {
                            // previous in list
                            String antExt = s.RXAntList[icount - 1];
                            // antExt starts as the last entry and trails one step behind the scan,
                            // so when the current antenna is found it holds the entry before it.
                            // Current X2 gives X1, and current X1 keeps X3. If the current antenna
                            // is missing, the scan ends on the last entry.
                            for (i = 0; i < icount; i++)
                            {
                                if (string.Compare(s.RXAnt, s.RXAntList[i]) == 0)
                                {
                                    break;
                                }
                                else
                                {
                                    antExt = s.RXAntList[i];
                                }
                            }
                            s.RXAnt = antExt;
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}", s.RXAnt ?? string.Empty));
                    break;

                // Same selection and cycling as RXANT, applied to TXAntList and TXAnt.
                case "TXANT":
                    if (!string.IsNullOrEmpty(param))
                    {
                        int i = 0;
                        var icount = s.TXAntList.Count();
                        if (s.TXAntList.Contains(param))
                        {
                            s.TXAnt = param; // index match
                        }
                        else if ((icount > 1) && (string.Compare(param, "<=") == 0))
                        {
                            // next in list
                            for (i = 0; i < icount; i++)
                            {
                                if (string.Compare(s.TXAnt, s.TXAntList[i]) == 0)
                                {
                                    if (i + 1 < icount)
                                    {
                                        s.TXAnt = s.TXAntList[i + 1];
                                    }
                                    else
                                    {
                                        s.TXAnt = s.TXAntList[0];
                                    }
                                    break;
                                }
                            }
                        }
                        else if ((icount > 1) && (string.Compare(param, "=>") == 0))
                        {
                            // previous in list
                            String antExt = s.TXAntList[icount - 1];
                            for (i = 0; i < icount; i++)
                            {
                                if (string.Compare(s.TXAnt, s.TXAntList[i]) == 0)
                                {
                                    break;
                                }
                                else
                                {
                                    antExt = s.TXAntList[i];
                                }
                            }
                            s.TXAnt = antExt;
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}", s.TXAnt ?? string.Empty));
                    break;

                // Only "1" clones. RequestCloneSliceBlocking returns the new slice or null. A
                // returned slice is made the transmit slice and muted. The reply is empty.
                case "CLONE":
                    if (!string.IsNullOrEmpty(param) && param == "1")
                    {
                        var s2 = s.Radio.RequestCloneSliceBlocking(s);
                        if (s2 != null)
                        {
                            s2.IsTransmitSlice = true;
                            s2.Mute = true;
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Empty);
                    break;

                // Closes s. When s was the transmit slice, the first other slice with the same
                // ClientHandle is made the transmit slice after the close. If s was not
                // transmitting, it is simply closed. The reply is empty.
                case "TRANSXFER":
                    if (!string.IsNullOrEmpty(param) && param == "1")
                    {
                        if (s != null)
                        {
                            // Handle and index are copied out before Close. The replacement slice
                            // is then found again by its index rather than through the closed
                            // slice.
                            uint ihndl = s.ClientHandle;
                            int iindex = s.Index;
                            int ikeep = -1;
                            if (s.IsTransmitSlice)
                            {
                                foreach (var sTx in s.Radio.SliceList)
                                {
                                    // Only the first other slice of the same client is kept;
                                    // slices of other clients are not considered.
                                    if (ihndl == sTx.ClientHandle && iindex != sTx.Index)
                                    {
                                        ikeep = sTx.Index; // keep the other slice of this client
                                        break;
                                    }
                                }
                            }
                            s.Close();
                            if (ikeep >= 0)
                            {
                                var sKeep = fradio.FindSliceByIndex(ikeep);
                                if (sKeep != null)
                                {
                                    sKeep.IsTransmitSlice = true; // assume TX
                                }
                            }
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Empty);
                    break;

                // "S" centres the panadapter on the slice, unless the radio is transmitting or the
                // centre already equals the slice frequency. UP, DOWN, P and U pass the codes -1,
                // -2, 0 and 9999 to PanBandwidth, and a number from 1 to 1000 is passed as it
                // stands. K and BW toggle segment zoom and band zoom. Switching either on first
                // turns the other off, so this command never turns one on while the other stays
                // on.
                case "ANL": // Panadapter bandwidth and zoom
                    if (!string.IsNullOrEmpty(param))
                    {
                        string val = param.ToUpper();
                        switch (val)
                        {
                            case "S": // Center panadapter on slice
                                if (s != null && fradio.InterlockState != InterlockState.Transmitting)
                                {
                                    Panadapter pan = s.Panadapter;
                                    if (pan != null && pan.CenterFreq != s.Freq)
                                    {
                                        pan.CenterFreq = s.Freq;
                                    }
                                }
                                break;
                            case "UP":
                                RadioHotkeyHelper.PanBandwidth(-1, s);
                                break;
                            case "DOWN":
                                RadioHotkeyHelper.PanBandwidth(-2, s);
                                break;
                            case "K": // Segment zoom
                                if (s.Panadapter != null)
                                {
                                    if (!s.Panadapter.IsSegmentZoomOn)
                                    {
                                        if (s.Panadapter.IsBandZoomOn)
                                        {
                                            s.Panadapter.IsBandZoomOn = false;
                                        }
                                        s.Panadapter.IsSegmentZoomOn = true;
                                    }
                                    else
                                    {
                                        s.Panadapter.IsSegmentZoomOn = false;
                                    }
                                }
                                break;
                            case "BW": // Band zoom
                                if (s.Panadapter != null)
                                {
                                    if (!s.Panadapter.IsBandZoomOn)
                                    {
                                        if (s.Panadapter.IsSegmentZoomOn)
                                        {
                                            s.Panadapter.IsSegmentZoomOn = false;
                                        }
                                        s.Panadapter.IsBandZoomOn = true;
                                    }
                                    else
                                    {
                                        s.Panadapter.IsBandZoomOn = false;
                                    }
                                }
                                break;
                            case "P": // Max Pan
                                RadioHotkeyHelper.PanBandwidth(0, s);
                                break;
                            case "U": // MaxMax Pan, Reset to Default
                                RadioHotkeyHelper.PanBandwidth(9999, s);
                                break;
                            default:
                                try
                                {
                                    int i = Convert.ToInt32(param);
                                    if ((i > 0) && (i <= 1000))
                                    {
                                        RadioHotkeyHelper.PanBandwidth(i, s);
                                    }
                                }
                                catch
                                {
                                }
                                break;
                        }
                    }
                    // The reply is the panadapter's Bandwidth multiplied by 1000, read after any
                    // change.
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}", s.Panadapter.Bandwidth * 1000));
                    break;

                // A slice without a panadapter breaks out with retVal still null, so the response
                // is an empty string. Otherwise param selects the band: GEN is an alias for KH, an
                // EX-prefixed value is rebuilt as EXT plus its number, and any other text is
                // stored trimmed and uppercased.
                case "BW": // Panadapter band
                    if (s.Panadapter == null) break;
                    if (!string.IsNullOrEmpty(param))
                    {
                        string sParam = param.ToUpper();

                        // Extended bands: the number follows "EXT" ("EXT1" gives 1, "EXT12" gives
                        // 12). A throw here is not caught.
                        if (sParam.StartsWith("EX"))
                        {
                            int exNum = 0;
                            if (sParam.Length > 4)
                            {
                                // Parsing drops leading zeros, so "EXT07" is stored as "EXT7".
                                exNum = Int32.Parse(sParam.Substring(3));
                            }
                            else
                            {
                                exNum = Int32.Parse(sParam.Substring(3));
                            }
                            s.Panadapter.Band = $"EXT{exNum}";
                        }
                        else
                        {
                            // sCmd serves as the switch value here and is reused as the reply
                            // afterwards.
                            sCmd = sParam;
                            switch (sCmd)
                            {
                                case "GEN":
                                    s.Panadapter.Band = "KH";
                                    break;
                                case "KH":
                                    s.Panadapter.Band = "KH";
                                    break;
                                case "HF":
                                    s.Panadapter.Band = "HF";
                                    break;
                                default:
                                    try
                                    {
                                        // Any other band name is written as given, trimmed and
                                        // uppercased. Errors from that write are swallowed.
                                        s.Panadapter.Band = param.Trim().ToUpper();
                                    }
                                    catch
                                    {
                                    }
                                    break;
                            }
                        }
                    }
                    // The reply takes the panadapter's current Band. An EX-prefixed name is
                    // normalized the same way, so a band held as "EXT03" is reported as "EXT3".
                    // Other names are returned as they stand.
                    sCmd = s.Panadapter.Band == "HF" ? "HF" : s.Panadapter.Band == "KH" ? "KH" : s.Panadapter.Band;
                    if (sCmd.StartsWith("EX"))
                    {
                        int exNum = 0;
                        if (sCmd.Length > 4)
                        {
                            exNum = Int32.Parse(sCmd.Substring(3));
                        }
                        else
                        {
                            exNum = Int32.Parse(sCmd.Substring(3));
                        }
                        sCmd = $"EXT{exNum}";
                    }
                    retVal = retFunc(id, param, s?.Letter, sCmd);
                    break;

                // Starts a bank scan from the slice's index through HotkeyScanBankAsync and
                // reports the bank where it stopped. The end bank comes from param: an empty param
                // keeps -1, which is passed on, "1" to "20" are made zero-based, and 0 passes 99.
                case "SCANSTART":
                    // A failure inside the scan is swallowed and leaves this at -1, which produces
                    // an empty reply.
                    int iBankEndResult = -1;
                    int iBankEnd = -1;
                    try
                    {
                        int iBankStart = s.Index;
                        if (!string.IsNullOrEmpty(param))
                        {
                            // TryParse sets iBankEnd to 0 when param is not a number. Text such as
                            // "x" therefore takes the 0 path below, not the -1 path.
                            int.TryParse(param, out iBankEnd);
                        }
                        if (iBankEnd == 0)
                        {
                            iBankEndResult = await RadioHotkeyHelper.HotkeyScanBankAsync(iBankStart, 99);
                        }
                        else if ((iBankEnd >= 1) && (iBankEnd <= 20))
                        {
                            // Subtracting 1 makes the one-based bank number zero-based.
                            iBankEndResult = await RadioHotkeyHelper.HotkeyScanBankAsync(iBankStart, iBankEnd - 1);
                        }
                        else
                        {
                            iBankEndResult = await RadioHotkeyHelper.HotkeyScanBankAsync(iBankStart, -1);
                        }
                    }
                    catch
                    {
                    }
                    sCmd = string.Empty;
                    // With a requested end of 1..20, the reply is "ON" only if the scan returned
                    // that bank, zero-based: param "5" passes 4, and a result of 4 gives "ON".
                    // Otherwise a result of 0..19 is reported one-based, so 7 becomes "8". A
                    // result of -1, or of 20 and above, gives an empty reply.
                    if ((iBankEnd >= 1) && (iBankEnd <= 20))
                    {
                        if (iBankEnd == iBankEndResult + 1)
                        {
                            sCmd = "ON"; // requested bank reached
                        }
                    }
                    else if ((iBankEndResult >= 0) && (iBankEndResult < 20))
                    {
                        sCmd = string.Format("{0}", iBankEndResult + 1); // bank reached
                    }
                    retVal = retFunc(id, param, s?.Letter, sCmd);
                    break;

                // Exchanges settings between s and a target slice. The target comes from "<=",
                // meaning the slice after s in SliceList with wrapping, from a letter A..H of the
                // bound client, or from a slice index. An unknown target, or s itself, leaves both
                // slices unchanged.
                case "SLI":
                    if (!string.IsNullOrEmpty(param))
                    {
                        // An anonymous type serves as a holder. Its properties are read-only, so
                        // each update replaces the whole object.
                        var target = new { iIndex = -1 }; // target slice index
                        if (string.Compare(param, "<=", true) == 0)
                        {
                            if (fradio.SliceList.Count >= 2)
                            {
                                target = new { iIndex = 0 };
                                // Walks SliceList from the end back to s, so the last slice
                                // visited before s is the one that follows it. With slices indexed
                                // 0, 1, 2 in list order and s at 1, the target becomes 2. With s
                                // at 2 the loop stops at once and the target stays index 0. If s
                                // is not in the list, the target ends as the first entry's index.
                                for (var iter = fradio.SliceList.Count - 1; iter >= 0; iter--)
                                {
                                    var sx = fradio.SliceList[iter];
                                    if (sx.Index == s.Index) // stop at same
                                    {
                                        break;
                                    }
                                    target = new { iIndex = sx.Index };
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // Only the first character is tested against A..H, and a bound
                                // client is required; the whole param then goes to
                                // FindSliceByLetter. Without a bound client, a letter falls to the
                                // numeric path. There Convert.ToInt32 throws and the target stays
                                // -1.
                                if ((param[0] >= 'A') && (param[0] <= 'H') && !string.IsNullOrEmpty(fradio.BoundClientID))
                                {
                                    var g = fradio.FindGUIClientByClientID(fradio.BoundClientID);
                                    if (g != null)
                                    {
                                        var s1 = fradio.FindSliceByLetter(param, g.ClientHandle);
                                        if (s1 != null) { target = new { iIndex = s1.Index }; }
                                    }
                                }
                                else
                                {
                                    target = new { iIndex = Convert.ToInt32(param) };
                                    if (fradio.SliceList.Where(sl => sl.Index == target.iIndex).FirstOrDefault() == null)
                                    {
                                        target = new { iIndex = -1 }; // not found
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                        if (target.iIndex >= 0 && target.iIndex != s.Index)
                        {
                            // SliceList is locked for the copy and apply, so code that locks the
                            // same list cannot change it in between. Both slices must report
                            // IsReady, or nothing changes.
                            lock (fradio.SliceList)
                            {
                                var sliceTwo = s;
                                var sliceOne = fradio.SliceList.Where(sl => sl.Index == target.iIndex).FirstOrDefault();
                                if (sliceOne != null && sliceTwo != null && sliceOne.IsReady && sliceTwo.IsReady)
                                {
                                    // Transmit and mute states are captured before anything
                                    // changes, because the two applies below rewrite both slices.
                                    var bs1Tx = sliceOne.IsTransmitSlice;
                                    var bs2Tx = sliceTwo.IsTransmitSlice;
                                    var bs1Mute = sliceOne.Mute;
                                    var bs2Mute = sliceTwo.Mute;

                                    // Both snapshots are taken before either apply runs. The
                                    // second apply therefore uses sliceOne's original settings,
                                    // not values the first apply has already overwritten.
                                    var bfms1 = new BandFreqModeTime(); // default initial
                                    bfms1.CopySliceInfo(sliceOne);
                                    bfms1.Transmit = false;
                                    var bfms2 = new BandFreqModeTime(); // default initial
                                    bfms2.CopySliceInfo(sliceTwo);
                                    bfms2.Transmit = false;
                                    // The mutes cross over. bfms2, which goes to sliceOne, carries
                                    // sliceOne's own mute, and bfms1 carries sliceTwo's. Each
                                    // slice keeps its own mute while the other settings are
                                    // exchanged.
                                    bfms2.Mute = bs1Mute;
                                    bfms1.Mute = bs2Mute;

                                    var sl1Lock = sliceOne.Lock;
                                    // Each lock state is read before it is cleared. Locked slices
                                    // are unlocked before either apply runs.
                                    if (sl1Lock) { sliceOne.Lock = false; }
                                    var sl2Lock = sliceTwo.Lock;
                                    if (sl2Lock) { sliceTwo.Lock = false; }

                                    // The third argument is each receiving slice's own previous
                                    // transmit flag. The Transmit flag inside each snapshot has
                                    // been cleared.
                                    BandStackExtensions.ApplyModeToSlice(bfms2, sliceOne, bs1Tx);
                                    BandStackExtensions.ApplyModeToSlice(bfms1, sliceTwo, bs2Tx);
                                }
                            }
                        }
                    }
                    // The reply names s, not the target. s keeps its own letter and index.
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}{1}", s.Letter, s.Index));
                    break;

                // One-way. The target's settings are copied onto s, and the target itself is left
                // untouched. The target is found as in SLI, but without the "<=" form.
                case "SWAP":
                    if (!string.IsNullOrEmpty(param))
                    {
                        var target = new { iIndex = -1 }; // target slice index
                        {
                            try
                            {
                                if ((param[0] >= 'A') && (param[0] <= 'H') && !string.IsNullOrEmpty(fradio.BoundClientID))
                                {
                                    var g = fradio.FindGUIClientByClientID(fradio.BoundClientID);
                                    if (g != null)
                                    {
                                        var s1 = fradio.FindSliceByLetter(param, g.ClientHandle);
                                        if (s1 != null) { target = new { iIndex = s1.Index }; }
                                    }
                                }
                                else
                                {
                                    target = new { iIndex = Convert.ToInt32(param) };
                                    if (fradio.SliceList.Where(sl => sl.Index == target.iIndex).FirstOrDefault() == null)
                                    {
                                        target = new { iIndex = -1 }; // not found
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                        if (target.iIndex >= 0 && target.iIndex != s.Index)
                        {
                            lock (fradio.SliceList)
                            {
                                var sliceTwo = s;
                                // The target is looked up again inside the lock, and both slices
                                // must be ready before anything is applied.
                                var sliceOne = fradio.SliceList.Where(sl => sl.Index == target.iIndex).FirstOrDefault();
                                if (sliceOne != null && sliceTwo.IsReady && sliceOne.IsReady)
                                {
                                    var bs2Tx = sliceTwo.IsTransmitSlice;
                                    var bs2Mute = sliceTwo.Mute;
                                    // s keeps its own transmit flag and mute. Its lock is read and
                                    // cleared before the apply, and the saved value is written
                                    // into the snapshot so that ApplyModeToSlice receives it.
                                    var sl2Lock = sliceTwo.Lock;
                                    if (sl2Lock) { sliceTwo.Lock = false; }

                                    var bfms1 = new BandFreqModeTime(); // default initial
                                    bfms1.CopySliceInfo(sliceOne);
                                    bfms1.Transmit = false;
                                    bfms1.Mute = bs2Mute;
                                    bfms1.Lock = sl2Lock;

                                    BandStackExtensions.ApplyModeToSlice(bfms1, sliceTwo, bs2Tx);
                                }
                            }
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}{1}", s.Letter, s.Index));
                    break;

                // The reverse of SWAP. s's settings are copied onto the target, and s itself is
                // not changed.
                case "MOVE":
                    if (!string.IsNullOrEmpty(param))
                    {
                        var target = new { iIndex = -1 }; // target slice index
                        {
                            try
                            {
                                if ((param[0] >= 'A') && (param[0] <= 'H') && !string.IsNullOrEmpty(fradio.BoundClientID))
                                {
                                    var g = fradio.FindGUIClientByClientID(fradio.BoundClientID);
                                    if (g != null)
                                    {
                                        var s1 = fradio.FindSliceByLetter(param, g.ClientHandle);
                                        if (s1 != null) { target = new { iIndex = s1.Index }; }
                                    }
                                }
                                else
                                {
                                    target = new { iIndex = Convert.ToInt32(param) };
                                    if (fradio.SliceList.Where(sl => sl.Index == target.iIndex).FirstOrDefault() == null)
                                    {
                                        target = new { iIndex = -1 }; // not found
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                        if (target.iIndex >= 0 && target.iIndex != s.Index)
                        {
                            lock (fradio.SliceList)
                            {
                                var sliceTwo = s;
                                var sliceOne = fradio.SliceList.Where(sl => sl.Index == target.iIndex).FirstOrDefault();
                                if (sliceTwo != null && sliceOne.IsReady && sliceTwo.IsReady)
                                {
                                    // The target keeps its own transmit flag and mute. Its former
                                    // lock value is cleared on the slice first and then carried
                                    // inside the snapshot.
                                    var bs1Tx = sliceOne.IsTransmitSlice;
                                    var bs1Mute = sliceOne.Mute;
                                    var sl1Lock = sliceOne.Lock;
                                    if (sl1Lock) { sliceOne.Lock = false; }

                                    var bfms2 = new BandFreqModeTime(); // default initial
                                    bfms2.CopySliceInfo(sliceTwo);
                                    bfms2.Transmit = false;
                                    bfms2.Mute = bs1Mute;
                                    bfms2.Lock = sl1Lock;

                                    BandStackExtensions.ApplyModeToSlice(bfms2, sliceOne, bs1Tx);
                                }
                            }
                        }
                    }
                    retVal = retFunc(id, param, s?.Letter, string.Format("{0}{1}", s.Letter, s.Index));
                    break;

                // Channels 0 to 8 are accepted. Any other number, or text, is ignored. Both
                // branches reply with the current DAXChannel.
                case "DAXCH": // Get/Set DAX Channel
                    if (!string.IsNullOrEmpty(param))
                    {
                        try
                        {
                            var d = Convert.ToInt32(param);
                            if ((d >= 0) && (d <= 8))
                            {
                                s.DAXChannel = d;
                            }
                        }
                        catch
                        {
                        }
                        retVal = retFunc(id, param, s?.Letter, string.Format("{0}", s.DAXChannel));
                    }
                    else
                    {
                        retVal = retFunc(id, param, s?.Letter, string.Format("{0}", s.DAXChannel));
                    }
                    break;

                // An unknown id is answered with the text "Bad Request" as an ordinary result, not
                // as an HTTP error status.
                default:
                    retVal = retFunc(id, param, s?.Letter, "Bad Request");
                    break;
            }

            // Only cases that left retVal null reach the empty-string return below.
            if (retVal != null)
            {
                return retVal;
            }

            return retFunc(id, param, s?.Letter, string.Empty);
        }

        /// <summary>
        /// Moves num onto multiples of nmod in the direction of delta's sign. Callers pass delta as
        /// plus or minus nmod, so an aligned value moves exactly one grid step and an unaligned one
        /// only reaches the nearest multiple in that direction. The level commands rely on this to
        /// keep results on the grid of whatever increment was used.
        /// </summary>
        private static int boundNumber(int num, int delta, int nmod)
        {
            // C#'s % keeps the sign of num, so rem is zero exactly when num is a multiple of nmod.
            int rem = num % nmod;

            if (rem != 0)
            {
                // For an unaligned non-negative value, up goes to the next multiple and down to
                // the multiple below. With nmod 10, 37 gives 40 or 30.
                return delta > 0 ? (num - rem + nmod) : (num - rem);
            }

            // For an aligned value, the delta is added and integer division truncates the result
            // to the grid. With delta +10 or -10, 40 becomes 50 or 30.
            return (num + delta) / nmod * nmod;
        }

        /// <summary>
        /// Returns a signed step when sval starts with '+', '-' or a digit and its magnitude is 1,
        /// 2, 5, 10, 20, 25 or 50; each of these divides 100. Otherwise it returns null. Text that
        /// starts some other way returns null silently, while a parse failure or another magnitude
        /// is first logged as INCREMENT-ERROR. So "+25" gives 25, "-2" gives -2, "30" gives null
        /// with a log entry, and "abc" gives null without one.
        /// </summary>
        private int? IncrementCheck(string sval)
        {
            int? retVal = null;
            try
            {
                if (!string.IsNullOrEmpty(sval) && (sval[0] == '-' || sval[0] == '+' || char.IsDigit(sval[0])))
                {
                    // Convert.ToInt32 accepts a leading sign, so "+25" and "-25" both parse. A
                    // value too large for an int throws and is logged like any other failure.
                    int iret = Convert.ToInt32(sval);
                    int ireti = Math.Abs(iret);
                    if ((ireti == 1) || (ireti == 2) || (ireti == 5) || (ireti == 10)
                        || (ireti == 20) || (ireti == 25) || (ireti == 50))
                    {
                        retVal = iret;
                    }
                    else
                    {
                        // Throwing sends a magnitude outside the set through the same logging
                        // catch as a parse failure.
                        throw new System.ApplicationException($"BAD Range value");
                    }
                }
            }
            catch (Exception e)
            {
                FRStackController.restLog.TraceEvent(TraceEventType.Error, 101,
                    @"{0} INCREMENT-ERROR: {1} MESSAGE: {2}",
                    DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss.fff"), sval, e.Message
                    );
            }
            return retVal;
        }

        /// <summary>
        /// Parses sval and returns it when it lies within low..high inclusive. Otherwise it returns
        /// low - 1, and every caller rejects that by testing against low. Each failure is logged as
        /// RANGE-ERROR together with the bounds. For example, RangeCheck(0, 100, "150") returns -1,
        /// and RangeCheck(1, 15000, "x") returns 0.
        /// </summary>
        private int RangeCheck(int low, int high, string sval)
        {
            // Set to low - 1 in advance, because a parse failure throws before the assignment. The
            // method then still returns the rejection value.
            int ret = low - 1;

            try
            {
                ret = Convert.ToInt32(sval);
                if ((ret < low) || (ret > high))
                {
                    // Reset before throwing, because ret already holds the out-of-range number.
                    ret = low - 1;
                    throw new System.ApplicationException($"BAD Range value");
                }
            }
            catch (Exception e)
            {
                FRStackController.restLog.TraceEvent(TraceEventType.Error, 101,
                    string.Format(@"{0} RANGE-ERROR: {1} LOW: {2} HIGH: {3} MESSAGE: {4}",
                    DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss.fff"), sval, low, high, e.Message
                    ));
            }

            return ret;
        }
    }
}
