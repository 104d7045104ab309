/*
 * Tool panel that edits an existing conveyor connection: its mechanical unit, that unit's
 * controller, and the connection point settings held by connectionPointControl. Register wires a
 * command that opens the tool and is enabled only when exactly one ConveyorConnection is selected.
 * On load, the combo is filled with the connection's own unit plus unconnected conveyor units.
 * ProjectObjectChanged then keeps the list, the name and the connection point in step with station
 * edits. Apply is offered when the connection point control is enabled and HasChanges finds a
 * difference.
 */
using ABBInternal.GUISupport;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Selection;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.Services.Controller;
using RobotStudio.API.Internal;

namespace RobotStudio.UI.Simulation {
    public partial class ModifyConveyorConnectionTool : ToolControlBase {
        /// <summary>
        /// Backing field for SelectedConnection. Project_ProjectObjectChanged reads it directly,
        /// and it stays null until SetupEntireContent sets it.
        /// </summary>
        private ConveyorConnection _connection;

        public ModifyConveyorConnectionTool() {
            InitializeComponent();
        }

        /// <summary>
        /// True only while SetupEntireContent refills the combo, so SelectedIndexChanged does not
        /// reload the connection point control for each intermediate change.
        /// </summary>
        private Boolean Initializing {
            get; set;
        }

        /// <summary>
        /// The setter rejects null and copies the display name into the read-only text box.
        /// </summary>
        private ConveyorConnection SelectedConnection {
            get { return _connection; }
            set {
                if (value == null) {
                    throw new ArgumentNullException("value");
                }
                _connection = value;
                textBoxConnection.Text = _connection.DisplayName;
            }
        }

        /// <summary>
        /// Hooks the ModifyConveyorConnection command's execute and enable handlers and registers
        /// the tool with the ObjectBrowser host.
        /// </summary>
        internal static void Register() {
            CommandBarButton cmdModifyConveyorConnection = CommandBarButton.FromID("ModifyConveyorConnection");
            cmdModifyConveyorConnection.ExecuteCommand += ExecuteCommand;
            cmdModifyConveyorConnection.UpdateCommandUI += UpdateUI;

            ToolControlManager.RegisterToolCommand("ModifyConveyorConnection", ToolControlManager.FindToolHost("ObjectBrowser"));
        }

        private static void ExecuteCommand(Object sender, ExecuteCommandEventArgs e) {
            ToolControlManager.ShowTool(typeof(ModifyConveyorConnectionTool), "ModifyConveyorConnection");
        }

        private static void UpdateUI(Object sender, UpdateCommandUIEventArgs e) {
            // Enabled only for a single selected ConveyorConnection; SetupEntireContent later
            // takes that selection as the connection to edit.
            e.Enabled = SelectedObjects.SingleSelectedObject is ConveyorConnection;
        }

        #region Event Handlers
        /// <summary>
        /// Shows each unit as its name followed by its controller in parentheses; for example, unit
        /// U under controller C displays as "U (C)".
        /// </summary>
        private void comboMechUnit_Format(object sender, ListControlConvertEventArgs e) {
            RsMechanicalUnit mechUnit = e.ListItem as RsMechanicalUnit;
            if (mechUnit != null) {
                RsIrc5Controller controller = (RsIrc5Controller)mechUnit.Parent;
                e.Value = string.Format("{0} ({1})", mechUnit, controller.DisplayName);
            }
        }

        /// <summary>
        /// Ignored while initializing. Otherwise it reloads the connection point control for the
        /// new unit and revalidates, which can switch Apply on or off.
        /// </summary>
        private void comboMechUnit_SelectedIndexChanged(Object sender, EventArgs e) {
            if (Initializing) {
                return;
            }
            RsMechanicalUnit mechanicalUnit = comboMechUnit.SelectedItem as RsMechanicalUnit;

            connectionPointControl.UpdateContent((Conveyor)SelectedConnection.Parent, mechanicalUnit);
            ValidateToolControlInternal();
        }

        /// <summary>
        /// Whether connectionPointControl is enabled is one half of ValidateToolControl, so any
        /// change here re-evaluates Apply.
        /// </summary>
        private void connectionPointControl_EnabledChanged(Object sender, EventArgs e) {
            ValidateToolControlInternal();
        }

