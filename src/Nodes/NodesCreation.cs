/*
 * Builds each kind of diagram node the editor offers and places it in the GoXam diagram taken from
 * the ControlIO window. Each Create method follows one sequence: open a diagram transaction,
 * construct the node data (from a clone when one is passed), set its location, add it to the
 * model, commit, optionally register the data in a global list, and return the visual Node that
 * GoXam made for that data. Memory-map nodes go to GlobalVariables.memoryMapNodes, Clock and
 * CycleTime to the sources list, and plugin nodes to the plugins list. The other kinds are only
 * added to the diagram.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ControlIO.Plugins;
using ControlIO.Engine;

using RG.ControlIO.Nodes.MemMap.InternalMemories;
using RG.ControlIO.Nodes.MemMap.Inputs;
using RG.ControlIO.Nodes.MemMap.Outputs;
using RG.ControlIO.Nodes.Plugins;
using RG.ControlIO.Nodes.Sources;
using RG.ControlIO.Nodes.Utilities;
using RG.ControlIO.Global;

namespace RG.ControlIO.Nodes
{
    /// <summary>
    /// Keeps no node state of its own, only references to the window, its diagram and two lists, so
    /// the nodes it creates live in the diagram model and in those lists.
    /// </summary>
    public class NodesCreation
    {
        // Defines a member variable, which will receive the calling window (ControlIO)
        ControlIO _receiver = null;
        /// <summary>
        /// Read once from the receiver in the constructor, and every Create method adds to this
        /// diagram, so a diagram the window assigns later is not seen here.
        /// </summary>
        Northwoods.GoXam.Diagram myDiagram;
        /// <summary>
        /// Refers to whatever GlobalVariables.sourcesNodes held when this object was constructed;
        /// only CreateClock and CreateCycleTime append to it.
        /// </summary>
        public List<BaseNodeData> listSourcesNodes;
        /// <summary>
        /// Refers to whatever GlobalVariables.pluginsNodes held when this object was constructed;
        /// both plugin Create methods append to it.
        /// </summary>
        public List<BaseNodeData> listPluginsNodes;

        /// <summary>
        /// Creates a new Nodes block, passing as a parameter the receiving data (ControlIO)
        /// </summary>
        /// <param name="ControlIoInstance">The return data (ControlIO)</param>
        public NodesCreation(ControlIO ControlIoInstance)
        {
            _receiver = ControlIoInstance;
            // The receiver must already have its diagram set when this runs, because the field is
            // never refreshed and a null here makes every later Create call fail.
            myDiagram = _receiver.myDiagram;
            this.listSourcesNodes = GlobalVariables.sourcesNodes;
            this.listPluginsNodes = GlobalVariables.pluginsNodes;
        }

        #region MemoryMap Creation
        /// <summary>
        /// Creates an input-bit memory-map node at location. With no clone, or a clone whose Memory
        /// has an empty name, the node takes memMapAddress (default -1) and, when not null,
        /// nodeDescription. Otherwise its address is the one it already has after construction.
        /// Example: CreateInputBit(p) gives address -1, and CreateInputBit(p, null, 12, "Start")
        /// gives address 12 with description Start.
        /// </summary>
        public Northwoods.GoXam.Node CreateInputBit(Point location, InputBit clone = null, int memMapAddress = -1, string nodeDescription = null)
        {
            // The same name is passed to CommitTransaction below, so construction and AddNode are
            // grouped as one diagram change.
            myDiagram.StartTransaction("Create InputBit");

            InputBit newNode = new InputBit(_receiver, clone);
            newNode.Location = location;
            // The || short-circuits, so clone.Memory is read only when a clone exists. A clone
            // whose memory name is null or empty is handled like no clone for address and
            // description.
            if (clone == null || string.IsNullOrEmpty(clone.Memory.Name))
            {
                newNode.Address = memMapAddress;
                if (nodeDescription != null)
                    newNode.NodeDescription = nodeDescription;
            }
            else
            { 
                newNode.Address = newNode.Address;
            }
            // Adding the data to the model is what makes the diagram build a visual part for it.
            // That part is looked up by the return statement.
            myDiagram.Model.AddNode(newNode);
            myDiagram.CommitTransaction("Create InputBit");

            // Registration comes after the commit, as in every memory-map method here, so the
            // global list gets every node made through these methods, cloned ones included.
            GlobalVariables.memoryMapNodes.Add(newNode);

            // Returns the visual part that the PartManager holds for newNode in this model, not
            // the data object itself.
            return myDiagram.PartManager.FindNodeForData(newNode, myDiagram.Model);
        }
        /// <summary>
        /// Same steps as CreateInputBit, for an integer input. Arguments set the address and
        /// description only when there is no clone with a named memory.
        /// </summary>
        public Northwoods.GoXam.Node CreateInputInt(Point location, InputInt clone = null, int memMapAddress = -1, string nodeDescription = null)
        {
            myDiagram.StartTransaction("Create InputInt");

            InputInt newNode = new InputInt(_receiver, clone);
            newNode.Location = location;
            if (clone == null || string.IsNullOrEmpty(clone.Memory.Name))
            {
                newNode.Address = memMapAddress;
                if (nodeDescription != null)
                    newNode.NodeDescription = nodeDescription;
            }
            else
            {
                newNode.Address = newNode.Address;
            }
            myDiagram.Model.AddNode(newNode);
            myDiagram.CommitTransaction("Create InputInt");

            GlobalVariables.memoryMapNodes.Add(newNode);

            return myDiagram.PartManager.FindNodeForData(newNode, myDiagram.Model);
        }
        /// <summary>
        /// Same steps as CreateInputBit, for a floating-point input node, and it is registered in
        /// the memory-map list after the commit.
        /// </summary>
        public Northwoods.GoXam.Node CreateInputFloat(Point location, InputFloat clone = null, int memMapAddress = -1, string nodeDescription = null)
        {
            myDiagram.StartTransaction("Create InputFloat");

            InputFloat newNode = new InputFloat(_receiver, clone);
            newNode.Location = location;
            if (clone == null || string.IsNullOrEmpty(clone.Memory.Name))
            {
                newNode.Address = memMapAddress;
                if (nodeDescription != null)
                    newNode.NodeDescription = nodeDescription;
            }
            else
            {
                newNode.Address = newNode.Address;
            }
            myDiagram.Model.AddNode(newNode);
            myDiagram.CommitTransaction("Create InputFloat");

            GlobalVariables.memoryMapNodes.Add(newNode);

            return myDiagram.PartManager.FindNodeForData(newNode, myDiagram.Model);
        }
        /// <summary>
        /// Same steps as CreateInputBit, for a bit output. The default address -1 applies whenever
        /// memMapAddress is omitted and no named clone memory exists.
        /// </summary>
        public Northwoods.GoXam.Node CreateOutputBit(Point location, OutputBit clone = null, int memMapAddress = -1, string nodeDescription = null)
        {
            myDiagram.StartTransaction("Create OutputBit");

            OutputBit newNode = new OutputBit(_receiver, clone);
            newNode.Location = location;
            if (clone == null || string.IsNullOrEmpty(clone.Memory.Name))
            {
                newNode.Address = memMapAddress;
                if ( nodeDescription != null )
                    newNode.NodeDescription = nodeDescription;
            }
            else
                newNode.Address = newNode.Address;
            myDiagram.Model.AddNode(newNode);
            myDiagram.CommitTransaction("Create OutputBit");
            


            GlobalVariables.memoryMapNodes.Add(newNode);
            
            return myDiagram.PartManager.FindNodeForData(newNode, myDiagram.Model);
        }
        /// <summary>
        /// Same steps as CreateInputBit, for an integer output node, and it is registered in the
        /// memory-map list after the commit.
        /// </summary>
        public Northwoods.GoXam.Node CreateOutputInt(Point location, OutputInt clone = null, int memMapAddress = -1, string nodeDescription = null)
        {
            myDiagram.StartTransaction("Create OutputInt");

            OutputInt newNode = new OutputInt(_receiver, clone);
            newNode.Location = location;
            if (clone == null || string.IsNullOrEmpty(clone.Memory.Name))
            {
                newNode.Address = memMapAddress;
                if (nodeDescription != null)
                    newNode.NodeDescription = nodeDescription;
            }
            else
                newNode.Address = newNode.Address;
            myDiagram.Model.AddNode(newNode);
            myDiagram.CommitTransaction("Create OutputInt");

            GlobalVariables.memoryMapNodes.Add(newNode);
            
            return myDiagram.PartManager.FindNodeForData(newNode, myDiagram.Model);
        }
        /// <summary>
        /// Same steps as CreateInputBit, for a floating-point output node, and it is registered in
        /// the memory-map list after the commit.
        /// </summary>
        public Northwoods.GoXam.Node CreateOutputFloat(Point location, OutputFloat clone = null, int memMapAddress = -1, string nodeDescription = null)
        {
            myDiagram.StartTransaction("Create OutputFloat");

            OutputFloat newNode = new OutputFloat(_receiver, clone);
            newNode.Location = location;
            if (clone == null || string.IsNullOrEmpty(clone.Memory.Name))
            {
                newNode.Address = memMapAddress;
                if (nodeDescription != null)
                    newNode.NodeDescription = nodeDescription;
            }
            else
                newNode.Address = newNode.Address;
            myDiagram.Model.AddNode(newNode);
            myDiagram.CommitTransaction("Create OutputFloat");

            GlobalVariables.memoryMapNodes.Add(newNode);
            
            return myDiagram.PartManager.FindNodeForData(newNode, myDiagram.Model);

        }
        /// <summary>
        /// Same steps as CreateInputBit, for a bit internal memory that belongs to neither inputs
        /// nor outputs.
        /// </summary>
        public Northwoods.GoXam.Node CreateInternalMemoryBit(Point location, InternalMemoryBit clone = null, int memMapAddress = -1, string nodeDescription = null)
        {
            myDiagram.StartTransaction("Create InternalMemoryBit");

            InternalMemoryBit newNode = new InternalMemoryBit(_receiver, clone);
            newNode.Location = location;
            if (clone == null || string.IsNullOrEmpty(clone.Memory.Name))
            {
                newNode.Address = memMapAddress;
                if (nodeDescription != null)
                    newNode.NodeDescription = nodeDescription;
            }
            else
                newNode.Address = newNode.Address;
            myDiagram.Model.AddNode(newNode);
            myDiagram.CommitTransaction("Create InternalMemoryBit");

            GlobalVariables.memoryMapNodes.Add(newNode);
            
            return myDiagram.PartManager.FindNodeForData(newNode, myDiagram.Model);
        }
        /// <summary>
        /// Same steps as CreateInputBit, for an integer internal memory node, and it is registered
        /// in the memory-map list after the commit.
        /// </summary>
        public Northwoods.GoXam.Node CreateInternalMemoryInt(Point location, InternalMemoryInt clone = null, int memMapAddress = -1, string nodeDescription = null)
        {
            myDiagram.StartTransaction("Create InternalMemoryInt");

            InternalMemoryInt newNode = new InternalMemoryInt(_receiver, clone);
            newNode.Location = location;
            if (clone == null || string.IsNullOrEmpty(clone.Memory.Name))
            {
                newNode.Address = memMapAddress;
                if (nodeDescription != null)
                    newNode.NodeDescription = nodeDescription;
            }
            else
                newNode.Address = newNode.Address;
            myDiagram.Model.AddNode(newNode);
            myDiagram.CommitTransaction("Create InternalMemoryInt");

            GlobalVariables.memoryMapNodes.Add(newNode);
            
            return myDiagram.PartManager.FindNodeForData(newNode, myDiagram.Model);
        }
        /// <summary>
        /// Same steps as CreateInputBit, for a floating-point internal memory node, and it is
        /// registered in the memory-map list after the commit.
        /// </summary>
        public Northwoods.GoXam.Node CreateInternalMemoryFloat(Point location, InternalMemoryFloat clone = null, int memMapAddress = -1, string nodeDescription = null)
        {
            myDiagram.StartTransaction("Create InternalMemoryFloat");

            InternalMemoryFloat newNode = new InternalMemoryFloat(_receiver, clone);
            newNode.Location = location;
            if (clone == null || string.IsNullOrEmpty(clone.Memory.Name))
            {
                newNode.Address = memMapAddress;
                if (nodeDescription != null)
                    newNode.NodeDescription = nodeDescription;
            }
            else
                newNode.Address = newNode.Address;
            myDiagram.Model.AddNode(newNode);
            myDiagram.CommitTransaction("Create InternalMemoryFloat");

            GlobalVariables.memoryMapNodes.Add(newNode);
            
            return myDiagram.PartManager.FindNodeForData(newNode, myDiagram.Model);
        }
        /// <summary>
        /// Same steps as the other memory-map methods, for a date-time internal memory. A non-null
        /// nodeDescription is applied again after registration, so here it is also set when a clone
        /// with a named memory is given.
        /// </summary>
        public Northwoods.GoXam.Node CreateInternalMemoryDateTime(Point location, InternalMemoryDateTime clone = null, int memMapAddress = -1, string nodeDescription = null)
        {
            myDiagram.StartTransaction("Create InternalMemoryDateTime");

            InternalMemoryDateTime newNode = new InternalMemoryDateTime(_receiver, clone);
            newNode.Location = location;
            if (clone == null || string.IsNullOrEmpty(clone.Memory.Name))
            {
                newNode.Address = memMapAddress;
                if (nodeDescription != null)
                    newNode.NodeDescription = nodeDescription;
            }
            else
                newNode.Address = newNode.Address;
            myDiagram.Model.AddNode(newNode);
            myDiagram.CommitTransaction("Create InternalMemoryDateTime");

            GlobalVariables.memoryMapNodes.Add(newNode);
            if (nodeDescription != null)
                newNode.NodeDescription = nodeDescription;
            return myDiagram.PartManager.FindNodeForData(newNode, myDiagram.Model);
        }
        /// <summary>
        /// Same as CreateInternalMemoryDateTime, for a time-span internal memory. It also reapplies
        /// a non-null nodeDescription after registration, on the clone path too.
        /// </summary>
        public Northwoods.GoXam.Node CreateInternalMemoryTimeSpan(Point location, InternalMemoryTimeSpan clone = null, int memMapAddress = -1, string nodeDescription = null)
        {
            myDiagram.StartTransaction("Create InternalMemoryTimeSpan");

            InternalMemoryTimeSpan newNode = new InternalMemoryTimeSpan(_receiver, clone);
            newNode.Location = location;
            if (clone == null || string.IsNullOrEmpty(clone.Memory.Name))
            {
                newNode.Address = memMapAddress;
                if (nodeDescription != null)
                    newNode.NodeDescription = nodeDescription;
            }
            else
                newNode.Address = newNode.Address;
            myDiagram.Model.AddNode(newNode);
            myDiagram.CommitTransaction("Create InternalMemoryTimeSpan");

            GlobalVariables.memoryMapNodes.Add(newNode);
            if (nodeDescription != null)
                newNode.NodeDescription = nodeDescription;
            return myDiagram.PartManager.FindNodeForData(newNode, myDiagram.Model);
        }
        #endregion

        #region Sources Creation
        /// <summary>
        /// Creates a boolean source built from clone when one is given. Unlike the memory-map
        /// nodes, it joins no global list here.
        /// </summary>
        public Northwoods.GoXam.Node CreateBooleanSource(Point location, BooleanSource clone = null)
        {
            myDiagram.StartTransaction("Create BooleanSourceBlock");
            BooleanSource newNode = new BooleanSource(_receiver, clone);
            newNode.Location = location;
            myDiagram.Model.AddNode(newNode);
            myDiagram.CommitTransaction("Create BooleanSourceBlock");

            return myDiagram.PartManager.FindNodeForData(newNode, myDiagram.Model);
        }
        /// <summary>
        /// Creates a numerical source built from clone when one is given. It is added to the
        /// diagram only and joins no global list here.
        /// </summary>
        public Northwoods.GoXam.Node CreateNumericalSource(Point location, NumericalSource clone = null)
        {
            myDiagram.StartTransaction("Create NumericalSourceBlock");
            NumericalSource newNode = new NumericalSource(_receiver, clone);
            newNode.Location = location;
            myDiagram.Model.AddNode(newNode);
            myDiagram.CommitTransaction("Create NumericalSourceBlock");

            return myDiagram.PartManager.FindNodeForData(newNode, myDiagram.Model);
        }
        /// <summary>
        /// Creates a date-time source built from clone when one is given. It is added to the
        /// diagram only and joins no global list here.
        /// </summary>
        public Northwoods.GoXam.Node CreateDatetimeSource(Point location, DatetimeSource clone = null)
        {
            myDiagram.StartTransaction("Create DatetimeSourceBlock");
            DatetimeSource newNode = new DatetimeSource(_receiver, clone);
            newNode.Location = location;
            myDiagram.Model.AddNode(newNode);
            myDiagram.CommitTransaction("Create DatetimeSourceBlock");

            return myDiagram.PartManager.FindNodeForData(newNode, myDiagram.Model);
        }
        /// <summary>
        /// Creates a Clock source. It takes no clone, so a copied clock starts from a fresh
        /// instance.
        /// </summary>
        public Northwoods.GoXam.Node CreateClock(Point location)
        {
            myDiagram.StartTransaction("Create Clock");
            Clock newNode = new Clock(_receiver);
            newNode.Location = location;
            myDiagram.Model.AddNode(newNode);
            myDiagram.CommitTransaction("Create Clock");

            // Clock and CycleTime are the only nodes this class appends to listSourcesNodes. The
            // other sources above are not added to it.
            this.listSourcesNodes.Add(newNode);

            return myDiagram.PartManager.FindNodeForData(newNode, myDiagram.Model);
        }
        /// <summary>
        /// Creates a CycleTime source. It takes no clone, and its constructor seeds its average
        /// from the window's configured cycle time.
        /// </summary>
        public Northwoods.GoXam.Node CreateCycleTime(Point location)
        {
            myDiagram.StartTransaction("Create CycleTime");
            CycleTime newNode = new CycleTime(_receiver);
            newNode.Location = location;
            myDiagram.Model.AddNode(newNode);
            myDiagram.CommitTransaction("Create CycleTime");

            this.listSourcesNodes.Add(newNode);

            return myDiagram.PartManager.FindNodeForData(newNode, myDiagram.Model);
        }
        #endregion

        #region Utilities Creation
        /// <summary>
        /// Creates a note node, copying its text, font and box size from clone when one is given.
        /// The node joins no global list.
        /// </summary>
        public Northwoods.GoXam.Node CreateNotesNode(Point location, NotesNode clone = null)
        {
            myDiagram.StartTransaction("Create NotesNodeBlock");
            NotesNode newNode = new NotesNode(_receiver, clone);
            newNode.Location = location;
            myDiagram.Model.AddNode(newNode);
            myDiagram.CommitTransaction("Create NotesNodeBlock");

            return myDiagram.PartManager.FindNodeForData(newNode, myDiagram.Model);
        }
        /// <summary>
        /// Creates a ResetDiagramNode at location with its single bit input and adds it to the
        /// diagram. The node is built from the receiver alone and joins no global list.
        /// </summary>
        public Northwoods.GoXam.Node CreateResetDiagramNode(Point location, ResetDiagramNode clone = null, int memMapAddress = -1, string nodeDescription = null)
        {
            myDiagram.StartTransaction("Create ResetDiagramNode");
            ResetDiagramNode newNode = new ResetDiagramNode(_receiver);
            newNode.Location = location;
            myDiagram.Model.AddNode(newNode);
            myDiagram.CommitTransaction("Create ResetDiagramNode");

            return myDiagram.PartManager.FindNodeForData(newNode, myDiagram.Model);
        }
        #endregion

        #region Plugins Creation
        /// <summary>
        /// Builds an InternalCustomNode from the receiver, the plugin and the clone, adds it to the
        /// diagram and appends it to listPluginsNodes.
        /// </summary>
        public Northwoods.GoXam.Node CreatePluginNode(Point location, CustomNode plugin = null, InternalCustomNode clone = null, string nodeTitle = "Unnamed Plugin")
        {
            myDiagram.StartTransaction("Create PluginNodeBlock");

            InternalCustomNode newNode = new InternalCustomNode(_receiver, plugin, clone);
            newNode.Location = location;
            myDiagram.Model.AddNode(newNode);
            myDiagram.CommitTransaction("Create PluginNodeBlock");

            this.listPluginsNodes.Add(newNode);

            return myDiagram.PartManager.FindNodeForData(newNode, myDiagram.Model);
        }
        /// <summary>
        /// Same steps as CreatePluginNode, but for the asynchronous plugin types, wrapped in an
        /// InternalCustomNodeAsync.
        /// </summary>
        public Northwoods.GoXam.Node CreatePluginNodeAsync(Point location, CustomNodeAsync plugin = null, InternalCustomNodeAsync clone = null, string nodeTitle = "Unnamed Plugin")
        {
            myDiagram.StartTransaction("Create PluginAsyncNodeBlock");

            InternalCustomNodeAsync newNode = new InternalCustomNodeAsync(_receiver, plugin, clone);
            newNode.Location = location;

            myDiagram.Model.AddNode(newNode);
            myDiagram.CommitTransaction("Create PluginAsyncNodeBlock");

            this.listPluginsNodes.Add(newNode);
            
            return myDiagram.PartManager.FindNodeForData(newNode, myDiagram.Model);
        }
        #endregion

    }
}
