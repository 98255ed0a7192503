using ControlIO.Plugins;

namespace RG.ControlIO.Types
{
    /// <summary>
    /// What the plugin loader found about one plugin node class. Category, subcategory and node
    /// name are upper case.
    /// </summary>
    public class PluginInfo
    {
        public string AssemblyFileName;
        public string Location;
        public string CategoryAttrib;
        public string SubCategoryAttrib;
        public string NodeNameAttrib;
        public string Documentation;
        /// <summary>
        /// Class name without namespace.
        /// </summary>
        public string ClassName;
        /// <summary>
        /// The palette instance; a plugin has a sync or an async one.
        /// </summary>
        public CustomNode NodeInstance;
        public CustomNodeAsync NodeInstanceAsync;
        public int CustomNodeID;
        /// <summary>
        /// Number of nodes of this plugin made since the diagram was cleared or loaded.
        /// </summary>
        public int InstancesCounter;
    }
}
