/*
 * Edits a selected conveyor object prototype through a form whose designer-built controls hold a
 * graphic component, a pitch, and an offset position and orientation. When the tool's selection
 * changes to a prototype, its values are loaded into the controls; Apply writes them back.
 * ValidateToolControl requires a positive pitch. The protected Selected properties let
 * CreateConveyorObjectPrototypeTool reuse the same controls for a new part.
 */
using System;
using System.Windows.Forms;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio.Environment;

using ABB.Robotics.Math;

using RobotStudio.API.Internal;

namespace RobotStudio.UI.Simulation {
    public partial class SetPitchTool : ToolControlBase {
        ConveyorObjectPrototype ConveyorObjectPrototype {
            get {
                // Gives null when nothing is selected or when the first selected item is not a
                // prototype.
                if ((Object[])Selection != null)
                    return ((Object[])Selection)[0] as ConveyorObjectPrototype;
                return null;
            }
        }

        protected GraphicComponent SelectedComponent {
            get { return (GraphicComponent)this.objectSelectionControl1.SelectedObject; }
        }
        protected double SelectedPitch {
            get { return this.numericTextBox1.Value; }
        }
        protected Matrix4 SelectedOffset {
            get {
                // Built from translation plus ZYX Euler angles, the same pair that
                // SelectionChanged reads out of Offset when loading.
                return new Matrix4(this.positionControl1.Value, this.orientationControl1.Value);
            }
        }
        public SetPitchTool() {
            StickySelection = true;
            NeedsSelection = true;
            AppendSelectionNameToCaption = false;

            InitializeComponent();
            Apply += new EventHandler(SetPitchTool_Apply);

            this.objectSelectionControl1.AddValidType(typeof(GraphicComponent));
            // Offers only components that are not from a library and are not conveyors or
            // mechanisms; the cast relies on AddValidType having limited candidates to
            // GraphicComponent.
            this.objectSelectionControl1.Filter = (obj) => {
                GraphicComponent gc = (GraphicComponent)obj;
                return gc.Library == null && !(gc is ABB.Robotics.RobotStudio.Stations.Conveyor || gc is Mechanism);
            };
            this.objectSelectionControl1.AddDropDownScope(Station.ActiveStation);
            // Rejects any change the filter would refuse, not only choices from the drop-down
            // list; clearing the choice is always allowed.
            this.objectSelectionControl1.SelectedObjectChanging += (sender, args) => {
                if (args.ChangingObject != null && !this.objectSelectionControl1.Filter(args.ChangingObject))
                    args.Cancel = true;
            };


            SelectionChanged += (s, e) => {
                if (ConveyorObjectPrototype != null) {
                    numericTextBox1.Value = ConveyorObjectPrototype.Pitch;
                    this.positionControl1.Value = ConveyorObjectPrototype.Offset.Translation;
                    this.orientationControl1.Value = ConveyorObjectPrototype.Offset.EulerZYX;
                    this.objectSelectionControl1.SelectedObject = ConveyorObjectPrototype.GraphicComponent;
                }
            };
        }

        protected void SetPitchTool_Apply(object sender, EventArgs e) {
            // Assumes a prototype is selected, since ConveyorObjectPrototype returns null
            // otherwise.
            ConveyorObjectPrototype.GraphicComponent = SelectedComponent;
            ConveyorObjectPrototype.Pitch = SelectedPitch;
            ConveyorObjectPrototype.Offset = SelectedOffset;
        }

        private void SetPitchTool_Load(object sender, EventArgs e) {
            //clear objectselectioncontrol when project closes
            ProjectObject.ProjectObjectChanged += Project_ProjectObjectChanged;
        }

        /// <summary>
        /// Runs on every project change, but only clears a component whose ContainingProject is
        /// null; the designer part's Dispose unsubscribes this handler.
        /// </summary>
        private void Project_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e) {
            if (this.objectSelectionControl1.SelectedObject != null
                && this.objectSelectionControl1.SelectedObject.ContainingProject == null)
                this.objectSelectionControl1.SelectedObject = null;
        }

        protected override bool ValidateToolControl() {
            // A pitch of zero or less fails validation; unlike the create tool, this check does
            // not require a chosen component.
            return SelectedPitch > 0;
        }
    }
}
