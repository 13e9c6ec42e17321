/*
 * Serves an HTTP GET endpoint that reads or changes settings of the single radio held in
 * WebAppHost.GlobalRadio. The id names a command and param carries an optional value. Get first
 * checks the caller's address, then switches on the upper-cased id. With no param most commands
 * only report the current value; with a param they set, toggle or step it before reporting.
 * Numeric settings pass param through IncrementCheck, RangeCheck and boundNumber to decide between
 * a snapped step and an absolute value, and FILTERSHARPNESS parses each of its entries with
 * boolCheck and intCheck. Most text replies go through retFunc, which may log the request and
 * returns the text unchanged.
 */
using Flex.Smoothlake.FlexLib;
using FRStack.Models;
using FRStack.Properties;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;

namespace FRStack.OWIN
{
  /// <summary>
  /// Holds no fields of its own. Every change lands on the shared Radio object, on
  /// ConfigStore.Instance or on Settings.Default, so two requests arriving together act on the same
  /// state.
  /// </summary>
  public class RadioController : ApiController
  {
    public RadioController() 
    : base()
    {
    }

    /// <summary>
    /// Passes retval straight back to the caller so each case can log and return in one expression.
    /// Logging happens only when a REST trace source exists and its switch level includes the
    /// Verbose bit. The entry records the current time, formatted by a string-table pattern,
    /// together with id, param and the reply.
    /// </summary>
    private string retFunc(string id, string param, string retval)
    {
      // Testing the Verbose bit before TraceEvent avoids building the timestamp and arguments when
      // verbose tracing is off. A null param or retval is replaced only in the log entry, so the
      // caller still receives the original null.
      if (FRStackController.restLog != null && (FRStackController.restLog.Switch.Level & SourceLevels.Verbose) == SourceLevels.Verbose)
        FRStackController.restLog.TraceEvent(TraceEventType.Verbose, 100, StringTable.GetString(-648335251), DateTime.Now.ToString(StringTable.GetString(-648335467)), id, param ?? string.Empty, retval ?? StringTable.GetString(-648335426));
      return retval;
    }
    /// <summary>
    /// The reply type varies by command: mostly strings from retFunc, but also RadioInfo and
    /// RadioEnumInfo models, string arrays, an array of tuples, the spot list, or a BadRequest
    /// result. Web API turns whichever object is returned into the response body. The only await is
    /// in ACTIVECLIENT, so every other branch returns a task that is already complete.
    /// </summary>
    [HttpGet]
    public async Task<object> Get(string id, [FromUri]string param = null)
    {
      // The address check runs before the radio is touched. A rejected caller gets an exception
      // rather than a reply, so no setting can change for it.
      if (!WebAppHost.AllowIP(RequestContext))
        throw new System.UnauthorizedAccessException();
      // The radio is read once into a local, so every step of one request uses the same Radio
      // instance even if the host swaps GlobalRadio meanwhile.
      Radio radio = WebAppHost.GlobalRadio;
      // With no radio the method falls through to an empty reply. With a radio but an empty id it
      // returns the same string-table text as an unknown command. A case that ends with break,
      // rather than return, also leaves the switch and reaches the final empty reply.
      if (radio != null && !string.IsNullOrEmpty(id))
      {
        switch ((id ?? string.Empty).ToUpper())
        {
          // Builds a fresh model from the radio on each call, so the reply is a snapshot taken at
          // request time.
          case "RADIOINFO":
            return new RadioInfo(radio);
          case "RADIOENUMS":
            return new RadioEnumInfo(radio);
          case "MOXRADIO":
            // The reply is built from moxOn. With no param it is the radio's MOX state, so a
            // status request reports what the radio does.
            bool moxOn = string.IsNullOrEmpty(param) && radio.MoxRadio;
            if (!string.IsNullOrEmpty(param))
            {
              // Named keywords are tried first, compared case-insensitively against two
              // string-table entries: the first switches on and the second switches off. Only text
              // matching neither falls through to the numeric parse below. The same two-keyword
              // and then number scheme is reused by most on/off commands in this switch.
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
              {
                moxOn = true;
                radio.MoxRadio = true;
              }
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                radio.MoxRadio = false;
              else
              {
                // For numbers, 0 means off, 1 means on and any other integer toggles the current
                // state. For example, "2" while MOX is off turns it on, and the reply shows on.
                // Text that matches neither keyword and is not an integer makes Convert.ToInt32
                // throw, and that exception leaves Get.
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    moxOn = false;
                    radio.MoxRadio = false;
                    break;
                  case 1:
                    moxOn = true;
                    radio.MoxRadio = true;
                    break;
                  default:
                    moxOn = !radio.MoxRadio;
                    radio.MoxRadio = moxOn;
                    break;
                }
              }
            }
            // Both on/off replies come from a pair of string-table entries that the other flag
            // commands also use, so clients can read every flag the same way.
            return retFunc(id, param, moxOn ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // Unlike MOXRADIO, the reply reads radio.DAXOn back after the assignment. It therefore
          // reports whatever the Radio object holds at that moment, which for a query with no
          // param is simply the current state.
          case "DAXON":
            if (!string.IsNullOrEmpty(param))
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                radio.DAXOn = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                radio.DAXOn = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    radio.DAXOn = false;
                    break;
                  case 1:
                    radio.DAXOn = true;
                    break;
                  default:
                    radio.DAXOn = !radio.DAXOn;
                    break;
                }
              }
            }
            return retFunc(id, param, radio.DAXOn ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // Uses the same keyword and numeric handling as DAXON, applied to the radio's transmit
          // inhibit flag.
          case "TXINHIBIT":
            if (!string.IsNullOrEmpty(param))
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                radio.TXInhibit = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                radio.TXInhibit = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    radio.TXInhibit = false;
                    break;
                  case 1:
                    radio.TXInhibit = true;
                    break;
                  default:
                    radio.TXInhibit = !radio.TXInhibit;
                    break;
                }
              }
            }
            return retFunc(id, param, radio.TXInhibit ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          case "ACCON":
            if (!string.IsNullOrEmpty(param))
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                radio.ACCOn = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                radio.ACCOn = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    radio.ACCOn = false;
                    break;
                  case 1:
                    radio.ACCOn = true;
                    break;
                  default:
                    radio.ACCOn = !radio.ACCOn;
                    break;
                }
              }
            }
            return retFunc(id, param, radio.ACCOn ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          case "BINAURAL":
            if (!string.IsNullOrEmpty(param))
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                radio.BinauralRX = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                radio.BinauralRX = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    radio.BinauralRX = false;
                    break;
                  case 1:
                    radio.BinauralRX = true;
                    break;
                  default:
                    radio.BinauralRX = !radio.BinauralRX;
                    break;
                }
              }
            }
            return retFunc(id, param, radio.BinauralRX ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // Tune control turns param into a request number. The first keyword maps to 1, the
          // second to 0, and anything else is parsed as an integer, so non-numeric text throws
          // here too.
          case "TX":
            if (!string.IsNullOrEmpty(param))
            {
              int tuneRequest = 0;
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                tuneRequest = 1;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                tuneRequest = 0;
              else
                tuneRequest = Convert.ToInt32(param);
              // 0 ends tuning, 1 starts tuning, and any other value toggles. Requests that would
              // not change anything, such as 0 while not tuning, leave the radio alone.
              switch (tuneRequest)
              {
                case 0:
                  // Stopping is logged at Information level before TXTuneSet(false), so the log
                  // records the request even if the radio call fails.
                  if (radio.TXTune)
                  {
                    if (FRStackController.restLog != null && (FRStackController.restLog.Switch.Level & SourceLevels.Information) == SourceLevels.Information)
                      FRStackController.restLog.TraceEvent(TraceEventType.Information, 100, "TUNING OFF requested via REST.");
                    radio.TXTuneSet(false);
                    break;
                  }
                  break;
                case 1:
                  if (!radio.TXTune)
                  {
                    // A start request is silently ignored while the interlock reports
                    // Transmitting. The reply then still shows tuning as off.
                    if (radio.InterlockState == InterlockState.Transmitting)
                      break;
                    try
                    {
                      // Tuning starts only when ConfigStore's shared TuneState is TuneState0, so a
                      // tune sequence already in progress elsewhere in the program blocks a REST
                      // start. The order here is broadcast, then set the state to
                      // FRStackSetTuneOn, then key the radio. Other users of the shared state
                      // therefore see the claim before the radio starts tuning.
                      if (ConfigStore.Instance.TuneState == ConfigStore.tuneCommand.TuneState0)
                      {
                        ConfigStore.Instance.BroadcastMessage(radio, "TUNE Request: InstanceREST");
                        ConfigStore.Instance.TuneState = ConfigStore.tuneCommand.FRStackSetTuneOn;
                        radio.TXTuneSet(true);
                        break;
                      }
                      break;
                    }
                    catch (Exception ex)
                    {
                      // A failure while starting returns Web API's BadRequest result carrying the
                      // exception text, instead of the usual on/off string.
                      return BadRequest(ex.Message);
                    }
                  }
                  break;
                // The toggle path repeats the start checks from case 1 but broadcasts a different
                // label. When tuning is already on, it stops tuning in the same way as case 0.
                default:
                  if (!radio.TXTune)
                  {
                    if (radio.InterlockState == InterlockState.Transmitting)
                      break;
                    try
                    {
                      if (ConfigStore.Instance.TuneState == ConfigStore.tuneCommand.TuneState0)
                      {
                        ConfigStore.Instance.BroadcastMessage(radio, "TUNE Request: MulticastREST");
                        ConfigStore.Instance.TuneState = ConfigStore.tuneCommand.FRStackSetTuneOn;
                        radio.TXTuneSet(true);
                        break;
                      }
                      break;
                    }
                    catch (Exception ex)
                    {
                      return BadRequest(ex.Message);
                    }
                  }
                  else
                  {
                    if (FRStackController.restLog != null && (FRStackController.restLog.Switch.Level & SourceLevels.Information) == SourceLevels.Information)
                      FRStackController.restLog.TraceEvent(TraceEventType.Information, 100, "TUNING OFF requested via REST.");
                    radio.TXTuneSet(false);
                    break;
                  }
              }
            }
            // The reply reads TXTune after TXTuneSet, so it shows what the Radio object reports
            // immediately after the call.
            return retFunc(id, param, radio.TXTune ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // A param is applied only when the radio reports transmit monitoring as available.
          // Otherwise the request acts as a query and returns the current monitor state.
          case "TXMON":
            if (!string.IsNullOrEmpty(param) && radio.TxMonAvailable)
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                radio.TXMonitor = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                radio.TXMonitor = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    radio.TXMonitor = false;
                    break;
                  case 1:
                    radio.TXMonitor = true;
                    break;
                  default:
                    radio.TXMonitor = !radio.TXMonitor;
                    break;
                }
              }
            }
            return retFunc(id, param, radio.TXMonitor ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // Despite the command name, every branch here reads and writes TXCWMonitorGain. UP and
          // DWN move by 10 and snap to the grid of 10: from 47, UP gives 50 and DWN gives 40; from
          // 50, UP gives 60.
          case "TXCWMONITORPITCH":
            if (!string.IsNullOrEmpty(param))
            {
              switch (param.ToUpper())
              {
                case "UP":
                  radio.TXCWMonitorGain = boundNumber(radio.TXCWMonitorGain, 10, 10);
                  break;
                case "DWN":
                  radio.TXCWMonitorGain = boundNumber(radio.TXCWMonitorGain, -10, 10);
                  break;
                default:
                  // A param is first tried as a relative step. Only the magnitudes accepted by
                  // IncrementCheck count, so "10" raises the value by ten instead of setting it to
                  // 10, and "-25" lowers it on a grid of 25.
                  int? step = this.IncrementCheck(param);
                  if (step.HasValue)
                  {
                    radio.TXCWMonitorGain = boundNumber(radio.TXCWMonitorGain, step.Value, Math.Abs(step.Value));
                    break;
                  }
                  // Anything that is not a step is taken as an absolute level from 0 to 100.
                  // RangeCheck returns -1 for out-of-range or unparsable text, so the value >= 0
                  // test leaves the setting unchanged in those cases.
                  int value = RangeCheck(0, 100, param);
                  if (value >= 0)
                  {
                    radio.TXCWMonitorGain = value;
                    break;
                  }
                  break;
              }
            }
            // The "D1" format pads to at least one digit, so a level of 7 is sent as "≈7" and 100
            // as "≈100".
            return retFunc(id, param, $"≈{radio.TXCWMonitorGain:D1}");
          // Same step, snap and 0..100 absolute rules as the previous command, applied to the CW
          // monitor pan.
          case "TXCWMONITORPAN":
            if (!string.IsNullOrEmpty(param))
            {
              switch (param.ToUpper())
              {
                case "UP":
                  radio.TXCWMonitorPan = boundNumber(radio.TXCWMonitorPan, 10, 10);
                  break;
                case "DWN":
                  radio.TXCWMonitorPan = boundNumber(radio.TXCWMonitorPan, -10, 10);
                  break;
                default:
                  int? step = this.IncrementCheck(param);
                  if (step.HasValue)
                  {
                    radio.TXCWMonitorPan = boundNumber(radio.TXCWMonitorPan, step.Value, Math.Abs(step.Value));
                    break;
                  }
                  int value = RangeCheck(0, 100, param);
                  if (value >= 0)
                  {
                    radio.TXCWMonitorPan = value;
                    break;
                  }
                  break;
              }
            }
            return retFunc(id, param, $"≈{radio.TXCWMonitorPan:D1}");
          // Sideband monitor gain follows the same rules: UP and DWN move by 10 on a grid of 10,
          // accepted step magnitudes move by that amount, and other integers from 0 to 100 are set
          // directly.
          case "TXSBMONITORGAIN":
            if (!string.IsNullOrEmpty(param))
            {
              switch (param.ToUpper())
              {
                case "UP":
                  radio.TXSBMonitorGain = boundNumber(radio.TXSBMonitorGain, 10, 10);
                  break;
                case "DWN":
                  radio.TXSBMonitorGain = boundNumber(radio.TXSBMonitorGain, -10, 10);
                  break;
                default:
                  int? step = this.IncrementCheck(param);
                  if (step.HasValue)
                  {
                    radio.TXSBMonitorGain = boundNumber(radio.TXSBMonitorGain, step.Value, Math.Abs(step.Value));
                    break;
                  }
                  int value = RangeCheck(0, 100, param);
                  if (value >= 0)
                  {
                    radio.TXSBMonitorGain = value;
                    break;
                  }
                  break;
              }
            }
            return retFunc(id, param, $"≈{radio.TXSBMonitorGain:D1}");
          // Sideband monitor pan uses the step of 10 and the 0..100 absolute range.
          case "TXSBMONITORPAN":
            if (!string.IsNullOrEmpty(param))
            {
              switch (param.ToUpper())
              {
                case "UP":
                  radio.TXSBMonitorPan = boundNumber(radio.TXSBMonitorPan, 10, 10);
                  break;
                case "DWN":
                  radio.TXSBMonitorPan = boundNumber(radio.TXSBMonitorPan, -10, 10);
                  break;
                default:
                  int? step = this.IncrementCheck(param);
                  if (step.HasValue)
                  {
                    radio.TXSBMonitorPan = boundNumber(radio.TXSBMonitorPan, step.Value, Math.Abs(step.Value));
                    break;
                  }
                  int value = RangeCheck(0, 100, param);
                  if (value >= 0)
                  {
                    radio.TXSBMonitorPan = value;
                    break;
                  }
                  break;
              }
            }
            return retFunc(id, param, $"≈{radio.TXSBMonitorPan:D1}");
          // RF power moves by 5 on a grid of 5 for UP and DWN. From 37, UP gives 40 and DWN gives
          // 35; from 40, UP gives 45.
          case "TXRFPOWER":
            if (!string.IsNullOrEmpty(param))
            {
              switch (param.ToUpper())
              {
                case "UP":
                  radio.RFPower = boundNumber(radio.RFPower, 5, 5);
                  break;
                case "DWN":
                  radio.RFPower = boundNumber(radio.RFPower, -5, 5);
                  break;
                default:
                  int? step = this.IncrementCheck(param);
                  if (step.HasValue)
                  {
                    radio.RFPower = boundNumber(radio.RFPower, step.Value, Math.Abs(step.Value));
                    break;
                  }
                  int value = RangeCheck(0, 100, param);
                  if (value >= 0)
                  {
                    radio.RFPower = value;
                    break;
                  }
                  break;
              }
            }
            return retFunc(id, param, $"≈{radio.RFPower:D1}");
          // Tune power uses the same step of 5 and the 0..100 absolute range as RF power.
          case "TXTUNEPOWER":
            if (!string.IsNullOrEmpty(param))
            {
              switch (param.ToUpper())
              {
                case "UP":
                  radio.TunePower = boundNumber(radio.TunePower, 5, 5);
                  break;
                case "DWN":
                  radio.TunePower = boundNumber(radio.TunePower, -5, 5);
                  break;
                default:
                  int? step = this.IncrementCheck(param);
                  if (step.HasValue)
                  {
                    radio.TunePower = boundNumber(radio.TunePower, step.Value, Math.Abs(step.Value));
                    break;
                  }
                  int value = RangeCheck(0, 100, param);
                  if (value >= 0)
                  {
                    radio.TunePower = value;
                    break;
                  }
                  break;
              }
            }
            return retFunc(id, param, $"≈{radio.TunePower:D1}");
          // AM carrier level steps by 5 and accepts absolute values from 0 to 100.
          case "TXAMCARRIERLEVEL":
            if (!string.IsNullOrEmpty(param))
            {
              switch (param.ToUpper())
              {
                case "UP":
                  radio.AMCarrierLevel = boundNumber(radio.AMCarrierLevel, 5, 5);
                  break;
                case "DWN":
                  radio.AMCarrierLevel = boundNumber(radio.AMCarrierLevel, -5, 5);
                  break;
                default:
                  int? step = this.IncrementCheck(param);
                  if (step.HasValue)
                  {
                    radio.AMCarrierLevel = boundNumber(radio.AMCarrierLevel, step.Value, Math.Abs(step.Value));
                    break;
                  }
                  int value = RangeCheck(0, 100, param);
                  if (value >= 0)
                  {
                    radio.AMCarrierLevel = value;
                    break;
                  }
                  break;
              }
            }
            return retFunc(id, param, $"≈{radio.AMCarrierLevel:D1}");
          // Controls the active amplifier's operate flag instead of a radio property. It replies
          // with its own pair of string-table texts, or a fixed "not available" message when no
          // amplifier is active.
          case "TRANSVERTON":
            if (radio?.ActiveAmplifier != null)
            {
              if (!string.IsNullOrEmpty(param))
              {
                if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                  radio.ActiveAmplifier.IsOperate = true;
                else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                  radio.ActiveAmplifier.IsOperate = false;
                else
                {
                  switch (Convert.ToInt32(param))
                  {
                    case 0:
                      radio.ActiveAmplifier.IsOperate = false;
                      break;
                    case 1:
                      radio.ActiveAmplifier.IsOperate = true;
                      break;
                    default:
                      radio.ActiveAmplifier.IsOperate = !radio.ActiveAmplifier.IsOperate;
                      break;
                  }
                }
              }
              // The reply reads IsOperate back after any change, so a query with no param reports
              // the current operate state.
              return retFunc(id, param, radio.ActiveAmplifier.IsOperate ? StringTable.GetString(-648334981) : StringTable.GetString(-648335034));
            }
            return retFunc(id, param, "Transverter Not Available");
          // Mic input selection is relative for UP and DWN, which call the hotkey helper's
          // previous and next routines. Note that UP maps to previous.
          case "MICINPUT":
            if (!string.IsNullOrEmpty(param))
            {
              switch (param.ToUpper())
              {
                case "UP":
                  RadioHotkeyHelper.RadioMicPrev();
                  break;
                case "DWN":
                  RadioHotkeyHelper.RadioMicNext();
                  break;
                default:
                  // Any other param must match an entry of MicInputList as IndexOf reports it.
                  // Unknown names are ignored, and the reply is the current input.
                  int index = radio.MicInputList.IndexOf(param);
                  if (index >= 0)
                  {
                    radio.MicInput = param;
                    break;
                  }
                  break;
              }
            }
            return retFunc(id, param, radio.MicInput ?? string.Empty);
          // Mic level moves by 5 on a grid of 5 for UP and DWN and accepts absolute values from 0
          // to 100. Because 5 is an accepted step magnitude, "5" raises the level by five rather
          // than setting it to 5.
          case "MICLEVEL":
            if (!string.IsNullOrEmpty(param))
            {
              switch (param.ToUpper())
              {
                case "UP":
                  radio.MicLevel = boundNumber(radio.MicLevel, 5, 5);
                  break;
                case "DWN":
                  radio.MicLevel = boundNumber(radio.MicLevel, -5, 5);
                  break;
                default:
                  int? step = this.IncrementCheck(param);
                  if (step.HasValue)
                  {
                    radio.MicLevel = boundNumber(radio.MicLevel, step.Value, Math.Abs(step.Value));
                    break;
                  }
                  int value = RangeCheck(0, 100, param);
                  if (value >= 0)
                  {
                    radio.MicLevel = value;
                    break;
                  }
                  break;
              }
            }
            return retFunc(id, param, $"≈{radio.MicLevel:D1}");
          // Mic bias uses the standard two-keyword, 0, 1 or toggle handling.
          case "MICBIAS":
            if (!string.IsNullOrEmpty(param))
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                radio.MicBias = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                radio.MicBias = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    radio.MicBias = false;
                    break;
                  case 1:
                    radio.MicBias = true;
                    break;
                  default:
                    radio.MicBias = !radio.MicBias;
                    break;
                }
              }
            }
            return retFunc(id, param, radio.MicBias ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // Mic boost is handled the same way as mic bias.
          case "MICBOOST":
            if (!string.IsNullOrEmpty(param))
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                radio.MicBoost = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                radio.MicBoost = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    radio.MicBoost = false;
                    break;
                  case 1:
                    radio.MicBoost = true;
                    break;
                  default:
                    radio.MicBoost = !radio.MicBoost;
                    break;
                }
              }
            }
            return retFunc(id, param, radio.MicBoost ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // The MetInRX flag is handled with the standard on/off and toggle rules.
          case "METINRX":
            if (!string.IsNullOrEmpty(param))
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                radio.MetInRX = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                radio.MetInRX = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    radio.MetInRX = false;
                    break;
                  case 1:
                    radio.MetInRX = true;
                    break;
                  default:
                    radio.MetInRX = !radio.MetInRX;
                    break;
                }
              }
            }
            return retFunc(id, param, radio.MetInRX ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // The compander on flag is handled with the standard on/off and toggle rules.
          case "CPDR":
            if (!string.IsNullOrEmpty(param))
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                radio.CompanderOn = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                radio.CompanderOn = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    radio.CompanderOn = false;
                    break;
                  case 1:
                    radio.CompanderOn = true;
                    break;
                  default:
                    radio.CompanderOn = !radio.CompanderOn;
                    break;
                }
              }
            }
            return retFunc(id, param, radio.CompanderOn ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // Compander level steps by 5 and accepts absolute values from 0 to 100. From 63, DWN
          // gives 60.
          case "CPDRLEVEL":
            if (!string.IsNullOrEmpty(param))
            {
              switch (param.ToUpper())
              {
                case "UP":
                  radio.CompanderLevel = boundNumber(radio.CompanderLevel, 5, 5);
                  break;
                case "DWN":
                  radio.CompanderLevel = boundNumber(radio.CompanderLevel, -5, 5);
                  break;
                default:
                  int? step = this.IncrementCheck(param);
                  if (step.HasValue)
                  {
                    radio.CompanderLevel = boundNumber(radio.CompanderLevel, step.Value, Math.Abs(step.Value));
                    break;
                  }
                  int value = RangeCheck(0, 100, param);
                  if (value >= 0)
                  {
                    radio.CompanderLevel = value;
                    break;
                  }
                  break;
              }
            }
            return retFunc(id, param, $"≈{radio.CompanderLevel:D1}");
          // Line-out gain steps by 10 for UP and DWN and accepts absolute values from 0 to 100.
          case "LINEOUTGAIN":
            if (!string.IsNullOrEmpty(param))
            {
              switch (param.ToUpper())
              {
                case "UP":
                  radio.LineoutGain = boundNumber(radio.LineoutGain, 10, 10);
                  break;
                case "DWN":
                  radio.LineoutGain = boundNumber(radio.LineoutGain, -10, 10);
                  break;
                default:
                  int? step = this.IncrementCheck(param);
                  if (step.HasValue)
                  {
                    radio.LineoutGain = boundNumber(radio.LineoutGain, step.Value, Math.Abs(step.Value));
                    break;
                  }
                  int value = RangeCheck(0, 100, param);
                  if (value >= 0)
                  {
                    radio.LineoutGain = value;
                    break;
                  }
                  break;
              }
            }
            return retFunc(id, param, $"≈{radio.LineoutGain:D1}");
          // Line-out mute uses the standard on/off and toggle rules.
          case "LINEOUTMUTE":
            if (!string.IsNullOrEmpty(param))
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                radio.LineoutMute = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                radio.LineoutMute = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    radio.LineoutMute = false;
                    break;
                  case 1:
                    radio.LineoutMute = true;
                    break;
                  default:
                    radio.LineoutMute = !radio.LineoutMute;
                    break;
                }
              }
            }
            return retFunc(id, param, radio.LineoutMute ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // Headphone gain steps by 10 and accepts absolute values from 0 to 100.
          case "HEADPHONEGAIN":
            if (!string.IsNullOrEmpty(param))
            {
              switch (param.ToUpper())
              {
                case "UP":
                  radio.HeadphoneGain = boundNumber(radio.HeadphoneGain, 10, 10);
                  break;
                case "DWN":
                  radio.HeadphoneGain = boundNumber(radio.HeadphoneGain, -10, 10);
                  break;
                default:
                  int? step = this.IncrementCheck(param);
                  if (step.HasValue)
                  {
                    radio.HeadphoneGain = boundNumber(radio.HeadphoneGain, step.Value, Math.Abs(step.Value));
                    break;
                  }
                  int value = RangeCheck(0, 100, param);
                  if (value >= 0)
                  {
                    radio.HeadphoneGain = value;
                    break;
                  }
                  break;
              }
            }
            return retFunc(id, param, $"≈{radio.HeadphoneGain:D1}");
          // Headphone mute uses the standard on/off and toggle rules.
          case "HEADPHONEMUTE":
            if (!string.IsNullOrEmpty(param))
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                radio.HeadphoneMute = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                radio.HeadphoneMute = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    radio.HeadphoneMute = false;
                    break;
                  case 1:
                    radio.HeadphoneMute = true;
                    break;
                  default:
                    radio.HeadphoneMute = !radio.HeadphoneMute;
                    break;
                }
              }
            }
            return retFunc(id, param, radio.HeadphoneMute ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // The full duplex flag uses the standard on/off and toggle rules.
          case "FULLDUPLEX":
            if (!string.IsNullOrEmpty(param))
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                radio.FullDuplexEnabled = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                radio.FullDuplexEnabled = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    radio.FullDuplexEnabled = false;
                    break;
                  case 1:
                    radio.FullDuplexEnabled = true;
                    break;
                  default:
                    radio.FullDuplexEnabled = !radio.FullDuplexEnabled;
                    break;
                }
              }
            }
            return retFunc(id, param, radio.FullDuplexEnabled ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // The param is parsed only so that non-numeric text throws. Any integer, including 0,
          // triggers the mute-all hotkey, and the reply is always empty.
          case "MICSMUTEALL":
            if (!string.IsNullOrEmpty(param))
            {
              Convert.ToInt32(param);
              RadioHotkeyHelper.HotkeySMuteAll();
            }
            return retFunc(id, param, string.Empty);
          // Simple VOX enable uses the standard on/off and toggle rules.
          case "VOX":
            if (!string.IsNullOrEmpty(param))
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                radio.SimpleVOXEnable = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                radio.SimpleVOXEnable = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    radio.SimpleVOXEnable = false;
                    break;
                  case 1:
                    radio.SimpleVOXEnable = true;
                    break;
                  default:
                    radio.SimpleVOXEnable = !radio.SimpleVOXEnable;
                    break;
                }
              }
            }
            return retFunc(id, param, radio.SimpleVOXEnable ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // The switch compares param as sent, without ToUpper, so only exact "UP" and "DWN" take
          // the step-of-10 path. A lower-case "up" reaches IncrementCheck, fails as a number, and
          // then RangeCheck rejects it too.
          case "VOXLEVEL":
            if (!string.IsNullOrEmpty(param))
            {
              switch (param)
              {
                case "UP":
                  radio.SimpleVOXLevel = boundNumber(radio.SimpleVOXLevel, 10, 10);
                  break;
                case "DWN":
                  radio.SimpleVOXLevel = boundNumber(radio.SimpleVOXLevel, -10, 10);
                  break;
                default:
                  int? step = this.IncrementCheck(param);
                  if (step.HasValue)
                  {
                    radio.SimpleVOXLevel = boundNumber(radio.SimpleVOXLevel, step.Value, Math.Abs(step.Value));
                    break;
                  }
                  int value = RangeCheck(0, 100, param);
                  if (value >= 0)
                  {
                    radio.SimpleVOXLevel = value;
                    break;
                  }
                  break;
              }
            }
            return retFunc(id, param, $"≈{radio.SimpleVOXLevel:D1}");
          // VOX delay follows the same exact-case UP and DWN matching, the step of 10 and the
          // 0..100 absolute range.
          case "VOXDELAY":
            if (!string.IsNullOrEmpty(param))
            {
              switch (param)
              {
                case "UP":
                  radio.SimpleVOXDelay = boundNumber(radio.SimpleVOXDelay, 10, 10);
                  break;
                case "DWN":
                  radio.SimpleVOXDelay = boundNumber(radio.SimpleVOXDelay, -10, 10);
                  break;
                default:
                  int? step = this.IncrementCheck(param);
                  if (step.HasValue)
                  {
                    radio.SimpleVOXDelay = boundNumber(radio.SimpleVOXDelay, step.Value, Math.Abs(step.Value));
                    break;
                  }
                  int value = RangeCheck(0, 100, param);
                  if (value >= 0)
                  {
                    radio.SimpleVOXDelay = value;
                    break;
                  }
                  break;
              }
            }
            return retFunc(id, param, $"≈{radio.SimpleVOXDelay:D1}");
          // CW pitch steps by 10 for UP and DWN. RangeCheck accepts absolute values from 100 to
          // 6000 and, on failure, returns 99, one below its lower bound.
          case "CWPITCH":
            if (!string.IsNullOrEmpty(param))
            {
              switch (param)
              {
                case "UP":
                  radio.CWPitch = boundNumber(radio.CWPitch, 10, 10);
                  break;
                case "DWN":
                  radio.CWPitch = boundNumber(radio.CWPitch, -10, 10);
                  break;
                default:
                  int? step = this.IncrementCheck(param);
                  if (step.HasValue)
                  {
                    radio.CWPitch = boundNumber(radio.CWPitch, step.Value, Math.Abs(step.Value));
                    break;
                  }
                  int value = RangeCheck(100, 6000, param);
                  if (value >= 0)
                  {
                    radio.CWPitch = value;
                    break;
                  }
                  break;
              }
            }
            return retFunc(id, param, $"≈{radio.CWPitch:D1}");
          // CW speed steps by 5. The absolute range is 5 to 100, and RangeCheck's failure value is
          // 4, which the value >= 5 test rejects.
          case "CWSPEED":
            if (!string.IsNullOrEmpty(param))
            {
              switch (param)
              {
                case "UP":
                  radio.CWSpeed = boundNumber(radio.CWSpeed, 5, 5);
                  break;
                case "DWN":
                  radio.CWSpeed = boundNumber(radio.CWSpeed, -5, 5);
                  break;
                default:
                  int? step = this.IncrementCheck(param);
                  if (step.HasValue)
                  {
                    radio.CWSpeed = boundNumber(radio.CWSpeed, step.Value, Math.Abs(step.Value));
                    break;
                  }
                  int value = RangeCheck(5, 100, param);
                  if (value >= 5)
                  {
                    radio.CWSpeed = value;
                    break;
                  }
                  break;
              }
            }
            return retFunc(id, param, $"≈{radio.CWSpeed:D1}");
          // CW delay steps by 50 on a grid of 50 and accepts absolute values from 0 to 2000. From
          // 130, UP gives 150 and DWN gives 100.
          case "CWDELAY":
            if (!string.IsNullOrEmpty(param))
            {
              switch (param)
              {
                case "UP":
                  radio.CWDelay = boundNumber(radio.CWDelay, 50, 50);
                  break;
                case "DWN":
                  radio.CWDelay = boundNumber(radio.CWDelay, -50, 50);
                  break;
                default:
                  int? step = this.IncrementCheck(param);
                  if (step.HasValue)
                  {
                    radio.CWDelay = boundNumber(radio.CWDelay, step.Value, Math.Abs(step.Value));
                    break;
                  }
                  int value = RangeCheck(0, 2000, param);
                  if (value >= 0)
                  {
                    radio.CWDelay = value;
                    break;
                  }
                  break;
              }
            }
            return retFunc(id, param, $"≈{radio.CWDelay:D1}");
          // CW break-in uses the standard on/off and toggle rules.
          case "CWBREAKIN":
            if (!string.IsNullOrEmpty(param))
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                radio.CWBreakIn = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                radio.CWBreakIn = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    radio.CWBreakIn = false;
                    break;
                  case 1:
                    radio.CWBreakIn = true;
                    break;
                  default:
                    radio.CWBreakIn = !radio.CWBreakIn;
                    break;
                }
              }
            }
            return retFunc(id, param, radio.CWBreakIn ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // The CW sidetone flag uses the standard on/off and toggle rules.
          case "CWSIDETONE":
            if (!string.IsNullOrEmpty(param))
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                radio.CWSidetone = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                radio.CWSidetone = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    radio.CWSidetone = false;
                    break;
                  case 1:
                    radio.CWSidetone = true;
                    break;
                  default:
                    radio.CWSidetone = !radio.CWSidetone;
                    break;
                }
              }
            }
            return retFunc(id, param, radio.CWSidetone ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // Iambic mode A is set independently of mode B here; neither command changes the other
          // flag.
          case "CWIAMBICA":
            if (!string.IsNullOrEmpty(param))
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                radio.CWIambicModeA = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                radio.CWIambicModeA = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    radio.CWIambicModeA = false;
                    break;
                  case 1:
                    radio.CWIambicModeA = true;
                    break;
                  default:
                    radio.CWIambicModeA = !radio.CWIambicModeA;
                    break;
                }
              }
            }
            return retFunc(id, param, radio.CWIambicModeA ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // Iambic mode B uses the standard on/off and toggle rules.
          case "CWIAMBICB":
            if (!string.IsNullOrEmpty(param))
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                radio.CWIambicModeB = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                radio.CWIambicModeB = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    radio.CWIambicModeB = false;
                    break;
                  case 1:
                    radio.CWIambicModeB = true;
                    break;
                  default:
                    radio.CWIambicModeB = !radio.CWIambicModeB;
                    break;
                }
              }
            }
            return retFunc(id, param, radio.CWIambicModeB ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // Paddle swap uses the standard on/off and toggle rules.
          case "CWSWAPPADDLES":
            if (!string.IsNullOrEmpty(param))
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                radio.CWSwapPaddles = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                radio.CWSwapPaddles = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    radio.CWSwapPaddles = false;
                    break;
                  case 1:
                    radio.CWSwapPaddles = true;
                    break;
                  default:
                    radio.CWSwapPaddles = !radio.CWSwapPaddles;
                    break;
                }
              }
            }
            return retFunc(id, param, radio.CWSwapPaddles ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // Slice actions run through the hotkey helper. UP activates the previous slice, ADD and
          // DEL create and remove a slice, and any other non-empty text activates the next slice.
          case "SLICE":
            if (!string.IsNullOrEmpty(param))
            {
              switch (param.ToUpper())
              {
                case "UP":
                  RadioHotkeyHelper.HotkeySActivatePrev();
                  break;
                case "ADD":
                  RadioHotkeyHelper.RXAdd();
                  break;
                case "DEL":
                  RadioHotkeyHelper.RXDel();
                  break;
                default:
                  RadioHotkeyHelper.HotkeySActivateNext();
                  break;
              }
            }
            // The reply names the active slice as letter and index, for example "A(0)", or is
            // empty when no slice is active.
            return radio.ActiveSlice != null ? retFunc(id, param, $"{radio.ActiveSlice.Letter}({radio.ActiveSlice.Index})") : retFunc(id, param, string.Empty);
          // Only ADD and DEL act on panadapters. Other text is ignored, and the reply is always
          // empty.
          case "PAN":
            if (!string.IsNullOrEmpty(param))
            {
              switch ((param ?? string.Empty).ToUpper())
              {
                case "ADD":
                  RadioHotkeyHelper.PanAdd();
                  break;
                case "DEL":
                  RadioHotkeyHelper.PanDel();
                  break;
              }
            }
            return retFunc(id, param, string.Empty);
          // Returns the station names of all GUI clients as a string array, but only for a bare
          // query. With a param, break leads to the method's final empty-string reply.
          case "CLIENTS":
            List<GUIClient> guiClientList = radio?.GuiClients.ToList();
            if (string.IsNullOrEmpty(param) && guiClientList != null)
              return guiClientList.Select(client => client.Station).ToList().ToArray();
            break;
          // A param switches the active slice to another GUI client. This is attempted only when
          // more than one client is connected and a slice is active. Without a switch, the reply
          // is the station of the client that owns the active slice.
          case "ACTIVECLIENT":
            string ownerStation = string.Empty;
            try
            {
              if (!string.IsNullOrEmpty(param) && radio.GuiClients.Count > 1 && radio.ActiveSlice != null)
              {
                string clientId = null;
                string clientStation = null;
                // When param matches one string-table keyword, the target is the client listed
                // just before the one owning the active slice. The loop keeps overwriting clientId
                // with each client it passes before reaching the owner.
                if (param.ToUpper() == StringTable.GetString(-648337387))
                {
                  // Example: with clients A, B and C where C owns the slice, the loop records A,
                  // then B, and stops at C, so B is chosen. If the owner is never found, the last
                  // client in the list is chosen.
                  foreach (GUIClient guiClient in radio.GuiClients)
                  {
                    if (guiClient.ClientHandle == radio.ActiveSlice.ClientHandle)
                      break;
                    clientId = guiClient.ClientID;
                    clientStation = guiClient.Station;
                  }
                  // When the owner is first in the list, nothing was recorded, so the second
                  // client, index 1, is chosen. The Count > 1 test above ensures that index
                  // exists.
                  if (clientId == null)
                  {
                    GUIClient guiClient = radio.GuiClients[1];
                    clientId = guiClient.ClientID;
                    clientStation = guiClient.Station;
                  }
                }
                else
                {
                  // Otherwise param is a station name, matched case-insensitively after trimming.
                  // If the named client already owns the active slice, nothing is recorded, and
                  // the request falls through to reporting the current owner.
                  foreach (GUIClient guiClient in radio.GuiClients)
                  {
                    if (string.Compare(guiClient.Station, param.Trim(), true) == 0)
                    {
                      if (radio.ActiveSlice.ClientHandle != guiClient.ClientHandle)
                      {
                        clientId = guiClient.ClientID;
                        clientStation = guiClient.Station;
                        break;
                      }
                      break;
                    }
                  }
                }
                if (clientId != null)
                {
                  // The client change is awaited before replying, and the reply is the chosen
                  // station rather than one re-read from the radio.
                  await RadioHotkeyHelper.ClientChanged(clientId);
                  return retFunc(id, param, clientStation ?? string.Empty);
                }
              }
              // A ClientHandle of 0 is treated as no owner, which leaves ownerStation empty.
              Slice activeSlice = radio.ActiveSlice;
              if (activeSlice != null && activeSlice.ClientHandle != 0U)
              {
                GUIClient clientByClientHandle = radio.FindGUIClientByClientHandle(activeSlice.ClientHandle);
                if (clientByClientHandle != null)
                  ownerStation = clientByClientHandle.Station;
              }
            }
            catch
            {
            }
            // Any exception above is swallowed, so the reply is whatever ownerStation held at that
            // point, usually empty.
            return retFunc(id, param, ownerStation ?? string.Empty);
          // Despite the command name, this adjusts the CWX Delay. UP and DWN move by 10 on a grid
          // of 10, accepted step magnitudes move by that step, and absolute values from 0 to 2000
          // are set directly.
          case "CWSPEED2":
            string delayText = string.Empty;
            // When the radio has no CWX object, the param is ignored and the reply is empty rather
            // than a number.
            CWX delayCwx = radio.GetCWX();
            if (delayCwx != null)
            {
              if (!string.IsNullOrEmpty(param))
              {
                switch (param)
                {
                  case "UP":
                    delayCwx.Delay = boundNumber(delayCwx.Delay, 10, 10);
                    break;
                  case "DWN":
                    delayCwx.Delay = boundNumber(delayCwx.Delay, -10, 10);
                    break;
                  default:
                    int? step = this.IncrementCheck(param);
                    if (step.HasValue)
                    {
                      delayCwx.Delay = boundNumber(delayCwx.Delay, step.Value, Math.Abs(step.Value));
                      break;
                    }
                    int value = RangeCheck(0, 2000, param);
                    if (value >= 0)
                      delayCwx.Delay = value;
                    break;
                }
              }
              delayText = delayCwx.Delay.ToString();
            }
            return retFunc(id, param, delayText);
          // Here UP and DWN change the CWX Speed by exactly 1 without snapping, unlike the other
          // stepped commands. Steps and absolute values from 5 to 100 follow the usual rules.
          case "CWSPEED3":
            string speedText = string.Empty;
            CWX speedCwx = radio.GetCWX();
            if (speedCwx != null)
            {
              if (!string.IsNullOrEmpty(param))
              {
                switch (param)
                {
                  case "UP":
                    ++speedCwx.Speed;
                    break;
                  case "DWN":
                    --speedCwx.Speed;
                    break;
                  default:
                    int? step = this.IncrementCheck(param);
                    if (step.HasValue)
                    {
                      speedCwx.Speed = boundNumber(speedCwx.Speed, step.Value, Math.Abs(step.Value));
                      break;
                    }
                    int value = RangeCheck(5, 100, param);
                    if (value >= 5)
                      speedCwx.Speed = value;
                    break;
                }
              }
              speedText = speedCwx.Speed.ToString();
            }
            return retFunc(id, param, speedText);
          // Only numbers are accepted here: 0 and 1 set QSK, other integers toggle it. The
          // string-table keywords are not tried, so keyword text throws in Convert.ToInt32.
          case "CWQSKENABLED":
            string qskText = string.Empty;
            CWX qskCwx = radio.GetCWX();
            if (qskCwx != null)
            {
              if (!string.IsNullOrEmpty(param))
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    qskCwx.QskEnabled = false;
                    break;
                  case 1:
                    qskCwx.QskEnabled = true;
                    break;
                  default:
                    qskCwx.QskEnabled = !qskCwx.QskEnabled;
                    break;
                }
              }
              qskText = qskCwx.QskEnabled ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670);
            }
            return retFunc(id, param, qskText);
          // The reply is the macro number when a macro was sent and is empty otherwise. A parse
          // failure is swallowed by the catch below, so non-numeric text gives an empty reply
          // instead of an error.
          case "CWMACRO":
            string macroText = string.Empty;
            CWX macroCwx = radio.GetCWX();
            if (!string.IsNullOrEmpty(param) && macroCwx != null)
            {
              try
              {
                int macroNumber = Convert.ToInt32(param);
                // Macros are numbered 1..12 by callers. GetMacro takes a zero-based slot, so
                // macroNumber - 1 is used there, while SendMacro is given macroNumber. Example: param 3
                // reads slot 2 and sends macro 3.
                if (macroNumber > 0 && macroNumber <= 12)
                {
                  // While transmitting, no macro is sent and the console beeps, so a key press
                  // during transmission is audibly refused.
                  if (radio.InterlockState != InterlockState.Transmitting)
                  {
                    string macro = null;
                    macroCwx.GetMacro(macroNumber - 1, out macro);
                    // An empty or whitespace-only macro slot is treated as unset. It also beeps
                    // instead of sending.
                    if (!string.IsNullOrWhiteSpace(macro))
                    {
                      macroText = macroNumber.ToString();
                      macroCwx.SendMacro(macroNumber);
                    }
                    else
                      Console.Beep();
                  }
                  else
                    Console.Beep();
                }
              }
              catch
              {
              }
            }
            return retFunc(id, param, macroText);
          // The speech processor enable flag uses the standard on/off and toggle rules.
          case "SPEECHPRC":
            if (!string.IsNullOrEmpty(param))
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                radio.SpeechProcessorEnable = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                radio.SpeechProcessorEnable = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    radio.SpeechProcessorEnable = false;
                    break;
                  case 1:
                    radio.SpeechProcessorEnable = true;
                    break;
                  default:
                    radio.SpeechProcessorEnable = !radio.SpeechProcessorEnable;
                    break;
                }
              }
            }
            return retFunc(id, param, radio.SpeechProcessorEnable ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // The speech processor level is an unsigned value kept between 0 and 2 by UP and DWN. UP
          // stops at 2 and DWN stops at 0, so the unsigned value never wraps below zero.
          case "SPEECHPRCLEVEL":
            if (!string.IsNullOrEmpty(param))
            {
              switch (param)
              {
                case "UP":
                  if (radio.SpeechProcessorLevel < 2U)
                  {
                    ++radio.SpeechProcessorLevel;
                    break;
                  }
                  break;
                case "DWN":
                  if (radio.SpeechProcessorLevel != 0U)
                  {
                    --radio.SpeechProcessorLevel;
                    break;
                  }
                  break;
                default:
                  // Absolute levels are accepted only when param equals one of three string-table
                  // entries exactly. Those entries are then parsed as uint, and any other text is
                  // ignored.
                  if (param == StringTable.GetString(-648329974) || param == StringTable.GetString(-648327668) || param == StringTable.GetString(-648327716))
                  {
                    radio.SpeechProcessorLevel = uint.Parse(param);
                    break;
                  }
                  break;
              }
            }
            return retFunc(id, param, $"≈{radio.SpeechProcessorLevel:D1}");
          // A param is applied only when the radio reports the ATU as enabled. The reply always
          // shows the current memories flag.
          case "ATUMEMORIESENABLED":
            if (!string.IsNullOrEmpty(param) && (radio?.ATUEnabled ?? false))
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                radio.ATUMemoriesEnabled = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                radio.ATUMemoriesEnabled = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    radio.ATUMemoriesEnabled = false;
                    break;
                  case 1:
                    radio.ATUMemoriesEnabled = true;
                    break;
                  default:
                    radio.ATUMemoriesEnabled = !radio.ATUMemoriesEnabled;
                    break;
                }
              }
            }
            return retFunc(id, param, radio.ATUMemoriesEnabled ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // START, BYPASS and CLEARMEM, matched after upper-casing and trimming, call the ATU
          // routines only when the ATU is enabled. Other text, and any exception from those calls,
          // is ignored.
          case "ATUTUNE":
            if (!string.IsNullOrEmpty(param) && (radio?.ATUEnabled ?? false))
            {
              try
              {
                switch (param.ToUpper().Trim())
                {
                  case "START":
                    radio.ATUTuneStart();
                    break;
                  case "BYPASS":
                    radio.ATUTuneBypass();
                    break;
                  case "CLEARMEM":
                    radio.ATUClearMemories();
                    break;
                }
              }
              catch
              {
              }
            }
            // Each known tune status maps to its own string-table text. An enum value not listed
            // falls back to its name, so new statuses still produce a readable reply.
            string atuStatus = string.Empty;
            ATUTuneStatus atuTuneStatus = radio.ATUTuneStatus;
            switch (atuTuneStatus)
            {
              case ATUTuneStatus.FailBypass:
                atuStatus = StringTable.GetString(-648335055);
                break;
              case ATUTuneStatus.InProgress:
                atuStatus = StringTable.GetString(-648335067);
                break;
              case ATUTuneStatus.ManualBypass:
                atuStatus = StringTable.GetString(-648335144);
                break;
              case ATUTuneStatus.NotStarted:
                atuStatus = StringTable.GetString(-648335156);
                break;
              case ATUTuneStatus.Successful:
                atuStatus = StringTable.GetString(-648335105);
                break;
              default:
                atuStatus = radio.ATUTuneStatus.ToString();
                break;
            }
            return retFunc(id, param, atuStatus);
          // The global profile is selected by case-insensitive name. The list's own spelling is
          // assigned, so "abc" selects an entry stored as "ABC", and an unmatched name leaves the
          // selection unchanged.
          case "ATUPROFIL":
            if (!string.IsNullOrEmpty(param))
            {
              try
              {
                string matchedProfile = string.Empty;
                foreach (string profileGlobal in radio.ProfileGlobalList)
                {
                  if (string.Compare(profileGlobal, param, true) == 0)
                  {
                    matchedProfile = profileGlobal;
                    break;
                  }
                }
                if (!string.IsNullOrEmpty(matchedProfile))
                  radio.ProfileGlobalSelection = matchedProfile;
              }
              catch
              {
              }
            }
            return retFunc(id, param, radio.ProfileGlobalSelection ?? string.Empty);
          // Saves a global profile. The name is the trimmed param unless it equals one of two
          // string-table keywords.
          case "ATUPROFILCMD":
            if (!string.IsNullOrEmpty(param))
            {
              try
              {
                string command = param.Trim();
                if (!string.IsNullOrEmpty(command))
                {
                  string profileName = command;
                  // One keyword saves under the currently selected profile's name. The other
                  // builds a time-stamped name such as "λ140509123" for 14:05:09.123, so repeated
                  // saves get distinct names unless made within the same millisecond.
                  if (string.Compare(StringTable.GetString(-648335119), command, true) == 0)
                    profileName = radio.ProfileGlobalSelection;
                  else if (string.Compare(StringTable.GetString(-648335132), command, true) == 0)
                    profileName = string.Format("λ{0}", DateTime.Now.ToString("HHmmssfff"));
                  // Any exception from the save is swallowed. The reply is the current global
                  // selection, read after the save.
                  radio.SaveGlobalProfile(profileName);
                }
              }
              catch
              {
              }
            }
            return retFunc(id, param, radio.ProfileGlobalSelection ?? string.Empty);
          // Mic profiles are selected by case-insensitive name in the same way as global profiles,
          // and an unmatched name is ignored.
          case "MICPROFILE":
            if (!string.IsNullOrEmpty(param))
            {
              try
              {
                string matchedProfile = string.Empty;
                foreach (string profileMic in radio.ProfileMICList)
                {
                  if (string.Compare(profileMic, param, true) == 0)
                  {
                    matchedProfile = profileMic;
                    break;
                  }
                }
                if (!string.IsNullOrEmpty(matchedProfile))
                  radio.ProfileMICSelection = matchedProfile;
              }
              catch
              {
              }
            }
            return retFunc(id, param, radio.ProfileMICSelection ?? string.Empty);
          // Creates a mic profile named by the trimmed param, the current selection, or a "μ" plus
          // time-of-day name, depending on which keyword matches.
          case "MICPROFILECMD":
            if (!string.IsNullOrEmpty(param))
            {
              try
              {
                string command = param.Trim();
                if (!string.IsNullOrEmpty(command))
                {
                  string profileName = command;
                  if (string.Compare(StringTable.GetString(-648335119), command, true) == 0)
                    profileName = radio.ProfileMICSelection;
                  else if (string.Compare(StringTable.GetString(-648335132), command, true) == 0)
                    profileName = string.Format("μ{0}", DateTime.Now.ToString("HHmmssfff"));
                  radio.CreateMICProfile(profileName);
                }
              }
              catch
              {
              }
            }
            return retFunc(id, param, radio.ProfileMICSelection ?? string.Empty);
          // TX profiles are selected by case-insensitive name against ProfileTXList, and an
          // unmatched name is ignored.
          case "TXPROFILE":
            if (!string.IsNullOrEmpty(param))
            {
              try
              {
                string matchedProfile = string.Empty;
                foreach (string profileTx in radio.ProfileTXList)
                {
                  if (string.Compare(profileTx, param, true) == 0)
                  {
                    matchedProfile = profileTx;
                    break;
                  }
                }
                if (!string.IsNullOrEmpty(matchedProfile))
                  radio.ProfileTXSelection = matchedProfile;
              }
              catch
              {
              }
            }
            return retFunc(id, param, radio.ProfileTXSelection ?? string.Empty);
          // Creates a TX profile named by the trimmed param, the current selection, or a "τ" plus
          // time-of-day name.
          case "TXPROFILECMD":
            if (!string.IsNullOrEmpty(param))
            {
              try
              {
                string command = param.Trim();
                if (!string.IsNullOrEmpty(command))
                {
                  string profileName = command;
                  if (string.Compare(StringTable.GetString(-648335119), command, true) == 0)
                    profileName = radio.ProfileTXSelection;
                  else if (string.Compare(StringTable.GetString(-648335132), command, true) == 0)
                    profileName = string.Format("τ{0}", DateTime.Now.ToString("HHmmssfff"));
                  radio.CreateTXProfile(profileName);
                }
              }
              catch
              {
              }
            }
            return retFunc(id, param, radio.ProfileTXSelection ?? string.Empty);
          // The TX filter low edge steps by 50 on a grid of 50 and accepts absolute values from 0
          // to 10000. From 120, UP gives 150 and DWN gives 100.
          case "TXFREQLOW":
            if (!string.IsNullOrEmpty(param))
            {
              switch (param.ToUpper())
              {
                case "UP":
                  radio.TXFilterLow = boundNumber(radio.TXFilterLow, 50, 50);
                  break;
                case "DWN":
                  radio.TXFilterLow = boundNumber(radio.TXFilterLow, -50, 50);
                  break;
                default:
                  int? step = this.IncrementCheck(param);
                  if (step.HasValue)
                  {
                    radio.TXFilterLow = boundNumber(radio.TXFilterLow, step.Value, Math.Abs(step.Value));
                    break;
                  }
                  int value = RangeCheck(0, 10000, param);
                  if (value >= 0)
                  {
                    radio.TXFilterLow = value;
                    break;
                  }
                  break;
              }
            }
            return retFunc(id, param, $"≈{radio.TXFilterLow:D1}");
          // The TX filter high edge uses the same step of 50 and the 0..10000 range. The two edges
          // are set independently, so this command alone does not keep high above low.
          case "TXFREQHIGH":
            if (!string.IsNullOrEmpty(param))
            {
              switch (param.ToUpper())
              {
                case "UP":
                  radio.TXFilterHigh = boundNumber(radio.TXFilterHigh, 50, 50);
                  break;
                case "DWN":
                  radio.TXFilterHigh = boundNumber(radio.TXFilterHigh, -50, 50);
                  break;
                default:
                  int? step = this.IncrementCheck(param);
                  if (step.HasValue)
                  {
                    radio.TXFilterHigh = boundNumber(radio.TXFilterHigh, step.Value, Math.Abs(step.Value));
                    break;
                  }
                  int value = RangeCheck(0, 10000, param);
                  if (value >= 0)
                  {
                    radio.TXFilterHigh = value;
                    break;
                  }
                  break;
              }
            }
            return retFunc(id, param, $"≈{radio.TXFilterHigh:D1}");
          // Sets both TX filter edges from one "low-high" param. Example: "2800-100" is parsed as
          // 2800 and 100, swapped to low 100 and high 2800, and applied because the width 2700 is
          // at least 50.
          case "TXFREQTHRU":
            if (!string.IsNullOrEmpty(param))
            {
              try
              {
                // Splitting on '-' means a negative number adds a third piece, as in "-100-200",
                // so the length check rejects it and nothing changes.
                string[] edges = param.Split('-');
                if (edges != null && edges.Length == 2)
                {
                  int low = Convert.ToInt32(edges[0]);
                  int high = Convert.ToInt32(edges[1]);
                  // Reversed edges are swapped rather than rejected, so both orders give the same
                  // filter.
                  if (high < low)
                  {
                    int newLow = high;
                    int newHigh = low;
                    low = newLow;
                    high = newHigh;
                  }
                  // Passbands narrower than 50 are ignored. "1000-1030" leaves both edges as they
                  // were.
                  if (high - low >= 50)
                  {
                    radio.TXFilterLow = low;
                    radio.TXFilterHigh = high;
                  }
                }
              }
              catch
              {
              }
            }
            // The reply is the filter width, high minus low, after any change. Example: with edges
            // 100 and 2800 it is "≈2700".
            return retFunc(id, param, $"≈{radio.TXFilterHigh - radio.TXFilterLow:D1}");
          // Returns one pair per transverter: its index formatted by a string-table pattern, and
          // its name.
          case "XVTRLIST":
            List<Xvtr> xvtrList = radio.Xvtrs;
            return xvtrList.Select(xvtr => (string.Format(StringTable.GetString(-648336544), xvtr.Index), xvtr.Name)).ToArray();
          // Reads and sets filter sharpness per mode. Without a param the reply lists all six
          // settings. With a param, only the entries named in it are changed and reported.
          case "FILTERSHARPNESS":
            StringBuilder reply = new StringBuilder();
            if (!string.IsNullOrEmpty(param))
            {
              try
              {
                // The param is a comma-separated list, for example "CW-5,VoiceAuto?1", which sets
                // CW sharpness to 5 and turns Voice auto on.
                string[] entries = param.Split(',');
                if (entries != null && entries.Length != 0)
                {
                  foreach (string entry in entries)
                  {
                    // Each entry is split on '-' or '?', so either separator works for any key. A
                    // value is applied only when the split gives exactly two parts; a bare key
                    // such as "CW" just reports.
                    string[] parts = entry.Split('-', '?');
                    if (parts != null && parts.Length != 0)
                    {
                      bool hasValue = parts.Length == 2;
                      // Keys are matched case-insensitively. Unknown keys add nothing to the
                      // reply, and an exception stops the remaining entries while keeping the
                      // reply built so far.
                      switch (parts[0].ToUpper())
                      {
                        case "CWAUTO":
                          if (hasValue)
                            radio.FilterSharpnessCWAuto = boolCheck(parts[1], radio.FilterSharpnessCWAuto);
                          // Each reported entry uses a string-table format. It is given a comma
                          // prefix only when the reply already has text, so the first entry
                          // carries no leading comma.
                          reply.AppendFormat(StringTable.GetString(-648329930), reply.Length > 0 ? "," : string.Empty, radio.FilterSharpnessCWAuto ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
                          break;
                        case "CW":
                          if (hasValue)
                            radio.FilterSharpnessCW = intCheck(parts[1], radio.FilterSharpnessCW);
                          reply.AppendFormat(StringTable.GetString(-648329930), reply.Length > 0 ? "," : string.Empty, radio.FilterSharpnessCW);
                          break;
                        case "DIGITALAUTO":
                          if (hasValue)
                            radio.FilterSharpnessDigitalAuto = boolCheck(parts[1], radio.FilterSharpnessDigitalAuto);
                          reply.AppendFormat(StringTable.GetString(-648329930), reply.Length > 0 ? "," : string.Empty, radio.FilterSharpnessDigitalAuto ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
                          break;
                        case "DIGITAL":
                          if (hasValue)
                            radio.FilterSharpnessDigital = intCheck(parts[1], radio.FilterSharpnessDigital);
                          reply.AppendFormat(StringTable.GetString(-648329930), reply.Length > 0 ? "," : string.Empty, radio.FilterSharpnessDigital);
                          break;
                        case "VOICEAUTO":
                          if (hasValue)
                            radio.FilterSharpnessVoiceAuto = boolCheck(parts[1], radio.FilterSharpnessVoiceAuto);
                          reply.AppendFormat(StringTable.GetString(-648329930), reply.Length > 0 ? "," : string.Empty, radio.FilterSharpnessVoiceAuto ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
                          break;
                        case "VOICE":
                          if (hasValue)
                            radio.FilterSharpnessVoice = intCheck(parts[1], radio.FilterSharpnessVoice);
                          reply.AppendFormat(StringTable.GetString(-648329930), reply.Length > 0 ? "," : string.Empty, radio.FilterSharpnessVoice);
                          break;
                      }
                    }
                  }
                }
              }
              catch
              {
              }
              // With a param, the reply contains only the entries that were processed, in the
              // order they were given.
              return retFunc(id, param, reply.ToString());
            }
            // The full summary uses '?' after the auto flags and '-' after the numeric levels.
            // These match the separators that the parsing above accepts.
            return retFunc(id, param, $"CWAuto?{(radio.FilterSharpnessCWAuto ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670))},CW-{radio.FilterSharpnessCW},DigitalAuto?{(radio.FilterSharpnessDigitalAuto ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670))},Digital-{radio.FilterSharpnessDigital},VoiceAuto?{(radio.FilterSharpnessVoiceAuto ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670))},Voice-{radio.FilterSharpnessVoice}");
          // Manages spots. "Clr" removes all spots, "GetSpots" returns the list itself, and
          // "Delete:n" or "Trigger:n" acts on the spot whose Index is n. Every path except
          // GetSpots ends with the empty-string reply.
          case "SPOTLIST":
            if (!string.IsNullOrEmpty(param))
            {
              if (string.Compare(param, "Clr", true) == 0)
              {
                radio.ClearAllSpots();
                break;
              }
              if (string.Compare(param, "GetSpots", true) == 0)
              {
                return radio.SpotsList;
              }
              // Substring(7) skips exactly the seven characters of "Delete:", so "Delete:12"
              // yields 12. Text after the prefix that is not an integer is ignored.
              if (param.StartsWith("Delete:", StringComparison.InvariantCultureIgnoreCase))
              {
                ImmutableList<Spot> spotsList = radio.SpotsList;
                // The lock is taken on the list object that was read at the start. The lookup
                // inside reads radio.SpotsList again and removes the first spot with a matching
                // Index.
                lock (spotsList)
                {
                  int spotIndex;
                  if (int.TryParse(param.Substring(7), out spotIndex))
                  {
                    Spot spot = radio.SpotsList.Find(item => item.Index == spotIndex);
                    if (spot != null)
                      spot.Remove();
                  }
                }
              }
              else if (param.StartsWith("Trigger:", StringComparison.InvariantCultureIgnoreCase))
              {
                ImmutableList<Spot> spotsList = radio.SpotsList;
                lock (spotsList)
                {
                  int spotIndex;
                  // Substring(8) skips the eight characters of "Trigger:". Only the first spot
                  // with that Index is triggered.
                  if (int.TryParse(param.Substring(8), out spotIndex))
                  {
                    Spot spot = radio.SpotsList.Find(item => item.Index == spotIndex);
                    if (spot != null)
                      spot.Trigger();
                  }
                }
              }
            }
            break;
          // Writes the program's own slice-tracking flag in Settings.Default instead of a radio
          // property, using the standard keyword, 0, 1 or toggle rules.
          case "TRACKFLAG":
            if (!string.IsNullOrEmpty(param))
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                Settings.Default.SliceTrackEnabled = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                Settings.Default.SliceTrackEnabled = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    Settings.Default.SliceTrackEnabled = false;
                    break;
                  case 1:
                    Settings.Default.SliceTrackEnabled = true;
                    break;
                  default:
                    Settings.Default.SliceTrackEnabled = !Settings.Default.SliceTrackEnabled;
                    break;
                }
              }
            }
            return retFunc(id, param, Settings.Default.SliceTrackEnabled ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // The slice-track direction is a boolean setting in Settings.Default and is handled with
          // the same on/off and toggle rules.
          case "TRACKSIDE":
            if (!string.IsNullOrEmpty(param))
            {
              if (string.Compare(param, StringTable.GetString(-648337250), true) == 0)
                Settings.Default.SliceTrackDirection = true;
              else if (string.Compare(param, StringTable.GetString(-648337259), true) == 0)
                Settings.Default.SliceTrackDirection = false;
              else
              {
                switch (Convert.ToInt32(param))
                {
                  case 0:
                    Settings.Default.SliceTrackDirection = false;
                    break;
                  case 1:
                    Settings.Default.SliceTrackDirection = true;
                    break;
                  default:
                    Settings.Default.SliceTrackDirection = !Settings.Default.SliceTrackDirection;
                    break;
                }
              }
            }
            return retFunc(id, param, Settings.Default.SliceTrackDirection ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670));
          // Unknown command names return a fixed string-table reply instead of an error, so a
          // client can detect unsupported ids.
          default:
            return retFunc(id, param, StringTable.GetString(-648335416));
        }
      }
      else if (radio != null)
        return retFunc(id, param, StringTable.GetString(-648335416));
      // Reached when there is no radio, or after a case that used break. Both give an empty
      // string, which is also logged through retFunc.
      return retFunc(id, param, string.Empty);
    }

    /// <summary>
    /// Decides whether param is a relative step. It returns the signed integer when its size is one
    /// of the accepted step sizes, and null otherwise. Only text starting with a sign or digit is
    /// parsed, so words such as "UP" never reach Convert.ToInt32.
    /// </summary>
    private int? IncrementCheck(string sval)
    {
      int? step = new int?();
      try
      {
        if (!string.IsNullOrEmpty(sval) && (sval[0] == '-' || sval[0] == '+' || char.IsDigit(sval[0])))
        {
          int value = Convert.ToInt32(sval);
          int magnitude = Math.Abs(value);
          // Accepted magnitudes are 1, 2, 5, 10, 20, 25 and 50. "+20" becomes a step of 20, "-5" a
          // step of -5, and "30" returns null, so the caller treats it as an absolute value.
          if (magnitude == 1 || magnitude == 2 || magnitude == 5 || magnitude == 10 || magnitude == 20 || magnitude == 25 || magnitude == 50)
            step = new int?(value);
        }
      }
      catch
      {
        // An unparsable or overflowing number is only written to the debug output. The method then
        // returns null, and the caller tries RangeCheck next.
        Debug.WriteLine($"{sval}, for inc value not correct.");
      }
      return step;
    }

    /// <summary>
    /// Parses sval as an absolute value between low and high inclusive. It returns low - 1 as a
    /// failure marker for out-of-range, unparsable or overflowing text. Example: RangeCheck(0, 100,
    /// "150") returns -1, and RangeCheck(5, 100, "x") returns 4.
    /// </summary>
    private int RangeCheck(int low, int high, string sval)
    {
      // The marker is set before parsing, so a parse exception leaves it in place without any
      // extra assignment in the catch block.
      int value = low - 1;
      try
      {
        value = Convert.ToInt32(sval);
        if (value < low || value > high)
          value = low - 1;
      }
      catch
      {
        Debug.WriteLine($"{sval}, for range value {low}-{high} not correct.");
      }
      return value;
    }

    /// <summary>
    /// Moves num by delta while snapping to multiples of nmod. Callers pass nmod as the size of
    /// delta. An aligned value moves a full step; an unaligned value only moves to the nearest
    /// multiple in the direction of delta.
    /// </summary>
    private int boundNumber(int num, int delta, int nmod)
    {
      // C# remainder keeps the sign of num, so a negative num gives a negative rem here.
      int rem = num % nmod;
      // Examples with nmod 10: num 50 and delta 10 gives 60; num 47 and delta 10 gives 50; num 47
      // and delta -10 gives 40. With nmod 25, num 60 and delta 25 gives 75, because the remainder
      // 10 is topped up to 25. No upper or lower limit is applied here.
      return rem == 0 ? (num + delta) / nmod * nmod : (delta > 0 ? num + nmod - rem : num - rem);
    }

    /// <summary>
    /// Turns one FILTERSHARPNESS value into a flag, using origBool only for toggling. Every failure
    /// returns false rather than the original value.
    /// </summary>
    private bool boolCheck(string val, bool origBool)
    {
      try
      {
        // Empty text yields false, not the current value.
        if (string.IsNullOrEmpty(val))
          return false;
        // A leading digit gives 0 for off, 1 for on and 2 for toggle. Other digit strings fall
        // through, where Convert.ToBoolean throws on text such as "3", and the catch returns
        // false.
        if (char.IsDigit(val[0]))
        {
          switch (Convert.ToInt32(val))
          {
            case 0:
              return false;
            case 1:
              return true;
            case 2:
              return !origBool;
          }
        }
        // After the digit check, the first string-table keyword means true and the second means
        // false. Any other text goes to Convert.ToBoolean, which accepts "true" or "false" in any
        // case; anything else throws and yields false.
        return string.Compare(val, StringTable.GetString(-648337250), true) == 0 || string.Compare(val, StringTable.GetString(-648337259), true) != 0 && Convert.ToBoolean(val);
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Turns one FILTERSHARPNESS value into a level, keeping origInt whenever the text cannot be
    /// used. No range is applied, so the radio receives whatever number is sent.
    /// </summary>
    private int intCheck(string val, int origInt)
    {
      try
      {
        if (string.IsNullOrEmpty(val))
          return origInt;
        // A leading letter is read as a direction. 'u' adds 1 and 'd' subtracts 1 (from 3, "dwn"
        // gives 2), and any other letter keeps the value.
        if (char.IsLetter(val[0]))
        {
          char letter = val.ToLower()[0];
          if (letter == 'u')
            return origInt + 1;
          return letter == 'd' ? origInt - 1 : origInt;
        }
        // Otherwise the text is taken as an absolute integer. Text such as "5x" throws, and the
        // catch returns the original value.
        return Convert.ToInt32(val);
      }
      catch
      {
        return origInt;
      }
    }
  }
}
