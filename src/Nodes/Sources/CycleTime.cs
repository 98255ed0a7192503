/*
 * Provides a source node that outputs a ten-sample moving average of the window's measured cycle
 * duration. The ring buffer is filled with the configured MainCycleTime in the constructor and
 * again whenever MainCycleTimeChanged fires, so the average starts at the configured value rather
 * than zero. Each UpdateSourcesNodes call overwrites one slot with the latest real duration and
 * recomputes OutCycleTime, which ReadDouble returns for any index.
 */
using Northwoods.GoXam.Model;
using RG.ControlIO.Nodes.Plugins;
using System;
using System.Xml.Linq;

namespace RG.ControlIO.Nodes.Sources
{
    public class CycleTime : BaseNodeData
    {
        private const int movingAverageSize = 10;
        private double[] movingAverageValues;
        private int movingAverageCurrentIndex;

        #region OutCycleTime (double)
        private double _OutCycleTime;
        public double OutCycleTime
        {
            get { return _OutCycleTime; }
            set
            {
                double old = _OutCycleTime;
                if (old != value)
                {
                    _OutCycleTime = value;
                    RaisePropertyChanged("OutCycleTime", old, value);
                }
            }
        }
        #endregion

        public CycleTime(ControlIO receiver) : base(receiver)
        {
            NodeType = "CycleTime";
            _receiver = receiver;
            movingAverageValues = new double[movingAverageSize];

            for (int ii=0; ii < movingAverageSize; ii ++)
            { 
                movingAverageValues[ii] = _receiver.globalBindingProperties.MainCycleTime;
            }
            // The handler stays subscribed to the shared binding properties for as long as they
            // keep this delegate.
            _receiver.globalBindingProperties.MainCycleTimeChanged += CycleTimeChanged;
            AddOutputSocket(new InternalSocketFloatOut());
        }
        
        public override void UpdateSourcesNodes()
        {
            // The index advances before the write, so the first update after construction fills
            // slot 1, and slot 0 is first overwritten on the tenth update.
            movingAverageCurrentIndex = (movingAverageCurrentIndex + 1) % movingAverageSize;
            movingAverageValues[movingAverageCurrentIndex] = _receiver.mainCycleRealDuration;

            double sum = 0;
            for (int ii = 0; ii < movingAverageSize; ii++)
            {
                sum += movingAverageValues[ii];
            }
            // The average is truncated to a whole number. Example: configured 100 and one measured
            // 105 give a sum of 9*100 + 105 = 1005, an average of 100.5, and a stored value of
            // 100.
            OutCycleTime = (int)(sum / movingAverageSize);

            return;
        }
        public override double ReadDouble(int indexFrom)
        {
            return this.OutCycleTime;
        }


        /// <summary>
        /// Discards the measured samples. All ten slots take the new configured time, so the next
        /// update averages nine configured values with one fresh measurement.
        /// </summary>
        private void CycleTimeChanged(object sender, EventArgs e)
        {
            for (int ii = 0; ii < movingAverageSize; ii++)
            {
                movingAverageValues[ii] = _receiver.globalBindingProperties.MainCycleTime;
            }

            return;
        }

        public override void ExitNode(bool isApplicationExit = false)
        {
        }


        public override void ResetNode()
        {
        }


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
