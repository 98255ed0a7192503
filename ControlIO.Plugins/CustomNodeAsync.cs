namespace ControlIO.Plugins
{
    /// <summary>
    /// Base of a plugin node that also runs UpdateAsync on a worker thread, every
    /// UpdateRateAsyncTask ms while IsRunning is set.
    /// </summary>
    public abstract class CustomNodeAsync : BaseCustomNode
    {
        /// <summary>
        /// Host method that starts the worker loop.
        /// </summary>
        public delegate void StartHandler();

        /// <summary>
        /// Host method that stops the worker loop.
        /// </summary>
        public delegate void StopHandler();

        /// <summary>
        /// Set by the host; the plugin calls it to start its worker loop.
        /// </summary>
        public StartHandler StartProperty { get; set; }

        /// <summary>
        /// Set by the host; the plugin calls it to stop its worker loop.
        /// </summary>
        public StopHandler StopProperty { get; set; }

        /// <summary>
        /// True while the worker loop calls UpdateAsync; set by the host.
        /// </summary>
        public bool IsRunning { get; set; }

        /// <summary>
        /// Period of the worker loop in ms, set by the plugin.
        /// </summary>
        public int UpdateRateAsyncTask { get; set; }

        /// <summary>
        /// Called on the worker thread with the ms since the previous call.
        /// </summary>
        public virtual void UpdateAsync(long elapsedMilliseconds) { }
    }
}
