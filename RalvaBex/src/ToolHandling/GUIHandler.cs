namespace RalvaBex.ToolHandling
{
    /// <summary>
    /// Values ToolHandler.DisplayOptions is compared with. The plain program runs with
    /// DisplayOptions 2, so the per-area axis labels of the analyse tool stay off.
    /// </summary>
    static class GUIHandler
    {
        public static class DisplayOptions
        {
            public const int ShowAnalyseTool = 1;
        }
    }
}
