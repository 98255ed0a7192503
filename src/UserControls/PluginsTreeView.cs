/*
 * Adapts the generic tree view to plugin categories: items are keyed by category name, and
 * SubCategories and ParentCategory supply the hierarchy.
 */
using System.Collections.Generic;
using Hardcodet.Wpf.GenericTreeView;

namespace RG.ControlIO.UserControls
{
    public class PluginsTreeView: TreeViewBase<PluginsTreeItem>
    {
        /// <summary>
        /// Keys should be unique category names so that each item can be identified.
        /// </summary>
        public override string GetItemKey(PluginsTreeItem item)
        {
            return item.CategoryName;
        }

        public override ICollection<PluginsTreeItem> GetChildItems(PluginsTreeItem parent)
        {
            return parent.SubCategories;
        }

        public override PluginsTreeItem GetParentItem(PluginsTreeItem item)
        {
            return item.ParentCategory;
        }
    }
}
