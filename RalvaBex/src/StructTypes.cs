
/*
 * Declares one struct and several enums: a struct that pairs a data type with x, y and z database
 * columns, plus measurement techniques, method families, line-name parts, database size and
 * impedance plot kinds.
 */
namespace RalvaBex
{
    /// <summary>
    /// Bundles a DataType with the database columns used for its x, y and z values.
    /// </summary>
    internal struct DataTypeColumnConfig
    {
        public DataType DataType;
        public CyvaLix.Database.Column x;
        public CyvaLix.Database.Column y;
        public CyvaLix.Database.Column z;
    }

    /// <summary>
    /// Each technique carries an explicit hexadecimal value from 0x000 to 0x01B (0 to 27) with no
    /// gaps, so its number stays fixed even if members are reordered.
    /// </summary>
    internal enum TechniquesEnum
    {
        Standard = 0x000,
        CurrentAveraging = 0x001,
        TrueLinear = 0x002,
        Galvanostatic = 0x003,
        ChronoAmperometry = 0x004,
        ChronoPotentiometry = 0x005,
        MixedMode = 0x006,
        ElectrochemicalNoise = 0x007,
        CycliScan = 0x008,
        AmperometricDetection = 0x009,
        DifferentialPulse = 0x00A,
        SquareWave = 0x00B,
        ACVoltammetry = 0x00C,
        PotentiometricStripping = 0x00D,
        ACDetection = 0x00E,
        NormalPulseVoltammetry = 0x00F,
        VoltammetricPulseBuilder = 0x010,
        ConstantE = 0x011,
        ConstantI = 0x012,
        PotentialScan = 0x013,
        CurrentScan = 0x014,
        Eocmonitor = 0x015,
        PolarizationResistance = 0x016,
        TafelPlot = 0x017,
        Potentiodynamic = 0x018,
        CyclicPolarization = 0x019,
        GalvanicCorrosion = 0x01A,
        CorrosionRateMonitor = 0x01B,
    };

    /// <summary>
    /// Only LinearSweep is pinned to 0; the rest follow implicitly, so Corrosion is 5.
    /// </summary>
    internal enum MethodsEnum
    {
        LinearSweep = 0,
        CyclicVoltammetry,
        Transients,
        ElectroAnalysis,
        Impedance,
        Corrosion
    };
    /// <summary>
    /// Four parts a line name can be built from, from DataBaseNumber at 0 to Frequency at 3.
    /// </summary>
    public enum LineNamePart
    {
        DataBaseNumber,
        Part,
        Cycle,
        Frequency
    }

    /// <summary>
    /// Undefined is 0, so an unset DatabaseSize reads as Undefined rather than Big or Small.
    /// </summary>
    public enum DatabaseSize
    {
        Undefined,
        Big,
        Small
    }

    /// <summary>
    /// Six impedance plot kinds, from ZPhi at 0 to YFreq at 5.
    /// </summary>
    public enum ImpedancePlotType
    {
        ZPhi,
        RsCs,
        ZZ,
        YY,
        ZFreq,
        YFreq
    }
}
