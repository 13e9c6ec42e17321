/*
 * Builds the main window's whole visual tree in code rather than from markup, and keeps a field
 * for each control the rest of the class needs to reach. InitializeComponent hooks the window's
 * lifecycle events, sets a DockPanel as the window's Content and fills it with four parts. The
 * first three are a menu bar, a scrolling strip of items and a stack of meters, each docked to the
 * top in that order. A tab control is added last and takes the remaining space. Small helpers
 * create each menu item, numeric box, meter row and tab, wire its handler and append it to its
 * parent, so call order is display order.
 */
using FRStack.Controls;
using FRStack.SPE;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace FRStack
{
    public partial class MainWindow : Window, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Set to this at the start of InitializeComponent, so window events are subscribed through
        /// it.
        /// </summary>
        internal MainWindow parentWindow;
        internal DockPanel mainDock;
        internal Menu mainMenu;
        internal MenuItem bandsMenu;
        internal MenuItem bandSelectMenu;
        internal MenuItem modeMenu;
        internal MenuItem memoryMenu;
        internal MenuItem spotMenu;
        internal MenuItem sliceMenu;
        internal MenuItem antennaMenu;
        internal MenuItem ampMenu;
        internal MenuItem tunerMenu;
        internal MenuItem rotorMenu;
        internal MenuItem txBandMenu;
        internal MenuItem logMenu;
        internal MenuItem autoShrinkMenu;
        internal MenuItem aboutMenu;
        internal MenuItem exitMenu;
        internal MenuItem saveMenu;
        internal MenuItem loadMenu;
        internal MenuItem openMenu;
        internal MenuItem closeMenu;
        internal MenuItem resetMenu;
        internal MenuItem startupMenu;
        internal MenuItem trayMenu;
        internal MenuItem updateMenu;
        internal MenuItem profileMenu;
        internal MenuItem filterMenu;
        internal MenuItem displayMenu;
        internal MenuItem layoutMenu;
        internal MenuItem themeMenu;
        internal MenuItem fontMenu;
        internal MenuItem colorMenu;
        internal MenuItem audioMenu;
        internal MenuItem serialMenu;
        internal MenuItem networkMenu;
        internal MenuItem autoConnectMenuItem;
        internal MenuItem connectMenuItem;
        internal MenuItem alarmMenu;
        internal MenuItem hotkeyMenu;
        internal MenuItem macroMenu;
        internal MenuItem gainMenu;
        internal MenuItem powerMenu;
        internal MenuItem volumeMenu;
        internal MenuItem toneMenu;
        internal MenuItem keyerMenu;
        internal MenuItem cwMenu;
        internal MenuItem ssbMenu;
        internal MenuItem digitalMenu;
        internal MenuItem fmMenu;
        internal MenuItem amMenu;
        internal MenuItem loggerMenu;
        internal MenuItem exportMenu;
        internal MenuItem importMenu;
        internal MenuItem backupMenu;
        internal MenuItem restoreMenu;
        internal MenuItem debugMenu;
        internal MenuItem traceMenu;
        internal MenuItem statusMenu;
        internal MenuItem pingMenu;
        internal MenuItem sweepMenu;
        internal MenuItem scanMenu;
        internal MenuItem probeMenu;
        internal MenuItem stackMenu;
        internal MenuItem plotMenu;
        internal MenuItem chartMenu;
        internal MenuItem gridMenu;
        internal MenuItem zoomMenu;
        internal MenuItem panMenu;
        internal MenuItem centerMenu;
        internal MenuItem stepMenu;
        internal MenuItem lockMenu;
        internal MenuItem unlockMenu;
        internal MenuItem muteMenu;
        internal MenuItem splitMenu;
        internal MenuItem ritMenu;
        internal MenuItem xitMenu;
        internal MenuItem txMenu;
        internal MenuItem rxMenu;
        internal MenuItem dualMenu;
        internal MenuItem quickMenu;
        internal MenuItem recentMenu;
        internal MenuItem favoriteMenu;
        internal MenuItem presetMenu;
        internal MenuItem scheduleMenu;
        internal MenuItem queueMenu;
        internal MenuItem cacheMenu;
        internal MenuItem syncMenu;
        internal MenuItem cloudMenu;
        internal MenuItem remoteMenu;
        internal MenuItem localMenu;
        internal MenuItem clientMenu;
        internal MenuItem serverMenu;
        internal MenuItem toolMenu;
        internal MenuItem optionMenu;
        internal MenuItem settingMenu;
        internal MenuItem advancedMenu;
        internal MenuItem basicMenu;
        internal MenuItem expertMenu;
        internal MenuItem legacyMenu;
        internal MenuItem betaMenu;
        internal MenuItem unitsMenu;
        internal MenuItem metricMenu;
        internal MenuItem imperialMenu;
        internal MenuItem languageMenu;
        internal MenuItem regionMenu;
        internal MenuItem shortcutMenu;
        internal MenuItem windowMenu;
        internal MenuItem panelMenu;
        internal MenuItem paneMenu;
        internal MenuItem tabMenu;
        internal MenuItem groupMenu;
        internal MenuItem columnMenu;
        internal MenuItem rowMenu;
        internal MenuItem headerMenu;
        internal MenuItem footerMenu;
        internal MenuItem sidebarMenu;
        internal MenuItem toolbarMenu;
        internal MenuItem statusbarMenu;
        internal MenuItem dockMenu;
        internal MenuItem floatMenu;
        internal MenuItem pinMenu;
        internal MenuItem snapMenu;
        internal MenuItem snapshotMenu;
        internal MenuItem captureMenu;
        internal MenuItem recordMenu;
        internal MenuItem playbackMenu;
        internal MenuItem bookmarkMenu;
        internal MenuItem noteMenu;
        internal MenuItem commentMenu;
        internal MenuItem tagMenu;
        internal MenuItem badgeMenu;
        /// <summary>
        /// Hosts a plain ItemsControl whose menu items sit outside the main menu bar.
        /// </summary>
        internal ScrollViewer menuScroller;
        internal MenuItem labelMenu;
        internal MenuItem iconMenu;
        internal MenuItem imageMenu;
        internal MenuItem videoMenu;
        internal MenuItem soundMenu;
        internal MenuItem voiceMenu;
        internal MenuItem musicMenu;
        internal MenuItem chatMenu;
        internal MenuItem mailMenu;
        internal MenuItem alertMenu;
        internal MenuItem noticeMenu;
        internal MenuItem messageMenu;
        internal MenuItem pollMenu;
        internal MenuItem surveyMenu;
        internal MenuItem reportMenu;
        internal MenuItem chartPanelMenu;
        internal MenuItem printMenu;
        internal MenuItem previewMenu;
        internal ComboBox clientComboBox;
        internal Grid meterHostGrid;
        internal Border sliceBorder;
        /// <summary>
        /// The third meter row pairs meterGrid2 with the dualBand bar, slider and label. The fourth
        /// row's grid is dualBandGrid, so match rows by construction order rather than by name.
        /// </summary>
        internal Grid meterGrid0;
        internal Rectangle meterBar0;
        internal Slider meterSlider0;
        internal Label meterLabel0;
        internal Grid meterGrid1;
        internal Rectangle meterBar1;
        internal Slider meterSlider1;
        internal Label meterLabel1;
        internal Grid meterGrid2;
        internal Rectangle dualBandBar;
        internal Slider dualBandSlider;
        internal Label dualBandLabel;
        internal Grid dualBandGrid;
        internal Rectangle meterBar3;
        internal Slider meterSlider3;
        internal Label meterLabel3;
        internal Grid meterGrid4;
        internal Rectangle meterBar4;
        internal Slider meterSlider4;
        internal Label meterLabel4;
        internal Grid meterGrid5;
        internal Rectangle meterBar5;
        internal Slider meterSlider5;
        internal Label meterLabel5;
        internal Grid meterGrid6;
        internal Rectangle meterBar6;
        internal Slider meterSlider6;
        internal Label meterLabel6;
        internal Grid meterGrid7;
        internal Rectangle meterBar7;
        internal Slider meterSlider7;
        internal Label meterLabel7;
        /// <summary>
        /// Must be assigned before any AddTab call, because AddTab adds straight into it.
        /// </summary>
        internal TabControl mainTabControl;
        internal ScrollViewer bandScroller;
        internal ScrollViewer modeScroller;
        internal ScrollViewer memoryScroller;
        internal ScrollViewer spotScroller;
        internal ScrollViewer sliceScroller;
        internal ScrollViewer antennaScroller;
        internal ScrollViewer ampScroller;
        internal ScrollViewer tunerScroller;
        internal RadioMemoryGrid memoryGrid;
        internal SPEPanel spePanel;

        /// <summary>
        /// Subscribes the window events before any controls exist: Activated calls
        /// onRestoreRequested and Deactivated calls onShrinkRequested. Several handlers are shared.
        /// For example, SetFilterSharpnessMenuItem_Click is attached to twelve items, so the
        /// clicked item passed as sender is all that tells them apart. No item gets a Header here.
        /// The eleven scan-option items, the stop item, the two submenu-building items and every
        /// numeric box are kept in no field, so they can be reached only through mainMenu.Items.
        /// Moving any of these calls also moves that control's position in the menu.
        /// </summary>
        public void InitializeComponent()
        {
            parentWindow = this;
            parentWindow.Loaded += MainWindow_Loaded;
            parentWindow.Closing += MainWindow_Closing;
            parentWindow.Closed += MainWindow_Closed;
            parentWindow.Activated += onRestoreRequested;
            parentWindow.Deactivated += onShrinkRequested;

            mainDock = new DockPanel();
            Content = mainDock;

            mainMenu = new Menu();
            DockPanel.SetDock(mainMenu, Dock.Top);
            mainDock.Children.Add(mainMenu);

            #region Menu Bar
            bandsMenu = AddMenuItem(mainMenu, OpenBandstacksMenuItem_Click);
            bandSelectMenu = AddMenuItem(mainMenu, SaveBandstacksMenuItem_Click);
            modeMenu = AddMenuItem(mainMenu, ModeMenuItem_Click);
            memoryMenu = AddMenuItem(mainMenu);
            spotMenu = AddMenuItem(mainMenu, MiniWindow2MenuItem_Click);
            sliceMenu = AddMenuItem(mainMenu, MeterWindowMenuItem_Click);
            antennaMenu = AddMenuItem(mainMenu, CwxWindowMenuItem_Click);
            ampMenu = AddMenuItem(mainMenu, SpeWindowMenuItem_Click);
            tunerMenu = AddMenuItem(mainMenu, KpaWindowMenuItem_Click);
            rotorMenu = AddMenuItem(mainMenu, SteppIrWindowMenuItem_Click);
            txBandMenu = AddMenuItem(mainMenu, TxBandWindowMenuItem_Click);
            logMenu = AddMenuItem(mainMenu, LogMenuItem_Click);
            autoShrinkMenu = AddMenuItem(mainMenu, ToggleAutoShrink);
            aboutMenu = AddMenuItem(mainMenu, PlotWindowMenuItem_Click);
            exitMenu = AddMenuItem(mainMenu);
            saveMenu = AddMenuItem(mainMenu, onEditProgramsClick);
            loadMenu = AddMenuItem(mainMenu);
            openMenu = AddMenuItem(mainMenu, RadioClearSpots_Click);
            closeMenu = AddMenuItem(mainMenu, RadioSpotsFavClr_Click);
            resetMenu = AddMenuItem(mainMenu, RadioSpotsFav_Click);
            startupMenu = AddMenuItem(mainMenu, RadioSpotsMem_Click);
            trayMenu = AddMenuItem(mainMenu, TrayMenuItem_Click);
            updateMenu = AddMenuItem(mainMenu, UpdateMenuItem_Click);
            profileMenu = AddMenuItem(mainMenu, ProfileMenuItem_Click);
            filterMenu = AddMenuItem(mainMenu);
            displayMenu = AddMenuItem(mainMenu, ShowAntennaLabelsMenuItem_Click);
            layoutMenu = AddMenuItem(mainMenu, ShowBandLabelsMenuItem_Click);
            themeMenu = AddMenuItem(mainMenu);
            fontMenu = AddMenuItem(mainMenu);
            fontMenu.Checked += FontMenuItem_Checked;
            fontMenu.Unchecked += FontMenuItem_Unchecked;
            colorMenu = AddMenuItem(mainMenu, ShortcutEditorMenuItem_Click);
            audioMenu = AddMenuItem(mainMenu, OptionsMenuItem_Click);
            serialMenu = AddMenuItem(mainMenu);
            serialMenu.SubmenuOpened += OnAutoConnectMenuOpened;
            networkMenu = AddMenuItem(mainMenu, NetworkMenuItem_Click);
            autoConnectMenuItem = AddMenuItem(mainMenu, AutoConnectMenuItem_Click);
            connectMenuItem = AddMenuItem(mainMenu, RadioDisconnectMenuItem_Click);
            alarmMenu = AddMenuItem(mainMenu, OnDisconnectClientClick);
            hotkeyMenu = AddMenuItem(mainMenu, HotkeyMenuItem_Click);
            macroMenu = AddMenuItem(mainMenu);
            gainMenu = AddMenuItem(mainMenu, AddSliceMenuItem_Click);
            powerMenu = AddMenuItem(mainMenu);
            volumeMenu = AddMenuItem(mainMenu);
            toneMenu = AddMenuItem(mainMenu);
            keyerMenu = AddMenuItem(mainMenu);
            cwMenu = AddMenuItem(mainMenu);
            ssbMenu = AddMenuItem(mainMenu);
            digitalMenu = AddMenuItem(mainMenu);
            fmMenu = AddMenuItem(mainMenu);
            amMenu = AddMenuItem(mainMenu);
            loggerMenu = AddMenuItem(mainMenu);
            exportMenu = AddMenuItem(mainMenu);
            AddNumericTextBox(mainMenu);
            AddNumericTextBox(mainMenu);
            importMenu = AddMenuItem(mainMenu);
            importMenu.SubmenuOpened += MicInputMenu_SubmenuOpened;
            backupMenu = AddMenuItem(mainMenu);
            restoreMenu = AddMenuItem(mainMenu);
            debugMenu = AddMenuItem(mainMenu);
            traceMenu = AddMenuItem(mainMenu);
            statusMenu = AddMenuItem(mainMenu);
            pingMenu = AddMenuItem(mainMenu);
            sweepMenu = AddMenuItem(mainMenu, (s, e) => new TunerWindow(fradio) { Owner = this }.Show());
            scanMenu = AddMenuItem(mainMenu);
            probeMenu = AddMenuItem(mainMenu);
            stackMenu = AddMenuItem(mainMenu);
            plotMenu = AddMenuItem(mainMenu);
            chartMenu = AddMenuItem(mainMenu);
            AddNumericTextBox(mainMenu);
            gridMenu = AddMenuItem(mainMenu);
            AddNumericTextBox(mainMenu);
            zoomMenu = AddMenuItem(mainMenu);
            panMenu = AddMenuItem(mainMenu, AtuTuneStartMenuItem_Click);
            centerMenu = AddMenuItem(mainMenu, AtuTuneBypassMenuItem_Click);
            stepMenu = AddMenuItem(mainMenu);
            lockMenu = AddMenuItem(mainMenu, AtuClearMemoriesMenuItem_Click);
            unlockMenu = AddMenuItem(mainMenu);
            muteMenu = AddMenuItem(mainMenu);
            splitMenu = AddMenuItem(mainMenu);
            ritMenu = AddMenuItem(mainMenu);
            AddNumericTextBox(mainMenu);
            xitMenu = AddMenuItem(mainMenu);
            AddNumericTextBox(mainMenu);
            txMenu = AddMenuItem(mainMenu);
            AddNumericTextBox(mainMenu);
            rxMenu = AddMenuItem(mainMenu);
            AddNumericTextBox(mainMenu);
            dualMenu = AddMenuItem(mainMenu);
            AddNumericTextBox(mainMenu);
            quickMenu = AddMenuItem(mainMenu);
            AddNumericTextBox(mainMenu);
            recentMenu = AddMenuItem(mainMenu);
            favoriteMenu = AddMenuItem(mainMenu);
            presetMenu = AddMenuItem(mainMenu);
            AddNumericTextBox(mainMenu);
            scheduleMenu = AddMenuItem(mainMenu);
            queueMenu = AddMenuItem(mainMenu);
            cacheMenu = AddMenuItem(mainMenu);
            syncMenu = AddMenuItem(mainMenu, SetFilterSharpnessMenuItem_Click);
            cloudMenu = AddMenuItem(mainMenu, SetFilterSharpnessMenuItem_Click);
            remoteMenu = AddMenuItem(mainMenu, SetFilterSharpnessMenuItem_Click);
            localMenu = AddMenuItem(mainMenu, SetFilterSharpnessMenuItem_Click);
            clientMenu = AddMenuItem(mainMenu);
            serverMenu = AddMenuItem(mainMenu);
            toolMenu = AddMenuItem(mainMenu, SetFilterSharpnessMenuItem_Click);
            optionMenu = AddMenuItem(mainMenu, SetFilterSharpnessMenuItem_Click);
            settingMenu = AddMenuItem(mainMenu, SetFilterSharpnessMenuItem_Click);
            advancedMenu = AddMenuItem(mainMenu, SetFilterSharpnessMenuItem_Click);
            basicMenu = AddMenuItem(mainMenu);
            expertMenu = AddMenuItem(mainMenu);
            legacyMenu = AddMenuItem(mainMenu, SetFilterSharpnessMenuItem_Click);
            betaMenu = AddMenuItem(mainMenu, SetFilterSharpnessMenuItem_Click);
            unitsMenu = AddMenuItem(mainMenu, SetFilterSharpnessMenuItem_Click);
            metricMenu = AddMenuItem(mainMenu, SetFilterSharpnessMenuItem_Click);
            imperialMenu = AddMenuItem(mainMenu);
            languageMenu = AddMenuItem(mainMenu, DisableStartOffset_Click);

            var frequencyBox = new TextBox();
            frequencyBox.PreviewKeyDown += EnterKeyAsTab_PreviewKeyDown;
            frequencyBox.PreviewTextInput += FrequencyInput_PreviewTextInput;
            mainMenu.Items.Add(frequencyBox);

            regionMenu = AddMenuItem(mainMenu);
            shortcutMenu = AddMenuItem(mainMenu);
            windowMenu = AddMenuItem(mainMenu, CommandWindowMenuItem_Click);
            panelMenu = AddMenuItem(mainMenu, SendRadioCommandMenuItem_Click);
            paneMenu = AddMenuItem(mainMenu, SendRadioCommandMenuItem_Click);
            tabMenu = AddMenuItem(mainMenu, SendRadioCommandMenuItem_Click);
            groupMenu = AddMenuItem(mainMenu, OnRebootRadioClick);
            columnMenu = AddMenuItem(mainMenu);
            rowMenu = AddMenuItem(mainMenu);
            headerMenu = AddMenuItem(mainMenu);
            footerMenu = AddMenuItem(mainMenu);
            sidebarMenu = AddMenuItem(mainMenu);
            toolbarMenu = AddMenuItem(mainMenu, RadioMuteAllSlicesMenuItem_Click);
            statusbarMenu = AddMenuItem(mainMenu);
            dockMenu = AddMenuItem(mainMenu);
            floatMenu = AddMenuItem(mainMenu, MiniWindowMenuItem_Click);
            pinMenu = AddMenuItem(mainMenu);
            pinMenu.SubmenuOpened += AmplifierMenuOpening;
            snapMenu = AddMenuItem(mainMenu);
            snapMenu.SubmenuOpened += TunerGeniusMenu_SubmenuOpened;
            snapMenu.SubmenuClosed += DebugSubmenu_SubmenuOpened;
            snapshotMenu = AddMenuItem(mainMenu);

            for (int i = 0; i < 4; i++)
                AddMenuItem(mainMenu, ScanOptionA_Click);
            for (int i = 0; i < 4; i++)
                AddMenuItem(mainMenu, ScanOptionB_Click);
            for (int i = 0; i < 3; i++)
                AddMenuItem(mainMenu, ScanOptionC_Click);
            AddMenuItem(mainMenu, ScanStopMenuItem_Click);
            AddMenuItem(mainMenu).SubmenuOpened += RadioSubmenu_SubmenuOpened;
            AddMenuItem(mainMenu).SubmenuOpened += BuildRadioFunctionMenu;

            captureMenu = AddMenuItem(mainMenu);
            recordMenu = AddMenuItem(mainMenu, TuneMenuItem_Click);
            playbackMenu = AddMenuItem(mainMenu, FirstHelpWindowMenuItem_Click);
            bookmarkMenu = AddMenuItem(mainMenu, SecondHelpWindowMenuItem_Click);
            noteMenu = AddMenuItem(mainMenu, ThirdHelpWindowMenuItem_Click);
            commentMenu = AddMenuItem(mainMenu, OpenWebsiteMenuItem_Click);
            tagMenu = AddMenuItem(mainMenu, LicenseMenuItem_Click);
            badgeMenu = AddMenuItem(mainMenu, AboutMenuItem_Click);
            #endregion

            #region Scrolling Menu
            menuScroller = new ScrollViewer();
            DockPanel.SetDock(menuScroller, Dock.Top);
            mainDock.Children.Add(menuScroller);

            var scrollerItems = new ItemsControl();
            menuScroller.Content = scrollerItems;

            labelMenu = AddMenuItem(scrollerItems, AddSliceMenuItem_Click);
            iconMenu = AddMenuItem(scrollerItems, AddPanMenuItem_Click);
            imageMenu = AddMenuItem(scrollerItems);
            videoMenu = AddMenuItem(scrollerItems);
            soundMenu = AddMenuItem(scrollerItems);
            voiceMenu = AddMenuItem(scrollerItems);
            musicMenu = AddMenuItem(scrollerItems);
            chatMenu = AddMenuItem(scrollerItems);
            mailMenu = AddMenuItem(scrollerItems);
            alertMenu = AddMenuItem(scrollerItems, RadioMuteAllSlicesMenuItem_Click);
            noticeMenu = AddMenuItem(scrollerItems);
            messageMenu = AddMenuItem(scrollerItems);
            pollMenu = AddMenuItem(scrollerItems);
            surveyMenu = AddMenuItem(scrollerItems);
            reportMenu = AddMenuItem(scrollerItems, AtuTuneStartMenuItem_Click);
            chartPanelMenu = AddMenuItem(scrollerItems, AtuTuneBypassMenuItem_Click);
            printMenu = AddMenuItem(scrollerItems);
            previewMenu = AddMenuItem(scrollerItems, AtuClearMemoriesMenuItem_Click);

            clientComboBox = new ComboBox();
            clientComboBox.SelectionChanged += ClientComboBox_SelectionChanged;
            scrollerItems.Items.Add(clientComboBox);
            #endregion

            #region Meters
            meterHostGrid = new Grid();
            DockPanel.SetDock(meterHostGrid, Dock.Top);
            mainDock.Children.Add(meterHostGrid);

            sliceBorder = new Border();
            meterHostGrid.Children.Add(sliceBorder);

            var meters = new StackPanel();
            sliceBorder.Child = meters;

            meterGrid0 = new Grid();
            meterBar0 = new Rectangle();
            meterSlider0 = new Slider();
            meterLabel0 = new Label();
            meters.Children.Add(BuildMeter(meterGrid0, meterBar0, meterSlider0, meterLabel0));

            meterGrid1 = new Grid();
            meterBar1 = new Rectangle();
            meterSlider1 = new Slider();
            meterLabel1 = new Label();
            meters.Children.Add(BuildMeter(meterGrid1, meterBar1, meterSlider1, meterLabel1));

            meterGrid2 = new Grid();
            dualBandBar = new Rectangle();
            dualBandSlider = new Slider();
            dualBandLabel = new Label();
            meters.Children.Add(BuildMeter(meterGrid2, dualBandBar, dualBandSlider, dualBandLabel));

            dualBandGrid = new Grid();
            meterBar3 = new Rectangle();
            meterSlider3 = new Slider();
            meterLabel3 = new Label();
            meters.Children.Add(BuildMeter(dualBandGrid, meterBar3, meterSlider3, meterLabel3));

            meterGrid4 = new Grid();
            meterBar4 = new Rectangle();
            meterSlider4 = new Slider();
            meterLabel4 = new Label();
            meters.Children.Add(BuildMeter(meterGrid4, meterBar4, meterSlider4, meterLabel4));

            meterGrid5 = new Grid();
            meterBar5 = new Rectangle();
            meterSlider5 = new Slider();
            meterLabel5 = new Label();
            meters.Children.Add(BuildMeter(meterGrid5, meterBar5, meterSlider5, meterLabel5));

            meterGrid6 = new Grid();
            meterBar6 = new Rectangle();
            meterSlider6 = new Slider();
            meterLabel6 = new Label();
            meters.Children.Add(BuildMeter(meterGrid6, meterBar6, meterSlider6, meterLabel6));

            meterGrid7 = new Grid();
            meterBar7 = new Rectangle();
            meterSlider7 = new Slider();
            meterLabel7 = new Label();
            meters.Children.Add(BuildMeter(meterGrid7, meterBar7, meterSlider7, meterLabel7));
            #endregion

            #region Tabs
            mainTabControl = new TabControl();
            mainDock.Children.Add(mainTabControl);

            bandScroller = new ScrollViewer();
            var bandContext = new ContextMenu();
            AddMenuItem(bandContext, BandMenuItemA_Click);
            AddMenuItem(bandContext, BandMenuItemC_Click);
            AddMenuItem(bandContext, BandMenuItemB_Click);
            bandScroller.ContextMenu = bandContext;
            AddTab(bandScroller);

            modeScroller = new ScrollViewer();
            var modeContext = new ContextMenu();
            AddMenuItem(modeContext, ModeContextMenuItem_Click);
            modeScroller.ContextMenu = modeContext;
            AddTab(modeScroller);

            memoryScroller = new ScrollViewer();
            var memoryContext = new ContextMenu();
            AddMenuItem(memoryContext, UpdateFavorites_Click);
            AddMenuItem(memoryContext, UpdateFavorites_Click);
            memoryScroller.ContextMenu = memoryContext;
            AddTab(memoryScroller);

            spotScroller = new ScrollViewer();
            var spotContext = new ContextMenu();
            AddMenuItem(spotContext, SpotContextMenuItemA_Click);
            AddMenuItem(spotContext, SpotContextMenuItemB_Click);
            spotScroller.ContextMenu = spotContext;
            AddTab(spotScroller);

            sliceScroller = new ScrollViewer();
            AddTab(sliceScroller);

            antennaScroller = new ScrollViewer();
            var antennaContext = new ContextMenu();
            AddMenuItem(antennaContext, onSaveTxProfileClick);
            antennaScroller.ContextMenu = antennaContext;
            AddTab(antennaScroller);

            ampScroller = new ScrollViewer();
            var ampContext = new ContextMenu();
            AddMenuItem(ampContext, onSaveMicProfileClick);
            ampScroller.ContextMenu = ampContext;
            AddTab(ampScroller);

            tunerScroller = new ScrollViewer();
            var tunerContext = new ContextMenu();
            AddMenuItem(tunerContext, onSaveGlobalProfileClick);
            tunerScroller.ContextMenu = tunerContext;
            AddTab(tunerScroller);

            memoryGrid = new RadioMemoryGrid();
            AddTab(memoryGrid);

            spePanel = new SPEPanel();
            spePanel.OffClick += SPEClosePort_Click;
            spePanel.OnClick += SPEOpenPort_Click;
            spePanel.TuneClick += SPEAmpTune_Click;
            AddTab(spePanel);
            #endregion
        }

        /// <summary>
        /// Accepts any ItemsControl, so the same helper fills the Menu, the scrolling ItemsControl
        /// and each tab's ContextMenu. If click is null, the item is created without a Click
        /// handler. This lets callers attach SubmenuOpened or Checked handlers to the returned item
        /// instead.
        /// </summary>
        private MenuItem AddMenuItem(ItemsControl parent, RoutedEventHandler click = null)
        {
            var item = new MenuItem();
            // Skipping the subscription for null keeps handler-less items inert instead of failing
            // on a null delegate call.
            if (click != null)
                item.Click += click;
            // Appending, not inserting, is what ties an item's position to the order of calls in
            // InitializeComponent.
            parent.Items.Add(item);
            // Returned so the caller can store it in a field or chain further event subscriptions
            // onto it.
            return item;
        }

        /// <summary>
        /// Creates an inline text box in a menu. It gets the shared Enter-as-Tab key handler and
        /// the numeric input filter, whereas the frequency box uses a different text filter. Every
        /// caller in InitializeComponent discards the return value.
        /// </summary>
        private TextBox AddNumericTextBox(ItemsControl parent)
        {
            var box = new TextBox();
            // PreviewKeyDown runs before the TextBox handles the key, so the Enter-as-Tab handler
            // can act on Enter first.
            box.PreviewKeyDown += EnterKeyAsTab_PreviewKeyDown;
            // PreviewTextInput sees each typed character before it reaches the text, which lets
            // the numeric filter reject it.
            box.PreviewTextInput += NumericInput_PreviewTextInput;
            parent.Items.Add(box);
            return box;
        }

        /// <summary>
        /// Static because it only assembles controls it is given. It returns the same grid so the
        /// caller can add it to the meter stack in one expression.
        /// </summary>
        private static Grid BuildMeter(Grid grid, Rectangle bar, Slider slider, Label label)
        {
            // With no rows or columns defined, all three children share one cell. Later children
            // draw on top, so the label covers the slider and the slider covers the bar.
            grid.Children.Add(bar);
            grid.Children.Add(slider);
            grid.Children.Add(label);
            return grid;
        }

        /// <summary>
        /// Wraps content in a new TabItem with no header and appends it, so tab order follows call
        /// order. It throws NullReferenceException if mainTabControl is still null.
        /// </summary>
        private void AddTab(UIElement content)
        {
            mainTabControl.Items.Add(new TabItem { Content = content });
        }
    }
}
