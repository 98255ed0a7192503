/*
 * Wraps a plugin-supplied CustomNodeAsync as a graph node. It forwards port reads and writes to
 * the node's sockets, drives the plugin's synchronous Update from the main cycle, and runs its
 * UpdateAsync in a background task loop between Start and Stop. The plugin instance comes from the
 * receiver, looked up by a given plugin, by a clone's plugin, or by saved XML attributes. Its
 * Start and Stop handlers point back at this wrapper so the plugin can control its own loop. The
 * plugin's IsRunning flag and the current CancellationTokenSource are the state shared by Start,
 * Stop and the loop.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using ControlIO.Plugins;
using log4net;
using RG.ControlIO.CommonClasses;
using RG.ControlIO.Global;
using RG.ControlIO.Properties;

namespace RG.ControlIO.Nodes.Plugins
{
  public class InternalCustomNodeAsync : InternalBaseCustomNode, IDisposable
  {
    private string _Title;
    /// <summary>
    /// When set before LoadFromXElement, this and assemblyName take precedence over the attributes
    /// read from the XML.
    /// </summary>
    public string nodeID;
    public string assemblyName;
    private bool disposed;
    private CustomNodeAsync customNodeAsync;
    /// <summary>
    /// Replaced on every Start, so Stop and Dispose only ever reach the most recently started
    /// loop's source.
    /// </summary>
    private CancellationTokenSource sourceCancel;
    /// <summary>
    /// Milliseconds between consecutive loop iterations, including the previous iteration's delay;
    /// passed to UpdateAsync.
    /// </summary>
    private long timeSinceLastCall;

    public override string Title
    {
      get => _Title;
      set
      {
        string oldTitle = _Title;
        if (oldTitle == value)
          return;
        // The stored title gets the instance number appended, e.g. "Mixer" with instanceNumber 2
        // becomes "Mixer (2)", while the change event reports the raw value.
        _Title = string.Format("{0} ({1})", value, instanceNumber);
        RaisePropertyChanged(nameof(Title), oldTitle, value);
      }
    }

    private Stopwatch sw = new Stopwatch();

    public InternalCustomNodeAsync(ControlIO receiver, CustomNodeAsync customNodeAsyncParam, InternalCustomNodeAsync clone)
      : base(receiver)
    {
      NodeType = nameof (InternalCustomNodeAsync);
      // A fresh plugin instance is fetched by assembly file and full class name, either of the
      // given plugin or of the clone's plugin; if both or neither are passed, customNodeAsync
      // stays null and the constructor returns early.
      if (customNodeAsyncParam != null && clone == null)
        customNodeAsync = _receiver.GetCustomNodeAsync(Utils.GetAssemblyFileName(customNodeAsyncParam), Utils.GetPluginClassFull(customNodeAsyncParam));
      else if (customNodeAsyncParam == null && clone != null)
        customNodeAsync = _receiver.GetCustomNodeAsync(Utils.GetAssemblyFileName(clone.customNodeAsync), Utils.GetPluginClassFull(clone.customNodeAsync));
      if (customNodeAsync == null)
        return;

      try
      {
        // Handlers are wired and IsRunning cleared before the ports are built; a failure here is
        // only logged and the node is still created.
        customNodeAsync.StartProperty = new CustomNodeAsync.StartHandler(Start);
        customNodeAsync.StopProperty = new CustomNodeAsync.StopHandler(Stop);
        customNodeAsync.IsRunning = false;
        InitializePluginNode(customNodeAsync);
      }
      catch (Exception ex)
      {
        _receiver.WriteLoggerInfo(string.Format(Resources.Error_Creating_Plugin_With_Exception, Utils.GetPluginClassName(customNodeAsync), Utils.GetAssemblyFileName(customNodeAsync), ex.Message));
      }
    }

    public override void WriteBit(bool value, int indexTo)
    {
      try
      {
        // Only bit input ports accept a bit; an out-of-range index throws inside the try and is
        // only logged.
        if (!this.InputPorts[indexTo].GetType().Equals(typeof (InternalSocketBitIn)))
          return;
        this.InputPorts[indexTo].WriteBit(value);
        if (this.InputPorts[indexTo].ReadBit())
          this.InputPorts[indexTo].Color = GlobalVariables.NodeDigitalPortONColor;
        else
          this.InputPorts[indexTo].Color = this.InputPorts[indexTo].IsLinked ? GlobalVariables.NodeConnectedPortColor : GlobalVariables.NodeDefaultPortColor;
      }
      catch (Exception ex)
      {
        InternalCustomNodeAsync.log.Error(ex.Message);
      }
    }

    public override void WriteDouble(double value, int indexTo)
    {
      try
      {
        // Every non-bit input port accepts the double; bit inputs are skipped.
        if (this.InputPorts[indexTo].GetType().Equals(typeof (InternalSocketBitIn)))
          return;
        this.InputPorts[indexTo].WriteDouble(value);
      }
      catch (Exception ex)
      {
        InternalCustomNodeAsync.log.Error(ex.Message);
      }
    }

    public override bool ReadBit(int indexFrom)
    {
      try
      {
        // These readers return false, 0.0 or an empty string instead of throwing when the index is
        // invalid.
        return this.OutputPorts[indexFrom].ReadBit();
      }
      catch (Exception ex)
      {
        InternalCustomNodeAsync.log.Error(ex.Message);
        return false;
      }
    }

    public override double ReadDouble(int indexFrom)
    {
      try
      {
        return this.OutputPorts[indexFrom].ReadDouble();
      }
      catch (Exception ex)
      {
        InternalCustomNodeAsync.log.Error(ex.Message);
        return 0.0;
      }
    }

    public override string ReadStr(int indexFrom)
    {
      try
      {
        return this.OutputPorts[indexFrom].ReadString();
      }
      catch (Exception ex)
      {
        InternalCustomNodeAsync.log.Error(ex.Message);
        return "";
      }
    }

    public override void UpdatePluginsNodes()
    {
      // Called on each main cycle; the time scale is the external factor only while timers are
      // synced, otherwise 1.
      customNodeAsync.ElapsedTimeSinceStart = _receiver.globalElapsedTime.ElapsedMilliseconds;
      if (_receiver.globalBindingProperties.IsSyncTimers)
        customNodeAsync.ExternalTimeScale = _receiver.externalTimeFactor.Value;
      else
        customNodeAsync.ExternalTimeScale = 1f;

      if (!isOnFaultStatus)
      {
        try
        {
          customNodeAsync.Update(_receiver.mainCycleRealDuration);
        }
        catch (Exception ex)
        {
          // Once faulted, later cycles skip Update but still refresh the border and port colours.
          SetNodeToFaultStatus(ex, string.Format(Resources.Error_Plugins_Update, ex.Message));
        }
      }

      // Error takes priority over warning: red, then yellow, then the normal node colour.
      if (customNodeAsync.MarkNodeError)
        BorderColor = System.Windows.Media.Colors.Red.ToString();
      else if (customNodeAsync.MarkNodeWarning)
        BorderColor = System.Windows.Media.Colors.Yellow.ToString();
      else
        BorderColor = NodeColor;

      // Only bit output ports are recoloured, from their current value and link state.
      for (int index = 0; index < OutputPorts.Count; ++index)
      {
        InternalSocket port = OutputPorts[index];
        if (port.GetType().Equals(typeof (InternalSocketBitOut)))
        {
          if (port.ReadBit())
            port.Color = GlobalVariables.NodeDigitalPortONColor;
          else
            port.Color = port.IsLinked ? GlobalVariables.NodeConnectedPortColor : GlobalVariables.NodeDefaultPortColor;
        }
      }
    }

    public void Start()
    {
      // The IsRunning guard keeps a second Start from launching a second loop.
      if (customNodeAsync.IsRunning)
        return;

      customNodeAsync.IsRunning = true;
      _receiver.WriteLoggerInfo(string.Format(Resources.InternalCustomNodeAsync_Start, Title));
      StartAsync();
    }

    public void Stop()
    {
      try
      {
        // Cancellation is requested only for a live, running loop, but IsRunning is cleared in
        // every case.
        if (sourceCancel != null && !sourceCancel.IsCancellationRequested && customNodeAsync.IsRunning)
        {
          _receiver.WriteLoggerInfo(string.Format(Resources.InternalCustomNodeAsync_Stop, Title));
          sourceCancel.Cancel();
        }
        customNodeAsync.IsRunning = false;
      }
      catch (Exception ex)
      {
        _receiver.WriteLoggerInfo(Title + ": " + ex.Message);
      }
    }

    private void StartAsync()
    {
      // Each start gets its own token, so a stopped loop cannot be resumed. The loop is handed
      // its own source, so a later start cannot replace the one it watches.
      CancellationTokenSource source = sourceCancel = new CancellationTokenSource();
      try
      {
        // The token passed here only stops the task if it is already cancelled before scheduling;
        // exceptions thrown inside the loop are not seen by these catches.
        Task.Factory.StartNew(() => UpdateAsync(source), source.Token);
      }
      catch (OperationCanceledException)
      {
      }
      catch (Exception ex)
      {
        _receiver.WriteLoggerInfo(Title + ": " + ex.Message);
      }
    }

    private void UpdateAsync(CancellationTokenSource sourceCancel)
    {
      // Applies the culture captured when the class was first initialised, so the worker thread
      // formats numbers the same way.
      Thread.CurrentThread.CurrentCulture = InternalCustomNodeAsync.culture;
      // The stopwatch is shared across runs and left running when a loop ends, so the first delta
      // after a restart includes the time spent stopped.
      sw.Start();
      // If Stop has already cancelled, the task ends as cancelled before the first update.
      sourceCancel.Token.ThrowIfCancellationRequested();
      while (!sourceCancel.IsCancellationRequested)
      {
        customNodeAsync.ElapsedTimeSinceStart = _receiver.globalElapsedTime.ElapsedMilliseconds;
        if (_receiver.globalBindingProperties.IsSyncTimers)
          customNodeAsync.ExternalTimeScale = _receiver.externalTimeFactor.Value;
        else
          customNodeAsync.ExternalTimeScale = 1f;
        // Measured from the previous Restart, so the delta spans the whole prior iteration, delay
        // included.
        sw.Stop();
        timeSinceLastCall = sw.ElapsedMilliseconds;
        sw.Restart();
        // A throwing update is logged and ends the loop; a loop not yet stopped clears IsRunning,
        // so Start can run it again.
        if (customNodeAsync.IsRunning)
        {
          try
          {
            customNodeAsync.UpdateAsync(timeSinceLastCall);
          }
          catch (Exception ex)
          {
            if (!sourceCancel.IsCancellationRequested)
              customNodeAsync.IsRunning = false;
            _receiver.WriteLoggerError(string.Format(Resources.Error_Plugins_Update, ex.Message), ex);
            return;
          }
        }
        // The wait is the configured rate minus this iteration's update time. For example, a rate
        // of 50 with a 12 ms update waits 38 ms; a 60 ms update gives a negative value and no
        // wait.
        int millisecondsDelay = customNodeAsync.UpdateRateAsyncTask - (int)sw.ElapsedMilliseconds;
        if (millisecondsDelay > 0)
        {
          // The delay observes the token, so Stop wakes the wait at once; the swallowed
          // cancellation lets the while condition end the loop.
          Task task = Task.Delay(millisecondsDelay, sourceCancel.Token);
          try
          {
            task.Wait();
          }
          catch
          {
          }
        }
      }
    }

    /// <summary>
    /// Plugin sockets are cleared before the ports are rebuilt from the plugin.
    /// </summary>
    public void Reinitialize()
    {
      customNodeAsync.ClearSockets();
      InitializePluginNode(customNodeAsync);
    }

    public override void ExitNode(bool isApplicationExit = false)
    {
      // Stop only requests cancellation and does not wait for an update already in progress on the
      // worker before Destroy runs.
      Stop();
      customNodeAsync.Destroy();
      GlobalVariables.pluginsNodes.Remove(this);
    }

    public override void ResetNode() => customNodeAsync.Reset();

    public override System.Xml.Linq.XElement MakeXElement(System.Xml.Linq.XName n)
    {
      System.Xml.Linq.XElement xelement = base.MakeXElement(n);
      xelement.Add(Northwoods.GoXam.Model.XHelper.Attribute("NodeType", NodeType, ""));
      xelement.Add(Northwoods.GoXam.Model.XHelper.Attribute("NodeName", NodeName, ""));
      xelement.Add(Northwoods.GoXam.Model.XHelper.Attribute("NodeDescription", NodeDescription, ""));
      // AssemblyName is written only when the plugin class is registered in pluginsList; NodeID
      // always holds the full class name.
      if (GlobalVariables.pluginsList.ContainsKey(Utils.GetPluginClassFull(customNodeAsync)))
        xelement.Add(Northwoods.GoXam.Model.XHelper.Attribute("AssemblyName", Utils.GetAssemblyFileName(customNodeAsync), ""));
      xelement.Add(Northwoods.GoXam.Model.XHelper.Attribute("NodeID", Utils.GetPluginClassFull(customNodeAsync), ""));
      return xelement;
    }

    public override void LoadFromXElement(System.Xml.Linq.XElement e)
    {
      base.LoadFromXElement(e);
      NodeName = Northwoods.GoXam.Model.XHelper.Read("NodeName", e, "");
      // If either identifier was preset, the node type is forced to "InternalCustomNode" rather
      // than read from the XML.
      if (assemblyName == null && nodeID == null)
        NodeType = Northwoods.GoXam.Model.XHelper.Read("NodeType", e, "");
      else
        NodeType = "InternalCustomNode";
      if (assemblyName == null)
        assemblyName = Northwoods.GoXam.Model.XHelper.Read("AssemblyName", e, "");
      if (nodeID == null)
      {
        nodeID = Northwoods.GoXam.Model.XHelper.Read("NodeID", e, "");
        nodeID = GetNodeFullName(assemblyName, nodeID);
      }
      if (assemblyName == null || nodeID == null)
        return;

      try
      {
        // The name is resolved again here, so identifiers preset on the fields are also
        // normalised.
        nodeID = GetNodeFullName(assemblyName, nodeID);
        customNodeAsync = _receiver.GetCustomNodeAsync(assemblyName, nodeID);
        if (customNodeAsync == null)
          throw new Exception("The specified node doesn't exist in the plugin.");
        customNodeAsync.Description = Northwoods.GoXam.Model.XHelper.Read("NodeDescription", e, "");
        customNodeAsync.StartProperty = new CustomNodeAsync.StartHandler(Start);
        customNodeAsync.StopProperty = new CustomNodeAsync.StopHandler(Stop);
        InitializePluginNode(customNodeAsync);
      }
      catch (Exception ex)
      {
        // On failure the node is flagged, removed from the plugin list, marked in the global
        // all-loaded flag and logged with the requested file name.
        loadingHasFailed = true;
        GlobalVariables.pluginsNodes.Remove(this);
        ControlIO.Instance.allPluginNodesLoadedSuccessfully = false;
        _receiver.WriteLoggerError(string.Format(Resources.Error_Loading_Plugin, ControlIO.Instance.requestedOpenFile, assemblyName, nodeID, ex.Message), ex);
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the current token source is disposed; the plugin instance is left to ExitNode.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposed)
        return;
      sourceCancel?.Dispose();
      disposed = true;
    }

    /// <summary>
    /// Captured from whichever thread first initialises the class.
    /// </summary>
    private static readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
    private static readonly ILog log = LogManager.GetLogger(typeof (InternalCustomNodeAsync));

    public enum CustomNodeAsyncStatus
    {
      Stopped = 0,
      Started = 1,
    }
  }
}
