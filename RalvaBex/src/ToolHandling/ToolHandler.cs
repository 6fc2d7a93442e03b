/*
 * Holds process-wide shared state for the tool code, namely a logger, a line info manager, a plot
 * helper, lock objects and a few constants, along with small helpers. Clamp is an extension method
 * that bounds any comparable value; the input container uses it to keep widths and heights inside
 * their configured limits. ConvertObjectInput turns loosely typed values, such as database cells,
 * into a typed result without throwing.
 */
using System;
using System.Collections.Generic;
using NLog;
using System.Threading.Tasks;
using RalvaBex.LineInfoManagers;
using NLog.Targets;
using RalvaBex.Handlers;
using RalvaBex.Properties;
using RalvaBex.DeviceState;

using System.Diagnostics;
using System.Globalization;

namespace RalvaBex.ToolHandling
{
    static class ToolHandler
    {
        internal static readonly BaseLineInfoManager lineInfoManager = new LineInfoManagerV1();
        internal static readonly Logger logger = LogManager.GetCurrentClassLogger();
        
        internal static readonly PlotHelper PlotHelper = new PlotHelper();

        internal static DeviceStateService stateService;

        // Hacks that are included in a tool file but are no actual data
        public static List<string> hacks = new List<string>() {"#", "UseMaxSize", "OptionalCapacitanceCalculation", "DontUseReducedSet" };

        public static int DisplayOptions = 2;

        public const int BIG_DATABASE_THRESHOLD_VALUE = 10000000;

        public const int SIGNAL_PLOT_THRESHOLD = 1;
        
        public static Version ProductVersion { get; set; }

        public static TaskScheduler _uiScheduler;

        public static void Log(string msg) {

        }

        /// <summary>
        /// Matches on process name only, so any running process with that name counts; an empty
        /// array means none was found.
        /// </summary>
        public static bool IsDSMRunning() {
            Process[] pname = Process.GetProcessesByName("GarteniaDSM");
            return pname.Length != 0;
        }

        /// <summary>
        /// Readonly, so every lock on these refers to the same instance for the life of the
        /// process.
        /// </summary>
        public static readonly object TableLock = new object();
        public static readonly object QueryLock = new object();

        /// <summary>
        /// min is tested before max. With val 5, min 0 and max 3 the result is 3; with val -2 it is
        /// 0; with val 2 it is 2.
        /// </summary>
        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T> {
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }

        //adding generic type to be able to assign anything
        public static T ConvertObjectInput<T>(this object input)
        {
            // Null and DBNull.Value both yield default(T), e.g. 0 for int. Conversion uses the
            // invariant culture, so "1.5" becomes one and a half whatever the machine's locale. A
            // failed conversion such as "abc" to int is logged and returns default(T) rather than
            // throwing.
            T temp;
            temp = default(T);
            if (input != null && input != DBNull.Value)
            {
                try
                {
                    temp = (T)Convert.ChangeType(input, typeof(T), CultureInfo.InvariantCulture);
                } catch (Exception exc)
                {
                    logger.Error(exc, "ConvertObjectInputToString input value: {0}:", input);
                }
            }
            return temp;
        }

    }
}
