/*
 * Holds an impedance part number together with its level and charge cycle.
 */
namespace RalvaBex.Handlers
{
    public struct ImpedanceBreakdown
    {
        public int ImpedancePart;
        public int Level;
        public int chargeCycle;
    }

}
