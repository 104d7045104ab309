/*
 * A tool panel that edits the target velocity of one selected conveyor and lets the user halt and
 * resume it while a simulation runs. Register hooks the "ConveyorSpeed" command button: UpdateUI
 * enables it when the single selected object is a Conveyor, and ExecuteCommand shows the panel in
 * the ObjectBrowser tool host. Each selection change stores the conveyor in _cnv, loads its
 * TargetVelocity into the numeric box and refreshes the Start/Stop buttons. The panel follows
 * Simulator.StateChanged only between its Activate and Deactivate events.
 */
using System;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace RobotStudio.UI.Simulation {
    /// <summary>
    ///   Tool used to set the speed, start and stop the conveyor.
    /// </summary>
    public partial class ConveyorSimulationPropertiesTool : ToolControlBase {
        /// <summary>
        /// The conveyor every instance handler reads and writes; it is set only by the selection
        /// handler, so those handlers depend on a selection having arrived first.
        /// </summary>
        private Conveyor _cnv;

        /// <summary>
        ///   Registers this instance.
        /// </summary>
        internal static void Register() {
            CommandBarButton cmdBar = CommandBarButton.FromID("ConveyorSpeed");
            cmdBar.ExecuteCommand += ExecuteCommand;
            cmdBar.UpdateCommandUI += UpdateUI;
            ToolControlManager.RegisterToolCommand("ConveyorSpeed",
                                                   ToolControlManager.FindToolHost(
                                                       "ObjectBrowser"));
        }

        /// <summary>
        ///   Updates the ui.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The <see cref="UpdateCommandUIEventArgs"/> instance containing
        /// the event data. </param>
        private static void UpdateUI(object sender, UpdateCommandUIEventArgs e) {
            Conveyor cnv = ABB.Robotics.RobotStudio.Selection.SelectedObjects.SingleSelectedObject as Conveyor;
            
            e.Enabled = cnv != null;
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="ConveyorSimulationPropertiesTool"/> class.
        /// </summary>
        public ConveyorSimulationPropertiesTool() {
            InitializeComponent();

            NeedsSelection = true;
            StickySelection = true;

            SelectionChanged += ConveyorSimulationPropertiesTool_SelectionChanged;

            // Simulator state is tracked only while the panel is active; on deactivation Stop is
            // also reset, so the conveyor is not left halted once the panel stops managing it.
            Activate += SubscribeEvents;
            Deactivate += UnsubscribeEvents;
        }

        private void UnsubscribeEvents(object sender, EventArgs e) {
            Simulator.StateChanged -= EnableDisableStartStop;
            _cnv.Stop = false;
        }

        private void SubscribeEvents(object sender, EventArgs e) {
            Simulator.StateChanged += EnableDisableStartStop;
        }

        /// <summary>
        /// While the simulation is Running or Resumed the buttons mirror the Stop flag: with Stop
        /// false, Start is disabled and Stop enabled. In any other state both buttons are disabled
        /// and Stop is cleared, so a conveyor halted in one run moves again in the next.
        /// </summary>
        private void EnableDisableStartStop(object sender, EventArgs e) {
            var state = Simulator.State;
            if (state == SimulationState.Running || state == SimulationState.Resumed) {
                buttonStart.Enabled = _cnv.Stop;
                buttonStop.Enabled = !_cnv.Stop;
            } else {
                buttonStart.Enabled = false;
                buttonStop.Enabled = false;
                _cnv.Stop = false;
            }
        }

        private void
            ConveyorSimulationPropertiesTool_SelectionChanged(object sender, EventArgs e) {
            _cnv = (Conveyor)Selection.Single();
            // _cnv is assigned before Value is set, so any ValueChanged raised here writes to the
            // newly selected conveyor.
            numericTextBox1.Value = _cnv.TargetVelocity;

            // The handler ignores its arguments, so nulls are passed to refresh the buttons for
            // the new conveyor.
            EnableDisableStartStop(null, null);
        }

        private static void ExecuteCommand(object sender, ExecuteCommandEventArgs e) {
            ToolControlManager.ShowTool(typeof(ConveyorSimulationPropertiesTool),
                                        "ConveyorSpeed");
        }


        /// <summary>
        /// Edits go straight to the conveyor; there is no separate apply step.
        /// </summary>
        private void numericTextBox1_ValueChanged(object sender, EventArgs e) {
            _cnv.TargetVelocity = numericTextBox1.Value;
        }

        private void buttonStop_Click(object sender, EventArgs e) {
            // The flag and both buttons change together, the same pairing EnableDisableStartStop
            // derives while the simulation runs.
            _cnv.Stop = true;
            buttonStop.Enabled = false;
            buttonStart.Enabled = true;
        }

        private void buttonStart_Click(object sender, EventArgs e) {
            _cnv.Stop = false;
            buttonStart.Enabled = false;
            buttonStop.Enabled = true;
        }
    }
}
