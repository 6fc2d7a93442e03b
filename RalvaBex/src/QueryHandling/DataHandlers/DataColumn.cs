/*
 * Names thirty-eight data columns, from Undefined at 0 to DQDE at 37; because Undefined is 0, a
 * default-initialised DataColumn reads as Undefined.
 */
namespace RalvaBex.QueryHandling.DataHandlers
{
    internal enum DataColumn
    {
        Undefined,
        T,
        X,
        Y,
        Z,
        Q,
        Rs,
        Cs,
        An1,
        An2,
        Energy,
        Power,
        F,
        Z1,
        Z2,
        F1,
        F2,
        F3,
        Uc,
        Ud,
        Cd,
        Cd2,
        Qc,
        Qd,
        QcG,
        QdG,
        QcV,
        QdV,
        UserCycle,
        EnergyEfficiency,
        ChargeEfficiency,
        OscI,
        OscE,
        PointID,
        PointIDList,
        Analog,
        RST,
        DQDE
    }

}
