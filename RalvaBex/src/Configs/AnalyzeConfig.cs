/*
 * Decides whether a measurement may be analyzed by checking its technique and its data type
 * against two static allow tables. A combination passes only when both lookups find an entry set
 * to true. A value missing from either table counts as not allowed instead of throwing.
 */
using System.Collections.Generic;

namespace RalvaBex.Configs
{
    internal class AnalyzeConfig
    {
        /// <summary>
        /// Per-technique switch. ConstantE and ConstantI are the only listed techniques set to
        /// false, and any technique not listed here is rejected as well.
        /// </summary>
        private static readonly Dictionary<TechniquesEnum, bool> TechniqueToAnalyzeDictionary = new Dictionary<TechniquesEnum, bool>()
        {
            { TechniquesEnum.Standard, true },
            { TechniquesEnum.CurrentAveraging, true },
            { TechniquesEnum.TrueLinear, true },
            { TechniquesEnum.Galvanostatic, true },
            { TechniquesEnum.ChronoAmperometry, true },
            { TechniquesEnum.ChronoPotentiometry, true },
            { TechniquesEnum.MixedMode, true },
            { TechniquesEnum.ElectrochemicalNoise, true },
            { TechniquesEnum.CycliScan, true },
            { TechniquesEnum.AmperometricDetection, true },
            { TechniquesEnum.DifferentialPulse, true },
            { TechniquesEnum.SquareWave, true },
            { TechniquesEnum.ACVoltammetry, true },
            { TechniquesEnum.PotentiometricStripping, true },
            { TechniquesEnum.ACDetection, true },
            { TechniquesEnum.NormalPulseVoltammetry, true },
            { TechniquesEnum.VoltammetricPulseBuilder, true },
            { TechniquesEnum.ConstantE, false },
            { TechniquesEnum.ConstantI, false },
            { TechniquesEnum.PotentialScan, true },
            { TechniquesEnum.CurrentScan, true },
            { TechniquesEnum.Eocmonitor, true },
            { TechniquesEnum.PolarizationResistance, true },
            { TechniquesEnum.TafelPlot, true },
            { TechniquesEnum.Potentiodynamic, true },
            { TechniquesEnum.CyclicPolarization, true },
            { TechniquesEnum.GalvanicCorrosion, true },
            { TechniquesEnum.CorrosionRateMonitor, true },
        };
        /// <summary>
        /// Only gPoint is enabled, so a gCycle or gOsc measurement fails even when its technique is
        /// allowed.
        /// </summary>
        private static readonly Dictionary<DataType, bool> DataTypeToAnalyzeDictionary = new Dictionary<DataType, bool>()
        {
            { DataType.gError, false },
            { DataType.gPoint, true },
            { DataType.gEISFit, false },
            { DataType.gCycle, false },
            { DataType.gOsc, false },
            { DataType.gEISFitPar, false },
        };

        /// <summary>
        /// The &amp;&amp; short-circuits, so the data type is not looked up once the technique
        /// fails. Example: (Standard, gPoint) gives true, while (ConstantE, gPoint) and (Standard,
        /// gError) both give false.
        /// </summary>
        internal static bool AnalyzeProcessValidation(TechniquesEnum technique, DataType dataType) { return TechniqueValidation(technique) && DataTypeValidation(dataType); }

        /// <summary>
        /// The ContainsKey guard makes an unlisted key return false rather than raising
        /// KeyNotFoundException from the indexer.
        /// </summary>
        private static bool TechniqueValidation(TechniquesEnum technique) { return TechniqueToAnalyzeDictionary.ContainsKey(technique) && TechniqueToAnalyzeDictionary[technique]; }

        private static bool DataTypeValidation(DataType dataType) { return DataTypeToAnalyzeDictionary.ContainsKey(dataType) && DataTypeToAnalyzeDictionary[dataType]; }
    }
}
