/*
 * Handles diagram events that change links and nodes and keeps the engine-side state in step with
 * them. Before a deletion it detaches the affected links and nodes. After a link is drawn or
 * relinked, it binds the link to its sockets and recomputes link priorities. Edits mark the
 * diagram unsaved, and pressing the right button sets the grabbing cursor for panning.
 */
using Common;
using ControlIO.Engine;
using Northwoods.GoXam;
using Northwoods.GoXam.Tool;
using ControlIO.Plugins;
using RG.ControlIO.CommonClasses;
using RG.ControlIO.Commands;
using RG.ControlIO.Global;
using RG.ControlIO.Nodes;
using RG.ControlIO.Nodes.MemMap.Inputs;
using RG.ControlIO.Nodes.MemMap.Outputs;
using RG.ControlIO.Nodes.MemMap.InternalMemories;
using RG.ControlIO.Nodes.Plugins;
using RG.ControlIO.Nodes.Sources;
using RG.ControlIO.Nodes.Utilities;
using RG.ControlIO.Types;
using RG.ControlIO.UserControls;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace RG.ControlIO
{
    public partial class ControlIO : Window
    {
        /// <summary>
        /// Runs before the selection is removed, while links are still reachable from their nodes.
        /// A HashSet gathers the selected links and every link attached to a selected node, so a
        /// link that is both selected and attached is reset only once.
        /// </summary>
        private void myDiagram_SelectionDeleting(object sender, DiagramEventArgs e) {
            myDiagram.StartTransaction("Delete Event");
            HashSet<Northwoods.GoXam.Link> links = new HashSet<Northwoods.GoXam.Link>();
            links.UnionWith(myDiagram.SelectedParts.OfType<Northwoods.GoXam.Link>());
            foreach (var item in myDiagram.SelectedParts.OfType<Northwoods.GoXam.Node>()) {
                links.UnionWith(item.LinksConnected);
                (item.Data as BaseNodeData).ExitNode(false);
            }
            foreach (var link in links) {
                BaseLinkData data = link.Data as BaseLinkData;
                // Frees the link's sockets before the link leaves sortedLinksList, so the
                // execution cycle no longer propagates it.
                data.ResetSocketsConnectedToLink();
                GlobalVariables.sortedLinksList.Remove(data);
            }
            myDiagram.CommitTransaction("Delete Event");
        }

        /// <summary>
        /// Occurs when a any node or link is removed from the model, by a user or 
        /// as a consequence of removing a node, a group, 
        /// a link, a link label, a comment, or a group. 
        /// This diagram event is raised after the Delete command completes, but before its transaction is committed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void myDiagram_SelectionDeleted(object sender, DiagramEventArgs e) {
            globalBindingProperties.IsDiagramCurrentlySaved = false;
        }

        private void myDiagram_LinkDrawn(object sender, DiagramEventArgs e) {
            BaseLinkData data = (BaseLinkData)e.Part.Data;
            Northwoods.GoXam.Link currentLink = (Northwoods.GoXam.Link)e.Part;
            string outPlugin; int outSocket; string inPlugin; int inSocket; string format;

            // Resolves the output and input socket indices and the format from the link's ports;
            // Build then ties the link data to both node data objects.
            Utils.getNodesPortsOfLink(data, out outPlugin, out outSocket, out inPlugin, out inSocket, out format);
            data.Build(this,
                        (BaseNodeData)((Northwoods.GoXam.Node)currentLink.FromNode).Data, outSocket,
                        (BaseNodeData)((Northwoods.GoXam.Node)currentLink.ToNode).Data, inSocket,
                        format);

            // Recomputing priorities can throw when the new link closes a loop;
            // OrderLinksByPriority clears the diagram before throwing.
            GlobalVariables.sortedLinksList = OrderLinksByPriority();
            globalBindingProperties.IsDiagramCurrentlySaved = false;
            // Clearing the selection leaves the new link unselected.
            myDiagram.SelectedParts.Clear();
        }

        private void myDiagram_LinkRelinked(object sender, DiagramEventArgs e) {
            BaseLinkData data = (BaseLinkData)e.Part.Data;
            Northwoods.GoXam.Link currentLink = (Northwoods.GoXam.Link)e.Part;
            string outPlugin; int outSocket; string inPlugin; int inSocket; string format;

            Utils.getNodesPortsOfLink(data, out outPlugin, out outSocket, out inPlugin, out inSocket, out format);
            // The sockets used before relinking are reset first; Build then marks the new ones.
            data.ResetSocketsConnectedToLink();
            data.Build(this,
                        (BaseNodeData)((Northwoods.GoXam.Node)currentLink.FromNode).Data, outSocket,
                        (BaseNodeData)((Northwoods.GoXam.Node)currentLink.ToNode).Data, inSocket,
                        format);

            GlobalVariables.sortedLinksList = OrderLinksByPriority();
            globalBindingProperties.IsDiagramCurrentlySaved = false;
            myDiagram.SelectedParts.Clear();
        }

        private void myDiagram_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            myDiagram.Cursor = ((TextBlock)Resources["CursorGrabbing"]).Cursor;
            // On the first right-button move, myDiagram_PreviewMouseMove overwrites this reference
            // with the panel position.
            panningDiagramPositionRef = Mouse.GetPosition(myDiagram);
        }

        private void myDiagram_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e) {
            myDiagram.Cursor = Cursors.Arrow;
        }


        private void myDiagram_SelectionMoved(object sender, DiagramEventArgs e) {
            globalBindingProperties.IsDiagramCurrentlySaved = false;
        }
    }
}
