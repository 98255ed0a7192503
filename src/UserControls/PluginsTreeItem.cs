using ControlIO.Plugins;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RG.ControlIO.UserControls
{
    /// <summary>
    /// An entry of the plugins palette: a module, a subcategory or a plugin node. The caller adds
    /// each item to its parent's SubCategories.
    /// </summary>
    public class PluginsTreeItem
    {
        public string CategoryName { get; private set; }
        public PluginsTreeItem ParentCategory { get; private set; }
        public ICollection<PluginsTreeItem> SubCategories { get; private set; }
        public bool IsNode { get; set; }
        /// <summary>
        /// The plugin of a node entry; a plugin has a sync or an async instance.
        /// </summary>
        public CustomNode NodeInstance { get; set; }
        public CustomNodeAsync NodeInstanceAsync { get; set; }

        public PluginsTreeItem(string categoryName) : this(categoryName, null)
        {
        }

        public PluginsTreeItem(string categoryName, PluginsTreeItem parent)
        {
            CategoryName = categoryName;
            ParentCategory = parent;
            SubCategories = new ObservableCollection<PluginsTreeItem>();
        }

        /// <summary>
        /// The palette shows the item by its name.
        /// </summary>
        public override string ToString()
        {
            return CategoryName;
        }
    }
}
