/*
 * Customises the diagram's tools and command handling. The linking and relinking tools load
 * temporary templates from resources and use each node's Tag as a port-visibility flag. They
 * accept a link only when both the library and Utils.isLinkValid agree. The dragging tool snaps
 * over the whole area and copies only while Ctrl and C are held. The command handler records
 * copied nodes with their incoming links so Paste can rebuild them around the mouse, and after
 * undo or redo it reconciles the global node and link lists with the model.
 */
using RG.ControlIO.Global;

using ControlIO.Engine;
using ControlIO.Plugins;

using Northwoods.GoXam;
using Northwoods.GoXam.Tool;

using RG.ControlIO.Commands;
using RG.ControlIO.Nodes;
using RG.ControlIO.Nodes.Plugins;
using RG.ControlIO.Types;
using RG.ControlIO.UserControls;
using RG.ControlIO.CommonClasses;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace RG.ControlIO {
    public partial class ControlIO {
        // Used to handle custom link drawing
        public class MyCustomLinkTool : LinkingTool {
            public override void DoActivate() {
                base.DoActivate();
            }

            public override void DoStart() {
                // Both templates are looked up by resource key every time a link drag starts.
                base.TemporaryLinkTemplate = FindResource("TemporaryLinkTemplate") as DataTemplate;
                base.TemporaryNodeTemplate = FindResource("TemporaryNodeTemplate") as DataTemplate;
                base.DoStart();
            }

            protected override bool StartTransaction(string tname) {
                // An empty transaction is opened and committed before the linking tool's own
                // transaction begins.
                Diagram.StartTransaction("SaveCurrentDiagram");
                Diagram.CommitTransaction("SaveCurrentDiagram");
                return base.StartTransaction(tname);
            }

            public override void DoStop() {
                base.DoStop();
                // Clears the Tag flag on every node once linking ends; this tool never sets the
                // flag to true itself.
                SetAllNodesPortsVisible(false);
            }

            private void SetAllNodesPortsVisible(bool visibility) {
                foreach(Node node in Diagram.Nodes) {
                    node.Tag = visibility;
                }
            }

            /// <summary>
            /// The &amp;&amp; short-circuits, so Utils.isLinkValid is consulted only when the
            /// library's own checks already accept the link.
            /// </summary>
            public override bool IsValidLink(Node fromNode, FrameworkElement fromPort, Node toNode, FrameworkElement toPort) {
                return base.IsValidLink(fromNode, fromPort, toNode, toPort) &&
                       Utils.isLinkValid(fromNode, fromPort, toNode, toPort);
            }
        }

        // Custom linking tool
        public class MyRelinkingTool : RelinkingTool {
            public override void DoActivate() {
                base.DoActivate();
            }

            public override void DoStart() {
                base.TemporaryLinkTemplate = FindResource("TemporaryLinkTemplate") as DataTemplate;
                base.TemporaryNodeTemplate = FindResource("TemporaryNodeTemplate") as DataTemplate;
                // Every node's Tag is set true before the base start; DoStop sets it false again.
                SetAllNodesPortsVisible(true);
                base.DoStart();
            }

            public override void DoStop() {
                base.DoStop();
                SetAllNodesPortsVisible(false);
            }

            private void SetAllNodesPortsVisible(bool visibility) {
                foreach(Node node in Diagram.Nodes) {
                    node.Tag = visibility;
                }
            }

            public override bool IsValidLink(Node fromNode, FrameworkElement fromPort, Node toNode, FrameworkElement toPort) {
                return base.IsValidLink(fromNode, fromPort, toNode, toPort) &&
                       Utils.isLinkValid(fromNode, fromPort, toNode, toPort);
            }
        }

        // Custom link tool
        private class MyDraggingTool : DraggingTool {
            public override void DoStart() {
                base.DoStart();
                // Applied after the base start has run.
                base.DragOverSnapArea = DragOverSnapArea.All;
            }

            protected override bool MayCopy() {
                // Copy-on-drag requires both LeftCtrl and C to be down at that moment; Ctrl alone
                // only moves the selection.
                if(Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.C)) {
                    // While the CTRL-key is pressed so that any CTRL-drag is a copying
                    return true;
                }
                return false;
            }
        }

        // Custom Command Handler.
        private class MyCommandHandler : Northwoods.GoXam.CommandHandler {
            /// <summary>
            /// Held through an as cast, so a receiver that is not a ControlIO leaves this null.
            /// </summary>
            private ControlIO _receiver;

            public int UndoCount { get; set; }

            public MyCommandHandler(Object receiver)
                : base() {
                _receiver = receiver as ControlIO;
            }

            /// <summary>
            /// After the library copy, nodesReadyToPaste is replaced with one NodeInfo per selected
            /// node. Only incoming links are stored, as four parallel lists read with a shared
            /// index. A link between two copied nodes is therefore recorded once, at its target.
            /// Links coming from unselected nodes are stored too and are dropped at paste time.
            /// </summary>
            public override void Copy() {
                base.Copy();

                _receiver.nodesReadyToPaste.Clear();

                foreach(Node node in (Diagram.SelectedParts).OfType<Node>()) {
                    NodeInfo nodeInformation = new NodeInfo();
                    nodeInformation.Node = node;
                    nodeInformation.NodeData = (node.Data as BaseNodeData);
                    foreach(Link nodeLinksInto in node.LinksInto) {
                        nodeInformation.NodesIntoDataFrom.Add(nodeLinksInto.FromNode);
                        nodeInformation.PortsIdIntoFrom.Add(nodeLinksInto.FromPortId);
                        nodeInformation.NodesIntoDataTo.Add(nodeLinksInto.ToNode);
                        nodeInformation.PortsIdIntoTo.Add(nodeLinksInto.ToPortId);
                    }
                    _receiver.nodesReadyToPaste.Add(nodeInformation);
                }
            }

            public override void Cut() {
                base.Cut();
            }

            public override void Paste() {
                // Replaces the library paste entirely. Nodes are rebuilt through CreateNode from
                // their stored node data, and links are rebuilt only when both of their ends were
                // copied.
                if(_receiver.nodesReadyToPaste.Count() < 1) return;
                _receiver.myDiagram.SelectedParts.Clear();
                _receiver.myDiagram.StartTransaction("Paste Event");
                List<NodeInfo> nodes = _receiver.nodesReadyToPaste;

                Dictionary<Node, Node> newNodes = new Dictionary<Node, Node>();
                Point modelpoint = _receiver.myDiagram.LastMousePointInModel;
                // find the center of the nodes to be pasted
                Rect b = nodes.First().Node.Bounds;
                foreach(var item in nodes) {
                    b.Union(item.Node.Bounds);
                }
                Point center = new Point(b.Left + b.Width / 2, b.Top + b.Height / 2);
                foreach(var item in nodes) {
                    Point newloc = new Point(modelpoint.X + (item.Node.Position.X - center.X), modelpoint.Y +
                            (item.Node.Position.Y - center.Y));
                    _receiver.currentNode = _receiver.CreateNode(item.Node.Category.ToString(), newloc, item.NodeData);


                    // Maps each original node to its copy so links can be rewired between the
                    // copies.
                    newNodes.Add(item.Node, _receiver.currentNode);
                    _receiver.currentNode.IsSelected = true;
                }

                foreach(var item in nodes) {
                    for(int i = 0; i < item.NodesIntoDataFrom.Count; i++) {
                        Node outNode;
                        // A source outside the copied set is not found here, so that link is
                        // skipped.
                        if(newNodes.TryGetValue(item.NodesIntoDataFrom[i], out outNode)) {
                            BaseNodeData outNodeData = (outNode.Data as BaseNodeData);
                            Node inNode;
                            if(newNodes.TryGetValue(item.NodesIntoDataTo[i], out inNode)) {
                                BaseNodeData inNodeData = (inNode.Data as BaseNodeData);

                                BaseLinkData newLink = new BaseLinkData {
                                    From = outNodeData.Key, FromPort = item.PortsIdIntoFrom[i],
                                    To = inNodeData.Key, ToPort = item.PortsIdIntoTo[i]
                                };
                                // The link is added to the model first; Build then binds it to the
                                // sockets resolved from its ports.
                                _receiver.model.AddLink(newLink);

                                string outPlugin; int outSocket; string inPlugin; int inSocket; string format;

                                Utils.getNodesPortsOfLink(newLink, out outPlugin, out outSocket, out inPlugin, out inSocket, out format);
                                newLink.Build(_receiver, outNodeData, outSocket, inNodeData, inSocket, format);
                            }
                        }
                    }
                }
                // Priorities are recomputed once, after all the links exist.
                GlobalVariables.sortedLinksList = _receiver.OrderLinksByPriority();
                _receiver.globalBindingProperties.IsDiagramCurrentlySaved = false;
                _receiver.myDiagram.CommitTransaction("Paste Event");

            }

            public override bool CanUndo() {
                // Reports undo as available whatever the history holds; CanRedo does the same for
                // redo.
                return true;
            }

            public override void Undo() {
                // After the model rolls back, the engine lists still describe the earlier state
                // until SynchronizeDrawAndLogicParts runs.
                base.Undo();
                SynchronizeDrawAndLogicParts();
                _receiver.globalBindingProperties.IsDiagramCurrentlySaved = false;
            }

            public override bool CanRedo() {
                return true;
            }

            public override void Redo() {
                base.Redo();
                SynchronizeDrawAndLogicParts();
                _receiver.globalBindingProperties.IsDiagramCurrentlySaved = false;
            }

            /// <summary>
            /// Rebuilds the global lists from the model: entries gone from the model are dropped,
            /// and model items missing from a list are added. Lists are walked from the end so
            /// removals do not shift entries still to be visited. Every model node is tested
            /// against each of sourcesNodes, pluginsNodes and memoryMapNodes, whatever its type.
            /// </summary>
            private void SynchronizeDrawAndLogicParts() {
                var diagramLinks = new List<BaseLinkData>();
                var diagramNodes = new List<BaseNodeData>();


                // The foreach casts each element, so an element that is not a BaseLinkData, or a
                // node that is not a BaseNodeData, throws InvalidCastException.
                foreach(BaseLinkData link in Diagram.LinksSource) {
                    diagramLinks.Add(link);
                }

                foreach(BaseNodeData node in Diagram.NodesSource) {
                    diagramNodes.Add(node);
                }

                // Removes all source nodes that are not in the diagram.
                for(int i = GlobalVariables.sourcesNodes.Count - 1; i >= 0; i--) {
                    if(!diagramNodes.Contains(GlobalVariables.sourcesNodes[i])) {
                        GlobalVariables.sourcesNodes.Remove(GlobalVariables.sourcesNodes[i]);
                    }
                }

                // Add all source nodes that are in the diagram
                for(int i = diagramNodes.Count - 1; i >= 0; i--) {
                    var elementInTheDiagram = diagramNodes[i];
                    if(!GlobalVariables.sourcesNodes.Contains(elementInTheDiagram)) {
                        GlobalVariables.sourcesNodes.Add(elementInTheDiagram);
                    }
                }

                // Remove all plugins that are not found in the diagram.
                for(int i = GlobalVariables.pluginsNodes.Count - 1; i >= 0; i--) {
                    if(!diagramNodes.Contains(GlobalVariables.pluginsNodes[i])) {
                        // Plugin nodes missing from the model are asked to exit instead of being
                        // removed here.
                        GlobalVariables.pluginsNodes[i].ExitNode(false);
                    }
                }

                // Add all plugins that are found in the diagram and are not currently loaded.
                for(int i = diagramNodes.Count - 1; i > -1; i--) {
                    if(!GlobalVariables.pluginsNodes.Contains(diagramNodes[i])) {
                        GlobalVariables.pluginsNodes.Add(diagramNodes[i]);
                        // A plugin node that comes back into the model is reinitialised through
                        // its own Reinitialize.
                        if((diagramNodes[i] as InternalCustomNode) != null) {
                            (diagramNodes[i] as InternalCustomNode).Reinitialize();
                        }
                        if((diagramNodes[i] as InternalCustomNodeAsync) != null) {
                            (diagramNodes[i] as InternalCustomNodeAsync).Reinitialize();
                        }
                    }
                }

                // Remove all memory map connections that are not in the diagram.
                for(int i = GlobalVariables.memoryMapNodes.Count - 1; i >= 0; i--) {
                    if(!diagramNodes.Contains(GlobalVariables.memoryMapNodes[i])) {
                        GlobalVariables.memoryMapNodes.Remove(GlobalVariables.memoryMapNodes[i]);
                    }
                }

                // Add all memory map connections that are found in the diagram and are not currently loaded.
                for(int i = diagramNodes.Count - 1; i >= 0; i--) {
                    if(!GlobalVariables.memoryMapNodes.Contains(diagramNodes[i])) {
                        GlobalVariables.memoryMapNodes.Add(diagramNodes[i]);
                    }
                }

                // Remove all Links that are not found in the diagram.
                for(int i = GlobalVariables.sortedLinksList.Count - 1; i >= 0; i--) {
                    // A link gone from the model resets its target socket to the default values
                    // and unmarks both its sockets before being dropped, as a delete does. Errors are
                    // logged and the link is removed anyway.
                    if(!diagramLinks.Contains(GlobalVariables.sortedLinksList[i])) {
                        GlobalVariables.sortedLinksList[i].ResetSocketsConnectedToLink();

                        GlobalVariables.sortedLinksList.Remove(GlobalVariables.sortedLinksList[i]);
                    }
                }

                // Add all Links that are found in the diagram and are not currently loaded.
                for(int i = diagramLinks.Count - 1; i >= 0; i--) {
                    var currentLink = diagramLinks[i];
                    // A link restored by undo or redo is appended and both its sockets are marked
                    // linked, as when it was drawn.
                    if(!GlobalVariables.sortedLinksList.Contains(currentLink)) {
                        GlobalVariables.sortedLinksList.Add(currentLink);
                        // Build reuses the node data, socket indices and format stored on the
                        // link. The link is appended without recomputing priorities;
                        // TransferDataBetweenNodes groups links by Priority, so list position
                        // alone does not set the run order.
                        currentLink.Build(_receiver, currentLink.from, currentLink.indexFrom, currentLink.to, currentLink.indexTo, currentLink.format);
                    }
                }
            }
        }
    }
}
