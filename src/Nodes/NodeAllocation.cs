/*
 * Turns the NodeType attribute of a saved XML element into a new node or link object of the
 * matching class, and adds many of the nodes to shared lists in GlobalVariables as soon as they
 * are built. AllocateBaseNodeDataDefault tries the memory-map, source, utility and plugin helpers
 * in turn. AllocateBaseNodeData_VBeta120 does the same but swaps the plugin step for a legacy
 * conversion that rewrites assembly and node IDs, then falls back to old function-block names. An
 * unknown or unloadable type is reported by returning null, so callers must check. Registration
 * happens inside the helpers, so a successful call changes global state even if the caller drops
 * the result.
 */
using RG.ControlIO.Global;
using RG.ControlIO.Nodes.MemMap.Inputs;
using RG.ControlIO.Nodes.MemMap.InternalMemories;
using RG.ControlIO.Nodes.MemMap.Outputs;
using RG.ControlIO.Nodes.Plugins;
using RG.ControlIO.Nodes.Sources;
using RG.ControlIO.Nodes.Utilities;
using System;
using System.Linq;
using System.Xml.Linq;
using System.Reflection;
using RG.ControlIO.Properties;
using Northwoods.GoXam.Model;


namespace RG.ControlIO.Nodes
{
    #region Node Allocation

    /// <summary>
    /// Class Responsible for allocating Child Classes of BaseNodeData based on ID
    /// </summary>
    internal class NodeAllocation
    {
        /// <summary>
        /// Set once by the constructor. It is passed into every node constructor here, and its
        /// WriteLoggerInfo reports entries that cannot be loaded.
        /// </summary>
        private ControlIO _receiver;

        /// <summary>
        /// The instance is stored without checks, so a null here would reach every node this class
        /// builds.
        /// </summary>
        public NodeAllocation(ControlIO connectInstance)
        {
            _receiver = connectInstance;
        }