        /// <summary>
        /// Apply is disabled while the async apply runs so a second click cannot start an
        /// overlapping apply; on failure it is enabled again, on success validation decides.
        /// </summary>
        private async void ModifyConveyorConnectionTool_Apply(Object sender, EventArgs e) {
            EnableApplyButton(false);
            try {
                ConveyorConnection connection = SelectedConnection;
                // This cast throws if nothing is selected; the catch logs the exception and
                // re-enables Apply.
                RsMechanicalUnit mechanicalUnit = (RsMechanicalUnit)comboMechUnit.SelectedItem;
                // In the source mechanical unit might have been updated.
                connection.MechanicalUnitName = mechanicalUnit.Name;
                connection.Irc5Controller = (RsIrc5Controller)mechanicalUnit.Parent;
				await connectionPointControl.ApplyAsync(connection);
				// Validation now compares against the values just applied, which decides whether
				// Apply stays disabled; the return skips re-enabling it.
				ValidateToolControlInternal();
				return;
            }
            catch (Exception ex) {
                ApplicationLogger.LogException(ex);
            }
            EnableApplyButton(true);
        }

        /// <summary>
        /// Order matters. SetupEntireContent picks the connection and its unit before the
        /// connection point control is filled and validated. The change subscription comes last and
        /// is removed in Dispose.
        /// </summary>
        private void ModifyConveyorConnectionTool_Load(Object sender, EventArgs e) {
            pictureBoxWarning.Image = Images.Warning;

            // Initialize the entire tool content
            this.SetupEntireContent();

            RsMechanicalUnit selectedMechUnit = comboMechUnit.SelectedItem as RsMechanicalUnit;
            connectionPointControl.UpdateContent((Conveyor)SelectedConnection.Parent, selectedMechUnit);
            ValidateToolControlInternal();

            ProjectObject.ProjectObjectChanged += Project_ProjectObjectChanged;
        }

        /// <summary>
        /// Handles three cases. A change to the edited connection either closes the tool, when the
        /// connection has left the project, or refreshes its name. A change to a mechanical unit
        /// keeps the list limited to valid candidates. Anything else is ignored. The connection
        /// point control is reloaded only when the changed unit was the one selected.
        /// </summary>
        private void Project_ProjectObjectChanged(Object sender, ProjectObjectChangedEventArgs e) {
            ProjectObject projObj = e.ChangedObject;

            bool mechUnitChanged = false;
            if (projObj.Equals(SelectedConnection)) {
                if (projObj.ContainingProject == null) {
                    CloseTool();
                }
                else {
                    // Update object name, just in case.
                    textBoxConnection.Text = _connection.DisplayName;
                }
            }
            else if (projObj is RsMechanicalUnit) {
                // Captured before the list is edited, so a removed selected unit is still
                // recognized at the comparison below.
                object selectedMechUnit = comboMechUnit.SelectedItem;
                // Refresh list of mechanical units
                if (projObj.ContainingProject == null) {
                    // RsMechanicalUnit was deleted.
                    comboMechUnit.Items.Remove(projObj);
                }
                else if (!comboMechUnit.Items.Contains(projObj)) {
                    // RsMechanicalUnit was added
                    RsMechanicalUnit mechUnit = (RsMechanicalUnit)projObj;
                    // Matches the filter in SetupEntireContent, which collects units only from the
                    // station's IRC5 controllers.
                    if (mechUnit.MechanicalUnitType == MechanicalUnitType.Conveyor
                        && mechUnit.GetConveyorConnection() == null
                        && mechUnit.Parent is RsIrc5Controller) {
                        // This mechUnit is a valid candidate for conveyor connection
                        comboMechUnit.Items.Add(projObj);
                    }
                }
                mechUnitChanged = projObj.Equals(selectedMechUnit);

                // Removing the selected unit leaves no selection. Picking the first remaining unit
                // fires SelectedIndexChanged, which reloads the control.
                if (comboMechUnit.SelectedItem == null && comboMechUnit.Items.Count > 0) {
                    // comboMechUnit selected index might have changed in above code.
                    comboMechUnit.SelectedIndex = 0;
                }
            }

            if (mechUnitChanged) {
                RsMechanicalUnit selectedMechUnit = comboMechUnit.SelectedItem as RsMechanicalUnit;
                connectionPointControl.UpdateContent(SelectedConnection.Parent as Conveyor, selectedMechUnit);
                ValidateToolControlInternal();
            }
        }

