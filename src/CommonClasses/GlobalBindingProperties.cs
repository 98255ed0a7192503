/*
 * Holds the shared window state that a ControlIO control binds to: opacity, panel sizes, file
 * names, memory map bounds, cycle time, run and pause state, and the tag and plugin search
 * filters. Each setter stores its value and raises PropertyChanged so the bindings re-read it.
 * Several setters also act directly on the receiver passed to the constructor: they set the timer
 * interval, check or uncheck the play, pause and search buttons, and rebuild the tag and plugin
 * palettes. The three derived opacity values have no fields and are recomputed from SeeThrough and
 * UIOpacity. The search flags and their expressions drive each other, so setting one can re-enter
 * the other.
 */
using RG.ControlIO.UserControls;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace RG.ControlIO.CommonClasses
{
    public class GlobalBindingProperties : INotifyPropertyChanged
    {
        /// <summary>
        /// The receiver is kept for the setters that update its controls. Only the mainTimer access
        /// is null-checked, so other setters that touch it assume the receiver and its named
        /// elements already exist.
        /// </summary>
        public GlobalBindingProperties(ControlIO receiver)
        {
            this._receiver = receiver;
        }

        public bool SeeThrough
        {
            get { return _SeeThrough; }
            set
            {
                // With this guard, setting the current value raises nothing. Otherwise the setter
                // also announces the three opacity properties, because they have no setters of
                // their own to raise events.
                if (_SeeThrough == value) return;
                _SeeThrough = value;
                var handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("SeeThrough"));
                    // Raising the names of the getter-only properties makes bindings call their
                    // getters again, which now see the new SeeThrough value.
                    handler(this, new PropertyChangedEventArgs("TitleBarOpacity"));
                    handler(this, new PropertyChangedEventArgs("MenuOpacity"));
                    handler(this, new PropertyChangedEventArgs("DiagramOpacity"));
                }
            }
        }

        public double UIOpacity
        {
            get { return _UIOpacity; }
            set
            {
                // The comparison is exact on doubles, so any tiny difference counts as a change
                // and raises all four notifications.
                if (_UIOpacity == value) return;
                _UIOpacity = value;
                var handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("UIOpacity"));
                    handler(this, new PropertyChangedEventArgs("TitleBarOpacity"));
                    handler(this, new PropertyChangedEventArgs("MenuOpacity"));
                    handler(this, new PropertyChangedEventArgs("DiagramOpacity"));
                }
            }
        }

        /// <summary>
        /// In see-through mode the title bar gets a third of the remaining transparency. With
        /// UIOpacity 0.4 it is (1 - 0.4) / 3 = 0.2, and with UIOpacity 1.0 it drops to 0. When
        /// SeeThrough is off it stays fully opaque at 1.
        /// </summary>
        public double TitleBarOpacity
        {
            get
            {
                if (SeeThrough)
                    return (1.0 - this.UIOpacity) / 3.0;
                return 1.0;
            }
        }

        /// <summary>
        /// The menu sits halfway between UIOpacity and fully opaque. With UIOpacity 0.4 it is 0.4 +
        /// 0.6 / 2 = 0.7.
        /// </summary>
        public double MenuOpacity
        {
            get
            {
                if (SeeThrough)
                    return this.UIOpacity + ((1.0 - this.UIOpacity) / 2.0);
                return 1.0;
            }
        }

        /// <summary>
        /// The diagram follows UIOpacity directly, and is 1 when SeeThrough is off.
        /// </summary>
        public double DiagramOpacity
        {
            get
            {
                if (SeeThrough)
                    return this.UIOpacity;
                return 1.0;
            }
        }

        /// <summary>
        /// Unlike SeeThrough, this setter and the plain setters below have no equality guard, so
        /// they raise PropertyChanged on every assignment, even when the value is the same.
        /// </summary>
        public bool ShowOverview
        {
            get { return this._ShowOverview; }
            set
            {
                this._ShowOverview = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("ShowOverview"));
            }
        }

        public double PluginsPropertiesWindowWidth
        {
            get { return _PluginsPropertiesWindowWidth; }
            set
            {
                _PluginsPropertiesWindowWidth = value;
                var handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs("PluginsPropertiesWindowWidth"));
            }
        }

        public string EventsLoggerText
        {
            get { return _EventsLoggerText; }
            set
            {
                _EventsLoggerText = value;
                var handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs("EventsLoggerText"));
            }
        }

        public bool ShowPropertiesPanel
        {
            get { return _ShowPropertiesPanel; }
            set
            {
                _ShowPropertiesPanel = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("ShowPropertiesPanel"));
            }
        }
        public double TagsExpanderHeight
        {
            get { return _TagsExpanderHeight; }
            set
            {
                _TagsExpanderHeight = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("TagsExpanderHeight"));
            }
        }
        public string SavedFilePath
        {
            get { return _SavedFilePath; }
            set
            {
                _SavedFilePath = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("SavedFilePath"));
            }
        }
        public string SavedFileName
        {
            get { return _SavedFileName; }
            set
            {
                _SavedFileName = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("SavedFileName"));
            }
        }

        /// <summary>
        /// The memory map bounds are stored as given. Nothing in this class relates the lower bound
        /// to any of the per-type upper bounds.
        /// </summary>
        public int LowerMemMapAddress
        {
            get { return _LowerMemMapAddress; }
            set
            {
                _LowerMemMapAddress = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("LowerMemMapAddress"));
            }
        }
        public int BitUpperMemMapAddress
        {
            get { return _BitUpperMemMapAddress; }
            set
            {
                _BitUpperMemMapAddress = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("BitUpperMemMapAddress"));
            }
        }
        public int ByteUpperMemMapAddress
        {
            get { return _ByteUpperMemMapAddress; }
            set
            {
                _ByteUpperMemMapAddress = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("ByteUpperMemMapAddress"));
            }
        }
        public int ShortUpperMemMapAddress
        {
            get { return _ShortUpperMemMapAddress; }
            set
            {
                _ShortUpperMemMapAddress = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("ShortUpperMemMapAddress"));
            }
        }
        public int IntUpperMemMapAddress
        {
            get { return _IntUpperMemMapAddress; }
            set
            {
                _IntUpperMemMapAddress = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("IntUpperMemMapAddress"));
            }
        }
        public int LongUpperMemMapAddress
        {
            get { return _LongUpperMemMapAddress; }
            set
            {
                _LongUpperMemMapAddress = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("LongUpperMemMapAddress"));
            }
        }
        public int FloatUpperMemMapAddress
        {
            get { return _FloatUpperMemMapAddress; }
            set
            {
                _FloatUpperMemMapAddress = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("FloatUpperMemMapAddress"));
            }
        }
        public int DoubleUpperMemMapAddress
        {
            get { return _DoubleUpperMemMapAddress; }
            set
            {
                _DoubleUpperMemMapAddress = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("DoubleUpperMemMapAddress"));
            }
        }
        public int StringUpperMemMapAddress
        {
            get { return _StringUpperMemMapAddress; }
            set
            {
                _StringUpperMemMapAddress = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("StringUpperMemMapAddress"));
            }
        }
        public int DateTimeUpperMemMapAddress
        {
            get { return _DateTimeUpperMemMapAddress; }
            set
            {
                _DateTimeUpperMemMapAddress = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("DateTimeUpperMemMapAddress"));
            }
        }
        public int TimeSpanUpperMemMapAddress
        {
            get { return _TimeSpanUpperMemMapAddress; }
            set
            {
                _TimeSpanUpperMemMapAddress = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("TimeSpanUpperMemMapAddress"));
            }
        }

        public int MainCycleTime
        {
            get { return _MainCycleTime; }
            set
            {
                // There is no equality guard, so every assignment updates the timer and raises
                // both events.
                _MainCycleTime = value;
                // Cycle time is in milliseconds, so 100 gives the main timer a 0.1 s interval. The
                // timer exists only once the window has loaded.
                if (_receiver.mainTimer != null) _receiver.mainTimer.Interval = TimeSpan.FromMilliseconds(MainCycleTime);
                var handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("MainCycleTime"));
                }
                // MainCycleTimeChanged is a separate plain event, raised after PropertyChanged,
                // for listeners that need to react to the new cycle time rather than only refresh
                // a binding.
                if (MainCycleTimeChanged != null) MainCycleTimeChanged(this, new EventArgs());
            }
        }
        public event EventHandler MainCycleTimeChanged;
        /// <summary>
        /// The run state starts as Stopped, so the play button begins unchecked.
        /// </summary>
        MainState _MainStatus = MainState.Stopped;
        public MainState MainStatus
        {
            get { return _MainStatus; }
            set
            {
                if (value == _MainStatus) return;
                _MainStatus = value;
                // The play button is checked only for Running; every other state unchecks it.
                // Because of the guard above, assigning the current state leaves the button alone.
                _receiver.BtPlay.IsChecked = _MainStatus == MainState.Running ? true : false;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("MainStatus"));
            }
        }

        public bool IsPaused
        {
            get { return _IsPaused; }
            set
            {
                if (value == _IsPaused) return;
                _IsPaused = value;
                // The pause button mirrors the flag both ways, so setting IsPaused from code also
                // updates the button.
                _receiver.BtPause.IsChecked = _IsPaused;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("IsPaused"));
            }
        }
        public bool IsDebugging
        {
            get { return _IsDebugging; }
            set
            {
                if (value == _IsDebugging) return;
                _IsDebugging = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("IsDebugging"));
            }
        }

        /// <summary>
        /// This defaults to true, so a fresh diagram shows its label without the unsaved marker.
        /// </summary>
        private bool _IsDiagramCurrentlySaved = true;
        public bool IsDiagramCurrentlySaved
        {
            get { return _IsDiagramCurrentlySaved; }
            set
            {
                this._IsDiagramCurrentlySaved = value;
                // The label is rebuilt from the path on every set, with a trailing "*" when
                // unsaved. For example, path C:\d\plant.xml, marked unsaved, gives
                // C:\d\plant.xml*.
                LabelSavedDiagramFileName = DiagramFileNameWithPath;
                if (!this._IsDiagramCurrentlySaved)
                    LabelSavedDiagramFileName += "*";
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("IsDiagramCurrentlySaved"));
            }
        }
        /// <summary>
        /// This setter raises no PropertyChanged for itself; it refreshes the label and
        /// SavedFileName instead. It resets the label to the bare path, so any "*" disappears until
        /// IsDiagramCurrentlySaved is set again. Because of that, set the path first and the saved
        /// flag second.
        /// </summary>
        public string DiagramFileNameWithPath
        {
            get { return _DiagramFileNameWithPath; }
            set
            {
                this._DiagramFileNameWithPath = value;
                LabelSavedDiagramFileName = DiagramFileNameWithPath;
                // SavedFileName keeps the text after the last backslash: C:\d\plant.xml gives
                // plant.xml. With no backslash, LastIndexOf returns -1, the start index becomes 0,
                // and the whole string is kept. A null path throws here.
                SavedFileName = _DiagramFileNameWithPath.Substring(_DiagramFileNameWithPath.LastIndexOf("\\") + 1);
            }
        }
        public string LabelSavedDiagramFileName
        {
            get { return _LabelSavedDiagramFileName; }
            set
            {
                this._LabelSavedDiagramFileName = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("LabelSavedDiagramFileName"));
            }
        }

        /// <summary>
        /// Factory sync starts enabled, whereas timer sync starts disabled.
        /// </summary>
        private bool _IsSyncFactory = true;
        public bool IsSyncFactory
        {
            get { return _IsSyncFactory; }
            set
            {
                this._IsSyncFactory = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("IsSyncFactory"));
            }
        }
        public bool IsSyncTimers
        {
            get { return _IsSyncTimers; }
            set
            {
                _IsSyncTimers = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("IsSyncTimers"));
            }
        }

        /// <summary>
        /// Raises PropertyChanged, because the window title is set after the window's bindings
        /// have read it.
        /// </summary>
        public string ApplicationTitle
        {
            get { return _ApplicationTitle; }
            set
            {
                // The title notifies only on a real change, so assigning the same title does not
                // make the window re-read it.
                if (_ApplicationTitle != value)
                {
                    _ApplicationTitle = value;
                    var handler = PropertyChanged;
                    if (handler != null) handler(this, new PropertyChangedEventArgs("ApplicationTitle"));
                }
            }
        }
        public bool TagsSearch
        {
            get { return _TagsSearch; }
            set
            {
                _TagsSearch = value;

                // Clearing the flag also clears the expression. If the expression was non-empty,
                // that re-enters this setter through TagsSearchExpression with false. The filter,
                // sort and refresh then run once in that nested call and once more below.
                if (!_TagsSearch)
                    TagsSearchExpression = string.Empty;

                // Turning search on with a null or empty expression leaves the flag true but
                // unchecks the receiver's search button and applies no filter. An empty search
                // therefore changes no items.
                if (_TagsSearch == true && (TagsSearchExpression == string.Empty || TagsSearchExpression == null))
                {
                    _TagsSearch = true;
                    _receiver.TagsSearchBT.IsChecked = false;
                }
                else
                {
                    // The filter, sort and refresh steps run in this order: filter the tag list,
                    // sort it with the receiver's name comparer, rebind it as the palette source,
                    // resize the palette only if its expander is open, then refresh the displayed
                    // items.
                    _receiver.ApplyTagsFilter();
                    _receiver.listTagsItems.Sort(_receiver.SorterTagsByName);

                    _receiver.TagsPallet.ItemsSource = _receiver.listTagsItems;

                    if (_receiver.TagsExpander.IsExpanded)
                        _receiver.TagsPalletHeightUpdate();

                    _receiver.TagsPallet.Items.Refresh();
                }
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("TagsSearch"));
            }
        }
        /// <summary>
        /// A new non-empty expression switches search on, which filters immediately; a new empty
        /// expression switches it off. A null value is not equal to string.Empty, so it sets
        /// TagsSearch to true, which then takes the empty-expression branch and unchecks the
        /// button. PropertyChanged for the expression is raised even when the value did not change.
        /// </summary>
        public string TagsSearchExpression
        {
            get { return _TagsSearchExpression; }
            set
            {
                if (_TagsSearchExpression != value)
                {
                    _TagsSearchExpression = value;
                    if (_TagsSearchExpression != string.Empty)
                        TagsSearch = true;
                    else
                        TagsSearch = false;
                }
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("TagsSearchExpression"));
            }
        }

        /// <summary>
        /// Only replacing the whole collection is announced here, and the comparison is by
        /// reference. Adding or removing items is reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<PluginsTreeItem> PluginsTreeItemsList
        {
            get { return _PluginsTreeItemsList; }
            set
            {
                if (_PluginsTreeItemsList != value)
                {
                    _PluginsTreeItemsList = value;
                    RaisePropertyChanged("PluginsTreeItemsList");
                }
            }
        }

        public bool PluginsSearch
        {
            get { return _PluginsSearch; }
            set
            {
                _PluginsSearch = value;

                // This works the same way as the tags flag: clearing it empties the expression,
                // which can re-enter this setter with false before the code below runs.
                if (!_PluginsSearch)
                    PluginsSearchExpression = string.Empty;

                // Only string.Empty is checked here. The expression field starts as string.Empty,
                // and the expression setter routes null to false, so a null expression does not
                // reach this branch through that setter.
                if (_PluginsSearch == true && PluginsSearchExpression == string.Empty)
                {
                    _PluginsSearch = true;
                    _receiver.PluginsSearchBT.IsChecked = false;
                }
                else
                {
                    // The plugin list is filtered, sorted by name, and then used to rebuild the
                    // tree before the palette is refreshed. The tree therefore always reflects the
                    // sorted, filtered list.
                    _receiver.ApplyPluginsFilter();
                    _receiver.listPluginsExternalInstances.Sort(_receiver.SorterPluginsByName);
                    _receiver.PopulatePluginTree(_receiver.listPluginsExternalInstances);
                    _receiver.PluginsPallet.Refresh();
                }

                RaisePropertyChanged("PluginsSearch");
            }
        }

        public string PluginsSearchExpression
        {
            get { return _PluginsSearchExpression; }
            set
            {
                if (_PluginsSearchExpression != value)
                {
                    _PluginsSearchExpression = value;
                    // Here both null and empty turn plugin search off. In the tags setter, only an
                    // empty value does.
                    if (_PluginsSearchExpression != null && _PluginsSearchExpression != string.Empty)
                        PluginsSearch = true;
                    else
                        PluginsSearch = false;
                }

                RaisePropertyChanged("PluginsSearchExpression");
            }
        }

        /// <summary>
        /// This defaults to 64 and is stored as given. Bindings see a change through the
        /// notification raised below.
        /// </summary>
        public int MaxMemoryNameLength
        {
            get { return _MaxMemoryNameLength; }

            set
            {
                _MaxMemoryNameLength = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("MaxMemoryNameLength"));
            }
        }

        public double MinValueIntegerUpDownTextbox
        {
            // This is a constant computed on each read. Since it never changes, it raises no
            // notification and has no setter.
            get { return 1e+18 * (-1); }
        }

        private ControlIO _receiver;
        private bool _SeeThrough;
        /// <summary>
        /// UIOpacity starts fully opaque. So if SeeThrough is turned on without changing it, the
        /// title bar becomes 0, while the menu and the diagram stay at 1.
        /// </summary>
        private double _UIOpacity = 1.0;
        private bool _ShowOverview;
        private string _EventsLoggerText;
        private bool _ShowPropertiesPanel;
        private double _PluginsPropertiesWindowWidth = 400;
        private double _TagsExpanderHeight = 23;
        private string _SavedFilePath;
        private string _SavedFileName;

        private int _LowerMemMapAddress;
        private int _BitUpperMemMapAddress;
        private int _ByteUpperMemMapAddress;
        private int _ShortUpperMemMapAddress;
        private int _IntUpperMemMapAddress;
        private int _LongUpperMemMapAddress;
        private int _FloatUpperMemMapAddress;
        private int _DoubleUpperMemMapAddress;
        private int _StringUpperMemMapAddress;
        private int _DateTimeUpperMemMapAddress;
        private int _TimeSpanUpperMemMapAddress;

        private int _MainCycleTime;
        private bool _IsPaused;
        private bool _IsDebugging;
        private string _DiagramFileNameWithPath;
        private string _LabelSavedDiagramFileName;
        private bool _IsSyncTimers;
        private string _ApplicationTitle;
        private bool _TagsSearch;
        private string _TagsSearchExpression;
        /// <summary>
        /// The plugin tree list starts as an empty collection rather than null, so bindings to it
        /// have something to enumerate from the start.
        /// </summary>
        private ObservableCollection<PluginsTreeItem> _PluginsTreeItemsList = new ObservableCollection<PluginsTreeItem>();
        private bool _PluginsSearch;
        private string _PluginsSearchExpression = string.Empty;
        private int _MaxMemoryNameLength = 64;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// This is the shared way to raise a notification, used by the plugin members. Copying the
        /// delegate into a local first means that a subscriber removed between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        protected void RaisePropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
