/*
 * Classifies a task as Normal (0), Charge (1) or DisCharge (2).
 */
namespace RalvaBex.Configs
{
    public enum TaskType
    {
        Normal,
        Charge,
        DisCharge
    }
}
