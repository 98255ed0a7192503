namespace ControlIO.Plugins
{
    /// <summary>
    /// Base of a plugin node that the host updates on its own thread, once per main cycle.
    /// </summary>
    public abstract class CustomNode : BaseCustomNode
    {
        /// <summary>
        /// Called every main cycle before this node's Update, with the last cycle's duration in ms.
        /// </summary>
        public virtual void BeforeUpdate(long elapsedMilliseconds) { }

        /// <summary>
        /// Called every main cycle after this node's Update, with the last cycle's duration in ms.
        /// </summary>
        public virtual void AfterUpdate(long elapsedMilliseconds) { }
    }
}
