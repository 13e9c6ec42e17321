/*
 * Handles the main window's menu commands: bandstack load and save, help and about windows, the
 * options dialog, the tool windows, and the radio, band and amplifier menus. Most tool windows use
 * one toggle pattern. A field is null while the window is closed, a click creates and shows it,
 * and its Closed handler sets the field back to null and raises a property change so menu bindings
 * update. DialogDepth is raised around the bandstack file dialogs and while help windows are open,
 * and lowered when they close. The options handler tears down the serial port, amplifier, SteppIR,
 * UDP, cluster and client-session connections before showing the dialog, then reloads settings and
 * rebuilds them in turn. The amplifier menu is rebuilt from current state every time it opens.
 */
namespace FRStack
{
    using FRStack.KPA;
    using FRStack.Model;
    using FRStack.Plots;
    using FRStack.Properties;
    using FRStack.SPE;
    using FRStack.STEPPIR;
    using Microsoft.Win32;
    using System;
    using System.Collections.Immutable;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Shapes;
    using Flex.Smoothlake.FlexLib;
    using System.ComponentModel;
    using System.Windows.Automation.Peers;
    using System.Windows.Automation;

    public partial class MainWindow : Window, INotifyPropertyChanged, IDisposable, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        #region menus

        /// <summary>
        /// brings up bandstack open dialog
        /// </summary>
        void OpenBandstacksMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts in the user's Documents folder. Its default extension and filter
            // use the same string-table entries as the save dialog, so files written by one show
            // up in the other.
            OpenFileDialog openDialog = new OpenFileDialog();
            string documentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            openDialog.DefaultExt = StringTable.GetString(-648344998);
            openDialog.InitialDirectory = documentsFolder;
            openDialog.Filter = StringTable.GetString(-648345013);
            // Every SetDepth(GetDepth() + 1) before a dialog is matched by SetDepth(GetDepth() - 1) once it closes,
            // whichever way the user closes it. Any new early return between the two would leave
            // the value one too high.
            DialogDepth.SetDepth(DialogDepth.GetDepth() + 1);
            // ShowDialog returns a nullable bool; a null or false result is treated as a cancel,
            // so only an explicit true loads anything.
            if (openDialog.ShowDialog() ?? false)
            {
                // The backup goes to a fixed name inside bandstackFolder, so each open overwrites
                // the previous backup.
                var backupPath = System.IO.Path.Combine(bandstackFolder, StringTable.GetString(-648344987));

                // backup current bandstack to a temp file in case this file is incomplete
                SharedModel.Instance.bandstacks.Save(backupPath);
                // The user's file is loaded with false as the second argument. Only if that throws
                // is the backup reloaded, with true, so the model returns to what it held before
                // the dialog.
                try
                {
                    SharedModel.Instance.bandstacks.Load(openDialog.FileName, false);
                }
                catch (Exception ex)
                {
                    // A failure while restoring the backup is swallowed, so the message shown to
                    // the user is always the error from the chosen file, not from the restore.
                    try
                    {
                        SharedModel.Instance.bandstacks.Load(backupPath, true);
                    }
                    catch
                    {
                    }
                    // This is the stock MessageBox, unlike the MessageDialog used by the website
                    // and Tx band handlers.
                    MessageBox.Show(ex.Message, StringTable.GetString(-648345072), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                // This is raised after both a successful load and a restore, so bound views
                // re-read the bandstacks either way.
                NotifyPropertyChanged(StringTable.GetString(-648317728));
            }
            DialogDepth.SetDepth(DialogDepth.GetDepth() - 1);
        }

        /// <summary>
        /// brings up bandstack save dialog
        /// </summary>
        void SaveBandstacksMenuItem_Click(object sender, RoutedEventArgs e)
        {
            string documentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // This mirrors the open dialog. AddExtension makes the dialog append DefaultExt when
            // the user types a name without an extension.
            SaveFileDialog saveDialog = new SaveFileDialog();

            saveDialog.DefaultExt = StringTable.GetString(-648344998);
            saveDialog.InitialDirectory = documentsFolder;
            saveDialog.AddExtension = true;
            saveDialog.Filter = StringTable.GetString(-648345013);
            DialogDepth.SetDepth(DialogDepth.GetDepth() + 1);
            if (saveDialog.ShowDialog() ?? false)
            {
                // No backup or restore is needed here; the in-memory bandstacks are written
                // straight to the chosen file.
                SharedModel.Instance.bandstacks.Save(saveDialog.FileName);
            }
            DialogDepth.SetDepth(DialogDepth.GetDepth() - 1);
        }

        /// <summary>
        /// opens or closes the first help window
        /// </summary>
        void FirstHelpWindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // A non-null field means the window is open, so a second click closes it. Close raises
            // Closing, whose handler clears the field and lowers the dialog depth.
            if (firstHelpWindow != null)
            {
                firstHelpWindow.Close();
            }
            else
            {
                // The argument 0 tells this window apart from the other two help windows, which
                // pass 1 and 2.
                firstHelpWindow = new HelpWindow(0);
                firstHelpWindow.Owner = this;
                // The window is offset 100 units down and right from the main window. For example,
                // a main window at Top 50, Left 200 puts the help window at Top 150, Left 300.
                firstHelpWindow.Top = Top + 100;
                firstHelpWindow.Left = Left + 100;
                firstHelpWindow.Closing += OnFirstHelpWindowClosing;
                // Show is modeless and returns at once, so the matching decrement can't follow it
                // here. It happens in OnFirstHelpWindowClosing instead.
                DialogDepth.SetDepth(DialogDepth.GetDepth() + 1);
                firstHelpWindow.Show();
            }
        }

