/*
 * Shows the license text and records acceptance in user settings, keyed by the assembly version,
 * so each new version must be accepted again. The window refuses to close until one of its buttons
 * sets CloseReady. Agreeing stores the current version and closes the window. Declining clears the
 * stored version, saves it and shuts down the application. IsLicenseAccepted lets other code check
 * the stored version against the running one.
 */
using System;
using EventHandler = System.EventHandler;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;


namespace FRStack
{
    /// <summary>
    /// Interaction logic for LicenseWindow.xaml
    /// </summary>
    public sealed partial class LicenseWindow : Window
    {
        public static string AppVersion;

        /// <summary>
        /// Stays false until a button is clicked, so until then LicenseWindow_Closing cancels every
        /// close.
        /// </summary>
        private bool CloseReady = false;

        public LicenseWindow()
        {
            InitializeComponent();

            // Read license text from embedded resource.
            Assembly _assembly = Assembly.GetExecutingAssembly();
            using (Stream _stream = _assembly.GetManifestResourceStream("FRStack.LicenseWindow.rtf"))
            {
                // The range spans the whole document, so loading into it replaces any existing
                // content with the RTF text.
                TextRange _range = new TextRange(this.LicenseTextBox.Document.ContentStart,
                                              this.LicenseTextBox.Document.ContentEnd);
                _range.Load(_stream, DataFormats.Rtf);
            }
        }

        static LicenseWindow()
        {
            AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void LicenseWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!CloseReady)
            {
                // This blocks closing from the title bar or system menu until the user picks a
                // button.
                e.Cancel = true;
                MessageBox.Show("Scroll down to see all the license text, and click 'I Agree' or 'Cancel'.", "FRStack - License Window", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void BtnNotAgree_Click(object sender, RoutedEventArgs e)
        {
            CloseReady = true;
            // An empty stored version never equals AppVersion, so the license is asked for again
            // on the next start.
            Properties.Settings.Default.LicAgreeVer = "";
            Properties.Settings.Default.Save();
            App.Current.Shutdown(-1);
        }

        //Tool method.
        public static bool IsLicenseAccepted()
        {
            if (String.Compare(Properties.Settings.Default.LicAgreeVer, LicenseWindow.AppVersion) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void BtnAgree_Click(object sender, RoutedEventArgs e)
        {
            CloseReady = true;
            // Storing the running version makes IsLicenseAccepted return true for this version.
            Properties.Settings.Default.LicAgreeVer = AppVersion;
            this.Close();
        }
    }
}
