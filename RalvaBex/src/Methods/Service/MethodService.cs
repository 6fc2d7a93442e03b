/*
 * Loads a stored measurement's method parameters from the database into a DefaultMethod, and tests
 * whether a method is a CycliScan transient method holding a task list.
 */
using CyvaLix;

namespace RalvaBex.Methods.Service
{
    public static class MethodService
    {
        public static DefaultMethod GetMethodFromDB(int dbHash, int measurementId)
        {
            int paramCnt;
            // The count is read first because it sizes the array that GetMethodParameters fills
            // and that Import is told to read.
            Database.GetMethodParameterCount(dbHash, measurementId, out paramCnt);
            var loadedParams = new Database.MethodParameter[paramCnt];
            Database.GetMethodParameters(dbHash, measurementId, loadedParams);

            DefaultMethod method = new DefaultMethod();
            method.Import(loadedParams, paramCnt);
            return method;
        }

        public static bool IsCycliscanMethod(BaseMethod method)
        {
            return(method.MethodParameters.ContainsParam(MethodStrings.Tasks) && method.MethodParameters.ParamByName(MethodStrings.Method).StringValue == "Transients" && method.MethodParameters.ParamByName(MethodStrings.Technique).StringValue == "CycliScan");
        }
    }
}
