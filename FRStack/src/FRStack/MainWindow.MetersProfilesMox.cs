/*
 * Extends the main window with slice level meters that can auto-mute weak slices, shrinking the
 * window while a scan holds, lists of radio profiles and memories, and keying MOX from a serial
 * port control line. The profile and memory collections are created on first use, kept sorted, and
 * refilled from the radio's lists under a lock. Choosing a profile or memory writes back to the
 * radio object. connectSerialPort parses the saved setting into moxUsesCts, moxActiveLevel,
 * moxToggleMode and moxReleaseDelay. The PinChanged handler and the two apply methods then read
 * these fields on the dispatcher thread.
 */
using Flex.Smoothlake.FlexLib;
using FRStack.Controls;
using FRStack.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Util;

namespace FRStack
{
	public partial class MainWindow : Window, INotifyPropertyChanged {

		/// <summary>
		/// Created on first read and kept sorted by NaturalStringComparer. Only the setter raises
		/// change notification, so adding to or clearing the existing instance relies on the
		/// collection's own events.
		/// </summary>
		public SortedObservableCollection<string> TXPList
		{
			get
			{
				if (txpList == null)
					txpList = new SortedObservableCollection<string>(new NaturalStringComparer());
				return txpList;
			}
			set
			{
				txpList = value;
				NotifyPropertyChanged("TXPList");
			}
		}

		public SortedObservableCollection<string> MicPList
		{
			get
			{
				if (micPList == null)
					micPList = new SortedObservableCollection<string>(new NaturalStringComparer());
				return micPList;
			}
			set
			{
				micPList = value;
				NotifyPropertyChanged("MicPList");
			}
		}

		public SortedObservableCollection<string> GlobalPList
		{
			get
			{
				if (globalPList == null)
					globalPList = new SortedObservableCollection<string>(new NaturalStringComparer());
				return globalPList;
			}
			set
			{
				globalPList = value;
				NotifyPropertyChanged("GlobalPList");
			}
		}


		/// <summary>
		/// Same backing field as currentBandFreqMode. queueRadioMemoryCreation reads it once and
		/// resets it to null, so a stored source applies to only one memory creation.
		/// </summary>
		public BandFreqMode NewRadioMemorySource { get => currentBandFreqMode; set => currentBandFreqMode = value; }

		public SortedObservableCollection<Memory> RadioMemory
		{
			get
			{
				if (memories == null)
					memories = new SortedObservableCollection<Memory>(new MemoryComparer());
				return memories;
			}
			set
			{
				memories = value;
				NotifyPropertyChanged("RadioMemory");
			}
		}


		/// <summary>
		/// Scanning and ShowScanLevel are derived from this value, so the setter also raises their
		/// notifications, and only when the reference actually changes.
		/// </summary>
		public BandFreqModeTime ScanSlice
		{
			get
			{
				return currentBandFreqModeTime;
			}
			set
			{
				if (currentBandFreqModeTime != value)
				{
					currentBandFreqModeTime = value;
					NotifyPropertyChanged("ScanSlice");
					NotifyPropertyChanged("Scanning");
					NotifyPropertyChanged("ShowScanLevel");
				}
			}
		}
		public bool Scanning { get => ScanSlice != null; }

		/// <summary>
		/// The level column stays visible while a scan is running or while level muting is enabled,
		/// even with no scan.
		/// </summary>
		public bool ShowScanLevel { get => Scanning || MeterLevelMute; }


        #region Window Autoshrink on Scan Lock

		/// <summary>
		/// Stopping the timer first cancels a shrink that has been requested but has not yet fired.
		/// The saved size is restored only if the window was actually shrunk, and lastSize is
		/// cleared so an old size is not reused later.
		/// </summary>
		void restoreWindowSize()
		{
            if (refreshTimer != null)
				refreshTimer.Stop();
			if (!meterHostGrid.IsVisible)
			{
				mainMenu.Visibility = System.Windows.Visibility.Visible;
				meterHostGrid.Visibility = System.Windows.Visibility.Visible;
				SizeToContent = System.Windows.SizeToContent.Manual;
				if (lastSize != null)
				{
					Width = lastSize.Value.Width;
					Height = lastSize.Value.Height;
					lastSize = null;
				}
				isShrunk = false;
			}
		}

