namespace RalvaBex.DropDownHandler
{
    /// <summary>
    /// Dual variants add a second axis; threeD variants plot in three dimensions.
    /// </summary>
    public enum DropdownProjection
    {
        separate,
        combined,
        separatedual,
        combineddual,
        threeDseparate,
        threeDcombined,
        // names used by PlotGraph.HandleTitles for the separate kinds and the combined kind
        all = separate,
        column = separatedual,
        row = threeDseparate,
        combinedcomplex = threeDcombined
    }
}
