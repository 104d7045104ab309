/*
 * Lets the user choose, add, rename and remove the active station's simulation configurations, and
 * edit the active one: its virtual time mode, its initial saved state, and which objects it
 * simulates through a hosted tree. Every edit to the model runs inside an undo step. Changes that
 * come back from the model repopulate the controls while _isUpdating is set, so the controls' own
 * change handlers ignore them and do not write the values back. Tree check changes are queued and
 * applied together on the next Application.Idle. Additions or removals of simulatable objects only
 * set _doRefresh, which triggers a full refresh on the next UIEnvironment.Idle. Subscriptions made
 * in the constructor are removed when the window handle is destroyed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RobotStudio.API.Internal;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABBInternal.GUISupport;
using ABBInternal.StationLogic;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Diagnostics;

namespace RobotStudio.UI.Simulation
{
    /// <summary>
    /// Configuration setup for simulation.
    /// </summary>
    public class SimulationSetup : UserControl
    {
        /// <summary>
        /// WPF tree hosted in elementHost1. Its check events feed _pendingUpdates, and its
        /// selection events drive the settings panel and the state preview.
        /// </summary>
        private SimulatedObjectsTree _tree;
        /// <summary>
        /// True while this code writes to the combos, radios or tree itself. Each change handler
        /// returns early when it is set, so programmatic updates never become model edits or undo
        /// steps.
        /// </summary>
        private bool _isUpdating;
        /// <summary>
        /// Deferred-refresh request set by ProjectObject_ProjectObjectChanged.
        /// UIEnvironment_Idle_Refresh clears it and acts on it.
        /// </summary>
        private bool _doRefresh;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboScenario;
        private System.Windows.Forms.Button buttonAddScenario;
        private System.Windows.Forms.Button buttonRemoveScenario;
        private System.Windows.Forms.GroupBox groupBoxScenario;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboInitState;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.GroupBox groupBoxObject;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.Button buttonRename;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.RadioButton radioButtonTimeSlice;
        private System.Windows.Forms.RadioButton radioButtonFreeRun;
        private System.Windows.Forms.GroupBox groupBoxInitState;
        private System.Windows.Forms.WebBrowser webBrowser1;
        private System.Windows.Forms.Panel panelSpacer2;
        private System.Windows.Forms.Panel panelSpacer1;
        private System.Windows.Forms.ToolTip toolTip1;

        //
        // Constructor
        //
        
        /// <summary>
        /// Constructs the simulation setup control.
        /// </summary>
        public SimulationSetup()
        {
            InitializeComponent();

            // The tree is created here because InitializeComponent leaves elementHost1.Child null.
            _tree = new SimulatedObjectsTree();
            elementHost1.Child = _tree;
            _tree.SelectionChanged += tree_SelectionChanged;
            _tree.ItemCheckChanged += _tree_ItemCheckChanged;

            // Register for events
            Project.ActiveProjectChanged += Project_ActiveProjectChanged;
            // These static-event subscriptions must stay matched one-for-one with the removals in
            // OnHandleDestroyed.
            Simulator.ActiveConfigurationChanged += Simulator_ActiveConfigurationChanged;
            Project.UndoContext.Undone += UndoContext_UndoneRedone;
            Project.UndoContext.Redone += UndoContext_UndoneRedone;
            ProjectObject.ProjectObjectChanged += ProjectObject_ProjectObjectChanged;
            Application.Idle += Application_Idle;

            // Fills both combos and selects the active configuration's values before the idle
            // refresh handler is attached.
            RefreshContents();

            // Drops any request raised by object events during the initial fill, since the
            // contents are now current.
            _doRefresh = false;
            UIEnvironment.Idle += UIEnvironment_Idle_Refresh;
        }

        /// <summary>
        /// Performs at most one full refresh per request and postpones it while a programmatic
        /// update is in progress.
        /// </summary>
        private void UIEnvironment_Idle_Refresh(object sender, EventArgs e)
        {
            if (_doRefresh && !_isUpdating)
            {
                // Cleared before refreshing, so a request raised during RefreshContents sets the
                // flag again and is handled on a later idle instead of being lost.
                _doRefresh = false;

                RefreshContents();
            }
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Unsubscribing here ties the subscriptions to the lifetime of the window handle
            // rather than to disposal.
            base.OnHandleDestroyed(e);

            // Unregister for events
            Project.ActiveProjectChanged -= Project_ActiveProjectChanged;
            Simulator.ActiveConfigurationChanged -= Simulator_ActiveConfigurationChanged;
            Project.UndoContext.Undone -= UndoContext_UndoneRedone;
            Project.UndoContext.Redone -= UndoContext_UndoneRedone;
            ProjectObject.ProjectObjectChanged -= ProjectObject_ProjectObjectChanged;
            Application.Idle -= Application_Idle;

            UIEnvironment.Idle -= UIEnvironment_Idle_Refresh;
        }

        private void UndoContext_UndoneRedone(object sender, EventArgs e)
        {
            // The tree needs to update its check states, similar to ProjectObject_ObjectChanged
            RefreshContents();
        }

        /// <summary>
        /// Rebuilds both combos from Station.ActiveStation and then reselects values from the
        /// active configuration.
        /// </summary>
        private void RefreshContents()
        {
            // Refresh scenarios
            Station station = Station.ActiveStation;
            comboScenario.Items.Clear();
            comboScenario.Items.AddRange(station.SimulationConfigurations.ToArray());

            // Refresh initial states
            comboInitState.Items.Clear();
            // Placeholder entry at index 0. The initial-state handlers map index 0 to a null
            // InitialState.
            comboInitState.Items.Add("<" + SimulationResource.None + ">");
            comboInitState.Items.AddRange(station.SavedStates.Select(s => s.Name));

            OnActiveConfigurationChanged();
        }

        void Project_ActiveProjectChanged(object sender, EventArgs e)
        {
            // The control reads everything from the active station, so its window is closed rather
            // than rebound to the new project.
            UIEnvironment.Windows[this].Close();
        }

        void Simulator_ActiveConfigurationChanged(object sender, EventArgs e)
        {
            OnActiveConfigurationChanged();
        }

        /// <summary>
        /// Handles three cases. Adding or removing a simulatable object defers a full refresh. An
        /// UpdateState on the active configuration re-syncs the tree's check marks. An UpdateState
        /// on the station rebuilds the saved-state list.
        /// </summary>
        private void ProjectObject_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
        {
            Station station = Station.ActiveStation;
            SimulationConfiguration config = Simulator.ActiveConfiguration;

            // Certain object types may be added or removed from the station while the dialog is open. Compare updateState anyway to 
            // cover undo/redo of changes that take effect through the simulated objects (such as IRC5 controllers or smart components)
            // This is not caught by other conditionals below.
            if ((e.ChangedObject is SmartComponent || e.ChangedObject is RsIrc5Controller || e.ChangedObject is RsTask
                || e.ChangedObject is Conveyor)
                && (e.ChangeType == ProjectObjectChangeType.Added || e.ChangeType == ProjectObjectChangeType.Removed))
            {
                // The object must be marked for during the refresh period.
                _doRefresh = true;

                // Returning here skips the state checks below; the refresh runs later on idle.
                return;
            }

            if (e.ChangedObject == config && e.ChangeType == ProjectObjectChangeType.UpdateState)
            {
                // Guards against the tree's check events during the re-sync being queued as new
                // user edits.
                _isUpdating = true;
                _tree.UpdateCheckStates(Simulator.ActiveConfiguration);
                _isUpdating = false;
            }
            else if (e.ChangedObject == station && e.ChangeType == ProjectObjectChangeType.UpdateState)
            {
                // Kept so the selection can be restored after the list is rebuilt, provided that
                // saved state still exists.
                object selectedState = comboInitState.SelectedItem;

                _isUpdating = true;
                comboInitState.Items.Clear();
                comboInitState.Items.Add("<" + SimulationResource.None + ">");
                comboInitState.Items.AddRange(station.SavedStates.Select(s => s.Name));

                // Matching is by name string. Example: with states "A" and "B", if "B" was
                // selected and then deleted, the rebuilt list no longer contains it and the else
                // branch runs.
                if (comboInitState.Items.Contains(selectedState))
                {
                    comboInitState.SelectedItem = selectedState;
                }
                else
                {
                    // The selected state is gone. The combo shows the none entry, and
                    // config.InitialState is cleared inside the current undo step through
                    // AppendToUndoStep. The preview is hidden because it has no state left to
                    // show.
                    comboInitState.SelectedIndex = 0;
                    Project.UndoContext.AppendToUndoStep((string)null);
                    config.InitialState = null;
                    Project.UndoContext.EndUndoStep();
                    groupBoxInitState.Visible = false;
                }
                _isUpdating = false;
            }
        }

        /// <summary>
        /// Pushes the active configuration's values into the controls and the tree. When there is
        /// no active configuration it returns early and leaves the controls unchanged.
        /// </summary>
        private void OnActiveConfigurationChanged()
        {
            SimulationConfiguration config = Simulator.ActiveConfiguration;
            if (config == null)
                return;

            _isUpdating = true;

            // Select scenario
            comboScenario.SelectedItem = config;

            // Both radios are set explicitly. Their CheckedChanged events return early because
            // _isUpdating is set.
            radioButtonTimeSlice.Checked = (config.VirtualTimeMode == VirtualTimeMode.TimeSlice);
            radioButtonFreeRun.Checked = (config.VirtualTimeMode == VirtualTimeMode.FreeRun);

            // Select initial state
            string iniState = config.InitialState;
            // Falls back to the none entry when the configuration has no initial state or names
            // one that is not in the list.
            if (!string.IsNullOrEmpty(iniState) && comboInitState.Items.Contains(iniState))
                comboInitState.SelectedItem = iniState;
            else
                comboInitState.SelectedIndex = 0;

            _tree.Update(Station.ActiveStation, config);

            _isUpdating = false;
        }

        private void comboScenario_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_isUpdating)
                return;
            // A user choice in the combo makes that configuration the active one.
            Simulator.ActiveConfiguration = (SimulationConfiguration)comboScenario.SelectedItem;
        }

        private void comboInitState_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_isUpdating)
                return;

            try
            {
                // The undo step is named after the label text without its trailing colon; for
                // example, "Initial state:" becomes "Initial state".
                Project.UndoContext.BeginUndoStep(label2.Text.TrimEnd(':'));
                // Index 0 is the none entry and stores null.
                Simulator.ActiveConfiguration.InitialState = (comboInitState.SelectedIndex == 0) ? null : (string)comboInitState.SelectedItem;
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }

            // The preview depends on InitialState, so it is refreshed after every change.
            UpdateStateDisplay();
        }

        /// <summary>
        /// Both radios share this handler, so one switch calls it twice, once for each button. Each
        /// call derives the mode from radioButtonTimeSlice alone, so both calls store the same
        /// value.
        /// </summary>
        private void radioButtonVTMode_CheckedChanged(object sender, EventArgs e)
        {
            if (_isUpdating)
                return;
            try
            {
                Project.UndoContext.BeginUndoStep(label4.Text.TrimEnd(':'));
                Simulator.ActiveConfiguration.VirtualTimeMode = radioButtonTimeSlice.Checked ?
                    VirtualTimeMode.TimeSlice : VirtualTimeMode.FreeRun;
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }

        /// <summary>
        /// Only the first selected object is used. A controller or task gets its settings editor; a
        /// task uses its parent controller's configuration. Any other selection empties the panel.
        /// </summary>
        void tree_SelectionChanged()
        {
            ProjectObject obj = _tree.Selection.FirstOrDefault();
            Control ctrl = null;

            if (obj is RsIrc5Controller)
                ctrl = new ControllerSettings(Simulator.ActiveConfiguration.ControllerConfigurations[(RsIrc5Controller)obj]);
            else if (obj is RsTask)
            {
                var task = (RsTask)obj;
                var ctrlObj = task.Parent as RsIrc5Controller;
                ctrl = new TaskSettings(Simulator.ActiveConfiguration.ControllerConfigurations[ctrlObj], task);
            }

            groupBoxObject.Controls.Clear();
            if (ctrl != null)
            {
                groupBoxObject.Text = string.Format(SimulationResource.SimulationObjectSettings, obj);
                ctrl.Dock = DockStyle.Top;
                groupBoxObject.Controls.Add(ctrl);
            }
            // The spacer is shown only together with the settings group box.
            groupBoxObject.Visible = panelSpacer2.Visible = ctrl != null;

            UpdateStateDisplay();
        }

        /// <summary>
        /// Shows HTML for the selected object's part of the initial saved state. The box is hidden
        /// when nothing is selected, when no initial state is set, or when the helper returns empty
        /// HTML.
        /// </summary>
        private void UpdateStateDisplay()
        {
            string html = null;
            ProjectObject obj = _tree.Selection.FirstOrDefault();
            string iniState = Simulator.ActiveConfiguration.InitialState;
            if (obj != null && !string.IsNullOrEmpty(iniState))
                html = SavedStateHelper.GetStateHtml(Station.ActiveStation, iniState, obj);

            if (!string.IsNullOrEmpty(html))
            {
                groupBoxInitState.Visible = true;
                webBrowser1.DocumentText = html;
            }
            else
            {
                groupBoxInitState.Visible = false;
            }
        }

        /// <summary>
        /// Queue of (object, checked) pairs from tree check events. They are applied on the next
        /// Application.Idle so that checks made together land in one undo step.
        /// </summary>
        private List<Tuple<ProjectObject, bool>> _pendingUpdates = new List<Tuple<ProjectObject, bool>>();

        private void _tree_ItemCheckChanged(ProjectObject obj, bool check)
        {
            // Check changes that this code makes itself, while _isUpdating is set, are not queued.
            if (_isUpdating)
                return;

            _pendingUpdates.Add(new Tuple<ProjectObject, bool>(obj, check));
        }

        private void Application_Idle(object sender, EventArgs e)
        {
            if (_pendingUpdates.Count == 0)
                return;

            // The queue is copied and cleared before applying, so check events raised while the
            // model changes go into the next batch instead of being cleared with this one.
            var updates = _pendingUpdates.ToArray();
            _pendingUpdates.Clear();

            var config = Simulator.ActiveConfiguration;

            try
            {
                // The whole batch is one undo step, named after the first queued object.
                Project.UndoContext.BeginUndoStep(string.Format(SimulationResource.SimulateObjectUndoStep, updates[0].Item1));
                foreach (var p in updates)
                {
                    // Skips objects that left the project before the idle pass ran.
                    if (p.Item1.ContainingProject == null)
                        continue;

                    // A task toggles its Active flag in its controller's task configuration
                    // instead of being added to SimulatedObjects.
                    if (p.Item1 is RsTask)
                    {
                        RsTask task = (RsTask)p.Item1;
                        var ctrl = task.Parent as RsIrc5Controller;
                        var ctrlSim = config.ControllerConfigurations[ctrl];
                        ctrlSim.TaskConfigurations[task].Active = p.Item2;
                        continue;
                    }

                    // With onlyHidden true, recursion into children happens only when the object
                    // is a protected or base smart component.
                    SetSimulatedRec(p.Item1, p.Item2, true);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown. The finally block still closes the undo
                // step, so changes applied before the failure stay in it.
                ApplicationLogger.LogException(ex, false);
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }

        /// <summary>
        /// Adds obj to the active configuration's SimulatedObjects only if it is a controller, a
        /// conveyor, or a smart component with CanBeSimulated. Removes obj for any type, and
        /// Contains prevents duplicates. Deeper calls pass onlyHidden false, so every descendant is
        /// visited. Example: checking a protected smart component S whose child smart component C
        /// can be simulated adds S, then adds C and visits C's children.
        /// </summary>
        private void SetSimulatedRec(ProjectObject obj, bool simulated, bool onlyHidden)
        {
            var config = Simulator.ActiveConfiguration;
            var smartComp = obj as SmartComponent;

            // Make sure we can be simulated
            if (simulated && !config.SimulatedObjects.Contains(obj))
                if (obj is RsIrc5Controller || (smartComp != null && smartComp.CanBeSimulated) || obj is Conveyor)
                    config.SimulatedObjects.Add(obj);
            if (!simulated && config.SimulatedObjects.Contains(obj))
                config.SimulatedObjects.Remove(obj);

            // Recurse down in the tree for also the non-visible parts, which are not shown in the tree,
            // but may be referenced from normally shown parts in the tree.
            if (obj is IHasGraphicComponents)
            {
                // Only IRC5 and smart components can have child objects (that are not displayed)
                // and needs to have state updated in recursion.
                if (!onlyHidden || (smartComp != null && (smartComp.IsProtected || smartComp.IsBaseComponent)))
                {
                    foreach (GraphicComponent ch in ((IHasGraphicComponents)obj).GraphicComponents)
                        SetSimulatedRec(ch, simulated, false);
                }
            }
        }

        private void buttonAddScenario_Click(object sender, EventArgs e)
        {
            // Proposes the scenario text plus the count plus one; with two existing
            // configurations, the suffix is 3.
            string name = ShowNameDialog(SimulationResource.SimulationScenario + (Station.ActiveStation.SimulationConfigurations.Count + 1));
            // A cancelled dialog yields null, and nothing is added.
            if (string.IsNullOrEmpty(name))
                return;

            try
            {
                // Trailing dots are trimmed from the button text, so "Add..." becomes "Add".
                Project.UndoContext.BeginUndoStep(buttonAddScenario.Text.TrimEnd('.') + " " + name);

                var scenario = new SimulationConfiguration { Name = name };
                Station.ActiveStation.SimulationConfigurations.Add(scenario);
                // The new configuration is appended to the combo directly instead of rebuilding
                // the list.
                comboScenario.Items.Add(scenario);
                Simulator.ActiveConfiguration = scenario;
                // At least two configurations now exist, so removal becomes possible.
                buttonRemoveScenario.Enabled = true;
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }

        private void buttonRemoveScenario_Click(object sender, EventArgs e)
        {
            try
            {
                SimulationConfiguration config = Simulator.ActiveConfiguration;
                Project.UndoContext.BeginUndoStep(buttonRemoveScenario.Text + " " + config);

                // The item is removed from the combo first. Selecting index 0 then runs
                // comboScenario_SelectedIndexChanged, which makes the first remaining
                // configuration active before the old one leaves the station.
                comboScenario.Items.Remove(config);
                comboScenario.SelectedIndex = 0;
                Station.ActiveStation.SimulationConfigurations.Remove(config);
                // Disabled once one scenario remains, so this button never empties the list.
                buttonRemoveScenario.Enabled = (comboScenario.Items.Count > 1);
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }

        private void buttonRename_Click(object sender, EventArgs e)
        {
            string name = ShowNameDialog(Simulator.ActiveConfiguration.Name);
            if (string.IsNullOrEmpty(name))
                return;

            try
            {
                Project.UndoContext.BeginUndoStep(buttonRename.Text + " " + Simulator.ActiveConfiguration);
                Simulator.ActiveConfiguration.Name = name;

                // Calls ComboBox's non-public RefreshItems through reflection so the list re-reads
                // the renamed configuration's display text. The item objects themselves are
                // unchanged.
                Type type = comboScenario.GetType();
                MethodInfo method = type.GetMethod("RefreshItems", BindingFlags.NonPublic | BindingFlags.Instance);
                method.Invoke(comboScenario, null);
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Runs the command registered under the "StationEditor" ID.
            CommandBarButton.FromID("StationEditor").Execute();
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            RefreshContents();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            UIEnvironment.Windows[this].Close();
        }

        /// <summary>
        /// Returns the entered name, or null when the dialog is not confirmed with OK.
        /// </summary>
        private string ShowNameDialog(string initName)
        {
            // The validator returns error text for blank or whitespace-only names and null to
            // accept a name.
            RenameCtrl ctrl = new RenameCtrl(SimulationResource.NameOfScenario, 
                s => string.IsNullOrWhiteSpace(s) ? SimulationResource.TypeAName : null);
            ctrl.InitName = initName;

            if (DialogBox.Show(this, ctrl, SimulationResource.SimulationScenario) != DialogResult.OK)
                return null;

            return ctrl.NewName;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Both radios are wired to radioButtonVTMode_CheckedChanged, and
        /// elementHost1.Child stays null until the constructor assigns the tree.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimulationSetup));
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.comboScenario = new System.Windows.Forms.ComboBox();
            this.buttonAddScenario = new System.Windows.Forms.Button();
            this.buttonRemoveScenario = new System.Windows.Forms.Button();
            this.buttonRename = new System.Windows.Forms.Button();
            this.groupBoxScenario = new System.Windows.Forms.GroupBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
            this.label4 = new System.Windows.Forms.Label();
            this.radioButtonTimeSlice = new System.Windows.Forms.RadioButton();
            this.radioButtonFreeRun = new System.Windows.Forms.RadioButton();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBoxInitState = new System.Windows.Forms.GroupBox();
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.panelSpacer2 = new System.Windows.Forms.Panel();
            this.groupBoxObject = new System.Windows.Forms.GroupBox();
            this.panelSpacer1 = new System.Windows.Forms.Panel();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.label2 = new System.Windows.Forms.Label();
            this.comboInitState = new System.Windows.Forms.ComboBox();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.buttonClose = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.flowLayoutPanel1.SuspendLayout();
            this.groupBoxScenario.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.flowLayoutPanel3.SuspendLayout();
            this.groupBoxInitState.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.label1);
            this.flowLayoutPanel1.Controls.Add(this.comboScenario);
            this.flowLayoutPanel1.Controls.Add(this.buttonAddScenario);
            this.flowLayoutPanel1.Controls.Add(this.buttonRemoveScenario);
            this.flowLayoutPanel1.Controls.Add(this.buttonRename);
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // comboScenario
            // 
            this.comboScenario.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboScenario.FormattingEnabled = true;
            resources.ApplyResources(this.comboScenario, "comboScenario");
            this.comboScenario.Name = "comboScenario";
            this.comboScenario.SelectedIndexChanged += new System.EventHandler(this.comboScenario_SelectedIndexChanged);
            // 
            // buttonAddScenario
            // 
            resources.ApplyResources(this.buttonAddScenario, "buttonAddScenario");
            this.buttonAddScenario.Name = "buttonAddScenario";
            this.buttonAddScenario.UseVisualStyleBackColor = true;
            this.buttonAddScenario.Click += new System.EventHandler(this.buttonAddScenario_Click);
            // 
            // buttonRemoveScenario
            // 
            resources.ApplyResources(this.buttonRemoveScenario, "buttonRemoveScenario");
            this.buttonRemoveScenario.Name = "buttonRemoveScenario";
            this.buttonRemoveScenario.UseVisualStyleBackColor = true;
            this.buttonRemoveScenario.Click += new System.EventHandler(this.buttonRemoveScenario_Click);
            // 
            // buttonRename
            // 
            resources.ApplyResources(this.buttonRename, "buttonRename");
            this.buttonRename.Name = "buttonRename";
            this.buttonRename.UseVisualStyleBackColor = true;
            this.buttonRename.Click += new System.EventHandler(this.buttonRename_Click);
            // 
            // groupBoxScenario
            // 
            this.groupBoxScenario.Controls.Add(this.splitContainer1);
            this.groupBoxScenario.Controls.Add(this.flowLayoutPanel2);
            resources.ApplyResources(this.groupBoxScenario, "groupBoxScenario");
            this.groupBoxScenario.Name = "groupBoxScenario";
            this.groupBoxScenario.TabStop = false;
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.elementHost1);
            this.splitContainer1.Panel1.Controls.Add(this.flowLayoutPanel3);
            this.splitContainer1.Panel1.Controls.Add(this.label3);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.groupBoxInitState);
            this.splitContainer1.Panel2.Controls.Add(this.panelSpacer2);
            this.splitContainer1.Panel2.Controls.Add(this.groupBoxObject);
            this.splitContainer1.Panel2.Controls.Add(this.panelSpacer1);
            // 
            // elementHost1
            // 
            resources.ApplyResources(this.elementHost1, "elementHost1");
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Child = null;
            // 
            // flowLayoutPanel3
            // 
            resources.ApplyResources(this.flowLayoutPanel3, "flowLayoutPanel3");
            this.flowLayoutPanel3.Controls.Add(this.label4);
            this.flowLayoutPanel3.Controls.Add(this.radioButtonTimeSlice);
            this.flowLayoutPanel3.Controls.Add(this.radioButtonFreeRun);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // radioButtonTimeSlice
            // 
            resources.ApplyResources(this.radioButtonTimeSlice, "radioButtonTimeSlice");
            this.radioButtonTimeSlice.Name = "radioButtonTimeSlice";
            this.radioButtonTimeSlice.TabStop = true;
            this.toolTip1.SetToolTip(this.radioButtonTimeSlice, resources.GetString("radioButtonTimeSlice.ToolTip"));
            this.radioButtonTimeSlice.UseVisualStyleBackColor = true;
            this.radioButtonTimeSlice.CheckedChanged += new System.EventHandler(this.radioButtonVTMode_CheckedChanged);
            // 
            // radioButtonFreeRun
            // 
            resources.ApplyResources(this.radioButtonFreeRun, "radioButtonFreeRun");
            this.radioButtonFreeRun.Name = "radioButtonFreeRun";
            this.radioButtonFreeRun.TabStop = true;
            this.toolTip1.SetToolTip(this.radioButtonFreeRun, resources.GetString("radioButtonFreeRun.ToolTip"));
            this.radioButtonFreeRun.UseVisualStyleBackColor = true;
            this.radioButtonFreeRun.CheckedChanged += new System.EventHandler(this.radioButtonVTMode_CheckedChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // groupBoxInitState
            // 
            this.groupBoxInitState.Controls.Add(this.webBrowser1);
            resources.ApplyResources(this.groupBoxInitState, "groupBoxInitState");
            this.groupBoxInitState.Name = "groupBoxInitState";
            this.groupBoxInitState.TabStop = false;
            // 
            // webBrowser1
            // 
            resources.ApplyResources(this.webBrowser1, "webBrowser1");
            this.webBrowser1.Name = "webBrowser1";
            // 
            // panelSpacer2
            // 
            resources.ApplyResources(this.panelSpacer2, "panelSpacer2");
            this.panelSpacer2.Name = "panelSpacer2";
            // 
            // groupBoxObject
            // 
            resources.ApplyResources(this.groupBoxObject, "groupBoxObject");
            this.groupBoxObject.Name = "groupBoxObject";
            this.groupBoxObject.TabStop = false;
            // 
            // panelSpacer1
            // 
            resources.ApplyResources(this.panelSpacer1, "panelSpacer1");
            this.panelSpacer1.Name = "panelSpacer1";
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Controls.Add(this.label2);
            this.flowLayoutPanel2.Controls.Add(this.comboInitState);
            this.flowLayoutPanel2.Controls.Add(this.linkLabel1);
            resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // comboInitState
            // 
            this.comboInitState.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboInitState.FormattingEnabled = true;
            resources.ApplyResources(this.comboInitState, "comboInitState");
            this.comboInitState.Name = "comboInitState";
            this.comboInitState.SelectedIndexChanged += new System.EventHandler(this.comboInitState_SelectedIndexChanged);
            // 
            // linkLabel1
            // 
            resources.ApplyResources(this.linkLabel1, "linkLabel1");
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.TabStop = true;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // buttonClose
            // 
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonRefresh);
            this.panel1.Controls.Add(this.buttonClose);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // buttonRefresh
            // 
            resources.ApplyResources(this.buttonRefresh, "buttonRefresh");
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // SimulationSetup
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxScenario);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.panel1);
            this.Name = "SimulationSetup";
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.groupBoxScenario.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.flowLayoutPanel3.ResumeLayout(false);
            this.flowLayoutPanel3.PerformLayout();
            this.groupBoxInitState.ResumeLayout(false);
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