		void shrinkWindow()
		{
			// Shrinking is skipped when the window is minimized or maximized, or when any dialog
			// is open, so a pending dialog never loses its owner's layout.
			if (autoShrink && WindowState == WindowState.Normal)
			{
				if (DialogDepth.GetDepth() == 0 && !DialogDepth.IsModalActive())
				{
					// The timer is built once and then restarted. It keeps ticking every 2
					// seconds, but the IsVisible check makes every tick after the first one do
					// nothing.
					if (refreshTimer == null)
					{
						refreshTimer = new DispatcherTimer();
						refreshTimer.Tick += (a, e) =>
						{
							if (meterHostGrid.IsVisible)
							{
								isShrunk = true;
								// The size is captured before SizeToContent changes it, so
								// restoreWindowSize can return to the user's manual size.
								lastSize = new Size(Width, Height);
								meterHostGrid.Visibility = System.Windows.Visibility.Collapsed;
								SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
								mainMenu.Visibility = System.Windows.Visibility.Collapsed;
							}
						};
						refreshTimer.Interval = new TimeSpan(0, 0, 2);
					}
					refreshTimer.Start();
				}
			}
		}

		void onRestoreRequested(object sender, EventArgs e)
        {
			restoreWindowSize();
		}

		void onShrinkRequested(object sender, EventArgs e)
		{
			shrinkWindow();
		}
		#endregion Window Autoshrink on Scan Lock

		#region MeterLevelMute

		public bool MeterLevelMute
		{
			get => meterLevelMute;
			// Turning muting off also unmutes the active slice if it was left muted. Other slices
			// keep whatever mute state auto-muting gave them.
			set
			{
				if (meterLevelMute != value)
				{
					meterLevelMute = value;
					NotifyPropertyChanged("MeterLevelMute");
					NotifyPropertyChanged("ShowScanLevel");
					if (meterLevelMute == false)
					{
						int index = GetActiveSliceIndex(uint.MaxValue);
						// A negative index means there is no active slice to unmute.
						if (index >= 0)
						{
							Slice sl = fradio.FindSliceByIndex(index);
							if (sl.Mute)
								sl.Mute = false;
						}
					}
				}
			}
		}

		public bool MeterLevelMuteDax { get => meterLevelMuteDax; set { if (meterLevelMuteDax != value) { meterLevelMuteDax = value; NotifyPropertyChanged("MeterLevelMuteDax"); } } }

		/// <summary>
		/// Each array has eight controls and is indexed directly by slice index in
		/// updateSliceMeter. Each is built once, on the first call.
		/// </summary>
		private void initMeterArrays()
		{
			if (meterGrids == null)
			{
				meterGrids = new Grid[] { meterGrid0, meterGrid1, meterGrid2, dualBandGrid, meterGrid4, meterGrid5, meterGrid6, meterGrid7 };
			}
			if (meterSliders == null)
			{
				meterSliders = new Slider[] { meterSlider0, meterSlider1, dualBandSlider, meterSlider3, meterSlider4, meterSlider5, meterSlider6, meterSlider7 };
			}
			if (meterLabels == null)
			{
				meterLabels = new Label[] { meterLabel0, meterLabel1, dualBandLabel, meterLabel3, meterLabel4, meterLabel5, meterLabel6, meterLabel7 };
			}
			if (meterBars == null)
			{
				meterBars = new Rectangle[] { meterBar0, meterBar1, dualBandBar, meterBar3, meterBar4, meterBar5, meterBar6, meterBar7 };
			}
		}

