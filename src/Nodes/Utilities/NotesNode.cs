/*
 * Defines a free-text note for the diagram, holding its text, font size, font color and box size
 * as change-notifying properties. Both constructors set the same defaults unless a clone is given,
 * in which case the clone constructor copies those five values from it. MakeXElement writes each
 * value as an attribute, and LoadFromXElement reads them back under the same names.
 */
using Northwoods.GoXam.Model;
using System;
using System.Xml.Linq;

namespace RG.ControlIO.Nodes.Utilities
{
    public class NotesNode : BaseNodeData
    {
        /// <summary>
        /// Like every setter in this class, it raises PropertyChanged with the old and new value
        /// only when the value actually differs.
        /// </summary>
        private int _TextFontSize;
        public int TextFontSize
        {
            get { return _TextFontSize; }
            set
            {
                int old = _TextFontSize;
                if (old != value)
                {
                    _TextFontSize = value;
                    RaisePropertyChanged("TextFontSize", old, value);
                }
            }
        }

        /// <summary>
        /// Kept as a plain string, and nothing here checks that it names a usable color.
        /// </summary>
        private string _TextFontColor;
        public string TextFontColor
        {
            get { return _TextFontColor; }
            set
            {
                string old = _TextFontColor;
                if (old != value)
                {
                    _TextFontColor = value;
                    RaisePropertyChanged("TextFontColor", old, value);
                }
            }
        }

        private string _ObsText;
        public string ObsText
        {
            get { return _ObsText; }
            set
            {
                string old = _ObsText;
                if (old != value)
                {
                    _ObsText = value;
                    RaisePropertyChanged("ObsText", old, value);
                }
            }
        }

        private float _TextBoxWidth;
        public float TextBoxWidth
        {
            get { return _TextBoxWidth; }
            set
            {
                float old = _TextBoxWidth;
                if (old != value)
                {
                    _TextBoxWidth = value;
                    RaisePropertyChanged("TextBoxWidth", old, value);
                }
            }
        }

        private float _TextBoxHeight;
        public float TextBoxHeight
        {
            get { return _TextBoxHeight; }
            set
            {
                float old = _TextBoxHeight;
                if (old != value)
                {
                    _TextBoxHeight = value;
                    RaisePropertyChanged("TextBoxHeight", old, value);
                }
            }
        }

        /// <summary>
        /// Sets the same defaults as the null branch of the clone constructor, so changing one set
        /// of defaults means changing the other to keep new notes alike.
        /// </summary>
        public NotesNode(ControlIO receiver) : base(receiver)
        {
            NodeType = "NotesNode";
            TextFontSize = 16;
            TextFontColor = "Black";
            TextBoxWidth = 186;
            TextBoxHeight = 160;
            ObsText = "<Note>";
        }
        /// <summary>
        /// Passes only the receiver to the base, so only the five note values come from clone. Base
        /// data such as location is set by the caller.
        /// </summary>
        public NotesNode(ControlIO receiver, NotesNode clone) : base(receiver)
        {
            NodeType = "NotesNode";
            if (clone != null)
            {
                this.ObsText = clone.ObsText;
                this.TextFontColor = clone.TextFontColor;
                this.TextFontSize = clone.TextFontSize;
                this.TextBoxHeight = clone.TextBoxHeight;
                this.TextBoxWidth = clone.TextBoxWidth;
            }
            else
            {
                ObsText = "<Note>";
                TextFontColor = "Black";
                TextFontSize = 16;
                TextBoxHeight = 160;
                TextBoxWidth = 186;
            }
        }
        public override XElement MakeXElement(XName n)
        {
            XElement el = base.MakeXElement(n);
            el.Add(XHelper.Attribute("NodeType", NodeType, ""));
            // Numbers are written with ToString in the current culture, and LoadFromXElement
            // parses them back with Convert, also in the current culture.
            el.Add(XHelper.Attribute("TextFontSize", _TextFontSize.ToString(), ""));
            el.Add(XHelper.Attribute("TextFontColor", _TextFontColor, ""));
            el.Add(XHelper.Attribute("ObsText", _ObsText, ""));
            el.Add(XHelper.Attribute("TextBoxWidth", TextBoxWidth.ToString(), ""));
            el.Add(XHelper.Attribute("TextBoxHeight", TextBoxHeight.ToString(), ""));
            return el;
        }
        public override void LoadFromXElement(XElement e)
        {
            base.LoadFromXElement(e);
            NodeType = XHelper.Read("NodeType", e, "");
            // Font size, color and text are assigned to backing fields, so loading them raises no
            // PropertyChanged. Width and height go through their setters and raise it when the
            // value changes. Convert.ToInt32 and Convert.ToSingle throw FormatException on text
            // that is not a number.
            this._TextFontSize = Convert.ToInt32(XHelper.Read("TextFontSize", e, ""));
            this._TextFontColor = XHelper.Read("TextFontColor", e, "");
            this._ObsText = XHelper.Read("ObsText", e, "");
            TextBoxWidth = Convert.ToSingle(XHelper.Read("TextBoxWidth", e, ""));
            TextBoxHeight = Convert.ToSingle(XHelper.Read("TextBoxHeight", e, ""));
        }
    }
    
}
