/*
 * Provides a clock source node whose date-time output carries the current time. Each
 * UpdateSourcesNodes call adds the window's last real cycle duration to a counter. Once the
 * counter exceeds 500, the node samples DateTime.Now, refreshes the date and time display strings
 * and resets the counter. ReadDouble returns the sampled time as ticks.
 */
using log4net;
using Northwoods.GoXam.Model;
using RG.ControlIO.Nodes.Plugins;
using System;
using System.Xml.Linq;

namespace RG.ControlIO.Nodes.Sources
{
    public class Clock : BaseNodeData
    {
        #region CurrentDateDisplayed (string)
        private string _CurrentDateDisplayed;
        public string CurrentDateDisplayed
        {
            get { return _CurrentDateDisplayed; }
            set
            {
                string old = _CurrentDateDisplayed;
                if (old != value)
                {
                    _CurrentDateDisplayed = value;
                    RaisePropertyChanged("CurrentDateDisplayed", old, value);
                }
            }
        }
        #endregion

        #region CurrentTimeDisplayed (string)
        private string _CurrentTimeDisplayed;
        public string CurrentTimeDisplayed
        {
            get { return _CurrentTimeDisplayed; }
            set
            {
                string old = _CurrentTimeDisplayed;
                if (old != value)
                {
                    _CurrentTimeDisplayed = value;
                    RaisePropertyChanged("CurrentTimeDisplayed", old, value);
                }
            }
        }
        #endregion

        /// <summary>
        /// Holds the default DateTime until the first refresh, so ReadDouble returns 0 ticks before
        /// that.
        /// </summary>
        DateTime currentDatetime;
        long elapsedTime;

        public Clock(ControlIO receiver) : base(receiver)
        {
            NodeType = "Clock";
            _receiver = receiver;
            AddOutputSocket(new InternalSocketDateTimeOut());
        }

        public override void UpdateSourcesNodes()
        {
            // Example with a duration of 100 per call: the counter reads 100, 200, 300, 400, 500
            // without a refresh, because the test is strictly greater. The sixth call reaches 600
            // and refreshes, and resetting to 0 drops the 100 past the limit.
            elapsedTime += _receiver.mainCycleRealDuration;
            if (elapsedTime > 500)
            { 
                currentDatetime = DateTime.Now;
                CurrentDateDisplayed = currentDatetime.ToString("yyyy-MM-dd");
                CurrentTimeDisplayed = currentDatetime.ToString("HH:mm:ss");
                elapsedTime = 0;
            }

            return;
        }
        /// <summary>
        /// Returns the same value for any indexFrom: the ticks of the last sample, not of this
        /// call.
        /// </summary>
        public override double ReadDouble(int indexFrom)
        {
            return currentDatetime.Ticks;
        }

        public override void ExitNode(bool isApplicationExit = false)
        {
        }


        public override void ResetNode()
        {
        }


        /// <summary>
        /// Adds NodeType as an attribute beside what the base writes. LoadFromXElement reads it
        /// back under the same name.
        /// </summary>
        public override XElement MakeXElement(XName n)
        {
            XElement el = base.MakeXElement(n);
            el.Add(XHelper.Attribute("NodeType", NodeType, ""));
            return el;
        }
        public override void LoadFromXElement(XElement e)
        {
            base.LoadFromXElement(e);
            NodeType = XHelper.Read("NodeType", e, "");
        }
    }
}
