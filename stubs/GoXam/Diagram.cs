// Stand-in for the diagram library's diagram control: shows a model's nodes and links as parts,
// keeps the selection, runs transactions on the model, raises the diagram events and hands mouse
// and keyboard input to its tools and command handler.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Northwoods.GoXam.Model;
using Northwoods.GoXam.Tool;

namespace Northwoods.GoXam
{
    /// <summary>
    /// A diagram. Pressing on a port that is LinkableFrom starts the linking tool, on an end of a
    /// selected link the relinking tool, and dragging a node the dragging tool; a click selects
    /// (Ctrl toggles) and the Delete key deletes the selection.
    /// </summary>
    public class Diagram : Control
    {
        public static readonly DependencyProperty NodeTemplateProperty = DependencyProperty.Register(
            "NodeTemplate", typeof(DataTemplate), typeof(Diagram), new PropertyMetadata(null, OnTemplateChanged));

        public static readonly DependencyProperty NodeTemplateDictionaryProperty = DependencyProperty.Register(
            "NodeTemplateDictionary", typeof(DataTemplateDictionary), typeof(Diagram), new PropertyMetadata(null, OnTemplateChanged));

        public static readonly DependencyProperty LinkTemplateProperty = DependencyProperty.Register(
            "LinkTemplate", typeof(DataTemplate), typeof(Diagram), new PropertyMetadata(null, OnTemplateChanged));

        private static readonly DependencyPropertyKey SelectedNodePropertyKey = DependencyProperty.RegisterReadOnly(
            "SelectedNode", typeof(Node), typeof(Diagram), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedNodeProperty = SelectedNodePropertyKey.DependencyProperty;

        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(Diagram));

        private readonly List<Part> selection = new List<Part>();
        private DiagramModel model;
        private CommandHandler commandHandler;
        private LinkingTool linkingTool;
        private RelinkingTool relinkingTool;
        private DraggingTool draggingTool;
        private DiagramTool currentTool;
        private Node pressedNode;
        private Point pressedPoint;
        private bool templateApplied;

        public Diagram()
        {
            Panel = new DiagramPanel();
            AddVisualChild(Panel);
            PartManager = new PartManager(this);
            SelectedParts = new ObservableCollection<Part>();
            SelectedParts.CollectionChanged += OnSelectedPartsChanged;
            CommandHandler = new CommandHandler();
            LinkingTool = new LinkingTool();
            RelinkingTool = new RelinkingTool();
            DraggingTool = new DraggingTool();
            GridSnapCellSize = new Size(10, 10);
            Background = Brushes.White;
            Focusable = true;
            Loaded += OnLoaded;
        }

        public event DiagramEventHandler TemplateApplied;

        public event DiagramEventHandler LinkDrawn;

        public event DiagramEventHandler LinkRelinked;

        public event DiagramEventHandler SelectionDeleting;

        public event DiagramEventHandler SelectionDeleted;

        public event DiagramEventHandler SelectionMoved;

        /// <summary>
        /// Raised after SelectedParts changed, with the parts that left and joined it.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// Kept only; nothing checks it.
        /// </summary>
        public static string LicenseKey { get; set; }

        /// <summary>
        /// The model shown; setting it makes the parts for all its data.
        /// </summary>
        public DiagramModel Model
        {
            get { return model; }
            set
            {
                if (model != null)
                {
                    model.Changed -= PartManager.OnModelChanged;
                }
                model = value;
                if (model != null)
                {
                    model.Changed += PartManager.OnModelChanged;
                }
                PartManager.Rebuild();
            }
        }

        public IEnumerable NodesSource
        {
            get { return model != null ? model.NodesSource : null; }
        }

        public IEnumerable LinksSource
        {
            get { return model != null ? model.LinksSource : null; }
            set { model.LinksSource = value; }
        }

        /// <summary>
        /// The node parts, in the model's order.
        /// </summary>
        public IEnumerable<Node> Nodes
        {
            get
            {
                if (model == null)
                {
                    return Enumerable.Empty<Node>();
                }
                return model.NodesSource.Cast<object>().Select(d => PartManager.FindNodeForData(d, model)).Where(n => n != null).ToList();
            }
        }

        /// <summary>
        /// The link parts whose two nodes are both in the model, in the model's order.
        /// </summary>
        public IEnumerable<Link> Links
        {
            get
            {
                if (model == null)
                {
                    return Enumerable.Empty<Link>();
                }
                return model.LinksSource.Cast<object>().Select(PartManager.FindLinkForData)
                    .Where(l => l != null && l.FromNode != null && l.ToNode != null).ToList();
            }
        }

        public PartManager PartManager { get; private set; }

        public DiagramPanel Panel { get; private set; }

        /// <summary>
        /// The selected parts; adding or removing a part sets its IsSelected.
        /// </summary>
        public ObservableCollection<Part> SelectedParts { get; private set; }

        /// <summary>
        /// The first selected node, or null.
        /// </summary>
        public Node SelectedNode
        {
            get { return (Node)GetValue(SelectedNodeProperty); }
            private set { SetValue(SelectedNodePropertyKey, value); }
        }

