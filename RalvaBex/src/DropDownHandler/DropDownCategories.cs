/*
 * Static lookup tables that drive the combo controls, plus one factory method that uses them. For
 * each control type they give a label, the class to build, and either the dropdown items (grouped
 * by subtype) or the initial text for a text or check control. GetCombo reads ComboTypes and
 * builds the matching class by reflection. ComboChangeDictionary maps each ComboChangeTriggers
 * value to a ComboTriggerData that groups control types into required, avoided, allowed,
 * contingent and skipped sets. Every table is a static readonly field built once when the class is
 * first used, and several are built from tables declared above them, so declaration order matters.
 */
namespace RalvaBex.DropDownHandler
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RalvaBex;
    using RalvaBex.DropDownHandler;

    /// <summary>
    /// All state lives in static readonly fields that run their initializers once, in textual
    /// order, the first time the class is touched. A duplicate key in any collection initializer
    /// makes Dictionary.Add throw during that step, and the class then fails with
    /// TypeInitializationException on every later use. The readonly modifier only stops the fields
    /// from being reassigned, so the dictionaries, lists and arrays they hold can still be changed
    /// by any caller.
    /// </summary>
    internal static class DropDownCategories
    {
        /// <summary>
        /// Gives the label for each control type. The three check types map to an empty string
        /// because their visible caption is kept in TextBoxDictionary instead. The keys are the
        /// same 22 types that ComboTypes lists, and a type missing here makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        internal static readonly Dictionary<BaseComboTypes, string> DropdownTypesToStringDictionary = new Dictionary<BaseComboTypes, string>
        {
            { BaseComboTypes.Mode, "Mode" },
            { BaseComboTypes.Show, "Show" },
            { BaseComboTypes.Select_par, "Select Parameter" },
            { BaseComboTypes.Select_Y2, "Select Y2" },
            { BaseComboTypes.Select_part, "Select part" },
            { BaseComboTypes.Select_task, "Select task" },
            { BaseComboTypes.Select_cycle, "Select cycle" },
            { BaseComboTypes.Plotstyle, "Plot style" },
            { BaseComboTypes.Projection, "Projection" },
            { BaseComboTypes.Plottype, "Plot type" },
            { BaseComboTypes.Channel, "Channel" },
            { BaseComboTypes.PointID, "Impedance" },
            { BaseComboTypes.WeightCheck, "" },
            { BaseComboTypes.WeightText, "Mass" },
            { BaseComboTypes.VolCheck, "" },
            { BaseComboTypes.VolText, "Volume" },
            { BaseComboTypes.AnalogChannel, "Analog Channel" },
            { BaseComboTypes.TransformDropDown, "Transform Type" },
            { BaseComboTypes.TransformA, "A" },
            { BaseComboTypes.TransformB, "B" },
            { BaseComboTypes.TransformC, "C" },
            { BaseComboTypes.HarmonicsCheck, "" },
        };

        /// <summary>
        /// The keys are PlotTypeStyleTypes values. The display strings reach the Plotstyle dropdown
        /// through PlotstyleDictionary, not the Projection dropdown, whose items come from
        /// ProjectionDictionary.
        /// </summary>
        internal static readonly Dictionary<PlotTypeStyleTypes, string> ProjectionTypeToStringDictionary =
            new Dictionary<PlotTypeStyleTypes, string>
            {
                { PlotTypeStyleTypes.Lines, "Lines" },
                { PlotTypeStyleTypes.LinesDots, "Lines+Dots" },
                { PlotTypeStyleTypes.Dots, "Dots" },
            };


        /// <summary>
        /// Holds the five entries of the simple Show list, which ShowDictionary copies under
        /// ShowSimple. The same ShowTypes key can carry different text here and in the advanced
        /// table: ShowTypes.IE is "IE" here and "I,E" there. So a string shown in one list can't be
        /// looked up in the other table.
        /// </summary>
        internal static readonly Dictionary<ShowTypes, string> ShowSimpleTypeToStringDictionary = new Dictionary<ShowTypes, string>
        {
            { ShowTypes.Default, "Default" },
            { ShowTypes.EI, "EI" },
            { ShowTypes.IE, "IE" },
            { ShowTypes.tI, "tI" },
            { ShowTypes.tE, "tE" },
        };
        /// <summary>
        /// Holds the 17 entries of the advanced Show list, copied by ShowDictionary under
        /// ShowAdvanced. ComboChangeDictionary reads the EIS string from this table to build its
        /// contingentTypes keys, so editing that text changes those keys along with it.
        /// </summary>
        internal static readonly Dictionary<ShowTypes, string> ShowAdvancedTypeToStringDictionary = new Dictionary<ShowTypes, string>
        {
            { ShowTypes.Default, "Default " },
            { ShowTypes.IE, "I,E" },
            { ShowTypes.QE, "Q,E" },
            { ShowTypes.EAn, "E,An" },
            { ShowTypes.EP, "E,P" },
            { ShowTypes.RsCs, "Rs,Cs" },
            { ShowTypes.EIS, "EIS" },
            { ShowTypes.EISfit, "EISfit" },
            { ShowTypes.EISfitpar, "EISfitpar" },
            { ShowTypes.Energy, "Energy" },
            { ShowTypes.Capacitance, "Capacitance" },
            { ShowTypes.Energy_efficiency, "Energy efficiency" },
            { ShowTypes.Charge_efficiency, "Charge efficiency" },
            { ShowTypes.Osc, "Osc" },
            { ShowTypes.Capacity, "Capacity" },
            { ShowTypes.ECap, "E,Capacity" },
            { ShowTypes.dQdE, "dQ/dE" },
        };

        /// <summary>
        /// Each dropdown gets its own table from subtype to item list. Most tables have only a
        /// Default subtype, while Show has ShowSimple and ShowAdvanced.
        /// </summary>
        private static readonly Dictionary<BaseComboSubTypes, List<string>> ModeDictionary = new Dictionary<BaseComboSubTypes, List<string>>
        {
            { BaseComboSubTypes.Default, new List<string> { "Basic", "Multicycle"} }
        };

        /// <summary>
        /// ToList copies the values once, during type initialization, so later edits to the two
        /// Show tables don't reach these lists. The list order follows the dictionary's enumeration
        /// order, which Dictionary does not document as insertion order. This field must stay below
        /// both Show tables: declared above them, it would read a null field and the class would
        /// fail to initialize.
        /// </summary>
        private static readonly Dictionary<BaseComboSubTypes, List<string>> ShowDictionary = new Dictionary<BaseComboSubTypes, List<string>>
        {
            { BaseComboSubTypes.ShowSimple, ShowSimpleTypeToStringDictionary.Values.ToList() },
            { BaseComboSubTypes.ShowAdvanced, ShowAdvancedTypeToStringDictionary.Values.ToList() }
        };

        /// <summary>
        /// Holds six fixed entries. Of the ComboChangeDictionary entries, Task, Cycle and TaskCycle
        /// are the ones that list Select_task, Select_cycle or both as required.
        /// </summary>
        private static readonly Dictionary<BaseComboSubTypes, List<string>> SelectPartDictionary = new Dictionary<BaseComboSubTypes, List<string>>
        {
            { BaseComboSubTypes.Default, new List<string> { "All", "Task", "Cycle", "Task & Cycle", "CHpart", "DCHpart" } }
        };

        /// <summary>
        /// Builds its list from ProjectionTypeToStringDictionary, so it has the same rules as
        /// ShowDictionary: it is a one-time copy in dictionary enumeration order, and it only works
        /// because that table is declared above it.
        /// </summary>
        private static readonly Dictionary<BaseComboSubTypes, List<string>> PlotstyleDictionary = new Dictionary<BaseComboSubTypes, List<string>>
        {
            { BaseComboSubTypes.Default, ProjectionTypeToStringDictionary.Values.ToList() }
        };

        /// <summary>
        /// Holds the four Projection entries, which have no enum behind them, unlike the Plotstyle
        /// and Show lists.
        /// </summary>
        private static readonly Dictionary<BaseComboSubTypes, List<string>> ProjectionDictionary = new Dictionary<BaseComboSubTypes, List<string>>
        {
            { BaseComboSubTypes.Default, new List<string> { "separate", "combined", "separate/dual" , "combined/dual" } }
        };

        /// <summary>
        /// Holds the six Plottype entries. Plottype is never required by the Show EIS choice alone:
        /// in ComboChangeDictionary it appears as a contingent type for Show EIS, as an allowed
        /// type in four entries, and as a required type only in the Impedance entry.
        /// </summary>
        private static readonly Dictionary<BaseComboSubTypes, List<string>> PlottypeDictionary = new Dictionary<BaseComboSubTypes, List<string>>
        {
            { BaseComboSubTypes.Default, new List<string> { "|Z|,Phi", "Rs,Cs ","Z'Z\"", "Y'Y\"", "Z,freq", "Y,freq" } }
        };

        /// <summary>
        /// Holds the Y2 entries, which begin with "no Y2". The Select_Y2 control appears in the
        /// required list of Basic, BasicAnalog and NoY2, and in the avoided list of BasicDefault
        /// and MulticycleDefault.
        /// </summary>
        private static readonly Dictionary<BaseComboSubTypes, List<string>> Y2Dictionary = new Dictionary<BaseComboSubTypes, List<string>>
        {
            { BaseComboSubTypes.Default, new List<string> { "no Y2", "Y2= E", "Y2= I", "Y2= Q", "Y2= Iwe2", "Y2= An" } }
        };

        private static readonly Dictionary<BaseComboSubTypes, List<string>> OscDictionary = new Dictionary<BaseComboSubTypes, List<string>>
        {
            { BaseComboSubTypes.Default, new List<string> { "" } }
        };

        /// <summary>
        /// The transform entries refer to A, B and C. These match the labels
        /// DropdownTypesToStringDictionary gives TransformA, TransformB and TransformC, and those
        /// three text boxes start at "1" through TextBoxDictionary.
        /// </summary>
        private static readonly Dictionary<BaseComboSubTypes, List<string>> TransformDictionary = new Dictionary<BaseComboSubTypes, List<string>>
        {
            { BaseComboSubTypes.Default, new List<string> { "none", "A + B*y", "exp(A + B*y)", "10^(A + B*y)", "A + B*y + C*x" } }
        };

        /// <summary>
        /// Maps each dropdown control type to its subtype table. The keys are exactly the eight
        /// types that ComboTypes maps to DropdownCombo, so indexing with a text or check type
        /// throws KeyNotFoundException. The values are the same List instances held by the private
        /// tables above, not copies, so changing a list read from here changes it for every later
        /// reader.
        /// </summary>
        internal static readonly Dictionary<BaseComboTypes, Dictionary<BaseComboSubTypes, List<string>>> DropDownDictionary = new Dictionary<BaseComboTypes, Dictionary<BaseComboSubTypes, List<string>>>
        {
            { BaseComboTypes.Mode, ModeDictionary },
            { BaseComboTypes.Show, ShowDictionary },
            { BaseComboTypes.Select_Y2, Y2Dictionary },
            { BaseComboTypes.Select_part, SelectPartDictionary },
            { BaseComboTypes.Plotstyle, PlotstyleDictionary },
            { BaseComboTypes.Projection, ProjectionDictionary },
            { BaseComboTypes.Plottype, PlottypeDictionary },
            { BaseComboTypes.TransformDropDown, TransformDictionary },
        };


        /// <summary>
        /// Holds the starting text for each of the 14 types that ComboTypes maps to TextboxCombo or
        /// CheckboxCombo. Numbers are stored as strings, and the check types get their caption
        /// here. As it stands, this table and DropDownDictionary together cover each of the 22 keys
        /// of ComboTypes exactly once.
        /// </summary>
        internal static readonly Dictionary<BaseComboTypes, string> TextBoxDictionary = new Dictionary<BaseComboTypes, string>
        {
            { BaseComboTypes.Select_par, "1" },
            { BaseComboTypes.Select_task, "1" },
            { BaseComboTypes.Select_cycle, "1" },
            { BaseComboTypes.Channel, "1" },
            { BaseComboTypes.PointID, "1" },
            { BaseComboTypes.WeightCheck, "Use Weight" },
            { BaseComboTypes.WeightText, "0" },
            { BaseComboTypes.VolCheck, "Use Volume" },
            { BaseComboTypes.VolText, "0" },
            { BaseComboTypes.AnalogChannel, "1" },
            { BaseComboTypes.TransformA, "1" },
            { BaseComboTypes.TransformB, "1" },
            { BaseComboTypes.TransformC, "1" },
            { BaseComboTypes.HarmonicsCheck, "Show Harmonics" },
        };

        /// <summary>
        /// These are the exact parameter types, in order, that GetCombo asks for.
        /// GetConstructor(Type[]) matches only a public instance constructor with exactly this
        /// signature, and the object array passed to Invoke must list its arguments in this same
        /// order.
        /// </summary>
        private static readonly System.Type[] ConstructorTypes = new[]
        {
            typeof (BaseComboTypes),
            typeof (int),
            typeof (EventHandler<DropdownChangedEventArgs>)
        };

        /// <summary>
        /// Names the class to build for each of the 22 control types. Each type listed here must be
        /// BaseCombo or derive from it, and must have a public constructor matching
        /// ConstructorTypes, or GetCombo fails for that key.
        /// </summary>
        private static readonly Dictionary<BaseComboTypes, Type> ComboTypes = new Dictionary<BaseComboTypes, Type>
        {
            { BaseComboTypes.Mode, typeof(DropdownCombo) },
            { BaseComboTypes.Show, typeof(DropdownCombo) },
            { BaseComboTypes.Select_par, typeof(TextboxCombo) },
            { BaseComboTypes.Select_Y2, typeof(DropdownCombo) },
            { BaseComboTypes.Select_part, typeof(DropdownCombo) },
            { BaseComboTypes.Select_task, typeof(TextboxCombo) },
            { BaseComboTypes.Select_cycle, typeof(TextboxCombo) },
            { BaseComboTypes.Plotstyle, typeof(DropdownCombo) },
            { BaseComboTypes.Projection, typeof(DropdownCombo) },
            { BaseComboTypes.Plottype, typeof(DropdownCombo) },
            { BaseComboTypes.Channel, typeof(TextboxCombo) },
            { BaseComboTypes.PointID, typeof(TextboxCombo) },
            { BaseComboTypes.WeightCheck, typeof (CheckboxCombo) },
            { BaseComboTypes.WeightText, typeof(TextboxCombo) },
            { BaseComboTypes.VolCheck, typeof (CheckboxCombo) },
            { BaseComboTypes.VolText, typeof(TextboxCombo) },
            { BaseComboTypes.AnalogChannel, typeof(TextboxCombo) },
            { BaseComboTypes.TransformDropDown, typeof(DropdownCombo) },
            { BaseComboTypes.TransformA, typeof(TextboxCombo) },
            { BaseComboTypes.TransformB, typeof(TextboxCombo) },
            { BaseComboTypes.TransformC, typeof(TextboxCombo) },
            { BaseComboTypes.HarmonicsCheck, typeof (CheckboxCombo) },
        };

        /// <summary>
        /// Builds the control for one type. It reads the class from ComboTypes, finds its
        /// (BaseComboTypes, int, EventHandler&lt;DropdownChangedEventArgs&gt;) constructor, and
        /// passes type, index and eventFunction through unchanged. Each call builds a new instance
        /// and repeats the reflection lookup.
        /// </summary>
        internal static BaseCombo GetCombo(BaseComboTypes type, int index, EventHandler<DropdownChangedEventArgs> eventFunction)
        {
            // ContainsKey comes before the indexer so that a type missing from the table falls
            // through to the base class instead of throwing KeyNotFoundException.
            if (ComboTypes.ContainsKey(type))
            {
                // For example, GetCombo(BaseComboTypes.Show, 3, handler) finds DropdownCombo,
                // fetches its constructor, and invokes it with {Show, 3, handler}, with the enum
                // and int boxed in the object array. If no matching public constructor exists,
                // GetConstructor returns null and Invoke throws NullReferenceException. An
                // exception thrown inside the constructor arrives wrapped in
                // TargetInvocationException, and a class not derived from BaseCombo makes the cast
                // throw InvalidCastException.
                return (BaseCombo)ComboTypes[type].GetConstructor(ConstructorTypes).Invoke(new object[] { type, index, eventFunction });
            }
            // Any type without a ComboTypes entry gets a plain BaseCombo built with the same three
            // arguments.
            return new BaseCombo(type, index, eventFunction);
        }

        /// <summary>
        /// Keys for ComboChangeDictionary. Each of the 19 members has exactly one entry there, so
        /// the indexer won't throw for any current member, but a new member without an entry would
        /// make it throw.
        /// </summary>
        public enum ComboChangeTriggers
        {
            /// <summary>
            /// Requires Mode, Show (ShowSimple), Select_Y2, Plotstyle and Projection, and avoids
            /// Select_part, Select_cycle and Select_task.
            /// </summary>
            Basic,
            /// <summary>
            /// Has the same entry as Basic, plus AnalogChannel, TransformDropDown and TransformA,
            /// TransformB and TransformC as required types.
            /// </summary>
            BasicAnalog,
            /// <summary>
            /// Requires Select_part with Show as ShowAdvanced. It sets no avoided types, and
            /// Plottype is contingent on Show being "EIS".
            /// </summary>
            Multicycle,
            /// <summary>
            /// TaskCycle, Task and Cycle differ only in their required selectors: TaskCycle
            /// requires both Select_task and Select_cycle, and the other two require one each. All
            /// three leave requiredSubTypes empty, allow Plottype, and make it contingent on Show
            /// "EIS".
            /// </summary>
            TaskCycle,
            Task,
            Cycle,
            /// <summary>
            /// This is the only entry that sets removeSubTypes, to Select_par, which it also
            /// requires. Its skipData lists all three PlotTypeStyleTypes values under Projection,
            /// while the other skip entries list only LinesDots and Dots.
            /// </summary>
            EisFitPar,
            /// <summary>
            /// Capacitance, EnergyEfficiency and ChargeEfficiency have identical entries. Each
            /// requires only the four common controls, avoids the three Select_part, Select_task
            /// and Select_cycle selectors, and skips LinesDots and Dots under Projection.
            /// </summary>
            Capacitance,
            EnergyEfficiency,
            ChargeEfficiency,
            /// <summary>
            /// Requires Select_Y2 and has the same LinesDots and Dots skip under Projection. It
            /// sets no avoided types.
            /// </summary>
            NoY2,
            /// <summary>
            /// Has the same entry as Multicycle, except that Select_part moves from the required
            /// list to the avoided list, along with Select_cycle and Select_task, and there is no
            /// contingent Plottype.
            /// </summary>
            MulticycleNoPart,
            /// <summary>
            /// This is the only entry whose required list includes Plottype. Plottype is also
            /// listed in its allowed types, and no contingent or skip data is set.
            /// </summary>
            Impedance,
            /// <summary>
            /// Has the same entry as Basic, except that Select_Y2 moves from the required list to
            /// the avoided list.
            /// </summary>
            BasicDefault,
            /// <summary>
            /// Has the same required list as Multicycle, but avoids Select_Y2 and sets no
            /// contingent types.
            /// </summary>
            MulticycleDefault,
            /// <summary>
            /// Has the same entry as Multicycle, plus PointID and HarmonicsCheck as required types.
            /// </summary>
            Osc,
            /// <summary>
            /// Cap and ECap both require the weight and volume check and text controls. ECap adds
            /// Select_part and the LinesDots and Dots skip under Projection.
            /// </summary>
            Cap,
            ECap,
            /// <summary>
            /// Has the same entry as Multicycle, plus the analog and transform controls that
            /// BasicAnalog adds to Basic.
            /// </summary>
            MulticycleAnalog,
        }

        /// <summary>
        /// Every entry sets requiredTypes and requiredSubTypes, though some leave requiredSubTypes
        /// empty. Fields an entry leaves out stay null, so a reader must check for null before
        /// using them. Reading a value returns a copy of the struct, but its arrays and
        /// dictionaries are shared, so changing them changes this table. The initializer reads
        /// ShowAdvancedTypeToStringDictionary, so it must stay below that field.
        /// </summary>
        internal static readonly Dictionary<ComboChangeTriggers, ComboTriggerData> ComboChangeDictionary =
            new Dictionary<ComboChangeTriggers, ComboTriggerData>
            {
                {ComboChangeTriggers.Basic, new ComboTriggerData
                {
                    requiredTypes = new[]
                    {
                        BaseComboTypes.Mode,
                        BaseComboTypes.Show,
                        BaseComboTypes.Select_Y2,
                        BaseComboTypes.Plotstyle,
                        BaseComboTypes.Projection,
                    },
                    requiredSubTypes = new Dictionary<BaseComboTypes, BaseComboSubTypes>
                    {
                        {BaseComboTypes.Show, BaseComboSubTypes.ShowSimple },
                    },
                    avoidTypes = new BaseComboTypes[]
                    {
                        BaseComboTypes.Select_part,
                        BaseComboTypes.Select_cycle,
                        BaseComboTypes.Select_task,
                    },
                }},
                {ComboChangeTriggers.BasicAnalog, new ComboTriggerData
                {
                    requiredTypes = new[]
                    {
                        BaseComboTypes.Mode,
                        BaseComboTypes.Show,
                        BaseComboTypes.Select_Y2,
                        BaseComboTypes.Plotstyle,
                        BaseComboTypes.Projection,
                        BaseComboTypes.AnalogChannel,
                        BaseComboTypes.TransformDropDown,
                        BaseComboTypes.TransformA,
                        BaseComboTypes.TransformB,
                        BaseComboTypes.TransformC
                     },
                    requiredSubTypes = new Dictionary<BaseComboTypes, BaseComboSubTypes>
                    {
                        {BaseComboTypes.Show, BaseComboSubTypes.ShowSimple },
                    },
                    avoidTypes = new BaseComboTypes[]
                    {
                        BaseComboTypes.Select_part,
                        BaseComboTypes.Select_cycle,
                        BaseComboTypes.Select_task,
                    },
                }},
                {ComboChangeTriggers.BasicDefault, new ComboTriggerData
                {
                     requiredTypes = new[]
                    {
                        BaseComboTypes.Mode,
                        BaseComboTypes.Show,
                        BaseComboTypes.Plotstyle,
                        BaseComboTypes.Projection,
                    },
                    requiredSubTypes = new Dictionary<BaseComboTypes, BaseComboSubTypes>
                    {
                        {BaseComboTypes.Show, BaseComboSubTypes.ShowSimple }
                    },
                    avoidTypes = new BaseComboTypes[]
                    {
                        BaseComboTypes.Select_Y2,
                        BaseComboTypes.Select_part,
                        BaseComboTypes.Select_cycle,
                        BaseComboTypes.Select_task,
                    },
                }},
                {ComboChangeTriggers.Multicycle, new ComboTriggerData
                {
                     requiredTypes = new[]
                    {
                        BaseComboTypes.Mode,
                        BaseComboTypes.Show,
                        BaseComboTypes.Select_part,
                        BaseComboTypes.Plotstyle,
                        BaseComboTypes.Projection,
                    },
                    requiredSubTypes = new Dictionary<BaseComboTypes, BaseComboSubTypes>
                    {
                        {BaseComboTypes.Show, BaseComboSubTypes.ShowAdvanced }
                    },
                    contingentTypes = new Dictionary<(BaseComboTypes, string), List<BaseComboTypes>>
                    {
                        {
                            (BaseComboTypes.Show, ShowAdvancedTypeToStringDictionary[ShowTypes.EIS]),
                            new List<BaseComboTypes>
                            {
                                BaseComboTypes.Plottype,
                            }
                        }
                    }
                }},

                {ComboChangeTriggers.MulticycleDefault, new ComboTriggerData
                {
                    requiredTypes = new[]
                {
                    BaseComboTypes.Mode,
                    BaseComboTypes.Show,
                    BaseComboTypes.Select_part,
                    BaseComboTypes.Plotstyle,
                    BaseComboTypes.Projection,
                },
                requiredSubTypes = new Dictionary<BaseComboTypes, BaseComboSubTypes>
                {
                    {BaseComboTypes.Show, BaseComboSubTypes.ShowAdvanced },
                },
                avoidTypes = new BaseComboTypes[]
                {
                    BaseComboTypes.Select_Y2,
                },
                }},
                {ComboChangeTriggers.MulticycleNoPart, new ComboTriggerData
                {
                    requiredTypes = new[]
                    {
                        BaseComboTypes.Mode,
                        BaseComboTypes.Show,
                        BaseComboTypes.Plotstyle,
                        BaseComboTypes.Projection,
                    },
                    requiredSubTypes = new Dictionary<BaseComboTypes, BaseComboSubTypes>
                    {
                        {BaseComboTypes.Show, BaseComboSubTypes.ShowAdvanced },
                    },
                    avoidTypes = new BaseComboTypes[]
                    {
                        BaseComboTypes.Select_part,
                        BaseComboTypes.Select_cycle,
                        BaseComboTypes.Select_task,
                    },
                }},
                {ComboChangeTriggers.MulticycleAnalog, new ComboTriggerData
                {
                    requiredTypes = new[]
                    {
                        BaseComboTypes.Mode,
                        BaseComboTypes.Show,
                        BaseComboTypes.Select_part,
                        BaseComboTypes.Plotstyle,
                        BaseComboTypes.Projection,
                        BaseComboTypes.AnalogChannel,
                        BaseComboTypes.TransformDropDown,
                        BaseComboTypes.TransformA,
                        BaseComboTypes.TransformB,
                        BaseComboTypes.TransformC
                    },
                    requiredSubTypes = new Dictionary<BaseComboTypes, BaseComboSubTypes>
                    {
                        {BaseComboTypes.Show, BaseComboSubTypes.ShowAdvanced },
                    },
                    contingentTypes = new Dictionary<(BaseComboTypes, string), List<BaseComboTypes>>
                    {
                        {
                            (BaseComboTypes.Show, ShowAdvancedTypeToStringDictionary[ShowTypes.EIS]),
                            new List<BaseComboTypes>
                            {
                                BaseComboTypes.Plottype
                            }
                        }
                    }
                }},

                {ComboChangeTriggers.Osc, new ComboTriggerData
                {

                    requiredTypes = new[]
                    {
                        BaseComboTypes.Mode,
                        BaseComboTypes.Show,
                        BaseComboTypes.Select_part,
                        BaseComboTypes.PointID,
                        BaseComboTypes.Plotstyle,
                        BaseComboTypes.Projection,
                        BaseComboTypes.HarmonicsCheck,
                    },
                    requiredSubTypes = new Dictionary<BaseComboTypes, BaseComboSubTypes>
                    {
                        {BaseComboTypes.Show, BaseComboSubTypes.ShowAdvanced },
                    },
                    contingentTypes = new Dictionary<(BaseComboTypes, string), List<BaseComboTypes>>
                    {
                        {
                            (BaseComboTypes.Show, ShowAdvancedTypeToStringDictionary[ShowTypes.EIS]),
                            new List<BaseComboTypes>
                            {
                                BaseComboTypes.Plottype
                            }
                        }
                    }
                }},

                {ComboChangeTriggers.TaskCycle, new ComboTriggerData
                {
                    requiredTypes = new[]
                    {
                        BaseComboTypes.Mode,
                        BaseComboTypes.Show,
                        BaseComboTypes.Select_part,
                        BaseComboTypes.Select_task,
                        BaseComboTypes.Select_cycle,
                        BaseComboTypes.Plotstyle,
                        BaseComboTypes.Projection,
                    },
                    requiredSubTypes = new Dictionary<BaseComboTypes, BaseComboSubTypes>
                    {
                    },
                    allowTypes = new[]
                    {
                        BaseComboTypes.Plottype,
                    },
                    contingentTypes = new Dictionary<(BaseComboTypes, string), List<BaseComboTypes>>
                    {
                        {
                            (BaseComboTypes.Show, ShowAdvancedTypeToStringDictionary[ShowTypes.EIS]),
                            new List<BaseComboTypes>
                            {
                                BaseComboTypes.Plottype
                            }
                        }
                    }
                }},
                {ComboChangeTriggers.Task, new ComboTriggerData
                {
                    requiredTypes = new[]
                    {
                        BaseComboTypes.Mode,
                        BaseComboTypes.Show,
                        BaseComboTypes.Select_part,
                        BaseComboTypes.Select_task,
                        BaseComboTypes.Plotstyle,
                        BaseComboTypes.Projection,
                    },
                    requiredSubTypes = new Dictionary<BaseComboTypes, BaseComboSubTypes>
                    {
                    },
                    allowTypes = new[]
                    {
                        BaseComboTypes.Plottype,
                    },
                    contingentTypes = new Dictionary<(BaseComboTypes, string), List<BaseComboTypes>>
                    {
                        {
                            (BaseComboTypes.Show, ShowAdvancedTypeToStringDictionary[ShowTypes.EIS]),
                            new List<BaseComboTypes>
                            {
                                BaseComboTypes.Plottype
                            }
                        }
                    }
                }},
                {
                    ComboChangeTriggers.Cycle, new ComboTriggerData
                    {
                        requiredTypes = new[]
                        {
                            BaseComboTypes.Mode,
                            BaseComboTypes.Show,
                            BaseComboTypes.Select_part,
                            BaseComboTypes.Select_cycle,
                            BaseComboTypes.Plotstyle,
                            BaseComboTypes.Projection,
                        },
                        requiredSubTypes = new Dictionary<BaseComboTypes, BaseComboSubTypes>
                        {
                        },
                        allowTypes = new[]
                        {
                            BaseComboTypes.Plottype,
                        },
                        contingentTypes = new Dictionary<(BaseComboTypes, string), List<BaseComboTypes>>
                        {
                            {
                                (BaseComboTypes.Show, ShowAdvancedTypeToStringDictionary[ShowTypes.EIS]),
                                new List<BaseComboTypes>
                                {
                                    BaseComboTypes.Plottype
                                }
                            }
                        }
                    }
                },
                {
                    ComboChangeTriggers.EisFitPar, new ComboTriggerData
                    {
                        requiredTypes = new[]
                        {
                            BaseComboTypes.Mode,
                            BaseComboTypes.Show,
                            BaseComboTypes.Select_par,
                            BaseComboTypes.Plotstyle,
                            BaseComboTypes.Projection,
                        },
                        requiredSubTypes = new Dictionary<BaseComboTypes, BaseComboSubTypes>
                        {
                        },
                        removeSubTypes = new[] {BaseComboTypes.Select_par},
                        avoidTypes = new BaseComboTypes[]
                        {
                            BaseComboTypes.Select_part,
                            BaseComboTypes.Select_cycle,
                            BaseComboTypes.Select_task,
                        },
                        skipData = new Dictionary<BaseComboTypes, SkipData>
                        {
                            {
                                BaseComboTypes.Projection, new SkipData
                                {
                                    dropdownType = (int)BaseComboSubTypes.Default,
                                    skipTypes = new[]
                                    {
                                        (int)PlotTypeStyleTypes.Lines,
                                        (int)PlotTypeStyleTypes.LinesDots,
                                        (int)PlotTypeStyleTypes.Dots,
                                    }
                                }
                            }
                        }
                    }
                },
                {
                    ComboChangeTriggers.Capacitance, new ComboTriggerData
                    {
                        requiredTypes = new[]
                        {
                            BaseComboTypes.Mode,
                            BaseComboTypes.Show,
                            BaseComboTypes.Plotstyle,
                            BaseComboTypes.Projection,
                        },
                        requiredSubTypes = new Dictionary<BaseComboTypes, BaseComboSubTypes>
                        {
                        },
                        avoidTypes = new BaseComboTypes[]
                        {
                            BaseComboTypes.Select_part,
                            BaseComboTypes.Select_cycle,
                            BaseComboTypes.Select_task,
                        },
                        skipData = new Dictionary<BaseComboTypes, SkipData>
                        {
                            {
                                BaseComboTypes.Projection, new SkipData
                                {
                                    dropdownType = (int)BaseComboSubTypes.Default,
                                    skipTypes = new[]
                                    {
                                        (int)PlotTypeStyleTypes.LinesDots,
                                        (int)PlotTypeStyleTypes.Dots,
                                    }
                                }
                            }
                        }
                    }
                },
                {
                    ComboChangeTriggers.EnergyEfficiency, new ComboTriggerData
                    {
                        requiredTypes = new[]
                        {
                            BaseComboTypes.Mode,
                            BaseComboTypes.Show,
                            BaseComboTypes.Plotstyle,
                            BaseComboTypes.Projection,
                        },
                        requiredSubTypes = new Dictionary<BaseComboTypes, BaseComboSubTypes>
                        {
                        },
                        avoidTypes = new BaseComboTypes[]
                        {
                            BaseComboTypes.Select_part,
                            BaseComboTypes.Select_cycle,
                            BaseComboTypes.Select_task,
                        },
                        skipData = new Dictionary<BaseComboTypes, SkipData>
                        {
                            {
                                BaseComboTypes.Projection, new SkipData
                                {
                                    dropdownType = (int)BaseComboSubTypes.Default,
                                    skipTypes = new[]
                                    {
                                        (int)PlotTypeStyleTypes.LinesDots,
                                        (int)PlotTypeStyleTypes.Dots,
                                    }
                                }
                            }
                        }
                    }
                },
                {
                    ComboChangeTriggers.ChargeEfficiency, new ComboTriggerData
                    {
                        requiredTypes = new[]
                        {
                            BaseComboTypes.Mode,
                            BaseComboTypes.Show,
                            BaseComboTypes.Plotstyle,
                            BaseComboTypes.Projection,
                        },
                        requiredSubTypes = new Dictionary<BaseComboTypes, BaseComboSubTypes>
                        {
                        },
                        avoidTypes = new BaseComboTypes[]
                        {
                            BaseComboTypes.Select_part,
                            BaseComboTypes.Select_cycle,
                            BaseComboTypes.Select_task,
                        },
                        skipData = new Dictionary<BaseComboTypes, SkipData>
                        {
                            {
                                BaseComboTypes.Projection, new SkipData
                                {
                                    dropdownType = (int)BaseComboSubTypes.Default,
                                    skipTypes = new[]
                                    {
                                        (int)PlotTypeStyleTypes.LinesDots,
                                        (int)PlotTypeStyleTypes.Dots,
                                    }
                                }
                            }
                        }
                    }
                },
                {
                    ComboChangeTriggers.NoY2, new ComboTriggerData
                    {
                        requiredTypes = new[]
                        {
                            BaseComboTypes.Mode,
                            BaseComboTypes.Show,
                            BaseComboTypes.Select_Y2,
                            BaseComboTypes.Plotstyle,
                            BaseComboTypes.Projection,
                        },
                        requiredSubTypes = new Dictionary<BaseComboTypes, BaseComboSubTypes>
                        {
                        },
                        skipData = new Dictionary<BaseComboTypes, SkipData>
                        {
                            {
                                BaseComboTypes.Projection, new SkipData
                                {
                                    dropdownType = (int)BaseComboSubTypes.Default,
                                    skipTypes = new[]
                                    {
                                        (int)PlotTypeStyleTypes.LinesDots,
                                        (int)PlotTypeStyleTypes.Dots,
                                    }
                                }
                            }
                        }
                    }
                },
                {
                    ComboChangeTriggers.Impedance, new ComboTriggerData
                    {
                        requiredTypes = new[]
                        {
                            BaseComboTypes.Mode,
                            BaseComboTypes.Show,
                            BaseComboTypes.Select_part,
                            BaseComboTypes.Plotstyle,
                            BaseComboTypes.Projection,
                            BaseComboTypes.Plottype,
                        },
                        requiredSubTypes = new Dictionary<BaseComboTypes, BaseComboSubTypes>
                        {
                            {BaseComboTypes.Show, BaseComboSubTypes.ShowAdvanced },
                        },
                        allowTypes = new[]
                        {
                            BaseComboTypes.Plottype,
                        }
                    }
                },
                {
                    ComboChangeTriggers.Cap, new ComboTriggerData
                    {
                        requiredTypes = new[]
                        {
                            BaseComboTypes.Mode,
                            BaseComboTypes.Show,
                            BaseComboTypes.Plotstyle,
                            BaseComboTypes.Projection,
                            BaseComboTypes.WeightCheck,
                            BaseComboTypes.WeightText,
                            BaseComboTypes.VolCheck,
                            BaseComboTypes.VolText,
                        },
                        requiredSubTypes = new Dictionary<BaseComboTypes, BaseComboSubTypes>
                        {
                            {BaseComboTypes.Show, BaseComboSubTypes.ShowAdvanced },
                        },
                        contingentTypes = new Dictionary<(BaseComboTypes, string), List<BaseComboTypes>>
                        {
                            {
                                (BaseComboTypes.Show, ShowAdvancedTypeToStringDictionary[ShowTypes.EIS]),
                                new List<BaseComboTypes>
                                {
                                    BaseComboTypes.Plottype,
                                }
                            }
                        }
                    }
                },
                {
                    ComboChangeTriggers.ECap, new ComboTriggerData
                    {
                        requiredTypes = new[]
                        {
                            BaseComboTypes.Mode,
                            BaseComboTypes.Show,
                            BaseComboTypes.Select_part,
                            BaseComboTypes.Plotstyle,
                            BaseComboTypes.Projection,
                            BaseComboTypes.WeightCheck,
                            BaseComboTypes.WeightText,
                            BaseComboTypes.VolCheck,
                            BaseComboTypes.VolText,
                        },
                        requiredSubTypes = new Dictionary<BaseComboTypes, BaseComboSubTypes>
                        {
                            {BaseComboTypes.Show, BaseComboSubTypes.ShowAdvanced },
                        },
                        contingentTypes = new Dictionary<(BaseComboTypes, string), List<BaseComboTypes>>
                        {
                            {
                                (BaseComboTypes.Show, ShowAdvancedTypeToStringDictionary[ShowTypes.EIS]),
                                new List<BaseComboTypes>
                                {
                                    BaseComboTypes.Plottype,
                                }
                            }
                        },
                        skipData = new Dictionary<BaseComboTypes, SkipData>
                        {
                            {
                                BaseComboTypes.Projection, new SkipData
                                {
                                    dropdownType = (int)BaseComboSubTypes.Default,
                                    skipTypes = new[]
                                    {
                                        (int)PlotTypeStyleTypes.LinesDots,
                                        (int)PlotTypeStyleTypes.Dots,
                                    }
                                }
                            }
                        }
                    }
                },
            };

        /// <summary>
        /// Being a struct, a default or partly initialized value has null in every field it doesn't
        /// set.
        /// </summary>
        public struct ComboTriggerData
        {
            /// <summary>
            /// Every entry starts this array with Mode and Show, and every entry also includes
            /// Plotstyle and Projection.
            /// </summary>
            public BaseComboTypes[] requiredTypes;
            /// <summary>
            /// Only Show is ever used as a key. It maps to ShowSimple in three entries and to
            /// ShowAdvanced in eight, and the other eight entries leave this dictionary empty.
            /// </summary>
            public Dictionary<BaseComboTypes, BaseComboSubTypes> requiredSubTypes;

            /// <summary>
            /// Set only by EisFitPar, as Select_par, and null in every other entry.
            /// </summary>
            public BaseComboTypes[] removeSubTypes;
            /// <summary>
            /// Set in six entries, always keyed by Projection.
            /// </summary>
            public Dictionary<BaseComboTypes, SkipData> skipData;
            /// <summary>
            /// Set in nine entries. No entry lists the same type here and in its requiredTypes.
            /// </summary>
            public BaseComboTypes[] avoidTypes;
            /// <summary>
            /// When set, it holds only Plottype. This happens in TaskCycle, Task, Cycle and
            /// Impedance.
            /// </summary>
            public BaseComboTypes[] allowTypes;
            /// <summary>
            /// The key pairs a control type with the exact displayed string. Value-tuple equality
            /// compares both items, and the string part compares as case-sensitive ordinal text.
            /// The only key in use is (Show, "EIS"), and it maps to a list holding Plottype.
            /// </summary>
            public Dictionary<(BaseComboTypes, string), List<BaseComboTypes>> contingentTypes;
        }

        /// <summary>
        /// Holds enum values stored as ints, so the struct isn't tied to one enum type.
        /// </summary>
        public struct SkipData
        {
            /// <summary>
            /// Every entry in the table sets this to BaseComboSubTypes.Default cast to int.
            /// </summary>
            public int dropdownType;
            /// <summary>
            /// Holds PlotTypeStyleTypes values cast to int. Entries list either LinesDots and Dots,
            /// or all three of Lines, LinesDots and Dots.
            /// </summary>
            public int[] skipTypes;
        }
    }
}
