/*
 * Builds a display name for one data line by walking an ordered list of name parts and appending
 * text for each part. The part list comes from DataTypeInfoManager for the given data type and
 * part, except that a cyclic gEIS view takes the Cycle part list of a new BaseDataType instead.
 * Parts are joined with ", ", but a leading database number is followed only by a space.
 */
using RalvaBex.Configs;
using RalvaBex.Configs.DataTypeConfigs;
using static CyvaLix.Database;
using System;
using System.Linq;

namespace RalvaBex
{
    /// <summary>
    /// Generates line names based on a configuration. 
    /// </summary>
    static class LineNamer
    {
        internal static string GenerateLineName(DataType dataType, DataPart dataPart, int Nr, int Cycle, int PartSelect, double Freqency, bool isCyclic = false)
        {
            var parts = DataTypeInfoManager.GetLineNameParts(dataType, dataPart);

            // override cyclic view. always generated the same.
            if (isCyclic && dataType == DataType.gEIS)
            {
                parts = new BaseDataType().Cycle;
            }

            var lineName = string.Empty;

            for (int i = 0; i < parts.Length; i++)
            {
                var part = parts[i];

                switch (part)
                {
                    case LineNamePart.DataBaseNumber:
                        lineName += "#" + Nr.ToString();
                        break;
                    case LineNamePart.Part:
                        lineName += PartConfigs.PartNames.FirstOrDefault(x => x.Key == dataPart).Value + " " + PartSelect.ToString();
                        break;
                    case LineNamePart.Cycle:
                        lineName += "Cycle " + Cycle.ToString();
                        break;
                    case LineNamePart.Frequency:
                        // The frequency is rounded to one decimal and formatted with the current
                        // culture, so the decimal separator can vary.
                        lineName += Math.Round(Freqency, 1).ToString() + " Hz";
                        break;
                }

                // For parts [DataBaseNumber, Cycle, Frequency] with Nr 3, Cycle 2 and frequency
                // 10.04, the result is "#3 Cycle 2, 10 Hz". A part value not handled by the switch
                // adds no text but still gets a separator.
                bool isFirstPart = i == 0 && part == LineNamePart.DataBaseNumber;
                if (i < parts.Length - 1 && parts.Length > 1 && isFirstPart == false)
                {
                    lineName += ", ";
                }
                else if (isFirstPart == true)
                {
                    lineName += " ";
                }
            }

            return lineName;
        }
    }
}
