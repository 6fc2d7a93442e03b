using System;
using System.Collections.Generic;
using System.Linq;

namespace RalvaBex.Methods
{
    public abstract class BaseMethod
    {
        public MethodParameterList MethodParameters;
        /// <summary>
        /// The loop runs backwards so that removing a parameter does not shift the ones still to be
        /// visited. Top-level parameters missing from the settings are removed; missing sub
        /// parameters are kept.
        /// </summary>
        public void Import(Dictionary<string, object> keyValuePairs)
        {
            for (int i = MethodParameters.Count - 1; i >= 0; i--)
            {
                var mp = MethodParameters[i];
                var found = ImportParameter(mp, keyValuePairs);
                if (!found) // remove existing parameter if not found in settings
                {
                    MethodParameters.Remove(mp);
                }

            }

        }

        /// <summary>
        /// Only the first count entries are read. A duplicate key throws from Dictionary.Add.
        /// </summary>
        public void Import(CyvaLix.Database.MethodParameter[] keyValuePairs, int count)
        {
            var dictionary = new Dictionary<string, object>();

            for (int i = 0; i < count; i++)
            {
                dictionary.Add(keyValuePairs[i].Key, keyValuePairs[i].Value);
            }
            Import(dictionary);

        }


        private bool ImportParameter(MethodParameter parameter, Dictionary<string, object> keyValuePairs, string prefix="")
        {
            string paramName = prefix + parameter.Name;
            // The value is written straight into the parameter, so a missing key sets Value to
            // null.
            bool found = keyValuePairs.TryGetValue(paramName, out parameter.Value);

            if (found) // only create sub method parameters if parameter exist
            {
                PrepareSubParameters(parameter);
                if (parameter.SubParameters != null)
                {
                    // Sub parameter keys are dotted paths. Example: Tasks = 2 looks up
                    // "Tasks.<name>[1]" and "Tasks.<name>[2]".
                    string nextPrefix = prefix + parameter.Name + ".";
                    foreach (var subParam in parameter.SubParameters)
                    {
                        ImportParameter(subParam, keyValuePairs, nextPrefix);
                    }
                }
            }

            return found;

        }

        // prepare subparams
        private void PrepareSubParameters(MethodParameter parameter)
        {
            // This builds a new sub list each time, replacing any list already in place, such as
            // the one set in a constructor.
            if (parameter.SubParamType != SubParamFactory.SubParamType.spNone)
            {
                parameter.SubParameters = new MethodParameterList();
                var spl = SubParamFactory.GetSubParamterList(parameter.SubParamType);
                // For a list, the imported value is the item count. Each template sub parameter is
                // cloned count times with a 1-based [i] suffix, and a count of 0 adds no items.
                int count = parameter.isList ? Convert.ToInt32(parameter.Value) : 0;

                foreach (var subParam in spl)
                {
                    if (parameter.isList)
                    {
                        for (int i = 1; i <= count; i++)
                        {
                            var mp = subParam.Clone();
                            mp.Name = subParam.Name + "[" + i.ToString() + "]";
                            parameter.SubParameters.Add(mp);
                        }
                    }
                    else
                    {
                        parameter.SubParameters.Add(subParam.Clone());
                    }
                }
            }
        }



    }

    /// <summary>
    /// Sub parameter list with List of analog input data
    /// </summary>
    class AnalogInputDataSubParamList : MethodParameter
    {
        public AnalogInputDataSubParamList()
        {
            Name = MethodStrings.AnalogInputData;
            isList = true;
            SubParamType = SubParamFactory.SubParamType.spDataOptions;
            SubParameters = new MethodParameterList
            {
                new MethodParameter() {Name = MethodStrings.Id, type = typeof(string), Value="" },
                new MethodParameter() {Name = MethodStrings.Plot_2, type = typeof(bool), Value="" }
            };

        }
    }

    public static class MethodStrings
    {
        public static string DataOptions = "Data Options";
        public static string A_Transform = "A_Transform";
        public static string A_Transform2 = "A_Transform2";
        public static string AnalogInputData = "AnalogInputData";
        public static string Id = "Id";
        public static string Plot_2 = "Plot 2";
        public static string A_A = "A_A";
        public static string A_B = "A_B";
        public static string A_C = "A_C";
        public static string A_A2 = "A_A2";
        public static string A_B2 = "A_B2";
        public static string A_C2 = "A_C2";

        public static string Tasks = "Tasks";
        public static string Method = "Method";
        public static string Technique = "Technique";
        public static string WE4 = "WE4";
        public static string WE32_allchannels = "WE32_allchannels";
        public static string Measure_all_WE = "Measure all WE";
        public static string EISperipheral = "EISperipheral";
        public static string NChannels = "NChannels";
    }

