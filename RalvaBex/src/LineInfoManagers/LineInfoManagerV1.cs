/*
 * Concrete line manager that adds nothing to the base class's numbering and lookup.
 */
using RalvaBex.LineInfoManagers;

namespace RalvaBex.LineInfoManagers
{
    class LineInfoManagerV1 : BaseLineInfoManager
    {
        public LineInfoManagerV1()
        {
        }
    }
}
