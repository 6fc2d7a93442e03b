/*
 * Keeps one cached pair of DataStorage and DataLUT per measurement and sends each data request to
 * a handler chosen by the query. All the per-type handlers are built on the same ProcessHandler. A
 * measurement must be registered with AddMeasurement before HandleData can fill it, because
 * HandleData returns false for any key it does not hold. HandleData chooses the handler from the
 * query's DataType, or from a harmonics X column, and returns whether that handler reported new
 * data. Mass, density and enable-flag lookups are passed straight to the point handler.
 */
using RalvaBex.Configs;
using RalvaBex.DataTypes.QueryTypes;
using RalvaBex.Handlers;
using RalvaBex.QueryHandling.DataHandlers;
using CyvaLix;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows.Forms;

namespace RalvaBex.QueryHandling.DataHandlers
{
    internal class DataStorageHandler
    {
        /// <summary>
        /// The key pairs the database file with the measurement ID, so equal IDs from different
        /// files stay separate.
        /// </summary>
        readonly Dictionary<(string file, int ID), (DataStorage data, DataLUT lut)> data = new Dictionary<(string, int), (DataStorage, DataLUT)>();

        /// <summary>
        /// Public, unlike the per-type handlers, and HandleData never routes to it.
        /// </summary>
        public BaseDataHandler baseDataHandler;

        readonly PointDataHandler pointDataHandler;
        readonly ImpedanceDataHandler impedanceDataHandler;
        readonly CalcDataHandler calcDataHandler;
        readonly OscDataHandler oscDataHandler;

        internal DataStorageHandler(ProcessHandler processHandler)
        {
            baseDataHandler = new BaseDataHandler(processHandler);
            pointDataHandler = new PointDataHandler(processHandler);
            impedanceDataHandler = new ImpedanceDataHandler(processHandler);
            calcDataHandler = new CalcDataHandler(processHandler);
            oscDataHandler = new OscDataHandler(processHandler);
        }

        /// <summary>
        /// Adds the database measurement to the list if it does not already exist.
        /// </summary>
        public void AddMeasurement(SelectedDatabase db)
        {
            if (!data.ContainsKey((db.File, db.MeasurementID)))
            {
                // A duplicate add is ignored, so data already cached for that measurement survives
                // a second registration. The new DataStorage receives a reference back to this
                // handler.
                data.Add((db.File, db.MeasurementID), (new DataStorage(this), new DataLUT()));
            }
        }

        public void RemoveMeasurement(SelectedDatabase db)
        {
            if (data.ContainsKey((db.File, db.MeasurementID)))
            {
                // Dropping the entry discards its cached data and LUT together; removing an
                // unknown measurement does nothing.
                data.Remove((db.File, db.MeasurementID));
            }
        }

        public bool HandleData(SelectedDatabase db, Query query, QuerySelection selection)
        {
            if (data.ContainsKey((db.File, db.MeasurementID)))
            {
                //Impedance Hex Cell Graph
                if (query.DataType == DataType.gEIS)
                {
                    // Each branch passes the same cached pair, so the handler fills that
                    // measurement's storage in place.
                    return impedanceDataHandler.GetData(db, query, selection, data[(db.File, db.MeasurementID)]);
                }
                //Impedance Fit Hex Cell Graph
                else if (query.DataType == DataType.gEISFitPar)
                {
                    return calcDataHandler.GetFitParData(db, data[(db.File, db.MeasurementID)]);
                }
                //Impedance Fit Graph
                else if (query.DataType == DataType.gEISFit)
                {
                    // The non-short-circuit | runs both calls even when the first returns true.
                    // The result is true if either of them reports an update.
                    return impedanceDataHandler.GetData(db, query, selection, data[(db.File, db.MeasurementID)]) |
                           calcDataHandler.GetFitData(db, data[(db.File, db.MeasurementID)]);
                }
                //OSC Graph
                else if ((query.DataType == DataType.gOsc) || (query.X == Database.Column.HarmonicsFrequency))
                {
                    // A HarmonicsFrequency X column reaches the oscilloscope handler whatever the
                    // DataType, except gEIS, gEISFitPar and gEISFit, which are tested first.
                    return oscDataHandler.GetData(db, query, selection, data[(db.File, db.MeasurementID)]);
                }
                else
                {
                    // Every other data type falls through to point data.
                    return pointDataHandler.GetData(db, query, selection, data[(db.File, db.MeasurementID)]);
                }
            }
            return false;
        }

        internal (DataStorage data, DataLUT dataLUT) GetData(string file, int measurementID)
        {
            if (data.ContainsKey((file, measurementID)))
            {
                return data[(file, measurementID)];
            }
            // Callers get (null, null) for an unregistered measurement and must check before using
            // either item.
            return (null, null);
        }

        public double GetMass(int view, SelectedDatabase db)
        {
            // The view index and database are forwarded unchanged.
            return pointDataHandler.GetMass(view, db);
        }

        public double GetDensity(int view, SelectedDatabase db)
        {
            return pointDataHandler.GetDensity(view, db);
        }

        public bool MassEnabled(int view)
        {
            return pointDataHandler.MassEnabled(view);
        }

        public bool VolEnabled(int view)
        {
            return pointDataHandler.VolEnabled(view);
        }
    }
}
