/*
 * A bordered box that hosts input controls and nested containers inside an inner flow layout
 * panel, indexes them by variable name and gathers their values into one dictionary. The outer
 * control paints the border colour, and the inner panel is inset by one pixel on each side, so
 * that colour shows as a frame. Format clamps the width, formats each child, recurses into child
 * containers with a narrower width and then recomputes the height. The panel's Layout handler
 * re-runs Format whenever the vertical scroll bar appears or disappears.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RalvaBex.ToolHandling;

namespace RalvaBex.UIBuilder.InputControls
{
    public class InputControlContainer : Control
    {
        /// <summary>
        /// Every child is added to this panel rather than to this control's own Controls, so the
        /// loops below iterate the panel's Controls.
        /// </summary>
        protected DoubleBufferedFlowLayoutPanel flowLayoutPanel = new DoubleBufferedFlowLayoutPanel();
        /// <summary>
        /// A name can map to several controls, kept in the order they were added.
        /// </summary>
        private readonly Dictionary<string, List<InputControl>> inputControlList = new Dictionary<string, List<InputControl>>();
        private readonly Dictionary<string, List<InputControlContainer>> containerList = new Dictionary<string, List<InputControlContainer>>();

        /// <summary>
        /// Last seen visibility of the panel's vertical scroll bar; the Layout handler compares
        /// against it so Format runs only on a change, not on every layout pass.
        /// </summary>
        private bool VerticalScroll;
        private InputControlContainerData data;
        
        public InputControlContainer() {
            Initialize(new InputControlContainerData());
        }

        /// <summary>
        /// Initialize sets TopDown flow and AutoScroll to true; these two assignments then replace
        /// them with the values from data.
        /// </summary>
        public InputControlContainer(InputControlContainerData data) {
            this.Initialize(data);
            this.flowLayoutPanel.FlowDirection = data.FlowDirection;
            this.flowLayoutPanel.AutoScroll = data.AutoScroll;
        }

        private void Initialize(InputControlContainerData data) {
            this.data = data;

            Controls.Add(flowLayoutPanel);

            Padding = new Padding{
                All = 0
            };

            // Together with the size set in SizeChanged, this one-pixel offset leaves a one-pixel
            // frame of BorderColour around the panel.
            flowLayoutPanel.Location = new Point(1, 1);
            // Without wrapping, children stay in a single column or row, and any overflow scrolls.
            flowLayoutPanel.WrapContents = false;
            flowLayoutPanel.AutoScroll = true;
            flowLayoutPanel.FlowDirection = FlowDirection.TopDown;
            
            this.BackColor = data.BorderColour;
            flowLayoutPanel.BackColor = data.InnerColour;

            // Keeps the panel two pixels smaller in each direction; a 300 by 100 container gets a
            // 298 by 98 panel.
            this.SizeChanged += (s, e) => {
                flowLayoutPanel.Size = new Size(this.Width-2, this.Height-2);
            };

            // Showing or hiding the scroll bar changes the width left for children, so they are
            // reformatted at the current width. Storing the new state stops this from repeating on
            // every later layout.
            flowLayoutPanel.Layout += (s, e) => {
                if (flowLayoutPanel.VerticalScroll.Visible != VerticalScroll) {
                    VerticalScroll = flowLayoutPanel.VerticalScroll.Visible;
                    this.Format(this.Width);
                }
                
            };
        }

        public virtual void ClearControls() {
            inputControlList.Clear();
            flowLayoutPanel.Controls.Clear();
        }

        /// <summary>
        /// The control is shown in the panel and indexed under variableName; reusing a name appends
        /// to that name's list.
        /// </summary>
        public void AddControl(InputControl control, string variableName) {
            flowLayoutPanel.Controls.Add(control);

            if (!inputControlList.ContainsKey(variableName)) {
                inputControlList.Add(variableName, new List<InputControl>());
            }

            inputControlList[variableName].Add(control);
        }

        public void AddControl(InputControlContainer control, string variableName) {
            flowLayoutPanel.Controls.Add(control);

            if (!containerList.ContainsKey(variableName)) {
                containerList.Add(variableName, new List<InputControlContainer>());
            }

            containerList[variableName].Add(control);
        }

        /// <summary>
        /// Unknown names get a new empty list, so callers need no null check; only leaf controls
        /// added here are found, not those inside nested containers.
        /// </summary>
        public List<InputControl> GetControl(string variableName) {
            if (inputControlList.ContainsKey(variableName)) {
                return inputControlList[variableName];
            } else {
                return new List<InputControl>();
            }
        }

        /// <summary>
        /// Walks the panel's direct children in display order, adding leaf values under their
        /// variable name and merging nested containers recursively. The first value for a name wins
        /// and later duplicates are skipped; controls with an empty name are left out.
        /// </summary>
        public Dictionary<string, object> GetResult() {
            Dictionary<string, object> result = new Dictionary<string, object>();

            foreach(Control control in flowLayoutPanel.Controls) {
                if(control is InputControl) {
                    InputControl cont = control as InputControl;

                    if (!result.ContainsKey(cont.variableName) && cont.variableName != "") {
                        result.Add(cont.variableName, cont.GetResult());
                    }
                }

                if (control is InputControlContainer) {
                    foreach (var item in (control as InputControlContainer).GetResult()) {
                        if (!result.ContainsKey(item.Key) && item.Key != "") {
                            result.Add(item.Key, item.Value);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Only direct leaf children are set; nested containers are not visited, and controls whose
        /// names are missing from initialValues keep their current value.
        /// </summary>
        public void ApplyInitialValues(Dictionary<string, object> initialValues) {
            foreach (Control control in flowLayoutPanel.Controls) {
                if (control is InputControl) {
                    InputControl cont = control as InputControl;
                    if (initialValues.ContainsKey(cont.variableName)) {
                        cont.SetValue(initialValues[cont.variableName]);
                    }
                }
            }
        }

        /// <summary>
        /// Layout is suspended so that the many size changes below cause a single layout pass when
        /// it resumes.
        /// </summary>
        public void Format(int width) {
            SuspendLayout();

            // With MaximumWidth 800, a requested width of 1200 becomes 800.
            width = ToolHandler.Clamp(width, data.MinimumWidth, data.MaximumWidth);
            
            this.Width = width;

            foreach (Control control in flowLayoutPanel.Controls) {
                InputControl inputControl = control as InputControl;
                if (inputControl != null) {
                    inputControl.Format();
                } else {
                    InputControlContainer inputControlContainer = control as InputControlContainer;
                    if (inputControlContainer != null) {
                        // Child containers get the panel width, minus the scroll bar while it
                        // shows, minus a further 10. With width 400 and a 17-pixel scroll bar that
                        // is 373.
                        inputControlContainer.Format((flowLayoutPanel.VerticalScroll.Visible ? width - SystemInformation.VerticalScrollBarWidth : width)-10);
                    }
                }
            }

            this.AdjustHeight();

            ResumeLayout();
        }

        /// <summary>
        /// Adds up each child's height plus its padding and margin, adds this container's own
        /// padding and margin, and clamps the total to the configured limits; the unclamped sum is
        /// returned. With 3-pixel margins, two 30-pixel children give 6 + 2 × 36 = 78. When
        /// adjustUpwards is set, the enclosing panel relays the request onward, so the
        /// recalculation climbs the chain.
        /// </summary>
        public virtual int AdjustHeight(bool adjustUpwards = false) {

            int totalHeight = Padding.Top + Padding.Bottom + Margin.Top + Margin.Bottom;

            foreach (Control control in flowLayoutPanel.Controls) {
                if (control is InputControl || control is InputControlContainer) {
                    totalHeight += control.Height + 
                                   control.Padding.Top + control.Padding.Bottom +
                                   control.Margin.Top + control.Margin.Bottom;
                }
            }

            this.Height = ToolHandler.Clamp(totalHeight, data.MinimumHeight, data.MaximumHeight);

            if (adjustUpwards && Parent != null) {
                DoubleBufferedFlowLayoutPanel parent = Parent as DoubleBufferedFlowLayoutPanel;
                if (parent != null) {
                    parent.AdjustHeight(adjustUpwards);
                }
            }
            return totalHeight;
        }
    
        /// <summary>
        /// Suspends or resumes this container, then passes the same request to a parent that is
        /// either a container or a double-buffered panel; at most one of the two checks can match.
        /// </summary>
        public void SuspendLayoutPropagate(bool suspend) {
            if (suspend)
                this.SuspendLayout();
            else
                this.ResumeLayout();

            if (Parent != null) {
                InputControlContainer parent = Parent as InputControlContainer;
                if (parent != null) {
                    parent.SuspendLayoutPropagate(suspend);
                }
            }
            if (Parent != null) {
                DoubleBufferedFlowLayoutPanel parent = Parent as DoubleBufferedFlowLayoutPanel;
                if (parent != null) {
                    parent.SuspendLayoutPropagate(suspend);
                }
            }
        }
    }
}
