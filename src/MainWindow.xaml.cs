/*
 * Hosts the main window of a diagram editor that runs its diagram as a cyclic control program
 * against a shared memory map. The constructor loads preferences, builds the model, tools and
 * commands, binds automation bits and a float of the memory map, and starts two dispatcher timers.
 * One timer runs a cycle in UpdateDiagram on each tick, and the other pushes logged text to the
 * view. Pallet mouse handlers advance currentItemsPalletState, and myDiagram_PreviewMouseMove
 * creates, drags and places the node. Memory map name events keep the tag lists, reserved
 * addresses and node descriptions aligned.
 */
using Common;
using ControlIO.Engine;
using ControlIO.Plugins;
using log4net;
using Microsoft.Shell;
using Northwoods.GoXam;
using Northwoods.GoXam.Model;
using Northwoods.GoXam.Tool;
using RG.ControlIO.Analytics.Data;
using RG.ControlIO.Analytics.Helpers;
using RG.ControlIO.Analytics.Tracking;
using RG.ControlIO.CommonClasses;
using RG.ControlIO.Commands;
using RG.ControlIO.Global;
using RG.ControlIO.Nodes;
using RG.ControlIO.Nodes.MemMap.Inputs;
using RG.ControlIO.Nodes.MemMap.InternalMemories;
using RG.ControlIO.Nodes.MemMap.Outputs;
using RG.ControlIO.Nodes.Plugins;
using RG.ControlIO.Nodes.Sources;
using RG.ControlIO.Nodes.Utilities;
using RG.ControlIO.Types;
using RG.ControlIO.UserControls;
using Xceed.Wpf.Toolkit.Core.Input;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;

using Engine = ControlIO.Engine;

namespace RG.ControlIO {
    public partial class  ControlIO : Window {	
        #region Class Atributes

        /// <summary>
        /// Receives every entry written through WriteLoggerInfo, WriteLoggerError and the
        /// CreateNode error path.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(ControlIO));
        private static ControlIO instance;

        /// <summary>
        /// Builds a window on first use if none exists. The constructor also stores itself here, so
        /// the window the application creates is the one returned.
        /// </summary>
        public static ControlIO Instance {
            get {
                if(instance == null) {
                    instance = new ControlIO();
                }
                return instance;
            }
        }

        /// <summary>
        /// Nodes are stored as GraphLinksModelNodeData&lt;string&gt; and links as BaseLinkData; the
        /// constructor sets From, To and NodeType as the model's link and category paths.
        /// </summary>
        public Northwoods.GoXam.Model.GraphLinksModel<Northwoods.GoXam.Model.GraphLinksModelNodeData<string>, string,
            string, BaseLinkData> model;

        /// <summary>
        /// Ticks UpdateDiagram, which performs one execution cycle per tick.
        /// </summary>
        public DispatcherTimer mainTimer;
        public DispatcherTimer updateLoggerTimer;
        /// <summary>
        /// Milliseconds between the starts of two consecutive UpdateDiagram ticks, not the time one
        /// cycle's work takes.
        /// </summary>
        public long mainCycleRealDuration;
        public XElement serializationXML;
        /// <summary>
        /// The node most recently created from a pallet or by paste. Drag handling moves it while
        /// the pallet state is Moving.
        /// </summary>
        public Node currentNode;
        /// <summary>
        /// Counts single steps in debugging; DebuggingMode resets it to 0 once it reaches the
        /// number of links.
        /// </summary>
        public int linksExecutedOnDebugCount;  

        /// <summary>
        /// Set by DoStep and by reset handling; each true value lets DebuggingMode perform exactly
        /// one step, which clears it.
        /// </summary>
        public bool doNextStep;
        /// <summary>
        /// Makes the next UpdateDiagram tick reset every node instead of running a normal cycle.
        /// </summary>
        public bool doReset;
       
        public GlobalBindingProperties globalBindingProperties;
        private WindowBehaviorFixes windowBehavior;

        // Auto control mechanisms
        private MemoryBit controlRunningMem;
        /// <summary>
        /// The output bits mirror local run, pause and reset actions. The input bits at the same
        /// addresses drive those actions from outside while IsSyncFactory is on. Each prev field
        /// holds last cycle's input value for edge detection.
        /// </summary>
        private MemoryBit autoRunMem;
        MemoryBit autoRunIn;
        bool prevAutoRunIn;
        public Engine.MemoryFloat externalTimeFactor;

        MemoryBit autoResetMem;
        MemoryBit autoResetIn;
        bool prevAutoResetIn;

        MemoryBit autoPauseMem;
        MemoryBit autoPauseIn;
        bool prevAutoPauseIn;

        /// <summary>
        /// loggerData holds the panel text and loggerQueue the same entries in order, so the length
        /// of the oldest entry is known when trimming.
        /// </summary>
        public StringBuilder loggerData = new StringBuilder();
        public Queue<string> loggerQueue = new Queue<string>();
        /// <summary>
        /// Set by every log write and cleared by UpdateLoggerEvent once the view has been
        /// refreshed.
        /// </summary>
        private bool updateLogger = false;

        public string pluginDirectoryPath;
        /// <summary>
        /// Window_Closing reads this to decide whether the close goes ahead.
        /// </summary>
        public bool enableExitingApp = true;

        public TagsSorter SorterTagsByName = new TagsSorter();
        public PluginsSorter SorterPluginsByName = new PluginsSorter();

        /// <summary>
        /// listTagsItems is what the tags pallet shows, and listTagsItemsWithoutFilters holds every
        /// named input and output memory. The two refer to the same list object until a filter
        /// runs.
        /// </summary>
        public List<Engine.Memory> listTagsItems = new List<Engine.Memory>();
        public List<Engine.Memory> listInternalMemoriesItems = new List<Engine.Memory>();
        public List<Engine.Memory> listTagsItemsWithoutFilters = new List<Engine.Memory>();

        /// <summary>
        /// Same pair for plugins, read by ApplyPluginsFilter and FinnishLoadingPlugins.
        /// </summary>
        public List<PluginTreeItemId> listPluginsExternalInstances = new List<PluginTreeItemId>();
        public List<PluginTreeItemId> listPluginsExternalInstancesWithoutFilters = new List<PluginTreeItemId>();
        public List<string> listPluginsNames = new List<string>();

        /// <summary>
        /// Filled by MyCommandHandler.Copy and read by Paste. Paste leaves it unchanged, so one
        /// copy can be pasted many times.
        /// </summary>
        public List<NodeInfo> nodesReadyToPaste = new List<NodeInfo>();

        /// <summary>
        /// Started in the constructor and never stopped in this class.
        /// </summary>
        public Stopwatch globalElapsedTime = new Stopwatch();
        public string saveDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
            "Control IO");
        public string defaultSaveFileName;

        public bool enableLoggerNotifications = true;
        public string requestedOpenFile = "";

        public bool allPluginNodesLoadedSuccessfully = true;

        /// <summary>
        /// Stays None until closing starts; Window_Closing sets Closing when the window itself is
        /// closed.
        /// </summary>
        public ExitEvents exitEvent = ExitEvents.None;

        #endregion

        #region Commands

        public ICommand OpenDialogCommand { get; set; }
        public ICommand SaveDialogCommand { get; set; }
        public ICommand SaveAsDialogCommand { get; set; }
        public ICommand ExitApplicationCommand { get; set; }
        public ICommand NewApplicationCommand { get; set; }
        public ICommand BtPlayCommand { get; set; }
        public ICommand BtPauseCommand { get; set; }
        public ICommand BtResetCommand { get; set; }
        public ICommand BtDebugCommand { get; set; }
        public ClearAllMemoryReservedByConnectCommand clearAllMemoryReservedByConnectCommand { get; set; }
        public IncreaseZoomCommand increaseZoomCommand { get; set; }
        public DecreaseZoomCommand decreaseZoomCommand { get; set; }
        public SetColorsFromResourceDictionaryCommand setColorsFromResourceDictionaryCommand { get; set; }
        public ResetCommand resetDiagramCommand { get; set; }
        public ShowOverviewCommand showOverviewCommand { get; set; }

        #endregion

        //Bool Flags
        private bool isRightMouseButtonPressed = false;
        // <Description> saves the node description received from an external application before its modification.
        // It is an auxiliar flag to lock this property if necessary.
        private string NodeDescriptionFromExternalApp = string.Empty;

        // Aux global variables
        private Northwoods.GoXam.Link refLink; // Used by the GetLinkPriority method and to detect loops
        /// <summary>
        /// The plugin tree item picked when the drag started; used once the drag reaches the
        /// diagram.
        /// </summary>
        private PluginsTreeItem selectedPluginOnTree = null;
        /// <summary>
        /// Category id of the items-pallet entry being dragged, read when the node is created in
        /// the diagram.
        /// </summary>
        private string currentSelectedItem = null;
        private NodesCreation nodesCreation;

        /// <summary>
        /// Runs across ticks; UpdateDiagram stops it, reads it and restarts it each time.
        /// </summary>
        Stopwatch mainCycleSW = new Stopwatch();

        // <Description> flags and variables used to enter diagram edit mode. It allow the user to move the diagram with the right button mouse 
        // independently if he hits a node.
        #region Panning Diagram

        private Point panningDiagramPositionRef;
        /// <summary>
        /// Mouse position in the diagram when the right-button drag began; panning offsets are
        /// measured from it.
        /// </summary>
        private Point panningMousePositionRef;

        #endregion

