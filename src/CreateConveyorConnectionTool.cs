/*
 * A tool panel that creates a ConveyorConnection linking a station conveyor to a conveyor-type
 * mechanical unit of an IRC5 controller. Register wires the "CreateConveyorConnection" command to
 * show the panel in the ObjectBrowser host. On Load, SetupEntireContent fills both combo boxes,
 * the ConnectionPointControl is loaded from the chosen pair, and the panel starts following
 * ProjectObjectChanged to keep both lists current; the designer's Dispose removes that handler.
 * Apply adds a connection to the conveyor's layout, names it, binds the unit and its controller,
 * applies the connection points and makes sure the unit's task has a matching workobject. The
 * Initializing flag silences the combo and change handlers while lists or the layout are being
 * modified.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Internal;
using System;
using System.Linq;
using System.Windows.Forms;
using ABBInternal.GUISupport;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABBInternal.StationLogic;
using ABBInternal.SpecialNodes;

namespace RobotStudio.UI.Simulation {
    /// <summary>
    ///   Used to create a connection between a conveyor and a mechanical unit.
    /// </summary>
    public partial class CreateConveyorConnectionTool : ToolControlBase {

        /// <summary>
        /// Static, so shared by every instance: Apply stores the conveyor it just used, and
        /// SetupEntireContent prefers it over the browser selection when rebuilding, then clears
        /// it.
        /// </summary>
        private static Conveyor _previousCnv;

        /// <summary>
        ///   Initializes a new instance of the <see cref="CreateConveyorConnectionTool"/> class.
        /// </summary>
        public CreateConveyorConnectionTool() {
            InitializeComponent();
        }

        /// <summary>
        ///   Gets or sets a value indicating whether initializing is on/off.
        /// </summary>
        private bool Initializing { get; set; }

        /// <summary>
        ///   Registers this instance.
        /// </summary>
        internal static void Register() {
            CommandBarButton cmdBar = CommandBarButton.FromID("CreateConveyorConnection");
            cmdBar.ExecuteCommand += ExecuteCommand;
            cmdBar.UpdateCommandUI += UpdateUI;
            ToolControlManager.RegisterToolCommand("CreateConveyorConnection",
                                                   ToolControlManager.FindToolHost(
                                                       "ObjectBrowser"));
        }

        /// <summary>
        ///   Executes the command.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The <see cref="ExecuteCommandEventArgs"/> instance containing
        /// the event data. </param>
        private static void ExecuteCommand(object sender, ExecuteCommandEventArgs e) {
            ToolControlManager.ShowTool(typeof(
                        CreateConveyorConnectionTool), "CreateConveyorConnection");
        }

        /// <summary>
        ///   Updates the ui.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The <see cref="UpdateCommandUIEventArgs"/> instance containing
        /// the event data. </param>
        private static void UpdateUI(object sender, UpdateCommandUIEventArgs e) {
            var st = Station.ActiveStation;
            if (st != null && st.Irc5Controllers.Any() &&
                st.GraphicComponents.OfType<Conveyor>().Any()) {
                // The station-level checks come first; the final test looks across all controllers
                // for a conveyor mechanical unit not yet tied to a connection, the same filter
                // SetupEntireContent uses to fill comboMechUnit.
                e.Enabled = st.Irc5Controllers.SelectMany(c => c.MechanicalUnits).
                               Any(m => m.MechanicalUnitType == MechanicalUnitType.Conveyor &&
                                        m.GetConveyorConnection() == null);
            }
        }

        /// <summary>
        /// Both combo boxes share this handler. During list rebuilds it returns at once, so the
        /// connection point control is not reloaded for each intermediate selection.
        /// </summary>
        private void combo_SelectedIndexChanged(object sender, EventArgs e) {
            if (Initializing) {
                return;
            }

            connectionPointControl.UpdateContent(comboConveyors.SelectedItem as Conveyor,
                                                 comboMechUnit.
                                                     SelectedItem as RsMechanicalUnit);
            ValidateToolControlInternal();
        }

        /// <summary>
        /// Shows each unit as "unit (controller)" so units with the same name on different
        /// controllers can be told apart; the parent cast relies on units being listed only from
        /// IRC5 controllers.
        /// </summary>
        private void comboMechUnit_Format(object sender, ListControlConvertEventArgs e) {
            RsMechanicalUnit mechUnit = e.ListItem as RsMechanicalUnit;

            if (mechUnit != null) {
                RsIrc5Controller controller = (RsIrc5Controller)mechUnit.Parent;
                e.Value = string.Format("{0} ({1})", mechUnit,
                                        controller.DisplayName);
            }
        }

        /// <summary>
        /// ValidateToolControl reports exactly this control's Enabled state, so any change to it
        /// has to trigger revalidation.
        /// </summary>
        private void connectionPointControl_EnabledChanged(object sender, EventArgs e) {
            ValidateToolControlInternal();
        }

        /// <summary>
        /// The lists are filled and the control loaded before ProjectObjectChanged is subscribed,
        /// so project changes only ever update an already populated panel.
        /// </summary>
        private void CreateConveyorConnectionTool_Load(object sender, EventArgs e) {
            pictureBoxWarning.Image = Images.Warning;

            SetupEntireContent();
            connectionPointControl.UpdateContent(comboConveyors.SelectedItem as Conveyor,
                                                 comboMechUnit.
                                                     SelectedItem as RsMechanicalUnit);
            ValidateToolControlInternal();

            ProjectObject.ProjectObjectChanged += Project_ProjectObjectChanged;
        }

        /// <summary>
        /// An async void event handler: exceptions, including those from the awaited apply, are
        /// logged rather than rethrown, and the Apply button stays disabled until the finally block
        /// runs.
        /// </summary>
        private async void CreateConveyorConnectionTool_Apply(object sender, EventArgs e) {
            EnableApplyButton(false);

            try {
                var cnv = (Conveyor)comboConveyors.SelectedItem;
                // Remembered so the next rebuild of the lists keeps this conveyor selected.
                _previousCnv = cnv;
                ConveyorConnection cnvConn = new ConveyorConnection();
                // Added to the layout before naming so the unique-name lookup against cnv sees the
                // conveyor's existing connections. Adding it changes the conveyor: Initializing keeps
                // that change from reloading the panel over the values about to be applied.
                Initializing = true;
                cnv.Layout.ConveyorConnections.Add(cnvConn);
                Initializing = false;
                cnvConn.Name = NamingManager.GetUniqueNameFromBaseName(
                                   NamingManager.GetDefaultNameForType(
                                       typeof(ConveyorConnection)),
                                   typeof(ConveyorConnection), cnv);

                var mechUnit = (RsMechanicalUnit)comboMechUnit.SelectedItem;
                // The connection refers to the unit by name together with the controller that owns
                // it.
                cnvConn.MechanicalUnitName = mechUnit.Name;
                cnvConn.Irc5Controller = (RsIrc5Controller)mechUnit.Parent;

                // The point apply is started first and awaited only after the workobject step, so
                // that step runs while the apply is still pending.
                var applyTask  = connectionPointControl.ApplyAsync(cnvConn);

                EnsureConveyorWorkobject(cnvConn);
                await applyTask;

                // Validation is rerun only once the connection points have been applied.
                ValidateToolControlInternal(); }
            catch (Exception ex) {
                ApplicationLogger.LogException(ex);
            }
            finally {
                EnableApplyButton(true);
            }
        }

        /// <summary>
        /// Keeps both combo boxes in step with the project: an object whose ContainingProject is
        /// null has been removed from it, any other object not yet listed is added. Mechanical
        /// units are added only if they are conveyor type, unconnected and owned by an IRC5
        /// controller. If the changed object was the selected one, the connection point control is
        /// reloaded unless Initializing is set, as during Apply's layout change.
        /// </summary>
        private void Project_ProjectObjectChanged(object sender,
                                                   ProjectObjectChangedEventArgs e) {
            var projectObject = e.ChangedObject;
            bool refreshContent = false;

            if (projectObject is Conveyor) {
                // Captured before the list is edited, so removing the selected conveyor still
                // counts as a change to the selection.
                var selectedCnv = comboConveyors.SelectedItem;
                if (projectObject.ContainingProject == null) {
                    comboConveyors.Items.Remove(projectObject);
                } else if (!comboConveyors.Items.Contains(projectObject)) {
                    comboConveyors.Items.Add(projectObject);
                }

                refreshContent = projectObject.Equals(selectedCnv);

                // When the selected item was removed, the first remaining item is picked, if any.
                if (comboConveyors.SelectedItem == null &&
                    comboConveyors.Items.Count > 0) {
                    comboConveyors.SelectedIndex = 0;
                }

            } else if (projectObject is RsMechanicalUnit) {
                var selectedMechUnit = comboMechUnit.SelectedItem;
                if (projectObject.ContainingProject == null) {
                    comboMechUnit.Items.Remove(projectObject);
                } else if (!comboMechUnit.Items.Contains(projectObject)) {
                    RsMechanicalUnit mechUnit = (RsMechanicalUnit)projectObject;
                    if (mechUnit.MechanicalUnitType == MechanicalUnitType.Conveyor &&
                        mechUnit.GetConveyorConnection() == null &&
                        mechUnit.Parent is RsIrc5Controller) {

                        comboMechUnit.Items.Add(projectObject);
                    }
                } else {
                    // A unit that is already listed stays in the list and the combo box is only
                    // asked to repaint.
                    comboMechUnit.Update();
                }

                refreshContent = projectObject.Equals(selectedMechUnit);

                if (comboMechUnit.SelectedItem == null &&
                    comboMechUnit.Items.Count > 0) {
                    comboMechUnit.SelectedIndex = 0;
                }
            }

            if (refreshContent && !Initializing) {
                connectionPointControl.UpdateContent(
                                comboConveyors.SelectedItem as Conveyor,
                                comboMechUnit.SelectedItem as RsMechanicalUnit);
                ValidateToolControlInternal();
            }
        }

        /// <summary>
        /// Looks in the connection's task for a workobject whose user frame is not programmed, is
        /// not robot-held and uses this mechanical unit, matching the name ignoring case; one is
        /// created only when none exists.
        /// </summary>
        private void EnsureConveyorWorkobject(ConveyorConnection cnvConn) {
            RsTask task = cnvConn.GetTask();
            // Without a task there is nowhere to declare a workobject, so nothing is done.
            if (task == null) {
                return;
            }

            RsWorkObject wobj = task.DataDeclarations.OfType<RsWorkObject>()
                .FirstOrDefault(w => !w.UserFrameProgrammed && !w.RobotHold &&
                                     w.UserFrameMechanicalUnit.Equals(
                                         cnvConn.MechanicalUnitName,
                                         StringComparison.OrdinalIgnoreCase));

            if (wobj == null) {
                wobj = new RsWorkObject();

                // The name is "wobj_" plus the unit name in lowercase, so unit "CNV1" gives
                // "wobj_cnv1"; if that is not a valid name in the task's scope, a generated unique
                // workobject name is used.
                string name = "wobj_" + cnvConn.MechanicalUnitName.ToLowerInvariant();
                if (!task.IsValidRapidNameInTaskScope(name)) {
                    name = NamingManager.GetUniqueNameForType(
                        typeof(RsWorkObject), task);
                }

                wobj.Name = name;
                wobj.RobotHold = false;
                wobj.UserFrameMechanicalUnit = cnvConn.MechanicalUnitName;
                wobj.UserFrameProgrammed = false;
                // Module and storage type come from the RobotStudio options, not from this panel.
                wobj.ModuleName = (string)Options.GetValue(
                                        "RobotStudio", "SyncDataWorkObject.ModuleName");
                wobj.StorageType = (RapidStorageType)Options.GetValue(
                    "RobotStudio", "CreateWorkObjectTool.WobjStorageType");
                task.DataDeclarations.Add(wobj);

                Logger.AddMessage(new
                                      LogMessage(
                                      string.Format(
                                          SimulationResource.WORKOBJECT_CREATED_MESSAGE,
                                          wobj.Name, cnvConn.MechanicalUnitName)));
            }

            // Applies to the workobject whether it was found or just created.
            bool setAsActive = (bool)Options.GetValue(
                "RobotStudio", "CreateWorkObjectTool.SetWorkobjectAsActive");

            if (setAsActive) {
                task.ActiveWorkObject = wobj;
            }
        }

        private Conveyor GetSelectedConveyor() {
            // When a conveyor's connections node is selected instead of the conveyor itself, its
            // parent conveyor is used.
            Conveyor cnv = ABB.Robotics.RobotStudio.Selection.SelectedObjects.SingleSelectedObject as Conveyor;
            if (cnv == null) {
                SpecialNodeCnvConnections cnvConnNode =
                    ABB.Robotics.RobotStudio.Selection.SelectedObjects.SingleSelectedObject as
                        SpecialNodeCnvConnections;
                cnv = cnvConnNode?.Parent as Conveyor;
            }

            return cnv;
        }

        private void SetupEntireContent() {
            var station = Station.ActiveStation;
            if (station == null) {
                return;
            }
            // A conveyor already chosen in the combo box wins over anything stored earlier, so a
            // rebuild keeps the current choice.
            if (comboConveyors.SelectedItem != null) {
                _previousCnv = comboConveyors.SelectedItem as Conveyor;
            }

            Initializing = true;
            comboConveyors.Items.Clear();
            comboConveyors.Items.AddRange(station.GraphicComponents
                                                 .OfType<Conveyor>().ToArray());
            // Selection priority: the remembered conveyor, then the one selected in the browser,
            // then the first in the list.
            var cnv = _previousCnv ?? GetSelectedConveyor();
            if (cnv != null && comboConveyors.Items.Contains(cnv)) {
                comboConveyors.SelectedItem = cnv;
            } else {
                comboConveyors.SelectedIndex = 0;
            }

            comboMechUnit.Items.Clear();
            comboMechUnit.Items.AddRange(station.Irc5Controllers.SelectMany(c => c.MechanicalUnits)
                                            .Where(m => m.MechanicalUnitType ==
                                                        MechanicalUnitType.Conveyor &&
                                                        m.GetConveyorConnection() == null).
                                            ToArray());

            // Initializing is cleared before the first unit is picked, so that pick reaches
            // combo_SelectedIndexChanged; with no units left the control is cleared with null
            // inputs.
            Initializing = false;

            if (comboMechUnit.Items.Count > 0) {
                comboMechUnit.SelectedIndex = 0;
            } else {
                connectionPointControl.UpdateContent(null, null);
            }

            // Cleared so a conveyor remembered from this rebuild or an earlier Apply is not reused
            // later unless the combo box still holds it.
            _previousCnv = null;
        }

        /// <summary>
        ///   Validates the tool control.
        /// </summary>
        /// <returns> Returns true if valid, else false. </returns>
        protected override bool ValidateToolControl() {
            return connectionPointControl.Enabled;
        }
    }
}
