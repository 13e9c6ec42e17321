/*
 * Backs an options window that copies persisted application settings into its controls and writes
 * them back. The constructor turns the six stored style strings into StyleConfig objects.
 * LoadStyles then fills most controls from Properties.Settings.Default, unpacking packed values
 * such as the pipe-separated MOX string, the FDX settings, the UDP and meter broadcast settings
 * and the telnet spot settings. SaveStyles checks the inputs, rebuilds those packed values from
 * the controls, saves and closes the window; an exception before Save stops the remaining steps
 * and shows its message while the window stays open. The other handlers filter or clamp typed
 * input, keep dependent controls enabled or locked, and reset styles to defaults.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Flex.Smoothlake.FlexLib;
using FRStack.STEPPIR;

namespace FRStack
{
    /// <summary>
    ///     Interaction logic for OptionsWindow.xaml
    /// </summary>
    public sealed partial class OptionsWindow : Window
    {
        /// <summary>
        /// Style objects shared by the constructor, LoadStyles, SaveStyles and the two reset
        /// handlers. The reset handlers replace these instances outright, so SaveStyles always
        /// writes to whichever object is current when it runs.
        /// </summary>
        public StyleConfig ButtonStyle;
        public StyleConfig ButtonDigStyle;
        public StyleConfig ButtonCwStyle;
        public StyleConfig ButtonDvStyle;
        public StyleConfig ButtonSsbStyle;
        public StyleConfig FavoriteStyle;

        /// <summary>
        /// Item list for RadioTuneModeCombo, assigned as its ItemsSource in the constructor.
        /// SaveStyles casts the combo's SelectedValue to int for RadioTuneModeDetect, and
        /// TuneModeChanged compares SelectedItem with entry 1 by reference. That reference check
        /// only holds while this same array stays the ItemsSource.
        /// </summary>
        private object[] cbTuneRepeat =
        {
            new IndexNamePair<int, string>(0, "Allow"),
            new IndexNamePair<int, string>(1, "Only allow one-repeat"),
            new IndexNamePair<int, string>(2, "Never repeat")
        };

        /// <summary>
        /// Reads the stored style strings before LoadStyles runs, so that LoadStyles can copy font
        /// sizes and colors from ready objects.
        /// </summary>
        public OptionsWindow()
        {
            // Must come first, because it creates the controls that the assignment to
            // RadioTuneModeCombo below relies on.
            InitializeComponent();

            ButtonStyle = StyleConfig.Lookup(Properties.Settings.Default.ButtonStyle);
            ButtonSsbStyle = StyleConfig.Lookup(Properties.Settings.Default.ButtonSsbStyle);
            ButtonCwStyle = StyleConfig.Lookup(Properties.Settings.Default.ButtonCwStyle);
            ButtonDvStyle = StyleConfig.Lookup(Properties.Settings.Default.ButtonDvStyle);
            ButtonDigStyle = StyleConfig.Lookup(Properties.Settings.Default.ButtonDigStyle);
            FavoriteStyle = StyleConfig.Lookup(Properties.Settings.Default.FavoriteStyle);

            RadioTuneModeCombo.ItemsSource = cbTuneRepeat;
        }

        /// <summary>
        /// A new array is built on every read. The entries are numbered 0 to 8 in the same order as
        /// their names.
        /// </summary>
        public BandInfo[] MainTabItems
        {
            get
            {
                return new[]
                {
                    new BandInfo
                    {
                        Name = "Diagnostic",
                        Index = 0
                    },
                    new BandInfo
                    {
                        Name = "Spots/Map/Logs",
                        Index = 1
                    },
                    new BandInfo
                    {
                        Name = "Band Data",
                        Index = 2
                    },
                    new BandInfo
                    {
                        Name = "HID Devices",
                        Index = 3
                    },
                    new BandInfo
                    {
                        Name = "FlexControl",
                        Index = 4
                    },
                    new BandInfo
                    {
                        Name = "Remote Device",
                        Index = 5
                    },
                    new BandInfo
                    {
                        Name = "Rotors",
                        Index = 6
                    },
                    new BandInfo
                    {
                        Name = "Contest Logger",
                        Index = 7
                    },
                    new BandInfo
                    {
                        Name = "DAX IQ",
                        Index = 8
                    }
                };
            }
        }

        // Return a list of the com ports currently on the system
        public string[] ComPorts
        {
            // "None" is always entry 0, ahead of the system port names. LoadStyles uses
            // ComPorts[0] as the no-port choice, and the saves turn "None" back into an empty
            // setting. Each read lists the ports present at that moment.
            get
            {
                var ports = new List<string>();
                ports.Add("None");
                ports.AddRange(SerialPort.GetPortNames());
                return ports.ToArray();
            }
        }

        public string[] ComPortPins
        {
            get
            {
                // connectSerialPort's line/polarity names (RTS_CTS_* the CTS input, the others
                // DSR). Entry 0 serves as the default pin in LoadStyles, and the save writes the
                // pin by its position in this list.
                var pins = new List<string>();
                pins.Add("RTS_CTS_High");
                pins.Add("RTS_CTS_Low");
                pins.Add("LowHigh");
                pins.Add("HighLow");
                return pins.ToArray();
            }
        }

        // Load the Styles based on the current config values
        private void LoadStyles(object sender, RoutedEventArgs e)
        {
            // The mode-specific styles only contribute back colors here, because SaveStyles copies
            // the font size and fore color of ButtonStyle into each of them.
            FontSizeBox.Text = ButtonStyle.FontSize.ToString();
            FavoriteFontSizeBox.Text = FavoriteStyle.FontSize.ToString();
            ButtonForeColorPicker.SelectedColor = ButtonStyle.ForeColor;
            ButtonBackColorPicker.SelectedColor = ButtonStyle.BackColor;
            ButtonSsbBackColorPicker.SelectedColor = ButtonSsbStyle.BackColor;
            ButtonDigBackColorPicker.SelectedColor = ButtonDigStyle.BackColor;
            ButtonCwBackColorPicker.SelectedColor = ButtonCwStyle.BackColor;
            ButtonDvBackColorPicker.SelectedColor = ButtonDvStyle.BackColor;
            FavoriteForeColorPicker.SelectedColor = FavoriteStyle.ForeColor;
            FavoriteBackColorPicker.SelectedColor = FavoriteStyle.BackColor;

            // load the pgxl options
            PgxlMaxPowerBox.Text = Properties.Settings.Default.PgxlRadioMaxPower.ToString();
            PgxlStandbyPowerBox.Text = Properties.Settings.Default.PgxlRadioStandbyPower.ToString();
            PgxlTuneStandbyCheck.IsChecked = Properties.Settings.Default.PgxlTuneStandby;
            PgxlModeRestoreCheck.IsChecked = Properties.Settings.Default.PgxlModeRestore;
            // The stored antenna value is used directly as a combo index, so it must stay in range
            // of the combo's items.
            PgxlAntennaCombo.SelectedIndex = Properties.Settings.Default.PGXLOnAntenna;

            // load the SPE options
            SpeTuneStandbyCheck.IsChecked = Properties.Settings.Default.SPETuneStandby;
            SpeModeRestoreCheck.IsChecked = Properties.Settings.Default.SPEModeRestore;
            SpeAntennaCombo.SelectedIndex = Properties.Settings.Default.SPEOnAntenna;
            SpeUseDtrCheck.IsChecked = Properties.Settings.Default.SPEUseDTR;
            SpeProtocolV1Check.IsChecked = Properties.Settings.Default.SPEProtocolV1;
            SpeAutoOpenCheck.IsChecked = Properties.Settings.Default.SPEAutoOpen;

            // An empty stored port is shown as "None", entry 0 of ComPorts. SaveStyles reverses
            // this by turning "None" back into an empty string.
            var spePort = Properties.Settings.Default.SPEComPort;
            if (string.IsNullOrEmpty(spePort))
            {
                spePort = "None";
            }

            SpeComPortCombo.SelectedValue = spePort;

            // Tunegenius Options
            RcatXaccTuneDisableCheck.IsChecked = Properties.Settings.Default.RCATXACCTuneDisable;
            RcatX1TuneDisableCheck.IsChecked = Properties.Settings.Default.RCATX1TuneDisable;
            RcatX2TuneDisableCheck.IsChecked = Properties.Settings.Default.RCATX2TuneDisable;
            RcatX3TuneDisableCheck.IsChecked = Properties.Settings.Default.RCATX3TuneDisable;
            // The stored integer is matched against the combo's values. SaveStyles later reads it
            // back with an int cast.
            RadioTuneModeCombo.SelectedValue = Properties.Settings.Default.RadioTuneModeDetect;

            // SPOT Options
            SpotMenuTimeBox.Text = Properties.Settings.Default.SpotMenuTime.ToString();
            SpotMemoryTimeBox.Text = Properties.Settings.Default.SpotMemoryTime.ToString();
            // Spot colors are stored as packed ARGB integers, which ConvertDecimalToColor unpacks
            // into Color values.
            SpotMenuColorPicker.SelectedColor = ConvertDecimalToColor(Properties.Settings.Default.SpotMenuColor);
            SpotMemoryColorPicker.SelectedColor = ConvertDecimalToColor(Properties.Settings.Default.SpotMemoryColor);
            SpotFavoriteColorPicker.SelectedColor = ConvertDecimalToColor(Properties.Settings.Default.SpotFavoriteColor);
            // ModeSetsDax is a two-bit mask: the 2 bit drives DaxBit2Check and the 1 bit drives
            // DaxBit1Check. For example, 3 checks both boxes, 2 checks only the first and 0 leaves
            // both clear.
            DaxBit2Check.IsChecked = (Properties.Settings.Default.ModeSetsDax & 2) != 0;
            DaxBit1Check.IsChecked = (Properties.Settings.Default.ModeSetsDax & 1) != 0;


            // function row customizations
            var funct = Properties.Settings.Default.CustomFunctions?.Split(',');
            if (funct != null && funct.Length == 2)
            {
                CustomFunction1Box.Text = funct[0];
                CustomFunction2Box.Text = funct[1];
            }

            // MOX DSR Options
            try
            {
                var useTx = false;
                var whichPin = ComPortPins[0];
                var moxStr = Properties.Settings.Default.MoxDsr;
                var delayStr = "0";
                // An empty setting selects "None" and keeps the Rx, first-pin and zero-delay
                // defaults above.
                if (string.IsNullOrEmpty(moxStr))
                {
                    moxStr = ComPorts[0];
                }
                else
                {
                    // The stored value is connectSerialPort's port|mode|polarity|delay. Missing
                    // trailing fields keep the defaults set above, so a value holding only a port
                    // name loads as Set Rx, pin ComPortPins[0], delay "0".
                    var items = moxStr.Split('|');
                    if (items.Length >= 2)
                    {
                        // Only an exact match with the string that SaveStyles writes for
                        // third-combo index 0 counts as Tx. "Set Rx" or any other text leaves
                        // useTx false.
                        if (items[1] == StringTable.GetString(-648317772))
                        {
                            useTx = true;
                        }
                    }

                    if (items.Length >= 3)
                    {
                        whichPin = items[2];
                    }

                    // The delay is only taken when there are exactly four fields. With five or
                    // more fields the delay stays "0".
                    if (items.Length == 4)
                    {
                        delayStr = items[3];
                    }

                    moxStr = items[0];
                }

                MoxDsrCombo.SelectedValue = moxStr;
                MoxDsrSecondCombo.SelectedValue = whichPin;

                // Index 0 is the Tx choice and index 1 is Rx, the same order SaveStyles uses when
                // writing the mode field.
                MoxDsrThirdCombo.SelectedIndex = useTx ? 0 : 1;
                MoxDsrTextBox.Text = delayStr;
            }
            catch
            {
                // When any MOX step throws, only the port combo is reset to "None". The pin, mode
                // and delay controls keep whatever was assigned before the failure.
                MoxDsrCombo.SelectedValue = ComPorts[0];
            }

            //scan bank settings
            ScanBankQuickSaveCombo.SelectedIndex = Properties.Settings.Default.ScanBankQuickSave;

            // SteppIR configuration
            var steppConfig = SteppIR.ParseConfig();
            // A null result falls back to the fixed defaults in the else branch. The getters feed
            // controls in the same pairing that SaveStyles uses for its setters (handshake to
            // SteppIrDataBitsCombo, data bits to SteppIrExtraCombo), so a change here must be
            // matched there.
            if (steppConfig != null)
            {
                SteppIrBaudCombo.SelectedValue = steppConfig.getBaudRate().ToString();
                SteppIrStopBitsCombo.SelectedValue = steppConfig.getStopBits().ToString();
                SteppIrParityCombo.SelectedValue = steppConfig.getParity().ToString();
                SteppIrPortCombo.SelectedValue = steppConfig.getPortName();
                SteppIrDataBitsCombo.SelectedIndex = steppConfig.getHandshake();
                SteppIrTxCheck.IsChecked = steppConfig.getUseDTROnOpen();
                SteppIrFlagCheck.IsChecked = steppConfig.getUseRTS();
                SteppIrExtraCombo.SelectedIndex = steppConfig.getDataBits();
                SteppIrExtraCombo2.SelectedIndex = steppConfig.getDelayBetweenCommands();
            }
            else
            {
                // No port is selected in this branch. SaveStyles requires
                // SteppIrPortCombo.SelectedIndex >= 0, so it writes an empty SteppIRComPort until
                // the user picks a port.
                SteppIrBaudCombo.SelectedValue = "9600";
                SteppIrStopBitsCombo.SelectedValue = "One";
                SteppIrParityCombo.SelectedValue = "None";
                SteppIrDataBitsCombo.SelectedIndex = 0;
                SteppIrTxCheck.IsChecked = false;
                SteppIrFlagCheck.IsChecked = true;
                SteppIrExtraCombo.SelectedIndex = 0;
                SteppIrExtraCombo2.SelectedIndex = 0;
            }

            // FDX protection setup
            var fdx = FullDuplexSettings.Parse(Properties.Settings.Default.FDXProtect);
            // Maps the stored Enabled name to a combo index. Any name not listed, including
            // "Selective" as written by SaveStyles, lands on index 1. The same index table appears
            // in reverse in SaveStyles and case by case in OnFdxModeSelectionChanged, so all three
            // must change together.
            FdxModeCombo.SelectedIndex =
                fdx.Enabled == "Always On" ? 0 :
                fdx.Enabled == "Always Off" ? 6 :
                fdx.Enabled == "SteppIR" ? 4 :
                fdx.Enabled == "TGXL" ? 3 :
                fdx.Enabled == "PGXL" ? 2 :
                fdx.Enabled == "On During Tx" ? 5 : 1;
            FdxAnt1Check.IsChecked = fdx.Ant1;
            FdxAnt2Check.IsChecked = fdx.Ant2;
            FdxRxACheck.IsChecked = fdx.RxA;
            FdxRxBCheck.IsChecked = fdx.RxB;
            FdxWideCheck.IsChecked = fdx.Wide;

            // UDP Sending Configuration
            var udp = UdpConfig.FromJson(Properties.Settings.Default.UDPSettings);
            // Four fixed slots are read by index 0 to 3. Addresses and ports are shown as text,
            // and each filter is selected as an item.
            UdpEnabled1Check.IsChecked = udp.UdpEnabled[0];
            UdpAddress1Box.Text = udp.UdpAddress[0].ToString();
            UdpPort1Box.Text = udp.UdpPort[0].ToString();
            UdpTarget1Combo.SelectedItem = udp.UdpFilter[0];
            UdpEnabled2Check.IsChecked = udp.UdpEnabled[1];
            UdpAddress2Box.Text = udp.UdpAddress[1].ToString();
            UdpPort2Box.Text = udp.UdpPort[1].ToString();
            UdpTarget2Combo.SelectedItem = udp.UdpFilter[1];
            UdpEnabled3Check.IsChecked = udp.UdpEnabled[2];
            UdpAddress3Box.Text = udp.UdpAddress[2].ToString();
            UdpPort3Box.Text = udp.UdpPort[2].ToString();
            UdpTarget3Combo.SelectedItem = udp.UdpFilter[2];
            UdpEnabled4Check.IsChecked = udp.UdpEnabled[3];
            UdpAddress4Box.Text = udp.UdpAddress[3].ToString();
            UdpPort4Box.Text = udp.UdpPort[3].ToString();
            UdpTarget4Combo.SelectedItem = udp.UdpFilter[3];
            UdpLogCheck.IsChecked = udp.TxSliceMarker;
            // The cast to int drops any fractional part of the resend delay before it is shown.
            UdpCountBox.Text = ((int)udp.UdpDelayResendSeconds).ToString();

            // UDP Meter Sending Configuration
            var meter = BroadcastSettings.getInstance(Properties.Settings.Default.UDPMeterSettings);
            // Only slot 0 of each meter array is used, which matches the one-element arrays that
            // SaveStyles builds.
            MeterEnabledCheck.IsChecked = meter.enabledMeter[0];
            MeterAddressBox.Text = meter.networkAddress[0].ToString();
            MeterPortBox.Text = meter.networkPort[0].ToString();
            MeterLogCheck.IsChecked = meter.pollDirection;

            // service configurations
            var telnet = SpotsTelnetConfig.LoadSettings(Properties.Settings.Default.SpotsTelnetSettings);
            TelnetCallsignBox.Text = telnet.callsign;
            TelnetEnabledCheck.IsChecked = telnet.applyModes;
            SpotsCheck.IsChecked = telnet.excludeDigital;
            SpotsLockCheck.IsChecked = telnet.excludeSpecial;
            TelnetInitStringBox.Text = telnet.initString;
            // spotLimit is used directly as the mode combo's index.
            TelnetModeCombo.SelectedIndex = telnet.spotLimit;
            // The mode combo is only editable while the telnet-enabled box (applyModes) is checked.
            // OnbtnAutoFormatClick keeps the two in step after load.
            if (!telnet.applyModes)
            {
                TelnetModeCombo.IsEnabled = false;
            }

            TelnetUrl1EnabledCheck.IsChecked = telnet.enabled[0];
            TelnetUrl1Box.Text = telnet.urls[0];
            // An SSID of 0 or below shows as an empty box. SaveStyles stores an empty box as 0, so
            // the value round-trips.
            TelnetSsid1Box.Text = telnet.ssids[0] > 0 ? telnet.ssids[0].ToString() : string.Empty;
            TelnetUrl2EnabledCheck.IsChecked = telnet.enabled[1];
            TelnetUrl2Box.Text = telnet.urls[1];
            TelnetSsid2Box.Text = telnet.ssids[1] > 0 ? telnet.ssids[1].ToString() : string.Empty;
            TelnetUrl3EnabledCheck.IsChecked = telnet.enabled[2];
            TelnetUrl3Box.Text = telnet.urls[2];
            TelnetSsid3Box.Text = telnet.ssids[2] > 0 ? telnet.ssids[2].ToString() : string.Empty;
            TelnetUrl4EnabledCheck.IsChecked = telnet.enabled[3];
            TelnetUrl4Box.Text = telnet.urls[3];
            TelnetSsid4Box.Text = telnet.ssids[3] > 0 ? telnet.ssids[3].ToString() : string.Empty;
            SpotPruneMinBox.Text = telnet.pruneMin.ToString();
            SpotLifeBox.Text = telnet.spotLife.ToString();

            // lock or unlock the spots check box
            if (telnet.excludeSpecial)
            {
                OnbtnAutoFormatChecked(this, new RoutedEventArgs());
            }
            else
            {
                OnbtnAutoFormatUnchecked(this, new RoutedEventArgs());
            }
        }

        // Save the Styles to the config file
        private void SaveStyles(object sender, RoutedEventArgs e)
        {
            try
            {
                // int.Parse throws on empty or non-numeric text. Nothing has been assigned to the
                // settings yet at this point, and the catch shows the message.
                var maxBandFreq = int.Parse(MaxBandFreqBox.Text);
                var maxBandMemory = int.Parse(MaxBandMemoryBox.Text);

                // Range failures throw ApplicationException so their text appears in the same
                // warning dialog. For example, 3 or 11 is rejected, while 4 and 10 pass.
                if ((maxBandFreq < 4) || (maxBandFreq > 10))
                {
                    throw new ApplicationException("Buttons can only be between 4 and 10 pixels in height");
                }

                if ((maxBandMemory < 4) || (maxBandMemory > 50))
                {
                    throw new ApplicationException("Favorites can only be between 4 and 50 pixels in height");
                }

                var toolTipMs = int.Parse(ToolTipMsBox.Text);
                if ((toolTipMs < 0) || (toolTipMs > 30000))
                {
                    throw new ApplicationException("Tooltip time can only be between 0 and 30,000 milliseconds");
                }

                // Convert.ToInt32 throws on text that is not a number. Casting a picker's nullable
                // SelectedColor to Color throws when the picker has no color, which aborts the
                // save.
                ButtonStyle.FontSize = Convert.ToInt32(FontSizeBox.Text);
                ButtonStyle.ForeColor = (Color) ButtonForeColorPicker.SelectedColor;
                ButtonStyle.BackColor = (Color) ButtonBackColorPicker.SelectedColor;

                // The SSB, CW, DV and DIG styles share the font size and fore color of
                // ButtonStyle. Only their back colors are chosen separately.
                ButtonSsbStyle.FontSize = ButtonStyle.FontSize;
                ButtonSsbStyle.ForeColor = ButtonStyle.ForeColor;
                ButtonSsbStyle.BackColor = (Color) ButtonSsbBackColorPicker.SelectedColor;

                ButtonCwStyle.FontSize = ButtonStyle.FontSize;
                ButtonCwStyle.ForeColor = ButtonStyle.ForeColor;
                ButtonCwStyle.BackColor = (Color) ButtonCwBackColorPicker.SelectedColor;

                ButtonDvStyle.FontSize = ButtonStyle.FontSize;
                ButtonDvStyle.ForeColor = ButtonStyle.ForeColor;
                ButtonDvStyle.BackColor = (Color) ButtonDvBackColorPicker.SelectedColor;

                ButtonDigStyle.FontSize = ButtonStyle.FontSize;
                ButtonDigStyle.ForeColor = ButtonStyle.ForeColor;
                ButtonDigStyle.BackColor = (Color) ButtonDigBackColorPicker.SelectedColor;

                FavoriteStyle.FontSize = Convert.ToInt32(FavoriteFontSizeBox.Text);
                FavoriteStyle.ForeColor = (Color) FavoriteForeColorPicker.SelectedColor;
                FavoriteStyle.BackColor = (Color) FavoriteBackColorPicker.SelectedColor;

                // Each style is stored in its ToString form, which StyleConfig.Lookup reads back
                // in the constructor.
                Properties.Settings.Default.ButtonStyle = ButtonStyle.ToString();
                Properties.Settings.Default.FavoriteStyle = FavoriteStyle.ToString();
                Properties.Settings.Default.ButtonSsbStyle = ButtonSsbStyle.ToString();
                Properties.Settings.Default.ButtonCwStyle = ButtonCwStyle.ToString();
                Properties.Settings.Default.ButtonDvStyle = ButtonDvStyle.ToString();
                Properties.Settings.Default.ButtonDigStyle = ButtonDigStyle.ToString();

                Properties.Settings.Default.MaxBandFreq = maxBandFreq;
                Properties.Settings.Default.MaxBandMemory = maxBandMemory;
                Properties.Settings.Default.ToolTipMS = toolTipMs;

                // get the Mox DSR setup
                var dsrStr = MoxDsrCombo.SelectedValue as string;
                if (dsrStr == "None")
                {
                    dsrStr = null;
                }
                else
                {
                    if (MoxDsrThirdCombo.SelectedIndex == 0)
                    {
                        dsrStr += "|" + StringTable.GetString(-648317772);
                    }
                    else
                    {
                        dsrStr += "|Set Rx";
                    }

                    // The pin is written as its ComPortPins name, found by its position, and any
                    // other index falls to the default case.
                    switch (MoxDsrSecondCombo.SelectedIndex)
                    {
                        case 3:
                            dsrStr += "|HighLow";
                            break;
                        case 2:
                            dsrStr += "|LowHigh";
                            break;
                        case 1:
                            dsrStr += "|RTS_CTS_Low";
                            break;
                        default:
                            dsrStr += "|RTS_CTS_High";
                            break;
                    }


                    // An empty delay box writes "0", so the saved value still has its fourth field
                    // for LoadStyles.
                    if (MoxDsrTextBox.Text.Length > 0)
                    {
                        dsrStr = dsrStr + "|" + MoxDsrTextBox.Text;
                    }
                    else
                    {
                        dsrStr += "|0";
                    }
                }

                // The null from the "None" case is stored as an empty string, which LoadStyles
                // shows as "None".
                Properties.Settings.Default.MoxDsr = string.IsNullOrEmpty(dsrStr) ? string.Empty : dsrStr;

                // Convert.ToInt32 of a null SelectedValue gives 0.
                Properties.Settings.Default.MainTabIndex = Convert.ToInt32(MainTabIndexCombo.SelectedValue);
                Properties.Settings.Default.ScanBankQuickSave = ScanBankQuickSaveCombo.SelectedIndex;

                // PGXL support Options
                var pgxlpower = int.Parse(PgxlMaxPowerBox.Text);
                if (pgxlpower > 100)
                {
                    pgxlpower = 100;
                }

                if (pgxlpower < 0)
                {
                    pgxlpower = 0;
                }

                Properties.Settings.Default.PgxlRadioMaxPower = pgxlpower;

                pgxlpower = int.Parse(PgxlStandbyPowerBox.Text);
                if (pgxlpower > 100)
                {
                    pgxlpower = 100;
                }

                if (pgxlpower < 0)
                {
                    pgxlpower = 0;
                }

                Properties.Settings.Default.PgxlRadioStandbyPower = pgxlpower;
                Properties.Settings.Default.PgxlTuneStandby = PgxlTuneStandbyCheck.IsChecked.GetValueOrDefault();
                Properties.Settings.Default.PgxlModeRestore = PgxlModeRestoreCheck.IsChecked.GetValueOrDefault();
                Properties.Settings.Default.PGXLOnAntenna = PgxlAntennaCombo.SelectedIndex;

                // SPE Support Options
                Properties.Settings.Default.SPETuneStandby = SpeTuneStandbyCheck.IsChecked.GetValueOrDefault();
                Properties.Settings.Default.SPEModeRestore = SpeModeRestoreCheck.IsChecked.GetValueOrDefault();
                Properties.Settings.Default.SPEOnAntenna = SpeAntennaCombo.SelectedIndex;
                Properties.Settings.Default.SPEUseDTR = SpeUseDtrCheck.IsChecked.GetValueOrDefault();
                Properties.Settings.Default.SPEProtocolV1 = SpeProtocolV1Check.IsChecked.GetValueOrDefault();
                Properties.Settings.Default.SPEAutoOpen = SpeAutoOpenCheck.IsChecked.GetValueOrDefault();

                // "None", or no string selection (which 'as' turns into null), is stored as an
                // empty setting. LoadStyles shows that empty setting as "None".
                var spestr = SpeComPortCombo.SelectedValue as string;
                if (spestr == "None")
                {
                    spestr = null;
                }

                Properties.Settings.Default.SPEComPort = string.IsNullOrEmpty(spestr) ? string.Empty : spestr;

                // TuneGenius Options
                Properties.Settings.Default.RCATXACCTuneDisable =
                    RcatXaccTuneDisableCheck.IsChecked.GetValueOrDefault();
                Properties.Settings.Default.RCATX1TuneDisable = RcatX1TuneDisableCheck.IsChecked.GetValueOrDefault();
                Properties.Settings.Default.RCATX2TuneDisable = RcatX2TuneDisableCheck.IsChecked.GetValueOrDefault();
                Properties.Settings.Default.RCATX3TuneDisable = RcatX3TuneDisableCheck.IsChecked.GetValueOrDefault();

                // The unboxing cast throws if the combo has no selection, and the catch then shows
                // the error instead of saving.
                Properties.Settings.Default.RadioTuneModeDetect = (int) RadioTuneModeCombo.SelectedValue;

                // SPOT options
                Properties.Settings.Default.SpotMenuColor =
                    ConvertColorToDecimal(SpotMenuColorPicker.SelectedColor.Value);
                Properties.Settings.Default.SpotMemoryColor =
                    ConvertColorToDecimal(SpotMemoryColorPicker.SelectedColor.Value);
                Properties.Settings.Default.SpotFavoriteColor =
                    ConvertColorToDecimal(SpotFavoriteColorPicker.SelectedColor.Value);

                // ConvertTimeout clamps both times into its allowed range, falling back to its
                // default when the text is not a number.
                Properties.Settings.Default.SpotMenuTime = ConvertTimeout(SpotMenuTimeBox.Text);
                Properties.Settings.Default.SpotMemoryTime = ConvertTimeout(SpotMemoryTimeBox.Text);

                SteppIR.SteppIrConfig steppOptions;

                // A config is built only when all five of these combos have a selection; otherwise
                // the SteppIRComPort setting is cleared. SteppIrDataBitsCombo and
                // SteppIrExtraCombo2 are not part of this check.
                if (SteppIrPortCombo.SelectedIndex >= 0 && SteppIrStopBitsCombo.SelectedIndex >= 0
                                                        && SteppIrParityCombo.SelectedIndex >= 0
                                                        && SteppIrBaudCombo.SelectedIndex >= 0
                                                        && SteppIrExtraCombo.SelectedIndex >= 0)
                {
                    steppOptions = new SteppIR.SteppIrConfig();
                    steppOptions.setBaudRate(int.Parse(SteppIrBaudCombo.SelectedValue as string));
                    // Enum.Parse ignores case and accepts the enum names that LoadStyles puts into
                    // these combos, such as "One" and "None".
                    steppOptions.setStopBits((StopBits) Enum.Parse(typeof(StopBits), SteppIrStopBitsCombo.SelectedValue as string, true));
                    steppOptions.setParity((Parity) Enum.Parse(typeof(Parity), SteppIrParityCombo.SelectedValue as string, true));
                    steppOptions.setPortName(SteppIrPortCombo.SelectedValue as string);
                    steppOptions.setHandshake(SteppIrDataBitsCombo.SelectedIndex);
                    steppOptions.setUseRTS(SteppIrFlagCheck.IsChecked.GetValueOrDefault());
                    steppOptions.setUseDTROnOpen(SteppIrTxCheck.IsChecked.GetValueOrDefault());
                    steppOptions.setDataBits(SteppIrExtraCombo.SelectedIndex);
                    steppOptions.setDelayBetweenCommands(SteppIrExtraCombo2.SelectedIndex);
                    Properties.Settings.Default.SteppIRComPort = SteppIR.MakeConfig(steppOptions);
                }
                else
                {
                    Properties.Settings.Default.SteppIRComPort = string.Empty;
                }

                // serialize the fdx decsion list
                var selectedMode = FdxModeCombo.SelectedIndex;
                var fdx = new FullDuplexSettings();
                fdx.Enabled = selectedMode == 1
                    ? "Selective"
                    : selectedMode == 6
                        ? "Always Off"
                        : selectedMode == 4 ? "SteppIR" : selectedMode == 3 ? "TGXL" : selectedMode == 2 ? "PGXL" : selectedMode == 5 ? "On During Tx" : "Always On";
                fdx.Ant1 = FdxAnt1Check.IsChecked.GetValueOrDefault();
                fdx.Ant2 = FdxAnt2Check.IsChecked.GetValueOrDefault();
                fdx.RxA = FdxRxACheck.IsChecked.GetValueOrDefault();
                fdx.RxB = FdxRxBCheck.IsChecked.GetValueOrDefault();
                fdx.Wide = FdxWideCheck.IsChecked.GetValueOrDefault();

                Properties.Settings.Default.FDXProtect = fdx.ToSettingString();

                // make a UdpConfig instance and serialize it to a property
                var udp = new UdpConfig();
                udp.UdpEnabled = new[]
                {
                    UdpEnabled1Check.IsChecked.GetValueOrDefault(),
                    UdpEnabled2Check.IsChecked.GetValueOrDefault(),
                    UdpEnabled3Check.IsChecked.GetValueOrDefault(),
                    UdpEnabled4Check.IsChecked.GetValueOrDefault()
                };
                // An empty box becomes the loopback address. IPAddress.Parse throws
                // FormatException on malformed text, and that aborts the whole save.
                udp.UdpAddress = new[]
                {
                    string.IsNullOrEmpty(UdpAddress1Box.Text)
                        ? IPAddress.Loopback
                        : IPAddress.Parse(UdpAddress1Box.Text),
                    string.IsNullOrEmpty(UdpAddress2Box.Text)
                        ? IPAddress.Loopback
                        : IPAddress.Parse(UdpAddress2Box.Text),
                    string.IsNullOrEmpty(UdpAddress3Box.Text)
                        ? IPAddress.Loopback
                        : IPAddress.Parse(UdpAddress3Box.Text),
                    string.IsNullOrEmpty(UdpAddress4Box.Text)
                        ? IPAddress.Loopback
                        : IPAddress.Parse(UdpAddress4Box.Text)
                };
                // An empty port box saves as 0. Other text goes through int.Parse and throws if it
                // is not a number.
                udp.UdpPort = new[]
                {
                    string.IsNullOrEmpty(UdpPort1Box.Text) ? 0 : int.Parse(UdpPort1Box.Text),
                    string.IsNullOrEmpty(UdpPort2Box.Text) ? 0 : int.Parse(UdpPort2Box.Text),
                    string.IsNullOrEmpty(UdpPort3Box.Text) ? 0 : int.Parse(UdpPort3Box.Text),
                    string.IsNullOrEmpty(UdpPort4Box.Text) ? 0 : int.Parse(UdpPort4Box.Text)
                };
                udp.UdpFilter = new[]
                {
                    UdpTarget1Combo.SelectedItem as string,
                    UdpTarget2Combo.SelectedItem as string,
                    UdpTarget3Combo.SelectedItem as string,
                    UdpTarget4Combo.SelectedItem as string
                };
                udp.TxSliceMarker = UdpLogCheck.IsChecked.GetValueOrDefault();
                // Unlike the port boxes, this box is parsed without an empty check, so empty text
                // throws here.
                udp.UdpDelayResendSeconds = int.Parse(UdpCountBox.Text);
                Properties.Settings.Default.UDPSettings = udp.ToString();

                // Single-slot arrays are built here, matching LoadStyles, which reads index 0
                // only.
                var meterBroadcast = new BroadcastSettings();

                meterBroadcast.enabledMeter = new[]
                {
                    MeterEnabledCheck.IsChecked.GetValueOrDefault()
                };
                meterBroadcast.networkAddress = new[]
                {
                    string.IsNullOrEmpty(MeterAddressBox.Text)
                        ? IPAddress.Loopback
                        : IPAddress.Parse(MeterAddressBox.Text)
                };
                meterBroadcast.networkPort = new[]
                {
                    string.IsNullOrEmpty(MeterPortBox.Text) ? 0 : int.Parse(MeterPortBox.Text)
                };

                meterBroadcast.pollDirection =
                    MeterLogCheck.IsChecked.GetValueOrDefault();
                Properties.Settings.Default.UDPMeterSettings = meterBroadcast.ToString();

                // several options
                Properties.Settings.Default.ModeSetsDax = (DaxBit2Check.IsChecked.GetValueOrDefault() ? 2 : 0) + (DaxBit1Check.IsChecked.GetValueOrDefault() ? 1 : 0);

                // Joins the two texts with a comma. LoadStyles only restores them when the split
                // gives exactly two parts.
                Properties.Settings.Default.CustomFunctions = CustomFunction1Box.Text + "," + CustomFunction2Box.Text;

                // spot and telnet options
                var opt = new SpotsTelnetConfig
                {
                    callsign = TelnetCallsignBox.Text,
                    applyModes = TelnetEnabledCheck.IsChecked.GetValueOrDefault(),
                    excludeDigital = SpotsCheck.IsChecked.GetValueOrDefault(),
                    excludeSpecial = SpotsLockCheck.IsChecked.GetValueOrDefault(),
                    spotLimit = TelnetModeCombo.SelectedIndex,
                    initString = TelnetInitStringBox.Text,
                    backcolor = "#B3D9ECFF",
                    enabled = new[]
                    {
                        TelnetUrl1EnabledCheck.IsChecked.GetValueOrDefault(),
                        TelnetUrl2EnabledCheck.IsChecked.GetValueOrDefault(),
                        TelnetUrl3EnabledCheck.IsChecked.GetValueOrDefault(),
                        TelnetUrl4EnabledCheck.IsChecked.GetValueOrDefault()
                    },
                    urls = new[]
                    {
                        string.IsNullOrEmpty(TelnetUrl1Box.Text) ? string.Empty : TelnetUrl1Box.Text,
                        string.IsNullOrEmpty(TelnetUrl2Box.Text) ? string.Empty : TelnetUrl2Box.Text,
                        string.IsNullOrEmpty(TelnetUrl3Box.Text) ? string.Empty : TelnetUrl3Box.Text,
                        string.IsNullOrEmpty(TelnetUrl4Box.Text) ? string.Empty : TelnetUrl4Box.Text
                    },
                    ssids = new int[4]
                };

                // SSID boxes are parsed only when they are not empty, and the slots keep 0 from
                // new int[4] otherwise. LoadStyles shows 0 as an empty box.
                if (!string.IsNullOrEmpty(TelnetSsid1Box.Text))
                {
                    int.TryParse(TelnetSsid1Box.Text, out opt.ssids[0]);
                }

                if (!string.IsNullOrEmpty(TelnetSsid2Box.Text))
                {
                    int.TryParse(TelnetSsid2Box.Text, out opt.ssids[1]);
                }

                if (!string.IsNullOrEmpty(TelnetSsid3Box.Text))
                {
                    int.TryParse(TelnetSsid3Box.Text, out opt.ssids[2]);
                }

                if (!string.IsNullOrEmpty(TelnetSsid4Box.Text))
                {
                    int.TryParse(TelnetSsid4Box.Text, out opt.ssids[3]);
                }

                // The prune and life values are parsed with TryParse, so text that is not a number
                // does not abort the save.
                var parsed = 30;
                int.TryParse(SpotPruneMinBox.Text, out parsed);
                opt.pruneMin = parsed;
                parsed = 30;
                int.TryParse(SpotLifeBox.Text, out parsed);
                opt.spotLife = parsed;
                Properties.Settings.Default.SpotsTelnetSettings = opt.ToString();

                // final
                Properties.Settings.Default.Save();
                Close();
            }
            catch (Exception ex)
            {
                // Any exception from parsing, range checks or casts above lands here. Its message
                // is shown as a warning, and the window stays open so the user can correct the
                // input.
                var mb = new MessageDialog();
                mb.Show(ex.Message, "Invalid Options", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        // covert the text to a time in a safe range
        private int ConvertTimeout(string text)
        {
            // 60 is returned when Convert.ToInt32 throws on text that is not a number or is out of
            // range. A number is clamped to 5..86400; for example, "2" gives 5, "100000" gives
            // 86400, and null text converts to 0 and gives 5.
            var rtn = 60;
            try
            {
                rtn = Convert.ToInt32(text);
                if (rtn < 5)
                {
                    rtn = 5;
                }

                if (rtn > 86400)
                {
                    rtn = 86400;
                }
            }
            catch
            {
            }

            return rtn;
        }

        // pack an ARGB color into an int
        private uint ConvertColorToDecimal(Color? color)
        {
            // A missing color packs to uint.MaxValue, which has every bit set and unpacks as
            // opaque white.
            if (!color.HasValue)
            {
                return uint.MaxValue;
            }

            // Each channel takes its own byte, with alpha highest. For example, A=255, R=16, G=32,
            // B=48 gives 0xFF102030. The int sum is negative when alpha is above 127, and the
            // unchecked cast to uint keeps the same bit pattern.
            return (uint) ((color.Value.A << 24) + (color.Value.R << 16) + (color.Value.G << 8) + color.Value.B);
        }

        // reverse that packing
        private Color ConvertDecimalToColor(uint argb)
        {
            // Each shift brings one channel into the low byte and the byte cast drops the higher
            // bits. This undoes ConvertColorToDecimal, so 0xFF102030 returns A=255, R=16, G=32,
            // B=48.
            return Color.FromArgb((byte) (argb >> 24), (byte) (argb >> 16), (byte) (argb >> 8), (byte) argb);
        }

        private void OnbtnFontUpSpin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            // The spinner's Content must be a TextBox, or this cast throws.
            var spinner = (Xceed.Wpf.Toolkit.ButtonSpinner) sender;
            var txtBox = (TextBox) spinner.Content;
            // An empty box counts as 0, so one increase from empty clamps up to 8. Text that is
            // not a number makes Convert.ToInt32 throw.
            var value = string.IsNullOrEmpty(txtBox.Text) ? 0 : Convert.ToInt32(txtBox.Text);

            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
            {
                value++;
            }
            else
            {
                value--;
            }

            // Keeps the font size between 8 and 20; for example, a decrease from 8 stays at 8.
            if (value < 8)
            {
                value = 8;
            }
            else if (value > 20)
            {
                value = 20;
            }

            txtBox.Text = value.ToString();
        }

        private void OnbtnRestoreToDefaultClick(object sender, RoutedEventArgs e)
        {
            // Create buttonStyles and display the preview button
            ButtonStyle = new StyleConfig();
            ButtonSsbStyle = new StyleConfig();
            ButtonCwStyle = new StyleConfig();
            ButtonDigStyle = new StyleConfig();
            ButtonDvStyle = new StyleConfig();
            FontSizeBox.Text = ButtonStyle.FontSize.ToString();
            ButtonForeColorPicker.SelectedColor = ButtonStyle.ForeColor;
            ButtonBackColorPicker.SelectedColor = ButtonStyle.BackColor;
            ButtonSsbBackColorPicker.SelectedColor = ButtonSsbStyle.BackColor;
            ButtonCwBackColorPicker.SelectedColor = ButtonCwStyle.BackColor;
            ButtonDigBackColorPicker.SelectedColor = ButtonDigStyle.BackColor;
            ButtonDvBackColorPicker.SelectedColor = ButtonDvStyle.BackColor;
        }

        private void OnFavoriteDefaultsClick(object sender, RoutedEventArgs e)
        {
            // Starts from StyleConfig's default font size but overrides the colors with yellow
            // text on a black background.
            FavoriteStyle = new StyleConfig();
            FavoriteStyle.ForeColor = Color.FromRgb(255, 255, 0);
            FavoriteStyle.BackColor = Color.FromRgb(0, 0, 0);
            FavoriteFontSizeBox.Text = FavoriteStyle.FontSize.ToString();
            FavoriteForeColorPicker.SelectedColor = FavoriteStyle.ForeColor;
            FavoriteBackColorPicker.SelectedColor = FavoriteStyle.BackColor;
        }

        private void OnbtnTxtFontSize_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled cancels the input when it contains any non-digit. For example, "7"
            // passes, while "7a" is blocked as a whole.
            e.Handled = new Regex(@"[^0-9]+").IsMatch(e.Text);
        }

        /// <summary>
        /// Keeps the RxA and RxB checks consistent with the selected FDX mode index. Index 3 clears
        /// and locks RxA, index 4 clears and locks RxB, and the other listed indexes unlock both. A
        /// box that gets unlocked is also set checked, so leaving mode 3 brings RxA back checked
        /// rather than to its earlier state. Indexes not listed, such as -1, change nothing.
        /// </summary>
        private void OnFdxModeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (FdxModeCombo.SelectedIndex)
            {
                case 0:
                case 1:
                case 2:
                case 5:
                case 6:
                    if (!FdxRxACheck.IsEnabled)
                    {
                        FdxRxACheck.IsChecked = true;
                        FdxRxACheck.IsEnabled = true;
                    }

                    if (!FdxRxBCheck.IsEnabled)
                    {
                        FdxRxBCheck.IsChecked = true;
                        FdxRxBCheck.IsEnabled = true;
                    }

                    break;
                case 3:
                    FdxRxACheck.IsChecked = false;
                    FdxRxACheck.IsEnabled = false;
                    if (!FdxRxBCheck.IsEnabled)
                    {
                        FdxRxBCheck.IsChecked = true;
                        FdxRxBCheck.IsEnabled = true;
                    }

                    break;
                case 4:
                    FdxRxBCheck.IsChecked = false;
                    FdxRxBCheck.IsEnabled = false;
                    if (!FdxRxACheck.IsEnabled)
                    {
                        FdxRxACheck.IsChecked = true;
                        FdxRxACheck.IsEnabled = true;
                    }

                    break;
            }
        }

        private void OnbtnAutoFormatClick(object sender, RoutedEventArgs e)
        {
            // An unchecked or indeterminate telnet box gives false, which disables the mode combo.
            TelnetModeCombo.IsEnabled = TelnetEnabledCheck.IsChecked.GetValueOrDefault();
        }

        /// <summary>
        /// Opens a fixed web page with the platform's usual launcher. On an unmatched platform
        /// nothing happens, and launch failures are only written to debug output.
        /// </summary>
        private void OnExternalLink(object sender, RoutedEventArgs e)
        {
            try
            {
                const string url = "https://www.hamqth.com/spot_sources.php";

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    Process.Start(new ProcessStartInfo(url) {UseShellExecute = true});
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    Process.Start("xdg-open", url);
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    Process.Start("open", url);
                }
            }
            catch (Exception xe)
            {
                Debug.WriteLine(xe.Message);
            }
        }

        private void OnbtnAutoFormatChecked(object sender, RoutedEventArgs e)
        {
            // Only an explicit false is changed, so an indeterminate (null) state is left as it
            // is. The box is locked either way.
            if (SpotsCheck.IsChecked == false)
            {
                SpotsCheck.IsChecked = true;
            }

            SpotsCheck.IsEnabled = false;
        }

        private void OnbtnAutoFormatUnchecked(object sender, RoutedEventArgs e)
        {
            // Unlocks SpotsCheck but keeps its checked state as it is.
            SpotsCheck.IsEnabled = true;
        }

        /// <summary>
        /// Lets through only Backspace, Tab, back-tab and the top-row digit keys. Every other key,
        /// including numeric keypad digits, arrow keys and Delete, is marked handled and dropped.
        /// </summary>
        private void HandleKeyEvent(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Back) || (e.Key == Key.Tab) || (e.Key == Key.OemBackTab) ||
                (e.Key >= Key.D0 && e.Key <= Key.D9))
            {
                return;
            }

            e.Handled = true;
        }

        private void OnUdpCountLostFocus(object sender, RoutedEventArgs e)
        {
            // Counts below 2 or above 20 are replaced with fixed strings from the string table.
            // An empty box counts as 0; other text that is not a number makes Convert.ToInt32
            // throw here.
            var count = string.IsNullOrEmpty(UdpCountBox.Text) ? 0 : Convert.ToInt32(UdpCountBox.Text);
            // Counts from 2 to 20 are left exactly as typed.
            if (count < 2)
            {
                UdpCountBox.Text = StringTable.GetString(-648327716);
            }
            else if (count > 20)
            {
                UdpCountBox.Text = StringTable.GetString(-648326190);
            }
        }

        /// <summary>
        /// Closes without saving, so edits made only in the controls are discarded.
        /// </summary>
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // shows the tuner notice when one-repeat is chosen and a tuner is present
        private void TuneModeChanged(object sender, SelectionChangedEventArgs e)
        {
            // The reference comparison with cbTuneRepeat[1] works because that array is the
            // combo's ItemsSource. The notice is shown only when the one-repeat entry is chosen
            // and API.TunerGeniusList has at least one entry; otherwise it is hidden.
            if (RadioTuneModeCombo.SelectedItem == cbTuneRepeat[1] && API.TunerGeniusList.Count > 0)
            {
                TunerGeniusNotice.Visibility = Visibility.Visible;
            }
            else
            {
                TunerGeniusNotice.Visibility = Visibility.Hidden;
            }
        }
    }
}
