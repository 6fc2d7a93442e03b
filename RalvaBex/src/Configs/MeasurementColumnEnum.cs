/*
 * Names nineteen measurement columns, numbered implicitly from Path at 0 to Subchannel at 18, so
 * reordering members changes each member's numeric value.
 */
namespace RalvaBex.Configs
{
    public enum MeasurementColumnEnum
    {
        Path,
        File,
        Measurement_id,
        Base,
        Serialnumber,
        Channelname,
        X,
        Y,
        Z,
        Devicestate,
        Method,
        Technique,
        Start_time,
        End_time,
        Title,
        Project,
        Operator,
        Filesize,
        Subchannel
    }
}
