/*
 * Builds analog-input data transforms from the data options stored with a measurement's method.
 * GetDefaultDatatransformList loads the method and, unless it is a cycliscan method, creates a
 * list for FillAnalogTransformFromMethod to append three transforms to. FillTransform fills each
 * transform, and HasPlot2 decides whether it reads the second or the first coefficient set.
 */
using RalvaBex.Methods;
using RalvaBex.Methods.Service;
using CyvaLix;
using CyvaLix.DataTransform.Interfaces;
using static CyvaLix.Database;
using MethodParameter = RalvaBex.Methods.MethodParameter;


namespace RalvaBex.DataTransform
{
    public static class DatatransformService
    {
        public static bool FillAnalogTransformFromMethod(IDataTransformList transformList, BaseMethod method)
        {
            if (method.MethodParameters.ContainsParam(MethodStrings.DataOptions))
            {
                MethodParameter dataOptions = method.MethodParameters.ParamByName(MethodStrings.DataOptions);
                // Transforms are appended only when an A_Transform sub-parameter exists; otherwise
                // the list stays empty.
                if (dataOptions.SubParameters.ContainsParam(MethodStrings.A_Transform))
                {
                    // Each Add yields a new entry, so entries follow this order. Potential uses
                    // index 1, while Current and AnalogOut_WE2_E both use index 2.
                    FillTransform(dataOptions, 1, Column.Potential, transformList.Add());
                    FillTransform(dataOptions, 2, Column.Current, transformList.Add());
                    FillTransform(dataOptions, 2, Column.AnalogOut_WE2_E, transformList.Add());
                }
            }
            return false;
        }

        public static IDataTransformList GetDefaultDatatransformList(int dbHash, int measurementId)
        {
            // Stays null for cycliscan methods, so callers get null rather than an empty list.
            IDataTransformList transformList = null;
            DefaultMethod method = MethodService.GetMethodFromDB(dbHash, measurementId);

            if (!MethodService.IsCycliscanMethod(method))
            {
                transformList = Database.CreateDatatransformList();
                FillAnalogTransformFromMethod(transformList, method);
            }

            return transformList;
        }

        private static void FillTransform(MethodParameter dataOptions, int Id, Column target, IDataTransform transform)
        {
            // Example: with AnalogInputData IntValue 2 and the Plot_2 entry indexed [2] true,
            // index 2 reads A_A2, A_B2, A_C2 and A_Transform2, while index 1 checks the entry
            // indexed [1].
            if (HasPlot2(dataOptions, Id))
            {
                transform.A = (float)dataOptions.SubParameters.ParamByName(MethodStrings.A_A2).DoubleValue;
                transform.B = (float)dataOptions.SubParameters.ParamByName(MethodStrings.A_B2).DoubleValue;
                transform.C = (float)dataOptions.SubParameters.ParamByName(MethodStrings.A_C2).DoubleValue;
                transform.transformType = Database.GetDatatransformType(dataOptions.SubParameters.ParamByName(MethodStrings.A_Transform2).StringValue);
            }
            else
            {
                transform.A = (float)dataOptions.SubParameters.ParamByName(MethodStrings.A_A).DoubleValue;
                transform.B = (float)dataOptions.SubParameters.ParamByName(MethodStrings.A_B).DoubleValue;
                transform.C = (float)dataOptions.SubParameters.ParamByName(MethodStrings.A_C).DoubleValue;
                transform.transformType = Database.GetDatatransformType(dataOptions.SubParameters.ParamByName(MethodStrings.A_Transform).StringValue);
            }
            transform.targetColumn = target;
            // The analog column is the input, and y and z both point at the target column.
            transform.x = Column.Analog;
            transform.y = target;
            transform.z = target;
        }

        private static bool HasPlot2(MethodParameter dataOptions, int Id)
        {
            if (!dataOptions.SubParameters.ContainsParam(MethodStrings.AnalogInputData))
                return false;

            MethodParameter analogInputData = dataOptions.SubParameters.ParamByName(MethodStrings.AnalogInputData);
            // The IntValue check runs first, so the Plot_2 entry is looked up only when IntValue
            // is at least Id. A missing AnalogInputData selects the first set.
            return analogInputData.IntValue >= Id && analogInputData.SubParameters.ParamByName(string.Format("{0}[{1}]", MethodStrings.Plot_2, Id)).BoolValue;
        }
    }
}
