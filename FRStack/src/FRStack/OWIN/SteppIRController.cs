/*
 * Exposes a SteppIR antenna controller through a Web API GET endpoint, where id names a command or
 * a value to read and the optional param carries the command's argument. Each request is checked
 * with WebAppHost.AllowIP, and then, when SteppIR.IsConfigured() holds, a non-empty param runs a
 * command against the shared SteppIR.Instance. StepFreq, EntryFreq and setFollowAnt return their
 * own value at once, while the other commands fall through to a second switch that reads back a
 * status string. Replies pass through retFunc, which writes a verbose trace entry when that level
 * is on. Typed frequency characters build up in the static FreqEntry, which is shared across
 * requests.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using Flex.Smoothlake.FlexLib;
using System.Windows;
using System.Web.WebSockets;
using System.Diagnostics;
using System.Globalization;
using FRStack.STEPPIR;

namespace FRStack.OWIN
{
  public class SteppIRController : ApiController
  {
    public SteppIRController()
    {
    }

    /// <summary>
    /// Static, so characters sent one per request keep accumulating no matter which controller
    /// instance handles each request.
    /// </summary>
    public static string FreqEntry { get; set; }

    /// <summary>
    /// Returns retval unchanged, first tracing the time, id, param and result when the log switch
    /// includes Verbose; with a null restLog the lifted comparison is false and nothing is logged.
    /// </summary>
    private string retFunc(string id, string param, string retval)
    {
      if ((FRStackController.restLog?.Switch.Level & SourceLevels.Verbose) == SourceLevels.Verbose)
      {
        FRStackController.restLog.TraceEvent(TraceEventType.Verbose, 104, StringTable.GetString(-648333694), DateTime.Now.ToString(StringTable.GetString(-648335467)), id, param ?? string.Empty, retval ?? StringTable.GetString(-648335426));
      }
      return retval;
    }

    [HttpGet]
    public object Get(string id, string param = null)
    {
      // Throws before any antenna state is touched when the caller's address is refused.
      if(!WebAppHost.AllowIP(RequestContext))
      {
        throw new UnauthorizedAccessException();
      }

      // An empty id or an unconfigured SteppIR skips both switches and gets the fixed replies at
      // the end.
      if (!string.IsNullOrEmpty(id) && SteppIR.IsConfigured())
      {
			string s = string.Empty;
        if (!string.IsNullOrEmpty(param))
        {
            // Command switch, reached only with a non-empty param; cases that break fall through
            // to the read-back switch, so a single request both acts and reports.
            switch (id)
            {
                case "Open":
                  // "true" opens, "false" closes and "toggle" picks by IsValid; any other param
                  // does nothing.
                  if (param == "true")
                    SteppIR.OpenSIR();
                  else if (param == "false")
                    SteppIR.CloseSIR();
                  else if (param == "toggle")
                  {
                    if (SteppIR.Instance.IsValid)
                      SteppIR.CloseSIR();
                    else
                      SteppIR.OpenSIR();
                  }
                  break;

            case "setHome":
              if (param == "true")
                SteppIR.Instance.setHome();
              break;

            case "goFwd":
              if (param == "true")
                SteppIR.Instance.SetDirForward();
              break;

            case "goRev":
              if (param == "true")
                SteppIR.Instance.SetDirReverse();
              break;

            case "goBidir":
              if (param == "true")
                SteppIR.Instance.SetDirBiDirOr34();
              break;

            // A guarded pattern case compares id against a string-table entry at run time and does
            // the same as goBidir.
            case var _ when id == StringTable.GetString(-648333704):
              if (param == "true")
                SteppIR.Instance.SetDirBiDirOr34();
              break;

            case "Calibrate":
              if (param == "true")
                SteppIR.Instance.setCalibrate();
              break;

            case "goFrstackTrack":
              if (param == "true")
                SteppIR.Instance.setSyncFrstackTrack();
              break;

            case "FrstackTrackManual":
              // Any param other than "true" or "false" flips the current value.
              if (param == "false")
                SteppIR.Instance.IsFrstackTrackManual = false;
              else if (param == "true")
                SteppIR.Instance.IsFrstackTrackManual = true;
              else
                SteppIR.Instance.IsFrstackTrackManual = !SteppIR.Instance.IsFrstackTrackManual;
              break;

            case "Autotrack":
              // Any param other than "true" or "false" flips Autotrack.
              if (param == "true")
                SteppIR.Instance.setAutotrackState(true);
              else if (param == "false")
                SteppIR.Instance.setAutotrackState(false);
              else
                SteppIR.Instance.setAutotrackState(!SteppIR.Instance.Autotrack);
              break;

            case "StepFreq":
              if(!string.IsNullOrEmpty(param))
              {
                // Steps move StepFreq to a multiple of 1000 in its own units.
                const int khzStep = 1000;

                switch (param.ToUpper())
                {
                  case "UP":
                  {
                    var f = SteppIR.Instance.StepFreq;
                    // UP example: 14250 % 1000 = 250, so 14250 + 750 = 15000; from 14000 the
                    // offset is 0 and the result is 15000.
                    var offset = f % khzStep;
                    // step always go to next multiple of 1000
                    f += khzStep - offset;
                    SteppIR.Instance.setFreq(f);
                  }
                  break;

                  case "DOWN":
                  {
                    var f = SteppIR.Instance.StepFreq;
                    // DOWN example: 14250 drops by its offset 250 to 14000; from 14000 the offset
                    // is 0, so it drops a full step to 13000.
                    var offset = f % khzStep;
                    // step always go to next multiple of 1000 if not on one already
                    f -= offset == 0 ? khzStep : offset;
                    SteppIR.Instance.setFreq(f);
                  }
                  break;

                  default:
                    // Any other param is passed as text to setFreq, and whatever it throws is
                    // swallowed, so the reply still reports DispStepFreq.
                    try
                    {
                        SteppIR.Instance.setFreq(param);
                    }
                    catch { }
                    break;
                }
              }
              // Returns here and skips the read-back switch.
              return retFunc(id, param, SteppIR.Instance.DispStepFreq);

            case "EntryFreq":
              if (!string.IsNullOrEmpty(param))
              {
                try
                {
                  // One string-table key commits the buffer, a second clears it, and any other
                  // param adds at most one character.
                  var key = param.ToUpper();
                  if (key == StringTable.GetString(-648337290))
                  {
                    if (!string.IsNullOrEmpty(FreqEntry))
                    {
                      // Parsed with the invariant culture, so '.' is the decimal separator; if
                      // parsing throws, the catch below swallows it and the buffer stays as it
                      // was, since it is cleared only after a successful parse.
                      var freq = Convert.ToDouble(FreqEntry, NumberFormatInfo.InvariantInfo);
                      FreqEntry = string.Empty;
                      SteppIR.Instance.setFreq(freq);
                    }
                  }
                  else if (key == StringTable.GetString(-648337302))
                  {
                    FreqEntry = string.Empty;
                  }
                  else
                  {
                    // Only the first character counts: "5x" appends "5", and "x5" appends nothing.
                    if (char.IsDigit(param[0]) || param[0] == '.')
                      FreqEntry += param[0].ToString();
                    // Once the buffer contains a given string-table substring, it is reset to
                    // empty.
                    if (FreqEntry.IndexOf(StringTable.GetString(-648337378)) >= 0)
                      FreqEntry = string.Empty;
                  }
                }
                catch { }
              }
              return retFunc(id, param, FreqEntry ?? string.Empty);
            
            case "setFollowAnt":
              if(!string.IsNullOrEmpty(param))
              {
                int idx = -1;

                // Digits 0 to 8 parse the whole param, so "3" gives 3; letters A to H map to 1 to
                // 8, e.g. 'C' - 'A' + 1 = 3; 'T' gives 0; any other first character leaves -1, and
                // no call is made.
                switch (param.ToUpper()[0])
                {
                  case '0':
                  case '1':
                  case '2':
                  case '3':
                  case '4':
                  case '5':
                  case '6':
                  case '7':
                  case '8':
                    idx = int.Parse(param);
                    break;
                  case 'A':
                  case 'B':
                  case 'C':
                  case 'D':
                  case 'E':
                  case 'F':
                  case 'G':
                  case 'H':
                    idx = param.ToUpper()[0] - 'A' + 1;
                    break;
                  case 'T':
                    idx = 0;
                    break;
                }

                if (idx >= 0)
                  SteppIR.Instance.setFollowAnt(idx);
              }
              return retFunc(id, param, SteppIR.Instance.FollowAntStr ?? string.Empty);
            }
        }
        

        // Read-back switch, also the only switch for requests without a param; ids not listed
        // leave s empty.
        switch (id)
        {
            // Returns the SteppIR object itself for the framework to serialize, or a string-table
            // message when it is null.
            case "Instance":
                if (SteppIR.Instance != null)
                    return SteppIR.Instance;
                else
                    s = StringTable.GetString(-648330397);
                break;

          case "Open":
            s = SteppIR.Instance.IsValid ? StringTable.GetString(-648333922) : StringTable.GetString(-648333845);
            break;

          case "goFrstackTrack":
          case "FrstackTrackManual":
            s = SteppIR.Instance.IsFrstackTrackManualStr;
            break;

          case "DirStr":
            s = SteppIR.Instance.AntStateStr;
            break;

          case "TxInhibit":
            s = !SteppIR.Instance.IsValid ? string.Empty : SteppIR.Instance.TxInhibit.ToString();
            break;

          case "AntState":
            // Two uppercase hex digits, e.g. 10 becomes "0A".
            s = SteppIR.Instance.IsValid ? SteppIR.Instance.AntState.ToString("X2") : string.Empty;
            break;

          case "Dir":
            s = SteppIR.Instance.AntStateStr;
            break;

          case "Mhz":
            s = SteppIR.Instance.DispSliceFreq;
            break;

          case "EntryFreq":
            s = FreqEntry ?? string.Empty;
            break;
                                   
          case "StepFreq":
            s = SteppIR.Instance.DispStepFreq;
            break;

          case "Autotrack":
            s = !SteppIR.Instance.IsValid ? string.Empty : SteppIR.Instance.Autotrack.ToString();
            break;
            
          case "setFollowAnt":
            // Returns without retFunc, so this reply is not traced.
            return SteppIR.Instance.FollowAntStr;
        }

           return retFunc(id, param, s);
      }

      // Reply used when the id is empty or the SteppIR is not configured.
      if (id == "Instance")
        return StringTable.GetString(-648330397);
      else
        return StringTable.GetString(-648336648);
    }

  }
}