        /// <summary>
        /// The last mouse point over the diagram, in model coordinates.
        /// </summary>
        public Point LastMousePointInModel { get; private set; }

        /// <summary>
        /// Whether dragged nodes snap to the grid when dropped.
        /// </summary>
        public bool GridSnapEnabled { get; set; }

        public Size GridSnapCellSize { get; set; }

        public Point GridSnapOrigin { get; set; }

        public CommandHandler CommandHandler
        {
            get { return commandHandler; }
            set
            {
                commandHandler = value;
                commandHandler.Diagram = this;
            }
        }

        public LinkingTool LinkingTool
        {
            get { return linkingTool; }
            set
            {
                linkingTool = value;
                linkingTool.Diagram = this;
            }
        }

        public RelinkingTool RelinkingTool
        {
            get { return relinkingTool; }
            set
            {
                relinkingTool = value;
                relinkingTool.Diagram = this;
            }
        }

        public DraggingTool DraggingTool
        {
            get { return draggingTool; }
            set
            {
                draggingTool = value;
                draggingTool.Diagram = this;
            }
        }

        public DataTemplate NodeTemplate
        {
            get { return (DataTemplate)GetValue(NodeTemplateProperty); }
            set { SetValue(NodeTemplateProperty, value); }
        }

        /// <summary>
        /// Node templates by category; a category without one uses NodeTemplate.
        /// </summary>
        public DataTemplateDictionary NodeTemplateDictionary
        {
            get { return (DataTemplateDictionary)GetValue(NodeTemplateDictionaryProperty); }
            set { SetValue(NodeTemplateDictionaryProperty, value); }
        }

        public DataTemplate LinkTemplate
        {
            get { return (DataTemplate)GetValue(LinkTemplateProperty); }
            set { SetValue(LinkTemplateProperty, value); }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        /// <summary>
        /// Opens a transaction on the model; transactions nest.
        /// </summary>
        public bool StartTransaction(string tname)
        {
            if (model == null)
            {
                return false;
            }
            model.StartTransaction();
            return true;
        }

        /// <summary>
        /// Closes a transaction; the outermost commit makes one undo unit.
        /// </summary>
        public bool CommitTransaction(string tname)
        {
            if (model == null)
            {
                return false;
            }
            model.CommitTransaction();
            return true;
        }

        internal DataTemplate FindNodeTemplate(string category)
        {
            DataTemplateDictionary dictionary = NodeTemplateDictionary;
            DataTemplate template = category != null && dictionary != null && dictionary.Contains(category)
                ? dictionary[category] as DataTemplate
                : null;
            return template ?? NodeTemplate;
        }

        internal IEnumerable<Link> LinksOf(Node node, bool into, bool outOf)
        {
            return model.GetLinks(node.Data, into, outOf).Select(PartManager.FindLinkForData).Where(l => l != null).ToList();
        }

        internal void RaiseLinkDrawn(Link link)
        {
            Raise(LinkDrawn, link);
        }

        internal void RaiseLinkRelinked(Link link)
        {
            Raise(LinkRelinked, link);
        }

        internal void RaiseSelectionDeleting()
        {
            Raise(SelectionDeleting, null);
        }

        internal void RaiseSelectionDeleted()
        {
            Raise(SelectionDeleted, null);
        }

        internal void RaiseSelectionMoved()
        {
            Raise(SelectionMoved, null);
        }

        /// <summary>
        /// The port element under the element, or null, and the node it belongs to.
        /// </summary>
        internal static FrameworkElement FindPort(DependencyObject d, out Node node)
        {
            FrameworkElement port = null;
            node = null;
            while (d != null)
            {
                node = d as Node;
                if (node != null || d is Link)
                {
                    break;
                }
                FrameworkElement element = d as FrameworkElement;
                if (port == null && element != null && Node.GetPortId(element) != null)
                {
                    port = element;
                }
                d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            }
            return node != null ? port : null;
        }

        /// <summary>
        /// The port element at a model point, or null, and its node.
        /// </summary>
        internal FrameworkElement FindPortAt(Point point, out Node node)
        {
            HitTestResult hit = VisualTreeHelper.HitTest(Panel.PartsLayer, point);
            node = null;
            return hit != null ? FindPort(hit.VisualHit, out node) : null;
        }

        protected override Visual GetVisualChild(int index)
        {
            return Panel;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Thickness padding = Padding;
            Panel.Measure(new Size(System.Math.Max(0, constraint.Width - padding.Left - padding.Right),
                System.Math.Max(0, constraint.Height - padding.Top - padding.Bottom)));
            return Panel.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Thickness padding = Padding;
            Panel.Arrange(new Rect(padding.Left, padding.Top,
                System.Math.Max(0, arrangeBounds.Width - padding.Left - padding.Right),
                System.Math.Max(0, arrangeBounds.Height - padding.Top - padding.Bottom)));
            return arrangeBounds;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            LastMousePointInModel = e.GetPosition(Panel.PartsLayer);
            base.OnPreviewMouseMove(e);
        }

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            LastMousePointInModel = e.GetPosition(Panel.PartsLayer);
            base.OnPreviewDragOver(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Focus();
            Point point = e.GetPosition(Panel.PartsLayer);
            LastMousePointInModel = point;
            bool modifiable = model != null && model.Modifiable;

            foreach (Link link in SelectedParts.OfType<Link>().ToList())
            {
                Route route = link.Route;
                bool nearFrom = (route.FromPoint - point).Length <= 6;
                if (modifiable && (nearFrom || (route.ToPoint - point).Length <= 6))
                {
                    StartTool(RelinkingTool);
                    RelinkingTool.Begin(link, nearFrom);
                    return;
                }
            }

            Node node;
            FrameworkElement port = FindPort(e.OriginalSource as DependencyObject, out node);
            if (port != null && modifiable && Node.GetLinkableFrom(port))
            {
                StartTool(LinkingTool);
                LinkingTool.Begin(node, port, point);
            }
            else if (node != null)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                {
                    node.IsSelected = !node.IsSelected;
                }
                else if (!node.IsSelected)
                {
                    SelectedParts.Clear();
                    node.IsSelected = true;
                }
                pressedNode = modifiable ? node : null;
                pressedPoint = point;
            }
            else
            {
                Link link = FindAncestor<Link>(e.OriginalSource as DependencyObject);
                SelectedParts.Clear();
                if (link != null)
                {
                    link.IsSelected = true;
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point point = e.GetPosition(Panel.PartsLayer);
            if (currentTool == null && pressedNode != null && e.LeftButton == MouseButtonState.Pressed &&
                (System.Math.Abs(point.X - pressedPoint.X) >= SystemParameters.MinimumHorizontalDragDistance ||
                 System.Math.Abs(point.Y - pressedPoint.Y) >= SystemParameters.MinimumVerticalDragDistance))
            {
                pressedNode = null;
                StartTool(DraggingTool);
                DraggingTool.Begin(pressedPoint);
            }
            if (currentTool != null)
            {
                currentTool.DoMouseMove(point);
            }
        }

        /// <summary>
        /// A running tool finishes on the tunnelling release, so a control in a node that handles
        /// the release (a button, a text box) cannot leave the tool running.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            pressedNode = null;
            DiagramTool tool = currentTool;
            currentTool = null;
            if (tool != null)
            {
                ReleaseMouseCapture();
                tool.DoMouseUp(e.GetPosition(Panel.PartsLayer));
            }
        }

        /// <summary>
        /// The Delete key deletes the selection through the command handler; Ctrl with C, X, V, Z,
        /// Y or A runs its copy, cut, paste, undo, redo or select all command.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (currentTool != null)
            {
                return;
            }
            if (e.Key == Key.Delete)
            {
                CommandHandler.Delete();
                return;
            }
            if (Keyboard.Modifiers != ModifierKeys.Control)
            {
                return;
            }
            ICommand command = e.Key == Key.C ? CommandHandler.CopyCommand : e.Key == Key.X ? CommandHandler.CutCommand
                : e.Key == Key.V ? CommandHandler.PasteCommand : e.Key == Key.Z ? CommandHandler.UndoCommand
                : e.Key == Key.Y ? CommandHandler.RedoCommand : e.Key == Key.A ? CommandHandler.SelectAllCommand : null;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
                e.Handled = true;
            }
        }

