using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Flex.Smoothlake.FlexLib;
using FRStack.Model;
using FRStack.OWIN;
using FRStack.Properties;

namespace FRStack
{
    /// <summary>
    /// The hotkey / spot-menu / REST actions. Stored as int in ShortcutEntry strings, so values are
    /// only ever added at the end.
    /// </summary>
    public enum ActionList
    {
        None,
        SPEOPEN,
        SPECLOSE,
        SPEOPER,
        SPEANT,
        SPEINPUT,
        SPEPOWER,
        SPETUNE,
        SLICENEXT,
        SLICEPREV,
        SLICEADD,
        SLICEDEL,
        PANADD,
        PANDEL,
        MODENEXT,
        MODEPREV,
        FILTERNEXT,
        FILTERPREV,
        STEPINC,
        STEPDEC,
        AGC,
        MUTEALL,
        MICNEXT,
        MICPREV,
        METERWINDOW,
        SPEWINDOW,
        CWXWINDOW,
        TXBANDWINDOW,
        SPOTSMENU,
        CWXMACRO1, CWXMACRO2, CWXMACRO3, CWXMACRO4, CWXMACRO5, CWXMACRO6,
        CWXMACRO7, CWXMACRO8, CWXMACRO9, CWXMACRO10, CWXMACRO11, CWXMACRO12,
        CUSTOMFUNCTION1, CUSTOMFUNCTION2, CUSTOMFUNCTION3, CUSTOMFUNCTION4, CUSTOMFUNCTION5, CUSTOMFUNCTION6,
        CUSTOMFUNCTION7, CUSTOMFUNCTION8, CUSTOMFUNCTION9, CUSTOMFUNCTION10, CUSTOMFUNCTION11, CUSTOMFUNCTION12
    }

    /// <summary>
    /// Carries out the hotkey and REST actions. Radio actions work on WebAppHost.GlobalRadio (or the
    /// slice they are given); window, scan, client and connect actions go through the main window on
    /// its dispatcher.
    /// </summary>
    public static class RadioHotkeyHelper
    {
        private static HotkeyWindow hotkeyWindow;
        private static readonly Dictionary<Shortcut.Hotkey, Action> hotkeys = new Dictionary<Shortcut.Hotkey, Action>();

        public static MainWindow mainWindow => MainWindow.Instance;

        #region hotkeys

        /// <summary>
        /// The action of a hotkey or spot-menu entry; actions on a slice use the active slice.
        /// </summary>
        public static Action ActBind(ActionList act)
        {
            switch (act)
            {
                case ActionList.SPEOPEN:
                case ActionList.SPECLOSE:
                case ActionList.SPEOPER:
                case ActionList.SPEANT:
                case ActionList.SPEINPUT:
                case ActionList.SPEPOWER:
                case ActionList.SPETUNE: return () => SPECommandAsync(act);
                case ActionList.SLICENEXT: return HotkeySActivateNext;
                case ActionList.SLICEPREV: return HotkeySActivatePrev;
                case ActionList.SLICEADD: return RXAdd;
                case ActionList.SLICEDEL: return RXDel;
                case ActionList.PANADD: return PanAdd;
                case ActionList.PANDEL: return PanDel;
                case ActionList.MODENEXT: return () => OnActiveSlice(HotkeySModeNext);
                case ActionList.MODEPREV: return () => OnActiveSlice(HotkeySModePrev);
                case ActionList.FILTERNEXT: return () => OnActiveSlice(HotkeyFilterNext);
                case ActionList.FILTERPREV: return () => OnActiveSlice(HotkeyFilterPrev);
                case ActionList.STEPINC: return () => OnActiveSlice(HotkeyStepInc);
                case ActionList.STEPDEC: return () => OnActiveSlice(HotkeyStepDec);
                case ActionList.AGC: return () => OnActiveSlice(HotkeyAgc);
                case ActionList.MUTEALL: return HotkeySMuteAll;
                case ActionList.MICNEXT: return RadioMicNext;
                case ActionList.MICPREV: return RadioMicPrev;
                case ActionList.METERWINDOW: return () => MeterWindowToggle();
                case ActionList.SPEWINDOW: return () => SpeWindowToggle();
                case ActionList.CWXWINDOW: return () => CwxWindowToggle();
                case ActionList.TXBANDWINDOW: return () => TxBandWindowToggle();
                case ActionList.SPOTSMENU: return () => SpotsMenuToggle();
                case var _ when act >= ActionList.CWXMACRO1 && act <= ActionList.CWXMACRO12: return () => CwxMacro(act - ActionList.CWXMACRO1 + 1);
                case var _ when act >= ActionList.CUSTOMFUNCTION1 && act <= ActionList.CUSTOMFUNCTION12: return () => CustomFunction(act - ActionList.CUSTOMFUNCTION1 + 1);
                default: return null;
            }
        }

