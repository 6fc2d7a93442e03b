/*
 * Defines two list-style method parameters, each built entirely in its constructor. Each
 * constructor sets a name, turns on the list flag, assigns a sub-parameter kind and fills
 * SubParameters with named entries. The task list carries a long run of string entries that all
 * start empty; their names cover loop and label control, techniques, options, threshold
 * comparisons, outputs and units. The WE32 list carries a single integer entry for the channel
 * count. No state is shared: every construction makes new entry objects.
 */
using RalvaBex.Methods;

namespace RalvaBex.Methods
{
    /// <summary>
    /// Public parameter named "Tasks". Each instance builds its own MethodParameterList and entry
    /// objects, so a value written into one task list never shows up in another.
    /// </summary>
    public class TaskSubParamList : MethodParameter
    {
        public TaskSubParamList()
        {
            // Lookups elsewhere go by name; IsCycliscanMethod tests
            // ContainsParam(MethodStrings.Tasks). For that test to find this list, this text and
            // that constant have to agree.
            Name = "Tasks";
            // The list flag and the SubParameters set below are assigned together in both classes
            // here.
            isList = true;
            // Tags the list with the spTasks kind from SubParamFactory; this is the value that
            // code branching on SubParamType sees.
            SubParamType = SubParamFactory.SubParamType.spTasks;
            // Every entry is typed string with an empty Value, even those named like counts, rates
            // or units (Cycles, Escanrate, Nfreq, Eunit). Any number held here is therefore text
            // until something converts it. Several names contain spaces or symbols ("E end",
            // "Timer>", "|dE/dt|<", "spi out"), so code that matches entries by name has to use
            // the exact text, including case and spacing.
            SubParameters = new MethodParameterList
            {
                new MethodParameter { Name = "Loop", type = typeof(string), Value=""},
                new MethodParameter { Name = "Label", type = typeof(string), Value=""},
                new MethodParameter { Name = "Cycles", type = typeof(string), Value=""},
                new MethodParameter { Name = "Mode", type = typeof(string), Value=""},
                new MethodParameter { Name = "Tech", type = typeof(string), Value=""},
                new MethodParameter { Name = "Par1", type = typeof(string), Value=""},
                new MethodParameter { Name = "End1", type = typeof(string), Value=""},
                new MethodParameter { Name = "End2", type = typeof(string), Value=""},
                new MethodParameter { Name = "End3", type = typeof(string), Value=""},
                new MethodParameter { Name = "End4", type = typeof(string), Value=""},
                new MethodParameter { Name = "Option1", type = typeof(string), Value=""},
                new MethodParameter { Name = "Option2", type = typeof(string), Value=""},
                new MethodParameter { Name = "Option3", type = typeof(string), Value=""},
                new MethodParameter { Name = "Option4", type = typeof(string), Value=""},
                new MethodParameter { Name = "Stdtech", type = typeof(string), Value=""},
                new MethodParameter { Name = "E", type = typeof(string), Value=""},
                new MethodParameter { Name = "I", type = typeof(string), Value=""},
                new MethodParameter { Name = "t_pulse", type = typeof(string), Value=""},
                new MethodParameter { Name = "E_base", type = typeof(string), Value=""},
                new MethodParameter { Name = "I_base", type = typeof(string), Value=""},
                new MethodParameter { Name = "t_base", type = typeof(string), Value=""},
                new MethodParameter { Name = "Zapplied", type = typeof(string), Value=""},
                new MethodParameter { Name = "Papplied", type = typeof(string), Value=""},
                new MethodParameter { Name = "GotoLine", type = typeof(string), Value=""},
                new MethodParameter { Name = "GotoLabel", type = typeof(string), Value=""},
                new MethodParameter { Name = "Counter", type = typeof(string), Value=""},
                new MethodParameter { Name = "OnThres", type = typeof(string), Value=""},
                new MethodParameter { Name = "Transform", type = typeof(string), Value=""},
                new MethodParameter { Name = "SelectLevel", type = typeof(string), Value=""},
                new MethodParameter { Name = "E end", type = typeof(string), Value=""},
                new MethodParameter { Name = "Escanrate", type = typeof(string), Value=""},
                new MethodParameter { Name = "I end", type = typeof(string), Value=""},
                new MethodParameter { Name = "Iscanrate", type = typeof(string), Value=""},
                new MethodParameter { Name = "FreqStart", type = typeof(string), Value=""},
                new MethodParameter { Name = "FreqEnd", type = typeof(string), Value=""},
                new MethodParameter { Name = "AmpE", type = typeof(string), Value=""},
                new MethodParameter { Name = "AmpI", type = typeof(string), Value=""},
                new MethodParameter { Name = "Nfreq", type = typeof(string), Value=""},
                new MethodParameter { Name = "Duration", type = typeof(string), Value=""},
                new MethodParameter { Name = "OptionActive", type = typeof(string), Value=""},
                new MethodParameter { Name = "ThresActive", type = typeof(string), Value=""},
                new MethodParameter { Name = "Timer>", type = typeof(string), Value=""},
                new MethodParameter { Name = "I>", type = typeof(string), Value=""},
                new MethodParameter { Name = "I<", type = typeof(string), Value=""},
                new MethodParameter { Name = "E>", type = typeof(string), Value=""},
                new MethodParameter { Name = "E<", type = typeof(string), Value=""},
                new MethodParameter { Name = "Zabs<", type = typeof(string), Value=""},
                new MethodParameter { Name = "An1>", type = typeof(string), Value=""},
                new MethodParameter { Name = "An1<", type = typeof(string), Value=""},
                new MethodParameter { Name = "dE/dt>", type = typeof(string), Value=""},
                new MethodParameter { Name = "dE/dt<", type = typeof(string), Value=""},
                new MethodParameter { Name = "|dE/dt|>", type = typeof(string), Value=""},
                new MethodParameter { Name = "|dE/dt|<", type = typeof(string), Value=""},
                new MethodParameter { Name = "dI/dt>", type = typeof(string), Value=""},
                new MethodParameter { Name = "dI/dt<", type = typeof(string), Value=""},
                new MethodParameter { Name = "|dI/dt|>", type = typeof(string), Value=""},
                new MethodParameter { Name = "|dI/dt|<", type = typeof(string), Value=""},
                new MethodParameter { Name = "An2>", type = typeof(string), Value=""},
                new MethodParameter { Name = "An2<", type = typeof(string), Value=""},
                new MethodParameter { Name = "Temp>", type = typeof(string), Value=""},
                new MethodParameter { Name = "Q>", type = typeof(string), Value=""},
                new MethodParameter { Name = "Q<", type = typeof(string), Value=""},
                new MethodParameter { Name = "AnOut1", type = typeof(string), Value=""},
                new MethodParameter { Name = "DigOuts", type = typeof(string), Value=""},
                new MethodParameter { Name = "SetMux", type = typeof(string), Value=""},
                new MethodParameter { Name = "ExitonThres", type = typeof(string), Value=""},
                new MethodParameter { Name = "SetTimer", type = typeof(string), Value=""},
                new MethodParameter { Name = "spi out", type = typeof(string), Value=""},
                new MethodParameter { Name = "pc exec", type = typeof(string), Value=""},
                new MethodParameter { Name = "Eunit", type = typeof(string), Value=""},
                new MethodParameter { Name = "Iunit", type = typeof(string), Value=""},
                new MethodParameter { Name = "dEdtunit", type = typeof(string), Value=""},
                new MethodParameter { Name = "dIdtunit", type = typeof(string), Value=""},
                new MethodParameter { Name = "Timeunit", type = typeof(string), Value=""},
                new MethodParameter { Name = "Duraunit", type = typeof(string), Value=""},
                new MethodParameter { Name = "Frequnit", type = typeof(string), Value=""},
                new MethodParameter { Name = "Ohmunit", type = typeof(string), Value=""},
                new MethodParameter { Name = "Eunitplus", type = typeof(string), Value=""},
                new MethodParameter { Name = "Eunitplus2", type = typeof(string), Value=""},
                new MethodParameter { Name = "Qunit", type = typeof(string), Value=""},
                new MethodParameter { Name = "Iunitplus", type = typeof(string), Value=""},
            };
        }
    }

    /// <summary>
    /// Internal, so only this assembly can construct it. Unlike the task entries, its single entry
    /// is an int that starts at 0, not an empty string.
    /// </summary>
    internal class WE32SubParamList : MethodParameter
    {
        public WE32SubParamList()
        {
            // Name-based lookups have to use exactly "WE32_allchannels", underscore included.
            Name = "WE32_allchannels";
            isList = true;
            // Carries the same spTasks kind as TaskSubParamList; the Name is the field that
            // differs between the two.
            SubParamType = SubParamFactory.SubParamType.spTasks;
            // Nchannels is the only entry, typed int with Value 0, so a freshly built list holds a
            // channel count of zero until it is set.
            SubParameters = new MethodParameterList
            {
                new MethodParameter { Name = "Nchannels", type = typeof(int), Value = 0}
            };
        }
    }
}
