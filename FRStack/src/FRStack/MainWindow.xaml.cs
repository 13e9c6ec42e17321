/*
 * Builds the main window's starting state and hosts an optional plug-in of custom radio functions.
 * The constructor keeps a backup of the per-user configuration file and restores it when the
 * configuration can't be parsed, upgrades the settings, creates sorted collections for GUI clients
 * and worked frequencies, starts the FlexLib API and the WAN connection, and loads the band stack
 * file from a per-user folder. The plug-in is created by reflection from a DLL named in settings.
 * Its items are then reached three ways: a submenu rebuilt on each open, a lookup by index or name
 * that returns a result, and 1-based hotkeys. InitializeRadioFunctions hands the plug-in a
 * callback that routes its requests to controller objects chosen by route name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Flex.Smoothlake.FlexLib;
using FRStack.KPA;
using FRStack.Model;
using FRStack.OWIN;
using FRStack.Plots;
using FRStack.SmartLink;
using FRStack.SPE;
using FRStack.STEPPIR;

namespace FRStack
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The registered name is read from the string table when the type is initialized, so
        /// bindings must use that runtime name rather than the field name.
        /// </summary>
        public static readonly DependencyProperty controlClientNameProp =
            DependencyProperty.Register(StringTable.GetString(-648319871), typeof(string), typeof(MainWindow));

        public static readonly DependencyProperty fradioONProperty =
            DependencyProperty.Register(StringTable.GetString(-648317599), typeof(bool), typeof(MainWindow));
        public static readonly DependencyProperty fradioON_67Property =
            DependencyProperty.Register(StringTable.GetString(-648317683), typeof(bool), typeof(MainWindow));

        /// <summary>
        /// The registered type matches the collection the constructor assigns, which is ordered by
        /// its dt timestamp.
        /// </summary>
        public static readonly DependencyProperty workingFreqsProperty =
            DependencyProperty.Register(StringTable.GetString(-648329080), typeof(SortedObservableCollection<BandFreqModeTime>), typeof(MainWindow));

        public static readonly DependencyProperty guiClientsProperty =
            DependencyProperty.Register(StringTable.GetString(-648319854), typeof(SortedObservableCollection<GUIClient>), typeof(MainWindow));

        public static readonly System.Diagnostics.TraceSource mainLog = TraceManager.GetInstance().GetMeterTrace();

        public static readonly System.Diagnostics.TraceSource flexlibLog = TraceManager.GetInstance().GetRadioTrace();

        private static byte pollCounter = 0;

        private bool hasFunctionItems;
        private bool isShrunk;
        private System.Windows.Size? lastSize = null;
        private DispatcherTimer refreshTimer;
        /// <summary>
        /// One start time per slice index, eight in all, each set to the moment the window object
        /// is created.
        /// </summary>
        private DateTime[] sliceHoldStart =
        {
            DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now,
            DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now
        };
        /// <summary>
        /// Parallel to sliceHoldStart: one frequency per slice index, all zero until written.
        /// </summary>
        private double[] sliceFreqs = new double[8];

        /// <summary>
        /// Created in the constructor after InitializeComponent, so it is null before that point;
        /// the concurrent dictionary allows writers on several threads.
        /// </summary>
        public ConcurrentDictionary<int, float> SliceMeter;

        private System.Windows.Shapes.Rectangle[] meterBars;
        private Label[] meterLabels;
        private Grid[] meterGrids;
        private Slider[] meterSliders;

        private bool meterLevelMute;
        private bool meterLevelMuteDax;
        private SerialPort serialPort;
        private bool moxToggleMode;
        private bool moxUsesCts;
        private bool moxActiveLevel;
        private int moxReleaseDelay;

        private SortedObservableCollection<string> txpList;
        private SortedObservableCollection<string> micPList;
        private SortedObservableCollection<string> globalPList;
        private string launchedGlobalProfile = string.Empty;
        private SortedObservableCollection<Memory> memories;
        private BandFreqModeTime currentBandFreqModeTime;

        private bool isMeterRunning;
        private uint lastFrequency;
        private DateTime lastUtcSync = DateTime.UtcNow;
        private object sliceLock = new object();
        /// <summary>
        /// Two by two grid of slices; every cell is null until assigned.
        /// </summary>
        private Slice[,] sliceMatrix = new Slice[2, 2];
        private double lastPower;

        private List<ShortcutEntry> dsItems;

        private double lastGainValue;
        private double lastVolumeValue;
        private DispatcherTimer pollTimer;
        private RadiosWindow radiosWindow;
        private System.Windows.Forms.NotifyIcon trayIcon;
        private IContainer components;

        private Radio connectedRadio;
        private Amplifier activeAmplifier;
        private bool isAmpConnected;
        private bool isTunerActive;
        private bool isRotorActive;
        private bool isCwxActive;

        public string bandstackpath;
        private string bandstackFolder;
        private bool favoritesUpdated;
        private bool isHelpOpen;

        private MiniWindow mainMiniWindow;
        private MiniWindow2 miniWindow;
        private CommandWindow commandWindow;
        private PlotWindow plotWindow;
        private MeterMiniWindow meterMiniWindow;
        private CwxWindow cwxWindow;
        private SpeWindow speWindow;
        private KpaWindow kpaWindow;
        private SteppIrWindow steppIrWindow;
        private ObservableCollection<TxBandSettings> txBandSettingsList = new ObservableCollection<TxBandSettings>();
        private TxBandSettingsWindow bandSettingsWindow;
        private SpotsWindow spotsWindow;
        private RotorWindow rotorWindow;

        public IRadioFunctions CustomRadioFunctions = null;

        private System.Media.SoundPlayer bandEdgeSound;

        public int maxmenu = 15;

        public object WorkingFreqsLock = new object();

        private string pendingRadioName = null;
        public string initRadioName = null;
        private bool isClosing;
        private bool isConfigured = false;
        private System.Threading.Timer lazyTimer;

        private HelpWindow firstHelpWindow;
        private HelpWindow helpWindowSecondary;
        private HelpWindow helpWindowTertiary;

        /// <summary>
        /// Reports true as soon as one non-null, non-hidden item is found, and false when there is
        /// no plug-in or its Items is null; each read also stores the answer in hasFunctionItems.
        /// </summary>
        public bool HasFunctionItems
        {
            get
            {
                var res = false;

                if(CustomRadioFunctions != null && CustomRadioFunctions.Items != null)
                {
                    foreach (var i in CustomRadioFunctions.Items)
                    {
                        if (i != null && !i.hidden)
                        {
                            res = true;
                            break;
                        }
                    }
                }
                hasFunctionItems = res;
                return hasFunctionItems;
            }
        }

        /// <summary>
        /// Menu event handler that clears and rebuilds the submenu from the plug-in's current items
        /// every time it runs, so changes to enabled, hidden or menu text show up on the next open.
        /// </summary>
        private void BuildRadioFunctionMenu(object sender, RoutedEventArgs e)
        {
            var f = sender as MenuItem;

            f.Items.Clear();

            var hasitems = false;

            if (CustomRadioFunctions != null)
            {
                var i = 0;
                foreach (var m in CustomRadioFunctions.Items)
                {
                    if (m != null && !m.hidden)
                    {
                        hasitems = true;

                        var mi = new MenuItem();
                        mi.Header = m.menu;
                        mi.IsEnabled = m.enabled;

                        // i counts every item, including null and hidden ones, so the parameter is
                        // the position in Items rather than in the menu; with items A, hidden B,
                        // C, the entry for C carries 2.
                        mi.CommandParameter = i;

                        // dynamically add the callback
                        mi.Click += new RoutedEventHandler((s, args) =>
                        {
                            // The item is read back from Items by the stored position when
                            // clicked, not captured when the menu was built.
                            var item = CustomRadioFunctions.Items[(int)((MenuItem)s).CommandParameter];
                            // Runs the item on a pool thread so the UI thread is not blocked; the
                            // returned result is discarded.
                            Task.Run(async () => await CustomRadioFunctions.Execute(item));
                        });

                        f.Items.Add(mi);

                    }
                    i++;
                }
            }

            // With no visible items a single blank entry is added, so the submenu still has a
            // child and the handler can run again on the next open.
            if (!hasitems)
            {
                f.Items.Add(new MenuItem());
            }
        }

        /// <summary>
        /// Returns null when there is no plug-in; otherwise resolves the item and returns the
        /// plug-in's result, or a dictionary with an "error" entry when nothing matches.
        /// </summary>
        public async Task<object> CustomFunctionRestApi(string idxOrName, object param)
        {
            if (CustomRadioFunctions != null && CustomRadioFunctions.Items != null)
            {
                Dictionary<string, object> res;

                // Only a Dictionary<string, object> is passed on; any other parameter type, or
                // null, reaches Execute as null.
                var p = param as Dictionary<string, object>;
                RadioFunctionItem f;

                // A numeric argument is taken as a zero-based index, unlike the 1-based hotkey, so
                // "2" picks the third item; a menu titled with a number can therefore only be
                // reached by index.
                if (int.TryParse(idxOrName, out var idx))
                {
                    if (CustomRadioFunctions.Items.UBounds(idx))
                    {
                        f = CustomRadioFunctions.Items[idx];
                    }
                    else
                    {
                        res = new Dictionary<string, object>();
                        res.Add("error", "item not found");
                        return res;
                    }
                }
                else
                {
                    // Non-numeric input is matched against menu text ignoring case, and the first
                    // match wins when titles repeat.
                    f = CustomRadioFunctions.Items.FirstOrDefault(a => a != null && a.menu.Equals(idxOrName, StringComparison.InvariantCultureIgnoreCase));

                    if(f == null)
                    {
                        res = new Dictionary<string, object>();
                        res.Add("error", "item not found");
                        return res;
                    }
                }

                return await CustomRadioFunctions.Execute(f, p);
            }

            return null;
        }

        public void CustomFunctionHotkey(int idx)
        {
            // idx is 1-based: 1 runs the first item, Items.Length the last.
            if(CustomRadioFunctions != null && CustomRadioFunctions.Items.Length >= idx && idx > 0)
            { 
                // Fire-and-forget on a pool thread; an index out of range does nothing.
                Task.Run(async () => await CustomRadioFunctions.Execute(CustomRadioFunctions.Items[idx - 1]));
            }
        }

        /// <summary>
        /// The CustomFunctions setting must hold exactly two non-empty, comma-separated parts: an
        /// assembly name, looked up as a .dll beside the running assembly, and the full type name
        /// to create. For example "Funcs,Funcs.Presets" loads Funcs.dll and creates Funcs.Presets.
        /// Any other shape returns null.
        /// </summary>
        IRadioFunctions CreateCustomRadioFunctions()
        {
            // load custom radio preset buttons class if defined
            var x = System.Reflection.Assembly.GetExecutingAssembly().Location;

            var sets = Properties.Settings.Default.CustomFunctions.Split(',');

            if (sets.Length == 2 && !string.IsNullOrEmpty(sets[0]) && !string.IsNullOrEmpty(sets[1]))
            {
                var dlln = Path.Combine(Path.GetDirectoryName(x), sets[0] + ".dll");

                var aln = System.Reflection.Assembly.LoadFrom(dlln);
                if (aln != null)
                {
                    var func = (IRadioFunctions)aln.CreateInstance(sets[1]);
                    // CreateInstance gives null when the type is not found in the assembly, which
                    // is reported with an ApplicationException.
                    if (func == null)
                    {
                        throw new ApplicationException($"The constructor for {sets[1]} can't be found or the class does not derive from IRadioFunctions interface");
                    }
                    return func;
                }
            }
            return null;
        }

        /// <summary>
        /// Passes the connected radio and a router callback to the plug-in. Any exception thrown by
        /// Init is caught and ignored, so the window carries on without working custom functions.
        /// </summary>
        void InitializeRadioFunctions()
        {
            try {
            CustomRadioFunctions?.Init(connectedRadio, (a, q, p) =>
            {
                // Routes are compared in upper case against string-table values, so callers may
                // use any casing.
                var route = a.ToUpper();

                if (route == StringTable.GetString(-648318545))
                {
                    // Each route creates a new controller for a single call and disposes it when
                    // the callback returns.
                    using (var fc = new FRStackController())
                    {
                        return fc.Get(q, p);
                    }
                }

                if (route == StringTable.GetString(-648318559))
                {
                    using (var fc = new FRStackController())
                    {
                        return fc.CustomFunction(q, p);
                    }
                }

                if (route == StringTable.GetString(-648318652))
                {
                    using (var rcon = new RadioController())
                    {
                        return rcon.Get(q, p);
                    }
                }

                if (route == StringTable.GetString(-648318600))
                {
                    using (var slicecon = new ActiveSliceController())
                    {
                        return slicecon.Get(q, p, null, null);
                    }
                }

                if (route == StringTable.GetString(-648318618))
                {
                    using (var ampcon = new SPEAMPController())
                    {
                        return ampcon.Get(q, p);
                    }
                }

                if (route == StringTable.GetString(-648318695))
                {
                    using (var ampcon = new SteppIRController())
                    {
                        // This controller's Get result is wrapped in a completed task so that
                        // every branch returns a task.
                        return Task.FromResult<object>(ampcon.Get(q, p));
                    }
                }

                // Prefix routes pass the character at index 6 of the upper-cased route to the
                // slice controller, so such a route needs at least seven characters for Substring
                // to succeed.
                if (a.StartsWith(StringTable.GetString(-648318709), StringComparison.InvariantCultureIgnoreCase))
                {
                    using (var slicecon = new ActiveSliceController())
                    {
                        return slicecon.Get(q, p, a.ToUpper().Substring(6, 1), null);
                    }
                }

                // Unknown routes give a completed task holding null.
                return Task.FromResult<object>(null);
            });
            }
            catch  {  }
        }

        /// <summary>
        /// Computed from settings on every read, so changes are announced by hand with
        /// NotifyPropertyChanged.
        /// </summary>
        public bool autoShrink => FRStack.Properties.Settings.Default.AutoShrink;

        private void ToggleAutoShrink(object sender, RoutedEventArgs e)
        {
            FRStack.Properties.Settings.Default.AutoShrink = !FRStack.Properties.Settings.Default.AutoShrink;

            // A shrunk window is restored whichever way the setting was flipped.
            if (isShrunk)
            {
                restoreWindowSize();
            }

            // The string must match the property name exactly, or bindings will not refresh.
            NotifyPropertyChanged("autoShrink");

        }

        public MainWindow()
        {
            string err = null;

            // Selects the user's local configuration file, which is the one backed up and repaired
            // below.
            ConfigurationUserLevel userLevel = ConfigurationUserLevel.PerUserRoamingAndLocal;

            try
            {
                Configuration configuration = ConfigurationManager.OpenExeConfiguration(userLevel);

                var configFile = configuration.FilePath;
                var backupFile = configFile + "_";

                // File.Copy without overwrite throws when the target exists, so any old backup is
                // deleted first; this refreshes the backup on every start.
                if (File.Exists(backupFile))
                {
                    File.Delete(backupFile);
                }
                if (File.Exists(configFile))
                {
                    File.Copy(configFile, backupFile);
                }
            }
            catch (ConfigurationErrorsException ex)
            {
                // Reached when the configuration can't be parsed: the broken file is kept with a
                // "_bad" suffix, replacing any earlier one, because File.Move also fails when its
                // target exists.
                var badConfigFile = ex.Filename + "_bad";
                if (File.Exists(badConfigFile))
                {
                    File.Delete(badConfigFile);
                }
                File.Move(ex.Filename, badConfigFile);

                var backupFile = ex.Filename + "_";
                // With a backup present it is copied into place and reopened; without one the file
                // is reopened from scratch and Upgrade pulls settings forward. Both paths set err,
                // which is shown at the end of the constructor.
                if (File.Exists(backupFile))
                {
                    err = StringTable.GetString(-648317242) + ex.Filename + StringTable.GetString(-648317210);

                    File.Copy(backupFile, ex.Filename);

                    ConfigurationManager.OpenExeConfiguration(userLevel);
                }
                else
                {
                    err = StringTable.GetString(-648317242) + ex.Filename + StringTable.GetString(-648317367);

                    ConfigurationManager.OpenExeConfiguration(userLevel);

                    FRStack.Properties.Settings.Default.Upgrade();
                }
            }

            // Upgrade copies values from the previous settings version; the flag is then cleared
            // and saved so the copy is not repeated on later starts.
            if (FRStack.Properties.Settings.Default.UpgradeRequired)
            {
                FRStack.Properties.Settings.Default.Upgrade();
                FRStack.Properties.Settings.Default.UpgradeRequired = false;
                FRStack.Properties.Settings.Default.Save();
            }

            // Controls must exist before Instance is published and before the collections and
            // DataContext below are set.
            InitializeComponent();

            //  Pick up the Global Singleton
            Instance = this;

            SliceMeter = new ConcurrentDictionary<int, float>();

            FRButtonInfo.LoadButtonStyles();

            var gclientsComparison = Comparer<GUIClient>.Create((a, b) => a.Station.CompareTo(b.Station));

            guiClients =  new SortedObservableCollection<GUIClient>(gclientsComparison);

            // WorkingFreqs is assigned under the same lock that other users of the collection take
            // through WorkingFreqsLock.
            lock(WorkingFreqsLock)
            {
                var comparison = Comparer<BandFreqModeTime>.Create((a, b) => a.dt.CompareTo(b.dt));
                WorkingFreqs = new SortedObservableCollection<BandFreqModeTime>(comparison);
            }


            var commonappdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            // Program name and IsGUI are set before API.Init so the library starts with them.
            Flex.Smoothlake.FlexLib.API.ProgramName = StringTable.GetString(-648319776);

            Flex.Smoothlake.FlexLib.API.IsGUI = false;

            Flex.Smoothlake.FlexLib.API.Init();

            // *** Start SmartLink
            smartLinkWan = new SmartLinkWan();
            // The handler is attached before InitWan so that changes raised during start-up are
            // seen.
            smartLinkWan.PropertyChanged += SmartLinkWan_PropertyChanged;

            smartLinkWan.InitWan();

            var asName_ = new AssemblyInfo(System.Reflection.Assembly.GetAssembly(typeof(MainWindow)));

            // Despite the variable name, the folder sits under the per-user roaming
            // ApplicationData path, with spaces in company and product title turned into
            // underscores; "My Co" becomes "My_Co".
            bandstackFolder = System.IO.Path.Combine(commonappdata, asName_.Company.Replace(' ', '_'), asName_.ProductTitle.Replace(' ', '_'));

            if (!System.IO.Directory.Exists(bandstackFolder))
            {
                System.IO.Directory.CreateDirectory(bandstackFolder);
            }

            bandstackpath = Path.Combine(bandstackFolder, startInf.GetBandStackFile());

            // When the configured band stack file is missing and its name differs, ignoring case,
            // from the default name, the user is offered a copy of the default-named file; it is
            // copied only on Yes.
            if (!System.IO.File.Exists(bandstackpath) && string.Compare(startInf.GetBandStackFile(), StringTable.GetString(-648317393), true) != 0)
            {
                var oldbandstack = Path.Combine(bandstackFolder, StringTable.GetString(-648317393));

                if (System.IO.File.Exists(oldbandstack))
                {
                    MessageDialog messageWindow = new MessageDialog();

                    var result_ = messageWindow.Show(StringTable.GetString(-648317478) + startInf.GetBandStackFile() + StringTable.GetString(-648317495), StringTable.GetString(-648317505), MessageBoxButton.YesNo, MessageBoxImage.Question);


                    if (result_ == System.Windows.Forms.DialogResult.Yes)
                    {
                        System.IO.File.Copy(oldbandstack, bandstackpath);
                    }

                }
            }

            try
            {
                // A failed load is logged with event id 500 and not rethrown, so the window still
                // opens.
                SharedModel.Instance.bandstacks.Load(bandstackpath, true);
            }
            catch (Exception loadEx)
            {
                mainLog?.TraceEvent(TraceEventType.Error, 500, $"Something bad happened when trying to load bandstack.xml at '{bandstackpath}': {loadEx.Message}");
            }

            // Bindings in the XAML resolve against this window's own properties, including the
            // dependency properties above.
            this.DataContext = this;

            ConstructContextMenus();



            // The configuration repair message is shown only after the window and its state are
            // fully built.
            if (err != null)
            {
                var bb = new MessageDialog(0);
                bb.Show(err, StringTable.GetString(-648317630), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
