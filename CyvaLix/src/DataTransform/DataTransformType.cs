/*
 * Selects the formula AnalogTransformService applies; _none returns y unchanged.
 */
using CyvaLix.DataTransform.Class;
using CyvaLix.DataTransform.Service;

namespace CyvaLix.DataTransform
{
    public enum DataTransformType
    {
        _none,
        _translin,
        _transexp,
        _trans10exp,
        _translinX
    };
}
