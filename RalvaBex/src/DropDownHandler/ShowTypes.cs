/*
 * Twenty show types, from Default at 0 to dQdE at 19; the order differs from both dropdown show
 * enums, so IE is 4 here, 2 in basic and 1 in multicycle.
 */
namespace RalvaBex.DropDownHandler
{
    public enum ShowTypes
    {
        Default,
        EI,
        tI,
        tE,
        IE,
        QE,
        EAn,
        EP,
        RsCs,
        EIS,
        EISfit,
        EISfitpar,
        Energy,
        Capacitance,
        Energy_efficiency,
        Charge_efficiency,
        Osc,
        Capacity,
        ECap,
        dQdE
    }
}
