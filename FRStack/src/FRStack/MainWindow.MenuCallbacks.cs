/*
 * Routes the main window's menu, keyboard and text-input events to the SPE amplifier singleton,
 * the KPA500 helper, TunerGenius devices and the connected Flex radio. Most amplifier and radio
 * actions first check that the device is valid or that the radio is not transmitting, and do
 * nothing otherwise. Submenus are cleared and rebuilt from current device, microphone or band
 * lists each time they open. Each generated item carries its target in Tag or CommandParameter so
 * the click handler can find it again. Band selection matches a favorite's index to a ready slice
 * and maps the chosen TX band name to a panadapter band string.
 */
using Flex.Smoothlake.FlexLib;
using FRStack.Model;
using FRStack.SPE;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;


namespace FRStack
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, INotifyPropertyChanged
	{
		public void SPEAmpPower_Click(object sender, RoutedEventArgs e)
		{
			var speAmp = SPEAmplifier.Instance;
			if (speAmp.IsValid)
			{
				speAmp.PressPowerLevel();
			}
		}

		public void SPEAmpInput_Click(object sender, RoutedEventArgs e)
		{
			var speAmp = SPEAmplifier.Instance;
			if (speAmp.IsValid)
			{
				speAmp.PressInput();
			}
		}

		public void SPEAmpAntenna_Click(object sender, RoutedEventArgs e)
		{
			var speAmp = SPEAmplifier.Instance;
			if (speAmp.IsValid)
			{
				speAmp.PressAntenna();
			}
		}

		/// <summary>
		/// With a valid amp and no Flex tune active, Flex tune is started through
		/// TuneMenuItem_Click and the amp's tune is pressed, unless the radio is already
		/// transmitting. If Flex tune is already on, only Flex is toggled. With no valid amp, Flex
		/// tune is only ever turned off.
		/// </summary>
		public void SPEAmpTune_Click(object sender, RoutedEventArgs e)
		{
			var speAmp = SPEAmplifier.Instance;
			if (speAmp.IsValid)
			{
				// here we try to balance Flex state with amp state
				if (!fradio.TXTune)
				{
					// If the Flex isn't tuning toggle the Flex tune
					if (fradio.InterlockState == InterlockState.Transmitting)
						return;
					TuneMenuItem_Click(sender, e);
					speAmp.PressTune();
				}
				else
					TuneMenuItem_Click(sender, e);
			}
			else
			{
				if (fradio.TXTune)
					TuneMenuItem_Click(sender, e);
			}
		}

		private void SPEAmpBacklight_Click(object sender, RoutedEventArgs e)
		{
			var spea = sender as MenuItem;
			// CommandParameter must hold a boxed int, or this cast throws; 1 and 2 switch the
			// backlight, 99 powers off, and any other value is ignored.
			int displayval = (int)spea.CommandParameter;
			var speAmp = SPEAmplifier.Instance;
			if (speAmp.IsValid)
			{
				switch (displayval)
				{
					case 1: // Backlight Off
						speAmp.BacklightOff();
						break;

					case 2: // Backlight On
						speAmp.BacklightOn();
						break;

					// Power off is carried out by closing the amplifier port, and is skipped while
					// the radio is transmitting.
					case 99: // Power off
						// close the port before the power off
						if (fradio == null || fradio.InterlockState != InterlockState.Transmitting)
						SPEClosePort_Click(null, null);
						break;

					default:
						break;
				}
			}
		}

		public void Kpa500OpenPort_Click(object sender, RoutedEventArgs e)
		{
			var kpa500 = AmplifierHelper.Instance;
			// The port is opened only when the helper is not already valid and CheckPort succeeds.
			if (!kpa500.IsValid && AmplifierHelper.CheckPort())
				AmplifierHelper.OpenPort();
		}

		public void Kpa500ClosePort_Click(object sender, RoutedEventArgs e)
		{
			var kpa500 = AmplifierHelper.Instance;
			if (kpa500.IsValid)
				AmplifierHelper.ClosePort();
		}

		#region Context Menu Callbacks (Begin_GotFocus)

		private void ResetSubmenu_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			var mi = sender as MenuItem;
			// because juggling the type for the menu items back and forth,
			// clear the whole thing and refresh
			mi.Items.Clear();
			// A single empty child keeps the item a submenu header, so it still shows an arrow and
			// raises SubmenuOpened the next time.
			mi.Items.Add(new MenuItem());
			e.Handled = true;
		}

		private void TunerGeniusMenu_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			MenuItem mi = sender as MenuItem;
			Debug.WriteLine($"{mi.Header} got focus");
			// ignore events routed from child menu items
			if (sender != e.Source)
				return;
			mi.Items.Clear();
			if (API.TunerGeniusList.Count > 0)
			{
				foreach (TunerGenius tgxl in API.TunerGeniusList)
				{
					MenuItem tgm = new MenuItem();
					tgm.Tag = tgxl;
					// For example, serial 1234 with nickname Shack gives "TunerGenius 1234
					// [Shack]".
					tgm.Header = $"TunerGenius {tgxl.SerialNumber}" +
						$" [{tgxl.Nickname}]";
					// if the tunergenius isn't connected, it's nearly useless so just give the menu item
					// a reconnect item
					if (!tgxl.Connected)
					{
						// Connect menu item
						MenuItem tgx = new MenuItem();
						tgx.Header = "Connect";
						tgx.Tag = tgxl;
						// Handlers read the tuner back from the clicked item's Tag instead of
						// capturing the loop variable; Connect is passed the configured status
						// poll rate.
						tgx.Click += (@is, ls) =>
						{
							TunerGenius tuner = (@is as MenuItem)?.Tag as TunerGenius;
							tuner.Connect(Properties.Settings.Default.TgxlStatusPollRate);
							ls.Handled = true;
						};
						tgm.Items.Add(tgx);
					}
					if (tgxl.Connected)
					{
						// Bypass menu item
						MenuItem tgb = new MenuItem();
						tgb.Tag = tgxl;
						// The header names the action a click performs: "Bypass ( Unset )" when
						// bypass is currently on, "Bypass ( Set )" otherwise.
						tgb.Header = $"Bypass {((TunerGeniusStatus)tgxl).Bypass switch { true => "( Unset )", _ => "( Set )" }}";
						tgb.Click += (on, or) =>
						{
							TunerGenius tuner = (on as MenuItem)?.Tag as TunerGenius;
							tuner.ToggleBypass();
							or.Handled = true;
						};
						tgm.Items.Add(tgb);
						// Tune menu item
						MenuItem tgx = new MenuItem();
						tgx.Tag = tgxl;
						tgx.Header = "Tune";
						tgx.Click += TGTuneClick;
						tgm.Items.Add(tgx);
						// Disconnect menu item
						MenuItem tgd = new MenuItem();
						tgd.Tag = tgxl;
						tgd.Header = "Disconnect";
						tgd.Click += (rr, sl) =>
						{
							TunerGenius tuner = (rr as MenuItem)?.Tag as TunerGenius;
							tuner.Disconnect();
							sl.Handled = true;
						};
						tgm.Items.Add(tgd);
					}
					mi.Items.Add(tgm);
				}
			}
			// Reached with no tuners in API.TunerGeniusList, so a disabled placeholder is shown
			// instead of an empty submenu.
			if (mi.Items.Count == 0)
				mi.Items.Add(new MenuItem() { Header = "No Devices Found", IsEnabled = false });
			e.Handled = true;
		}

		private void DebugSubmenu_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			MenuItem mi = sender as MenuItem;
			Debug.WriteLine($"{mi.Header} lost focus");
			// The event is marked handled before the source check, so events routed up from
			// children stop here too.
			e.Handled = true;
			// ignore events routed from child menu items
			if (sender != e.Source)
				return;
			mi.Items.Clear();
			mi.Items.Add(new MenuItem());
		}
		#endregion
		#region Command callbacks

		/// <summary>
		/// An idx of 0 uses the active slice and a positive idx looks the slice up by index. The
		/// antenna is set only if it appears in that slice's RX list, so an unknown name or a
		/// missing slice is ignored.
		/// </summary>
		public void ActiveSliceSetRxAnt(string ant, int idx = 0)
		{
			if (fradio==null) return;
			Slice slc = fradio.ActiveSlice;
			if (idx > 0)
				slc = fradio.FindSliceByIndex(idx);
			if (slc!=null)
			if (slc.RXAntList.Contains(ant))
				slc.RXAnt = ant;
		}

		/// <summary>
		/// Same selection rule as the RX version, but nothing changes while the radio is
		/// transmitting.
		/// </summary>
		public void ActiveSliceSetTxAnt(string ant, int idx = 0)
		{
			if (fradio == null || fradio.InterlockState == InterlockState.Transmitting)
				return;

			Slice slc = fradio.ActiveSlice;
			if (idx > 0)
				slc = fradio.FindSliceByIndex(idx);

			if (slc != null)
				if (slc.TXAntList.Contains(ant))
				slc.TXAnt = ant;
		}

		private void NumericInput_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
		{
			// The pattern matches any non-digit character, and marking the event handled rejects
			// that input: typing "7" passes, "7a" is blocked.
			var regex = new System.Text.RegularExpressions.Regex(@"[^0-9]+");
			e.Handled = regex.IsMatch(e.Text);
		}

		private void FrequencyInput_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
		{
			// Digits and periods are allowed, so "14.074" passes and "14,074" is blocked.
			var regex = new System.Text.RegularExpressions.Regex(@"[^0-9.]+");
			e.Handled = regex.IsMatch(e.Text);
		}

		private void EnterKeyAsTab_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// send a Tab down event
			if (e.Key == Key.Return)
			{
				// Return is swallowed, and a synthetic Tab key-down is queued on the dispatcher so
				// focus moves to the next control after the current key event finishes.
				e.Handled = true;
				Application.Current.Dispatcher.BeginInvoke(new Action(()
					=> InputManager.Current.ProcessInput(new KeyEventArgs(
						Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.Tab)
					{ RoutedEvent = Keyboard.KeyDownEvent })));
			}
		}

		#region Additional matter

		private void DisableStartOffset_Click(object sender, RoutedEventArgs e)
		{
			// The start offset is cleared only when it is enabled and the radio is not
			// transmitting.
			if (fradio != null && fradio.InterlockState != InterlockState.Transmitting && fradio.StartOffsetEnabled == true)
			{
				fradio.StartOffsetEnabled = false;
			}
		}

		#endregion
		#region Mic menu

		private void MicInputMenu_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			var mi = sender as MenuItem;
			mi.Items.Clear();

			// The list comes from connectedRadio, but clicks write to fradio. The currently
			// selected input is left out, so the menu only offers a change.
			foreach (string item in connectedRadio.MicInputList)
			{
				if (item == connectedRadio.MicInput)
					continue;
				var itm = new MenuItem();
				itm.Header = item;
				itm.Click += (rr, ee) =>
				{
					var clicked = rr as MenuItem;
					fradio.MicInput = clicked.Header.ToString();
				};
				mi.Items.Add(itm);
			}
			if (mi.Items.Count == 0)
				mi.Items.Add(new MenuItem() { Header = "(No Microphones Attached)", IsEnabled = false });
			e.Handled = true;
		}

		#endregion

		#region Keyer Functions

		public void ActiveCXW(int idx)
		{
			if (fradio != null && !(fradio.InterlockState == InterlockState.Transmitting))
			{
				CWX cwx = fradio.GetCWX();
				if (cwx != null)
				{
					string s;
					// The stored macro is read at idx - 1, so idx is treated as one-based here; a
					// blank macro, or a radio that is missing or transmitting, produces a beep
					// instead.
					cwx.GetMacro(idx - 1, out s);
					if (!string.IsNullOrWhiteSpace(s))
						cwx.SendMacro(idx);
					else
						Console.Beep();

				}
			}
			else
				Console.Beep();
		}

		#endregion
		#endregion

		#region Band Selection Handlers
		/// <summary>
		/// Switching client closes any open band settings window, clears the TX band list and
		/// re-applies favorites mode. When a radio is present and not yet configured, it also saves
		/// the client station and radio serial to settings and empties WorkingFreqs under its lock.
		/// </summary>
		private void ClientComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.bandSettingsWindow != null)
			{
				this.bandSettingsWindow.Close();
				this.bandSettingsWindow = null;
			}
			txBandSettingsList.Clear();
			cleanTheClients();
			SetFavoritesMode();
			if (fradio != null && !isConfigured)
			{
				// An empty string is stored when no GUIClient is selected.
				var bgn = (clientComboBox.SelectedItem as GUIClient)?.Station ?? string.Empty;
				Properties.Settings.Default.LastClientBindName = bgn;
				Properties.Settings.Default.LastRadioName = fradio.Serial;

				// clear the favorites set
				lock (WorkingFreqsLock)
				{
					WorkingFreqs.Clear();
				}
			}

		}
		#endregion

		#region Bandstacks menu
		private void UpdateFavorites_Click(object sender, RoutedEventArgs e)
		{
			SharedModel.Instance.bandstacks.UpdateFavorites();
			favoritesUpdated = true;
		}
		#endregion

		#region Context Menu Callbacks

		private void BandSubmenu_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			var mi = sender as MenuItem;
			mi.Items.Clear();
			// Items are built only for rows bound to a BandFreqModeTime, one per TX band setting,
			// with the band id placed in CommandParameter for BandMenuItem_Click.
			if (mi.DataContext is not BandFreqModeTime bandFreqMode)
				return;
			if (fradio != null)
			{
				var tbs = from x in fradio.TxBandSettingsList
						  select new { x.BandName, x.BandId };
				foreach (var tbsi in tbs)
				{
					// make a new menu item
					var txBandMenuItem = new MenuItem
					{ Header = tbsi.BandName, CommandParameter = tbsi.BandId };
					txBandMenuItem.Click += BandMenuItem_Click;
					mi.Items.Add(txBandMenuItem);
				}
			}
		}

		private void BandMenuItem_Click(object sender, RoutedEventArgs e)
		{
			var cm = sender as MenuItem;

			var favorite = cm.DataContext as BandFreqModeTime;

			Slice selectedSlice = null;
			// select the correct slice
			lock (fradio.SliceList)
			{
				foreach (var slc in fradio.SliceList)
				{
					if (!slc.IsReady)
						continue;
					if (favorite.Index == slc.Index)
					{
						selectedSlice = slc;
						break;
					}
				}
			}
			// No ready slice has the favorite's index (closed or not ready yet): nothing to set.
			if (selectedSlice == null)
				return;

			cm.Items.Clear();
			// First throws if no TX band setting has this id.
			int tbsid = Convert.ToInt32(cm.CommandParameter);
			var q = from x in fradio.TxBandSettingsList
					where x.BandId == tbsid
					select x.BandName;
			var bn = q.First();
			string b = bn;
			// BC and COM map to "160" and MW6 maps to "6M". Numeric bands are trimmed and
			// upper-cased. Any other name is looked up as a transverter, so a match with Index 2
			// becomes "XVTR2". Exceptions from setting Band are swallowed.
			switch (b)
			{
				case "BC":
					selectedSlice.Panadapter.Band = "160";
					{ break; }
				case "COM":
					selectedSlice.Panadapter.Band = "160";
					{ break; }
				case "MW6":
					selectedSlice.Panadapter.Band = "6M";
					{ break; }
				case "160":
				case "80":
				case "60":
				case "40":
				case "30":
				case "20":
				case "17":
				case "15":
				case "12":
				case "10":
				case "6":
					try { selectedSlice.Panadapter.Band = bn.Trim().ToUpper(); }
					catch { }
					break;
				default:
					var xvtr = (from x in fradio.Xvtrs
								where x.Name == bn
								select x).FirstOrDefault();
					try
					{
						if (xvtr != null)
							selectedSlice.Panadapter.Band = string.Format("XVTR{0}", xvtr.Index);
					}
					catch
					{ }
					break;
			}
		}

		#endregion
	}
}
