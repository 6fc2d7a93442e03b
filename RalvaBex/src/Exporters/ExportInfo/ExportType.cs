/*
 * Seven export sources, from Selected at 0 through UserDefined at 6.
 */
using RalvaBex.DropDownHandler;
using System.Windows.Forms;

namespace RalvaBex.Exporters.ExportInfo
{
    public enum ExportType
    {
        Selected,
        InView,
        Fit,
        FitError,
        Modeled,
        Harmonics,
        UserDefined

    }
}