        /// <summary>
        /// opens or closes the second help window
        /// </summary>
        void SecondHelpWindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // This uses the same toggle as the first help window, with index 1, its own field and
            // its own closing handler.
            if (helpWindowSecondary != null)
            {
                helpWindowSecondary.Close();
            }
            else
            {
                helpWindowSecondary = new HelpWindow(1);
                helpWindowSecondary.Owner = this;
                helpWindowSecondary.Top = Top + 100;
                helpWindowSecondary.Left = Left + 100;
                helpWindowSecondary.Closing += OnSecondHelpWindowClosing;
                DialogDepth.SetDepth(DialogDepth.GetDepth() + 1);
                helpWindowSecondary.Show();
            }
        }

        /// <summary>
        /// opens or closes the third help window
        /// </summary>
        void ThirdHelpWindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // This uses the same toggle again, with index 2 and the third field.
            if (helpWindowTertiary != null)
            {
                helpWindowTertiary.Close();
            }
            else
            {
                helpWindowTertiary = new HelpWindow(2);
                helpWindowTertiary.Owner = this;
                helpWindowTertiary.Top = Top + 100;
                helpWindowTertiary.Left = Left + 100;
                helpWindowTertiary.Closing += OnThirdHelpWindowClosing;
                DialogDepth.SetDepth(DialogDepth.GetDepth() + 1);
                helpWindowTertiary.Show();
            }
        }

        /// <summary>
        /// This runs on Closing rather than Closed. It balances the increment made when the window
        /// was shown, and clearing the field lets the next click create a fresh window.
        /// </summary>
        void OnFirstHelpWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DialogDepth.SetDepth(DialogDepth.GetDepth() - 1);
            firstHelpWindow = null;
        }
        void OnSecondHelpWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DialogDepth.SetDepth(DialogDepth.GetDepth() - 1);
            helpWindowSecondary = null;
        }
        void OnThirdHelpWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DialogDepth.SetDepth(DialogDepth.GetDepth() - 1);
            helpWindowTertiary = null;
        }

        /// <summary>
        /// opens the web site
        /// </summary>
        void OpenWebsiteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The target comes from the string table, and no arguments are set. Any exception
                // from Start is caught below and shown through MessageDialog with a Hand icon.
                Process process = new Process();
                process.StartInfo.FileName = StringTable.GetString(-648345029);
                process.Start();
            }
            catch (Exception ex)
            {
                MessageDialog dialog = new MessageDialog();
                dialog.Show(ex.Message, StringTable.GetString(-648345091), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        //
        // show License window
        //
        void LicenseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // License and About are modal, and unlike the bandstack dialogs they leave DialogDepth
            // unchanged.
            LicenseWindow licenseWindow1 = new LicenseWindow();
            licenseWindow1.Owner = this;
            licenseWindow1.ShowDialog();
        }

        //
        // show About window
        //
        void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow aw = new AboutWindow(false);
            aw.Owner = this;
            aw.ShowDialog();
        }

        /// <summary>
        /// launches radio options dialog window
        /// </summary>
        void OptionsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Everything that holds a connection is shut down before the options dialog opens. The
            // code after ShowDialog reopens each part using the settings as they stand when the
            // dialog closes.
            closeSerialPort();

            // close spe
            SPEAmplifier.CloseAmp();
            // The unsubscribe pairs with the subscribe at reopen, so closing and reopening the
            // options dialog leaves the SPE handler attached once, not twice.
            SPEAmplifier.Instance.PropertyChanged -= OnSpeInstancePropertyChanged;

            // close steppir
            SteppIR.CloseSIR();

            // UDP clients are closed now and rebuilt later by ReloadSettings, but only if a radio
            // is connected at that point.
            RadioUdpSender.GetInstance().CloseClients();

            ClusterClient.GetInstance().Disconnect();
            if (ClientSession.GetCurrent() != null)
            {
                // This pairs with the AddConnectionChanged call below. OnRotorConnectionChanged is passed to RemoveConnectionChanged before the session is
                // stopped and passed to AddConnectionChanged again after the new session is set up, so the handler
                // follows the current session instance.
                ClientSession.GetCurrent().RemoveConnectionChanged(new EventHandler(OnRotorConnectionChanged));
                ClientSession.GetCurrent().Disconnect();
            }

            // The broadcaster loses its radio reference while options are open. It gets fradio
            // back only when fradio is non-null after the dialog.
            MeterBroadcaster.Instance().fradio = null;
            NotifyPropertyChanged(StringTable.GetString(-648347144));

            OptionsWindow optionsWindow = new OptionsWindow();
            optionsWindow.Owner = this;
            // ShowDialog blocks until the options window closes, and its result isn't checked, so
            // everything below runs whether the user accepted or cancelled.
            optionsWindow.ShowDialog();

            // Button styles are reloaded after every options dialog, whether or not anything
            // changed.
            FRButtonInfo.LoadButtonStyles();

            // recalc working bandstack
            try
            {
                ConfigStore.Instance.OperateRFPower = 0;
                ConfigStore.Instance.StandbyRFPower = 0;
                // Writing the current bandstacks out and reading the same file straight back
                // rebuilds them under whatever settings the options dialog just changed; OperateRFPower and
                // StandbyRFPower are zeroed first so that reload starts from zero.
                SharedModel.Instance.bandstacks.Save(bandstackpath);
                SharedModel.Instance.bandstacks.Load(bandstackpath, true);
                // The list is cleared under WorkingFreqsLock, the same lock the band-label
                // handlers hold while looping over it, so no loop sees it half cleared.
                lock (WorkingFreqsLock)
                {
                    WorkingFreqs.Clear();  // force re-calc
                }
                // The three lists are refreshed after the reload so they are built from the
                // reloaded bandstacks.
                refreshTxpList();
                refreshMicPList();
                refreshGlobalPList();
                NotifyPropertyChanged(StringTable.GetString(-648317728));
            }
            catch
            {
            }

            // The serial port is reopened whether or not a radio is connected, unlike the
            // radio-dependent parts below.
            connectSerialPort();

            // The amplifier, SteppIR, full-duplex, UDP and meter parts are restored only when a
            // radio is connected. Otherwise they stay in the torn-down state from above.
            if (fradio != null)
            {
                // re-open SPE Amplifier if enabled
                if (SPEAmplifier.IsConfigured() && Settings.Default.SPEAutoOpen)
                {
                    SPEAmplifier.Instance.PropertyChanged += OnSpeInstancePropertyChanged;
                    SPEAmplifier.OpenAmp();
                }

                // load steppir options if needed
                SteppIR.LoadConfig();

                FullDuplexSettings.LoadFromSettings();

                RadioUdpSender.GetInstance().ReloadSettings();

                MeterBroadcaster.Instance().fradio = fradio;
            }

            // Reset runs whether or not a radio is present. When there is none, the broadcaster's
            // radio stays null.
            MeterBroadcaster.Instance().Reset();

            // Settings are reloaded before Connect so the new connection uses what the options
            // dialog saved.
            ClusterClient.GetInstance().ReloadSettings();
            ClusterClient.GetInstance().Connect();

            // The session is rebuilt with CreateCurrent before GetCurrent() is read again, so the handler and the
            // start call go to the new instance and not the one stopped above.
            ClientSession.CreateCurrent();
            // GetCurrent can still return null after CreateCurrent. In that case no handler is
            // attached and no reconnect happens.
            if (ClientSession.GetCurrent() != null)
            {
                ClientSession.GetCurrent().AddConnectionChanged(new EventHandler(OnRotorConnectionChanged));
                ClientSession.GetCurrent().Reconnect();
            }
        }
        #endregion

        //
        // mini window support
        //
        void MiniWindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Showing the mini window minimizes the main window, and its Closed lambda restores
            // the main window if it is still minimized. The property change is raised on both open
            // and close.
            if (mainMiniWindow == null)
            {
                mainMiniWindow = new MiniWindow();
                // The handler is attached before Show, so a close at any moment clears the field
                // and restores the main window.
                mainMiniWindow.Closed += (object s, EventArgs x) =>
                {
                    mainMiniWindow = null;
                    if (WindowState == WindowState.Minimized)
                    {
                        WindowState = WindowState.Normal;
                    }
                    NotifyPropertyChanged(StringTable.GetString(-648345116));
                };
                mainMiniWindow.Show();
                // The main window is minimized only after the mini window has been shown.
                WindowState = WindowState.Minimized;
                NotifyPropertyChanged(StringTable.GetString(-648345116));
            }
            else
            {
                mainMiniWindow.Close();
            }
        }

        //
        // mini window 2 support
        //
        void MiniWindow2MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The menu path always minimizes the main window by passing true.
            if (miniWindow == null)
            {
                ShowMiniWindow2(true);
            }
            else
            {
                miniWindow.Close();
            }
        }


        /// <summary>
        /// The field is replaced without a null check. The menu handler checks for null before
        /// calling this method.
        /// </summary>
        void ShowMiniWindow2(bool minimizeMainWindow)
        {
            miniWindow = new MiniWindow2();
            // A named handler is used here, unlike the lambda for the first mini window.
            miniWindow.Closed += OnMiniWindow2Closed;
            miniWindow.Show();
            if (minimizeMainWindow)
            {
                WindowState = WindowState.Minimized;
            }
            NotifyPropertyChanged(StringTable.GetString(-648345199));
        }

        //
        // mini window 2 Closed
        //
        void OnMiniWindow2Closed(object sender, EventArgs e)
        {
            miniWindow = null;

            // The main window is restored whenever it is minimized at close time, whether or not
            // ShowMiniWindow2 minimized it.
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            NotifyPropertyChanged(StringTable.GetString(-648345199));
        }

        //
        // meter window
        //
        public void MeterWindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The window is closed through its own CloseWindow method. The field is cleared only
            // when its Closed event reaches OnMeterWindowClosed.
            if (meterMiniWindow == null)
            {
                ShowMeterWindow();
            }
            else
            {
                meterMiniWindow.CloseWindow();
            }
        }

        //
        // ShowMeterWindow
        //
        void ShowMeterWindow()
        {
            meterMiniWindow = new MeterMiniWindow();
            // The meter window gets the radio reference as it is at creation. A later change to
            // this window's fradio is not pushed to it by this code.
            meterMiniWindow.fradio = fradio;
            meterMiniWindow.Closed += OnMeterWindowClosed;
            meterMiniWindow.Show();
            NotifyPropertyChanged(StringTable.GetString(-648345155));
        }

        //
        // meter window Closed
        //
        void OnMeterWindowClosed(object sender, EventArgs e)
        {
            meterMiniWindow = null;
            NotifyPropertyChanged(StringTable.GetString(-648345155));
        }


        //
        // plot window
        //
        public void PlotWindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The plot window uses the same toggle as the meter window, closing through CloseWnd.
            if (plotWindow == null)
            {
                ShowPlotWindow();
            }
            else
            {
                plotWindow.CloseWnd();
            }
        }

        //
        // ShowPlotWindow
        //
        void ShowPlotWindow()
        {
            plotWindow = new PlotWindow();
            plotWindow.fradio = fradio;
            // The field is cleared and the property change raised from a lambda, so the window
            // reopens fresh on the next click.
            plotWindow.Closed += (object sender, EventArgs e) =>
            {
                plotWindow = null;
                NotifyPropertyChanged(StringTable.GetString(-648345175));
            };
            plotWindow.Show();
            NotifyPropertyChanged(StringTable.GetString(-648345175));
        }



        //
        // spe window
        //
        public void SpeWindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The SPE window uses the same toggle, closing through CloseWindow and clearing
            // through OnSpeWindowClosed.
            if (speWindow == null)
            {
                // open spe window
                ShowSpeWindow();
            }
            else
            {
                // close spe window
                speWindow.CloseWindow();
            }
        }

        //
        // ShowSpeWindow
        //
        void ShowSpeWindow()
        {
            // Unlike the meter and plot windows, no radio reference is handed to the SPE window.
            speWindow = new SpeWindow();
            speWindow.Closed += OnSpeWindowClosed;
            speWindow.Show();
            NotifyPropertyChanged(StringTable.GetString(-648345258));
        }

        void OnSpeWindowClosed(object sender, EventArgs e)
        {
            speWindow = null;
            NotifyPropertyChanged(StringTable.GetString(-648345258));
        }

        //
        // kpa window
        //
        public void KpaWindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The KPA window follows the same toggle as the SPE window.
            if (kpaWindow == null)
            {
                // open kpa window
                ShowKpaWindow();
            }
            else
            {
                // close kpa window
                kpaWindow.CloseWindow();
            }
        }

        //
        // ShowKpaWindow
        //
        void ShowKpaWindow()
        {
            kpaWindow = new KpaWindow();
            kpaWindow.Closed += OnKpaWindowClosed;
            kpaWindow.Show();
            NotifyPropertyChanged(StringTable.GetString(-648345276));
        }

        void OnKpaWindowClosed(object sender, EventArgs e)
        {
            kpaWindow = null;
            NotifyPropertyChanged(StringTable.GetString(-648345276));
        }
        /// <summary>
        /// Opens STEPPIR Window
        /// </summary>
        public void SteppIrWindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The SteppIR window follows the same toggle, with a lambda clearing the field on
            // close.
            if (steppIrWindow == null)
            {
                // open steppir window
                ShowSteppIrWindow();
            }
            else
            {
                // close steppir window
                steppIrWindow.CloseWindow();
            }
        }

        /// <summary>
        /// Creates STEPPIR Window object
        /// </summary>
        void ShowSteppIrWindow()
        {
            steppIrWindow = new SteppIrWindow();
            steppIrWindow.Closed += (object sender, EventArgs e) =>
            {
                steppIrWindow = null;
                NotifyPropertyChanged(StringTable.GetString(-648345230));
            };
            steppIrWindow.Show();
            NotifyPropertyChanged(StringTable.GetString(-648345230));
        }

        #region tx band

        /// <summary>
        /// Opens/closes Tx Band Settings Window
        /// </summary>
        public void TxBandWindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The window opens only when none is open and fradioON is set. Otherwise the click
            // closes an open window, or does nothing when none exists, because of the
            // null-conditional call.
            if (bandSettingsWindow == null && fradioON)
            {
                ShowTxBandWindow();
            }
            else
            {
                bandSettingsWindow?.Close();
            }
        }

        /// <summary>
        /// Creates Tx Band Settings Window object
        /// </summary>
        void ShowTxBandWindow()
        {
            // This re-checks the field and has its own close branch, so a call with the window
            // already open closes it rather than creating a second one.
            try
            {
                if (bandSettingsWindow == null)
                {
                    // Without a radio object a message is shown and nothing is created, so the
                    // field stays null.
                    if (fradio == null)
                    {
                        MessageDialog dialog = new MessageDialog();
                        dialog.Show(StringTable.GetString(-648345316), StringTable.GetString(-648345298), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                    // The window gets the shared txBandSettingsList and a back-reference to this
                    // main window.
                    bandSettingsWindow = new TxBandSettingsWindow(txBandSettingsList);
                    bandSettingsWindow.mainWindow = this;
                    bandSettingsWindow.Closed += OnTxBandWindowClosed;
                    bandSettingsWindow.Show();
                    NotifyPropertyChanged(StringTable.GetString(-648345312));
                }
                else
                {
                    bandSettingsWindow.Close();
                }
            }
            catch (Exception)
            {
                // After any failure while creating or showing the window, it is closed if it has
                // loaded. Errors from that close are ignored, and the field is then cleared so the
                // next click starts over.
                try
                {
                    if (bandSettingsWindow != null && bandSettingsWindow.IsLoaded) bandSettingsWindow.Close();
                }
                catch { };
                bandSettingsWindow = null;
            }
        }

        void OnTxBandWindowClosed(object sender, EventArgs e)
        {
            bandSettingsWindow = null;
            NotifyPropertyChanged(StringTable.GetString(-648345312));
        }

        #endregion

        /// <summary>
        /// Opens/Closes CW X Window
        /// </summary>
        public void CwxWindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The CW X window closes through SaveAndClose. Its Closed handler clears the field.
            if (cwxWindow == null)
            {
                ShowCwxWindow();
            }
            else
            {
                cwxWindow.SaveAndClose();
            }
        }

        void ShowCwxWindow()
        {
            cwxWindow = new CwxWindow();
            cwxWindow.fradio = fradio;
            cwxWindow.Closed += OnCwxWindowClosed;
            cwxWindow.Show();
            NotifyPropertyChanged(StringTable.GetString(-648345397));
        }

        void OnCwxWindowClosed(object sender, EventArgs e)
        {
            cwxWindow = null;
            NotifyPropertyChanged(StringTable.GetString(-648345397));
        }

        #region command window

        void CommandWindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (commandWindow == null)
            {
                ShowCommandWindow(true);
            }
            else
            {
                commandWindow.Close();
            }
        }

        /// <summary>
        /// Launches command window
        /// </summary>
        void ShowCommandWindow(bool show)
        {
            // The command window gets the current radio and the WorkingFreqs list that the
            // band-label and options handlers also use.
            commandWindow = new CommandWindow();
            commandWindow.fradio = fradio;
            commandWindow.WorkingFreqs = WorkingFreqs;
            commandWindow.Closed += OnCommandWindowClosed;
            commandWindow.Show();
            NotifyPropertyChanged(StringTable.GetString(-648345351));
        }

        void OnCommandWindowClosed(object sender, EventArgs e)
        {
            commandWindow = null;
            NotifyPropertyChanged(StringTable.GetString(-648345351));
        }

        #endregion

        #region hotkeys

        void ShortcutEditorMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Hotkeys are unloaded while the editor is open. They are loaded again with ReloadHotkeys on
            // close, and only when EnableHotkeys is set.
            RadioHotkeyHelper.HotkeysUnload();

            ShortcutEditor window = new ShortcutEditor();
            window.Owner = this;
            window.Closed += OnShortcutEditorClosed;
            // The editor is modal, so ShowDialog returns only after OnShortcutEditorClosed has
            // run.
            window.ShowDialog();
        }

        void OnShortcutEditorClosed(object sender, EventArgs e)
        {
            // With hotkeys disabled they stay unloaded after the editor closes, because nothing
            // else here reloads them.
            if (Settings.Default.EnableHotkeys)
            {
                ReloadHotkeys();
            }
        }

        #endregion

        #region radio menu

        void SendRadioCommandMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // A fixed string-table command is passed to HandleRadioEvent together with fradio,
            // which may be null here.
            HandleRadioEvent(fradio, StringTable.GetString(-648318903));
        }
        void AtuTuneStartMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // All three ATU commands are ignored without notice when there is no radio or its ATU
            // isn't enabled.
            if (fradio != null && fradio.ATUEnabled)
            {
                fradio.ATUTuneStart();
            }
        }

        void AtuTuneBypassMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (fradio != null && fradio.ATUEnabled)
            {
                fradio.ATUTuneBypass();
            }
        }

        void AtuClearMemoriesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (fradio != null && fradio.ATUEnabled)
            {
                fradio.ATUClearMemories();
            }
        }

        #endregion radio menu

        #region band menu

        void ShowBandLabelsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The lock is held for the whole loop. These menu items only ever set labels visible;
            // nothing here hides them.
            lock (WorkingFreqsLock)
            {
                for (int i = 0; i < WorkingFreqs.Count; i++)
                {
                    WorkingFreqs[i].BandLabelVisible = true;
                }
            }
        }

        void ShowAntennaLabelsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (WorkingFreqsLock)
            {
                for (int i = 0; i < WorkingFreqs.Count; i++)
                {
                    WorkingFreqs[i].AntennasLabelVisible = true;
                }
            }
        }

        /// <summary>
        /// Tell FlexRadio to adjust the filter sharpness depending on the menu item selected.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SetFilterSharpnessMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The field is copied to a local so the null check and every setter below act on the
            // same radio object, even if fradio changes meanwhile.
            var radio = fradio;
            if (radio != null)
            {
                try
                {
                    // The parameter is matched against twelve string-table values in three groups
                    // of four, setting voice, CW or digital sharpness from 3 down to 0. An
                    // unmatched parameter changes nothing. A null source or parameter ends up in
                    // the catch and is logged.
                    MenuItem menuItem = e.Source as MenuItem;
                    string sharpness = menuItem.CommandParameter as string;
                    if (sharpness == StringTable.GetString(-648345369)) radio.FilterSharpnessVoice = 3;
                    else if (sharpness == StringTable.GetString(-648345443)) radio.FilterSharpnessVoice = 2;
                    else if (sharpness == StringTable.GetString(-648345453)) radio.FilterSharpnessVoice = 1;
                    else if (sharpness == StringTable.GetString(-648345463)) radio.FilterSharpnessVoice = 0;
                    else if (sharpness == StringTable.GetString(-648345409)) radio.FilterSharpnessCW = 3;
                    else if (sharpness == StringTable.GetString(-648345419)) radio.FilterSharpnessCW = 2;
                    else if (sharpness == StringTable.GetString(-648345429)) radio.FilterSharpnessCW = 1;
                    else if (sharpness == StringTable.GetString(-648345439)) radio.FilterSharpnessCW = 0;
                    else if (sharpness == StringTable.GetString(-648345513)) radio.FilterSharpnessDigital = 3;
                    else if (sharpness == StringTable.GetString(-648345523)) radio.FilterSharpnessDigital = 2;
                    else if (sharpness == StringTable.GetString(-648345533)) radio.FilterSharpnessDigital = 1;
                    else if (sharpness == StringTable.GetString(-648345479)) radio.FilterSharpnessDigital = 0;
                }
                catch (Exception ex)
                {
                    // The error is logged with event id 500; the user sees no message.
                    mainLog?.TraceEvent(TraceEventType.Error, 500, StringTable.GetString(-648345489) + ex.Message);
                }
            }
        }

        /// <summary>
        /// zoom or unzoom to full bandwidth
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Slice_PanBandwidthMenuItemClick(object sender, RoutedEventArgs e)
        {
            // The menu item's DataContext must be a BandFreqModeTime, whose Index picks the slice.
            // Any other context makes the click do nothing.
            MenuItem menuItem = (MenuItem)sender;
            BandFreqModeTime bandFreqModeTime = (menuItem.DataContext as BandFreqModeTime);
            if (fradio != null && bandFreqModeTime != null)
            {
                Slice slice = fradio.FindSliceByIndex(bandFreqModeTime.Index);
                if (slice?.Panadapter != null)
                {
                    // Both zoom modes are switched off before any bandwidth is written.
                    if (slice.Panadapter.IsSegmentZoomOn) slice.Panadapter.IsSegmentZoomOn = false;
                    if (slice.Panadapter.IsBandZoomOn) slice.Panadapter.IsBandZoomOn = false;

                    // The parameter is parsed with the invariant culture. 0 selects MinBandwidth,
                    // 9999 selects MaxBandwidth, and any other value is divided by 1000; for
                    // example, "200" sets Bandwidth to 0.2. AutoCenter is set true on every path.
                    double bandwidth = Convert.ToDouble(menuItem.CommandParameter, System.Globalization.NumberFormatInfo.InvariantInfo);
                    if (bandwidth == 0d)
                    {
                        slice.Panadapter.AutoCenter = true;
                        slice.Panadapter.Bandwidth = slice.Panadapter.MinBandwidth;
                        return;
                    }
                    if (bandwidth == 9999d)
                    {
                        slice.Panadapter.AutoCenter = true;
                        slice.Panadapter.Bandwidth = slice.Panadapter.MaxBandwidth;
                        return;
                    }
                    slice.Panadapter.AutoCenter = true;
                    slice.Panadapter.Bandwidth = bandwidth / 1000d;
                }
            }
        }

        public void SlicePanCenter_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            BandFreqModeTime bfm = (mi.DataContext as BandFreqModeTime);
            if (fradio != null && bfm != null)
            {
                Slice slice = fradio.FindSliceByIndex(bfm.Index);
                if (slice?.Panadapter != null)
                {
                    // CenterFreq is written only when it differs from the slice frequency. For
                    // example, a pan centred at 14.1 with the slice at 14.074 is moved to 14.074,
                    // while an already centred pan gets no write.
                    if (slice.Panadapter.CenterFreq != slice.Freq)
                    {
                        slice.Panadapter.CenterFreq = slice.Freq;
                    }
                }
            }
        }

        /// <summary>
        /// zoom or unzoom pan to the band.
        /// </summary>
        public void SlicePanBandZoom_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            BandFreqModeTime bandFreqModeTime = (menuItem.DataContext as BandFreqModeTime);
            if (fradio != null && bandFreqModeTime != null)
            {
                Slice slice = fradio.FindSliceByIndex(bandFreqModeTime.Index);
                // SpotsSupported isn't tested here; SlicePanBandZoom tests it before doing
                // anything.
                SlicePanBandZoom(slice);
            }
        }

        /// <summary>
        /// This toggles band zoom. Turning it on first clears segment zoom, so the two modes are
        /// never both set by these methods. With no slice, no panadapter or no spot support,
        /// nothing changes.
        /// </summary>
        public void SlicePanBandZoom(Slice slice)
        {
            if (slice != null && SpotsSupported)
            {
                if (slice.Panadapter != null)
                {
                    if (!slice.Panadapter.IsBandZoomOn)
                    {
                        if (slice.Panadapter.IsSegmentZoomOn) slice.Panadapter.IsSegmentZoomOn = false;
                        slice.Panadapter.IsBandZoomOn = true;
                    }
                    else
                    {
                        slice.Panadapter.IsBandZoomOn = false;
                    }
                }
            }
        }
        /// <summary>
        /// zoom or unzoom pan to the segment.
        /// </summary>
        public void SlicePanSegmentZoom_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            BandFreqModeTime bandFreqModeTime = (menuItem.DataContext as BandFreqModeTime);
            if (fradio != null && bandFreqModeTime != null && SpotsSupported)
            {
                Slice slice = fradio.FindSliceByIndex(bandFreqModeTime.Index);
                SlicePanSegmentZoom(slice);
            }
        }


        /// <summary>
        /// This mirrors SlicePanBandZoom with the roles swapped: turning on segment zoom first
        /// clears band zoom.
        /// </summary>
        public void SlicePanSegmentZoom(Slice slice)
        {
            if (slice != null && SpotsSupported)
            {
                if (slice.Panadapter != null)
                {
                    if (!slice.Panadapter.IsSegmentZoomOn)
                    {
                        if (slice.Panadapter.IsBandZoomOn) slice.Panadapter.IsBandZoomOn = false;
                        slice.Panadapter.IsSegmentZoomOn = true;
                    }
                    else
                    {
                        slice.Panadapter.IsSegmentZoomOn = false;
                    }
                }
            }
        }
        #endregion band menu

        #region amplifier (flex)

        void AmplifierMenuOpening(object sender, RoutedEventArgs e)
        {
            MenuItem bladeMenu = sender as MenuItem;
            // The menu is emptied and rebuilt on every opening, so it always reflects current
            // amplifier state rather than state from an earlier opening.
            bladeMenu.Items.Clear();

            if (connectedRadio != null)
            {
                foreach (Amplifier amp in connectedRadio.AmplifierList)
                {
                    MenuItem ampMenu = new MenuItem();
                    ampMenu.Tag = amp;
                    // The header joins model and serial number. The state is appended only while
                    // the amplifier is in operate; otherwise a fixed string is used instead.
                    ampMenu.Header = amp.Model + StringTable.GetString(-648345587) + amp.SerialNumber + StringTable.GetString(-648345587) + (amp.IsOperate ? StringTable.GetString(-648345547) + amp.State.ToString() : StringTable.GetString(-648345597));
                    // Each amplifier submenu is built only when it opens, from the Amplifier
                    // stored in the item's Tag, so its operate label matches the amplifier at that
                    // moment.
                    ampMenu.SubmenuOpened += (object submenuSender, RoutedEventArgs submenuArgs) =>
                    {
                        MenuItem parentItem = submenuSender as MenuItem;
                        Amplifier amplifier = (Amplifier)parentItem.Tag;

                        parentItem.Items.Clear();

                        MenuItem operate = new MenuItem();
                        operate.Tag = amplifier;
                        operate.Header = StringTable.GetString(-648343785) + (amplifier.IsOperate ? StringTable.GetString(-648320318) : StringTable.GetString(-648320304));
                        operate.Click += (object operateSender, RoutedEventArgs operateArgs) =>
                        {
                            MenuItem m = operateSender as MenuItem;
                            Amplifier amp1 = (Amplifier)m.Tag;
                            // The click flips the amplifier between operate and not operate.
                            // Marking it handled stops it bubbling to the parent menu items.
                            amp1.IsOperate = !amp1.IsOperate;
                            operateArgs.Handled = true;
                        };
                        parentItem.Items.Add(operate);

                        submenuArgs.Handled = true;
                    };

                    // On close, the submenu is reduced to a single empty placeholder item, the
                    // same state it had before it was first opened.
                    ampMenu.SubmenuClosed += (object closedSender, RoutedEventArgs closedArgs) =>
                    {
                        MenuItem m = closedSender as MenuItem;
                        m.Items.Clear();
                        m.Items.Add(new MenuItem());
                        closedArgs.Handled = true;
                    };

                    // The empty placeholder gives the item a submenu to open, so SubmenuOpened can
                    // fire and replace it with real entries.
                    ampMenu.Items.Add(new MenuItem());
                    bladeMenu.Items.Add(ampMenu);
                }
            }

            // The two SPE blocks test opposite values of IsValid, so an opening adds either the
            // open-port item or the control items, not both.
            if (SPEAmplifier.IsConfigured() && !SPEAmplifier.Instance.IsValid)
            {
                // A separator is added only when earlier items exist, so the menu never starts
                // with one.
                if (bladeMenu.Items.Count > 0) bladeMenu.Items.Add(new Separator());

                MenuItem menuItem = new MenuItem();
                menuItem.Header = StringTable.GetString(-648345564);
                menuItem.Click += SPEOpenPort_Click;
                bladeMenu.Items.Add(menuItem);
            }

            if (SPEAmplifier.Instance.IsValid)
            {
                if (bladeMenu.Items.Count > 0) bladeMenu.Items.Add(new Separator());

                MenuItem menuItem = new MenuItem();
                menuItem.Header = StringTable.GetString(-648343601) + SPEAmplifier.Instance.Model + StringTable.GetString(-648343612) + (SPEAmplifier.Instance.Standby ? StringTable.GetString(-648320304) : StringTable.GetString(-648345597));
                menuItem.Click += SPEAmpOperate_Click;
                bladeMenu.Items.Add(menuItem);

                menuItem = new MenuItem();
                menuItem.Header = StringTable.GetString(-648343568);
                menuItem.Click += SPEAmpPower_Click;
                bladeMenu.Items.Add(menuItem);

                menuItem = new MenuItem();
                menuItem.Header = StringTable.GetString(-648343654);
                menuItem.Click += SPEAmpInput_Click;
                bladeMenu.Items.Add(menuItem);

                menuItem = new MenuItem();
                menuItem.Header = StringTable.GetString(-648343675);
                menuItem.Click += SPEAmpAntenna_Click;
                bladeMenu.Items.Add(menuItem);

                menuItem = new MenuItem();
                menuItem.Header = StringTable.GetString(-648343634);
                menuItem.Click += SPEAmpTune_Click;
                bladeMenu.Items.Add(menuItem);

                // The two backlight items share one handler and differ only by CommandParameter, 1
                // or 2.
                if (!Settings.Default.SPEProtocolV1)
                {
                    menuItem = new MenuItem();
                    menuItem.Header = StringTable.GetString(-648343713);
                    menuItem.Click += SPEAmpBacklight_Click;
                    menuItem.CommandParameter = 1;
                    bladeMenu.Items.Add(menuItem);

                    menuItem = new MenuItem();
                    menuItem.Header = StringTable.GetString(-648343731);
                    menuItem.Click += SPEAmpBacklight_Click;
                    menuItem.CommandParameter = 2;
                    bladeMenu.Items.Add(menuItem);
                }

                // This item also uses SPEAmpBacklight_Click and is told apart only by
                // CommandParameter 99.
                if (Settings.Default.SPEUseDTR)
                {
                    bladeMenu.Items.Add(new Separator());

                    menuItem = new MenuItem();
                    menuItem.Header = StringTable.GetString(-648343684);
                    menuItem.Click += SPEAmpBacklight_Click;
                    menuItem.CommandParameter = 99;
                    bladeMenu.Items.Add(menuItem);
                }
            }

            // A disabled placeholder keeps the menu from opening empty when there is no radio
            // amplifier and no SPE to show.
            if (bladeMenu.Items.Count == 0)
            {
                bladeMenu.Items.Add(new MenuItem { Header = StringTable.GetString(-648343699), IsEnabled = false });
            }

            // Marking the event handled stops the opening event bubbling to parent menus.
            e.Handled = true;
        }

        /// <summary>
        /// Opens the SPE Port
        /// </summary>
        public void SPEOpenPort_Click(object sender, RoutedEventArgs e)
        {
            // The subscription is added only when the amplifier isn't already valid, so repeated
            // clicks don't attach the handler more than once. This matches the reopen step in the
            // options handler.
            if (!SPEAmplifier.Instance.IsValid && SPEAmplifier.IsConfigured())
            {
                SPEAmplifier.Instance.PropertyChanged += OnSpeInstancePropertyChanged;
                SPEAmplifier.OpenAmp();
            }
        }

        /// <summary>
        /// Closes the SPE Port
        /// </summary>
        public void SPEClosePort_Click(object sender, RoutedEventArgs e)
        {
            // Closing acts only when the port is valid and DTR use is enabled. The handler is
            // detached after the close, mirroring the options teardown.
            if (SPEAmplifier.Instance.IsValid && Settings.Default.SPEUseDTR)
            {
                SPEAmplifier.CloseAmp();
                SPEAmplifier.Instance.PropertyChanged -= OnSpeInstancePropertyChanged;
            }
        }

        /// <summary>
        /// Toggles the SPE Operate button
        /// </summary>
        public void SPEAmpOperate_Click(object sender, RoutedEventArgs e)
        {
            // PressOperate is sent only while the amplifier is valid; otherwise the click has no
            // effect.
            if (SPEAmplifier.Instance.IsValid)
            {
                SPEAmplifier.Instance.PressOperate();
            }
        }

        #endregion amplifier (flex)
    }
}
