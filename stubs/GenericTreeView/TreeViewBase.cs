// Stand-in for Hardcodet.Wpf.GenericTreeView (TreeViewBase<T>), written from the callers in src/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Hardcodet.Wpf.GenericTreeView
{
    /// <summary>
    /// A TreeView that shows a bound hierarchy of T: the root items are its ItemsSource and each
    /// item's children are taken from GetChildItems, so the TreeViewItems are generated containers
    /// and mouse events reach the handlers with the tree as their source. Items that were expanded
    /// stay expanded when their containers are made again, matched by their keys and their
    /// parents' keys.
    /// </summary>
    public abstract class TreeViewBase<T> : TreeView where T : class
    {
        /// <summary>
        /// Registers Items, the root items of the tree.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(IEnumerable<T>), typeof(TreeViewBase<T>),
                new PropertyMetadata(null, (d, e) => ((TreeViewBase<T>)d).ItemsSource = (IEnumerable<T>)e.NewValue));

        private readonly HashSet<string> expanded = new HashSet<string>();
        private T selected;

        /// <summary>
        /// Shows each item by its ToString, its children from GetChildItems, and keeps track of
        /// the expanded items.
        /// </summary>
        protected TreeViewBase()
        {
            var header = new FrameworkElementFactory(typeof(TextBlock));
            header.SetBinding(TextBlock.TextProperty, new Binding());
            ItemTemplate = new HierarchicalDataTemplate
            {
                VisualTree = header,
                ItemsSource = new Binding { Converter = new ItemConverter(item => GetChildItems((T)item)) }
            };
            var containerStyle = new Style(typeof(TreeViewItem));
            containerStyle.Setters.Add(new Setter(TreeViewItem.IsExpandedProperty, new Binding
            {
                Mode = BindingMode.OneTime,
                Converter = new ItemConverter(item => item is T && expanded.Contains(GetPath((T)item)))
            }));
            ItemContainerStyle = containerStyle;
            AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler((s, e) => expanded.Add(GetPath(ItemOf(e)))));
            AddHandler(TreeViewItem.CollapsedEvent, new RoutedEventHandler((s, e) => expanded.Remove(GetPath(ItemOf(e)))));
        }

        /// <summary>
        /// The root items of the tree.
        /// </summary>
        public new IEnumerable<T> Items
        {
            get { return (IEnumerable<T>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>
        /// The item last selected, or null. It is kept when its TreeViewItem is unselected again,
        /// as the window does at once on every selection (LeftPalletItem_ExpandOnSelected).
        /// </summary>
        public new T SelectedItem
        {
            get { return selected; }
        }

        /// <summary>
        /// A key that tells the item apart from its siblings.
        /// </summary>
        public abstract string GetItemKey(T item);

        /// <summary>
        /// The children of an item.
        /// </summary>
        public abstract ICollection<T> GetChildItems(T parent);

        /// <summary>
        /// The parent of an item, or null for a root item.
        /// </summary>
        public abstract T GetParentItem(T item);

        /// <summary>
        /// Shows the current contents of Items again; the item last selected is forgotten.
        /// </summary>
        public void Refresh()
        {
            selected = null;
            base.Items.Refresh();
        }

        /// <summary>
        /// Keeps the item of each new selection.
        /// </summary>
        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is T)
            {
                selected = (T)e.NewValue;
            }
            base.OnSelectedItemChanged(e);
        }

        private static T ItemOf(RoutedEventArgs e)
        {
            return (T)((TreeViewItem)e.OriginalSource).Header;
        }

        /// <summary>
        /// The keys from the root down to the item, so equal keys under different parents differ.
        /// </summary>
        private string GetPath(T item)
        {
            T parent = GetParentItem(item);
            return parent == null ? GetItemKey(item) : GetPath(parent) + "/" + GetItemKey(item);
        }

        /// <summary>
        /// Hands an item to the given function in a binding.
        /// </summary>
        private class ItemConverter : IValueConverter
        {
            private readonly Func<object, object> convert;

            public ItemConverter(Func<object, object> convert)
            {
                this.convert = convert;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return convert(value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
