/*
 * Exposes REST GET actions that let a remote client read and change the radio connection,
 * application settings, helper windows and band stack data, plus a second route that passes custom
 * functions to the main window. Both actions first check the caller's IP with WebAppHost.AllowIP
 * and throw UnauthorizedAccessException when it is refused. Get uppercases the id, logs the call,
 * then picks a case by comparing the id with StringTable strings; param selects an item, sets a
 * value, or, when empty, mostly leaves state alone so the call only reads it. Radio actions go
 * through RadioHotkeyHelper, settings through Settings.Default, and band stack data is gathered on
 * the WPF dispatcher thread.
 */
using FRStack.OWIN;
using System;
using System.Collections.Generic;
using System.Linq;
using Flex.Smoothlake.FlexLib;
using System.Web.Http;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows;
using FRStack.Model;
using FRStack.Properties;

namespace FRStack.OWIN
{
    public class FRStackController : ApiController
    {
        /// <summary>
        /// Static, so one trace source is shared by every controller instance; retFunc checks it
        /// for null before use.
        /// </summary>
        public static readonly TraceSource restLog = TraceManager.GetInstance().GetCoreTrace();

        /// <summary>
        /// Writes one verbose trace event (id 102) per request with a timestamp, the id and the
        /// param. A null param is logged as an empty string.
        /// </summary>
        private void retFunc(string id, string param)
        {
            // SourceLevels.Verbose is a mask that includes the lower levels, so this passes only
            // when the switch is set to Verbose or All, not for Information or Warning.
            if (restLog != null && (restLog.Switch.Level & SourceLevels.Verbose) == SourceLevels.Verbose)
            {
                restLog.TraceEvent(TraceEventType.Verbose, 102, StringTable.GetString(-648335972), DateTime.Now.ToString(StringTable.GetString(-648335467)), id, param ?? string.Empty);
            }
        }


        #region API

