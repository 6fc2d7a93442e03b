/*
 * Counts, per view, the distinct plots that have been given data and decides whether another one
 * may be drawn. plotCount maps a view to a key (dbNumber, or plotNumber in SetData), and each key
 * to a set of plot numbers. plotsPerView holds the running total for each view. Every data setter
 * first calls RegisterPlot so both dictionaries have entries before they are indexed. ClearView
 * and ClearViews reset the counts.
 */
using RalvaBex.Configs;
using RalvaBex.Graph;
using RalvaBex.Panels;
using RalvaBex.Properties;
using CyvaLix;
using NLog;

using ScottPlot.WinForms;

using System;
using System.Collections.Generic;
using System.Linq;

using static RalvaBex.Graph.GraphPanel;
using static RalvaBex.Graph.PlotGraph;
using static RalvaBex.Methods.MethodStrings;

namespace RalvaBex.Handlers
{
    internal class PlotHelper
    {

        internal static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Compared against the view's count before a plot is accepted; with MultiSelect on, it is
        /// not applied.
        /// </summary>
        private const int MaxPlotsPerView = 64;
        /// <summary>
        /// Maps view, then key, then a set of plot numbers. Because it is a set, repeated calls for
        /// the same plot are counted once.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, HashSet<int>>> plotCount = new Dictionary<int, Dictionary<int, HashSet<int>>>();
        private readonly Dictionary<int, int> plotsPerView = new Dictionary<int, int>();

        private PlotGraph plot;
        /// <summary>
        /// Created on first read, so callers never get null.
        /// </summary>
        public PlotGraph Plot
        {
            get 
            {
                if (plot == null)
                {
                    plot = new PlotGraph();
                }
                return plot;
            }
        }
        /// <summary>
        /// When true, SetDataSet and SetData accept every plot whatever the view's count.
        /// </summary>
        public bool MultiSelect = false;

        /// <summary>
        /// Registers the view/dbNumber pair, then counts plotNumber only the first time it appears
        /// under that dbNumber. For example, with 10 plots counted and MultiSelect off, a new
        /// plotNumber returns true and raises the count to 11. A repeated plotNumber returns true
        /// and leaves the count at 10.
        /// </summary>
        public bool SetDataSet(int view, int dbNumber, int plotNumber, int itemCount, int relative, IntPtr dataPointer, string text = null)
        {
            RegisterPlot(view, dbNumber);

            bool plotted = false;
            if ((plotsPerView[view] <= MaxPlotsPerView && !MultiSelect) || MultiSelect)
            {
                if (!plotCount[view][dbNumber].Contains(plotNumber))
                {
                    plotsPerView[view]++;
                    plotCount[view][dbNumber].Add(plotNumber);
                }

                plotted = true;
            }
            return plotted;
        }

        /// <summary>
        /// Empties the inner map, so RegisterPlot rebuilds its entries, and zeroes the count. It
        /// returns true even for a view never registered.
        /// </summary>
        public bool ClearView(int view)
        {
            if (plotCount.ContainsKey(view))
            {
                plotCount[view].Clear();
                
            }
            if (plotsPerView.ContainsKey(view))
            {
                plotsPerView[view] = 0;
            }
            return true;
        }

        public void ClearViews()
        {
            // Views are numbered from 1 up to and including NrOfViews.
            for (int i = 1; i <= Settings.Default.NrOfViews; i++)
            {
                ClearView(i);
            }
        }

        public bool RefreshView(int view)
        {
            return true;
        }

        /// <summary>
        /// Works like SetDataSet, but plotNumber is the middle key and a fixed 1 is stored, so each
        /// plotNumber counts at most once per view.
        /// </summary>
        public bool SetData(int view, int plotNumber, int dataCount, IntPtr pointerOrg, string text = null)
        {
            RegisterPlot(view, plotNumber);

            bool plotted = false;
            if ((plotsPerView[view] <= MaxPlotsPerView && !MultiSelect) || MultiSelect)
            {
                if (!plotCount[view][plotNumber].Contains(1))
                {
                    plotsPerView[view]++;
                    plotCount[view][plotNumber].Add(1);
                }

                plotted = true;
            }
            return plotted;
        }

        /// <summary>
        /// Forwards to SetDataSet with relative set to 0 and returns true whatever SetDataSet
        /// decided.
        /// </summary>
        public bool SetData2(int view, int dbNumber, int plotNumber, int dataCount, IntPtr pointerOrg, int fitCount, IntPtr fitPointer, string text = null)
        {
            this.SetDataSet(view, dbNumber, plotNumber, dataCount, 0, pointerOrg, text);
            return true;
        }

        public bool SetLineName(int view, int plotNumber, string text)
        {
            return true;
        }

        /// <summary>
        /// Must run before the setters index plotCount[view][...] or plotsPerView[view]; otherwise
        /// those lookups throw KeyNotFoundException.
        /// </summary>
        private void RegisterPlot(int view, int dbNumber)
        {
            if (!plotCount.ContainsKey(view))
            {
                plotCount.Add(view, new Dictionary<int, HashSet<int>>());
            }

            if (!plotCount[view].ContainsKey(dbNumber))
            {
                plotCount[view].Add(dbNumber, new HashSet<int>());
            }

            if (!plotsPerView.ContainsKey(view))
            {
                plotsPerView.Add(view, 0);
            }
        }
    }
}
