/*
 * Five transforms, with none at 0, then ABY, eABY, tABY and ABYCX.
 */
namespace RalvaBex
{
    public enum TransformType
    {
        none,
        ABY,
        eABY,
        tABY,
        ABYCX
    }
}