        [HttpGet]
        public async Task<object> Get(string id, string param = null)
        {
            object retobj = string.Empty;
            // The IP check comes before logging, so refused callers leave no verbose trace and
            // trigger no action.
            if (!WebAppHost.AllowIP(this.RequestContext)) throw new UnauthorizedAccessException();

            retFunc(id, param);
            if (!string.IsNullOrEmpty(id))
            {
                // The switch guards use exact == comparison, so a case matches only when its
                // StringTable string equals the uppercased id, regardless of how the client cased
                // it.
                string idup = id.ToUpper();
                switch (idup)
                {
                    case string _ when idup == StringTable.GetString(-648335633):
                        // Disconnects only when param equals this one table string, compared
                        // case-sensitively; any other value, including null, does nothing and
                        // still returns an empty string.
                        if (string.Compare(param, StringTable.GetString(-648327668)) == 0)
                        {
                            await RadioHotkeyHelper.RadioDisconnect();
                        }
                        retobj = string.Empty;
                        break;
                    case string _ when idup == StringTable.GetString(-648335714):
                        // The connect call is awaited before GlobalRadio is read, so the nickname
                        // returned reflects the result of this request's connect attempt.
                        if (!string.IsNullOrEmpty(param)) await RadioHotkeyHelper.RadioConnect(param.Trim());
                        retobj = WebAppHost.GlobalRadio != null ? WebAppHost.GlobalRadio.Nickname : StringTable.GetString(-648335416);
                        break;
                    case string _ when idup == StringTable.GetString(-648335728):
                        if (!string.IsNullOrEmpty(param))
                        {
                            bool autoConnect = false;
                            // An unparsable param leaves AutoConnect unchanged; the current value
                            // is always returned as a string.
                            if (bool.TryParse(param, out autoConnect))
                                Settings.Default.AutoConnect = autoConnect;
                        }
                        retobj = Settings.Default.AutoConnect.ToString();
                        break;
                    case string _ when idup == StringTable.GetString(-648335682):
                        // Works on a snapshot list, so the radio list can change during the
                        // request without affecting this lookup.
                        List<Radio> radios = API.RadioList.ToList();
                        if (string.IsNullOrEmpty(param))
                        {
                            retobj = radios.Select(a => a.Nickname).ToArray();
                            break;
                        }
                        // Matches either nickname or serial, ignoring case; the first radio in
                        // list order wins. With no match the response stays an empty string.
                        Radio radio = radios.FirstOrDefault(a => string.Compare(param, a.Nickname, true) == 0 || string.Compare(param, a.Serial, true) == 0);
                        if (radio != null)
                        {
                            retobj = radio;
                            break;
                        }

                        radio = null;
                        break;
                    case string _ when idup == StringTable.GetString(-648335695):
                        // Copied to a local so the null check and the slice lookups all use the
                        // same radio instance.
                        Radio gr = WebAppHost.GlobalRadio;
                        if (gr != null)
                        {
                            if (string.IsNullOrEmpty(param))
                            {
                                retobj = gr.SliceList.Select(a => string.Format(StringTable.GetString(-648336622), a.Letter, a.Index)).ToArray();
                                break;
                            }

                            // The lookup builds each slice's label with the same format string
                            // used for the listing above, so any label a client got from the list
                            // can be sent back as param.
                            Slice sl = gr.SliceList.FirstOrDefault(a => string.Compare(param, string.Format(StringTable.GetString(-648336622), a.Letter, a.Index), true) == 0);
                            if (sl != null)
                            {
                                retobj = sl;
                                break;
                            }

                            sl = null;
                        }

                        gr = null;
                        break;
                    case string _ when idup == StringTable.GetString(-648335708):
                        // Three-way rule shared with the next two cases: an exact match of one
                        // table string or a case-insensitive match of another sets true, a second
                        // such pair sets false, any other non-empty param flips the value, and
                        // null or empty just reads it.
                        if (param == StringTable.GetString(-648327668) || string.Compare(param, StringTable.GetString(-648339375), true) == 0)
                        {
                            Settings.Default.MuteOthersOnSliceActive = true;
                        }
                        else if (param == StringTable.GetString(-648329974) || string.Compare(param, StringTable.GetString(-648331119), true) == 0)
                        {
                            Settings.Default.MuteOthersOnSliceActive = false;
                        }
                        else if (!string.IsNullOrEmpty(param))
                        {
                            Settings.Default.MuteOthersOnSliceActive = !Settings.Default.MuteOthersOnSliceActive;
                        }

                        retobj = Settings.Default.MuteOthersOnSliceActive.ToString();
                        break;
                    case string _ when idup == StringTable.GetString(-648335802):
                        if (param == StringTable.GetString(-648327668) || string.Compare(param, StringTable.GetString(-648339375), true) == 0)
                            Settings.Default.EnableTxOnSliceActive = true;
                        else if (param == StringTable.GetString(-648329974) || string.Compare(param, StringTable.GetString(-648331119), true) == 0)
                            Settings.Default.EnableTxOnSliceActive = false;
                        else if (!string.IsNullOrEmpty(param))
                            Settings.Default.EnableTxOnSliceActive = !Settings.Default.EnableTxOnSliceActive;
                        retobj = Settings.Default.EnableTxOnSliceActive.ToString();
                        break;
                    case string _ when idup == StringTable.GetString(-648335766):
                        if (param == StringTable.GetString(-648327668) || string.Compare(param, StringTable.GetString(-648339375), true) == 0)
                            Settings.Default.FollowActiveSlice = true;
                        else if (param == StringTable.GetString(-648329974) || string.Compare(param, StringTable.GetString(-648331119), true) == 0)
                            Settings.Default.FollowActiveSlice = false;
                        else if (!string.IsNullOrEmpty(param))
                            Settings.Default.FollowActiveSlice = !Settings.Default.FollowActiveSlice;
                        retobj = Settings.Default.FollowActiveSlice.ToString();
                        break;
                    case string _ when idup == StringTable.GetString(-648335854):

                        if (!string.IsNullOrEmpty(param))
                        {
                            // Any non-empty param triggers the toggle; its value is not inspected.
                            // The same holds for the next four window and menu cases.
                            await RadioHotkeyHelper.MeterWindowToggle();
                        }

                        retobj = string.Empty;
                        break;
                    case string _ when idup == StringTable.GetString(-648335872):
                        if (!string.IsNullOrEmpty(param))
                        {
                            await RadioHotkeyHelper.SpeWindowToggle();
                        }
                        retobj = string.Empty;
                        break;
                    case string _ when idup == StringTable.GetString(-648335824):
                        if (!string.IsNullOrEmpty(param))
                        {
                            await RadioHotkeyHelper.CwxWindowToggle();
                        }
                        retobj = string.Empty;
                        break;
                    case string _ when idup == StringTable.GetString(-648335840):
                        if (!string.IsNullOrEmpty(param))
                        {
                            await RadioHotkeyHelper.TxBandWindowToggle();
                        }

                        retobj = string.Empty;
                        break;
                    case string _ when idup == StringTable.GetString(-648335923):
                        if (!string.IsNullOrEmpty(param))
                        {
                            await RadioHotkeyHelper.SpotsMenuToggle();
                        }

                        retobj = string.Empty;
                        break;
                    case string _ when idup == StringTable.GetString(-648335875):
                        // Only the first character counts: "2x" stores 2, while "7" parses but is
                        // outside 0 to 3 and is ignored. The current ModeSetsDax value is returned
                        // either way.
                        if (!string.IsNullOrEmpty(param) && param.Length > 0 && char.IsDigit(param[0]))
                        {
                            int daxMode = -1;
                            int.TryParse(param.Substring(0, 1), out daxMode);
                            if (daxMode >= 0 && daxMode <= 3)
                            {
                                Settings.Default.ModeSetsDax = daxMode;
                            }
                        }

                        retobj = Settings.Default.ModeSetsDax.ToString();
                        break;
                    case string _ when idup == StringTable.GetString(-648335893):


                        // Invoke runs the lambda synchronously on the UI thread and blocks this
                        // request until it returns, so the band stack collections are read on the
                        // thread that owns them.
                        retobj = Application.Current.Dispatcher.Invoke(() =>
                        {

                            // Shared counter for getbandfreqmode: it grows for every mode entry,
                            // named or not, so an unnamed third entry gets 3 in its label, not 1.
                            int idx = 1;

                            // Each entry is shown by its trimmed name, or by its frequency when
                            // the name is empty.
                            string getbandfreqs(BandFreqMode a) => string.IsNullOrEmpty(a.Name)
                                ? a.Frequency.ToString()
                                : a.Name.Trim();

                            string getbandfreqmode(BandFreqMode a)
                            {
                                string label = string.IsNullOrEmpty(a.Name)
                                    ? a.Mode + string.Format(StringTable.GetString(-648335622), idx)
                                    : a.Name.Trim();
                                idx++;
                                return label;
                            }

                            BandStacks bss = SharedModel.Instance.bandstacks;

                            Dictionary<string, List<string>> banks = new Dictionary<string, List<string>>();
                            // Dictionary.Add throws ArgumentException on a duplicate key, and keys
                            // are trimmed names, so two banks named "A" and "A " would fail the
                            // whole request. The same applies to memories and scan banks below.
                            foreach (BandStackMRU bs in bss.stacks)
                            {
                                List<string> freqs = bs.Stack.Select(a => string.IsNullOrEmpty(a.Name) ? a.Frequency.ToString() : a.Name.Trim()).ToList();
                                banks.Add(bs.Name.Trim(), freqs);
                            }

                            List<string> favorites = bss.favorites.Select(getbandfreqs).ToList();

                            List<string> modes = bss.modes.Select(getbandfreqmode).ToList();

                            Dictionary<string, List<string>> memories = new Dictionary<string, List<string>>();
                            foreach (BandStack bs in bss.memories)
                            {
                                List<string> freqs = bs.Stack.Select(getbandfreqs).ToList();
                                memories.Add(bs.Name.Trim(), freqs);
                            }

                            Dictionary<string, List<string>> scanbanks = new Dictionary<string, List<string>>();
                            foreach (BandStack bs in bss.scanBanks)
                            {
                                List<string> freqs = bs.Stack.Select(a => string.IsNullOrEmpty(a.Name) ? a.Frequency.ToString() : a.Name.Trim()).ToList();
                                scanbanks.Add(bs.Name.Trim(), freqs);
                            }

                            // The anonymous object is returned as is for Web API to serialize,
                            // with these property names as the keys the client sees.
                            return new
                            {
                                stackBanks = banks,
                                favorites = favorites,
                                modes = modes,
                                memories = memories,
                                scanBanks = scanbanks
                            };
                        });

                        break;
                    default:
                        // Unknown ids and an empty id both return this same fixed table string.
                        retobj = StringTable.GetString(-648335416);
                        break;
                }

            }
            else
            {
                retobj = StringTable.GetString(-648335416);
            }

            return retobj;
        }

        [HttpGet]
        [Route("api/FRStack/CustomFunction/{id}")]
        public async Task<object> CustomFunction(string id, [FromUri]string param = null)
        {
            object retobj = string.Empty;
            if (!WebAppHost.AllowIP(this.RequestContext)) throw new UnauthorizedAccessException();
            MainWindow mw = RadioHotkeyHelper.mainWindow;
            if (mw != null)
            {
                // The param is passed under a single fixed dictionary key. When no main window is
                // set, the response stays an empty string.
                retobj = await mw.CustomFunctionRestApi(id, new Dictionary<string, object> { { StringTable.GetString(-648317087), param } });
            }

            return retobj;
        }
        #endregion API

    }
}
