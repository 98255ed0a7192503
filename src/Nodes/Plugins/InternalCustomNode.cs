/*
 * Wraps a plugin CustomNode in a graph node: the plugin is fetched from the receiver by assembly
 * file name and full class name, and then its sockets are set up by InitializePluginNode. Values
 * written by index go to the input ports, and reads by index come from the output ports. Each
 * cycle calls BeforeUpdatePluginsNodes, UpdatePluginsNodes and AfterUpdatePluginsNodes with the
 * real cycle duration. An exception in any of these puts the node into fault status, after which
 * those plugin calls are skipped. UpdatePluginsNodes also colours the border and the bit output
 * ports. The plugin's identity is saved to XML and reloaded from it, and a failed load removes the
 * node from the global plugin node list.
 */
using ControlIO.Plugins;
using log4net;
using Northwoods.GoXam.Model;
using RG.ControlIO.CommonClasses;
using RG.ControlIO.Global;
using RG.ControlIO.Interfaces;
using RG.ControlIO.Properties;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Media;
using System.Xml.Linq;

namespace RG.ControlIO.Nodes.Plugins
{
    /// <summary>
    /// A CustomNode which is defined in .dll files and request a specific class interface.
    /// </summary>
    /// <seealso cref="RG.ControlIO.Nodes.Plugins.InternalBaseCustomNode" />
    public class InternalCustomNode : InternalBaseCustomNode
    {
        // Cache logger reference into static variable.
        static readonly ILog log = LogManager.GetLogger(typeof(InternalCustomNode));

        /// <summary>
        /// nodeID and assemblyName are set only by the second constructor or by LoadFromXElement;
        /// when preset, LoadFromXElement uses them instead of the XML values.
        /// </summary>
        public string nodeID;
        public string assemblyName;
        public global::ControlIO.Plugins.CustomNode customNode;

        // ******************** CONSTRUCTOR SECTION ********************
        public InternalCustomNode(ControlIO receiver, global::ControlIO.Plugins.CustomNode customNodeParam, InternalCustomNode clone)
            : base(receiver)
        {
            this.NodeType = "InternalCustomNode";

            // Exactly one of customNodeParam and clone must be given; with both or neither,
            // customNode stays null and no initialization runs.
            if (customNodeParam != null && clone == null)
            {
                this.customNode = _receiver.GetCustomNode(customNodeParam.GetAssemblyFileName(), customNodeParam.GetPluginClassFull());
            }
            else if (customNodeParam == null && clone != null)
            {
                // A clone asks the receiver again with the clone's assembly and class names rather
                // than assigning clone.customNode directly.
                this.customNode = _receiver.GetCustomNode(clone.customNode.GetAssemblyFileName(), clone.customNode.GetPluginClassFull());
            }

            //Initialize the node only if it is loaded successfully
            if (this.customNode != null)
            {
                try
                {
                    this.InitializePluginNode(this.customNode);
                }
                catch (Exception ex)
                {
                    // Initialization errors are logged and not rethrown, so the node is still
                    // constructed with customNode set.
                    _receiver.WriteLoggerError(String.Format(Resources.Error_Creating_Plugin_With_Exception, customNode.GetPluginClassName(), customNode.GetAssemblyFileName(), ex.Message), ex);
                }
            }
        }

        /// <summary>
        /// Same as the first constructor, but it also records the plugin identity that
        /// LoadFromXElement will use in place of the XML.
        /// </summary>
        public InternalCustomNode(ControlIO receiver, global::ControlIO.Plugins.CustomNode customNodeParam, InternalCustomNode clone, string assemblyNameParam, string nodeIDParam)
            : base(receiver)
        {
            this.NodeType = "InternalCustomNode";
            this.assemblyName = assemblyNameParam;
            this.nodeID = nodeIDParam;

            if (customNodeParam != null && clone == null)
            {
                this.customNode = _receiver.GetCustomNode(customNodeParam.GetAssemblyFileName(), customNodeParam.GetPluginClassFull());
            }
            else if (customNodeParam == null && clone != null)
            {
                this.customNode = _receiver.GetCustomNode(clone.customNode.GetAssemblyFileName(), clone.customNode.GetPluginClassFull());
            }

            //Initialize the node only if it is loaded successfully
            if (this.customNode != null)
            {
                try
                {
                    this.InitializePluginNode(this.customNode);
                }
                catch (Exception ex)
                {
                    _receiver.WriteLoggerError(String.Format(Resources.Error_Creating_Plugin_With_Exception, customNode.GetPluginClassName(), customNode.GetAssemblyFileName(), ex.Message), ex);
                }
            }
        }
        // ******************** END CONSTRUCTOR SECTION ********************
        #region Methods

