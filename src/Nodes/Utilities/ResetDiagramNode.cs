/*
 * Defines a node with one bit input that runs the window's resetDiagramCommand each time that
 * input goes from false to true. Its state is saved and restored only as NodeType and NodeName
 * attributes.
 */
using log4net;
using Northwoods.GoXam.Model;
using System;
using RG.ControlIO.Nodes.Plugins;
using System.Xml.Linq;

namespace RG.ControlIO.Nodes.Utilities
{
    public class ResetDiagramNode : BaseNodeData
    {
        /// <summary>
        /// The last value written to the input. It starts false, so a first write of true counts as
        /// a rising edge.
        /// </summary>
        bool previousInputState;
        
        private static readonly ILog log = LogManager.GetLogger(typeof(ResetDiagramNode));
        public ResetDiagramNode(ControlIO receiver) : base(receiver)
        {
            NodeType = "ResetDiagramNode";
            this.AddInputSocket(new InternalSocketBitIn());
        }
        public override void WriteBit(bool value, int indexTo)
        {
            // Exceptions from the reset command are caught here and only their message is logged,
            // so WriteBit does not throw to its caller.
            try
            {
                hasInputs = true;
                
                // Runs only on a false-to-true change: a sequence like false, true, true fires
                // once. The state is kept before the command runs, so a throwing reset fires once too.
                bool risingEdge = !previousInputState & value;
                previousInputState = value;
                if (risingEdge)
                    _receiver.resetDiagramCommand.Execute(null);
            }
            catch(Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        public override void ExitNode(bool isApplicationExit = false)
        {
        }
        public override void ResetNode()
        {
        }

        /// <summary>
        /// Saves NodeType and NodeName as attributes, and LoadFromXElement restores both under the
        /// same names. The edge state is not saved.
        /// </summary>
        public override XElement MakeXElement(XName n)
        {
            XElement el = base.MakeXElement(n);
            el.Add(XHelper.Attribute("NodeType", NodeType, ""));
            el.Add(XHelper.Attribute("NodeName", NodeName, ""));
            return el;
        }
        public override void LoadFromXElement(XElement e)
        {
            base.LoadFromXElement(e);
            NodeType = XHelper.Read("NodeType", e, "");
            NodeName = XHelper.Read("NodeName", e, "");
        }
    }
    
}
