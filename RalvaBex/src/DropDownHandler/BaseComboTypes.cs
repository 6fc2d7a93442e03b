/*
 * Names twenty-two base combo controls, from Mode at 0 to HarmonicsCheck at 21, including paired
 * check and text entries for weight and volume and TransformA to TransformC.
 */
namespace RalvaBex.DropDownHandler
{
    public enum BaseComboTypes
    {
        Mode,
        Show,
        Select_Y2,
        Select_par,
        Select_part,
        Select_task,
        Select_cycle,
        Plotstyle,
        Projection,
        Plottype,
        Channel,
        PointID,
        WeightCheck,
        WeightText,
        VolCheck,
        VolText,
        AnalogChannel,
        TransformDropDown,
        TransformA,
        TransformB,
        TransformC,
        HarmonicsCheck
    }
}