        public ControlIO() {
            InitializeComponent();
            instance = this; //we need this because of the GO UI library

            // Initialize logging subsystem.
            log4net.Config.XmlConfigurator.Configure(new FileInfo("Control IO.Logger.xml"));

            #region Utilities and Basic Initializations

            windowBehavior = new WindowBehaviorFixes(this);

            // load user preferences.
            UserPreferences prefs = new UserPreferences();
            // Window size, position and state, plus the opacity and see-through settings, come
            // from saved preferences; Window_Closing writes them back.
            this.Height = prefs.WindowHeight;
            this.Width = prefs.WindowWidth;
            this.Top = prefs.WindowTop;
            this.Left = prefs.WindowLeft;
            WindowState = prefs.WindowState;
            globalBindingProperties = new GlobalBindingProperties(this);
            globalBindingProperties.UIOpacity = prefs.UIOpacity;
            globalBindingProperties.SeeThrough = prefs.SeeThrough;
            // Cycle interval in milliseconds; the main timer below takes its first interval from
            // this value.
            globalBindingProperties.MainCycleTime = 10; // by default 10 ms
            // Default top addresses of each memory map area: 511 for bits and 255 for the other
            // value types.
            globalBindingProperties.BitUpperMemMapAddress = 511; // By default
            globalBindingProperties.IntUpperMemMapAddress = 255;
            globalBindingProperties.FloatUpperMemMapAddress = 255;
            globalBindingProperties.DateTimeUpperMemMapAddress = 255;
            globalBindingProperties.TimeSpanUpperMemMapAddress = 255;
            this.DataContext = globalBindingProperties;

            nodesCreation = new NodesCreation(this);

            // Init model properties
            model = new Northwoods.GoXam.Model.GraphLinksModel<Northwoods.GoXam.Model.
                GraphLinksModelNodeData<string>, string, string, BaseLinkData>();
            
            // Initialize settings and preferences.
            globalBindingProperties.ApplicationTitle = GlobalVariables.ApplicationTitle;
            // The thread culture becomes en-US with yyyy-MM-dd as short date pattern and - as
            // separator. This shapes default date and number formatting on the UI thread,
            // including the timestamps of WriteLoggerError.
            CultureInfo culture = new CultureInfo("en-us");
            DateTimeFormatInfo dateTimeInfo = new DateTimeFormatInfo();
            dateTimeInfo.ShortDatePattern = "yyyy-MM-dd";
            dateTimeInfo.DateSeparator = "-";
            culture.DateTimeFormat = dateTimeInfo;
            Thread.CurrentThread.CurrentCulture = culture;

            // Init node-relative-global variables.
            GlobalVariables.xmlMainTagName = "ControlIO";
            // The plugin folder sits beside the entry assembly, independent of the working
            // directory.
            pluginDirectoryPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\Plugins";
            // Disabled until FinnishLoadingPlugins has filled the plugins tree.
            PluginsExpander.IsEnabled = false;

            // Create a plugin folder if the folder does not exist.
            if (!Directory.Exists(pluginDirectoryPath))
                Directory.CreateDirectory(pluginDirectoryPath);

            #endregion

            // Visual Properties
            model.Modifiable = true;
            // Undo history is on for edits; UpdateDiagram switches it off around each cycle, so
            // runtime changes are not recorded.
            model.HasUndoManager = true;
            model.LinkFromPath = "From";
            model.LinkToPath = "To";
            // Category path of the node data; Paste reads it back through Node.Category to choose
            // which node to create.
            model.NodeCategoryPath = "NodeType";
            myDiagram.Model = model;
            // The handler receives this window so Copy, Paste, Undo and Redo can reach its lists
            // and shared state.
            myDiagram.CommandHandler = new MyCommandHandler(this);
            myDiagram.LinkingTool = new MyCustomLinkTool();
            myDiagram.RelinkingTool = new MyRelinkingTool();
            myDiagram.DraggingTool = new MyDraggingTool();
            // Applied when the diagram's template is applied: zoom changes take no animation time,
            // and scale stays between 0.2 and 1.0.
            myDiagram.TemplateApplied += delegate(object s, DiagramEventArgs e) {
                myDiagram.Panel.ZoomTime = 0;
                myDiagram.Panel.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                myDiagram.Panel.VerticalContentAlignment = VerticalAlignment.Stretch;
                myDiagram.Panel.MaximumScale = 1.0;
                myDiagram.Panel.MinimumScale = 0.2;
            };
            BtPlay.ToolTip = "Run";
            BtPause.ToolTip = "Pause";
            BtReset.ToolTip = "Reset";
            BtDebugStep.ToolTip = "One Step";

            #region Binding the Commands

            OpenDialogCommand = new OpenDialogCommand(this);
            this.SaveDialogCommand = new SaveDialogCommand(this);
            this.SaveAsDialogCommand = new SaveAsDialogCommand(this);
            this.ExitApplicationCommand = new ExitApplicationCommand();
            this.NewApplicationCommand = new NewApplicationCommand(this);
            this.BtPlayCommand = new BtPlayCommand();
            this.BtPauseCommand = new BtPauseCommand();
            this.BtResetCommand = new ResetCommand();
            this.BtDebugCommand = new BtDebugStepCommand(this);

            MenuItemNew.Command = this.NewApplicationCommand;
            MenuItemOpen.Command = OpenDialogCommand;
            MenuItemSave.Command = SaveDialogCommand;
            MenuItemSaveAs.Command = SaveAsDialogCommand;
            MenuItemPrint.Command = myDiagram.CommandHandler.PrintCommand;
            MenuItemExit.Command = ExitApplicationCommand;
            MenuItemUndo.Command = myDiagram.CommandHandler.UndoCommand;
            MenuItemRedo.Command = myDiagram.CommandHandler.RedoCommand;
            MenuItemClearLogger.Command = new ClearLoggerCommand();
            MenuItemCopy.Command = myDiagram.CommandHandler.CopyCommand;
            MenuItemCut.Command = myDiagram.CommandHandler.CutCommand;
            MenuItemPaste.Command = myDiagram.CommandHandler.PasteCommand;
            MenuItemSelectAll.Command = myDiagram.CommandHandler.SelectAllCommand;
            MenuItemIncreaseZoom.Command = new IncreaseZoomCommand();
            MenuItemDecreaseZoom.Command = new DecreaseZoomCommand();
            MenuItemZoomActual.Command = new DefaultZoomCommand();
            MenuItemShowOverview.Command = new ShowOverviewCommand();
            MenuItemOpenWiki.Command = new OpenWikiCommand();
            MenuItemHelpAbout.Command = new HelpAboutCommand();

            Key_CtrlNew.Command = NewApplicationCommand;
            Key_CtrlOpen.Command = OpenDialogCommand;
            Key_CtrlSave.Command = SaveDialogCommand;
            Key_CtrlSaveAs.Command = SaveAsDialogCommand;
            Key_ClearLogger.Command = new ClearLoggerCommand();
            Key_ZoomIncrease.Command = new IncreaseZoomCommand();
            Key_ZoomDecrease.Command = new DecreaseZoomCommand();
            Key_ZoomActual.Command = new DefaultZoomCommand();
            Key_ShowOverview.Command = new KeyShowOverviewCommand();
            Key_ExitApplication.Command = ExitApplicationCommand;

            BtPlay.Command = BtPlayCommand;
            BtPause.Command = BtPauseCommand;
            BtReset.Command = BtResetCommand;
            BtDebugStep.Command = BtDebugCommand;
            clearAllMemoryReservedByConnectCommand = new ClearAllMemoryReservedByConnectCommand(this);
            increaseZoomCommand = new IncreaseZoomCommand();
            decreaseZoomCommand = new DecreaseZoomCommand();
            setColorsFromResourceDictionaryCommand = new SetColorsFromResourceDictionaryCommand(this);
            // Executed once at startup to apply the colour resources.
            setColorsFromResourceDictionaryCommand.Execute(null);
            resetDiagramCommand = new ResetCommand();
            defaultSaveFileName = "Diagram1" + ".controlio";
            // A new diagram defaults to Diagram1.controlio in the Control IO folder under the
            // user's documents. The label carries a trailing *, and the diagram starts marked as
            // saved.
            globalBindingProperties.DiagramFileNameWithPath = this.saveDirectoryPath + @"\" + defaultSaveFileName;
            globalBindingProperties.LabelSavedDiagramFileName = globalBindingProperties.DiagramFileNameWithPath + "*";
            globalBindingProperties.SavedFileName = defaultSaveFileName;
            globalBindingProperties.IsDiagramCurrentlySaved = true;

            #endregion

            Uri iconUri = new Uri(@"pack://application:,,,/Resources/Images/Control IO.ico", UriKind.RelativeOrAbsolute);
            Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);

            Diagram.LicenseKey = "YOUR-GOXAM-LICENSE-KEY";
            // The global stopwatch starts once, at construction.
            if(!globalElapsedTime.IsRunning) {
                globalElapsedTime.Start();
                
            }

            #region Subscribe to events

            // Name changes in the memory map update the tags list, the internal memories list and
            // node descriptions through the handlers in the Memory Map Names region.
            MemoryMap.Instance.InputsNameChanged += Instance_InputsNameChanged;
            MemoryMap.Instance.OutputsNameChanged += Instance_OutputsNameChanged;
            MemoryMap.Instance.MemoriesNameChanged += Instance_MemoriesNameChanged;

            #endregion

            // Global Vars Refs
            controlRunningMem =
                MemoryMap.Instance.GetBit(499,
                    MemoryType.Output);
            // Each automation bit exists twice at one address: as an output this application
            // writes and as an input it reads. Address 496 is run, 497 pause and 498 reset, and
            // output 499 is the running flag.
            autoRunMem =
                MemoryMap.Instance.GetBit(496,
                    MemoryType.Output);
            autoRunIn =
                MemoryMap.Instance.GetBit(496,
                    MemoryType.Input);
            autoResetMem =
                MemoryMap.Instance.GetBit(498,
                    MemoryType.Output);
            autoResetIn =
                MemoryMap.Instance.GetBit(498,
                    MemoryType.Input);
            autoPauseMem =
                MemoryMap.Instance.GetBit(497,
                    MemoryType.Output);
            autoPauseIn =
                MemoryMap.Instance.GetBit(497,
                    MemoryType.Input);
            externalTimeFactor =
                MemoryMap.Instance.GetFloat(240, MemoryType.Input);
            // The external time factor starts at 1.
            externalTimeFactor.Value = 1f;

            RecentFileList.MaxNumberOfFiles = GlobalConstants.RECENTFILESLIST_MAX_NUMBER_SHOWN;
            RecentFileList.MaxPathLength = 35;
            // Clicking a recent file loads it after checking that the file still exists.
            RecentFileList.MenuClick += delegate (object s, Common.RecentFileList.MenuClickEventArgs e) {
                RecentFilesOpenedClick(e.Filepath);
            };

            // Start reporting to Google analytics.
            try {
                // Sends an analytics start event. Any failure is written to the console and
                // startup continues.
                GoogleEvent evento = new GoogleEvent("appmaker.example", "Control IO " + GlobalConstants.ProductVersion,
                    "Started", " ", 1);
                GoogleTracking.FireTrackingEvent(new RequestFactory().BuildRequest(evento));
            }
            catch(Exception e) {
                Console.WriteLine(e.ToString());
            }

            // Send is the highest dispatcher priority, so the cycle tick runs ahead of input and
            // rendering work. The interval starts from MainCycleTime here; its setter keeps it after.
            mainTimer = new System.Windows.Threading.DispatcherTimer
                (System.Windows.Threading.DispatcherPriority.Send);
            mainTimer.Interval = TimeSpan.FromMilliseconds(globalBindingProperties.MainCycleTime);
            // A DispatcherTimer raises Tick on this window's dispatcher thread, so UpdateDiagram
            // can touch the diagram and bound properties directly.
            mainTimer.Tick += UpdateDiagram;
            mainTimer.Start();