    /// <summary>
    /// Sub parameter list with the data options and the analog input data
    /// </summary>
    public class DataOptionsSubParamList : MethodParameter
    {
        public DataOptionsSubParamList()
        {
            Name = MethodStrings.DataOptions;
            isList = true;
            SubParamType = SubParamFactory.SubParamType.spDataOptions;
            SubParameters = new MethodParameterList
            {
                new MethodParameter() {Name = MethodStrings.A_A, type = typeof(double), Value=0.0f },
                new MethodParameter() {Name = MethodStrings.A_A2, type = typeof(double), Value=0.0f },
                new MethodParameter() {Name = MethodStrings.A_B, type = typeof(double), Value=0.0f },
                new MethodParameter() {Name = MethodStrings.A_B2, type = typeof(double), Value=0.0f },
                new MethodParameter() {Name = MethodStrings.A_C, type = typeof(double), Value=0.0f },
                new MethodParameter() {Name = MethodStrings.A_C2, type = typeof(double), Value=0.0f },
                new MethodParameter() {Name = "A_D", type = typeof(double), Value=0.0f },
                new MethodParameter() {Name = "A_D2", type = typeof(double), Value=0.0f },
                new MethodParameter() {Name = MethodStrings.A_Transform, type = typeof(string), Value="" },
                new MethodParameter() {Name = MethodStrings.A_Transform2, type = typeof(string), Value="" },
                new MethodParameter() {Name = MethodStrings.AnalogInputData, type = typeof(int), isList = true, SubParamType=SubParamFactory.SubParamType.spAnalogInputData, Value=0 }
            };
        }
    }

    /// <summary>
    /// Default method parameter parameter for import of legacy methods
    /// </summary>
    public class DefaultMethod : BaseMethod
    {
        public DefaultMethod()
        {
            MethodParameters = new MethodParameterList
            {
                new MethodParameter() {Name = MethodStrings.Method, type = typeof(string), isList = false, SubParamType=SubParamFactory.SubParamType.spNone },
                new MethodParameter() {Name = MethodStrings.Technique, type = typeof(string), isList = false, SubParamType=SubParamFactory.SubParamType.spNone },
                new MethodParameter() {Name = MethodStrings.Tasks, type = typeof(int), isList = true, SubParamType=SubParamFactory.SubParamType.spTasks },
                new MethodParameter() {Name = MethodStrings.WE4, type = typeof(bool), isList = false, SubParamType=SubParamFactory.SubParamType.spNone },
                new MethodParameter() {Name = MethodStrings.WE32_allchannels, type = typeof(bool), isList = false, SubParamType=SubParamFactory.SubParamType.spWE32 },
                new MethodParameter() {Name = MethodStrings.Measure_all_WE, type = typeof(bool), isList = false, SubParamType=SubParamFactory.SubParamType.spNone },
                new MethodParameter() {Name = MethodStrings.EISperipheral, type = typeof(string), isList = false, SubParamType=SubParamFactory.SubParamType.spNone },
                new MethodParameter() {Name = MethodStrings.DataOptions, type = typeof(string), isList = false, SubParamType=SubParamFactory.SubParamType.spDataOptions },
            };
        }
    }

    /// <summary>
    /// MethodParameter which can be nested with sub parameters, used for storing (legacy) measurement settings
    /// </summary>
    public class MethodParameter
    {
        public string Name;
        public object Value; // value of parameter
        public Type type; // type of parameter
        public bool isList;
        public MethodParameterList SubParameters;
        public SubParamFactory.SubParamType SubParamType;
        public double DoubleValue
        {
            get
            {
                double dbl = 0.0f;
                if (type == typeof(double))
                {
                    dbl = Convert.ToDouble(Value);
                }
                return dbl;
            }
        }
        public string StringValue
        {
            get
            {
                if (Value == null) { return string.Empty; }
                return Value.ToString();
            }
        }
        public bool BoolValue
        {
            get
            {
                if (type != typeof(bool)) { return false; }
                if (Value == null) { return false; }
                return Convert.ToBoolean(Value);
            }
        }
        public int IntValue
        {
            get
            {
                int itr = 0;
                if (type == typeof(int))
                {
                    itr = Convert.ToInt32(Value);
                }
                return itr;
            }
        }
        public MethodParameter Clone()
        {
            // MemberwiseClone already copies every field, and the explicit copies repeat it.
            // SubParameters stays shared with the source until PrepareSubParameters replaces it.
            var res = (MethodParameter)MemberwiseClone();
            res.Name = Name;
            res.Value = Value;
            res.type = type;
            res.isList = isList;
            res.SubParamType = SubParamType;
            return res;
        }


    }

    /// <summary>
    /// <see cref="List{T}"/> of <see cref="MethodParameter"/>
    /// Additional methods to get Parameter by name, and to check if a parameter exists
    /// </summary>
    public class MethodParameterList : List<MethodParameter>
    {
        public MethodParameter ParamByName(string paramName)
        {
            // The name match ignores case. First throws when no parameter matches, so call
            // ContainsParam first.
            return this.First(x => x.Name.ToUpper() == paramName.ToUpper());
        }

        public bool ContainsParam(string paramName)
        {
            return this.Count(x => x.Name.ToUpper() == paramName.ToUpper()) > 0;
        }

    }

    public static class SubParamFactory
    {
        public enum SubParamType
        {
            spNone,
            spTasks,
            spWE32,
            spDataOptions,
            spAnalogInputData
        }

        /// <summary>
        /// Built once per type. Its lists are used only as templates, and callers clone the items
        /// rather than adding them directly.
        /// </summary>
        private static readonly Dictionary<SubParamType, MethodParameter> subparams = new Dictionary<SubParamType, MethodParameter>
        {
           {SubParamType.spTasks, new TaskSubParamList()},
           {SubParamType.spWE32, new WE32SubParamList()},
           {SubParamType.spDataOptions, new DataOptionsSubParamList()},
           {SubParamType.spAnalogInputData, new AnalogInputDataSubParamList()}
        };

        public static List<MethodParameter> GetSubParamterList(SubParamType subParamType)
        {
            // spNone has no entry, so asking for it throws KeyNotFoundException.
            // PrepareSubParameters filters it out beforehand.
            return subparams[subParamType].SubParameters;
        }

    }
}
