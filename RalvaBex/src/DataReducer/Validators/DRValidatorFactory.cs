/*
 * Builds a new validator for a reducer type by reflection on each call, using the mapped type or
 * BaseDataReducerValidator when the reducer type has no entry.
 */
using System;
using System.Collections.Generic;

namespace RalvaBex.DataReducer.Validators
{
    public static class DRValidatorFactory
    {
        /// <summary>
        /// The empty array selects the public parameterless constructor, so every mapped validator
        /// type needs one.
        /// </summary>
        static readonly Type[] ConstructorTypes = new Type[] { };

        static readonly Type DefaultValidator = typeof(BaseDataReducerValidator);

        static readonly Dictionary<DataReducerType, Type> ValidatorConfig =
            new Dictionary<DataReducerType, Type>()
            {
                { DataReducerType.drBaseDataReducer, typeof(BaseDataReducerValidator) }
            };

        public static BaseDataReducerValidator GetValidator(DataReducerType reducerType)
        {
            var type = (ValidatorConfig.TryGetValue(reducerType, out Type element)) ? element : DefaultValidator;
            var ctor = type.GetConstructor(ConstructorTypes);
            // The cast requires the mapped type to derive from BaseDataReducerValidator.
            return (BaseDataReducerValidator)ctor.Invoke(new object[] { });
        }
    }
}
