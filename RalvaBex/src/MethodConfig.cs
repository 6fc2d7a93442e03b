/*
 * Holds the lookup tables between measurement method and technique enum values and their name
 * strings, and the techniques offered under each method. GetTechniquesEnum reads TechniqueNames in
 * reverse, from a name back to its enum value, so the names in that table have to stay distinct.
 * Every technique listed in MethodTechniques has an entry in TechniqueNames, so any of them can be
 * turned into a name and back.
 */
using System.Collections.Generic;
using System.Linq;

namespace RalvaBex
{
    static class MethodConfig
    {
        /// <summary>
        /// Scans TechniqueNames in order and returns the key of the first entry whose name equals
        /// the argument exactly, with case and spaces included. For example, "Mixed Mode" gives
        /// MixedMode, while "MixedMode" matches nothing and First throws InvalidOperationException.
        /// The table is declared below, but static field initializers run before any call, so it is
        /// filled by then.
        /// </summary>
        internal static TechniquesEnum GetTechniquesEnum(string techniqueName)
        {
            return TechniqueNames.First(x => x.Value == techniqueName).Key;
        }

        /// <summary>
        /// Each method's name is spelled exactly like its enum member, with no spaces.
        /// </summary>
        internal static Dictionary<MethodsEnum, string> MethodNames = new Dictionary<MethodsEnum, string>
        {
            {MethodsEnum.LinearSweep, "LinearSweep" },
            {MethodsEnum.CyclicVoltammetry, "CyclicVoltammetry"},
            {MethodsEnum.Transients, "Transients"},
            {MethodsEnum.ElectroAnalysis, "ElectroAnalysis"},
            {MethodsEnum.Impedance, "Impedance"},
            {MethodsEnum.Corrosion, "Corrosion"},
        };

        /// <summary>
        /// Some names contain spaces and some do not, such as "Mixed Mode" next to "CycliScan".
        /// GetTechniquesEnum matches against these exact strings, so renaming an entry changes
        /// which input it accepts. The table holds 28 entries, grouped by the method they belong
        /// to.
        /// </summary>
        internal static Dictionary<TechniquesEnum, string> TechniqueNames = new Dictionary<TechniquesEnum, string>
        {
            //LSCV
            { TechniquesEnum.Standard, "Standard" },
            { TechniquesEnum.CurrentAveraging, "CurrentAveraging" },
            { TechniquesEnum.TrueLinear, "TrueLinear" },
            { TechniquesEnum.Galvanostatic, "Galvanostatic" },

            // Transients
            { TechniquesEnum.ChronoAmperometry, "ChronoAmperometry" },
            { TechniquesEnum.ChronoPotentiometry, "ChronoPotentiometry" },
            { TechniquesEnum.MixedMode, "Mixed Mode" },
            { TechniquesEnum.ElectrochemicalNoise, "Electrochemical Noise" },
            { TechniquesEnum.CycliScan, "CycliScan" },

            // Electro Analysis
            { TechniquesEnum.AmperometricDetection, "Amperometric Detection" },
            { TechniquesEnum.DifferentialPulse, "Differential Pulse" },
            { TechniquesEnum.SquareWave, "Square Wave" },
            { TechniquesEnum.ACVoltammetry, "AC Voltammetry" },
            { TechniquesEnum.PotentiometricStripping, "Potentiometric Stripping" },
            { TechniquesEnum.ACDetection, "AC Detection" },
            { TechniquesEnum.NormalPulseVoltammetry, "Normal Pulse Voltammetry" },
            { TechniquesEnum.VoltammetricPulseBuilder, "Voltammetric Pulse Builder" },

            // Impedance
            { TechniquesEnum.ConstantE, "Constant E" },
            { TechniquesEnum.ConstantI, "Constant I" },
            { TechniquesEnum.PotentialScan, "PotentialScan" },
            { TechniquesEnum.CurrentScan, "CurrentScan" },

            // Corrosion
            { TechniquesEnum.Eocmonitor, "Eoc monitor" },
            { TechniquesEnum.PolarizationResistance, "Polarization Resistance" },
            { TechniquesEnum.TafelPlot, "Tafel Plot" },
            { TechniquesEnum.Potentiodynamic, "Potentiodynamic" },
            { TechniquesEnum.CyclicPolarization, "Cyclic Polarization" },
            { TechniquesEnum.GalvanicCorrosion, "Galvanic Corrosion" },
            { TechniquesEnum.CorrosionRateMonitor, "Corrosion Rate Monitor" },

        };

        /// <summary>
        /// LinearSweep and CyclicVoltammetry list the same four techniques, so a technique value
        /// such as Standard does not by itself tell which method it belongs to. The other four
        /// methods have techniques of their own. Each method gets its own array instance, so
        /// changing one method's array leaves the other methods' arrays unchanged.
        /// </summary>
        internal static Dictionary<MethodsEnum, TechniquesEnum[]> MethodTechniques = new Dictionary<MethodsEnum, TechniquesEnum[]>
        {
            {   MethodsEnum.LinearSweep,
                new TechniquesEnum[]
                {
                    TechniquesEnum.Standard,
                    TechniquesEnum.CurrentAveraging,
                    TechniquesEnum.TrueLinear,
                    TechniquesEnum.Galvanostatic,
                } 
            },
            {
                MethodsEnum.CyclicVoltammetry,
                new TechniquesEnum[]
                {
                    TechniquesEnum.Standard,
                    TechniquesEnum.CurrentAveraging,
                    TechniquesEnum.TrueLinear,
                    TechniquesEnum.Galvanostatic,
                }
            },
            {
                MethodsEnum.Transients,
                new TechniquesEnum[]
                {
                    TechniquesEnum.ChronoAmperometry,
                    TechniquesEnum.ChronoPotentiometry,
                    TechniquesEnum.MixedMode,
                    TechniquesEnum.ElectrochemicalNoise,
                    TechniquesEnum.CycliScan,
                }
            },
            {
                MethodsEnum.ElectroAnalysis,
                new TechniquesEnum[]
                {
                    TechniquesEnum.AmperometricDetection,
                    TechniquesEnum.DifferentialPulse,
                    TechniquesEnum.SquareWave,
                    TechniquesEnum.ACVoltammetry,
                    TechniquesEnum.PotentiometricStripping,
                    TechniquesEnum.ACDetection,
                    TechniquesEnum.NormalPulseVoltammetry,
                    TechniquesEnum.VoltammetricPulseBuilder,

                }
            },
            {
                MethodsEnum.Impedance,
                new TechniquesEnum[]
                {
                    TechniquesEnum.ConstantE,
                    TechniquesEnum.ConstantI,
                    TechniquesEnum.PotentialScan,
                    TechniquesEnum.CurrentScan,
                }
            },
            {
                MethodsEnum.Corrosion,
                new TechniquesEnum[]
                {
                    TechniquesEnum.Eocmonitor,
                    TechniquesEnum.PolarizationResistance,
                    TechniquesEnum.TafelPlot,
                    TechniquesEnum.Potentiodynamic,
                    TechniquesEnum.CyclicPolarization,
                    TechniquesEnum.GalvanicCorrosion,
                    TechniquesEnum.CorrosionRateMonitor,
                }
            },
        };
    }
}