        /// <summary>
        /// Returns true when a connection and a unit both exist and something differs. The checks
        /// cover controller, unit name, the four connection point values, a pending task frame
        /// alignment, and a base frame not yet updated. For example, changing only MinDistance in
        /// the control returns true at that check.
        /// </summary>
        private Boolean HasChanges() {
            ConveyorConnection connection = SelectedConnection;
            if (connection == null) {
                return false;
            }
            RsMechanicalUnit mechUnit = comboMechUnit.SelectedItem as RsMechanicalUnit;
            if (mechUnit == null) {
                return false;
            }

            if (connection.Irc5Controller != (RsIrc5Controller)mechUnit.Parent) {
                return true;
            }
            if (connection.MechanicalUnitName != mechUnit.Name) {
                return true;
            }
            if (connection.MaximumDistance != connectionPointControl.MaxDistance) {
                return true;
            }
            if (connection.MinimumDistance != connectionPointControl.MinDistance) {
                return true;
            }
            if (connection.StartWindowWidth != connectionPointControl.StartWindowWidth) {
                return true;
            }
            if (connection.TravelOffset != connectionPointControl.ConnectionPoint) {
                return true;
            }
            // Alignment counts as a change only when station layout is used and the unit's base
            // frame differs from identity beyond the tolerances passed to AreEqual.
            if (connectionPointControl.UseStationLayout && !VcManager.AreEqual(mechUnit.BaseFrame.Matrix, Matrix4.Identity, false, 0.001, 0.00001) && connectionPointControl.AlignTaskFrame) {
                return true;
            }
            if (!ApiServices.Conveyor.IsBaseFrameUpdated(connection)) {
                return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Returns with an empty combo when there is no active station. Otherwise it lists
        /// unconnected conveyor units from every controller and then adds the connection's own
        /// unit, which the filter excludes because that unit already has a connection.
        /// </summary>
        private void SetupEntireContent() {
            Station activeStation = Station.ActiveStation;
            if (activeStation == null) {
                return;
            }
            if (SelectedConnection == null) {
                SelectedConnection = SelectedObjects.SingleSelectedObject as ConveyorConnection;
            }

            RsMechanicalUnit selectedMechUnit = SelectedConnection.GetMechanicalUnit();
            Initializing = true;

            comboMechUnit.Items.Clear();
            // Note: Cannot use GetValidMechanicalUnitsForConveyor because it does not return the mechanical unit that is already connected.
            comboMechUnit.Items.AddRange(activeStation.Irc5Controllers.SelectMany(c=>c.MechanicalUnits)
                // Only show conveyor mechanical units, because the ConnectionPointControl will do a TCP server lookup.
                .Where(m=>m.MechanicalUnitType == MechanicalUnitType.Conveyor && m.GetConveyorConnection() == null).ToArray());
            comboMechUnit.Items.Add(selectedMechUnit);
            Initializing = false;
            // Set after Initializing is cleared, so SelectedIndexChanged runs once, for the real
            // selection.
            comboMechUnit.SelectedItem = selectedMechUnit;
        }

        /// <summary>
        /// Both conditions are required: a disabled connection point control blocks Apply even when
        /// changes are pending.
        /// </summary>
        protected override Boolean ValidateToolControl() {
            return connectionPointControl.Enabled && HasChanges();
        }

        /// <summary>
        /// Unsubscribes from the static ProjectObjectChanged event so that the disposed tool no
        /// longer receives station changes.
        /// </summary>
        protected override void Dispose(Boolean disposing) {
            connectionPointControl.EnabledChanged -= connectionPointControl_EnabledChanged;

            ProjectObject.ProjectObjectChanged -= Project_ProjectObjectChanged;

            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