            // Initialize the logger listener.
            updateLoggerTimer = new System.Windows.Threading.DispatcherTimer
                (System.Windows.Threading.DispatcherPriority.Background);
            // At Background priority, log text reaches the view only when higher-priority
            // dispatcher work is idle, and at most once per interval.
            updateLoggerTimer.Interval = TimeSpan.FromMilliseconds(GlobalConstants.UpdateLoggerTimerInterval);
            updateLoggerTimer.Tick += UpdateLoggerEvent;
            updateLoggerTimer.Start();
            WriteLoggerInfo(string.Format(Properties.Resources.MainWindow_LaunchApp1, GlobalConstants.ProductVersion));
        }

        /// <summary>
        /// Returns false only when the arguments are stored for later because plugins are still
        /// loading; FinnishLoadingPlugins calls this again then. Only the second argument is read,
        /// and fewer than two just activates the window. Switches match case-insensitively, so
        /// "/RUN" runs. A command that cannot execute is skipped silently.
        /// </summary>
        public bool ProcessCommandLineArgs(IList<string> args) {

            if(args == null || args.Count < 2) {
                // Bring this window to front.
                Activate();
                return true;
            }

            // wait for plugins to be fully loaded, otherwise wait for them to be estabilished...
            if(!pluginsLoaded) {
                commandLineArgs = args;
                return false;
            }

            var argument = args[1];
            switch(argument.ToLowerInvariant()) {
                case "/run": {
                        if(!BtPlayCommand.CanExecute(this)) break;
                        BtPlayCommand.Execute(this);
                    } break;
                case "/pause": {
                        if(!BtPauseCommand.CanExecute(this)) break;
                        BtPauseCommand.Execute(this);
                    } break;
                case "/reset": {
                        if(!BtResetCommand.CanExecute(this)) break;
                        BtResetCommand.Execute(this);
                    } break;
                case "/step": {
                        if(!BtDebugCommand.CanExecute(this)) break;
                        BtDebugCommand.Execute(this);
                    } break;
                default: {
                        // Any argument that is not a switch is handed to Utils.CheckAndLoadDiagram
                        // as a file path.
                        Utils.CheckAndLoadDiagram(this, argument);
                        Activate();
                    }break;
            }
            return true;
        }
        
        /// <summary>
        ///     Selects the next customnode for deployment on the left panel
        /// </summary>
        #region Left panel pallets

        private void ItemsPallet_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // Every press arms the state; only a following move with the button down turns it into
            // a creation.
            currentItemsPalletState = ItemPalletState.ItemSelected;
        }

        private void ItemsPallet_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // Releasing over the pallet ends any creation that has not reached the diagram yet.
            if((currentItemsPalletState == ItemPalletState.Creating) ||
                currentItemsPalletState == ItemPalletState.ItemSelected ||
                currentItemsPalletState == ItemPalletState.Moving) {
                currentItemsPalletState = ItemPalletState.None;
                SetCursorToArrow();
            }
        }

        private void ItemsPallet_PreviewMouseMove(object sender, MouseEventArgs e) {
            // Moves reported on the tree itself are ignored; only TreeViewItem sources carry a
            // node category in Tag.
            if(e.Source is TreeView)
                return;
            var treeViewItem = e.Source as TreeViewItem;
            if((treeViewItem != null) && e.LeftButton == MouseButtonState.Pressed) {
                string nodeID = (string) treeViewItem.Tag;
                // Items tagged Category are headers and never create nodes. The id is kept so
                // myDiagram_PreviewMouseMove can create the node when the drag enters the diagram.
                if((currentItemsPalletState == ItemPalletState.ItemSelected) && (nodeID != "Category")) {
                    currentItemsPalletState = ItemPalletState.Creating;
                    currentSelectedItem = nodeID;
                }
            }
        }

        private void ItemsPallet_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            var treeView = e.Source as TreeView;
            if(treeView != null) {
                var item = treeView.SelectedItem as TreeViewItem;
                if((e.LeftButton == MouseButtonState.Pressed) && (item != null) && ((string)item.Tag != "Category")) {
                    // The node appears at the last mouse point known to the diagram. The state
                    // passes through CreatingDoubleClick and returns to None at once.
                    currentItemsPalletState = ItemPalletState.CreatingDoubleClick;
                    currentNode = CreateNode(item.Tag.ToString(), myDiagram.LastMousePointInModel);
                    currentItemsPalletState = ItemPalletState.None;
                }
            }
        }

        private void TagsPallet_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Same arming as the items pallet; the tag node itself is created only once the drag
            // reaches the diagram.
            currentItemsPalletState = ItemPalletState.ItemSelected;
        }

        private void TagsPallet_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if(currentItemsPalletState == ItemPalletState.CreatingTAG ||
                currentItemsPalletState == ItemPalletState.ItemSelected ||
                currentItemsPalletState == ItemPalletState.Moving) {
                currentItemsPalletState = ItemPalletState.None;
                SetCursorToArrow();
            }
        }

        private void TagsPallet_PreviewMouseMove(object sender, MouseEventArgs e) {
            var treeView = e.Source as TreeView;
            if((treeView != null) &&
                e.LeftButton == MouseButtonState.Pressed &&
                treeView.SelectedItem != null &&
                currentItemsPalletState == ItemPalletState.ItemSelected) {
                // Tag nodes are not created here; myDiagram_PreviewMouseMove creates one from
                // TagsPallet.SelectedItem when it sees CreatingTAG.
                currentItemsPalletState = ItemPalletState.CreatingTAG;
                treeView.Cursor = ((TextBlock)Resources["CursorGrabbing"]).Cursor;
            }
        }

        private void TagsPallet_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            var treeView = e.Source as TreeView;
            if((treeView != null) && (treeView.SelectedItem != null) && (e.LeftButton == MouseButtonState.Pressed)) {
                currentItemsPalletState = ItemPalletState.CreatingDoubleClick;
                // The memory's type name and area choose the node category through TagIdToNodeId,
                // and the item's text becomes the node description.
                Engine.Memory item = TagsPallet.SelectedItem as Engine.Memory;
                CreateNodeBasedOnTag(item.GetType().FullName, item.Address, item.MemoryType, TagsPallet.SelectedItem.ToString());
                currentItemsPalletState = ItemPalletState.None;
            }
        }

        private void PluginsPallet_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            currentItemsPalletState = ItemPalletState.ItemSelected;
        }

        private void PluginsPallet_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if(currentItemsPalletState == ItemPalletState.CreatingPlugin ||
                currentItemsPalletState == ItemPalletState.ItemSelected ||
                currentItemsPalletState == ItemPalletState.Moving) {
                currentItemsPalletState = ItemPalletState.None;
                SetCursorToArrow();
            }
        }

        private void PluginsPallet_PreviewMouseMove(object sender, MouseEventArgs e) {
            var customNodeTree = e.Source as PluginsTreeView;
            if((customNodeTree != null) && (e.LeftButton == MouseButtonState.Pressed) &&
                (customNodeTree.SelectedItem != null)) {
                PluginsTreeItem pluginItem = customNodeTree.SelectedItem;
                // Only leaf items with a category can be dragged; category and subcategory items
                // have IsNode false.
                if((currentItemsPalletState == ItemPalletState.ItemSelected) && pluginItem.IsNode && (pluginItem.CategoryName != null)) {
                    selectedPluginOnTree = pluginItem;
                    currentItemsPalletState = ItemPalletState.CreatingPlugin;
                    customNodeTree.Cursor = ((TextBlock)Resources["CursorGrabbing"]).Cursor;
                }
            }
        }

        private void PluginsPallet_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            var customNodeTree = e.Source as PluginsTreeView;
            if((customNodeTree != null) && (customNodeTree.SelectedItem != null)) {
                PluginsTreeItem pluginItem = customNodeTree.SelectedItem;
                if((e.LeftButton == MouseButtonState.Pressed) && pluginItem.IsNode && (pluginItem.CategoryName != null)) {
                    currentItemsPalletState = ItemPalletState.CreatingDoubleClick;
                    // The synchronous instance wins when both are present, matching the precedence
                    // used while building the tree.
                    if(pluginItem.NodeInstance != null)
                        CreateNodeBasedOnPlugin(pluginItem.CategoryName, pluginItem.NodeInstance);
                    else if(pluginItem.NodeInstanceAsync != null)
                        CreateAsyncNodeBasedOnPlugin(pluginItem.CategoryName, pluginItem.NodeInstanceAsync);
                    currentItemsPalletState = ItemPalletState.None;
                }
            }
        }

        /// <summary>
        /// Toggles expansion on selection and then deselects, so clicking the same header again
        /// raises Selected again.
        /// </summary>
        private void LeftPalletItem_ExpandOnSelected(object sender, RoutedEventArgs e) {
            TreeViewItem item = (TreeViewItem)e.OriginalSource;
            if(item != null) {
                item.IsExpanded = !item.IsExpanded;
                item.IsSelected = false;
            }
        }

        private void LeftPallet_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            // Uses half the wheel delta: one standard notch of 120 scrolls 60 units, and a
            // positive delta scrolls up.
            LeftPallet.ScrollToVerticalOffset(LeftPallet.VerticalOffset - e.Delta * 0.5);
        }

        private void TagsPallet_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            TagsScrollBar.ScrollToVerticalOffset(TagsScrollBar.VerticalOffset - e.Delta * 0.5);

            // Scroll the whole left panel when the tags list reached one of its ends.
            bool atTop = TagsScrollBar.VerticalOffset <= 0.0 && e.Delta > 0;
            // atBottom requires the offset to equal exactly the extent minus the viewport.
            bool atBottom = TagsScrollBar.VerticalOffset == TagsScrollBar.ExtentHeight - TagsScrollBar.ViewportHeight && e.Delta < 0;
            // At either end, the outer left panel scrolls by the same half delta, so the wheel
            // keeps moving the panel once the tags list can go no further.
            if(atTop || atBottom) {
                LeftPallet.ScrollToVerticalOffset(LeftPallet.VerticalOffset - e.Delta * 0.5);
            }
        }

        #endregion

        /// <summary>
        /// None means no exit is under way. Window_Closing sets Closing when the window is closed
        /// directly. While the value is not None, WindowApplication_Activated stops showing the
        /// main window.
        /// </summary>
        public enum ExitEvents {
            None,
            Closing,
            Exit
        }

        // Determines the current state of the Item in the Left Panel, to know how the diagram should react.
        public enum ItemPalletState {
            /// <summary>
            ///     Mouse clicked but not yet moved out of the source, no node has been created (no foward step given by the program)
            /// </summary>
            ItemSelected,

            /// <summary>
            ///     Nothing was or is being done
            /// </summary>        
            None,

            /// <summary>
            ///     While drag and drop, The nodes has been created but not yet released
            /// </summary>
            Creating,

            /// <summary>
            /// CreatingTAG and CreatingPlugin play the role of Creating for the tags and plugins
            /// pallets. CreatingDoubleClick is held only while a double-click builds its node.
            /// </summary>
            CreatingTAG, CreatingDoubleClick, CreatingPlugin,

            /// <summary>
            ///     When the node was created and it is being holded by the mouse
            /// </summary>
            Moving
        }

        // Cycle routines         
        private ItemPalletState currentItemsPalletState = ItemPalletState.None;
        /// <summary>
        /// False until FinnishLoadingPlugins ends; until then ProcessCommandLineArgs parks
        /// arguments in commandLineArgs.
        /// </summary>
        private bool pluginsLoaded = false;
        private IList<string> commandLineArgs = null;

        /// <summary>
        /// Performs one execution cycle per main timer tick. It records the time since the previous
        /// tick, turns off undo recording and follows external automation inputs on their edges. It
        /// then runs either a pending reset or the mode chosen by MainStatus, IsDebugging and
        /// IsPaused, and finally updates the memory map.
        /// </summary>
        private void UpdateDiagram(object sender, EventArgs e) {
            // Get the real duration of the last main cycle.
            mainCycleSW.Stop();
            mainCycleRealDuration = mainCycleSW.ElapsedMilliseconds;
            mainCycleSW.Restart();

            // Without a model nothing runs, but the stopwatch has already been restarted.
            if(myDiagram.Model == null)
                return;

            bool oldSkipsUndoManager = myDiagram.Model.SkipsUndoManager;
            // Changes made while executing stay out of the undo history; the previous setting is
            // restored at the end of the cycle.
            myDiagram.Model.SkipsUndoManager = true;
                
            //   Check if external controls are mathing their brothers
            if(globalBindingProperties.IsSyncFactory == true) {

                // Start / Stop Simulation
                if(autoRunIn.Value == true && prevAutoRunIn == false) {
                    if(globalBindingProperties.MainStatus != MainState.Running)
                        ToggleRunningMode(true);
                }else
                if(autoRunIn.Value == false && prevAutoRunIn == true) {
                    if(globalBindingProperties.MainStatus != MainState.Stopped)
                        ToggleRunningMode(true);
                }
                prevAutoRunIn = autoRunIn.Value;

                // Pause Simulation
                if(autoPauseIn.Value == true && prevAutoPauseIn == false) {
                    // Pause follows the input's changes, but only acts when the pause state
                    // actually differs.
                    if(globalBindingProperties.IsPaused == false)
                        SetPaused(true, true);
                }else
                if(autoPauseIn.Value == false && prevAutoPauseIn == true) {
                    if(globalBindingProperties.IsPaused == true)
                        SetPaused(false, true);
                }
                prevAutoPauseIn = autoPauseIn.Value;

                // Reset Simulation
                if(autoResetIn.Value == true && prevAutoResetIn == false) {
                    // Reset acts on a rising edge only; a falling edge just updates the stored
                    // value.
                    DoReset(true);
                }
                prevAutoResetIn = autoResetIn.Value;
            }

            // Executes the Reset Command
            if(doReset == true) {
                // Every node is reset, then two debug steps run, each transferring data over all
                // links. Values therefore flow from the reset nodes through the diagram before the
                // next tick resumes the normal mode.
                foreach(BaseNodeData node in myDiagram.NodesSource) {
                    node.ResetNode();
                }
                doNextStep = true;
                DebuggingMode();
                doNextStep = true;
                DebuggingMode();
                doReset = false;
            } else {
                // Running with IsDebugging steps only when DoStep asked for it. Running while
                // paused and the Stopped state both do nothing.
                switch(globalBindingProperties.MainStatus) {
                    case MainState.Running:
                        if(globalBindingProperties.IsDebugging == true)
                            DebuggingMode();
                        else if(globalBindingProperties.IsPaused == true)
                            StoppedMode();
                        else
                            RunningMode();
                        break;
                    case MainState.Stopped:
                        StoppedMode();
                        break;
                    default:
                        break;
                }
            }

            // Finally update the main memory map.
            MemoryMap.Instance.Update();
            // Restored after the memory map update, so the whole cycle stays outside the undo
            // history.
            myDiagram.Model.SkipsUndoManager = oldSkipsUndoManager;
        }

        /// <summary>
        ///     Executes the Diagram in "Running" Status
        /// </summary>
        private void RunningMode() {
            // Nodes with no incoming links execute first, so sources have fresh outputs before any
            // link copies data.
            foreach(Node node in myDiagram.Nodes) {
                if((node.LinksInto.Count() == 0)) {
                    BaseNodeData data = node.Data as BaseNodeData;
                    if(data != null) {
                        data.Execute();
                    }
                }
            }

            // Data then moves across links in priority order. Finally every node executes once
            // more, and its executed flag is cleared for the next cycle.
            TransferDataBetweenNodes();
            foreach(BaseNodeData node in myDiagram.NodesSource) {
                node.Execute();
                node.executedInCurrentProcessingCycle = false;
            }
        }

        /// <summary>
        ///     Executes the Diagram in "Debugging" Status
        /// </summary>
        private void DebuggingMode() {
            // Each step runs one full pass of link transfers. After as many steps as there are
            // links, nodes whose flag is still false are executed, and every flag is cleared. For
            // example, with 3 links the flush comes on the 3rd step; with no links it comes on
            // every step, since 1 >= 0.
            if(doNextStep) {
                TransferDataBetweenNodes();
                doNextStep = false;
                linksExecutedOnDebugCount++;

                // After executing all the links call the execute method on each node because nodes with links into not executed 
                // will remain with their data field corrupted up to this cycle.
                if(linksExecutedOnDebugCount >= myDiagram.Links.Count()) {
                    foreach(BaseNodeData n in myDiagram.NodesSource) {
                        if(!n.executedInCurrentProcessingCycle) {
                            n.Execute();
                        }
                        n.executedInCurrentProcessingCycle = false;
                    }
                    linksExecutedOnDebugCount = 0;
                }
            }
        }

        /// <summary>
        ///     Executes the Diagram in "Stopped" Status
        /// </summary>
        private void StoppedMode() {
            // Nothing should happen at this time
        }

        /// <summary>
        /// Stopping also schedules a reset for the next tick. When the call is local and
        /// IsSyncFactory is on, autoRunMem is written and pushed at once, so the output bit shows
        /// the new state immediately. Calls driven by the input bit pass true and write nothing
        /// back.
        /// </summary>
        public void ToggleRunningMode(bool fromOutside) {
            if(globalBindingProperties.MainStatus == MainState.Running) {
                this.doReset = true;
                globalBindingProperties.MainStatus = MainState.Stopped;
                if(fromOutside == false && globalBindingProperties.IsSyncFactory == true) {
                    autoRunMem.Value = false;
                    MemoryMap.Instance.Update();
                }
                // The stop message includes the number of plugin nodes.
                this.WriteLoggerInfo(string.Format(Properties.Resources.BtPlayCommand_Execute2, GlobalVariables.pluginsNodes.Count));

            } else {
                globalBindingProperties.MainStatus = MainState.Running;
                this.WriteLoggerInfo(string.Format(Properties.Resources.BtPlayCommand_Execute));
                if(fromOutside == false && globalBindingProperties.IsSyncFactory == true) {
                    autoRunMem.Value = true;
                    MemoryMap.Instance.Update();
                }
                
            }
        }

        /// <summary>
        /// Does nothing when already in the requested state, so repeated pause requests log
        /// nothing.
        /// </summary>
        public void SetPaused(bool paused, bool fromOutside) {
            if(this.globalBindingProperties.IsPaused == paused)
                return;
            
            this.globalBindingProperties.IsPaused = paused;
            if(paused) {
                this.WriteLoggerInfo(string.Format(Properties.Resources.BtPauseCommand_Execute));
                if(fromOutside == false && this.globalBindingProperties.IsSyncFactory == true) {
                    autoPauseMem.Value = true;
                    MemoryMap.Instance.Update();
                }
            } else {
                this.WriteLoggerInfo(string.Format(Properties.Resources.BtPauseCommand_Execute2, GlobalVariables.pluginsNodes.Count));
                // Resuming also leaves step-by-step debugging.
                this.globalBindingProperties.IsDebugging = false;
                if(fromOutside == false && this.globalBindingProperties.IsSyncFactory == true) {
                    autoPauseMem.Value = false;
                    MemoryMap.Instance.Update();
                }
            }
        }

        /// <summary>
        /// When local and IsSyncFactory is on, a reset pulses autoResetMem: it is set and pushed
        /// now. A one-shot System.Threading.Timer clears it after 250 ms on a thread-pool thread.
        /// The callback does not call MemoryMap.Instance.Update, so a later update, such as the
        /// next cycle's, publishes the cleared value.
        /// </summary>
        public void DoReset(bool fromOutside) {
            this.doReset = true;
            this.WriteLoggerInfo(string.Format(Properties.Resources.ResetCommand_Execute));
            if(fromOutside == false && this.globalBindingProperties.IsSyncFactory == true) {
                autoResetMem.Value = true;
                MemoryMap.Instance.Update();
                // Wait for the next cycle.
                Timer delayTimer = null; delayTimer = new Timer((state) => {
                        autoResetMem.Value = false;
                        delayTimer.Dispose();
                    }, null, TimeSpan.FromMilliseconds(250.0), Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// Always requests one step. The first call while not debugging also pauses locally and
        /// switches debugging on; later calls only set doNextStep. Steps run only while MainStatus
        /// is Running, since UpdateDiagram reaches DebuggingMode only then.
        /// </summary>
        public void DoStep(bool fromOutside) {
            doNextStep = true;
            if(this.globalBindingProperties.IsDebugging == true)
                return;

            if(!globalBindingProperties.IsPaused) {
                SetPaused(true, false);
            }
            this.globalBindingProperties.IsDebugging = true;
        }

        /// <summary>
        /// Groups links by Priority in ascending order. Within a group, all source nodes execute
        /// before any link propagates, so links of equal priority carry outputs from the same
        /// moment. For example, with priorities 1, 1 and 2, both priority-1 sources run and both
        /// links propagate. Then the priority-2 source runs and its link propagates.
        /// </summary>
        private void TransferDataBetweenNodes() {
            // Don't forget to map links with the same priority to call the Propagate method in the same clock cycle.
            IEnumerable<IGrouping<int, BaseLinkData>> sortedLinkedByPriority =
                from link in GlobalVariables.sortedLinksList
                group link by link.Priority into priorityGroups
                orderby priorityGroups.Key
                select priorityGroups;

            foreach(IGrouping<int, BaseLinkData> linksSet in sortedLinkedByPriority) {
                // Calculate the execute of all nodes attached to the inputs of the link.
                foreach(BaseLinkData link in linksSet) {
                    link.from.Execute();
                }

                // propagate the links from node to node
                foreach(BaseLinkData link in linksSet) {
                    link.Propagate();
                }
            }
        }

        /// <summary>
        ///     Orders the links of the diagram by their execution priority.
        /// </summary>
        public List<BaseLinkData> OrderLinksByPriority() {
            // Null entries of LinksSource are skipped. Priorities are written onto link data
            // through the drawn Link objects, so data without a drawn link keeps its previous
            // Priority. Sort relies on BaseLinkData's default comparison.
            List<BaseLinkData> sortedLinks = new List<BaseLinkData>();
            foreach(BaseLinkData linkData in myDiagram.LinksSource) {
                if(linkData != null) {
                    sortedLinks.Add(linkData);
                }
            }

            foreach(Northwoods.GoXam.Link link in myDiagram.Links) {
                BaseLinkData linkData = link.Data as BaseLinkData;
                if(linkData != null) {
                    // refLink marks the starting link, so GetLinkPriority can recognise a walk
                    // that comes back to it.
                    refLink = link;
                    linkData.Priority = GetLinkPriority(link, 0);
                }
            }

            sortedLinks.Sort();
            return sortedLinks;
        }

        /// <summary>
        /// Priority is the length of the longest chain of links leading into this link's source,
        /// counting the link itself. For A to B to C, link A-B gets 1 because A has no incoming
        /// links. Link B-C starts at 1, recurses into A-B with 1 and gets 2, so its result is 2. A
        /// walk that reaches refLink clears the diagram and throws.
        /// </summary>
        private int GetLinkPriority(Northwoods.GoXam.Link currentLink, int initPriority) {
            Node fromNode = currentLink.FromNode;
            initPriority++;
            int priority = initPriority;
            foreach(Northwoods.GoXam.Link linkInto in fromNode.LinksInto) {
                // Reaching the starting link again means the diagram has a loop.
                if(refLink == linkInto) {
                    Utils.ClearCurrentDiagram(this);
                    throw new ArgumentException(Properties.Resources.LoopsDetected);
                }
                priority = Math.Max(priority, GetLinkPriority(linkInto, initPriority));
            }
            return priority;
        }

        #region Events Treatment

        /// <summary>
        /// Carries the pallet state machine into the diagram and also handles right-button panning
        /// and dynamic padding. Any exception is logged with its message, and the rest of that move
        /// is skipped.
        /// </summary>
        private void myDiagram_PreviewMouseMove(object sender, MouseEventArgs e) {
            try {
                // When creating a node, the mouse is down
                if(e.LeftButton == MouseButtonState.Pressed) {
                    if(currentItemsPalletState == ItemPalletState.Creating) {
                        // The node is created at the mouse position inside its own transaction.
                        // The state becomes Moving, so creation happens only once per drag.
                        myDiagram.StartTransaction("Create Node");
                        // get where the mouse is and create the node in that position.

                        currentNode = this.CreateNode(currentSelectedItem, e.GetPosition(myDiagram));
                        SetCursorToArrow();
                        currentItemsPalletState = ItemPalletState.Moving;
                        myDiagram.CommitTransaction("Create Node");
                    }

                    if(currentItemsPalletState == ItemPalletState.CreatingTAG) {
                        // CreateNodeBasedOnTag switches the state to Moving, so the tag node is
                        // created once.
                        Engine.Memory item = TagsPallet.SelectedItem as Engine.Memory;
                        CreateNodeBasedOnTag(item.GetType().FullName, item.Address, item.MemoryType, TagsPallet.SelectedItem.ToString());
                    }

                    if(currentItemsPalletState == ItemPalletState.CreatingPlugin) {
                        if(selectedPluginOnTree.IsNode) {
                            if(selectedPluginOnTree.NodeInstance != null) {
                                CreateNodeBasedOnPlugin(selectedPluginOnTree.CategoryName, selectedPluginOnTree.NodeInstance);
                            } else if(selectedPluginOnTree.NodeInstanceAsync != null) {
                                CreateAsyncNodeBasedOnPlugin(selectedPluginOnTree.CategoryName, selectedPluginOnTree.NodeInstanceAsync);
                            }
                        }
                    }

                    // continue dragging the node
                    if((currentItemsPalletState == ItemPalletState.Moving) && (currentNode != null)) {
                        // Centres the node under the mouse: Location becomes the model point minus
                        // half the node's rendered size.
                        var NewPos = new Point((myDiagram.LastMousePointInModel.X - currentNode.ActualWidth / 2),
                            (myDiagram.LastMousePointInModel.Y - currentNode.ActualHeight / 2));
                        currentNode.Location = NewPos;
                    }
                }

                // node was released and added to the diagram
                if(e.LeftButton == MouseButtonState.Released && currentItemsPalletState == ItemPalletState.Moving) {
                    myDiagram.StartTransaction("Node placed in diagram");
                    // Snapping rounds to the nearest grid cell measured from the snap origin. For
                    // example, with cell width 10, origin 0 and x 23.4, Math.Round(2.34) gives 2,
                    // so x becomes 20. An exact half rounds to the even cell, because Math.Round
                    // uses banker's rounding by default.
                    if(currentNode != null && myDiagram.GridSnapEnabled) {
                        Point pt = currentNode.Location;
                        double cw = myDiagram.GridSnapCellSize.Width;
                        double ch = myDiagram.GridSnapCellSize.Height;
                        double x0 = myDiagram.GridSnapOrigin.X;
                        double y0 = myDiagram.GridSnapOrigin.Y;
                        double ix = Math.Round((pt.X - x0) / cw);
                        double iy = Math.Round((pt.Y - y0) / ch);
                        pt.X = ix * cw + x0;
                        pt.Y = iy * ch + y0;
                        currentNode.Location = pt;
                    }
                    currentItemsPalletState = ItemPalletState.None;
                    SetCursorToArrow();
                    myDiagram.CommitTransaction("Node placed in diagram");
                }

                // For diagram panning only (when the diagram is bigger than the diagram area)
                if(e.RightButton == MouseButtonState.Released) {
                    // Releasing the right button re-arms the reference capture for the next drag.
                    isRightMouseButtonPressed = false;
                }

                if(e.RightButton == MouseButtonState.Pressed) {
                    if(!isRightMouseButtonPressed) {
                        // The first pressed move captures the panel and mouse positions; later
                        // moves offset from them.
                        panningDiagramPositionRef = myDiagram.Panel.Position;
                        panningMousePositionRef = e.GetPosition(myDiagram);
                        isRightMouseButtonPressed = true;
                    }
                    // Offsets are divided by the scale so the content follows the pointer. At
                    // scale 0.5, moving the mouse 10 pixels right lowers the panel X position by
                    // 20 model units.
                    double factor = 1.0 / myDiagram.Panel.Scale; // the Scale affects the sensivity of the scroll

                    Point newPos = new Point(panningDiagramPositionRef.X +
                        (panningMousePositionRef.X - e.GetPosition(myDiagram).X) * factor,
                        panningDiagramPositionRef.Y + (panningMousePositionRef.Y -
                                                       e.GetPosition(myDiagram).Y) * factor);
                    myDiagram.Panel.Position = newPos;
                }

                // Dynamic Diagram padding (When nodes are out of the boundarie of the current sheet).
                if((myDiagram.Nodes != null) && (currentItemsPalletState == ItemPalletState.None) &&
                    (myDiagram.Panel.ExtentHeight > myDiagram.Panel.ViewportHeight ||
                     myDiagram.Panel.ExtentWidth > myDiagram.Panel.ViewportWidth)) {
                    // A 200-unit margin is added on every side only while the content exceeds the
                    // viewport and no creation is in progress; otherwise the padding is removed.
                    myDiagram.Padding = new Thickness(200, 200, 200, 200);
                }
                else { // remove padding if not applicable.
                    myDiagram.Padding = new Thickness(0, 0, 0, 0);
                }
            }
            catch(Exception err) {
                WriteLoggerError(string.Format(Properties.Resources.Error_Dragging_Node, err.Message), err);
            }
        }

        /// <summary>
        ///     Translates the type of a tag and its memory area into the category of the node that represents it.
        /// </summary>
        private static string TagIdToNodeId(string tagId, MemoryType memoryType) {
            // For example, a MemoryBit in the Input area gives "InputBit". A MemoryByte in any
            // area, or a DateTime memory outside the Internal area, gives null.
            switch(memoryType) {
                case MemoryType.Input:
                    if(tagId == TagTypeNames.Bit) return "InputBit";
                    if(tagId == TagTypeNames.Int) return "InputInt";
                    if(tagId == TagTypeNames.Float) return "InputFloat";
                    return null;
                case MemoryType.Output:
                    if(tagId == TagTypeNames.Bit) return "OutputBit";
                    if(tagId == TagTypeNames.Int) return "OutputInt";
                    if(tagId == TagTypeNames.Float) return "OutputFloat";
                    return null;
                case MemoryType.Internal:
                    if(tagId == TagTypeNames.Bit) return "InternalMemoryBit";
                    if(tagId == TagTypeNames.Int) return "InternalMemoryInt";
                    if(tagId == TagTypeNames.Float) return "InternalMemoryFloat";
                    if(tagId == TagTypeNames.DateTime) return "InternalMemoryDateTime";
                    if(tagId == TagTypeNames.TimeSpan) return "InternalMemoryTimeSpan";
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        ///     Creates a memory map node for the given tag at the last mouse position.
        /// </summary>
        public void CreateNodeBasedOnTag(string tagId, int memMapAddress, MemoryType memoryType, string nodeDescription) {
            // Unsupported tag types are ignored silently.
            string nodeID = TagIdToNodeId(tagId, memoryType);
            if(nodeID == null)
                return;

            // With no clone, a new node is built, bound to memMapAddress and carrying the given
            // description.
            currentNode = CreateNode(nodeID, myDiagram.LastMousePointInModel, null, memMapAddress, nodeDescription);
            SetCursorToArrow();
            // Moving lets myDiagram_PreviewMouseMove drag the new node until the button is
            // released.
            currentItemsPalletState = ItemPalletState.Moving;
        }

        public void CreateNodeBasedOnPlugin(string nodeTitle, CustomNode customNode) {
            // The tree item's category name is passed as the node title; the plugin instance comes
            // from the tree item.
            currentNode = nodesCreation.CreatePluginNode(myDiagram.LastMousePointInModel, customNode, null, nodeTitle);
            globalBindingProperties.IsDiagramCurrentlySaved = false;
            SetCursorToArrow();
            currentItemsPalletState = ItemPalletState.Moving;
        }

        public void CreateAsyncNodeBasedOnPlugin(string nodeTitle, CustomNodeAsync customNodeAsync) {
            currentNode = nodesCreation.CreatePluginNodeAsync(myDiagram.LastMousePointInModel, customNodeAsync, null, nodeTitle);
            globalBindingProperties.IsDiagramCurrentlySaved = false;
            SetCursorToArrow();
            currentItemsPalletState = ItemPalletState.Moving;
        }

        /// <summary>
        ///     Creates a new Node on the diagram
        /// </summary>
        /// <param name="nodeID">the category of Node</param>
        /// <param name="location">where on the diagram should it be located</param>
        public Node CreateNode(string nodeID, Point location, BaseNodeData clone = null, int memMapAddress = -1,
            string nodeDescription = null) {
            // The diagram is marked unsaved before dispatch, even when the category is unknown and
            // nothing is created.
            globalBindingProperties.IsDiagramCurrentlySaved = false;

            try {
                // Dispatches on the category string. A clone of the wrong type fails its cast; the
                // error is caught and logged, and null is returned, as for an unknown category.
                switch(nodeID) {
                    #region Memory Map Creation

                    case "InputBit":
                        return nodesCreation.CreateInputBit(location, (InputBit) clone, memMapAddress, nodeDescription);

                    case "InputInt":
                        return nodesCreation.CreateInputInt(location, (InputInt) clone, memMapAddress, nodeDescription);

                    case "InputFloat":
                        return nodesCreation.CreateInputFloat(location, (InputFloat) clone, memMapAddress,
                            nodeDescription);

                    case "OutputBit":
                        return nodesCreation.CreateOutputBit(location, (OutputBit) clone, memMapAddress, nodeDescription);

                    case "OutputInt":
                        return nodesCreation.CreateOutputInt(location, (OutputInt) clone, memMapAddress, nodeDescription);

                    case "OutputFloat":
                        return nodesCreation.CreateOutputFloat(location, (OutputFloat) clone, memMapAddress,
                            nodeDescription);

                    case "InternalMemoryBit":
                        return nodesCreation.CreateInternalMemoryBit(location, (InternalMemoryBit) clone,
                            memMapAddress, nodeDescription);

                    case "InternalMemoryInt":
                        return nodesCreation.CreateInternalMemoryInt(location, (InternalMemoryInt) clone,
                            memMapAddress, nodeDescription);

                    case "InternalMemoryFloat":
                        return nodesCreation.CreateInternalMemoryFloat(location, (InternalMemoryFloat) clone,
                            memMapAddress, nodeDescription);

                    case "InternalMemoryDateTime":
                        return nodesCreation.CreateInternalMemoryDateTime(location, (InternalMemoryDateTime)clone,
                            memMapAddress, nodeDescription);

                    case "InternalMemoryTimeSpan":
                        return nodesCreation.CreateInternalMemoryTimeSpan(location, (InternalMemoryTimeSpan)clone,
                            memMapAddress, nodeDescription);

                    #endregion

                    #region Internal Nodes

                    // Sources
                    case "BooleanSource":
                        return nodesCreation.CreateBooleanSource(location, (BooleanSource) clone);
                    case "NumericalSource":
                        return nodesCreation.CreateNumericalSource(location, (NumericalSource) clone);
                    case "DatetimeSource":
                        return nodesCreation.CreateDatetimeSource(location, (DatetimeSource)clone);
                    // Temporal Nodes
                    case "Clock":
                        // Clock and CycleTime ignore any clone and always start fresh.
                        return nodesCreation.CreateClock(location);
                    case "CycleTime":
                        return nodesCreation.CreateCycleTime(location);

                    // Utilities Nodes blocks
                    case "NotesNode":
                        return nodesCreation.CreateNotesNode(location, (NotesNode) clone);
                    case "ResetDiagramNode":
                        return nodesCreation.CreateResetDiagramNode(location, (ResetDiagramNode)clone);
                    #endregion

                    #region Create Plugin Node

                    // Plugin clones come through Paste. nodeDescription fills the slot where
                    // CreateNodeBasedOnPlugin passes the title.
                    case "InternalCustomNode":
                        return nodesCreation.CreatePluginNode(location, null, (InternalCustomNode) clone,
                            nodeDescription);

                    case "InternalCustomNodeAsync":
                        return nodesCreation.CreatePluginNodeAsync(location, null, (InternalCustomNodeAsync) clone,
                            nodeDescription);

                    #endregion
                }
                return null;
            }
            catch(Exception e) {
                log.Error(string.Format(Properties.Resources.MainWindow_CreateNode, e.Message));
                return null;
            }
        }

        /// <summary>
        ///     Link A node moved or received a click
        /// </summary>
        private void myDiagram_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // The properties tab comes forward whenever any node is selected, but the panel is
            // shown only when exactly one node is selected.
            int selectedNodesCount = myDiagram.SelectedParts.OfType<Node>().Count();
            if(selectedNodesCount > 0) {
                PropertiesTab.IsSelected = true;
            }
            globalBindingProperties.ShowPropertiesPanel = (selectedNodesCount == 1);

            foreach(Node node in e.RemovedItems.OfType<Node>()) {
                // Selected nodes draw above the others with ZOrder 5; deselected ones return to 0.
                node.ZOrder = 0;
            }
            foreach(Node node in e.AddedItems.OfType<Node>()) {
                node.ZOrder = 5;
            }
        }

        #region Drag and Drop

        private void myDiagram_Drop(object sender, DragEventArgs e) {
            // Only file drops are handled, and only the first of several dropped files is opened.
            if(!e.Data.GetDataPresent(DataFormats.FileDrop)) return;
            String[] FileList = (String[]) e.Data.GetData(DataFormats.FileDrop);
            if(FileList.Count() < 1) return;

            Utils.CheckAndLoadDiagram(this, FileList[0]);
        }

        #endregion

        private void WindowApplication_Loaded(object sender, RoutedEventArgs e) {
            // Plugins load in the background. If loading has not finished, ProcessCommandLineArgs
            // stores the arguments for FinnishLoadingPlugins.
            LoadPlugins();

            ProcessCommandLineArgs(SingleInstance<App>.CommandLineArgs);

            // The running flag output is set here and published by the next memory map update;
            // Window_Closing clears it.
            controlRunningMem.Value = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // An exitEvent other than None means the exit command already ran. None means the
            // window itself was closed, so the exit command runs with exitEvent set to Closing.
            // In both cases enableExitingApp decides whether closing goes ahead.
            if(Instance.exitEvent != ExitEvents.None) {
                e.Cancel = this.enableExitingApp == false;
            } else {
                Instance.exitEvent = ExitEvents.Closing;
                MenuItemExit.Command.Execute(this);
                e.Cancel = this.enableExitingApp == false;
            }
            // The running flag is cleared and pushed out, and preferences are saved, only when the
            // window really closes.
            if(e.Cancel == false) {
                controlRunningMem.Value = false;
                MemoryMap.Instance.Update();

                UserPreferences prefs = new UserPreferences();
                prefs.WindowHeight = this.Height;
                prefs.WindowWidth = this.Width;
                prefs.WindowTop = Top;
                prefs.WindowLeft = Left;
                prefs.WindowState = WindowState;
                prefs.UIOpacity = globalBindingProperties.UIOpacity;
                prefs.SeeThrough = globalBindingProperties.SeeThrough;
                prefs.Save();
            }
        }

        private void WindowApplication_Activated(object sender, EventArgs e) {
            // Once an exit is under way, activation no longer re-shows the window.
            if(Instance.exitEvent != ExitEvents.None)
                return;
            Application.Current.MainWindow.Show();
        }

        private void Properties_KeyDown(object sender, KeyEventArgs e) {
            if(Key.Return == e.Key) {
                // Enter in the properties panel moves keyboard focus to the diagram.
                myDiagram.Focus();
            }
        }

        private void TbMainCycleTime_InputValidationError(object sender, InputValidationErrorEventArgs e) {
            WriteLoggerInfo(string.Format(Properties.Resources.Cycle_Time_Range_Message));
        }

        private void VerticalSplitter_DragDelta(object sender, DragDeltaEventArgs e) {
            // Both search boxes follow the pallet's viewport width less 40.
            SearchBoxTags.Width = LeftPallet.ViewportWidth - 40.0;
            SearchBoxPlugins.Width = SearchBoxTags.Width;
        }
        #endregion

        #region Memory Map Names

        public void Instance_OutputsNameChanged(MemoryMap sender, MemoriesChangedEventArgs value) {
            // Output and input name changes share one handler; internal memory names go through
            // SwitchMemoryType.
            SwitchVariableType(sender, value);
        }

        public void Instance_InputsNameChanged(MemoryMap sender, MemoriesChangedEventArgs value) {
            SwitchVariableType(sender, value);
        }

        public void Instance_MemoriesNameChanged(MemoryMap sender, MemoriesChangedEventArgs value) {
            SwitchMemoryType(sender, value);
        }

        /// <summary>
        ///     Keeps the tags pallet and the input/output nodes in sync with the names of the memory map.
        /// </summary>
        private void SwitchVariableType(MemoryMap sender, MemoriesChangedEventArgs value) {
            // Bit, Int and Float memories also sync the descriptions of input and output nodes.
            // DateTime and TimeSpan only update the tags list. The DateTime and TimeSpan
            // collections may be null, while the others are used as they are.
            foreach(MemoryBit memory in value.MemoriesBit) {
                UpdateTagItem(memory,
                    typeof(OutputBit), node => ((OutputBit)node).Address,
                    typeof(InputBit), node => ((InputBit)node).Address);
            }

            foreach(MemoryInt memory in value.MemoriesInt) {
                UpdateTagItem(memory,
                    typeof(OutputInt), node => ((OutputInt)node).Address,
                    typeof(InputInt), node => ((InputInt)node).Address);
            }

            foreach(Engine.MemoryFloat memory in value.MemoriesFloat) {
                UpdateTagItem(memory,
                    typeof(OutputFloat), node => ((OutputFloat)node).Address,
                    typeof(InputFloat), node => ((InputFloat)node).Address);
            }

            if(value.MemoriesDateTime != null) {
                foreach(MemoryDateTime memory in value.MemoriesDateTime) {
                    UpdateTagItem(memory);
                }
            }

            if(value.MemoriesTimeSpan != null) {
                foreach(MemoryTimeSpan memory in value.MemoriesTimeSpan) {
                    if(memory != null) {
                        UpdateTagItem(memory);
                    }
                }
            }

            // The shown list is pointed back at the full list, filtered again when a search is
            // active, sorted by name and rebound to the pallet.
            listTagsItems = listTagsItemsWithoutFilters;
            if(globalBindingProperties.TagsSearch)
                ApplyTagsFilter();

            listTagsItems.Sort(SorterTagsByName);
            TagsPallet.ItemsSource = listTagsItems;
            TagsPallet.Items.Refresh();
            // The height is recalculated only while the tags expander is open.
            if(TagsExpander.IsExpanded)
                TagsPalletHeightUpdate();
        }

        // Adds, removes or refreshes a tag and, when node types are given, the description of the nodes bound to it.
        private void UpdateTagItem(Engine.Memory memory,
            Type outputNodeType = null, Func<BaseNodeData, int> outputAddressOf = null,
            Type inputNodeType = null, Func<BaseNodeData, int> inputAddressOf = null) {
            // A memory counts as output or input only when node types were passed and its area
            // matches; otherwise only the list is updated.
            bool isOutput = outputNodeType != null && memory.MemoryType == MemoryType.Output;
            bool isInput = inputNodeType != null && memory.MemoryType == MemoryType.Input;

            // Three cases. A newly named memory is listed, and its address is taken off the
            // reserved set. A memory without a name is unlisted, its address is reserved again and
            // bound descriptions are cleared. A named memory already listed only refreshes the
            // pallet and descriptions. For example, naming input bit 5 "Start" lists it and sets
            // "Start" on every InputBit node at address 5.
            if(memory.HasName && !listTagsItemsWithoutFilters.Contains(memory)) {
                listTagsItemsWithoutFilters.Add(memory);
                if(isOutput) {
                    Utils.RemoveMemoryAddressReservedForControlIO(MemoryType.Output, outputNodeType.Name, memory.Address);
                    SetMemMapNodesDescription(outputNodeType, outputAddressOf, memory.Address, memory.Name);
                } else if(isInput) {
                    Utils.RemoveMemoryAddressReservedForControlIO(MemoryType.Input, inputNodeType.Name, memory.Address);
                    SetMemMapNodesDescription(inputNodeType, inputAddressOf, memory.Address, memory.Name);
                }
            } else if(!memory.HasName) {
                listTagsItemsWithoutFilters.Remove(memory);
                if(isOutput) {
                    Utils.AddMemoryAddressReservedForControlIO(MemoryType.Output, outputNodeType.Name, memory.Address);
                    SetMemMapNodesDescription(outputNodeType, outputAddressOf, memory.Address, string.Empty);
                } else if(isInput) {
                    Utils.AddMemoryAddressReservedForControlIO(MemoryType.Input, inputNodeType.Name, memory.Address);
                    SetMemMapNodesDescription(inputNodeType, inputAddressOf, memory.Address, string.Empty);
                }
            } else {
                TagsPallet.Items.Refresh();
                if(isOutput) {
                    SetMemMapNodesDescription(outputNodeType, outputAddressOf, memory.Address, memory.Name);
                } else if(isInput) {
                    SetMemMapNodesDescription(inputNodeType, inputAddressOf, memory.Address, memory.Name);
                }
            }
        }

        /// <summary>
        ///     Keeps the internal memories list and nodes in sync with the names of the memory map.
        /// </summary>
        private void SwitchMemoryType(MemoryMap sender, MemoriesChangedEventArgs value) {
            foreach(MemoryBit memory in value.MemoriesBit) {
                UpdateInternalMemoryItem(memory, typeof(InternalMemoryBit), node => ((InternalMemoryBit)node).Address);
            }
            foreach(MemoryInt memory in value.MemoriesInt) {
                UpdateInternalMemoryItem(memory, typeof(InternalMemoryInt), node => ((InternalMemoryInt)node).Address);
            }
            foreach(Engine.MemoryFloat memory in value.MemoriesFloat) {
                UpdateInternalMemoryItem(memory, typeof(InternalMemoryFloat), node => ((InternalMemoryFloat)node).Address);
            }
            foreach(MemoryDateTime memory in value.MemoriesDateTime) {
                UpdateInternalMemoryItem(memory, typeof(InternalMemoryDateTime), node => ((InternalMemoryDateTime)node).Address);
            }
            foreach(MemoryTimeSpan memory in value.MemoriesTimeSpan) {
                UpdateInternalMemoryItem(memory, typeof(InternalMemoryTimeSpan), node => ((InternalMemoryTimeSpan)node).Address);
            }
        }

        /// <summary>
        /// Same three cases as UpdateTagItem, applied to the internal memories list, which is
        /// neither filtered nor sorted here.
        /// </summary>
        private void UpdateInternalMemoryItem(Engine.Memory memory, Type nodeType, Func<BaseNodeData, int> addressOf) {
            if(memory.HasName && !listInternalMemoriesItems.Contains(memory)) {
                listInternalMemoriesItems.Add(memory);
                Utils.RemoveMemoryAddressReservedForControlIO(MemoryType.Internal, nodeType.Name, memory.Address);
                SetMemMapNodesDescription(nodeType, addressOf, memory.Address, memory.Name);
            } else if(!memory.HasName) {
                listInternalMemoriesItems.Remove(memory);
                Utils.AddMemoryAddressReservedForControlIO(MemoryType.Internal, nodeType.Name, memory.Address);
                SetMemMapNodesDescription(nodeType, addressOf, memory.Address, string.Empty);
            } else {
                SetMemMapNodesDescription(nodeType, addressOf, memory.Address, memory.Name);
            }
        }

        // Sets the description of every memory map node of the given type that points to the given address.
        private static void SetMemMapNodesDescription(Type nodeType, Func<BaseNodeData, int> addressOf, int address,
            string description) {
            // Only nodes whose runtime type equals nodeType change; a subclass does not match. The
            // && means addressOf runs only on nodes that passed the type test, so its cast always
            // succeeds.
            foreach(BaseNodeData node in GlobalVariables.memoryMapNodes) {
                if(node.GetType().Equals(nodeType) && address == addressOf(node)) {
                    node.NodeDescription = description;
                }
            }
        }

        private void TagsExpander_Expanded(object sender, RoutedEventArgs e) {
            TagsPalletHeightUpdate();
        }

        private void TagsExpander_Collapsed(object sender, RoutedEventArgs e) {
            // Fixed height of the collapsed tags expander.
            globalBindingProperties.TagsExpanderHeight = 23.0;
        }

        public void TagsPalletHeightUpdate() {
            if(TagsPallet.Items.Count > 0) {
                // 22 units per tag on top of the minimum, capped at the maximum; for example, 5
                // tags add 110 to the minimum. The empty test reads the pallet's Items, while the
                // height counts listTagsItems.
                double height = listTagsItems.Count * 22 + GlobalConstants.MIN_HEIGHT_TAGS_EXPANDER;
                globalBindingProperties.TagsExpanderHeight = height < GlobalConstants.MAX_HEIGHT_TAGS_EXPANDER ? height : GlobalConstants.MAX_HEIGHT_TAGS_EXPANDER;
            } else {
                globalBindingProperties.TagsExpanderHeight = GlobalConstants.MIN_HEIGHT_TAGS_EXPANDER;
            }
        }

        /// <summary>
        /// Filters the tags of the Tags Pallet by the search expression.
        /// </summary>
        public List<Engine.Memory> ApplyTagsFilter() {
            // Uses the same scheme as ApplyPluginsFilter. The union restores tags hidden by an
            // earlier search into a new list, and that snapshot becomes the full list being
            // walked. Tags whose name does not contain the expression, ignoring case, are removed
            // from the shown list.
            if(listTagsItemsWithoutFilters.Count > 0) {
                listTagsItems = listTagsItems.Union(listTagsItemsWithoutFilters).ToList();
                listTagsItemsWithoutFilters = listTagsItems.ToList();

                foreach(Engine.Memory tag in listTagsItemsWithoutFilters) {
                    if(!tag.Name.ToUpper().Contains(globalBindingProperties.TagsSearchExpression.ToUpper())) {
                        listTagsItems.Remove(tag);
                    }
                }
            }
            return listTagsItems;
        }

        #endregion

        #region Node Description

        private void Description_TextChanged(object sender, TextChangedEventArgs e) {
            // Renames the memory behind the selected memory map node from its description box.
            // Each box serves one node type, named in its Tag, so edits in boxes for other types
            // are ignored.
            TextBox descriptionBox = (TextBox)sender;
            // The box is made editable first; the reserved-address check below may lock it again.
            descriptionBox.IsReadOnly = false;
            if(myDiagram.SelectedNode == null)
                return;

            BaseNodeData nodeData = (BaseNodeData)myDiagram.SelectedNode.Data;
            if(nodeData.NodeType != descriptionBox.Tag.ToString())
                return;

            Type nodeType;
            MemoryType memoryType;
            int address;
            Func<BaseNodeData, int> addressOf;
            Func<Engine.Memory> getMemory;

            // Each case picks the node type, memory area, address reader and a getter for the
            // memory; any other node type is not renamed here.
            switch(nodeData.NodeType) {
                case "InputBit":
                    nodeType = typeof(InputBit);
                    memoryType = MemoryType.Input;
                    addressOf = node => ((InputBit)node).Address;
                    address = addressOf(nodeData);
                    // The lambda reads address when it is called, which happens only after address
                    // is set.
                    getMemory = () => MemoryMap.Instance.GetBit(address, memoryType);
                    break;
                case "InputInt":
                    nodeType = typeof(InputInt);
                    memoryType = MemoryType.Input;
                    addressOf = node => ((InputInt)node).Address;
                    address = addressOf(nodeData);
                    getMemory = () => MemoryMap.Instance.GetInt(address, memoryType);
                    break;
                case "InputFloat":
                    nodeType = typeof(InputFloat);
                    memoryType = MemoryType.Input;
                    addressOf = node => ((InputFloat)node).Address;
                    address = addressOf(nodeData);
                    getMemory = () => MemoryMap.Instance.GetFloat(address, memoryType);
                    break;
                case "OutputBit":
                    nodeType = typeof(OutputBit);
                    memoryType = MemoryType.Output;
                    addressOf = node => ((OutputBit)node).Address;
                    address = addressOf(nodeData);
                    getMemory = () => MemoryMap.Instance.GetBit(address, memoryType);
                    break;
                case "OutputInt":
                    nodeType = typeof(OutputInt);
                    memoryType = MemoryType.Output;
                    addressOf = node => ((OutputInt)node).Address;
                    address = addressOf(nodeData);
                    getMemory = () => MemoryMap.Instance.GetInt(address, memoryType);
                    break;
                case "OutputFloat":
                    nodeType = typeof(OutputFloat);
                    memoryType = MemoryType.Output;
                    addressOf = node => ((OutputFloat)node).Address;
                    address = addressOf(nodeData);
                    getMemory = () => MemoryMap.Instance.GetFloat(address, memoryType);
                    break;
                case "InternalMemoryBit":
                    nodeType = typeof(InternalMemoryBit);
                    memoryType = MemoryType.Internal;
                    addressOf = node => ((InternalMemoryBit)node).Address;
                    address = addressOf(nodeData);
                    getMemory = () => MemoryMap.Instance.GetBit(address, memoryType);
                    break;
                case "InternalMemoryInt":
                    nodeType = typeof(InternalMemoryInt);
                    memoryType = MemoryType.Internal;
                    addressOf = node => ((InternalMemoryInt)node).Address;
                    address = addressOf(nodeData);
                    getMemory = () => MemoryMap.Instance.GetInt(address, memoryType);
                    break;
                case "InternalMemoryFloat":
                    nodeType = typeof(InternalMemoryFloat);
                    memoryType = MemoryType.Internal;
                    addressOf = node => ((InternalMemoryFloat)node).Address;
                    address = addressOf(nodeData);
                    getMemory = () => MemoryMap.Instance.GetFloat(address, memoryType);
                    break;
                case "InternalMemoryDateTime":
                    nodeType = typeof(InternalMemoryDateTime);
                    memoryType = MemoryType.Internal;
                    addressOf = node => ((InternalMemoryDateTime)node).Address;
                    address = addressOf(nodeData);
                    getMemory = () => MemoryMap.Instance.GetDateTime(address, memoryType);
                    break;
                case "InternalMemoryTimeSpan":
                    nodeType = typeof(InternalMemoryTimeSpan);
                    memoryType = MemoryType.Internal;
                    addressOf = node => ((InternalMemoryTimeSpan)node).Address;
                    address = addressOf(nodeData);
                    getMemory = () => MemoryMap.Instance.GetTimeSpan(address, memoryType);
                    break;
                default:
                    return;
            }

            // Only addresses owned by this application can be renamed from here.
            if(!Utils.IsMemoryAddressReservedForControlIO(memoryType, nodeData.NodeType, address)) {
                DisableWriteToNodeDescriptionProperty(ref descriptionBox);
                return;
            }

            descriptionBox.IsReadOnly = false;
            // The memory's Name is set, then every node of this type at this address takes the new
            // name.
            Engine.Memory memory = getMemory();
            memory.Name = descriptionBox.Text;
            SetMemMapNodesDescription(nodeType, addressOf, address, memory.Name);
        }

        /// <summary>
        /// Once the caret has moved past position 1, restores and locks the text recorded when the
        /// box was clicked at position 0. With the caret at 0 or 1, the box stays editable. Nothing
        /// is restored when no text was recorded.
        /// </summary>
        private void DisableWriteToNodeDescriptionProperty(ref TextBox textbox) {
            if(textbox.CaretIndex > 1) {
                if(NodeDescriptionFromExternalApp != string.Empty) {
                    textbox.Text = NodeDescriptionFromExternalApp;
                    textbox.IsReadOnly = true;
                }
            } else {
                textbox.IsReadOnly = false;
            }
        }

        private void Description_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            TextBox descriptionBox = (TextBox)sender;
            if(descriptionBox.CaretIndex == 0) {
                // Records the text present before editing starts, for
                // DisableWriteToNodeDescriptionProperty to restore.
                NodeDescriptionFromExternalApp = descriptionBox.Text;
            }
        }

        #endregion

        #region Logger

        private void UpdateLoggerEvent(object sender, EventArgs e) {
            // Rewrites the bound text only when something was logged since the last tick, scrolls
            // to the newest line and brings the logger tab forward.
            if(updateLogger) {
                globalBindingProperties.EventsLoggerText = loggerData.ToString();
                ScrollerLogger.ScrollToEnd();
                LoggerTab.IsSelected = true;
                updateLogger = false;
            }
        }

        public void WriteLoggerInfo(string message) {
            // Info entries carry only the time of day, in the long time format.
            string entry = DateTime.Now.ToLongTimeString() + ": " + message;
            log.Info(entry);
            AppendLoggerEntry(entry);
        }

        public void WriteLoggerError(string message, Exception error) {
            // Error entries carry the full date and time, formatted in the thread culture set in
            // the constructor when called on that thread.
            string entry = DateTime.Now.ToString() + ": " + message;
            log.Error(entry, error);
            AppendLoggerEntry(entry);
        }

        // Keeps only the last 1000 entries in the logger panel.
        private void AppendLoggerEntry(string entry) {
            loggerQueue.Enqueue(entry);
            loggerData.AppendLine(entry);
            if(loggerQueue.Count > GlobalConstants.MaxLineLoggerCount) {
                string oldest = loggerQueue.Dequeue();
                // AppendLine adds Environment.NewLine after each entry, two characters on Windows.
                // Removing the entry's length plus 2 from the start therefore drops exactly the
                // oldest line.
                loggerData.Remove(0, oldest.Length + 2);
            }
            updateLogger = true;
        }

        #endregion

        #region Cursors

        public void SetCursorToHand() {
            // Sets the same cursor on every pallet and on the diagram; SetCursorToArrow restores
            // the arrow on all of them.
            InternalMemory.Cursor = Cursors.Hand;
            SourcesPallet.Cursor = Cursors.Hand;
            UtilsBlocksPallet.Cursor = Cursors.Hand;
            TagsPallet.Cursor = Cursors.Hand;
            PluginsPallet.Cursor = Cursors.Hand;
            myDiagram.Cursor = Cursors.Hand;
        }

        public void SetCursorToArrow() {
            InternalMemory.Cursor = Cursors.Arrow;
            SourcesPallet.Cursor = Cursors.Arrow;
            UtilsBlocksPallet.Cursor = Cursors.Arrow;
            TagsPallet.Cursor = Cursors.Arrow;
            PluginsPallet.Cursor = Cursors.Arrow;
            myDiagram.Cursor = Cursors.Arrow;
        }

        #endregion

        #region Windows Commands

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // Every window command binding is always enabled.
            e.CanExecute = true;
        }

        private void CommandBinding_ExecutedClose(object sender, ExecutedRoutedEventArgs e) {
            SystemCommands.CloseWindow(this);
        }

        private void CommandBinding_ExecutedMaximize(object sender, ExecutedRoutedEventArgs e) {
            // Toggles between maximized and normal.
            if(WindowState == WindowState.Maximized) {
                SystemCommands.RestoreWindow(this);
            }
            else {
                SystemCommands.MaximizeWindow(this);
            }
        }

        private void CommandBinding_ExecutedMinimize(object sender, ExecutedRoutedEventArgs e) {
            SystemCommands.MinimizeWindow(this);
        }

        private void ViewThrough_Clicked(object sender, RoutedEventArgs e) {
            globalBindingProperties.SeeThrough = !globalBindingProperties.SeeThrough;
        }
        #endregion

        #region Window Drag and Resize

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Header dragging, window dragging and resizing are all delegated to
            // WindowBehaviorFixes.
            windowBehavior.Header_MouseLeftButtonDown(sender, e);
        }

        private void Header_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            windowBehavior.Header_MouseLeftButtonUp(sender, e);
        }

        private void Header_MouseMove(object sender, MouseEventArgs e) {
            windowBehavior.Header_MouseMove(sender, e);
        }

        private void Resize(object sender, MouseButtonEventArgs e) {
            windowBehavior.resizeWindow(sender);
        }

        private void Drag(object sender, MouseButtonEventArgs e) {
            windowBehavior.dragWindow();
        }
        #endregion

        #region Recently Opened Files

        private bool RecentFilesOpenedClick(string filepath) {
            // A missing file shows a message and returns false without touching the current
            // diagram.
            if(File.Exists(filepath) == false) {
                MessageBox.Show(string.Format("File not found:\n{0}\n" +
                    "Please make sure that the file exists and that you can access it.", filepath), "File Not Found", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            Utils.CheckAndLoadDiagram(this, filepath);
            return true;
        }
        #endregion

        #region Helper Types

        /// <summary>
        /// Full type names used to recognise a tag's memory type from item.GetType().FullName. Only
        /// Bit, Int, Float, DateTime and TimeSpan lead to a node in TagIdToNodeId.
        /// </summary>
        private static class TagTypeNames {
            public static readonly string Bit = typeof(MemoryBit).FullName;
            public static readonly string Byte = typeof(MemoryByte).FullName;
            public static readonly string Short = typeof(MemoryShort).FullName;
            public static readonly string Int = typeof(MemoryInt).FullName;
            public static readonly string Long = typeof(MemoryLong).FullName;
            public static readonly string Float = typeof(Engine.MemoryFloat).FullName;
            public static readonly string Double = typeof(MemoryDouble).FullName;
            public static readonly string String = typeof(MemoryString).FullName;
            public static readonly string DateTime = typeof(MemoryDateTime).FullName;
            public static readonly string TimeSpan = typeof(MemoryTimeSpan).FullName;
        }

        // Sorts the tags by name.
        public class TagsSorter : IComparer<Engine.Memory> {
            public int Compare(Engine.Memory first, Engine.Memory second) {
                // Culture-sensitive comparison in the current culture; a null Name in the first
                // argument throws.
                return first.Name.CompareTo(second.Name);
            }
        }

        // Sorts the plugins by description.
        public class PluginsSorter : IComparer<PluginTreeItemId> {
            public int Compare(PluginTreeItemId first, PluginTreeItemId second) {
                // Culture-sensitive comparison of ItemDescription; a null description in the first
                // argument throws.
                return first.ItemDescription.CompareTo(second.ItemDescription);
            }
        }

        public struct LinkToPaste {
            public string FromNode;
            public int FromSocket;
            public string ToNode;
            public int ToSocket;
            public string LinkType;
        }

        #endregion
    }
}
