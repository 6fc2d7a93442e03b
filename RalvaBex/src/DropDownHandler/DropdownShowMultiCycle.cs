/*
 * Nineteen multicycle show choices, from Default at 0 to dQdE at 18; the numbering differs from
 * ShowTypes, so IE is 1 here but 4 there.
 */
namespace RalvaBex.DropDownHandler
{
    public enum DropdownShowMultiCycle
    {
        Default,
        IE,
        QE,
        EAn1,
        EAn2,
        EP,
        RsCs,
        EIS,
        Energy,
        Capacitance,
        Energy_efficiency,
        Charge_efficiency,
        EISfit,
        Osc,
        Capacity,
        Capacity_Weight,
        Capacity_Vol,
        EISfitpar,
        dQdE
    }
}
