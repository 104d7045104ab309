// Stand-in for the host application: the station form controls (numeric boxes, unit label, position/orientation/object pickers) and the tool control framework.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations.Forms
{
    static class UnitText
    {
        static bool HasUnit(BuiltinQuantity q) => q != BuiltinQuantity.None && q != BuiltinQuantity.Unknown;
        static MeasuringUnit Unit(BuiltinQuantity q) => global::ABB.Robotics.RobotStudio.Quantity.GetBuiltinQuantity(q).ActiveMeasuringUnit;

        public static string UnitName(BuiltinQuantity q) => HasUnit(q) ? Unit(q).DisplayName : string.Empty;
        public static string ToDisplay(BuiltinQuantity q, double si) =>
            HasUnit(q) ? Unit(q).ConvertFromSIToDisplayString(si) : si.ToString("G6", CultureInfo.CurrentCulture);
        public static double FromDisplay(BuiltinQuantity q, string text) =>
            HasUnit(q) ? Unit(q).ConvertToSIFromDisplayString(text) : double.Parse(text, NumberStyles.Float, CultureInfo.CurrentCulture);
    }

    // A text box holding one number in SI units, shown and typed in the active unit of its quantity.
    public class NumericTextBox : UserControl
    {
        readonly TextBox box = new TextBox { Dock = DockStyle.Fill };
        readonly Label unit = new Label { Dock = DockStyle.Right, AutoSize = true, TextAlign = ContentAlignment.MiddleLeft };
        double value;
        BuiltinQuantity quantity = BuiltinQuantity.None;

        public NumericTextBox()
        {
            Height = box.PreferredHeight;
            Controls.Add(box);
            Controls.Add(unit);
            // Text that is not a number in range is flagged on the error provider, or else reverted.
            box.Validating += (s, e) => { if (!Commit() && ErrorProviderControl == null) ShowValue(); };
            box.KeyDown += OnKeyDown;
            ShowValue();
        }

        public TextBox InnerTextBox => box;
        public ErrorProvider ErrorProviderControl { get; set; }
        public double MinValue { get; set; } = double.MinValue;
        public double MaxValue { get; set; } = double.MaxValue;
        public double StepSize { get; set; } = 1;
        public bool UserEdited { get; set; }
        public bool ReadOnly { get => box.ReadOnly; set => box.ReadOnly = value; }
        public bool ShowLabel { get => unit.Visible; set => unit.Visible = value; }
        // The value as shown, with its unit.
        public string LabelText => (box.Text + " " + unit.Text).Trim();

        public BuiltinQuantity Quantity
        {
            get => quantity;
            set { quantity = value; ShowValue(); }
        }

        public double Value
        {
            get => value;
            set
            {
                bool changed = this.value != value;
                this.value = value;
                ShowValue();
                if (changed) ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ValueChanged;

        void ShowValue()
        {
            unit.Text = UnitText.UnitName(quantity);
            box.Text = UnitText.ToDisplay(quantity, value);
        }

        // Reads the typed text: a number in range becomes the value, anything else is flagged.
        bool Commit()
        {
            double si;
            try { si = UnitText.FromDisplay(quantity, box.Text); }
            catch (Exception) { ErrorProviderControl?.SetError(this, "Not a number"); return false; }
            if (si < MinValue || si > MaxValue)
            {
                ErrorProviderControl?.SetError(this, $"Allowed: {UnitText.ToDisplay(quantity, MinValue)} to {UnitText.ToDisplay(quantity, MaxValue)}");
                return false;
            }
            ErrorProviderControl?.SetError(this, string.Empty);
            if (si != value) UserEdited = true;
            Value = si;
            return true;
        }

        void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (ReadOnly) return;
            if (e.KeyCode == Keys.Enter) { Commit(); e.Handled = true; }
            else if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
            {
                if (!Commit()) return;
                // The step is in display units.
                double.TryParse(UnitText.ToDisplay(quantity, value), NumberStyles.Float, CultureInfo.CurrentCulture, out double shown);
                shown += e.KeyCode == Keys.Up ? StepSize : -StepSize;
                double si = UnitText.FromDisplay(quantity, shown.ToString(CultureInfo.CurrentCulture));
                UserEdited = true;
                Value = System.Math.Max(MinValue, System.Math.Min(MaxValue, si));
                e.Handled = true;
            }
        }
    }

    // A label showing the active unit of a quantity (empty without a unit).
    public class UnitLabel : Label
    {
        BuiltinQuantity quantity = BuiltinQuantity.None;
        public UnitLabel() { AutoSize = true; }
        public BuiltinQuantity Quantity
        {
            get => quantity;
            set { quantity = value; Text = UnitText.UnitName(value); }
        }
    }

    // Three (or more) numeric boxes side by side or stacked, read and written as one vector.
    public abstract class VectorControl : UserControl
    {
        readonly FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
        readonly List<NumericTextBox> boxes = new List<NumericTextBox>();
        readonly Label label = new Label { AutoSize = true, Text = "" };
        BuiltinQuantity labelQuantity = BuiltinQuantity.None;
        bool readOnly;

        protected VectorControl(string caption)
        {
            label.Text = caption;
            Controls.Add(panel);
            NumTextBoxes = 3;
        }

        public ErrorProvider ErrorProviderControl { get; set; }
        public bool ShowLabel { get => label.Visible; set => label.Visible = value; }
        public bool VerticalLayout
        {
            get => panel.FlowDirection == FlowDirection.TopDown;
            set => panel.FlowDirection = value ? FlowDirection.TopDown : FlowDirection.LeftToRight;
        }
        public bool ReadOnly
        {
            get => readOnly;
            set { readOnly = value; foreach (var b in boxes) b.ReadOnly = value; }
        }
        public BuiltinQuantity LabelQuantity
        {
            get => labelQuantity;
            set { labelQuantity = value; foreach (var b in boxes) b.Quantity = value; }
        }
        public int NumTextBoxes
        {
            get => boxes.Count;
            set
            {
                panel.Controls.Clear();
                panel.Controls.Add(label);
                while (boxes.Count < value)
                {
                    var b = new NumericTextBox { Width = 70, Quantity = labelQuantity, ReadOnly = readOnly };
                    b.ValueChanged += (s, e) => ValueChanged?.Invoke(this, EventArgs.Empty);
                    boxes.Add(b);
                }
                if (boxes.Count > value) boxes.RemoveRange(value, boxes.Count - value);
                foreach (var b in boxes) panel.Controls.Add(b);
            }
        }

        public Vector3 Value
        {
            get => new Vector3(Get(0), Get(1), Get(2));
            set { Set(0, value.x); Set(1, value.y); Set(2, value.z); }
        }

        public event EventHandler ValueChanged;

        double Get(int i) => i < boxes.Count ? boxes[i].Value : 0;
        void Set(int i, double v) { if (i < boxes.Count) boxes[i].Value = v; }
    }

    // A position (x, y, z) in metres.
    public class PositionControl : VectorControl
    {
        public PositionControl() : base("Position") { LabelQuantity = BuiltinQuantity.Length; }
        public object RefCoordSys { get; set; }
    }

    // An orientation as Euler ZYX angles (rz, ry, rx order of the vector: x, y, z) in radians.
    public class OrientationControl : VectorControl
    {
        public OrientationControl() : base("Orientation") { LabelQuantity = BuiltinQuantity.Angle; }
        public bool EnableModeChange { get; set; }
        /// <summary>
        /// QuaternionMode and EnableModeChange are only stored and change nothing in this stub: the
        /// control always shows three Euler angles, whereas the real control can switch to
        /// quaternion values.
        /// </summary>
        public bool QuaternionMode { get; set; }
    }

    public class SelectedObjectChangingEventArgs : CancelEventArgs
    {
        public SelectedObjectChangingEventArgs(ProjectObject changingObject) { ChangingObject = changingObject; }
        public ProjectObject ChangingObject { get; }
    }

    // A drop-down of the station objects of the valid types that pass the filter.
    public class ObjectSelectionControl : UserControl
    {
        readonly ComboBox combo = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        readonly List<Type> validTypes = new List<Type>();
        readonly List<ProjectObject> scopes = new List<ProjectObject>();
        ProjectObject selected;
        bool filling;
        string initialText = "";

        public ObjectSelectionControl()
        {
            Height = combo.PreferredHeight;
            Controls.Add(combo);
            combo.DropDown += (s, e) => Fill();
            combo.SelectionChangeCommitted += (s, e) => UserPick(combo.SelectedItem as ProjectObject);
            Fill();
        }

        public bool AutoSelectNextControl { get; set; }
        public Func<ProjectObject, bool> Filter { get; set; }
        public string InitialText { get => initialText; set { initialText = value ?? ""; Fill(); } }
        public bool ReadOnly { get => !combo.Enabled; set => combo.Enabled = !value; }

        public ProjectObject SelectedObject
        {
            get => selected;
            set { selected = value; Fill(); }
        }

        public event EventHandler<SelectedObjectChangingEventArgs> SelectedObjectChanging;
        public event EventHandler SelectedObjectChanged;

        // Host/test hooks: the objects the drop-down offers, and a pick as if the user made it (false when refused).
        public List<ProjectObject> OfferedObjects { get { Fill(); return combo.Items.OfType<ProjectObject>().ToList(); } }
        public bool Pick(ProjectObject obj) { UserPick(obj); return selected == obj; }

        public void AddValidType(Type type) => validTypes.Add(type);
        public void AddDropDownScope(ProjectObject scope) { if (scope != null) scopes.Add(scope); }

        // A pick by the user may be refused by SelectedObjectChanging.
        void UserPick(ProjectObject obj)
        {
            if (filling || obj == selected) return;
            var args = new SelectedObjectChangingEventArgs(obj);
            SelectedObjectChanging?.Invoke(this, args);
            if (!args.Cancel)
            {
                selected = obj;
                SelectedObjectChanged?.Invoke(this, EventArgs.Empty);
                if (AutoSelectNextControl) Parent?.SelectNextControl(this, true, true, true, true);
            }
            Fill();
        }

        bool Valid(ProjectObject o) =>
            (validTypes.Count == 0 || validTypes.Any(t => t.IsInstanceOfType(o))) && (Filter == null || Filter(o));

        void Fill()
        {
            filling = true;
            try
            {
                combo.Items.Clear();
                var items = scopes.Where(s => s.ContainingProject != null)
                                  .SelectMany(s => s.FindObjects(Valid, o => true)).Distinct().ToList();
                if (selected != null && !items.Contains(selected)) items.Insert(0, selected);
                if (selected == null) combo.Items.Add(initialText);
                combo.Items.AddRange(items.Cast<object>().ToArray());
                combo.SelectedItem = (object)selected ?? initialText;
            }
            finally { filling = false; }
        }
    }

    // A place where tools are shown (the object browser's tool area).
    public class ToolHost
    {
        internal ToolHost(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() => Name;
    }

    // Base of the tools shown in the host's tool area with Apply/Create and Close buttons.
    public class ToolControlBase : UserControl
    {
        bool applyEnabled = true;

        public ToolControlBase() { }

        public string CommandId { get; internal set; }
        public ToolHost Host { get; internal set; }
        public string Caption { get; set; }
        public object[] Selection { get; internal set; } = new object[0];

        public bool AppendSelectionNameToCaption { get; set; } = true;
        public bool NeedsSelection { get; set; }
        public bool StickySelection { get; set; }
        public bool SupportsSelectionChange { get; set; } = true;
        public bool UseDefaultUndoStep { get; set; } = true;
        public bool ShowApplyButton { get; set; } = true;
        public bool ShowCloseButton { get; set; } = true;
        public bool ShowCreateButton { get; set; }

        // Whether the host's Apply/Create button is enabled.
        public bool ApplyButtonEnabled => applyEnabled;
        public event EventHandler ApplyButtonEnabledChanged;

        public event EventHandler Apply;
        public event EventHandler Activate;
        public event EventHandler Deactivate;
        public event EventHandler SelectionChanged;

        // The caption the host shows: the tool's caption, plus the selected object's name when asked.
        public string DisplayCaption =>
            AppendSelectionNameToCaption && Selection.Length == 1 && Selection[0] != null
                ? $"{Caption} - {Selection[0]}" : Caption;

        protected virtual bool ValidateToolControl() => true;

        protected void ValidateToolControlInternal() => EnableApplyButton(ValidateToolControl());
        internal void Revalidate() => ValidateToolControlInternal();

        protected void EnableApplyButton(bool enable)
        {
            if (applyEnabled == enable) return;
            applyEnabled = enable;
            ApplyButtonEnabledChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void CloseTool() => ToolControlManager.Close(this);

        internal void SetSelection(object[] selection)
        {
            Selection = selection ?? new object[0];
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseActivate() => Activate?.Invoke(this, EventArgs.Empty);
        internal void RaiseDeactivate() => Deactivate?.Invoke(this, EventArgs.Empty);

        // Validates, then runs the Apply handlers (inside an undo step named after the caption unless the tool makes its own).
        internal bool RunApply()
        {
            if (NeedsSelection && Selection.Length == 0) return false;
            if (!ValidateToolControl()) return false;
            if (!UseDefaultUndoStep) { Apply?.Invoke(this, EventArgs.Empty); return true; }
            Project.UndoContext.BeginUndoStep(Caption ?? CommandId ?? GetType().Name);
            try { Apply?.Invoke(this, EventArgs.Empty); }
            finally { Project.UndoContext.EndUndoStep(); }
            return true;
        }
    }

    // Shows one tool at a time; the host window hosts ActiveTool when ToolShown is raised.
    public static class ToolControlManager
    {
        static readonly Dictionary<string, ToolHost> hosts = new Dictionary<string, ToolHost>();
        static readonly Dictionary<string, ToolHost> commandHosts = new Dictionary<string, ToolHost>();

        // The host revalidates the active tool when idle, so its Apply button follows edited values.
        static ToolControlManager() { global::ABB.Robotics.RobotStudio.Environment.UIEnvironment.Idle += (s, e) => ActiveTool?.Revalidate(); }

        public static ToolControlBase ActiveTool { get; private set; }
        public static event EventHandler ToolShown;   // sender: the tool
        public static event EventHandler ToolClosed;  // sender: the tool

        public static ToolHost FindToolHost(string name)
        {
            if (!hosts.TryGetValue(name, out var host)) hosts[name] = host = new ToolHost(name);
            return host;
        }

        public static void RegisterToolCommand(string commandId, ToolHost host) => commandHosts[commandId] = host;

        public static ToolControlBase ShowTool(Type toolType, string commandId)
        {
            var current = ActiveTool;
            if (current != null && current.GetType() == toolType && current.CommandId == commandId)
            {
                UpdateSelection(CurrentSelection());
                return current;
            }
            CloseActiveTool();
            var tool = (ToolControlBase)Activator.CreateInstance(toolType);
            tool.CommandId = commandId;
            tool.Host = commandHosts.TryGetValue(commandId ?? "", out var h) ? h : FindToolHost("ObjectBrowser");
            if (string.IsNullOrEmpty(tool.Caption))
            {
                var caption = commandId == null ? null : ABB.Robotics.RobotStudio.Environment.CommandBarButton.FromID(commandId).Caption;
                tool.Caption = string.IsNullOrEmpty(caption) ? commandId : caption.Replace("&", "").Replace("...", "");
            }
            tool.SetSelection(CurrentSelection());
            ActiveTool = tool;
            ToolShown?.Invoke(tool, EventArgs.Empty);
            tool.RaiseActivate();
            return tool;
        }

        // The host calls this when its selection changes; the active tool follows it as its flags allow.
        public static void UpdateSelection(IEnumerable<object> selected)
        {
            var tool = ActiveTool;
            if (tool == null || !tool.SupportsSelectionChange) return;
            var sel = (selected ?? Enumerable.Empty<object>()).Where(o => o != null).ToArray();
            if (tool.StickySelection)
            {
                // A sticky tool keeps its objects until objects of the same kind are selected.
                var kind = tool.Selection.FirstOrDefault()?.GetType();
                if (sel.Length == 0 || (kind != null && !sel.All(o => kind.IsInstanceOfType(o)))) return;
            }
            if (sel.SequenceEqual(tool.Selection)) return;
            tool.SetSelection(sel);
        }

        public static bool ApplyActiveTool() => ActiveTool != null && ActiveTool.ApplyButtonEnabled && ActiveTool.RunApply();

        public static void CloseActiveTool() { if (ActiveTool != null) Close(ActiveTool); }

        internal static void Close(ToolControlBase tool)
        {
            if (tool != ActiveTool) return;
            tool.RaiseDeactivate();
            ActiveTool = null;
            ToolClosed?.Invoke(tool, EventArgs.Empty);
            tool.Dispose();
        }

        static object[] CurrentSelection() =>
            global::ABB.Robotics.RobotStudio.Environment.Selection.SelectedObjects.Where(o => o != null).ToArray();
    }
}
