/*
 * Creates docking and stand-alone window panels on first request and keeps one instance per enum
 * value in static caches. Panel types come from PanelConfig tables. Each panel is built by
 * reflection: a public constructor taking a ProcessHandler is preferred and gets the shared
 * handler, and the parameterless constructor is used otherwise. SetProcessHandler must run before
 * any panel that needs the handler is created, or creation throws. The Get methods only read the
 * caches and return null for panels not yet built, while the Create and Register methods build and
 * store the panel first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RalvaBex.Configs;
using RalvaBex.Handlers;
using WeifenLuo.WinFormsUI.Docking;

namespace RalvaBex.Panels
{
    internal static class PanelManager
    {
        /// <summary>
        /// Entries are never removed here, so every later request for the same enum value returns
        /// the same instance.
        /// </summary>
        static readonly Dictionary<DockPanelEnum, DockContent> DockPanelDictionary
            = new Dictionary<DockPanelEnum, DockContent>();
        static readonly Dictionary<StandAlonePanelEnum, Form> StandAlonePanelDictionary
            = new Dictionary<StandAlonePanelEnum, Form>();

        /// <summary>
        /// Whatever handler is stored when a panel is built is the one passed to it; setting it
        /// again does not reach panels already built.
        /// </summary>
        private static ProcessHandler ProcessHandler;
        /// <summary>
        /// Signature probed with GetConstructor: a public constructor taking exactly one
        /// ProcessHandler.
        /// </summary>
        static readonly Type[] ConstructorTypes = new Type[] { typeof(ProcessHandler) };

        public static void SetProcessHandler(ProcessHandler processHandler) {
            ProcessHandler = processHandler;
        }

        public static DockContent CreateDockPanel(DockPanelEnum panelName) {
            if (!DockPanelDictionary.ContainsKey(panelName)) {
                var ConstructorInfo = PanelConfig.PanelToTypeDictionary[panelName].GetConstructor(ConstructorTypes);
                if (ConstructorInfo != null) {
                    // Checked only on the handler path, so panels with just a parameterless
                    // constructor can be built before SetProcessHandler.
                    if (ProcessHandler == null) throw new Exception("Process handler not set");
                    // The as-cast yields null if the object is not a DockContent; that null is
                    // still cached, so later calls return null without rebuilding.
                    DockPanelDictionary[panelName] = ConstructorInfo.Invoke(new object[] { ProcessHandler }) as DockContent;
                } else {
                    // If the type has no public parameterless constructor either, GetConstructor
                    // returns null and the Invoke call throws NullReferenceException.
                    DockPanelDictionary[panelName] = PanelConfig.PanelToTypeDictionary[panelName].GetConstructor(new Type[] { }).Invoke(new object[] { }) as DockContent;
                }
                
                return GetDockPanel(panelName);
            }
            else {                
                return GetDockPanel(panelName);
            }
        }

        /// <summary>
        /// Follows the same creation path as the non-generic overload and differs only in returning
        /// the cached panel converted to T.
        /// </summary>
        public static T CreateDockPanel<T>(DockPanelEnum panelName) {
            if (!DockPanelDictionary.ContainsKey(panelName)) {
                var ConstructorInfo = PanelConfig.PanelToTypeDictionary[panelName].GetConstructor(ConstructorTypes);
                if (ConstructorInfo != null) {
                    if (ProcessHandler == null) throw new Exception("Process handler not set");
                    DockPanelDictionary[panelName] = ConstructorInfo.Invoke(new object[] { ProcessHandler }) as DockContent;
                } else {
                    DockPanelDictionary[panelName] = PanelConfig.PanelToTypeDictionary[panelName].GetConstructor(new Type[] { }).Invoke(new object[] { }) as DockContent;
                }

                return GetDockPanel<T>(panelName);
            }
            else {
                return GetDockPanel<T>(panelName);
            }
        }

        public static DockContent GetDockPanel(DockPanelEnum panelName) {
            if (!DockPanelDictionary.ContainsKey(panelName)) {
                return null;
            } else {
                return DockPanelDictionary[panelName];
            }
        }

        public static T GetDockPanel<T>(DockPanelEnum panelName) {
            // Panels are not IConvertible, so Convert.ChangeType returns the panel only when T is
            // exactly its runtime type; a base class or interface as T throws
            // InvalidCastException. The null for an uncached panel works only when T is a
            // reference type.
            return (DockPanelDictionary.ContainsKey(panelName)) ? (T)Convert.ChangeType(DockPanelDictionary[panelName], typeof(T)) : (T)(object)null;
        }

        /// <summary>
        /// Mirrors CreateDockPanel for stand-alone forms, with its own type table and cache, so a
        /// dock panel and a form with related enum names never share an entry.
        /// </summary>
        public static Form RegisterStandAlonePanel(StandAlonePanelEnum panelName) {
            if (!StandAlonePanelDictionary.ContainsKey(panelName)) {
                var ConstructorInfo = PanelConfig.StandAlonePanelToTypeDictionary[panelName].GetConstructor(ConstructorTypes);
                if (ConstructorInfo != null) {
                    if (ProcessHandler == null) throw new Exception("Process handler not set");
                    StandAlonePanelDictionary[panelName] = ConstructorInfo.Invoke(new object[] { ProcessHandler }) as Form;
                } else {
                    StandAlonePanelDictionary[panelName] = PanelConfig.StandAlonePanelToTypeDictionary[panelName].GetConstructor(new Type[] { }).Invoke(new object[] { }) as Form;
                }
                return GetStandAlonePanel(panelName);
            }
            else {
                return GetStandAlonePanel(panelName);
            }
        }

        public static T RegisterStandAlonePanel<T>(StandAlonePanelEnum panelName) {
            if (!StandAlonePanelDictionary.ContainsKey(panelName)) {
                var ConstructorInfo = PanelConfig.StandAlonePanelToTypeDictionary[panelName].GetConstructor(ConstructorTypes);
                if (ConstructorInfo != null) {
                    if (ProcessHandler == null) throw new Exception("Process handler not set");
                    StandAlonePanelDictionary[panelName] = ConstructorInfo.Invoke(new object[] { ProcessHandler }) as Form;
                } else {
                    StandAlonePanelDictionary[panelName] = PanelConfig.StandAlonePanelToTypeDictionary[panelName].GetConstructor(new Type[] { }).Invoke(new object[] { }) as Form;
                }
                return GetStandAlonePanel<T>(panelName);
            }
            else {
                return GetStandAlonePanel<T>(panelName);
            }
        }

        public static Form GetStandAlonePanel(StandAlonePanelEnum panelName) {
            if (!StandAlonePanelDictionary.ContainsKey(panelName)) {
                return null;
            } else {
                return StandAlonePanelDictionary[panelName];
            }
        }

        public static T GetStandAlonePanel<T>(StandAlonePanelEnum panelName) {
            // T must be exactly the form's runtime type, as in GetDockPanel<T>.
            return (StandAlonePanelDictionary.ContainsKey(panelName)) ? (T)Convert.ChangeType(StandAlonePanelDictionary[panelName], typeof(T)) : (T)(object)null;
        }
    }
}
