// Stand-in for Hardcodet.Wpf.GenericTreeView (TreeViewBase<T>), written from the callers in src/.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Hardcodet.Wpf.GenericTreeView
{
    /// <summary>
    /// A TreeView that shows a bound hierarchy of T: one TreeViewItem per item (its Header is the
    /// item), children taken from GetChildItems. Items that were expanded stay expanded when the
    /// tree is rebuilt, matched by their keys and their parents' keys.
    /// </summary>
    public abstract class TreeViewBase<T> : TreeView where T : class
    {
        /// <summary>
        /// Registers Items, the root items of the tree; setting it rebuilds the tree.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(IEnumerable<T>), typeof(TreeViewBase<T>),
                new PropertyMetadata(null, (d, e) => ((TreeViewBase<T>)d).Refresh()));

        /// <summary>
        /// The root items of the tree.
        /// </summary>
        public new IEnumerable<T> Items
        {
            get { return (IEnumerable<T>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>
        /// The item of the selected TreeViewItem, or null.
        /// </summary>
        public new T SelectedItem
        {
            get
            {
                var container = base.SelectedItem as TreeViewItem;
                return container == null ? null : container.Header as T;
            }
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
        /// Rebuilds the tree from the current contents of Items.
        /// </summary>
        public void Refresh()
        {
            var expanded = new HashSet<string>();
            CollectExpanded(base.Items, expanded);

            base.Items.Clear();
            if (Items == null)
            {
                return;
            }
            foreach (T item in Items)
            {
                base.Items.Add(CreateContainer(item, expanded));
            }
        }

        private TreeViewItem CreateContainer(T item, HashSet<string> expanded)
        {
            var container = new TreeViewItem { Header = item, IsExpanded = expanded.Contains(GetPath(item)) };
            foreach (T child in GetChildItems(item))
            {
                container.Items.Add(CreateContainer(child, expanded));
            }
            return container;
        }

        private void CollectExpanded(ItemCollection containers, HashSet<string> expanded)
        {
            foreach (TreeViewItem container in containers)
            {
                if (container.IsExpanded)
                {
                    expanded.Add(GetPath((T)container.Header));
                }
                CollectExpanded(container.Items, expanded);
            }
        }

        /// <summary>
        /// The keys from the root down to the item, so equal keys under different parents differ.
        /// </summary>
        private string GetPath(T item)
        {
            T parent = GetParentItem(item);
            return parent == null ? GetItemKey(item) : GetPath(parent) + "/" + GetItemKey(item);
        }
    }
}