		/// <summary>
		/// updates the slice meter list controls in the display
		/// </summary>
		void updateSliceMeter(Slice sl, int sliceCount)
		{
			// Slices with no reading in SliceMeter are skipped, so a meter is only drawn after a
			// level has arrived for that slice.
			int sliceID = sl.Index;
            if (SliceMeter == null || !SliceMeter.ContainsKey(sliceID))
            {
                return;
            }

            float level;
			bool? mute = null;
			lock (SliceMeter)
			{
				level = SliceMeter[sliceID];

                // The level is clamped to the range -150 to 0. The bar height then scales linearly
                // across that range.
                if (level <= -150f)
				{
					level = -150f;
				}
				else if (level > 0)
				{
					level = 0f;
				}
				if (MeterLevelMute)
				{
					// The slice being scanned is never auto-muted here. For any other slice, mute
					// becomes true when its level is below that slice's configured signal
					// threshold.
					if (ScanSlice == null || ScanSlice.Index != sliceID)
					{
						mute = level < SharedModel.Instance.bandstacks.scanSettings.GetSignalLevelByIndex(sliceID);
					}
				}
			}
			{
				// For example, a grid 120 high and a level of -90 give 120 * (150 - 90) / 150 =
				// 48.
				double deci = meterGrids[sliceID].ActualHeight * (150 - Math.Abs(level)) / 150;
				meterBars[sliceID].Height = deci;
			}
			// Per-slice mute enable. When it is false, the mute decision is still computed but
			// never written to the slice.
			var ME = SharedModel.Instance.bandstacks.scanSettings.GetMuteEnable(sliceID);

			bool muting = false;
			if (mute.HasValue)
			{
				muting = ME;
				// A frequency change restarts the hold clock. A signal at or above the threshold
				// also restarts it. An audible slice whose level falls below the threshold is
				// muted only after 2 seconds with no such restart.
				if (sliceFreqs[sliceID] != sl.Freq)
				{
					sliceFreqs[sliceID] = sl.Freq;
					sliceHoldStart[sliceID] = DateTime.Now;
				}
				else if (!sl.Mute && mute.Value)
				{
					// don't unmute if we just did in the last 2 seconds
					if ((DateTime.Now - sliceHoldStart[sliceID]).TotalSeconds < 2)
						mute = null;
				}
				else if (!mute.Value)
					sliceHoldStart[sliceID] = DateTime.Now;
				// The slice is written only when the decision differs from its current state,
				// which avoids repeated mute commands on every meter update.
				if (mute.HasValue && sl.Mute != mute.Value)
                {
					if (muting)
					{ sl.Mute = mute.Value; }
				}
			}

			// Blue or green marks a slice under auto-mute control, including the scan slice when
			// its mute enable is on. Red or white shows a plain muted or unmuted slice.
			if (muting || (ME && ScanSlice != null && ScanSlice.Index == sliceID))
			{
				meterLabels[sliceID].Background = sl.Mute ? Brushes.LightBlue : Brushes.LightGreen;
				if (MeterLevelMuteDax)
				{
					// With DAX muting on, a muted slice has its DAX channel cleared. An unmuted
					// slice with no channel gets channel Index + 1, for example slice 0 gets
					// channel 1.
					if (sl.Mute && sl.DAXChannel != 0)
						sl.DAXChannel = 0;
					if (!sl.Mute && sl.DAXChannel == 0)
						sl.DAXChannel = sl.Index + 1;
				}
			}
			else
			{
				meterLabels[sliceID].Background = sl.Mute ? Brushes.Red : Brushes.White;
			}
		}

		#endregion

