using log4net;
using Northwoods.GoXam.Model;
using RG.ControlIO.CommonClasses;
using RG.ControlIO.Global;
using RG.ControlIO.Nodes.Plugins;
using System;
using System.Xml.Linq;

namespace RG.ControlIO
{
    /// <summary>
    /// A link from an output port of one node to an input port of another. Each cycle it moves the
    /// value across, in the order given by Priority.
    /// </summary>
    public class BaseLinkData : GraphLinksModelLinkData<string, string>, IComparable<BaseLinkData>
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BaseLinkData));

        public BaseNodeData from;
        public BaseNodeData to;
        public int indexFrom;
        public int indexTo;

        /// <summary>
        /// The link kind, the middle field of the port ids: "Bit" or "Numeric".
        /// </summary>
        public string format;

        /// <summary>
        /// Length of the longest chain of links reaching this link; links run in ascending order.
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// Ties the link to its two nodes and ports and marks both ports linked, in the linked
        /// colour. An output port may carry several links, so it counts them.
        /// </summary>
        public void Build(ControlIO receiver, BaseNodeData from, int indexFrom, BaseNodeData to, int indexTo, string format)
        {
            this.from = from;
            this.indexFrom = indexFrom;
            this.to = to;
            this.indexTo = indexTo;
            this.format = format;

            InternalSocket output = from.OutputPorts[indexFrom];
            output.NumberOfLinks++;
            output.IsLinked = true;
            output.Color = GlobalVariables.NodeConnectedPortColor;
            to.SetIfInputSocketIsLinked(indexTo, true);
        }

        /// <summary>
        /// Moves the value of the source port to the target port: bits as bits, strings as strings
        /// and every numeric kind as a double.
        /// </summary>
        public void Propagate()
        {
            switch (format)
            {
                case "Bit":
                    to.WriteBit(from.ReadBit(indexFrom), indexTo);
                    break;
                case "String":
                    to.WriteStr(from.ReadStr(indexFrom), indexTo);
                    break;
                default:
                    to.WriteDouble(from.ReadDouble(indexFrom), indexTo);
                    break;
            }
        }

        /// <summary>
        /// Before the link goes away or moves, its target port gets the default values back and is
        /// marked unlinked; the source port stays linked while other links leave it. Errors are
        /// logged.
        /// </summary>
        public void ResetSocketsConnectedToLink()
        {
            try
            {
                to.WriteBit(GlobalConstants.defaultSocketValueBool, indexTo);
                to.WriteDouble(GlobalConstants.defaultSocketValueDouble, indexTo);
                to.WriteStr(GlobalConstants.defaultSocketValueString, indexTo);
                to.SetIfInputSocketIsLinked(indexTo, false);

                InternalSocket output = from.OutputPorts[indexFrom];
                output.NumberOfLinks--;
                output.IsLinked = output.NumberOfLinks > 0;
                output.Color = output.IsLinked ? GlobalVariables.NodeConnectedPortColor : GlobalVariables.NodeDefaultPortColor;
            }
            catch (Exception e)
            {
                log.Error(string.Format(Properties.Resources.Error_UndoRedo, e.Message), e);
            }
        }

        public int CompareTo(BaseLinkData other)
        {
            return Priority.CompareTo(other.Priority);
        }

        /// <summary>
        /// Links are saved among the nodes; the loader tells them apart by NodeType="LinkData".
        /// </summary>
        public override XElement MakeXElement(XName n)
        {
            XElement e = base.MakeXElement(n);
            e.Add(XHelper.Attribute("NodeType", "LinkData", ""));
            return e;
        }
    }
}