        /// <summary>
        /// Registers each saved shortcut whose Name is a key in the form Hotkey.ToString writes
        /// ("Alt, Control + F1") as a global hotkey for its action; the others stay menu entries.
        /// </summary>
        public static void HotkeysLoad()
        {
            HotkeysUnload();
            hotkeyWindow = new HotkeyWindow();
            hotkeyWindow.AddHotkeyHandler(OnHotkey);
            foreach (ShortcutEntry entry in ShortcutEntry.ParseEntries(Settings.Default.Hotkeys ?? string.Empty) ?? new List<ShortcutEntry>())
            {
                string[] parts = (entry.Name ?? string.Empty).Split('+');
                if (entry.SpotActionProc == null || parts.Length != 2
                    || !Enum.TryParse(parts[0].Trim(), true, out Shortcut.Modifiers modifiers)
                    || !Enum.TryParse(parts[1].Trim(), true, out Keys key))
                    continue;
                var hotkey = new Shortcut.Hotkey(modifiers, key);
                if (!hotkeys.ContainsKey(hotkey) && NativeMethods.RegisterHotKey(hotkeyWindow.Handle, hotkeys.Count, (uint)modifiers, (uint)key))
                    hotkeys.Add(hotkey, entry.SpotActionProc);
            }
        }

        public static void HotkeysUnload()
        {
            if (hotkeyWindow == null)
                return;
            // Ids are handed out 0, 1, 2... in the order the keys were registered.
            for (int id = 0; id < hotkeys.Count; id++)
                NativeMethods.UnregisterHotKey(hotkeyWindow.Handle, id);
            hotkeys.Clear();
            hotkeyWindow.RemoveHotkeyHandler(OnHotkey);
            hotkeyWindow.Dispose();
            hotkeyWindow = null;
        }

        private static void OnHotkey(object sender, HotkeyEventArgs e)
        {
            if (hotkeys.TryGetValue(e.GetHotkey(), out Action action))
                action();
        }

        #endregion

        #region radio

        private static Radio GlobalRadio => WebAppHost.GlobalRadio;

        private static void OnActiveSlice(Action<Slice> action)
        {
            Slice s = GlobalRadio?.ActiveSlice;
            if (s != null)
                action(s);
        }

        /// <summary>The item step places after current, wrapping; the first (or last) when current is not in the list.</summary>
        private static T Cycle<T>(IList<T> list, T current, int step)
        {
            int i = list.IndexOf(current);
            if (i < 0)
                return list[step > 0 ? 0 : list.Count - 1];
            return list[(i + step + list.Count) % list.Count];
        }

        public static void RadioMicNext() => MicStep(1);
        public static void RadioMicPrev() => MicStep(-1);

        private static void MicStep(int step)
        {
            Radio radio = GlobalRadio;
            if (radio != null && radio.MicInputList.Count > 0)
                radio.MicInput = Cycle(radio.MicInputList, radio.MicInput, step);
        }

        public static void HotkeySMuteAll()
        {
            Radio radio = GlobalRadio;
            if (radio == null)
                return;
            Slice[] slices;
            lock (radio.SliceList)
                slices = radio.SliceList.ToArray();
            foreach (Slice s in slices)
                s.Mute = true;
        }

        /// <summary>Toggles the mute of the slice with that index; null when there is none.</summary>
        public static bool? HotkeyMuteSlc(int index)
        {
            Slice s = GlobalRadio?.FindSliceByIndex(index);
            if (s == null)
                return null;
            s.Mute = !s.Mute;
            return s.Mute;
        }

        public static void HotkeySActivateNext() => ActivateStep(1);
        public static void HotkeySActivatePrev() => ActivateStep(-1);

        /// <summary>Makes the next (previous) slice of the bound client, by index, the active one.</summary>
        private static void ActivateStep(int step)
        {
            Radio radio = GlobalRadio;
            if (radio == null)
                return;
            GUIClient client = string.IsNullOrEmpty(radio.BoundClientID) ? null : radio.FindGUIClientByClientID(radio.BoundClientID);
            Slice[] slices;
            lock (radio.SliceList)
                slices = radio.SliceList.Where(s => client == null || s.ClientHandle == client.ClientHandle).OrderBy(s => s.Index).ToArray();
            if (slices.Length > 0)
                Cycle(slices, radio.ActiveSlice, step).Active = true;
        }

        public static void RXAdd()
        {
            MainWindow mw = mainWindow;
            mw?.AddSlice(mw.fradio?.ActiveSlice);
        }

