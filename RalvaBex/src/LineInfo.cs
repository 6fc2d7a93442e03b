namespace RalvaBex
{
    /// <summary>
    /// One plotted line: its view, data set, line number and the point ids behind its points.
    /// </summary>
    public class LineInfo
    {
        public int View;
        public int DataSet;
        public int LineNo;
        public int[] pointids;
        public SelectedDatabase selectedDatabase;
    }
}