		void closeSerialPort()
		{
			try
			{
				if (serialPort != null)
				{
					// The handler is removed before the port closes so a late pin event does not
					// run against a closing port. DTR and RTS are dropped so the keying source
					// line is released.
					serialPort.PinChanged -= onSerialPinChanged;
					serialPort.DtrEnable = false;
					serialPort.RtsEnable = false;
					serialPort.Close();
					serialPort.Dispose();
					serialPort = null;
				}
			}
			catch (Exception e)
			{
				// The field is cleared even on failure, so later code treats the port as gone.
				serialPort = null;
				new MessageDialog().Show(e.Message, StringTable.GetString(-648316036), MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		void refreshTxpList()
		{
			// The rebuild is done under a lock on the collection itself. Entries starting with the
			// string-table prefix are left out, matching what onFilterProfileItem rejects.
			lock (TXPList)
			{
				if (fradio != null && fradio.ProfileTXList != null)
				{
					// Clearing happens only when the radio's list exists, so a missing list keeps
					// the last known entries instead of emptying the display.
					TXPList.Clear();
					if (fradio.ProfileTXList.Count > 0)
					{
						foreach (var line in fradio.ProfileTXList)
						{
							if (line.StartsWith(StringTable.GetString(-648316115)))
								continue;
							TXPList.Add(line);
						}
					}
				}
			}
		}

		void refreshMicPList()
		{
			lock (MicPList)
			{
				if (fradio != null && fradio.ProfileMICList != null)
				{
					MicPList.Clear();
					if (fradio.ProfileMICList.Count > 0)
					{
						foreach (var line in fradio.ProfileMICList)
						{
							if (line.StartsWith(StringTable.GetString(-648316115)))
								continue;
							MicPList.Add(line);
						}
					}
				}
			}
		}

		void refreshGlobalPList()
		{
			lock (GlobalPList)
			{
				if (fradio != null && fradio.ProfileGlobalList != null)
				{
					GlobalPList.Clear();
					if (fradio.ProfileGlobalList.Count > 0)
					{
						foreach (var line in fradio.ProfileGlobalList)
						{
							if (line.StartsWith(StringTable.GetString(-648316115)))
								continue;
							GlobalPList.Add(line);
						}
					}
				}
			}
		}

		private void onDeleteMicProfileClick(object sender, RoutedEventArgs e)
		{
			MenuItem mi = sender as MenuItem;
			if (connectedRadio != null && mi != null)
			{
				string name = mi.CommandParameter as string;
				// The profile name travels in the menu item's CommandParameter.
				fradio.DeleteMICProfile(name);
			}

		}

		private void onSelectGlobalProfile(object sender, RoutedEventArgs e)
		{
			Button b = sender as Button;
			// Profile changes are ignored while the radio is transmitting.
			if (fradio == null || fradio.InterlockState == InterlockState.Transmitting)
				return;
			var tb = b.Content as TextBlock;
			string name = tb.Text;
			// A leading '*' on the displayed text is stripped before comparing with the radio's
			// selection.
			if (name != null && name[0] == '*')
				name = name.Substring(1);
			if (!string.IsNullOrEmpty(name))
			{
				// The selection is written only when it differs ignoring case, so clicking the
				// active profile sends nothing.
				if (string.IsNullOrEmpty(fradio.ProfileGlobalSelection) ||
					string.Compare(fradio.ProfileGlobalSelection, name, true) != 0)
				{
					fradio.ProfileGlobalSelection = name;
				}
			}
		}

		private void onDeleteGlobalProfileClick(object sender, RoutedEventArgs e)
		{
			MenuItem mi = sender as MenuItem;
			if (connectedRadio != null && mi != null)
			{
				string name = mi.CommandParameter as string;
				fradio.DeleteGlobalProfile(name);
			}

		}

		private void onFilterProfileItem(object sender, FilterEventArgs e)
		{
			// Accepts only non-empty strings that do not start with the same prefix the refresh
			// methods skip.
			string s = e.Item as string;
			if (!string.IsNullOrEmpty(s) &&
				!s.StartsWith(StringTable.GetString(-648316115)))
			{
				e.Accepted = true;
				return;
			}
			e.Accepted = false;
		}

		private void onEditProgramsClick(object sender, RoutedEventArgs e)
		{
			// This is only a notice; the editor still opens when launching is unavailable.
			if (!ProgramLaunch.CanLaunchPrograms())
			{
				new MessageDialog().Show(Strings.NoProgLaunch, StringTable.GetString(-648316309), MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}

			// Every launched program is closed before editing, and launchedGlobalProfile is reset,
			// so the next profile selection launches programs again from the edited list.
			GlobalProfileCloseLaunchedPrograms();

			ProgramLaunchEditor dlg = new ProgramLaunchEditor();
			dlg.GlobalPList = GlobalPList;
			dlg.Owner = this;
			dlg.Closed += (s, args) =>
			{
				// Raising GlobalPList on close makes bindings reread the list the editor was
				// given.
				NotifyPropertyChanged("GlobalPList");
			};
			dlg.ShowDialog();
		}

		public void GlobalProfileLaunchProgram(string profileName)
		{
			mainLog?.TraceEvent(TraceEventType.Information, 500, "GlobalProfileLaunchProgram name:" + profileName +
				" oldname:" + launchedGlobalProfile);
			// Reselecting the same profile, compared ignoring case, leaves running programs
			// untouched.
			if (string.Compare(launchedGlobalProfile, profileName, true) == 0)
				return;
			if (!string.IsNullOrEmpty(launchedGlobalProfile))
			{
				// Only programs tied to the previous profile are closed. CloseOnProfileChange is
				// passed through to decide how each one is closed.
				foreach (ProgramLaunch pl in SharedModel.Instance.bandstacks.ProgramsToLaunch)
				{
					if (string.IsNullOrEmpty(pl.GlobalProfile))
						continue;
					if (string.Compare(pl.GlobalProfile, launchedGlobalProfile, true) == 0)
					{
						try
						{
							if (pl.IsProcessLaunched)
								pl.CloseProcess(pl.CloseOnProfileChange);
						}
						catch (Exception e)
						{
							new MessageDialog().Show(e.Message, StringTable.GetString(-648316465), MessageBoxButton.OK, MessageBoxImage.Exclamation);
						}
					}
				}
			}
			// The new name is recorded before launching, so a program that fails to start is not
			// retried by selecting the same profile again.
			launchedGlobalProfile = profileName;
			foreach (ProgramLaunch pl in SharedModel.Instance.bandstacks.ProgramsToLaunch)
			{
				if (string.IsNullOrEmpty(pl.GlobalProfile))
					continue;
				if (string.Compare(pl.GlobalProfile, profileName, true) == 0)
				{
					try
					{
						if (!string.IsNullOrEmpty(pl.Filename))
						{
							// A program that is already running, launched by this code or not, is
							// not started a second time.
							if (pl.IsProgramRunning() == false)
							{
								pl.Launch();
							}
						}
					}
					catch (Exception e)
					{
						// Each failure is reported on its own and the loop goes on to the next
						// program.
						new MessageDialog().Show(string.Format(Strings.LaunchProgFail, pl.Name, pl.Filename, pl.Arguments, e.Message),
							StringTable.GetString(-648316539), MessageBoxButton.OK, MessageBoxImage.Exclamation);
					}
				}
			}
		}

		public void GlobalProfileCloseLaunchedPrograms()
		{
			// Closes launched programs for every profile, not just the current one.
			foreach (ProgramLaunch pl in SharedModel.Instance.bandstacks.ProgramsToLaunch)
			{
				try
				{
					if (pl.IsProcessLaunched)
						pl.CloseProcess(pl.CloseOnProfileChange);
				}
				catch (Exception e)
				{
					new MessageDialog().Show(e.Message, StringTable.GetString(-648316465), MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
			}
			launchedGlobalProfile = string.Empty;
		}

		private void onSaveGlobalProfileClick(object sender, RoutedEventArgs e)
		{
			string name = fradio.ProfileGlobalSelection;
			
			InputStringWindow dlg = new InputStringWindow(Strings.EnterName, 
				string.IsNullOrEmpty(name) ? $"{Strings.Profile}_{DateTime.Now.ToString("yyyyMMddHHmmss")}" : name);
			var rt = dlg.ShowDialog();
			// A null or false dialog result means cancel, and nothing is saved.
			if (rt.GetValueOrDefault() == true)
			{
				name = dlg.GetInputText();
				fradio.SaveGlobalProfile(name);
			}
		}

		private void onSaveMicProfileClick(object sender, RoutedEventArgs e)
		{
			string name = fradio.ProfileMICSelection;
			
			InputStringWindow dlg = new InputStringWindow(Strings.EnterName,
				string.IsNullOrEmpty(name) ? $"Mic_Profile_{DateTime.Now.ToString("yyyyMMddHHmmss")}" : name);
			var rt = dlg.ShowDialog();
			if (rt.GetValueOrDefault() == true)
			{
				name = dlg.GetInputText();
				fradio.CreateMICProfile(name);
			}
		}

		private void onSaveTxProfileClick(object sender, RoutedEventArgs e)
		{
			string name = fradio.ProfileTXSelection;
			
			InputStringWindow dlg = new InputStringWindow(Strings.EnterName,
				string.IsNullOrEmpty(name) ? $"Tx_Profile_{DateTime.Now.ToString("yyyyMMddHHmmss")}" : name);
			var rt = dlg.ShowDialog();
			if (rt.GetValueOrDefault() == true)
			{
				name = dlg.GetInputText();
				fradio.CreateTXProfile(name);
			}
		}

		private void queueRadioMemoryCreation(Memory mem)
		{
			// Runs only when a source was stored. The source is captured and cleared at once, and
			// the slice is updated later on the dispatcher.
			if (NewRadioMemorySource != null)
			{
				Memory memory = mem;
				BandFreqMode source = NewRadioMemorySource;
				NewRadioMemorySource = null;

				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					int curSlice = GetActiveSliceIndex(uint.MaxValue);
					if (curSlice < 0)
					{
						return;
					}
					Slice sl = fradio.FindSliceByIndex(curSlice);
					if (sl == null)
					{
						return;
					}


					// The filter always comes from the memory. Band, antennas, frequency and mode
					// come from the source only where PropertyMatch allows them.
					sl.UpdateFilter(memory.RXFilterLow, memory.RXFilterHigh);
					if (source.PropertyMatch(BandFreqModeProperty.Band))
						sl.Band = source.Band;
					if (source.PropertyMatch(BandFreqModeProperty.TXAnt))
						sl.TXAnt = source.TXAnt;
					if (source.PropertyMatch(BandFreqModeProperty.RXAnt))
						sl.RXAnt = source.RXAnt;

					if (source.PropertyMatch(BandFreqModeProperty.Freq))
					{
						// When both frequency and mode match, the mode is set before the
						// frequency. Otherwise the frequency is set first and the source mode is
						// still applied after it.
						if (source.PropertyMatch(BandFreqModeProperty.Mode))
						{
							sl.DemodMode = source.Mode;
							sl.Freq = source.Freq;
						}
						else
						{
							sl.Freq = source.Freq;
							sl.DemodMode = source.Mode;
						}
					}
					else if (source.PropertyMatch(BandFreqModeProperty.Mode))
						sl.DemodMode = source.Mode;
				}));
			}
		}

		private void refreshRadioMemory()
		{
			// Both collections are locked, so the radio list cannot change while it is copied into
			// the sorted display collection.
			lock (RadioMemory)
			{
				if (fradio != null && fradio.MemoryList != null)
				{
                    lock (fradio.MemoryList)
                    {
                        RadioMemory.Clear();
                        if (fradio.MemoryList.Count > 0)
                        {
                            foreach (Memory mem in fradio.MemoryList)
                            {
                                RadioMemory.Add(mem);
                            }
                        }
                    }
				}
			}
		}

		public void RadioMemorySelect(Memory mem)
		{
			int sliceForMem = GetActiveSliceIndex(uint.MaxValue);
			if (mem != null && fradio != null  && sliceForMem >= 0)
			{
				// The slice list is locked while searching. Slices that are not ready are skipped,
				// and the loop stops at the first ready slice whose index matches.
				lock (fradio.SliceList)
				{
					foreach (Slice sl in fradio.SliceList)
					{
						if (!sl.IsReady)
							continue;
						if (sl.Index == sliceForMem)
						{
							// A memory frequency of 0 or less keeps the slice's current frequency,
							// but the mode and filter are still applied.
							if (mem.Freq > 0)
								sl.Freq = mem.Freq;

							sl.DemodMode = mem.Mode;
							// FM and NFM memories also turn off RIT and XIT and bring in the
							// repeater offset and tone settings.
							if (string.Compare(mem.Mode, "FM", true) == 0 || string.Compare(mem.Mode, "NFM", true) == 0)
							{
								sl.RITOn = false;
								sl.XITOn = false;
								sl.RepeaterOffsetDirection = mem.OffsetDirection;
								sl.FMRepeaterOffsetFreq = mem.RepeaterOffset;
								sl.ToneMode = mem.ToneMode;
								sl.FMToneValue = mem.ToneValue;
							}
							sl.UpdateFilter(mem.RXFilterLow, mem.RXFilterHigh);
							break;
						}
					}
				}
			}
		}

		#region Serial Port MOX Input

		void connectSerialPort()
		{
			SerialPort port = null;
			// Any open port is closed first, so reconnecting with new settings never leaves two
			// ports listening.
			closeSerialPort();
			try
			{
				// Line and level reset to DSR with active level false on each connect.
				// moxToggleMode and moxReleaseDelay keep their earlier values when the setting
				// does not contain them.
				moxUsesCts = false;
				moxActiveLevel = false;

				var valSerialPeripheralInterface = FRStack.Properties.Settings.Default.MoxDsr;
				// The setting is pipe-separated: port name, toggle token, line/level token, and an
				// optional delay in milliseconds. For example, "COM3|x|RTS_CTS_Low|200" selects
				// CTS, active level true and a 200 ms delay, with toggle off unless "x" equals the
				// string-table token.
				var g = valSerialPeripheralInterface.Split('|');
				if (g.Length >= 2)
				{
					if (g[1] == StringTable.GetString(-648317772))
						moxToggleMode = true;
					else
						moxToggleMode = false;
				}
				if (g.Length >= 3)
				{
					switch (g[2])
					{
						// moxUsesCts selects the CTS line (RTS driven high as its source)
						// instead of DSR (DTR driven high); moxActiveLevel is the active level of
						// that line.
						case "LowHigh":
							moxUsesCts = false;
							moxActiveLevel = true;
							break;
						case "HighLow":
							moxUsesCts = false;
							moxActiveLevel = false;
							break;
						case "RTS_CTS_Low":
							moxUsesCts = true;
							moxActiveLevel = true;
							break;
						case "RTS_CTS_High":
							moxUsesCts = true;
							moxActiveLevel = false;
							break;
					}
				}
				// The delay is parsed only when exactly four fields are present. A non-numeric
				// value throws and ends up in the catch below.
				if (g.Length == 4)
					moxReleaseDelay = int.Parse(g[3]);
				// An empty port name leaves serialPort null, which turns serial MOX off.
				if (g.Length > 0 && !string.IsNullOrEmpty(g[0]))
				{
					port = new SerialPort();
					port.PortName = g[0];
					// Handshake is None so the driven DTR or RTS line stays under this code's
					// control as the source for the sensed line.
					port.BaudRate = 9600;
					port.Handshake = Handshake.None;
					if (!moxUsesCts)
					{
						port.DtrEnable = true;
						port.RtsEnable = false;
					}
					else
					{
						port.DtrEnable = false;
						port.RtsEnable = true;
					}
					port.Open();
					port.PinChanged += onSerialPinChanged;
					// If the sensed line is already at its active level right after opening, an
					// error is shown and the port is closed instead of being kept.
					if (moxUsesCts && port.CtsHolding == moxActiveLevel || !moxUsesCts && port.DsrHolding == moxActiveLevel)
					{
						new MessageDialog().Show(StringTable.GetString(-648317843),
							StringTable.GetString(-648315916),
							MessageBoxButton.OK,
							MessageBoxImage.Hand);
						port.Close();
						port.Dispose();
						port = null;
					}
					else
						serialPort = port;
				}
			}
			catch(Exception e)
			{
				port = null;
				serialPort = null;
				new MessageDialog().Show(e.Message, StringTable.GetString(-648316005), MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Only the line chosen by moxUsesCts is acted on. The other line's changes and any
		/// exception are ignored.
		/// </summary>
		void onSerialPinChanged(object sender, SerialPinChangedEventArgs e)
		{
			try
			{
				if (serialPort != null && serialPort.IsOpen)
				{
					// SerialPort raises PinChanged on a worker thread, so the work is posted to
					// the dispatcher unless this call is already on it.
					if (Thread.CurrentThread == Dispatcher.Thread)
					{
						if (!moxUsesCts && (e.EventType & SerialPinChange.DsrChanged) != 0)
						{
							applyDsrMox();
						}
						else if(moxUsesCts && (e.EventType & SerialPinChange.CtsChanged) != 0)
						{
							applyCtsMox();
						}
					}
					else
					{
						if (!moxUsesCts && (e.EventType & SerialPinChange.DsrChanged) != 0)
						{
							Application.Current.Dispatcher.BeginInvoke(new Action(applyDsrMox));
						}
						else if (moxUsesCts && (e.EventType & SerialPinChange.CtsChanged) != 0)
						{
							Application.Current.Dispatcher.BeginInvoke(new Action(() => { applyCtsMox(); }));
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// sets MOX from the serial port DSR line
		/// </summary>
		void applyDsrMox()
		{
			try
			{
				Debug.WriteLine("-DSR- applyDsrMox called by PinChanged event; DsrHolding = {0}", serialPort.DsrHolding);

				// The loop debounces the line. It samples every 10 ms and needs three readings in
				// a row at the same level, so it waits at least 30 ms. A differing reading flips
				// the expected level and restarts the count.
				int count;
				if (fradio != null && fradio.Connected)
				{
					bool expectedLevel = moxActiveLevel;
					for (count = 3; count > 0; )
					{
						Thread.Sleep(10);
						if (expectedLevel == serialPort.DsrHolding)
						{
							count--;
						}
						else
						{
							expectedLevel = !expectedLevel;
							count = 3;
						}
					}

					// In toggle mode, each debounced change to the active level flips MOX. Changes
					// to the inactive level do nothing.
					if (moxToggleMode)
					{
						if (serialPort.DsrHolding == moxActiveLevel)
						{
							bool v = fradio.MoxRadio == false;
							// moxReleaseDelay is a release delay in milliseconds: keying on (v true)
							// is applied at once, and only dropping MOX waits moxReleaseDelay ms
							// first; 0 disables the wait.
							if (moxReleaseDelay == 0 || v == true)
							{
								fradio.MoxRadio = v;
							}
							else
							{
								Thread.Sleep(moxReleaseDelay);
								fradio.MoxRadio = v;
							}
						}
					}
					else
					{
						// In follow mode with active level false, MOX follows the inverted DSR.
						// Writes happen only when MOX differs, so repeated events do not resend
						// the same state.
						if (!moxActiveLevel && !serialPort.DsrHolding != fradio.MoxRadio)
						{
							bool v = serialPort.DsrHolding == false;
							if (moxReleaseDelay == 0 || v == true)
							{
								fradio.MoxRadio = v;
							}
							else
							{
								Thread.Sleep(moxReleaseDelay);
								fradio.MoxRadio = v;
							}
						}
						else
						{
							// With active level true, MOX follows DSR directly.
							if (moxActiveLevel && serialPort.DsrHolding != fradio.MoxRadio)
							{
								var v = serialPort.DsrHolding == true;
								if (moxReleaseDelay == 0 || v == true)
								{
									fradio.MoxRadio = v;
								}
								else
								{
									Thread.Sleep(moxReleaseDelay);
									fradio.MoxRadio = v;
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				new MessageDialog().Show(e.Message, StringTable.GetString(-648315991), MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// sets MOX from the serial port CTS line
		/// </summary>
		void applyCtsMox()
		{
			try
			{
				// Same debounce, toggle and follow logic as applyDsrMox, but reading the CTS line.
				Debug.WriteLine("-CTS- applyCtsMox called by PinChanged event; CtsHolding = {0}", serialPort.CtsHolding);

				int count;
				if (fradio != null && fradio.Connected)
				{
					bool expectedLevel = moxActiveLevel;
					for (count = 3; count > 0; )
					{
						Thread.Sleep(10);
						if (expectedLevel == serialPort.CtsHolding)
						{
							count--;
						}
						else
						{
							expectedLevel = !expectedLevel;
							count = 3;
						}
					}

					if (moxToggleMode)
					{
						if (serialPort.CtsHolding == moxActiveLevel)
						{
							bool v = fradio.MoxRadio == false;
							// Only unkeying is delayed by moxReleaseDelay ms; keying is never
							// delayed.
							if (moxReleaseDelay == 0 || v == true)
							{
								fradio.MoxRadio = v;
							}
							else
							{
								Thread.Sleep(moxReleaseDelay);
								fradio.MoxRadio = v;
							}
						}
					}
					else
					{
						// Active level false: MOX is the inverse of CTS, written only on mismatch.
						if (!moxActiveLevel && !serialPort.CtsHolding != fradio.MoxRadio)
						{
							bool v = serialPort.CtsHolding == false;
							if (moxReleaseDelay == 0 || v == true)
							{
								fradio.MoxRadio = v;
							}
							else
							{
								Thread.Sleep(moxReleaseDelay);
								fradio.MoxRadio = v;
							}
						}
						else
						{
							// Active level true: MOX follows CTS directly, and only releasing MOX
							// waits moxReleaseDelay.
							if (moxActiveLevel && serialPort.CtsHolding != fradio.MoxRadio)
							{
								var v = serialPort.CtsHolding == true;
								if (moxReleaseDelay == 0 || v == true)
								{
									fradio.MoxRadio = v;
								}
								else
								{
									Thread.Sleep(moxReleaseDelay);
									fradio.MoxRadio = v;
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				new MessageDialog().Show(e.Message, StringTable.GetString(-648315991), MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}
		#endregion
	}
}
