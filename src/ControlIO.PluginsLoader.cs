/*
 * Loads plugin node types in the background and turns them into the grouped plugins tree of the
 * pallet; it also creates plugin nodes by assembly and type name. LoadPlugins starts an
 * asynchronous PluginLoader whose PluginsLoaded event calls FinnishLoadingPlugins. That handler
 * fills the unfiltered and shown plugin lists, applies the search filter, sorts them and calls
 * PopulatePluginTree. It then re-enables the pallet and replays any command-line arguments that
 * arrived before loading ended. The tree comes from GlobalVariables.assembliesOfPluginsList and
 * GlobalVariables.pluginsList and is written into globalBindingProperties.PluginsTreeItemsList.
 * GetCustomNode and GetCustomNodeAsync search the already loaded GlobalVariables.assemblies by
 * reflection.
 */
using Common;

using ControlIO.Engine;
using ControlIO.Plugins;

using Northwoods.GoXam;
using Northwoods.GoXam.Tool;

using RG.ControlIO.Nodes;
using RG.ControlIO.Nodes.MemMap.Inputs;
using RG.ControlIO.Nodes.MemMap.Outputs;
using RG.ControlIO.Nodes.Sources;
using RG.ControlIO.Nodes.Utilities;
using RG.ControlIO.Nodes.Plugins;
using RG.ControlIO.Properties;
using RG.ControlIO.Types;
using RG.ControlIO.CommonClasses;
using RG.ControlIO.Global;
using RG.ControlIO.UserControls;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RG.ControlIO {
    public partial class ControlIO : Window {
        private void LoadPlugins() {
            // The wait cursor stays until FinnishLoadingPlugins sets the arrow back at its very
            // end.
            this.Cursor = Cursors.Wait;
            PluginLoader pl = new Nodes.Plugins.PluginLoader();
            // The handler is subscribed before LoadPluginsAsync is called, so it is already in
            // place whenever the loader raises PluginsLoaded.
            pl.PluginsLoaded += FinnishLoadingPlugins;
            pl.LoadPluginsAsync(pluginDirectoryPath);
        }

        /// <summary>
        /// Runs when the loader reports its results. Errors while filling the lists or building the
        /// tree are only logged. The steps after the catch still run, so the pallet is enabled, the
        /// cursor restored and pluginsLoaded set even when the tree could not be built.
        /// </summary>
        private void FinnishLoadingPlugins(object sender, PluginLoader.PluginsLoadedEventArgs e) {
            try {
                foreach (PluginTreeItemId id in e.PluginInfo) {
                    // Entries are appended without clearing, so items already in the unfiltered
                    // list stay in it.
                    listPluginsExternalInstancesWithoutFilters.Add(id);
                }

                // Both fields now refer to the same list object. ApplyPluginsFilter replaces the
                // shown list with a new one, so without an active search the sort below also
                // orders the unfiltered list.
                listPluginsExternalInstances = listPluginsExternalInstancesWithoutFilters;

                if(globalBindingProperties.PluginsSearch)
                    ApplyPluginsFilter();

                // PluginsSorter orders by ItemDescription.
                listPluginsExternalInstances.Sort(SorterPluginsByName);

                // Add Modules(Assemblies) in Plugin Tree.
                // There are also these categories: Nodes and there are nodes with subCategories
                PopulatePluginTree(listPluginsExternalInstances);
            }
            catch (Exception except) {
                // Only the exception message reaches the logger, not its stack trace.
                WriteLoggerInfo(except.Message);
            }

            // Notify observers that all nodes plugins were loaded.
            globalBindingProperties.PluginsSearchExpression = string.Empty;
            // The pallet is redrawn and enabled only now; the constructor disabled the expander
            // until this point.
            PluginsPallet.Refresh();
            PluginsExpander.IsEnabled = true;
            this.Cursor = Cursors.Arrow;

            // Set before the arguments are replayed, because ProcessCommandLineArgs stores them
            // again and returns false while this flag is still false.
            pluginsLoaded = true;

            // Arguments that ProcessCommandLineArgs deferred during loading are run once and then
            // dropped.
            if (commandLineArgs != null) {
                ProcessCommandLineArgs(commandLineArgs);
                commandLineArgs = null;
            }
        }
        
        /// <summary>
        /// Builds the plugins tree grouped by module and subcategory.
        /// </summary>
        /// <param name="listPluginsExternalInstances"></param>
        public void PopulatePluginTree(List<PluginTreeItemId> listPluginsExternalInstances) {
            // Category items are collected locally first and copied to the bound list only at the
            // end, ordered by CategoryName.
            ObservableCollection<PluginsTreeItem> pluginTreeItems = new ObservableCollection<PluginsTreeItem>();
            // Maps a subcategory name to its tree item within the current category. It is replaced
            // by an empty map when the category item is added, so equal subcategory names in
            // different categories stay apart.
            Dictionary<string, PluginsTreeItem> moduleSubcategory = new Dictionary<string, PluginsTreeItem>();
            // Stays true until the current category receives its first accepted node; a category
            // with no accepted node is never added to the tree.
            bool addModule;

            // Add Categories
            foreach (string categoryName in GlobalVariables.assembliesOfPluginsList) {
                // Each entry of assembliesOfPluginsList yields one candidate category. Every
                // plugin is tested against every category, so the work grows with categories times
                // plugins times listed ids.
                PluginsTreeItem currentPlugin = new PluginsTreeItem(categoryName);
                currentPlugin.IsNode = false;
                addModule = true;

                // Add all nodes that belongs to the current plugin category.
                foreach (KeyValuePair<string, PluginInfo> pair in GlobalVariables.pluginsList) {
                    var pluginInfo = pair.Value;

                    // Go only if the current node is not blacklisted.
                    if (listPluginsExternalInstances.Any(pluginTreeItem => pluginTreeItem.CustomNodeID ==
                                                                           pluginInfo.CustomNodeID)) {
                        // Add module in the plugins tree structure if this
                        // module has at least 1 node that is not blacklisted.
                        if (addModule && categoryName == pluginInfo.CategoryAttrib) {
                            // The category item is added on the first node that matches both the
                            // id list and this category, even when that node is skipped below for
                            // having no instance.
                            pluginTreeItems.Add(currentPlugin);

                            addModule = false;
                            moduleSubcategory = new Dictionary<string, PluginsTreeItem>();
                        }
                        // Nodes that have a subcategory go under a subcategory item. Those without
                        // one attach directly to the category item in the else branch.
                        if (pluginInfo.SubCategoryAttrib != null && categoryName == pluginInfo.CategoryAttrib) {
                            // First node of a subcategory: the subcategory item is attached and
                            // remembered only after the node is shown to have an instance. If that
                            // node fails, the subcategory is created afresh for the next node of
                            // the same name.
                            if (moduleSubcategory.ContainsKey(pluginInfo.SubCategoryAttrib) == false) {
                                // We create the Subcategory
                                PluginsTreeItem currentSubCategory =
                                    new PluginsTreeItem(pluginInfo.SubCategoryAttrib, currentPlugin);
                                currentSubCategory.IsNode = false;

                                // We add the node on the sub category.
                                PluginsTreeItem newNode =
                                    new PluginsTreeItem(pluginInfo.NodeNameAttrib, currentSubCategory);
                                newNode.IsNode = true;
                                // The synchronous instance takes precedence; when both are set,
                                // the tree item carries only NodeInstance.
                                if (pluginInfo.NodeInstance != null) {
                                    newNode.NodeInstance = pluginInfo.NodeInstance;
                                }
                                else if (pluginInfo.NodeInstanceAsync != null) {
                                    newNode.NodeInstanceAsync = pluginInfo.NodeInstanceAsync;
                                }
                                else {
                                    WriteLoggerInfo(string.Format (Properties.Resources.Error_Creating_Plugin, pluginInfo.NodeNameAttrib,
                                        pluginInfo.AssemblyFileName));
                                    // A node with neither a sync nor an async instance is logged
                                    // and skipped, before its subcategory is attached.
                                    continue;
                                }
                                currentPlugin.SubCategories.Add(currentSubCategory);
                                moduleSubcategory.Add(pluginInfo.SubCategoryAttrib, currentSubCategory);
                                currentSubCategory.SubCategories.Add(newNode);
                            }
                            else {
                                // We add the new node on an already created subcategory.
                                PluginsTreeItem newNode = new PluginsTreeItem(pluginInfo.NodeNameAttrib,
                                    moduleSubcategory[pluginInfo.SubCategoryAttrib]);
                                newNode.IsNode = true;

                                // Same precedence as for the first node of a subcategory:
                                // NodeInstance first, then NodeInstanceAsync.
                                if (pluginInfo.NodeInstance != null) {
                                    newNode.NodeInstance = pluginInfo.NodeInstance;
                                }
                                else if (pluginInfo.NodeInstanceAsync != null) {
                                    newNode.NodeInstanceAsync = pluginInfo.NodeInstanceAsync;
                                }
                                else {
                                    WriteLoggerInfo(string.Format (Properties.Resources.Error_Creating_Plugin, pluginInfo.NodeNameAttrib,
                                        pluginInfo.AssemblyFileName));
                                    continue;
                                }

                                // The lookup cannot miss, because the key was added together with
                                // the subcategory item.
                                moduleSubcategory[pluginInfo.SubCategoryAttrib].SubCategories.Add(newNode);
                            }
                        }
                        // The Module is directly connected to the node
                        else {
                            // The category test is repeated here because the outer condition only
                            // checks the id list.
                            if (categoryName == pluginInfo.CategoryAttrib) {
                                // Unlike the subcategory branches, both instances are copied
                                // below, so an item here can carry a synchronous and an
                                // asynchronous instance at once.
                                if (pluginInfo.NodeInstance == null && pluginInfo.NodeInstanceAsync == null) {
                                    WriteLoggerInfo(string.Format (Properties.Resources.Error_Creating_Plugin, pluginInfo.NodeNameAttrib,
                                        pluginInfo.AssemblyFileName));
                                    continue;
                                }
                                PluginsTreeItem newNode = new PluginsTreeItem(pluginInfo.NodeNameAttrib,
                                    currentPlugin);
                                newNode.IsNode = true;
                                newNode.NodeInstance = pluginInfo.NodeInstance;
                                newNode.NodeInstanceAsync = pluginInfo.NodeInstanceAsync;
                                currentPlugin.SubCategories.Add(newNode);
                            }
                        }
                    }
                }
            }

            // The bound collection is cleared and refilled item by item rather than replaced, so
            // bindings to that collection object stay attached.
            globalBindingProperties.PluginsTreeItemsList.Clear();

            // Adds the sorted treeitems into the pluginsTreeItems of globalBindingProperties.
            foreach (var item in pluginTreeItems.OrderBy(r => r.CategoryName)) {
                globalBindingProperties.PluginsTreeItemsList.Add(item);
            }
        }

        /// <summary>
        /// Creates a new node object of the named type by reflection. An assembly's short name is
        /// its FullName up to the first comma; for example, "MyPlugins, Culture=neutral" gives
        /// "MyPlugins". That name and the type's full name are compared case-insensitively through
        /// ToUpper. The first concrete match is built with its parameterless constructor and cast
        /// to CustomNode. Returns null when the plugins directory is missing or nothing matches.
        /// </summary>
        public CustomNode GetCustomNode(string assemblyName, string nodeID) {
            // loopName keeps the last assembly looked at, so the catch can name it.
            string loopName = string.Empty; try {
                // Only the existence of the directory gates the search; the types themselves come
                // from the assemblies in GlobalVariables.assemblies.
                if(Directory.Exists(pluginDirectoryPath)) {
                    //Array that holds the names of the files
                    string[] Files = Directory.GetFiles(pluginDirectoryPath, "*.dll");

                    foreach(Assembly assembly in GlobalVariables.assemblies) {
                        if(assembly != null) {
                            loopName = assembly.FullName;
                            loopName = loopName.Substring(0, loopName.IndexOf(",", 0));
                            if(loopName.ToUpper() == assemblyName.ToUpper()) {
                                // GetTypes can throw for an assembly whose types cannot all be
                                // loaded; that lands in the catch below.
                                foreach(Type type in assembly.GetTypes()) {
                                    if(!type.IsInterface && !type.IsAbstract) {
                                        if(type.FullName.ToUpper() == nodeID.ToUpper()) {
                                            // We need to create a WPF_node that contains this plugin accordinly.
                                            return (CustomNode)Activator.CreateInstance(type);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Node not found
                    return null;
                }
                else {
                    return null;
                }
            }
            catch(Exception e) {
                // Every failure becomes an ArgumentException, including a type that is not a
                // CustomNode and a null assemblyName or nodeID. Once any assembly has been
                // examined, its name replaces the original message.
                if(loopName != string.Empty)
                    throw new ArgumentException("Error loading the assembly file with name: " + loopName);
                else
                    throw new ArgumentException(e.Message);
            }
        }
        /// <summary>
        /// Same search as GetCustomNode, but the match is cast to CustomNodeAsync. A synchronous
        /// node type found here fails the cast and is reported as an ArgumentException naming its
        /// assembly.
        /// </summary>
        public CustomNodeAsync GetCustomNodeAsync(string assemblyName, string nodeID) {
            string loopName = string.Empty; try {
                if(Directory.Exists(pluginDirectoryPath)) {
                    //Array that holds the names of the files
                    string[] Files = Directory.GetFiles(pluginDirectoryPath, "*.dll");

                    foreach(Assembly assembly in GlobalVariables.assemblies) {
                        if(assembly != null) {
                            loopName = assembly.FullName;
                            loopName = loopName.Substring(0, loopName.IndexOf(",", 0));
                            if(loopName.ToUpper() == assemblyName.ToUpper()) {
                                foreach(Type type in assembly.GetTypes()) {
                                    if(!type.IsInterface && !type.IsAbstract) {
                                        if(type.FullName.ToUpper() == nodeID.ToUpper()) {
                                            // We need to create a WPF_node that contains this plugin accordinly.
                                            return (CustomNodeAsync)Activator.CreateInstance(type);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Node not found
                    return null;
                }
                else {
                    return null;
                }
            }
            catch(Exception e) {
                if(loopName != string.Empty)
                    throw new ArgumentException("Error loading the assembly file with name: " + loopName);
                else
                    throw new ArgumentException(e.Message);
            }
        }

        /// <summary>
        /// Function to filter plugins in the Plugins Pallet
        /// </summary>
        /// <returns>
        /// The list of tags of the Tags Pallet
        /// </returns>
        public List<global::ControlIO.Engine.Memory> ApplyPluginsFilter() {
            // Nothing happens while no plugins are loaded yet.
            if (listPluginsExternalInstancesWithoutFilters.Count > 0) {
                // The pallet's current width is read before the lists change and is set back
                // afterwards as a fixed Width.
                var tempWidth = PluginsPallet.ActualWidth;
                // The union brings back items hidden by an earlier search and yields a new list,
                // so the removals below never touch the snapshot taken next. For example, with A,
                // B and C loaded and B, C shown, the union gives B, C, A.
                listPluginsExternalInstances = listPluginsExternalInstances
                    .Union(listPluginsExternalInstancesWithoutFilters).ToList();
                // The snapshot becomes the unfiltered list and is what the loop walks. Removing
                // from the other list inside the loop therefore does not disturb the enumeration.
                listPluginsExternalInstancesWithoutFilters = listPluginsExternalInstances.ToList();

                foreach (PluginTreeItemId id in listPluginsExternalInstancesWithoutFilters) {
                    // Case-insensitive substring test on ItemDescription; an empty search
                    // expression matches every item.
                    if (!id.ItemDescription.ToUpper().Contains(globalBindingProperties.PluginsSearchExpression.ToUpper())) {
                        listPluginsExternalInstances.Remove(id);
                    }
                }
                PluginsPallet.Width = tempWidth;
            }

            return listTagsItems;
        }
    }
}
