/*
 * Lets the user pick a serial robot from the active station's IRC5 controllers and edit the trace
 * settings for it, most of them held in the object that TcpTrace.GetData returns for that
 * mechanism. Choosing a robot copies those settings into the controls while _isUpdatingUi is set.
 * After that, each control's handler writes its value straight back and marks the station dirty
 * through SetDirty. SignalChanged fits the colour-mode radio buttons and the condition list to the
 * chosen data recorder signal's type. Many handlers fire while controls are set in code, so the
 * order of steps in the load handler matters.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.UI.DataRecorder;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RobotStudio.UI.Simulation
{
    public class TcpTraceTool : ToolControlBase
    {
        /// <summary>
        /// True only while comboBoxRobots_SelectedIndexChanged copies stored settings into the
        /// controls. While it is set, SetDirty does nothing and the signal and event dialogs are
        /// not opened, so loading a robot neither dirties the station nor prompts the user.
        /// </summary>
        private bool _isUpdatingUi;

        public TcpTraceTool()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates comboBoxRobots. Selecting index 0
            // there raises the selection handler, which loads the first robot's settings. With no
            // robots nothing is selected and no settings are loaded.
            UpdateRobots();
        }

        private void UpdateRobots()
        {
            comboBoxRobots.Items.Clear();
            // Takes the mechanism of each mechanical unit across all IRC5 controllers and keeps
            // only non-null serial robots. Distinct drops repeats, so a mechanism reached through
            // several units is listed once.
            var robots = Station.ActiveStation.Irc5Controllers.SelectMany(c => c.MechanicalUnits).Select(t => t.Mechanism).Where(m => m != null && m.MechanismType == MechanismType.SerialRobot).Distinct();

            comboBoxRobots.Items.AddRange(robots.ToArray());

            if (comboBoxRobots.Items.Count > 0)
            {
                comboBoxRobots.SelectedIndex = 0;
            }
        }

        private void comboBoxRobots_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With no selected item, SelectedRobot is null and SelectedData can't be used, so the
            // checkbox and group box are disabled and nothing is loaded.
            var enabled = comboBoxRobots.SelectedItem != null;
            // Read the colour mode first: the Enabled changes below echo the radio buttons into it.
            var useColorScale = enabled && SelectedData.UseColorScale;
            var useSecondaryColor = enabled && SelectedData.UseSecondaryColor;
            checkBoxEnable.Enabled = enabled;
            // Uses the check state left from the previous robot. If the next assignment changes
            // that state, checkBoxEnable_CheckedChanged sets the group box again.
            groupBoxTrace.Enabled = enabled && checkBoxEnable.Checked;

            if (enabled)
            {
                _isUpdatingUi = true;
                checkBoxEnable.Checked = SelectedRobot.TraceTCP;
                checkBoxFollowWobj.Checked = SelectedData.FollowWorkobject;
                checkBoxClearTrace.Checked = SelectedData.ClearTraceAtStart;
                buttonPrimaryColor.BackColor = Color.FromArgb(SelectedData.PrimaryColor);
                buttonSecondaryColor.BackColor = Color.FromArgb(SelectedData.SecondaryColor);

                radioButtonColorScale.Checked = useColorScale;
                radioButtonSecondaryColor.Checked = useSecondaryColor;

                textBoxSignal.Text = SelectedData.SignalDisplayName;
                numericTextBoxFrom.Value = SelectedData.ColorMin;
                numericTextBoxTo.Value = SelectedData.ColorMax;
                numConditionValue1.Value = SelectedData.ConditionValue1;
                numConditionValue2.Value = SelectedData.ConditionValue2;
                // Saved before SignalChanged, because SignalChanged refills comboBoxCondition and
                // selects index 0. That selection's handler overwrites SelectedData.ConditionType
                // with the first item's type, e.g. Above for a numeric signal.
                var conditionType = SelectedData.ConditionType;
                SignalChanged();

                // If this value changes, checkBoxColorBySignal_CheckedChanged runs SignalChanged
                // again, which resets the condition selection once more. That is why the saved
                // condition is restored only on the next line.
                checkBoxColorBySignal.Checked = SelectedData.ColorBySignal;
                // Picks the item whose type matches the saved one. If the current list has none,
                // e.g. a saved High while a numeric signal lists Above/Below/Between, the
                // selection made by SignalChanged stays.
                comboBoxCondition.SelectedItem = comboBoxCondition.Items.Cast<ConditionItem>().FirstOrDefault(i => i.Type == conditionType) ?? comboBoxCondition.SelectedItem;

                checkBoxEvents.Checked = SelectedData.ShowEvents;

                _isUpdatingUi = false;
            }
        }

        /// <summary>
        /// Pairs display text with a TraceConditionType: comboBoxCondition shows the text through
        /// ToString, and the handlers read Type.
        /// </summary>
        private class ConditionItem
        {
            private string _name;
            internal TraceConditionType Type;

            internal ConditionItem(string name, TraceConditionType type)
            {
                _name = name;
                Type = type;
            }

            public override string ToString()
            {
                return _name;
            }
        }

        private void checkBoxEnable_CheckedChanged(object sender, EventArgs e)
        {
            groupBoxTrace.Enabled = checkBoxEnable.Checked;

            // Tracing on or off is stored on the mechanism itself and does not call SetDirty,
            // unlike the other settings. With no robot in the station there is none to store it on.
            if (SelectedRobot != null)
                SelectedRobot.TraceTCP = checkBoxEnable.Checked;
        }

        private void checkBoxClearTrace_CheckedChanged(object sender, EventArgs e)
        {
            SelectedData.ClearTraceAtStart = checkBoxClearTrace.Checked;
            SetDirty();
        }

        private void checkBoxColorBySignal_CheckedChanged(object sender, EventArgs e)
        {
            SelectedData.ColorBySignal = checkBoxColorBySignal.Checked;

            // Only a user click, with no signal stored yet, opens the signal dialog. If the user
            // cancels, SignalID stays empty and SignalChanged leaves both colour-mode radio
            // buttons disabled.
            if (!_isUpdatingUi && checkBoxColorBySignal.Checked && string.IsNullOrEmpty(SelectedData.SignalID))
            {
                DoSelectSignal();
            }

            SignalChanged();
            SetDirty();
        }

        private void radioButtonColorScale_EnabledOrCheckedChanged(object sender, EventArgs e)
        {
            // Wired to both CheckedChanged and EnabledChanged, so the scale panel is usable only
            // while the radio button is both enabled and checked. A change in enabled state alone
            // also writes the current Checked value into UseColorScale.
            panelColorScale.Enabled = radioButtonColorScale.Enabled && radioButtonColorScale.Checked;
            SelectedData.UseColorScale = radioButtonColorScale.Checked;
            SetDirty();
        }

        private void radioButtonSecondaryColor_EnabledOrCheckedChanged(object sender, EventArgs e)
        {
            // The secondary colour button and the condition panel share one enabled state, which
            // follows the same rule.
            buttonSecondaryColor.Enabled = flowLayoutPanelCondition.Enabled = radioButtonSecondaryColor.Enabled && radioButtonSecondaryColor.Checked;

            SelectedData.UseSecondaryColor = radioButtonSecondaryColor.Checked;
            SetDirty();
        }

        private void buttonColor_Click(object sender, EventArgs e)
        {
            // Shared by both colour buttons. After the dialog returns true, the colour is read
            // back from the button's BackColor and stored as an ARGB integer: in PrimaryColor for
            // buttonPrimaryColor, otherwise in SecondaryColor. A cancelled dialog stores nothing
            // and does not dirty the station.
            var newColorButton = sender as Button;

            if (ABBInternal.GUISupport.Services.ShowColorDialog(newColorButton, false))
            {
                if (newColorButton == buttonPrimaryColor)
                    SelectedData.PrimaryColor = newColorButton.BackColor.ToArgb();
                else
                    SelectedData.SecondaryColor = newColorButton.BackColor.ToArgb();

                SetDirty();
            }
        }

        /// <summary>
        /// Null when nothing is selected, as in a station without serial robots.
        /// </summary>
        private Mechanism SelectedRobot => comboBoxRobots.SelectedItem as Mechanism;

        /// <summary>
        /// Looked up on every access rather than cached, so it always follows the current robot
        /// selection.
        /// </summary>
        private TcpTraceData SelectedData => TcpTrace.GetData(SelectedRobot);

        private void buttonSignal_Click(object sender, EventArgs e)
        {
            DoSelectSignal();
        }

        private void DoSelectSignal()
        {
            // Only Boolean and Number signals are offered, matching the two branches in
            // SignalChanged.
            SelectSignalDlg dlg = new SelectSignalDlg { SignalFilter = s => s.Info.DataType == SignalDataType.Boolean || s.Info.DataType == SignalDataType.Number };
            if (ABBInternal.GUISupport.DialogBox.Show(this, dlg) == DialogResult.OK)
            {
                DataRecorderSignal signal = dlg.SelectedSignal;
                SelectedData.SignalID = signal.Id;
                // Keeps only the last segment of the signal's display path as the name shown in
                // textBoxSignal.
                SelectedData.SignalDisplayName = DataRecorderSignal.GetParametersFromPath(signal.DisplayPath).Last();
                // Presets the scale range to the signal's approximate range. Their ValueChanged
                // handlers store it as ColorMin and ColorMax.
                numericTextBoxFrom.Value = signal.Info.ApproximateMin;
                numericTextBoxTo.Value = signal.Info.ApproximateMax;
                textBoxSignal.Text = SelectedData.SignalDisplayName;
                SignalChanged();
                SetDirty();
            }
        }

        private void linkLabelEvents_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            DoSelectEvents();
        }

        private void DoSelectEvents()
        {
            SelectSignalDlg dlg = new SelectSignalDlg();
            dlg.MultiSelect = true;
            dlg.SignalFilter = s => s.Info.DataType == SignalDataType.StringLiteral || s.Info.DataType == SignalDataType.Boolean;
            // Presets the current events, so the multi-select dialog opens with them checked.
            dlg.SelectedSignals = SelectedData.SelectedEvents;

            if (ABBInternal.GUISupport.DialogBox.Show(this, dlg, linkLabelEvents.Text) == DialogResult.OK)
            {
                SelectedData.SelectedEvents = dlg.SelectedSignals.ToArray();
                SetDirty();
            }
        }

        private void SignalChanged()
        {
            // Both radio buttons start disabled. They are re-enabled below only for a found signal
            // of a matching type while ColorBySignal is set, and their EnabledChanged handlers
            // update the dependent panels.
            radioButtonColorScale.Enabled = false;
            radioButtonSecondaryColor.Enabled = false;

            // With no signal chosen, only an earlier signal error is cleared; nothing more is set
            // up and comboBoxCondition keeps its previous items.
            if (string.IsNullOrEmpty(SelectedData.SignalID))
            {
                errorProvider1.SetError(textBoxSignal, null);
                return;
            }

            DataRecorderSignal signal = Simulator.DataRecorder.FindSignal(SelectedData.SignalID);
            // A stored ID that the data recorder no longer finds shows an error beside
            // textBoxSignal and leaves the condition list as it was.
            if (signal == null)
            {
                errorProvider1.SetError(textBoxSignal, SimulationResource.SignalNotFound);
                return;
            }

            errorProvider1.SetError(textBoxSignal, null);

            // A Boolean signal offers no colour scale, which is unchecked. It offers only the
            // secondary colour, with High and Low conditions and the value fields hidden.
            if (signal.Info.DataType == SignalDataType.Boolean)
            {
                radioButtonColorScale.Enabled = false;
                radioButtonColorScale.Checked = false;

                if (SelectedData.ColorBySignal)
                {
                    radioButtonSecondaryColor.Enabled = true;
                }

                comboBoxCondition.Items.Clear();
                comboBoxCondition.Items.Add(new ConditionItem(SimulationResource.SignalHigh, TraceConditionType.High));
                comboBoxCondition.Items.Add(new ConditionItem(SimulationResource.SignalLow, TraceConditionType.Low));
                numConditionValue1.Visible = false;
                numConditionValue2.Visible = false;
                labelUnit1.Visible = false;
                labelUnit2.Visible = false;
            }

            // A numeric signal enables both colour modes, gives its quantity to the scale and
            // condition boxes, and lists Above, Below and Between.
            // comboBoxCondition_SelectedIndexChanged decides whether the second value field is
            // shown.
            if (signal.Info.DataType == SignalDataType.Number)
            {
                BuiltinQuantity quantity = signal.Info.Quantity;

                if (SelectedData.ColorBySignal)
                {
                    radioButtonColorScale.Enabled = true;
                }

                numericTextBoxFrom.Quantity = quantity;
                numericTextBoxTo.Quantity = quantity;

                if (SelectedData.ColorBySignal)
                {
                    radioButtonSecondaryColor.Enabled = true;
                }

                comboBoxCondition.Items.Clear();
                comboBoxCondition.Items.Add(new ConditionItem(SimulationResource.SignalAbove, TraceConditionType.Above));
                comboBoxCondition.Items.Add(new ConditionItem(SimulationResource.SignalBelow, TraceConditionType.Below));
                comboBoxCondition.Items.Add(new ConditionItem(SimulationResource.SignalBetween, TraceConditionType.Between));
                numConditionValue1.Visible = true;
                numConditionValue1.Quantity = quantity;
                numConditionValue2.Quantity = quantity;
                // An Unknown quantity gets an empty unit label; any other gets the display name of
                // its active measuring unit.
                var unitLabelText = quantity != BuiltinQuantity.Unknown ? Quantity.GetBuiltinQuantity(quantity).ActiveMeasuringUnit.DisplayName : string.Empty;

                labelUnit1.Text = unitLabelText;
                labelUnit2.Text = unitLabelText;
                labelUnit1.Visible = true;
            }

            // Raises comboBoxCondition_SelectedIndexChanged, which stores the first item's type.
            // For a signal of any other data type, the old items stay and the first is selected.
            if (comboBoxCondition.Items.Count > 0)
            {
                comboBoxCondition.SelectedIndex = 0;
            }
        }

        private void numericTextBoxFrom_ValueChanged(object sender, EventArgs e)
        {
            SelectedData.ColorMin = numericTextBoxFrom.Value;
            SetDirty();
        }

        private void numericTextBoxTo_ValueChanged(object sender, EventArgs e)
        {
            SelectedData.ColorMax = numericTextBoxTo.Value;
            SetDirty();
        }

        private void comboBoxCondition_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 2 is Between, which exists only in the numeric list. Choosing it shows the
            // "and" label, the second value and its unit; any other index hides them.
            labelAnd.Visible = labelUnit2.Visible = numConditionValue2.Visible = comboBoxCondition.SelectedIndex == 2;
            SelectedData.ConditionType = ((ConditionItem)comboBoxCondition.SelectedItem).Type;
            SetDirty();
        }

        private void numConditionValue1_ValueChanged(object sender, EventArgs e)
        {
            SelectedData.ConditionValue1 = numConditionValue1.Value;
            SetDirty();
        }

        private void numConditionValue2_ValueChanged(object sender, EventArgs e)
        {
            SelectedData.ConditionValue2 = numConditionValue2.Value;
            SetDirty();
        }

        private void buttonClearAll_Click(object sender, EventArgs e)
        {
            // Works on TcpTrace as a whole, without using the selected robot or calling SetDirty.
            TcpTrace.ClearAll();
        }

        private void checkBoxFollowWobj_CheckedChanged(object sender, EventArgs e)
        {
            SelectedData.FollowWorkobject = checkBoxFollowWobj.Checked;
            SetDirty();
        }

        private void checkBoxEvents_CheckedChanged(object sender, EventArgs e)
        {
            SelectedData.ShowEvents = checkBoxEvents.Checked;

            // Turning events on by hand with none chosen opens the event dialog at once. If it is
            // cancelled, ShowEvents stays set with no events.
            if (!_isUpdatingUi && checkBoxEvents.Checked)
            {
                if (SelectedData.SelectedEvents == null || SelectedData.SelectedEvents.Length == 0)
                {
                    DoSelectEvents();
                }
            }
            SetDirty();
        }

        private void SetDirty()
        {
            // Skipped while settings are being loaded and when no station is active.
            if (!_isUpdatingUi && Station.ActiveStation != null)
            {
                Station.ActiveStation.IsDirty = true;
            }
        }

        #region Component Designer generated code
        /// <summary>
        /// Disposing the components container also disposes errorProvider1, which was created
        /// inside it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Buttons buttonPrimaryColor and buttonSecondaryColor share buttonColor_Click. Each
        /// colour-mode radio button's handler is attached to both CheckedChanged and
        /// EnabledChanged.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TcpTraceTool));
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxRobots = new System.Windows.Forms.ComboBox();
            this.checkBoxEnable = new System.Windows.Forms.CheckBox();
            this.groupBoxTrace = new System.Windows.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.checkBoxEvents = new System.Windows.Forms.CheckBox();
            this.linkLabelEvents = new System.Windows.Forms.LinkLabel();
            this.buttonSignal = new System.Windows.Forms.Button();
            this.checkBoxFollowWobj = new System.Windows.Forms.CheckBox();
            this.textBoxSignal = new System.Windows.Forms.TextBox();
            this.flowLayoutPanelCondition = new System.Windows.Forms.FlowLayoutPanel();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBoxCondition = new System.Windows.Forms.ComboBox();
            this.numConditionValue1 = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
            this.labelUnit1 = new System.Windows.Forms.Label();
            this.labelAnd = new System.Windows.Forms.Label();
            this.numConditionValue2 = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
            this.labelUnit2 = new System.Windows.Forms.Label();
            this.buttonSecondaryColor = new System.Windows.Forms.Button();
            this.radioButtonSecondaryColor = new System.Windows.Forms.RadioButton();
            this.radioButtonColorScale = new System.Windows.Forms.RadioButton();
            this.panelColorScale = new System.Windows.Forms.Panel();
            this.numericTextBoxTo = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
            this.numericTextBoxFrom = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.checkBoxColorBySignal = new System.Windows.Forms.CheckBox();
            this.checkBoxClearTrace = new System.Windows.Forms.CheckBox();
            this.buttonPrimaryColor = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.buttonClearAll = new System.Windows.Forms.Button();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.groupBoxTrace.SuspendLayout();
            this.panel1.SuspendLayout();
            this.flowLayoutPanelCondition.SuspendLayout();
            this.panelColorScale.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // comboBoxRobots
            // 
            resources.ApplyResources(this.comboBoxRobots, "comboBoxRobots");
            this.comboBoxRobots.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRobots.FormattingEnabled = true;
            this.comboBoxRobots.Name = "comboBoxRobots";
            this.comboBoxRobots.SelectedIndexChanged += new System.EventHandler(this.comboBoxRobots_SelectedIndexChanged);
            // 
            // checkBoxEnable
            // 
            resources.ApplyResources(this.checkBoxEnable, "checkBoxEnable");
            this.checkBoxEnable.Name = "checkBoxEnable";
            this.checkBoxEnable.UseVisualStyleBackColor = true;
            this.checkBoxEnable.CheckedChanged += new System.EventHandler(this.checkBoxEnable_CheckedChanged);
            // 
            // groupBoxTrace
            // 
            resources.ApplyResources(this.groupBoxTrace, "groupBoxTrace");
            this.groupBoxTrace.Controls.Add(this.panel1);
            this.groupBoxTrace.Controls.Add(this.buttonSignal);
            this.groupBoxTrace.Controls.Add(this.checkBoxFollowWobj);
            this.groupBoxTrace.Controls.Add(this.textBoxSignal);
            this.groupBoxTrace.Controls.Add(this.flowLayoutPanelCondition);
            this.groupBoxTrace.Controls.Add(this.buttonSecondaryColor);
            this.groupBoxTrace.Controls.Add(this.radioButtonSecondaryColor);
            this.groupBoxTrace.Controls.Add(this.radioButtonColorScale);
            this.groupBoxTrace.Controls.Add(this.panelColorScale);
            this.groupBoxTrace.Controls.Add(this.checkBoxColorBySignal);
            this.groupBoxTrace.Controls.Add(this.checkBoxClearTrace);
            this.groupBoxTrace.Controls.Add(this.buttonPrimaryColor);
            this.groupBoxTrace.Controls.Add(this.label3);
            this.groupBoxTrace.Name = "groupBoxTrace";
            this.groupBoxTrace.TabStop = false;
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.checkBoxEvents);
            this.panel1.Controls.Add(this.linkLabelEvents);
            this.panel1.Name = "panel1";
            // 
            // checkBoxEvents
            // 
            resources.ApplyResources(this.checkBoxEvents, "checkBoxEvents");
            this.checkBoxEvents.Name = "checkBoxEvents";
            this.checkBoxEvents.UseVisualStyleBackColor = true;
            this.checkBoxEvents.CheckedChanged += new System.EventHandler(this.checkBoxEvents_CheckedChanged);
            // 
            // linkLabelEvents
            // 
            resources.ApplyResources(this.linkLabelEvents, "linkLabelEvents");
            this.linkLabelEvents.Name = "linkLabelEvents";
            this.linkLabelEvents.TabStop = true;
            this.linkLabelEvents.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelEvents_LinkClicked);
            // 
            // buttonSignal
            // 
            resources.ApplyResources(this.buttonSignal, "buttonSignal");
            this.buttonSignal.Name = "buttonSignal";
            this.buttonSignal.UseVisualStyleBackColor = true;
            this.buttonSignal.Click += new System.EventHandler(this.buttonSignal_Click);
            // 
            // checkBoxFollowWobj
            // 
            resources.ApplyResources(this.checkBoxFollowWobj, "checkBoxFollowWobj");
            this.checkBoxFollowWobj.Name = "checkBoxFollowWobj";
            this.checkBoxFollowWobj.UseVisualStyleBackColor = true;
            this.checkBoxFollowWobj.CheckedChanged += new System.EventHandler(this.checkBoxFollowWobj_CheckedChanged);
            // 
            // textBoxSignal
            // 
            resources.ApplyResources(this.textBoxSignal, "textBoxSignal");
            this.textBoxSignal.Name = "textBoxSignal";
            this.textBoxSignal.ReadOnly = true;
            // 
            // flowLayoutPanelCondition
            // 
            resources.ApplyResources(this.flowLayoutPanelCondition, "flowLayoutPanelCondition");
            this.flowLayoutPanelCondition.Controls.Add(this.label2);
            this.flowLayoutPanelCondition.Controls.Add(this.comboBoxCondition);
            this.flowLayoutPanelCondition.Controls.Add(this.numConditionValue1);
            this.flowLayoutPanelCondition.Controls.Add(this.labelUnit1);
            this.flowLayoutPanelCondition.Controls.Add(this.labelAnd);
            this.flowLayoutPanelCondition.Controls.Add(this.numConditionValue2);
            this.flowLayoutPanelCondition.Controls.Add(this.labelUnit2);
            this.flowLayoutPanelCondition.Name = "flowLayoutPanelCondition";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // comboBoxCondition
            // 
            this.comboBoxCondition.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCondition.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxCondition, "comboBoxCondition");
            this.comboBoxCondition.Name = "comboBoxCondition";
            this.comboBoxCondition.SelectedIndexChanged += new System.EventHandler(this.comboBoxCondition_SelectedIndexChanged);
            // 
            // numConditionValue1
            // 
            this.numConditionValue1.ErrorProviderControl = null;
            resources.ApplyResources(this.numConditionValue1, "numConditionValue1");
            this.numConditionValue1.MaxValue = 1000000000D;
            this.numConditionValue1.MinValue = -1000000000D;
            this.numConditionValue1.Name = "numConditionValue1";
            this.numConditionValue1.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Unknown;
            this.numConditionValue1.ReadOnly = false;
            this.numConditionValue1.ShowLabel = false;
            this.numConditionValue1.StepSize = 1D;
            this.numConditionValue1.UserEdited = false;
            this.numConditionValue1.Value = 0D;
            this.numConditionValue1.ValueChanged += new System.EventHandler(this.numConditionValue1_ValueChanged);
            // 
            // labelUnit1
            // 
            resources.ApplyResources(this.labelUnit1, "labelUnit1");
            this.labelUnit1.Name = "labelUnit1";
            // 
            // labelAnd
            // 
            resources.ApplyResources(this.labelAnd, "labelAnd");
            this.labelAnd.Name = "labelAnd";
            // 
            // numConditionValue2
            // 
            this.numConditionValue2.ErrorProviderControl = null;
            resources.ApplyResources(this.numConditionValue2, "numConditionValue2");
            this.numConditionValue2.MaxValue = 1000000000D;
            this.numConditionValue2.MinValue = -1000000000D;
            this.numConditionValue2.Name = "numConditionValue2";
            this.numConditionValue2.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Unknown;
            this.numConditionValue2.ReadOnly = false;
            this.numConditionValue2.ShowLabel = false;
            this.numConditionValue2.StepSize = 1D;
            this.numConditionValue2.UserEdited = false;
            this.numConditionValue2.Value = 0D;
            this.numConditionValue2.ValueChanged += new System.EventHandler(this.numConditionValue2_ValueChanged);
            // 
            // labelUnit2
            // 
            resources.ApplyResources(this.labelUnit2, "labelUnit2");
            this.labelUnit2.Name = "labelUnit2";
            // 
            // buttonSecondaryColor
            // 
            resources.ApplyResources(this.buttonSecondaryColor, "buttonSecondaryColor");
            this.buttonSecondaryColor.Name = "buttonSecondaryColor";
            this.buttonSecondaryColor.UseVisualStyleBackColor = true;
            this.buttonSecondaryColor.Click += new System.EventHandler(this.buttonColor_Click);
            // 
            // radioButtonSecondaryColor
            // 
            resources.ApplyResources(this.radioButtonSecondaryColor, "radioButtonSecondaryColor");
            this.radioButtonSecondaryColor.Name = "radioButtonSecondaryColor";
            this.radioButtonSecondaryColor.TabStop = true;
            this.radioButtonSecondaryColor.UseVisualStyleBackColor = true;
            this.radioButtonSecondaryColor.CheckedChanged += new System.EventHandler(this.radioButtonSecondaryColor_EnabledOrCheckedChanged);
            this.radioButtonSecondaryColor.EnabledChanged += new System.EventHandler(this.radioButtonSecondaryColor_EnabledOrCheckedChanged);
            // 
            // radioButtonColorScale
            // 
            resources.ApplyResources(this.radioButtonColorScale, "radioButtonColorScale");
            this.radioButtonColorScale.Name = "radioButtonColorScale";
            this.radioButtonColorScale.TabStop = true;
            this.radioButtonColorScale.UseVisualStyleBackColor = true;
            this.radioButtonColorScale.CheckedChanged += new System.EventHandler(this.radioButtonColorScale_EnabledOrCheckedChanged);
            this.radioButtonColorScale.EnabledChanged += new System.EventHandler(this.radioButtonColorScale_EnabledOrCheckedChanged);
            // 
            // panelColorScale
            // 
            resources.ApplyResources(this.panelColorScale, "panelColorScale");
            this.panelColorScale.Controls.Add(this.numericTextBoxTo);
            this.panelColorScale.Controls.Add(this.numericTextBoxFrom);
            this.panelColorScale.Controls.Add(this.pictureBox1);
            this.panelColorScale.Name = "panelColorScale";
            // 
            // numericTextBoxTo
            // 
            this.numericTextBoxTo.ErrorProviderControl = null;
            resources.ApplyResources(this.numericTextBoxTo, "numericTextBoxTo");
            this.numericTextBoxTo.MaxValue = 1000000000D;
            this.numericTextBoxTo.MinValue = -1000000000D;
            this.numericTextBoxTo.Name = "numericTextBoxTo";
            this.numericTextBoxTo.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Unknown;
            this.numericTextBoxTo.ReadOnly = false;
            this.numericTextBoxTo.ShowLabel = true;
            this.numericTextBoxTo.StepSize = 1D;
            this.numericTextBoxTo.UserEdited = false;
            this.numericTextBoxTo.Value = 0D;
            this.numericTextBoxTo.ValueChanged += new System.EventHandler(this.numericTextBoxTo_ValueChanged);
            // 
            // numericTextBoxFrom
            // 
            this.numericTextBoxFrom.ErrorProviderControl = null;
            resources.ApplyResources(this.numericTextBoxFrom, "numericTextBoxFrom");
            this.numericTextBoxFrom.MaxValue = 1000000000D;
            this.numericTextBoxFrom.MinValue = -1000000000D;
            this.numericTextBoxFrom.Name = "numericTextBoxFrom";
            this.numericTextBoxFrom.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Unknown;
            this.numericTextBoxFrom.ReadOnly = false;
            this.numericTextBoxFrom.ShowLabel = true;
            this.numericTextBoxFrom.StepSize = 1D;
            this.numericTextBoxFrom.UserEdited = false;
            this.numericTextBoxFrom.Value = 0D;
            this.numericTextBoxFrom.ValueChanged += new System.EventHandler(this.numericTextBoxFrom_ValueChanged);
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Image = global::RobotStudio.UI.Simulation.SimulationResource.ColorRamp;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // checkBoxColorBySignal
            // 
            resources.ApplyResources(this.checkBoxColorBySignal, "checkBoxColorBySignal");
            this.checkBoxColorBySignal.Name = "checkBoxColorBySignal";
            this.checkBoxColorBySignal.UseVisualStyleBackColor = true;
            this.checkBoxColorBySignal.CheckedChanged += new System.EventHandler(this.checkBoxColorBySignal_CheckedChanged);
            // 
            // checkBoxClearTrace
            // 
            resources.ApplyResources(this.checkBoxClearTrace, "checkBoxClearTrace");
            this.checkBoxClearTrace.Name = "checkBoxClearTrace";
            this.checkBoxClearTrace.UseVisualStyleBackColor = true;
            this.checkBoxClearTrace.CheckedChanged += new System.EventHandler(this.checkBoxClearTrace_CheckedChanged);
            // 
            // buttonPrimaryColor
            // 
            resources.ApplyResources(this.buttonPrimaryColor, "buttonPrimaryColor");
            this.buttonPrimaryColor.Name = "buttonPrimaryColor";
            this.buttonPrimaryColor.UseVisualStyleBackColor = true;
            this.buttonPrimaryColor.Click += new System.EventHandler(this.buttonColor_Click);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // buttonClearAll
            // 
            resources.ApplyResources(this.buttonClearAll, "buttonClearAll");
            this.buttonClearAll.Name = "buttonClearAll";
            this.buttonClearAll.UseVisualStyleBackColor = true;
            this.buttonClearAll.Click += new System.EventHandler(this.buttonClearAll_Click);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // TcpTraceTool
            // 
            this.AppendSelectionNameToCaption = false;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonClearAll);
            this.Controls.Add(this.checkBoxEnable);
            this.Controls.Add(this.groupBoxTrace);
            this.Controls.Add(this.comboBoxRobots);
            this.Controls.Add(this.label1);
            this.Name = "TcpTraceTool";
            this.SupportsSelectionChange = false;
            this.UseDefaultUndoStep = false;
            this.groupBoxTrace.ResumeLayout(false);
            this.groupBoxTrace.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.flowLayoutPanelCondition.ResumeLayout(false);
            this.flowLayoutPanelCondition.PerformLayout();
            this.panelColorScale.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.ComponentModel.IContainer components;
        private Label label1;
        private ComboBox comboBoxRobots;
        private CheckBox checkBoxEnable;
        private GroupBox groupBoxTrace;
        private CheckBox checkBoxColorBySignal;
        private CheckBox checkBoxClearTrace;
        private Button buttonPrimaryColor;
        private Label label3;
        private Panel panelColorScale;
        private NumericTextBox numericTextBoxFrom;
        private PictureBox pictureBox1;
        private RadioButton radioButtonSecondaryColor;
        private RadioButton radioButtonColorScale;
        private NumericTextBox numericTextBoxTo;
        private FlowLayoutPanel flowLayoutPanelCondition;
        private Label label2;
        private ComboBox comboBoxCondition;
        private NumericTextBox numConditionValue1;
        private Button buttonSecondaryColor;
        private Button buttonClearAll;
        private TextBox textBoxSignal;
        /// <summary>
        /// Shows the signal-not-found error beside textBoxSignal; SignalChanged sets and clears it.
        /// </summary>
        private ErrorProvider errorProvider1;
        private Label labelAnd;
        private NumericTextBox numConditionValue2;
        private CheckBox checkBoxFollowWobj;
        private Label labelUnit1;
        private Label labelUnit2;
        private LinkLabel linkLabelEvents;
        private CheckBox checkBoxEvents;
        private Button buttonSignal;
        private Panel panel1;
    }
}