        /// <summary>
        /// Matches memory-map type names exactly and case-sensitively, builds the node with a null
        /// second argument, and adds it to GlobalVariables.memoryMapNodes before returning. A match
        /// therefore both creates and registers, while a miss such as "inputbit" reaches the
        /// default case, returns null and adds nothing.
        /// </summary>
        private BaseNodeData AllocateMemMapNode(string id)
        {
            switch (id)
            {
                case "InputBit":
                    var InputBit = new InputBit(_receiver, null);
                    GlobalVariables.memoryMapNodes.Add(InputBit);
                    return InputBit;

                case "InputInt":
                    var InputInt = new InputInt(_receiver, null);
                    GlobalVariables.memoryMapNodes.Add(InputInt);
                    return InputInt;

                case "InputFloat":
                    var InputFloat = new InputFloat(_receiver, null);
                    GlobalVariables.memoryMapNodes.Add(InputFloat);
                    return InputFloat;

                case "OutputBit":
                    var OutputBit = new OutputBit(_receiver, null);
                    GlobalVariables.memoryMapNodes.Add(OutputBit);
                    return OutputBit;

                case "OutputInt":
                    var OutputInt = new OutputInt(_receiver, null);
                    GlobalVariables.memoryMapNodes.Add(OutputInt);
                    return OutputInt;

                case "OutputFloat":
                    var OutputFloat = new OutputFloat(_receiver, null);
                    GlobalVariables.memoryMapNodes.Add(OutputFloat);
                    return OutputFloat;

                case "InternalMemoryBit":
                    var internalMemoryBit = new InternalMemoryBit(_receiver, null);
                    GlobalVariables.memoryMapNodes.Add(internalMemoryBit);
                    return internalMemoryBit;

                case "InternalMemoryInt":
                    var internalMemoryInt = new InternalMemoryInt(_receiver, null);
                    GlobalVariables.memoryMapNodes.Add(internalMemoryInt);
                    return internalMemoryInt;

                case "InternalMemoryFloat":
                    var internalMemoryFloat = new InternalMemoryFloat(_receiver, null);
                    GlobalVariables.memoryMapNodes.Add(internalMemoryFloat);
                    return internalMemoryFloat;

                case "InternalMemoryDateTime":
                    var internalMemoryDateTime = new InternalMemoryDateTime(_receiver, null);
                    GlobalVariables.memoryMapNodes.Add(internalMemoryDateTime);
                    return internalMemoryDateTime;

                case "InternalMemoryTimeSpan":
                    var internalMemoryTimeSpan = new InternalMemoryTimeSpan(_receiver, null);
                    GlobalVariables.memoryMapNodes.Add(internalMemoryTimeSpan);
                    return internalMemoryTimeSpan;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Only Clock and CycleTime are added to GlobalVariables.sourcesNodes. The Boolean,
        /// numerical and datetime sources are returned without being put in any list. An unknown id
        /// returns null.
        /// </summary>
        private BaseNodeData AllocateSourceNode(string id)
        {
            switch (id)
            {
                case "BooleanSource":
                    return new BooleanSource(_receiver);

                case "NumericalSource":
                    return new NumericalSource(_receiver);

                case "DatetimeSource":
                    return new DatetimeSource(_receiver);

                case "Clock":
                    var Clock = new Clock(_receiver);
                    GlobalVariables.sourcesNodes.Add(Clock);
                    return Clock;

                case "CycleTime":
                    var CycleTime = new CycleTime(_receiver);
                    GlobalVariables.sourcesNodes.Add(CycleTime);
                    return CycleTime;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Utility nodes are created but placed in no global list.
        /// </summary>
        private BaseNodeData AllocateUtilNode(string id)
        {
            switch (id)
            {
                case "NotesNode":
                    return new NotesNode(_receiver);

                case "ResetDiagramNode":
                    return new ResetDiagramNode(_receiver);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Both plugin nodes get two null arguments and no assembly name or node ID from this
        /// method. They are still added to pluginsNodes straight away.
        /// </summary>
        private BaseNodeData AllocatePluginNode(string id)
        {
            switch (id)
            {
                case "InternalCustomNode":
                    var internalCustomNode = new InternalCustomNode(_receiver, null, null);
                    GlobalVariables.pluginsNodes.Add(internalCustomNode);
                    return internalCustomNode;

                case "InternalCustomNodeAsync":
                    var customNodeAsync = new InternalCustomNodeAsync(_receiver, null, null);
                    GlobalVariables.pluginsNodes.Add(customNodeAsync);
                    return customNodeAsync;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Raw instantiation of Node based on given node type
        /// </summary>
        /// <param name="xe"></param>
        public BaseNodeData AllocateBaseNodeDataDefault(XElement xe)
        {
            BaseNodeData node = null;
            // Attribute returns null when NodeType is absent, so reading Value throws
            // NullReferenceException. Only a type that is present but unrecognised yields a null
            // result.
            String nodeType = xe.Attribute("NodeType").Value;

            // The first helper that returns a node wins. Because each helper registers only on a
            // match, the misses before it leave the global lists untouched. If no helper knows the
            // type, for example "LinkData", the method returns null.
            node = AllocateMemMapNode(nodeType);
            if (node != null)
                return node;

            node = AllocateSourceNode(nodeType);
            if (node != null)
                return node;

            node = AllocateUtilNode(nodeType);
            if (node != null)
                return node;

            node = AllocatePluginNode(nodeType);
            return node;
        }

        /// <summary>
        /// Rewrites legacy AssemblyName and NodeID pairs into the current naming and stores them on
        /// the node. The node is passed by ref because some branches replace it or set it to null,
        /// and the caller must see that.
        /// </summary>
        private void FixPluginNodes(XElement xe, ref BaseNodeData node)
        {
            // Both values are uppercased before comparing, so "Hardware" and "HARDWARE" are
            // treated alike. The NodeID segments carried into the new IDs stay uppercase as well.
            var assemblyName = XHelper.Read("AssemblyName", xe, "").ToUpper();
            var nodeID = XHelper.Read("NodeID", xe, "").ToUpper();

            // The replacement assembly names are mixed case, so none of them matches a later
            // uppercase test. At most one of these blocks acts on an entry.
            if (assemblyName == "KEYBINDINGS")
            {
                assemblyName = "Key Bindings";
                // The whole uppercased NodeID is kept, not just its last segment. "a.b" becomes
                // "ControlIO.Plugins.A.B".
                nodeID = "ControlIO.Plugins." + nodeID;
            }

            // The assembly name is left as "FUNCTION BLOCKS" and only the last dot-separated
            // segment is kept. Trace: "x.toff" becomes "X.TOFF", then "TOFF", then "TOF", then
            // "ControlIO.Plugins.FunctionBlocks.TOF".
            if (assemblyName == "FUNCTION BLOCKS")
            {
                string fbName = nodeID.Split('.').Last();
                if (fbName == "TOFF") fbName = "TOF";
                nodeID = "ControlIO.Plugins.FunctionBlocks." + fbName;
            }

            if (assemblyName == "DATAANALYSIS")
            {
                assemblyName = "Live Graph";
                // Only the last segment survives: "a.b.chart" becomes
                // "ControlIO.Plugins.LiveGraph.CHART".
                nodeID = "ControlIO.Plugins.LiveGraph." + nodeID.Split('.').Last();
            }

            if (assemblyName == "HARDWARE")
            {
                assemblyName = "Advantech";
                nodeID = "ControlIO.Plugins.Advantech." + nodeID.Split('.').Last();
            }

            // Setting the node to null makes the caller return null. It also skips the write-back
            // at the end, since neither type test matches null.
            if (assemblyName == "MHJ-SOFTWARE")
            {
                _receiver.WriteLoggerInfo("Failed to load MHJ-Software node: Not compatible with save files from previous versions.");
                node = null;
            }

            if (assemblyName == "OPC")
            {
                assemblyName = "OPC Client";
                string nodeName = nodeID.Split('.').Last();

                // nodeName is already uppercase. Any segment not listed below keeps that form, so
                // "FOO" becomes "ControlIO.Plugins.OPC.FOO".
                switch (nodeName.ToUpper())
                {
                    // The node is replaced with a fresh async node even when the entry was a
                    // synchronous InternalCustomNode. The caller therefore gets back a different
                    // instance from the one it built.
                    case "CLIENTDA":
                        nodeName = "DAClient";
                        node = new InternalCustomNodeAsync(_receiver, null, null);
                        break;
                    case "CLIENTUA":
                        // The node is set to null, so the nodeID computed below is never stored
                        // anywhere.
                        _receiver.WriteLoggerInfo("Failed to load OPC UA Client node: No longer supported.");
                        node = null;
                        break;
                    case "INPUTBITOPC":
                        // Example: "INPUTBITOPC" becomes "ControlIO.Plugins.OPC.InputBit".
                        nodeName = "InputBit";
                        break;
                    case "INPUTNUMERICALOPC":
                        nodeName = "InputNumerical";
                        break;
                    case "INPUTSTRINGOPC":
                        nodeName = "InputString";
                        break;
                    case "INPUTDATETIMEOPC":
                        nodeName = "InputDateTime";
                        break;
                    case "OUTPUTBITOPC":
                        nodeName = "OutputBit";
                        break;
                    case "OUTPUTNUMERICALOPC":
                        nodeName = "OutputNumerical";
                        break;
                    case "OUTPUTSTRINGOPC":
                        nodeName = "OutputString";
                        break;
                    case "OUTPUTDATETIMEOPC":
                        nodeName = "OutputDateTime";
                        break;
                }
                nodeID = "ControlIO.Plugins.OPC." + nodeName;
            }

            // The converted names are written only to whichever node the variable holds now. A
            // null node, or one of another type, receives nothing.
            if (node as InternalCustomNode != null)
            {
                var internalCustomNode = node as InternalCustomNode;
                internalCustomNode.nodeID = nodeID;
                internalCustomNode.assemblyName = assemblyName;
            }
            if (node as InternalCustomNodeAsync != null)
            {
                var internalCustomNodeAsync = node as InternalCustomNodeAsync;
                internalCustomNodeAsync.nodeID = nodeID;
                internalCustomNodeAsync.assemblyName = assemblyName;
            }
        }

        /// <summary>
        /// Handles plugin entries from older files. Unlike AllocatePluginNode, it runs the legacy
        /// name conversion before registering the node. Whatever FixPluginNodes leaves in the
        /// variable, whether a replacement or null, is what gets returned; only a node is added.
        /// </summary>
        private BaseNodeData AllocateOldPluginNode(string id, XElement xe)
        {
            switch (id)
            {
                case "InternalCustomNode":
                    // The node must exist before FixPluginNodes runs so the converted names have
                    // somewhere to go. The call may swap this instance for an async one or clear
                    // it to null.
                    BaseNodeData internalCustomNode = new InternalCustomNode(_receiver, null, null);
                    FixPluginNodes(xe, ref internalCustomNode);

                    // Registration waits until after conversion, so a node dropped by
                    // FixPluginNodes, such as an OPC UA client, never enters pluginsNodes.
                    if (internalCustomNode != null) GlobalVariables.pluginsNodes.Add(internalCustomNode);
                    return internalCustomNode;

                case "InternalCustomNodeAsync":
                    BaseNodeData internalCustomNodeAsync = new InternalCustomNodeAsync(_receiver, null, null);
                    FixPluginNodes(xe, ref internalCustomNodeAsync);

                    if (internalCustomNodeAsync != null) GlobalVariables.pluginsNodes.Add(internalCustomNodeAsync);
                    return internalCustomNodeAsync;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Converts function-block type names from older files into InternalCustomNode instances
        /// with assembly "Function Blocks" and a full plugin node ID, and registers each one in
        /// pluginsNodes. Only the two spellings listed per block match. Any other casing, such as
        /// "aNd2", reaches the default case and returns null.
        /// </summary>
        private BaseNodeData AllocateOldFunctionBlockNode(string id)
        {
            switch (id)
            {
                case "AND2":
                case "And2":
                    var bAnd2 = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.And2");
                    GlobalVariables.pluginsNodes.Add(bAnd2);
                    return bAnd2;

                case "And3":
                case "AND3":
                    var bAnd3 = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.And3");
                    GlobalVariables.pluginsNodes.Add(bAnd3);
                    return bAnd3;

                case "OR2":
                case "Or2":
                    var bOr2 = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.Or2");
                    GlobalVariables.pluginsNodes.Add(bOr2);
                    return bOr2;

                case "OR3":
                case "Or3":
                    var bOr3 = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.Or3");
                    GlobalVariables.pluginsNodes.Add(bOr3);
                    return bOr3;

                case "XOR2":
                case "Xor2":
                    var bXor2 = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.Xor2");
                    GlobalVariables.pluginsNodes.Add(bXor2);
                    return bXor2;

                case "XOR3":
                case "Xor3":
                    var bXor3 = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.Xor3");
                    GlobalVariables.pluginsNodes.Add(bXor3);
                    return bXor3;

                case "NOT":
                case "Not":
                    var bNot = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.Not");
                    GlobalVariables.pluginsNodes.Add(bNot);
                    return bNot;

                // Several names change on the way: RotateLeft becomes Rol, ShiftLeft becomes Shl,
                // Eq becomes Equal and Le becomes LessOrEqual.
                case "RotateLeft":
                case "ROTATELEFT":
                    var bRol = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.Rol");
                    GlobalVariables.pluginsNodes.Add(bRol);
                    return bRol;

                case "RotateRight":
                case "ROTATERIGHT":
                    var bRor = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.Ror");
                    GlobalVariables.pluginsNodes.Add(bRor);
                    return bRor;

                case "ShiftLeft":
                case "SHIFTLEFT":
                    var bShl = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.Shl");
                    GlobalVariables.pluginsNodes.Add(bShl);
                    return bShl;

                case "ShiftRight":
                case "SHIFTRIGHT":
                    var bShr = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.Shr");
                    GlobalVariables.pluginsNodes.Add(bShr);
                    return bShr;

                case "Rs":
                case "RS":
                    var bRs = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.Rs");
                    GlobalVariables.pluginsNodes.Add(bRs);
                    return bRs;

                case "Sr":
                case "SR":
                    var bSr = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.Sr");
                    GlobalVariables.pluginsNodes.Add(bSr);
                    return bSr;

                case "Add2":
                case "ADD2":
                    var bAdd2 = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.Add2");
                    GlobalVariables.pluginsNodes.Add(bAdd2);
                    return bAdd2;

                case "Add3":
                case "ADD3":
                    var bAdd3 = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.Add3");
                    GlobalVariables.pluginsNodes.Add(bAdd3);
                    return bAdd3;

                case "Sub":
                case "SUB":
                    var bSub = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.Sub");
                    GlobalVariables.pluginsNodes.Add(bSub);
                    return bSub;

                case "Mul":
                case "MUL":
                    var bMul = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.Mul");
                    GlobalVariables.pluginsNodes.Add(bMul);
                    return bMul;

                case "Div":
                case "DIV":
                    var bDiv = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.Div");
                    GlobalVariables.pluginsNodes.Add(bDiv);
                    return bDiv;

                case "Eq":
                case "EQ":
                    var bEQ = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.Equal");
                    GlobalVariables.pluginsNodes.Add(bEQ);
                    return bEQ;

                case "Ne":
                case "NE":
                    var bNE = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.NotEqual");
                    GlobalVariables.pluginsNodes.Add(bNE);
                    return bNE;

                case "Lt":
                case "LT":
                    var bLT = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.LessThan");
                    GlobalVariables.pluginsNodes.Add(bLT);
                    return bLT;

                case "Le":
                case "LE":
                    var bLE = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.LessOrEqual");
                    GlobalVariables.pluginsNodes.Add(bLE);
                    return bLE;

                case "Gt":
                case "GT":
                    var bGt = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.GreaterThan");
                    GlobalVariables.pluginsNodes.Add(bGt);
                    return bGt;

                case "Ge":
                case "GE":
                    var bGE = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.GreaterOrEqual");
                    GlobalVariables.pluginsNodes.Add(bGE);
                    return bGE;

                case "RTrig":
                case "RTRIG":
                    var bRTrig = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.RTrig");
                    GlobalVariables.pluginsNodes.Add(bRTrig);
                    return bRTrig;

                case "FTrig":
                case "FTRIG":
                    var bFTrig = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.FTrig");
                    GlobalVariables.pluginsNodes.Add(bFTrig);
                    return bFTrig;

                case "TOn":
                case "TON":
                    var bTOn = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.TOn");
                    GlobalVariables.pluginsNodes.Add(bTOn);
                    return bTOn;

                case "TOff":
                case "TOFF":
                    // Both TOff spellings map to the node ID ending "TOf".
                    var bTOf = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.TOf");
                    GlobalVariables.pluginsNodes.Add(bTOf);
                    return bTOf;

                case "Ctu":
                case "CTU":
                    var bCtu = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.Ctu");
                    GlobalVariables.pluginsNodes.Add(bCtu);
                    return bCtu;

                case "Ctd":
                case "CTD":
                    var bCtd = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.Ctd");
                    GlobalVariables.pluginsNodes.Add(bCtd);
                    return bCtd;

                case "CTUD":
                case "Ctud":
                    var bCtu_d = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.Ctud");
                    GlobalVariables.pluginsNodes.Add(bCtu_d);
                    return bCtu_d;

                case "ASSIGN":
                case "Assign":
                    var bAssign = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.Assign");
                    GlobalVariables.pluginsNodes.Add(bAssign);
                    return bAssign;

                case "CONVERTERAD":
                case "ConverterAD":
                    // The two converter names map to ByteToBit and BitToByte.
                    var bConverterAD = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.ByteToBit");
                    GlobalVariables.pluginsNodes.Add(bConverterAD);
                    return bConverterAD;

                case "CONVERTERDA":
                case "ConverterDA":
                    var bConverterDA = new InternalCustomNode(_receiver, null, null, "Function Blocks", "ControlIO.Plugins.FunctionBlocks.BitToByte");
                    GlobalVariables.pluginsNodes.Add(bConverterDA);
                    return bConverterDA;

                case "ADVANTECHUSB4704":
                case "AdvantechUSB4704":
                    // These Advantech entries are logged with a message from Resources and yield
                    // null. Nothing is built or registered, so loading that element produces no
                    // node.
                    _receiver.WriteLoggerInfo(Resources.Advantech4704_Old_Node_Incompatibility);
                    return null;

                case "ADVANTECHUSB4750":
                case "AdvantechUSB4750":
                    _receiver.WriteLoggerInfo(Resources.Advantech4750_Old_Node_Incompatibility);
                    return null;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Entry point for older files, using the same cascade as AllocateBaseNodeDataDefault with
        /// a legacy plugin step and a function-block fallback. Trace: an InternalCustomNode with
        /// AssemblyName "OPC" and a NodeID ending "ClientUA" makes AllocateOldPluginNode return
        /// null. AllocateOldFunctionBlockNode("InternalCustomNode") then hits its default case, so
        /// the method returns null.
        /// </summary>
        public BaseNodeData AllocateBaseNodeData_VBeta120(XElement xe)
        {
            BaseNodeData node = null;
            // As in the default path, a missing NodeType attribute throws here rather than
            // returning null.
            String nodeType = xe.Attribute("NodeType").Value;

            node = AllocateMemMapNode(nodeType);
            if (node != null)
                return node;

            node = AllocateSourceNode(nodeType);
            if (node != null)
                return node;

            node = AllocateUtilNode(nodeType);
            if (node != null)
                return node;

            node = AllocateOldPluginNode(nodeType, xe);
            if (node != null)
                return node;

            // This is the last resort, and its null passes straight back to the caller for unknown
            // types.
            node = AllocateOldFunctionBlockNode(nodeType);
            return node;
        }

        /// <summary>
        /// Only the exact value "LinkData" produces a new, empty BaseLinkData, which is added to no
        /// global list. Any other value returns null, and a missing attribute throws as in the node
        /// methods.
        /// </summary>
        public BaseLinkData AllocateBaseLinkData(XElement xe)
        {
            String nodeType = xe.Attribute("NodeType").Value;
            if (nodeType == "LinkData")
            {
                return new BaseLinkData();
            }

            return null;
        }
    }

    #endregion Node Allocation
}
