/*
 * Scans a folder tree for plug-in DLLs on a background thread, keeps only assemblies whose public
 * key token matches a fixed byte array, and builds plug-in records from the custom attributes of
 * their concrete classes. PluginLoader runs LoadPluginsOperation in a BackgroundWorker, which
 * passes per-file failures as progress messages to the logger and returns its collections in a
 * positional list. On success, the completed handler copies that list into GlobalVariables and
 * raises PluginsLoaded with the tree items. The InternalSocket subclasses further down adapt typed
 * sockets (DateTime, double, float, int) to a common double read/write interface.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using System.Collections.Generic;

using ControlIO.Plugins;

using RG.ControlIO.Types;
using RG.ControlIO.Properties;
using RG.ControlIO.Global;
using RG.ControlIO.CommonClasses;

using Xceed.Wpf.Toolkit;

namespace RG.ControlIO.Nodes.Plugins
{
    /// <summary>
    /// Owns one BackgroundWorker, so only one load can run at a time; its results reach callers
    /// through GlobalVariables and the PluginsLoaded event.
    /// </summary>
    class PluginLoader
    {
        /// <summary>
        /// Full display name to assembly, filled by the scan and read by the AssemblyResolve
        /// handler; stays null until the first scan finishes its file pass.
        /// </summary>
        public IDictionary<string, Assembly> FoundAssemblies { get; private set; }

        /// <summary>
        /// Runs the scan off the calling thread; when started from the WPF UI thread, the progress
        /// and completion handlers run back on that thread.
        /// </summary>
        readonly BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// Carries the navigation tree entries built by the load to PluginsLoaded subscribers.
        /// </summary>
        public class PluginsLoadedEventArgs : EventArgs
        {
            public ICollection<PluginTreeItemId>  PluginInfo { get; set; }
        }

        /// <summary>
        /// Raised only after a load that was neither cancelled nor failed, once the GlobalVariables
        /// fields are already set.
        /// </summary>
        public event EventHandler<PluginsLoadedEventArgs> PluginsLoaded;

        public PluginLoader()
        {
            // The handler is on the process-wide AppDomain, so it also answers failed resolutions
            // that have nothing to do with plug-ins, by returning null.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            // Progress reporting must be enabled, or every ReportProgress call in
            // LoadPluginsOperation would throw InvalidOperationException.
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            worker.ProgressChanged += worker_ProgressChanged;
        }

        /// <summary>
        /// Lets plug-in dependencies that the runtime cannot find on its own be satisfied from the
        /// DLLs found in the scan folder.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (FoundAssemblies == null)
            {
                return null;
            }

            // The lookup is by exact string, so it only hits when the requested name matches the
            // AssemblyName.FullName stored by the scan, version, culture and token included.
            if (!FoundAssemblies.ContainsKey(args.Name))
            {
                return null;
            }

            return FoundAssemblies[args.Name];
        }

        // Worker
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The local worker shadows the field; both refer to the same BackgroundWorker here.
            BackgroundWorker worker = sender as BackgroundWorker;

            string path = e.Argument as string;

            // Any exception thrown inside LoadPluginsOperation escapes DoWork and reaches the
            // completed handler as e.Error rather than as a result.
            e.Result = LoadPluginsOperation(worker, path);

            // LoadPluginsOperation never checks for cancellation, so a requested cancel does not
            // stop the scan; it only marks the run cancelled so the results are discarded.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
            }
        }

        private void worker_RunWorkerCompleted(object sender,
                                               RunWorkerCompletedEventArgs e)
        {
            // A failed or cancelled run leaves the previous GlobalVariables values and raises no
            // event.
            if (!e.Cancelled && e.Error == null)
            {
                List<object> result = e.Result as List<object>;

                // The indexes must match the Add order in LoadPluginsOperation. A mismatched cast
                // yields null instead of throwing. The plug-in tree reads its modules, the
                // categories, from assembliesOfPluginsList.
                GlobalVariables.assemblies = result[0] as ICollection<Assembly>;
                GlobalVariables.pluginsList = result[1] as Dictionary<string, PluginInfo>;
                GlobalVariables.assembliesOfPluginsList = result[2] as List<string>;
                GlobalVariables.categoriesOfPluginsList = result[2] as List<string>;
                ICollection<PluginTreeItemId> pluginInfo = result[4] as ICollection<PluginTreeItemId>;

                // Subscribers get the same tree collection object the worker built; no copy is
                // made.
                var args = new PluginsLoadedEventArgs();
                args.PluginInfo = pluginInfo;
                if (PluginsLoaded != null)
                    PluginsLoaded(this, args);
            }
        }

        /// <summary>
        /// Every per-file and per-type error from the scan arrives here as a text line; the
        /// percentage in e.ProgressPercentage is not used.
        /// </summary>
        private void worker_ProgressChanged(object sender,
                                            ProgressChangedEventArgs e)
        {
            string progressReport = e.UserState as string;

            ControlIO.Instance.WriteLoggerInfo(progressReport);
        }

        /// <summary>
        /// Calling this while a previous load is still running throws InvalidOperationException
        /// from BackgroundWorker.
        /// </summary>
        public void LoadPluginsAsync(string path)
        {
            worker.RunWorkerAsync(path);
        }

        /// <summary>
        /// Does two passes: first it loads and filters every DLL, then it reads types and
        /// attributes from the kept assemblies. A non-existent or unreadable folder returns the
        /// five empty collections, so the completed handler still publishes empty results.
        /// </summary>
        private object LoadPluginsOperation(BackgroundWorker bw, string path)
        {
            List<object> result = new List<object>();

            // Assemblies
            List<Assembly> assemblies = new List<Assembly>();

            // Plugins information
            Dictionary<string, PluginInfo> plugins = new Dictionary<string, PluginInfo>();

            // Category information
            List<string> categories = new List<string>();

            // Subcategory information
            List<string> subcategories = new List<string>();

            // Plugin navigation tree information
             List<PluginTreeItemId> treeItemsID = new List<PluginTreeItemId>();

            // The completed handler reads these by position, so this Add order is the contract
            // between the two methods.
            result.Add(assemblies);
            result.Add(plugins);
            result.Add(categories);
            result.Add(subcategories);
            result.Add(treeItemsID);

            // Found assemblies
            SortedDictionary<string, Assembly> found_assemblies =
                   new SortedDictionary<string, Assembly>();

            //Assembly public key
            byte[] cpm_public_key = new byte[] { 0x00, 0x00, 0x00, 0x00,
                                                0x00, 0x00, 0x00, 0x00 };

            // Assembly name
            string assembly_name = "";

            // Error message
            string error_message;

            // Number of custom nodes
            int numCustomNodes = 0;

            if (!Directory.Exists(path))
                return result;

            string[] filesToFind;
            try
            {
                // Searches every subfolder, so assemblies in nested folders are loaded too, and
                // the list may contain files that are not .NET assemblies at all.
                filesToFind = Directory.GetFiles(path, "*.dll", SearchOption.AllDirectories);
            }
            catch (Exception) { return result; }

            foreach (string file in filesToFind) {
                try
                {

                    // Reads the identity from the file without loading it, so the name check below
                    // can skip a file before Assembly.LoadFile runs.
                    AssemblyName an = AssemblyName.GetAssemblyName(file);

                    // The shared plug-in library is skipped by simple name, so it never enters the
                    // assembly list or the type scan.
                    if (an.Name == "ControlIO.Plugins")
                    {
                        continue;
                    }

                    Assembly assembly = Assembly.LoadFile(file);
                    if (assembly != null)
                    {

                        // The public key token is your unique key for the assembly.
                        // The public key is declared on the AssemblyInfo of the main file.
                        // Public key token is needed to avoid code execution from unwanted sources.
                        // This will assure nobody else except you can execute code.
                        var key_token = assembly.GetName().GetPublicKeyToken();
                        // An assembly whose token differs from cpm_public_key in length or in any
                        // byte is skipped silently, with no progress message.
                        if (!key_token.SequenceEqual(cpm_public_key))
                        {
                            continue;
                        }

                        // If a second file has the same full name, the dictionary Add below throws
                        // after this Add has run, so the assembly stays in the list but the
                        // failure is still reported.
                        assemblies.Add(assembly);
                        found_assemblies.Add(an.FullName, assembly);
                    }
                }
                catch (Exception ex)
                {
                    // A file that is not a .NET assembly is expected in a recursive *.dll search
                    // and is skipped without a report; any other failure is reported.
                    if (ex.HResult == -2146234344)//bad file format, not a .Net assembly
                        continue;
                    else
                    {
                        // Reports the path relative to the scan folder; for example, a folder of
                        // C:\p and a file of C:\p\sub\x.dll gives \sub\x.dll.
                        var currFile = file.Substring(Path.GetFullPath(path).Length);
                        bw.ReportProgress(0, currFile + "...Failed: " + ex.Message);
                    }
                }
            }

            // Published before GetTypes runs below, so dependency resolution triggered by GetTypes
            // can already find assemblies from the same folder.
            FoundAssemblies = found_assemblies;

            // Progress is (i + 1) / numAssemblies * 100; with 4 assemblies, errors for the second
            // one (i = 1) report 50. An empty list never enters the loop, so there is no division
            // by zero.
            int numAssemblies = assemblies.Count;
            int i = 0;
            foreach (Assembly assembly in assemblies)
            {
                assembly_name = assembly.FullName;
                assembly_name = assembly_name.Substring(0, assembly_name.IndexOf(",", 0));

                Type[] types = null;

                try
                {
                    // GetTypes can fail when dependencies are missing; the whole assembly is then
                    // skipped and i is advanced by hand, because the continue bypasses the
                    // increment at the end of the loop.
                    types = assembly.GetTypes();
                }
                catch (Exception ex)
                {

                    bw.ReportProgress((int)((double)(i + 1) / numAssemblies * 100), assembly_name + "...Failed: " + ex.Message);
                    i++;
                    continue;

                }

                foreach (Type type in types)
                {
                    // Only concrete classes can be instantiated by Activator below, so interfaces
                    // and abstract classes are not examined.
                    if (!type.IsInterface && !type.IsAbstract && type.IsClass)
                    {
                        PluginInfo plugin_info = new PluginInfo();
                        string c_name = "";
                        plugin_info.AssemblyFileName = assembly_name;
                        plugin_info.Location = assembly.Location;
                        Attribute[] custom_attrs = null;
                        try
                        {
                            // Inherited attributes are excluded, so a plug-in class must declare
                            // Name itself even if a base class has one.
                            custom_attrs = Attribute.GetCustomAttributes(type, false);
                        }
                        catch
                        {
                            bw.ReportProgress((int)((double)(i + 1) / numAssemblies * 100), assembly_name + "...Error: Could not get attributes for " + type.ToString());
                            continue;
                        }
                        foreach (Attribute attribute in custom_attrs)
                        {

                            // Category, SubCategory and Name values are upper-cased, so names
                            // differing only in case merge; if a type has an attribute twice, the
                            // last one read wins.
                            if (attribute is Category)
                            {
                                Category c_attr = (Category)attribute;
                                plugin_info.CategoryAttrib = c_attr.GetName().ToUpper();

                                // Categories are de-duplicated, while subcategories are appended
                                // every time and may repeat.
                                if (!categories.Contains(plugin_info.CategoryAttrib))
                                    categories.Add(plugin_info.CategoryAttrib);
                            }
                            else if (attribute is SubCategory)
                            {
                                SubCategory c_subcat = (SubCategory)attribute;
                                plugin_info.SubCategoryAttrib = c_subcat.GetName().ToUpper();
                                subcategories.Add(plugin_info.SubCategoryAttrib);
                            }
                            else if (attribute is Name)
                            {
                                plugin_info.NodeNameAttrib = ((Name)attribute).GetName().ToUpper();
                            }
                            else if (attribute is Documentation)
                            {
                                plugin_info.Documentation = ((Documentation)attribute).GetName();
                            }
                                
                        }

                        // The Name attribute is what makes a class a plug-in; classes without it
                        // get no ID and no tree item.
                        if (plugin_info.NodeNameAttrib != string.Empty &&
                            plugin_info.NodeNameAttrib != null)
                        {

                            try
                            {
                                // A named class that derives from neither base type gets no
                                // instance but still continues to validation with both instance
                                // fields unset.
                                if (type.IsSubclassOf(typeof(global::ControlIO.Plugins.CustomNode)))
                                {
                                    plugin_info.NodeInstance = (global::ControlIO.Plugins.CustomNode)Activator.CreateInstance(type);
                                }
                                else if (type.IsSubclassOf(typeof(global::ControlIO.Plugins.CustomNodeAsync)))
                                {
                                    plugin_info.NodeInstanceAsync = (global::ControlIO.Plugins.CustomNodeAsync)Activator.CreateInstance(type);
                                }
                            }
                            catch
                            {
                                bw.ReportProgress((int)((double)(i + 1) / numAssemblies * 100), assembly_name + "...Error: Could not create plugin instance for " + type.ToString());
                                continue;
                            }
                            // IDs are taken before validation, so a type rejected by
                            // ValidateLoadPlugins still uses up a number and the IDs in the tree
                            // can skip values.
                            plugin_info.CustomNodeID = numCustomNodes;
                            plugin_info.InstancesCounter = 0;
                            numCustomNodes++;

                            // Get the Class Name
                            c_name = type.FullName;
                            // Takes the text after the last dot, so "A.B.MyNode" gives "MyNode", a
                            // nested "A.Outer+Inner" gives "Outer+Inner", and a name with no dot
                            // is kept whole.
                            plugin_info.ClassName = type.FullName.Substring(type.FullName.LastIndexOf(".") + 1);

                            // We need to validate existence of attributes, mostly for altered/hacked plugins.
                            if (Utils.ValidateLoadPlugins(c_name, plugin_info, plugins, out error_message))
                            {
                                try
                                {
                                    // Keyed by namespace-qualified type name, so the same class in
                                    // two assemblies collides here.
                                    plugins.Add(c_name, plugin_info);
                                }
                                catch (Exception ex)
                                {
                                    if (ex.HResult == -2147024809)//Item Exist
                                    {
                                        bw.ReportProgress((int)((double)(i + 1) / numAssemblies * 100), string.Format(Resources.Error_Loading_Plugins_Duplicate_Classes, c_name, plugin_info.AssemblyFileName));
                                    }
                                    else
                                    {
                                        // Any other failure ends the whole scan; it surfaces as
                                        // e.Error and the completed handler publishes nothing.
                                        throw new ArgumentException(string.Format(Resources.Generic_Error_Loading_Assembly,ex.Message));
                                    }
                                }

                                // The tree item points back to the plug-in record only through
                                // CustomNodeID and shows the upper-cased node name.
                                PluginTreeItemId pluginTree = new PluginTreeItemId();

                                pluginTree.CustomNodeID = plugin_info.CustomNodeID;
                                pluginTree.ItemDescription = plugin_info.NodeNameAttrib;
                                treeItemsID.Add(pluginTree);
                            }
                            else
                            {
                                bw.ReportProgress((int)((double)(i + 1) / numAssemblies * 100), assembly_name + "...Error: " + error_message);
                            }
                        }
                    }
                }
                i++;
            }

            // The same list object is returned whether or not any plug-ins were found.
            return result;
        }
    }

    /// <summary>
    /// Exposes a DateTime input socket as a double holding its tick count.
    /// </summary>
    internal class InternalSocketDateTimeIn : InternalSocket
    {
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(typeof(InternalSocketDateTimeIn));

        public SocketDateTimeInput Socket { get; set; }

        /// <summary>
        /// The setter skips the socket's setter when the value is unchanged; a null Socket makes
        /// both accessors throw.
        /// </summary>
        public DateTime Value
        {
            get { return Socket.Value; }
            set
            {
                if (Socket.Value != value)
                    Socket.Value = value;
            }
        }

        /// <summary>
        /// The double is truncated to a whole tick count; a value outside the DateTime tick range
        /// throws, which is only logged, and the socket keeps its old value.
        /// </summary>
        public override void WriteDouble(double value)
        {
            try
            {
                Value = new DateTime((long)value);
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Tick counts above 2^53 cannot all be held exactly in a double, so a value written back
        /// through WriteDouble may land a few ticks away from the one read.
        /// </summary>
        public override double ReadDouble()
        {
            return Value.Ticks;
        }
    }
    internal class InternalSocketDateTimeOut : InternalSocket
    {
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(typeof(InternalSocketDateTimeOut));

        public SocketDateTimeOutput Socket { get; set; }

        public DateTime Value
        {
            get { return Socket.Value; }
            set
            {
                if (Socket.Value != value)
                    Socket.Value = value;
            }
        }

        public override void WriteDouble(double value)
        {
            try
            {
                Value = new DateTime((long)value);
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        public override double ReadDouble()
        {
            return Value.Ticks;
        }

    }
    /// <summary>
    /// Passes the double straight through; the try only catches failures from the socket setter,
    /// such as a null Socket.
    /// </summary>
    public class InternalSocketDoubleOut : InternalSocket
    {
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(typeof(InternalSocketDoubleOut));

        public SocketDoubleOutput Socket { get; set; }

        public double Value
        {
            get { return Socket.Value; }
            set
            {
                if (Socket.Value != value)
                    Socket.Value = value;
            }
        }

        public override void WriteDouble(double value)
        {
            try
            {
                Value = value;
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        public override double ReadDouble()
        {
            return Value;
        }
    }
    /// <summary>
    /// Narrows to float; Convert.ToSingle does not throw, so magnitudes beyond the float range
    /// become infinity and small differences between doubles can collapse to the same float.
    /// </summary>
    internal class InternalSocketFloatIn : InternalSocket
    {
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(typeof(InternalSocketFloatIn));

        public SocketFloatInput Socket { get; set; }

        public float Value
        {
            get { return Socket.Value; }
            set
            {
                if (Socket.Value != value)
                    Socket.Value = value;
            }
        }

        public override void WriteDouble(double value)
        {
            try
            {
                Value = Convert.ToSingle(value);
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Widening float to double is exact, so this returns precisely the stored socket value.
        /// </summary>
        public override double ReadDouble()
        {
            return Value;
        }
    }
    internal class InternalSocketFloatOut : InternalSocket
    {
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(typeof(InternalSocketFloatOut));

        public SocketFloatOutput Socket { get; set; }

        public float Value
        {
            get { return Socket.Value; }
            set
            {
                if (Socket.Value != value)
                    Socket.Value = value;
            }
        }

        public override void WriteDouble(double value)
        {
            try
            {
                Value = Convert.ToSingle(value);
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        public override double ReadDouble()
        {
            return Value;
        }
    }

    /// <summary>
    /// Exposes an int input socket through the double interface used by the other InternalSocket
    /// types.
    /// </summary>
    internal class InternalSocketIntIn : InternalSocket
    {
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(typeof(InternalSocketIntIn));

        public SocketIntInput Socket { get; set; }

        public int Value
        {
            get { return Socket.Value; }
            set
            {
                if (Socket.Value != value)
                    Socket.Value = value;
            }
        }

        public override void WriteDouble(double value)
        {
            try
            {
                // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 becomes
                // 2 and 3.5 becomes 4; NaN or values outside the int range throw
                // OverflowException, which is logged, and the socket keeps its old value.
                Value = Convert.ToInt32(value);
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        public override double ReadDouble()
        {
            return Value;
        }
    }
    /// <summary>
    /// Same conversion rules as InternalSocketIntIn, applied to an int output socket.
    /// </summary>
    internal class InternalSocketIntOut : InternalSocket
    {
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(typeof(InternalSocketIntOut));

        public SocketIntOutput Socket { get; set; }

        public int Value
        {
            get { return Socket.Value; }
            set
            {
                if (Socket.Value != value)
                    Socket.Value = value;
            }
        }

        public override void WriteDouble(double value)
        {
            try
            {
                Value = Convert.ToInt32(value);
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        public override double ReadDouble()
        {
            return Value;
        }
    }
}
