using System;
using System.Collections.Generic;

namespace RalvaBex.UIBuilder.InputControls
{
    /// <summary>
    /// Base description of one input; the InputControlType override selects which control UIUtils
    /// builds.
    /// </summary>
    public class InputControlData
    {
        public virtual InputControlType InputControlType
        {
            get
            {
                return InputControlType.Undefined;
            }
        }
        public string VariableName = "";
        public int Width = 200; //Initial width, can't do anything yet as this is overriden by parent width
        public int Height = 23;
        /// <summary>
        /// A null value here is tolerated, because InputControl substitutes an empty list.
        /// </summary>
        public List<Action<dynamic>> Actions = new List<Action<dynamic>>();
        public string DefaultValue = "";
        public List<string> ListValues = new List<string>();
    }
}
