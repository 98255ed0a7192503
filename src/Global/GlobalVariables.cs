using System.Collections.Generic;
using System.Reflection;

namespace RG.ControlIO.Global
{
    /// <summary>
    /// This class stores the global variable used through the application
    /// </summary>
    public static class GlobalVariables
    {
        #region Properties

        #region Xml

        /// <summary>
        /// xml tag name of main structure
        /// </summary>
        public static string xmlMainTagName;

        #endregion

        #region Colors

        /// <summary>
        /// The default color of digital input nodes
        /// </summary>
        public static string NodeDigitalPortONColor;

        /// <summary>
        /// The color of port with a connection
        /// </summary>
        public static string NodeConnectedPortColor;
        
        /// <summary>
        /// The defaut color of port without a connection
        /// </summary>
        public static string NodeDefaultPortColor;

        /// <summary>
        /// The defaut color of custom nodes
        /// </summary>
        public static string DefaultCustomNodeColor;
        #endregion

        #region UI

        /// <summary>
        /// The application title
        /// </summary>
        public static string ApplicationTitle = CommonClasses.GlobalConstants.Product + " " + CommonClasses.GlobalConstants.ProductVersion;

        #endregion

        #region Nodes Lists

        /// <summary>
        /// The list of nodes of the type input node
        /// </summary>
        public static List<BaseNodeData> sourcesNodes = new List<BaseNodeData>();
        /// <summary>
        /// The list of nodes of the type memory map node used to save configuration settings from the diagram control
        /// </summary>
        public static List<BaseNodeData> memoryMapNodes = new List<BaseNodeData>();
        /// <summary>
        /// The list of nodes of the type custom node
        /// </summary>
        public static List<BaseNodeData> pluginsNodes = new List<BaseNodeData>();

        #endregion

        #region Links Lists

        /// <summary>
        /// The list of links between nodes. This list is saved or loaded on file in order to save the current diagram configuration
        /// </summary>
        public static List<BaseLinkData> sortedLinksList = new List<BaseLinkData>();

        #endregion

        #region Nodes

        /// <summary>
        /// Memory addresses allocated by a given connection. This list is used to optimize the memory allocation
        /// </summary>
        public static List<RG.ControlIO.Types.NodeMemoryProperties> MemAddressesAllocatedByConnect = new List<RG.ControlIO.Types.NodeMemoryProperties>();

        #endregion

        #region Plugins

        /// <summary>
        /// The list of assemblies of custom node plugin .dll loaded at application startup
        /// </summary>
        public static ICollection<Assembly> assemblies = new List<Assembly>();
        /// <summary>
        /// The list of information about each assembli
        /// </summary>
        public static Dictionary<string, RG.ControlIO.Types.PluginInfo> pluginsList = new Dictionary<string, RG.ControlIO.Types.PluginInfo>();
        /// <summary>
        /// The list of assemblies which present a failure at initialization, the plugin cannot be used
        /// </summary>
        public static List<string> assembliesOfPluginsList = new List<string>();
        /// <summary>
        /// The list of available plugins grouped by category
        /// </summary>
        public static List<string> categoriesOfPluginsList = new List<string>();

        #endregion

        #endregion
    }
}