        public override void WriteBit(bool value, int indexTo)
        {
            try
            {
                // In this class the Input socket can be: SocketBitInput, SocketIntegerInput, SocketFloatInput, SocketDoubleInput
                if (this.InputPorts[indexTo].GetType().Equals(typeof(InternalSocketBitIn)))
                {
                    this.InputPorts[indexTo].WriteBit(value);
                    // The colour follows the value read back from the port, not the value passed
                    // in: ON when true, otherwise the linked or unlinked colour.
                    if (this.InputPorts[indexTo].ReadBit())
                    {
                        this.InputPorts[indexTo].Color = GlobalVariables.NodeDigitalPortONColor;
                    }
                    else
                    {
                        this.InputPorts[indexTo].Color = this.InputPorts[indexTo].IsLinked ? GlobalVariables.NodeConnectedPortColor : GlobalVariables.NodeDefaultPortColor;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from a bad port index or from the port itself is logged and the
                // write is dropped.
                log.Error(ex.Message);
            }
        }

        public override void WriteDouble(double value, int indexTo)
        {
            try
            {
                // In this class the Input socket can be: SocketBitInput, SocketIntegerInput, SocketFloatInput, SocketDoubleInput
                if (!this.InputPorts[indexTo].GetType().Equals(typeof(InternalSocketBitIn)))
                {
                    this.InputPorts[indexTo].WriteDouble(value);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        public override bool ReadBit(int indexFrom)
        {
            try
            {
                return this.OutputPorts[indexFrom].ReadBit();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                // On any read failure the defaults are false, 0 and an empty string, so a bad
                // index never stops the cycle.
                return false;
            }
        }

        public override double ReadDouble(int indexFrom)
        {
            try
            {
                return this.OutputPorts[indexFrom].ReadDouble();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                return 0;
            }
        }

        public override string ReadStr(int indexFrom)
        {
            try
            {
                return this.OutputPorts[indexFrom].ReadString();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Defines the actions done for this node type before the nodes are updated.
        /// </summary>
        public override void BeforeUpdatePluginsNodes()
        {
            // Once the node is in fault status, the plugin's BeforeUpdate is skipped until
            // something clears the status.
            if (!isOnFaultStatus)
            {
                try
                {
                    this.customNode.BeforeUpdate(_receiver.mainCycleRealDuration);
                }
                catch (Exception ex)
                {
                    SetNodeToFaultStatus(ex, String.Format(Resources.Error_Plugins_BeforeUpdate, ex.Message));
                }
            }
        }

        /// <summary>
        /// Defines the actions done for this node type during the update.
        /// </summary>
        public override void UpdatePluginsNodes()
        {
            // Time values are passed to the plugin even in fault status, so they stay current.
            customNode.ElapsedTimeSinceStart = _receiver.globalElapsedTime.ElapsedMilliseconds;

            // With synced timers the plugin sees the external time factor; otherwise it runs at
            // scale 1.
            if (_receiver.globalBindingProperties.IsSyncTimers)
            {
                customNode.ExternalTimeScale = _receiver.externalTimeFactor.Value;
            }
            else
            {
                customNode.ExternalTimeScale = 1;
            }

            if (!isOnFaultStatus)
            {
                try
                {
                    this.customNode.Update(_receiver.mainCycleRealDuration);
                }
                catch (Exception ex)
                {
                    SetNodeToFaultStatus(ex, String.Format(Resources.Error_Plugins_Update, ex.Message));
                }
            }

            // Fault status or a plugin error gives red, which wins over a warning (yellow);
            // otherwise the border returns to NodeColor.
            if (isOnFaultStatus || customNode.MarkNodeError)
            {
                this.BorderColor = (Colors.Red).ToString();
            }
            else if (customNode.MarkNodeWarning)
            {
                this.BorderColor = (Colors.Yellow).ToString();
            }
            else
            {
                this.BorderColor = NodeColor;
            }

            #region UpdateIO Sockets Color
            // Only bit output ports are recoloured; the ports of other types keep their colour.
            for (int i = 0; i < OutputPorts.Count; i++)
            {
                InternalSocket item = OutputPorts[i];
                if (item.GetType().Equals(typeof(InternalSocketBitOut)))
                {
                    if (item.ReadBit())
                    {
                        item.Color = GlobalVariables.NodeDigitalPortONColor;
                    }
                    else
                    {
                        item.Color = item.IsLinked ? GlobalVariables.NodeConnectedPortColor : GlobalVariables.NodeDefaultPortColor;
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Defines the actions done for this node type after the nodes are updated.
        /// </summary>
        public override void AfterUpdatePluginsNodes()
        {
            if (!isOnFaultStatus)
            {
                try
                {
                    this.customNode.AfterUpdate(_receiver.mainCycleRealDuration);
                }
                catch (Exception ex)
                {
                    SetNodeToFaultStatus(ex, String.Format(Resources.Error_Plugins_AfterUpdate, ex.Message));
                }
            }
        }

        /// <summary>
        /// Defines the actions done for this node type when the node is deleted or the app is closed.
        /// </summary>
        /// <param name="isApplicationExit">Check if the call is made when the app is closed. If true don not change Global Variables.</param>
        public override void ExitNode(bool isApplicationExit = false)
        {
            try
            {
                // A failure in Destroy only marks the fault; the node is still removed from the
                // plugin node list below.
                this.customNode.Destroy();
            }
            catch (Exception ex)
            {
                SetNodeToFaultStatus(ex, String.Format(Resources.Error_Plugins_Destroy, ex.Message));
            }

            GlobalVariables.pluginsNodes.Remove(this);
        }

        /// <summary>
        /// Defines the actions done for this node type when the node is reseted.
        /// </summary>
        public override void ResetNode()
        {
            try
            {
                this.customNode.Reset();
            }
            catch (Exception ex)
            {
                SetNodeToFaultStatus(ex, String.Format(Resources.Error_Plugins_Reset, ex.Message));
            }
        }

        public void Reinitialize()
        {
            // Unlike the constructors, this does not catch exceptions, so an error from either
            // call reaches the caller.
            this.customNode.ClearSockets();
            this.InitializePluginNode(this.customNode);
        }

        public override XElement MakeXElement(XName n)
        {
            XElement e = base.MakeXElement(n);
            

            e.Add(XHelper.Attribute("NodeType", NodeType, ""));
            e.Add(XHelper.Attribute("NodeName", NodeName, ""));
            e.Add(XHelper.Attribute("NodeDescription", NodeDescription, ""));
            // AssemblyName is written only when the plugin's full class name is a key of
            // pluginsList, while NodeID is always written.
            if (GlobalVariables.pluginsList.ContainsKey(customNode.GetPluginClassFull()))
            {
                e.Add(XHelper.Attribute("AssemblyName", customNode.GetAssemblyFileName(), ""));
            }

            e.Add(XHelper.Attribute("NodeID", customNode.GetPluginClassFull(), ""));

            return e;
        }

        public override void LoadFromXElement(XElement e)
        {
            base.LoadFromXElement(e);
            
            NodeName = XHelper.Read("NodeName", e, "");
            // NodeType comes from the XML only when neither identifier was preset; otherwise it is
            // fixed to this node type.
            if (this.assemblyName == null && this.nodeID == null)
            {
                NodeType = XHelper.Read("NodeType", e, "");
            }
            else
            {
                NodeType = "InternalCustomNode";
            }
            

            if (this.assemblyName == null)
            {
                this.assemblyName = XHelper.Read("AssemblyName", e, "");
            }

            if (this.nodeID == null)
            {
                this.nodeID = XHelper.Read("NodeID", e, "");
                // The stored NodeID is passed through GetNodeFullName together with the assembly
                // name before the lookup.
                this.nodeID = this.GetNodeFullName(assemblyName, nodeID);
            }

            if (this.assemblyName != null && this.nodeID != null)
            {
                try
                {
                    customNode = _receiver.GetCustomNode(this.assemblyName, this.nodeID);

                    // A null lookup is turned into an exception so that it goes through the same
                    // failure path as a failed initialization.
                    if (customNode == null)
                    {
                        throw new Exception("The specified node doesn't exist in the plugin.");
                    }

                    // The saved description is given to the plugin before its sockets are
                    // initialized.
                    customNode.Description = XHelper.Read("NodeDescription", e, "");

                    InitializePluginNode(customNode);
                }
                catch (Exception ex)
                {
                    // A failed load marks the node, removes it from the plugin node list, clears
                    // the global all-loaded flag and logs the file, assembly and node id.
                    this.loadingHasFailed = true;
                    GlobalVariables.pluginsNodes.Remove(this);
                    ControlIO.Instance.allPluginNodesLoadedSuccessfully = false;
                    _receiver.WriteLoggerError(String.Format(Resources.Error_Loading_Plugin, ControlIO.Instance.requestedOpenFile, this.assemblyName, this.nodeID, ex.Message), ex);
                }
            }
        }
        #endregion
    }
}
