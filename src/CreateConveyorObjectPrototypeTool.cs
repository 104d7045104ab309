/*
 * Reuses the SetPitchTool form to create prototypes: its controls collect the component, pitch and
 * offset, and Create adds them as a new part to the selected source.
 */
using System;
using System.Windows.Forms;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio.Environment;

using RobotStudio.API.Internal;

namespace RobotStudio.UI.Simulation {
    public class CreateConveyorObjectPrototypeTool : SetPitchTool {
        /// <summary>
        /// Uses the first selected item as a source, or else casts it to a conveyor and takes its
        /// layout's source; any other item throws.
        /// </summary>
        ConveyorObjectSource ConveyorObjectSource {
            get { return ((Object[])Selection)[0] as ConveyorObjectSource
                    ?? ((ABB.Robotics.RobotStudio.Stations.Conveyor)((Object[])Selection)[0]).Layout.ObjectSource; }
        }

        public CreateConveyorObjectPrototypeTool() {
            ShowApplyButton = false;
            ShowCreateButton = true;
            // The base constructor has already attached the handler that edits an existing
            // prototype, so it is removed before the add handler goes on.
            Apply -= SetPitchTool_Apply;
            Apply += CreateConveyorObjectPrototypeTool_Apply;
        }

        protected override bool ValidateToolControl() {
            // Creating needs both a component and a pitch above zero.
            if (SelectedComponent == null || SelectedPitch <= 0) return false;
                
            return true;
        }

        void CreateConveyorObjectPrototypeTool_Apply(object sender, EventArgs e) {
            ConveyorObjectSource.AddPart(SelectedComponent, SelectedPitch, SelectedOffset);
        }

    }

}
