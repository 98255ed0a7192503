namespace RG.ControlIO.Types
{
    /// <summary>
    /// A plugin node listed by the loader: its ID and the name shown in the palette.
    /// </summary>
    public class PluginTreeItemId
    {
        public int CustomNodeID;
        public string ItemDescription;
    }
}
