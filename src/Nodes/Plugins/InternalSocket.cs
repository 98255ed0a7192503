/*
 * Wraps a plugin Socket for node use: display properties raise PropertyChanged only when their
 * value changes, and IsLinked is forwarded to the wrapped BaseSocket. Derived classes override the
 * read and write methods; the base versions return false, 0 or an empty string, or do nothing.
 * UpdateAppearance copies label text and color from BaseSocket, so BaseSocket must be set before
 * IsLinked is used.
 */
using System;
using System.ComponentModel;

using Socket    = ControlIO.Plugins.Socket;
using ControlIO.Plugins;

namespace RG.ControlIO.Nodes.Plugins
{
    public abstract class InternalSocket : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// IsLinked dereferences this without a null check; only UpdateAppearance tolerates it
        /// being null.
        /// </summary>
        public  Socket  BaseSocket          { get; set; }
        public  int     NumberOfLinks       { get; set; }

        private string  _Color;
        public  string  Color
        {
            get { return _Color; }
            // Comparing before assigning means setting the same value raises no event; every
            // property below follows this pattern.
            set { if (_Color != value) { _Color = value; NotifyPropertyChanged("Color"); } }
        }

        private string  _Side;
        public  string  Side
        {
            get { return _Side; }
            set
            {
                if (_Side != value)
                {
                    _Side = value;
                    NotifyPropertyChanged("Side");
                }
            }
        }
        private int     _Index;
        public int      Index
        {
            get { return _Index; }
            set
            {
                if (_Index != value)
                {
                    _Index = value;
                    NotifyPropertyChanged("Index");
                }
            }
        }
        
        private string _Type;
        public string Type
        {
            get { return _Type; }
            set
            {
                if (_Type != value)
                {
                    _Type = value;
                    NotifyPropertyChanged("Type");
                }
            }
        }

        private string _Label;
        public virtual string Label
        {
            get { return _Label; }
            set
            {
                if (_Label != value)
                {
                    _Label = value;
                    NotifyPropertyChanged("Label");
                }
            }
        }

        private string _LabelColor;
        public virtual string LabelColor
        {
            get { return _LabelColor; }
            set
            {
                if (_LabelColor != value)
                {
                    _LabelColor = value;
                    NotifyPropertyChanged("LabelColor");
                }
            }
        }

        /// <summary>
        /// Holds no state of its own; get and set both go to BaseSocket, and the setter writes only
        /// when the value differs.
        /// </summary>
        public virtual bool IsLinked
        {
            get
            {
                return BaseSocket.IsLinked;
            }
            set
            {
                if(BaseSocket.IsLinked != value)
                    BaseSocket.IsLinked = value;
            }
        }

        #region dummy read methods
        public virtual bool     ReadBit()       { return false; }
        public virtual double   ReadDouble()    { return 0;     }
        public virtual string   ReadString()    { return "";    }
        #endregion

        #region dummy write methods
        public virtual void     WriteBit(bool       value) {                }
        public virtual void     WriteDouble(double  value) {                }
        public virtual void     WriteString(string  value) {                }
        #endregion

        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares the same BaseSocket and starts with the
        /// same PropertyChanged subscribers.
        /// </summary>
        public                  object           Clone() { return this.MemberwiseClone(); }
        public event            PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises nothing when no handler is attached.
        /// </summary>
        public          void    NotifyPropertyChanged(string propertyName) { if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); } }

        public virtual void UpdateAppearance()
        {
            // With no wrapped socket, Label and LabelColor keep their current values.
            if (BaseSocket == null)
                return;
            Label       = BaseSocket.Label;
            // The color is stored as its text form, so change detection compares strings and an
            // unchanged color raises no event.
            LabelColor  = BaseSocket.LabelColor.ToString();
        }
    }

}
