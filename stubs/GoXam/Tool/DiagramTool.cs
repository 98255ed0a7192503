// Stand-in for the diagram library's tool base: the start, activate and stop steps a tool goes
// through, its transaction, and resource lookup from the diagram.
using System.Windows;

namespace Northwoods.GoXam.Tool
{
    /// <summary>
    /// Base of the diagram's mouse tools. The diagram starts a tool on a mouse press (DoStart,
    /// then DoActivate), feeds it mouse moves, and on release lets it finish, commit its
    /// transaction and stop (DoStop).
    /// </summary>
    public abstract class DiagramTool
    {
        private string transactionName;

        public Diagram Diagram { get; internal set; }

        public virtual void DoStart()
        {
        }

        public virtual void DoActivate()
        {
        }

        public virtual void DoStop()
        {
        }

        /// <summary>
        /// The resource for the key as seen from the diagram, or null when there is none.
        /// </summary>
        public object FindResource(object key)
        {
            return Diagram.TryFindResource(key);
        }

        /// <summary>
        /// Opens the tool's transaction on the diagram.
        /// </summary>
        protected virtual bool StartTransaction(string tname)
        {
            transactionName = tname;
            return Diagram.StartTransaction(tname);
        }

        /// <summary>
        /// Commits the transaction StartTransaction opened, if any.
        /// </summary>
        internal bool StopTransaction()
        {
            if (transactionName == null)
            {
                return false;
            }
            string tname = transactionName;
            transactionName = null;
            return Diagram.CommitTransaction(tname);
        }

        internal abstract void DoMouseMove(Point point);

        /// <summary>
        /// Finishes the tool's work at the release point, commits and stops.
        /// </summary>
        internal void DoMouseUp(Point point)
        {
            try
            {
                Finish(point);
            }
            finally
            {
                StopTransaction();
                DoStop();
            }
        }

        internal abstract void Finish(Point point);
    }
}
