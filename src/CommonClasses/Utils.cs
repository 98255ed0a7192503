/*
 * Static helpers for the diagram editor: bookkeeping of reserved memory addresses and memory map
 * nodes in GlobalVariables, link checks, plugin lookups, and the load and save path for diagram
 * files. Loading runs through LoadDiagram, which reads a file directly or through a dialog, clears
 * the current diagram, then queues LoadDiagramOp on the dispatcher; LoadDiagramOp calls
 * LoadFromXML to restore properties, nodes and links and to drop invalid links. Saving runs
 * SaveDiagram, then SaveToXML, then WriteSaveFile. Every attribute SaveToXML writes has a matching
 * reader that LoadFromXML uses, and both paths update the save state held in
 * globalBindingProperties.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using Northwoods.GoXam;
using Northwoods.GoXam.Model;
using System.Windows.Input;
using RG.ControlIO.Nodes;
using System.Linq;
using RG.ControlIO.Global;
using System.Text.RegularExpressions;
using RG.ControlIO.Types;
using ControlIO.Engine;
using WPFCustomMessageBox;
using log4net;
using ControlIO.Plugins;
using RG.ControlIO.Interfaces;
using RG.ControlIO.Properties;

namespace RG.ControlIO.CommonClasses
{
    public static class Utils
    {
        /// <summary>
        /// log4net logger for this class, used by the helpers that log to it rather than to the
        /// receiver's logger.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(Utils));

        #region Memory Map Nodes Utils
        public static void RemoveFromMemoryMapNodesList<T>(ControlIO _receiver, T nodeRef) where T : BaseNodeData
        {
            // IndexOf finds the first matching entry, so only one occurrence is removed; a node
            // that is not in the list leaves the list unchanged.
            int idx = GlobalVariables.memoryMapNodes.IndexOf(nodeRef);
            if (idx != -1)
            {
                GlobalVariables.memoryMapNodes.RemoveAt(idx);
            }
        }


        /// <summary>
        /// Add new entry to the global memory addresses list
        /// </summary>
        /// <param name="memoryType">Memory type, can be Input, Output or Holding</param>
        /// <param name="nodeType">node type Input_DISCRETE or Input_ANALOG for Input Memory type for example or None for undefined nodes like Constant, Random, Alias etc</param>
        /// <param name="memAddress">Allocated memory address</param>
        public static void AddMemoryAddressReservedForControlIO(MemoryType memoryType, string nodeType, int memAddress)
        {
            // An address is identified by the triple of memory type, node type and address, so the
            // same address number can be reserved once per memory type and node type pair without
            // duplicates.
            if (!IsMemoryAddressReservedForControlIO(memoryType, nodeType, memAddress))
            {
                NodeMemoryProperties memoryAddress = new NodeMemoryProperties();

                memoryAddress.MemoryType = memoryType;
                memoryAddress.Nodetype = nodeType;
                memoryAddress.MemAddress = memAddress;

                try
                {
                    // A failure to add is logged with the triple that was being reserved and is
                    // not rethrown to the caller.
                    GlobalVariables.MemAddressesAllocatedByConnect.Add(memoryAddress);
                }
                catch (Exception ex)
                {
                    log.Error(string.Format(Resources.Utils_AddMemoryAddressReservedForControlIO, memoryType, nodeType, memAddress), ex);
                }
            }
        }

        /// <summary>
        /// This function removes a specific allocated memory address from the memory addresses list
        /// </summary>
        /// <param name="memoryType">Memory type, can be Input, Output or Holding</param>
        /// <param name="nodeType">node type Input_DISCRETE or Input_ANALOG for Input Memory type for example or None for undefined nodes like Constant, Random, Alias etc</param>
        /// <param name="memAddress">Allocated memory address</param>
        public static void RemoveMemoryAddressReservedForControlIO(MemoryType memoryType, string nodeType, int memAddress)
        {
            try
            {
                // RemoveAll removes every entry matching the triple, and a triple that was never
                // reserved removes nothing.
                GlobalVariables.MemAddressesAllocatedByConnect.RemoveAll(x => x.MemoryType == memoryType && x.Nodetype == nodeType && x.MemAddress == memAddress);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Check if a specific address in a specific memory type is allocated by Control I/O
        /// </summary>
        /// <param name="memoryType">Memory type, can be Input, Output or Holding</param>
        /// <param name="nodeType">node type Input_DISCRETE or Input_ANALOG for Input Memory type for example or None for undefined nodes like Constant, Random, Alias etc</param>
        /// <param name="memAddress">Allocated memory address</param>
        /// <returns>Returns true if the address is reserved by Control I/O , false otherwise</returns>
        public static bool IsMemoryAddressReservedForControlIO(MemoryType memoryType, string nodeType, int memAddress)
        {
            // Matches on the same triple as the add and remove helpers, so a value reserved by
            // AddMemoryAddressReservedForControlIO is found here only with the same memory type
            // and node type.
            if (GlobalVariables.MemAddressesAllocatedByConnect.Exists(x => x.MemoryType == memoryType && x.Nodetype == nodeType && x.MemAddress == memAddress))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Checks that the current memory map node (Modbus or DNP3) address is unique in the diagram
        /// </summary>
        /// <typeparam name="T">Node data type</typeparam>
        /// <param name="_receiver">Reference to the Control I/O main form</param>
        /// <param name="nodeRef">The node data object reference</param>
        /// <returns></returns>
        public static bool IsUniqueMemMapNode<T>(ControlIO _receiver, T nodeRef) where T : BaseNodeData, IMemoryMap
        {
            // Counts nodes in memoryMapNodes with the same node type and address. The count
            // includes nodeRef itself when it is in the list, so one match is allowed and the
            // method returns false on the second; for example two nodes of one type at address 5
            // give a count of 2 and false.
            int counter = 0;

            foreach (BaseNodeData node in GlobalVariables.memoryMapNodes)
            {
                // Nodes of a different node type are skipped, so equal addresses on different node
                // types do not conflict.
                if (node.NodeType == nodeRef.NodeType)
                {
                    if (((IMemoryMap)Convert.ChangeType(node, typeof(T))).Address == nodeRef.Address)
                    {
                        counter++;
                        if (counter > 1)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }
        #endregion

        #region links Utils
        /// <summary>
        /// Port ids are read as dash-separated text: the second segment is the link type and the
        /// third is the port number, so a FromPort of "a-b-3" gives type "b" and port 3. The link
        /// type comes from FromPort only.
        /// </summary>
        public static void getNodesPortsOfLink(BaseLinkData linkData, out string fromNode, out int fromPort, out string toNode, out int toPort, out string linkType)
        {
            fromNode = linkData.From;
            // A port id with fewer than three segments or a non-numeric third segment throws here;
            // LoadFromXML calls this inside its try block, where that ends the load.
            fromPort = Convert.ToInt32(linkData.FromPort.Split('-')[2]);
            linkType = linkData.FromPort.Split('-')[1];
            toNode = linkData.To;
            toPort = Convert.ToInt32(linkData.ToPort.Split('-')[2]);
        }

        #endregion

        #region Plugins Validation
        /// <summary>
        /// Validate that a node from a plugin can be built and load it
        /// </summary>
        /// <param name="pluginNodeClassName">Node's class name (OnDelay, RiseTime, EquationDiscrete etc)</param>
        /// <param name="pluginInfo">Node's extracted MEF attributed properties (Node name, category etc)</param>
        /// <param name="listPluginsDetails">List of all node's whose information was extracted from MEF attributes</param>
        /// <param name="errorMessage">If the load fails this params will contain the error description</param>
        /// <returns>True if the plugin can be loaded, false otherwise, if returned false errorMessage params will contain the error description</returns>
        public static bool ValidateLoadPlugins(string pluginNodeClassName, PluginInfo pluginInfo, Dictionary<string, PluginInfo> listPluginsDetails, out string errorMessage)
        {
            //check that no other node from other plugin dll file has been loaded with the same node name, category and sub category attributes
            foreach (KeyValuePair<string, PluginInfo> pluginDetail in listPluginsDetails)
            {
                // A duplicate is any already-listed plugin with the same node name, category and
                // sub category together; the dictionary key is not part of the check, and the
                // first match ends the search.
                if (pluginInfo.NodeNameAttrib == pluginDetail.Value.NodeNameAttrib &&
                    pluginInfo.CategoryAttrib == pluginDetail.Value.CategoryAttrib && pluginInfo.SubCategoryAttrib == pluginDetail.Value.SubCategoryAttrib)
                {
                    // The message names the node and both assembly files, the one being loaded and
                    // the one already holding those attributes.
                    errorMessage = string.Format(Resources.ValidateLoadPlugins4, pluginInfo.NodeNameAttrib, pluginInfo.AssemblyFileName, pluginDetail.Value.AssemblyFileName);

                    return false;
                }
            }

            // On success the out message is empty rather than null.
            errorMessage = string.Empty;

            return true;
        }

        #endregion

        #region ControlIO Plugin Utils
        /// <summary>
        /// Takes the text after the last dot of plugin.ToString(); "A.B.C" gives "C", and text with
        /// no dot is returned whole because LastIndexOf gives -1. Any exception, such as from a
        /// null plugin, is logged and yields null.
        /// </summary>
        public static string GetPluginClassName(BaseCustomNode plugin)
        {
            try
            {
                string plugName = plugin.ToString();
                return plugName.Substring(plugName.LastIndexOf(".") + 1);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Extract the class full name with namespace
        /// </summary>
        /// <param name="plugin">Reference to plugin class, implemented BaseCustomNode class</param>
        /// <returns>Class's name with namespace</returns>
        public static string GetPluginClassFull(BaseCustomNode plugin)
        {
            try
            {
                // The plugin's ToString() text is the key that GetAssemblyFileName uses for
                // GlobalVariables.pluginsList.
                return plugin.ToString();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Get a specific plugin's DLL file name from the global plugins list
        /// </summary>
        /// <param name="plugin">Customized node object, implemented BaseCustomNode class</param>
        /// <returns>String containing the file name or null if an error occures</returns>
        public static string GetAssemblyFileName(BaseCustomNode plugin)
        {
            try
            {
                // A plugin whose full name is not a key in pluginsList throws, and the exception
                // is logged and null is returned.
                return GlobalVariables.pluginsList[GetPluginClassFull(plugin)].AssemblyFileName;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                return null;
            }
        }

        #endregion

        #region XML Serialization utils

        public static void AddVersionAttribute(XElement element, string version)
        {
            // The attribute value is GlobalConstants.ProductVersion.
            element.Add(new XAttribute("Version", GlobalConstants.ProductVersion));
        }

        /// <summary>
        /// The version is passed by ref and left unchanged when the attribute is absent, so the
        /// caller's initial value acts as the default.
        /// </summary>
        public static bool GetVersionAttribute(XElement element, ref string version)
        {
            XAttribute attr = element.Attribute("Version");

            if (attr == null)
            {
                return false;
            }
            version = attr.Value;
            return true;
        }

        /// <summary>
        /// Orders version strings of the form "&lt;life cycle&gt;v&lt;numbers&gt;", such as
        /// "betav1.2" or "v1.10", after removing whitespace and lower-casing both sides.
        /// </summary>
        public class VersionComparer : IComparer<string>
        {
            /// <summary>
            /// Whitespace is stripped first, so "beta v1.2" and "betav1.2" compare as equal.
            /// </summary>
            private Regex whiteSpaceRx = new Regex(@"\s+");
            /// <summary>
            /// Splitting on "v" puts the life cycle text before it in index 0 and the dotted
            /// numbers after it in index 1; any further pieces are ignored.
            /// </summary>
            private Regex lifeCycleSep = new Regex("v");
            private Regex versionSep = new Regex(@"\.");
            /// <summary>
            /// Returns a negative, zero or positive value, not only -1, 0 or 1, because number
            /// parts are compared by subtraction.
            /// </summary>
            public int Compare(string left, string right)
            {
                //REMOVE WHITE SPACES
                left = whiteSpaceRx.Replace(left, "").ToLower();
                right = whiteSpaceRx.Replace(right, "").ToLower();

                //CHECK CORRECT VERSION
                string[] leftSplitted = lifeCycleSep.Split(left);
                string[] rightSplitted = lifeCycleSep.Split(right);
                // A left value without a "v" sorts first even when the right value is also
                // malformed.
                if (leftSplitted.Length < 2)
                {
                    return -1;
                }
                if (rightSplitted.Length < 2)
                {
                    return 1;
                }

                //CHECK RELEASE LIFE CYCLE
                int releaseComparison = string.Compare(leftSplitted[0], rightSplitted[0]);
                if (releaseComparison != 0)
                {
                    // An empty life cycle, as in "v1.2", ranks above any named one, so "v1.2" is
                    // greater than "betav1.2"; two named life cycles compare as ordinary strings.
                    if (leftSplitted[0] == string.Empty)
                    {
                        return 1;
                    }
                    else if (rightSplitted[0] == string.Empty)
                    {
                        return -1;
                    }
                    else
                    {
                        return releaseComparison;
                    }
                }

                //CHECK VERSION NUMBER
                string[] leftVersions = versionSep.Split(leftSplitted[1]);
                string[] rightVersions = versionSep.Split(rightSplitted[1]);
                // Positive when the left value has more dotted parts; used as the result when all
                // shared parts are equal.
                int lengthDifference = leftVersions.Length - rightVersions.Length;

                // Only the parts both values have are compared number by number.
                int lenMin = lengthDifference > 0 ? rightVersions.Length : leftVersions.Length;
                for (int i = 0; i < lenMin; i++)
                {
                    int leftVer = 0;
                    int rightVer = 0;
                    // A part that is not an integer makes its side the smaller, checking the left
                    // side first.
                    if (!int.TryParse(leftVersions[i], out leftVer))
                    {
                        return -1;
                    }
                    if (!int.TryParse(rightVersions[i], out rightVer))
                    {
                        return 1;
                    }
                    int comp = leftVer - rightVer;
                    if (comp != 0)
                    {
                        // For "v1.10" against "v1.9", the second parts give 10 - 9 = 1, so the
                        // numbers compare as integers and not as text.
                        return comp;
                    }
                }
                // Equal shared parts fall back to the part count, so "v1.2.1" is greater than
                // "v1.2" by 1.
                return lengthDifference;
            }
        }

        public static void AddSyncResetAttribute(XElement element, bool syncReset)
        {
            // The bool is written as XAttribute formats it, which Boolean.TryParse in
            // GetSyncResetFromAttribute reads back.
            element.Add(new XAttribute("SyncReset", syncReset));
        }

        public static bool GetSyncResetFromAttribute(XElement element, ref bool syncReset)
        {
            XAttribute attr = element.Attribute("SyncReset");

            // Returns false when the attribute is missing or does not parse. A failed TryParse
            // still writes false into syncReset, so callers should use the value only when true is
            // returned, as LoadFromXML does.
            return attr != null && Boolean.TryParse(attr.Value, out syncReset);
        }

        public static void AddCycleTimeAttribute(XElement element, int cycleTime)
        {
            element.Add(new XAttribute("CycleTime", cycleTime));
        }

        public static bool GetCycleTimeFromAttribute(XElement element, ref int cycleTime)
        {
            XAttribute attr = element.Attribute("CycleTime");

            // As with SyncReset, a value that does not parse returns false and writes 0 into
            // cycleTime, so the value is meant to be applied only on a true result.
            return attr != null && Int32.TryParse(attr.Value, out cycleTime);
        }

        public static void AddDiagramPositionAttribute(XElement element, Point position)
        {
            // Written with the invariant culture so the separator between the coordinates does not
            // depend on the machine's regional settings.
            element.Add(new XAttribute("DiagramPosition", position.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        public static bool GetDiagramPositionAttribute(XElement element, ref Point position)
        {
            XAttribute attr = element.Attribute("DiagramPosition");
            if (attr == null)
                return false;
            try
            {
                // The position is written in the invariant culture and read back with Point.Parse,
                // which reads that culture. A value that does not parse returns false and leaves
                // position unchanged.
                position = Point.Parse(attr.Value);
            }
            catch
            {
                // Any parse error is reported as a missing position instead of being thrown.
                return false;
            }
            return true;
        }

        public static void AddDiagramScaleAtribute(XElement element, double scale)
        {
            // The scale is written and read back in the invariant culture, so a file reads the same
            // under any decimal separator.
            element.Add(new XAttribute("DiagramScale", scale.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        public static bool GetDiagramScaleAttribute(XElement element, ref double scale)
        {
            XAttribute attr = element.Attribute("DiagramScale");

            // NumberStyles.Float with the invariant culture accepts a dot decimal point and
            // exponent form; a failed parse returns false and sets scale to 0, so the value is
            // used only on true.
            return attr != null && Double.TryParse(attr.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out scale);
        }
        #endregion

        #region Diagram I/O methods
        /// <summary>
        /// Resets the editor to an empty diagram and resets the global node lists, link list,
        /// plugin counters and save state. LoadDiagram calls it before loading, and LoadFromXML
        /// calls it when a load fails partway.
        /// </summary>
        public static void ClearCurrentDiagram(ControlIO _receiver)
        {
            try
            {
                // Reserved memory addresses are released before the nodes are removed.
                _receiver.clearAllMemoryReservedByConnectCommand.Execute(_receiver);//clear reserved ports

                //need to disable the undo manager because when deleting /clearing the diagram
                //goxam raises error when it tries to do transaction stuff
                bool skipsUndoManager = _receiver.myDiagram.Model.SkipsUndoManager;
                // The previous setting is kept so it can be restored after the node and link
                // sources are replaced.
                _receiver.myDiagram.Model.SkipsUndoManager = true;

                // The main timer is stopped while the node and link sources are swapped and
                // started again afterward.
                _receiver.mainTimer.Stop();
                _receiver.myDiagram.StartTransaction("Clear");
                _receiver.myDiagram.Model.NodesSource = new ObservableCollection<BaseNodeData>();
                _receiver.myDiagram.LinksSource = new ObservableCollection<BaseLinkData>();
                _receiver.myDiagram.CommitTransaction("Clear");
                _receiver.mainTimer.Start();

                _receiver.myDiagram.Model.SkipsUndoManager = skipsUndoManager;
                // The diagram name goes back to the default file in the save directory, and
                // SavedFilePath is cleared so the next save asks for a location.
                _receiver.globalBindingProperties.DiagramFileNameWithPath = _receiver.saveDirectoryPath + "\\" + _receiver.defaultSaveFileName;
                _receiver.globalBindingProperties.SavedFilePath = null;

                // Walking each list backward keeps the loop correct even if ExitNode removes the
                // node from the list it belongs to.
                for (int i = GlobalVariables.memoryMapNodes.Count - 1; i >= 0; i--)
                {
                    GlobalVariables.memoryMapNodes[i].ExitNode(false);
                }
                for (int i = GlobalVariables.sourcesNodes.Count - 1; i >= 0; i--)
                {
                    GlobalVariables.sourcesNodes[i].ExitNode(false);
                }
                for (int i = GlobalVariables.pluginsNodes.Count - 1; i >= 0; i--)
                {
                    GlobalVariables.pluginsNodes[i].ExitNode(false);
                }

                // The lists are cleared after every node has had ExitNode called.
                GlobalVariables.memoryMapNodes.Clear();
                GlobalVariables.sourcesNodes.Clear();
                GlobalVariables.pluginsNodes.Clear();
                GlobalVariables.sortedLinksList.Clear();

                //Reset all plugins' instance counters to 0
                foreach (PluginInfo pluginDetail in GlobalVariables.pluginsList.Values)
                {
                    // Counters restart at zero so nodes created in the empty diagram count from
                    // the start.
                    pluginDetail.InstancesCounter = 0;
                }
                // An empty diagram counts as saved, so loading or creating another one does not
                // ask to save it.
                _receiver.globalBindingProperties.IsDiagramCurrentlySaved = true;
            }
            catch(Exception ex)
            {
                // Any failure while clearing is logged through the receiver and not rethrown, so
                // the diagram may be left partly cleared.
                _receiver.WriteLoggerError(Resources.Utils_ClearCurrentDiagram, ex);
            }
        }

        /// <summary>
        /// Rebuilds the diagram from a parsed root element: reads the version, applies cycle time
        /// and sync reset from Properties, loads each Diagram element into the model, removes nodes
        /// whose plugin failed to load, then keeps only valid links and rebuilds the ordered link
        /// list. Returns false on a wrong root element or any exception, clearing the diagram in
        /// the exception cases.
        /// </summary>
        private static bool LoadFromXML(ControlIO _receiver, XElement rootElement)
        {
            GraphLinksModel<GraphLinksModelNodeData<string>, string, string, BaseLinkData> model = _receiver.myDiagram.Model as GraphLinksModel<GraphLinksModelNodeData<string>, string, string, BaseLinkData>;
            // Loading needs the GoXam GraphLinksModel with string keys and BaseLinkData links; any
            // other model makes the load fail without changes.
            if (model == null)
                return false;

            foreach (PluginInfo pluginDetail in GlobalVariables.pluginsList.Values)
            {
                pluginDetail.InstancesCounter = 0;
            }

            // Node allocation can set this flag to false while nodes are created, and it is
            // checked once loading is done.
            _receiver.allPluginNodesLoadedSuccessfully = true;

            string rootElementName = rootElement.Name.LocalName, version = string.Empty;
            const string mainTagName = @"ControlIO";

            // The root must be named exactly ControlIO, with the version in an attribute, or start
            // with ControlIO with the version as the rest of the name, so a root "ControlIO0.9"
            // gives version "0.9".
            if (rootElementName == mainTagName)
            {
                GetVersionAttribute(rootElement, ref version);
            }
            else if (rootElementName.StartsWith(mainTagName))
            {
                //in Version less than 1.0.0 there's no version attribute and version was stored
                //in the root element
                version = rootElementName.Substring(mainTagName.Length);
            }
            else
            {
                _receiver.WriteLoggerInfo(string.Format(Resources.Error_Loading_File, _receiver.requestedOpenFile));

                return false; //not correct version or wrong XML file
            }

            try
            { //to handle a user's oops, loading the wrong part of the file
                NodeAllocation nodeAllocation = new NodeAllocation(_receiver);
                IEnumerable<XElement> propertiesElements = rootElement.Descendants("Properties");
                // Defaults for the ref calls; an attribute that is present and parses overrides
                // the matching global property, and the last Properties element that sets a value
                // wins.
                int cycleTime = 10;
                bool syncReset = _receiver.globalBindingProperties.IsSyncFactory;
                foreach (XElement propertyElement in propertiesElements)
                {
                    if (GetCycleTimeFromAttribute(propertyElement, ref cycleTime))
                    {
                        _receiver.globalBindingProperties.MainCycleTime = cycleTime;
                    }
                    if (GetSyncResetFromAttribute(propertyElement, ref syncReset))
                    {
                        _receiver.globalBindingProperties.IsSyncFactory = syncReset;
                    }
                }

                IEnumerable<XElement> diagramElements = rootElement.Descendants("Diagram");
                double scale = 1.0;
                Point position = new Point();
                // Each Diagram element found anywhere under the root restores scale and position
                // when present and then loads its nodes and links into the same model through the
                // NodeAllocation callbacks.
                foreach (XElement diagramElement in diagramElements)
                {
                    if (GetDiagramScaleAttribute(diagramElement, ref scale))
                    {
                        _receiver.myDiagram.Panel.Scale = scale;
                    }
                    if (GetDiagramPositionAttribute(diagramElement, ref position))
                    {
                        _receiver.myDiagram.Panel.Position = position;
                    }

                    model.Load<BaseNodeData, BaseLinkData>(
                        diagramElement,
                        nodeAllocation.AllocateBaseNodeDataDefault,
                        nodeAllocation.AllocateBaseLinkData);
                }

                if (!ControlIO.Instance.allPluginNodesLoadedSuccessfully)
                {
                    // ToList copies the failed nodes first so the model is not changed while its
                    // node source is being enumerated.
                    model.NodesSource.Cast<BaseNodeData>().Where(node => node.loadingHasFailed).ToList()
                         .ForEach(n => model.RemoveNode(n));

                    MessageBox.Show("Problems occured while trying to open the file.\nThe loaded diagram might be incomplete.\nCheck logger for details.", "CONTROL I/O", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                string fromNode = null,
                   toNode = null,
                    linType = null;

                int fromPort = -1,
                    toPort = -1;

                // Invalid links are collected and removed after the loop, because removing them
                // while enumerating myDiagram.Links would change the collection being walked.
                List<Link> toRemove = new List<Link>();
                foreach (Link link in _receiver.myDiagram.Links)
                {
                    BaseLinkData linkData = link.Data as BaseLinkData;
                    getNodesPortsOfLink(linkData, out fromNode, out fromPort, out toNode, out toPort, out linType);

                    //check if link is valid and keep it in the model if true, otherwise remove it
                    if (isLinkValid(link.FromNode, link.FromPort, link.ToNode, link.ToPort))
                    {
                        // Link type and port numbers come from the link data's port ids, while the
                        // node objects come from the diagram's Link.
                        linkData.Build(_receiver, link.FromNode.Data as BaseNodeData, fromPort, link.ToNode.Data as BaseNodeData, toPort, linType);
                    }
                    else
                    {
                        toRemove.Add(link);
                    }
                }
                foreach (Link link in toRemove)
                {
                    BaseLinkData linkData = link.Data as BaseLinkData;
                    _receiver.model.RemoveLink(linkData);
                }
                // The ordered link list is rebuilt only after invalid links are removed, so it
                // holds only links that were built.
                GlobalVariables.sortedLinksList = _receiver.OrderLinksByPriority();
                return true;
            }
            catch (XmlException ex)
            {
                // Malformed XML met during loading clears the partly loaded diagram and logs the
                // file as corrupted.
                ClearCurrentDiagram(_receiver);

                _receiver.WriteLoggerError(string.Format(Resources.File_Corrupted_Message, _receiver.requestedOpenFile), ex);

                return false;
            }
            //Memory map nodes ip:port duplication error or loop links detected error
            catch (Exception ex)
            {
                ClearCurrentDiagram(_receiver);

                // An exception whose message is "-1" clears the diagram without a log entry; any
                // other exception is logged as a load error.
                if(ex.Message != "-1")
                    _receiver.WriteLoggerError(string.Format(Resources.Error_Loading_File, _receiver.requestedOpenFile), ex);

                return false;
            }
        }

        /// <summary>
        /// A link is valid only if it does not close a loop through outgoing links and both ports
        /// carry the same link type.
        /// </summary>
        public static bool isLinkValid(Node fromNode, FrameworkElement fromPort, Node toNode, FrameworkElement toPort)
        {
            // The loop check starts at the source node and searches forward from the target node.
            return !isLinkRecursiveLoop(fromNode, fromNode, toNode) && LinkValidation(fromNode, fromPort, toNode, toPort);
        }

        /// <summary>
        /// Depth-first search along outgoing links from nextNode that returns true if startNode is
        /// reached. For a proposed link B to A where A already links to B, the search starts at A,
        /// follows A to B and finds B, so the link would make a loop. A link from a node to itself
        /// is caught by the first test.
        /// </summary>
        private static bool isLinkRecursiveLoop(Node startNode, Node testNode, Node nextNode)
        {
            if (startNode == nextNode)
            {
                return true;
            }

            bool retVal = false;

            foreach (Link link in nextNode.LinksOutOf)
            {
                // All outgoing links are searched and their results combined with OR, so a single
                // path back to startNode makes the result true.
                retVal |= isLinkRecursiveLoop(startNode, nextNode, link.ToNode);
            }

            return retVal;
        }

        private static bool LinkValidation(Node fromNode, FrameworkElement fromPort, Node toNode, FrameworkElement toPort)
        {
            // Port names come from the nodes' port elements; a port without a name gives null and
            // fails the check.
            string fromPortId = fromNode.GetPortName(fromPort),
                   toPortId = toNode.GetPortName(toPort),
                   fromLinkType = null,
                   toLinkType = null;

            if (fromPortId == null || toPortId == null)
            {
                return false;
            }

            string[] fromTypeSplitted = fromPortId.Split('-');
            string[] toTypeSplitted = toPortId.Split('-');

            // A port name needs at least two dash-separated segments, since the second one holds
            // the link type.
            if (fromTypeSplitted.Length < 2 || toTypeSplitted.Length < 2)
            {
                return false;
            }

            fromLinkType = fromTypeSplitted[1];
            toLinkType = toTypeSplitted[1];

            // Ports may be joined only when their link type segments match exactly, with case and
            // text both counting.
            if (fromLinkType != toLinkType || fromLinkType == null || toLinkType == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses the whole file into rootElement before any diagram state changes, so a file that
        /// cannot be read leaves the current diagram as it is.
        /// </summary>
        private static bool ReadSaveFile(ControlIO _receiver, out XElement rootElement, string fileName)
        {
            rootElement = null;
            // SavedFilePath is set only once the file has been read, so a file that fails to load is
            // never the target of the next save; the error messages name it directly.
            try
            {
                // XElement.Load also parses the XML, so a malformed file reaches the general catch
                // and is reported as a load error.
                rootElement = XElement.Load(fileName);
                _receiver.globalBindingProperties.SavedFilePath = fileName;
                return true;
            }
            catch (FileNotFoundException ex)
            {
                // A missing file gets its own message, separate from other read errors.
                _receiver.WriteLoggerError(string.Format(Resources.Error_File_Doesnt_Exist, fileName), ex);
                return false;
            }
            catch (Exception ex)
            {
                _receiver.WriteLoggerError(string.Format(Resources.Error_Loading_File, fileName), ex);
                return false;
            }
        }

        /// <summary>
        /// Shows an open dialog in the save directory and reads the chosen file. Returns false with
        /// a null file name when the dialog is cancelled, or with the chosen name when reading
        /// fails.
        /// </summary>
        private static bool ReadSaveFileDialog(ControlIO _receiver, out XElement rootElement, out string fileName)
        {
            rootElement = null;
            fileName = null;
            try
            {
                // The save directory is created when missing so the dialog can open in it.
                if (!Directory.Exists(_receiver.saveDirectoryPath))
                {
                    Directory.CreateDirectory(_receiver.saveDirectoryPath);
                }

                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.FileName = string.Empty;
                openFileDialog.DefaultExt = ".controlio";
                openFileDialog.Filter = "CONTROL I/O and xml documents (*.controlio, *.xml)|*.controlio; *.xml";
                openFileDialog.InitialDirectory = _receiver.saveDirectoryPath;

                // ShowDialog returns a nullable bool, and only an explicit true means a file was
                // chosen.
                bool? result = openFileDialog.ShowDialog();

                if (result == true)
                {
                    fileName = openFileDialog.FileName;
                    return Utils.ReadSaveFile(_receiver, out rootElement, fileName);
                }

                return false;
            }
            catch (Exception ex)
            {
                // The message names the last saved file path, since the chosen file may not be
                // known when the error occurs.
                _receiver.WriteLoggerError(string.Format(Resources.Error_Loading_File, _receiver.globalBindingProperties.SavedFilePath), ex);
                return false;
            }
        }

        /// <summary>
        /// Delegate type used to queue LoadDiagramOp on the dispatcher with the receiver, file name
        /// and parsed root element.
        /// </summary>
        private delegate void LoadDiagramDelegate(ControlIO _receiver, string fileName, XElement element);

        /// <summary>
        /// Runs on the dispatcher after LoadDiagram has read the file and cleared the diagram, with
        /// a wait cursor shown during the load. On success it marks the diagram saved under the
        /// loaded path, keeps the parsed XML in serializationXML, adds the file to the recent list
        /// and logs it. On failure it only restores the cursor.
        /// </summary>
        private static void LoadDiagramOp(ControlIO _receiver, string fileName, XElement rootElement)
        {
            _receiver.Cursor = Cursors.Wait;

            foreach (PluginInfo pluginDetail in GlobalVariables.pluginsList.Values)
            {
                pluginDetail.InstancesCounter = 0;
            }

            _receiver.allPluginNodesLoadedSuccessfully = true;

            // Set before LoadFromXML because its error messages read requestedOpenFile to name the
            // file.
            _receiver.requestedOpenFile = fileName;
            if (!Utils.LoadFromXML(_receiver, rootElement))
            {
                _receiver.Cursor = Cursors.Arrow;

                return;
            }

            _receiver.globalBindingProperties.IsDiagramCurrentlySaved = true;
            _receiver.globalBindingProperties.SavedFilePath = _receiver.requestedOpenFile;
            _receiver.globalBindingProperties.DiagramFileNameWithPath = _receiver.requestedOpenFile;
            _receiver.serializationXML = rootElement;
            // Only a non-empty file name is added to the recent file list.
            if (fileName != null && fileName != string.Empty)
            {
                _receiver.RecentFileList.InsertFile(fileName);
            }

            _receiver.WriteLoggerInfo(string.Format(Resources.File_Opened_Message, fileName));
            _receiver.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// With no path, the user picks a file through a dialog; otherwise the given path is read.
        /// Returns true once the file is read and the load is queued, so a true result does not
        /// mean the diagram has finished loading or loaded without errors.
        /// </summary>
        public static bool LoadDiagram(ControlIO _receiver, string filePath = null)
        {
            XElement element;
            string fileName;
            if (filePath == null)
            {
                if (!ReadSaveFileDialog(_receiver, out element, out fileName))
                    return false;
            }
            else
            {
                fileName = filePath;
                if (!ReadSaveFile(_receiver, out element, fileName))
                    return false;
            }

            // The current diagram is cleared only after the new file has been read, so a cancelled
            // dialog or unreadable file keeps it.
            ClearCurrentDiagram(_receiver);

            LoadDiagramDelegate loadDelegate = new LoadDiagramDelegate(LoadDiagramOp);

            // ApplicationIdle priority runs the load after the dispatcher's pending work from the
            // clear has been handled. The receiver is the first delegate argument, followed by the
            // file name and the root element.
            _receiver.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, loadDelegate,
                _receiver, new object[] { fileName, element });

            return true;
        }

        public static bool CheckAndLoadDiagram(ControlIO _receiver, string filePath = null)
        {
            // When the diagram is already saved, no prompt is shown and the load goes ahead.
            MessageBoxResult result = MessageBoxResult.None;
            if (!_receiver.globalBindingProperties.IsDiagramCurrentlySaved)
            {
                // Yes saves first and then loads, and No discards the changes. A cancelled or
                // failed save stops the load, as Cancel does.
                result = CustomMessageBox.ShowYesNoCancel(string.Format(Resources.Save_Changes_Message, _receiver.globalBindingProperties.SavedFileName), "New Diagram", "Save As", "Don't Save", "Cancel");
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        {
                            Utils.SaveDiagram(_receiver);
                            if (!_receiver.globalBindingProperties.IsDiagramCurrentlySaved) return false;
                        }
                        break;
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.Cancel:
                        {
                            return false;
                        }
                }
            }

            // The result is that of LoadDiagram, so false also covers a cancelled file dialog or
            // an unreadable file.
            return Utils.LoadDiagram(_receiver, filePath);
        }
        #endregion

        #region Diagram save methods

        /// <summary>
        /// Builds the root element with the product version, then a Properties element with
        /// SyncReset and CycleTime, then a Diagram element holding the model's NodeData and
        /// LinkData along with the panel position and scale. LoadFromXML reads the same elements
        /// and attributes back.
        /// </summary>
        private static XElement SaveToXML(ControlIO _receiver)
        {
            XElement eltReturn = new XElement(GlobalVariables.xmlMainTagName);
            Utils.AddVersionAttribute(eltReturn, GlobalConstants.ProductVersion);

            XElement eltProperties = new XElement("Properties");
            Utils.AddSyncResetAttribute(eltProperties, _receiver.globalBindingProperties.IsSyncFactory);
            Utils.AddCycleTimeAttribute(eltProperties, _receiver.globalBindingProperties.MainCycleTime);

            XElement eltDiagram = new XElement("Diagram");
            GraphLinksModel<GraphLinksModelNodeData<string>, string, string, BaseLinkData> model = _receiver.myDiagram.Model as GraphLinksModel<GraphLinksModelNodeData<string>, string, string, BaseLinkData>;

            // When the model is not the expected GraphLinksModel, an empty Diagram element without
            // position or scale is written.
            if (model != null)
            {
                eltDiagram = model.Save<BaseNodeData, BaseLinkData>("Diagram", "NodeData", "LinkData");
                Utils.AddDiagramPositionAttribute(eltDiagram, _receiver.myDiagram.Panel.Position);
                Utils.AddDiagramScaleAtribute(eltDiagram, _receiver.myDiagram.Panel.Scale);
            }

            eltReturn.Add(eltProperties);
            eltReturn.Add(eltDiagram);

            return eltReturn;
        }

        /// <summary>
        /// Returns the chosen path, or null when the dialog is cancelled. The default name is the
        /// file part of the current diagram name, and the save directory is created if missing.
        /// </summary>
        private static string ShowSaveFileDialog(ControlIO _receiver)
        {
            if (!Directory.Exists(_receiver.saveDirectoryPath))
            {
                Directory.CreateDirectory(_receiver.saveDirectoryPath);
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = Path.GetFileName(_receiver.globalBindingProperties.DiagramFileNameWithPath); // Default file name
            saveFileDialog.DefaultExt = ".controlio"; // Default file extension
            saveFileDialog.Filter = "CONTROL I/O documents (*.controlio)|*.controlio"; // Filter files by extension
            saveFileDialog.InitialDirectory = _receiver.saveDirectoryPath;
            bool? results = saveFileDialog.ShowDialog();

            if (results == true)
            {
                return saveFileDialog.FileName; // Save document
            }

            return null;
        }

        /// <summary>
        /// Writes the XML and returns the path used in fileName. A cancelled dialog returns false
        /// without logging, and any other exception is logged and returns false.
        /// </summary>
        private static bool WriteSaveFile(ControlIO _receiver, XElement dataToSave, bool showDialog, out string fileName)
        {
            fileName = null;
            try
            {
                // The dialog is shown when asked for, when no file has been saved yet, or when the
                // saved file no longer exists; otherwise the existing file is overwritten.
                if (showDialog || _receiver.globalBindingProperties.SavedFilePath == null || !File.Exists(_receiver.globalBindingProperties.SavedFilePath))
                {
                    string path = Utils.ShowSaveFileDialog(_receiver);
                    if (path == null)
                    {
                        return false; // just cancel - do not attempt recovery
                    }

                    fileName = path; // Save document
                    dataToSave.Save(fileName);
                }
                else
                {
                    fileName = _receiver.globalBindingProperties.SavedFilePath;
                    try
                    {
                        dataToSave.Save(fileName);
                    }
                    catch (UnauthorizedAccessException) // read only file or insufficient permissions
                    {
                        //Note: if this happens regularly, you might consider a setting to always show the dialog when saving a file
                        //      so that they do not have to cancel twice every time
                        string path = Utils.ShowSaveFileDialog(_receiver);

                        if (path == null)
                        {
                            return false; // just cancel - do not attempt recovery
                        }

                        fileName = path; // Save document
                        dataToSave.Save(fileName);
                    }
                }

                return true;
            }
            catch(Exception ex)
            {
                // The message names the previous saved path, which can differ from the path being
                // written when a dialog was used.
                _receiver.WriteLoggerError(string.Format(Resources.Error_Saving_File_Message, _receiver.globalBindingProperties.SavedFilePath), ex);

                return false;
            }
        }

        /// <summary>
        /// Saves only when the model is the expected GraphLinksModel type and otherwise does
        /// nothing. With showDialog true it always asks for a path, as Save As does.
        /// </summary>
        public static void SaveDiagram(ControlIO _receiver, bool showDialog = false)
        {
            if (!(_receiver.myDiagram.Model is GraphLinksModel<GraphLinksModelNodeData<string>, string, string, BaseLinkData>))
            {
                return;
            }

            string fileName;
            XElement dataToSave = Utils.SaveToXML(_receiver);
            bool diagramSaved = Utils.WriteSaveFile(_receiver, dataToSave, showDialog, out fileName);
            // The saved flag follows the write result, so a cancelled or failed save leaves the
            // diagram marked unsaved, which CheckAndLoadDiagram reads to stop a pending load.
            _receiver.globalBindingProperties.IsDiagramCurrentlySaved = diagramSaved;

            if (!diagramSaved) return; 
            // The save path, diagram name and save directory all follow the written file, so later
            // dialogs open in that folder and later saves overwrite that file.
            _receiver.globalBindingProperties.SavedFilePath = fileName;
            _receiver.globalBindingProperties.DiagramFileNameWithPath = _receiver.globalBindingProperties.SavedFilePath;
            _receiver.saveDirectoryPath = Path.GetDirectoryName(fileName);
            // The saved XML is kept in serializationXML, as LoadDiagramOp does with a loaded file.
            _receiver.serializationXML = dataToSave;
            _receiver.RecentFileList.InsertFile(_receiver.globalBindingProperties.SavedFilePath);

            _receiver.WriteLoggerInfo(string.Format(Resources.File_Saved_To_Message, _receiver.globalBindingProperties.SavedFilePath));
        }
        #endregion
    }
}