        public static void RXDel()
        {
            GlobalRadio?.ActiveSlice?.Close();
        }

        public static void PanAdd()
        {
            mainWindow?.AddPan();
        }

        public static void PanDel()
        {
            mainWindow?.DelPan();
        }

        public static void HotkeyStepInc(Slice s)
        {
            int i = Array.IndexOf(s.TuneStepList, s.TuneStep);
            if (i < s.TuneStepList.Length - 1)
                s.TuneStep = s.TuneStepList[i + 1];
        }

        public static void HotkeyStepDec(Slice s)
        {
            int i = Array.IndexOf(s.TuneStepList, s.TuneStep);
            if (i > 0)
                s.TuneStep = s.TuneStepList[i - 1];
        }

        public static void HotkeySModeNext(Slice s) => s.DemodMode = Cycle(s.ModeList, s.DemodMode, 1);
        public static void HotkeySModePrev(Slice s) => s.DemodMode = Cycle(s.ModeList, s.DemodMode, -1);

        /// <summary>Sets the mode when the slice offers it; other names are ignored.</summary>
        public static void setSModeValue(string mode, Slice s)
        {
            if (s.ModeList.Contains(mode))
                s.DemodMode = mode;
        }

        /// <summary>Cycles AGC in the order the receiver panel lists it: fast, normal, slow, off.</summary>
        public static void HotkeyAgc(Slice s)
        {
            s.AGCMode = Cycle(new[] { AGCMode.Fast, AGCMode.Medium, AGCMode.Slow, AGCMode.Off }, s.AGCMode, 1);
        }

        /// <summary>The filter presets of the slice's mode, with the preset the slice is on.</summary>
        private static RadioFilterViewModel SliceFilters(Slice s)
        {
            var bfmt = new BandFreqModeTime();
            bfmt.CopySliceInfo(s);
            var filters = new RadioFilterViewModel(bfmt);
            filters.LoadFromRadio(s.Radio, s);
            filters.UpdatePresetIndex();
            return filters;
        }

        public static void HotkeyFilterNext(Slice s)
        {
            RadioFilterViewModel filters = SliceFilters(s);
            filters.SelectNextPreset();
            s.UpdateFilter(filters.FilterLow, filters.FilterHigh);
        }

        public static void HotkeyFilterPrev(Slice s)
        {
            RadioFilterViewModel filters = SliceFilters(s);
            filters.SelectPreviousPreset();
            s.UpdateFilter(filters.FilterLow, filters.FilterHigh);
        }

        /// <summary>Applies preset 0-8 of the slice's mode.</summary>
        public static void HotkeyFilterNum(int preset, Slice s)
        {
            RadioFilterViewModel filters = SliceFilters(s);
            filters.ApplyPresetFilter(preset);
            s.UpdateFilter(filters.FilterLow, filters.FilterHigh);
        }

        /// <summary>
        /// -1 widens and -2 narrows the slice's panadapter by half; the other values work as the
        /// slice menu's bandwidth items (Slice_PanBandwidthMenuItemClick): zooms off, auto-centre,
        /// 0 the narrowest, 9999 the widest, 1-1000 the width in kHz.
        /// </summary>
        public static void PanBandwidth(int width, Slice s)
        {
            Panadapter pan = s.Panadapter;
            if (pan == null)
                return;
            double bw;
            switch (width)
            {
                case -1: bw = pan.Bandwidth * 2; break;
                case -2: bw = pan.Bandwidth / 2; break;
                case 0: bw = pan.MinBandwidth; break;
                case 9999: bw = pan.MaxBandwidth; break;
                default: bw = width / 1000.0; break;
            }
            if (width >= 0)
            {
                pan.IsSegmentZoomOn = false;
                pan.IsBandZoomOn = false;
                pan.AutoCenter = true;
            }
            pan.Bandwidth = Math.Max(pan.MinBandwidth, Math.Min(pan.MaxBandwidth, bw));
        }

        /// <summary>Recalls a stored entry into the slice with that index; the slice keeps its transmit flag.</summary>
        public static Task HotkeyMemorySet(BandFreqMode mem, int sliceIndex)
        {
            Slice s = GlobalRadio?.FindSliceByIndex(sliceIndex);
            if (s != null)
                mem.ApplyModeToSlice(s, s.IsTransmitSlice);
            return Task.CompletedTask;
        }

        #endregion

        #region main window

        private static Task<T> OnMainWindow<T>(Func<MainWindow, T> func, T none)
        {
            MainWindow mw = mainWindow;
            return mw == null ? Task.FromResult(none) : mw.Dispatcher.InvokeAsync(() => func(mw)).Task;
        }

