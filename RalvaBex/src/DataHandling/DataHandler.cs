/*
 * Saves and restores the state of the measurements and main dock panels as a
 * DataContractSerializer XML file, and holds the process-wide list of selected databases. Loading
 * deserializes a RalvabexWorkSpace and applies its two states. Saving does the reverse: it builds
 * a new workspace, asks each panel to fill its state, and writes the result out.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using NLog;
using RalvaBex.ToolHandling;
using RalvaBex.ScriptAdaption;
using RalvaBex.Configs;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using RalvaBex.Panels;
using RalvaBex.Panels.PanelStates;

namespace RalvaBex.DataHandling
{
    static class DataHandler
    {
        public static bool LoadWorkSpace(string FileName = "default.iws")
        {
            // A missing file returns false and leaves both panels as they are.
            bool result = File.Exists(FileName);
            if (result)
            {
                XmlObjectSerializer xmlObjectSerializer = new DataContractSerializer(typeof(RalvabexWorkSpace));
                System.IO.FileStream reader = new System.IO.FileStream(FileName, System.IO.FileMode.Open);
                reader.Position = 0;

                // The measurements panel state is applied before the main panel state, and the
                // stream is closed only after both have been applied.
                RalvabexWorkSpace ws = (RalvabexWorkSpace)xmlObjectSerializer.ReadObject(reader);
                PanelManager.GetDockPanel<PanelMeasurements>(DockPanelEnum.Measurements).ApplyState(ws.PanelMeasurementsState);
                PanelManager.GetDockPanel<PanelMain>(DockPanelEnum.Main).ApplyState(ws.PanelMainState);
                reader.Close();
            }
            return result;
        }

        public static void SaveWorkSpace(string FileName = "default.iws")
        {
            RalvabexWorkSpace ws = new RalvabexWorkSpace();

            // Each panel receives the state object held by the new workspace, and nothing is read
            // back, so whatever the panel puts there is exactly what gets serialized.
            PanelManager.GetDockPanel<PanelMeasurements>(DockPanelEnum.Measurements).FillState(ws.PanelMeasurementsState);
            PanelManager.GetDockPanel<PanelMain>(DockPanelEnum.Main).FillState(ws.PanelMainState);


            XmlObjectSerializer xmlObjectSerializer = new DataContractSerializer(typeof(RalvabexWorkSpace));
            // FileMode.Create replaces an existing file of that name or creates a new one.
            System.IO.FileStream writer = new System.IO.FileStream(FileName, System.IO.FileMode.Create);
            xmlObjectSerializer.WriteObject(writer, ws);
            writer.Close();

        }
        /// <summary>
        /// Shared selection list; QueryProcessHandling.ViewPrototypes reads only its first entry.
        /// </summary>
        public static readonly List<SelectedDatabase> SelectedDBs = new List<SelectedDatabase>();
    }
}