        private static T FindAncestor<T>(DependencyObject d) where T : DependencyObject
        {
            while (d != null && !(d is T))
            {
                d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            }
            return (T)d;
        }

        private static void OnTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Diagram diagram = (Diagram)d;
            if (diagram.model != null)
            {
                diagram.PartManager.Rebuild();
            }
        }

        /// <summary>
        /// The capture covers the diagram's subtree, so the parts under the mouse still see it
        /// (a node shows its ports while a link is dragged over it).
        /// </summary>
        private void StartTool(DiagramTool tool)
        {
            currentTool = tool;
            Mouse.Capture(this, CaptureMode.SubTree);
        }

        private void Raise(DiagramEventHandler handler, Part part)
        {
            if (handler != null)
            {
                handler(this, new DiagramEventArgs(part));
            }
        }

        /// <summary>
        /// The panel exists from the start; TemplateApplied is raised once, when the diagram is
        /// first loaded.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!templateApplied)
            {
                templateApplied = true;
                Raise(TemplateApplied, null);
            }
        }

        /// <summary>
        /// Keeps each part's IsSelected and SelectedNode in line with SelectedParts, then raises
        /// SelectionChanged with the parts that left and joined.
        /// </summary>
        private void OnSelectedPartsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            List<Part> removed = selection.Where(p => !SelectedParts.Contains(p)).ToList();
            List<Part> added = SelectedParts.Where(p => !selection.Contains(p)).Distinct().ToList();
            selection.Clear();
            selection.AddRange(SelectedParts.Distinct());
            foreach (Part part in removed)
            {
                part.IsSelected = false;
            }
            foreach (Part part in added)
            {
                part.IsSelected = true;
            }
            SelectedNode = SelectedParts.OfType<Node>().FirstOrDefault();
            if (removed.Count > 0 || added.Count > 0)
            {
                RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent, removed, added));
            }
        }
    }
}
