namespace RG.ControlIO.CommonClasses
{
    /// <summary>
    /// Whether the diagram runs.
    /// </summary>
    public enum MainState
    {
        Stopped,
        Running
    }
}