        private static Task OnMainWindow(Action<MainWindow> action) => OnMainWindow(mw => { action(mw); return true; }, false);

        /// <summary>Stores the slice in the memories, as the mini window's memory save does (the band model is the window's).</summary>
        public static void MemoryAddSlice(Slice s)
        {
            var bfmt = new BandFreqModeTime();
            bfmt.CopySliceInfo(s);
            OnMainWindow(mw => BandStackExtensions.UpdateStackFrequency(SharedModel.Instance.bandstacks.memories, bfmt, Settings.Default.MaxBandMemory, true));
        }

        /// <summary>
        /// Scans scan bank 0-19 on the slice with that index; -1 takes the bank after the one it
        /// scans (or the first), 99 stops its scan. Returns the bank scanned, or -1.
        /// </summary>
        public static Task<int> HotkeyScanBankAsync(int sliceIndex, int bank) => OnMainWindow(mw =>
        {
            BandFreqModeTime bfmt = mw.GetBFMT(sliceIndex);
            if (bfmt == null)
                return -1;
            if (bank == 99)
            {
                // As the scan stop does: reset, unmute the slice.
                bfmt.ScanReset();
                Slice s = mw.fradio?.FindSliceByIndex(sliceIndex);
                if (s != null && s.Mute)
                    s.Mute = false;
                if (mw.ScanSlice == bfmt)
                    mw.ScanSlice = null;
                return -1;
            }
            List<BandStack> banks = SharedModel.Instance.bandstacks.scanBanks.OrderBy(b => b.SortOrder).ToList();
            BandStack next = bank >= 0 ? banks.FirstOrDefault(b => b.SortOrder == bank)
                : banks.FirstOrDefault(b => b.SortOrder > (bfmt.ScanBandStack?.SortOrder ?? -1)) ?? banks.FirstOrDefault();
            if (next == null)
                return -1;
            mw.ScanBanksScan(bfmt, next.SortOrder);
            return mw.ScanSlice == bfmt ? next.SortOrder : -1;
        }, -1);

        public static Task SPECommandAsync(ActionList act) => OnMainWindow(mw =>
        {
            switch (act)
            {
                case ActionList.SPEOPEN: mw.SPEOpenPort_Click(null, null); break;
                case ActionList.SPECLOSE: mw.SPEClosePort_Click(null, null); break;
                case ActionList.SPEOPER: mw.SPEAmpOperate_Click(null, null); break;
                case ActionList.SPEANT: mw.SPEAmpAntenna_Click(null, null); break;
                case ActionList.SPEINPUT: mw.SPEAmpInput_Click(null, null); break;
                case ActionList.SPEPOWER: mw.SPEAmpPower_Click(null, null); break;
                case ActionList.SPETUNE: mw.SPEAmpTune_Click(null, null); break;
            }
        });

        public static Task MeterWindowToggle() => OnMainWindow(mw => mw.MeterWindowMenuItem_Click(null, null));
        public static Task SpeWindowToggle() => OnMainWindow(mw => mw.SpeWindowMenuItem_Click(null, null));
        public static Task CwxWindowToggle() => OnMainWindow(mw => mw.CwxWindowMenuItem_Click(null, null));
        public static Task TxBandWindowToggle() => OnMainWindow(mw => mw.TxBandWindowMenuItem_Click(null, null));
        public static Task SpotsMenuToggle() => OnMainWindow(mw => mw.HasSpotMenu = !mw.HasSpotMenu);
        public static Task CwxMacro(int idx) => OnMainWindow(mw => mw.ActiveCXW(idx));
        public static Task CustomFunction(int idx) => OnMainWindow(mw => mw.CustomFunctionHotkey(idx));

        /// <summary>Binds the GUI client with that id, as the client chooser does.</summary>
        public static Task ClientChanged(string clientId) => OnMainWindow(mw =>
        {
            mw.clientComboBox.SelectedValue = clientId;
            if (mw.fradio != null)
                mw.fradio.BoundClientID = clientId;
        });

        public static Task RadioDisconnect() => OnMainWindow(mw => mw.RadioDisconnectMenuItem_Click(null, null));

        /// <summary>
        /// Connects to the radio with that nickname or serial: another radio is disconnected first and
        /// the poll tick connects the named one.
        /// </summary>
        public static Task RadioConnect(string name) => OnMainWindow(mw =>
        {
            Radio r = mw.fradio;
            if (r != null && (string.Compare(r.Nickname, name, true) == 0 || string.Compare(r.Serial, name, true) == 0))
                return;
            if (r != null)
                mw.RadioDisconnectMenuItem_Click(null, null);
            mw.initRadioName = name;
        });

        #endregion
    }
}
