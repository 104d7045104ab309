// Stand-in for the host application: internal helpers (dialogs, images, licence level, controller and station services).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;

namespace ABBInternal.GUISupport
{
    // None is the lowest tier.
    public enum FeatureLevel
    {
        None,
        Education,
    }

    public static class AppConfiguration
    {
        // Nothing in the stand-in grants a tier; only a test may set one.
        public static FeatureLevel FeatureLevel { get; set; } = FeatureLevel.None;
    }

    public interface IDialogPage
    {
        event EventHandler Activated;
        event EventHandler CanApplyChanged;
        bool CanApply { get; }
        string Caption { get; }
        Bitmap Icon { get; }
        bool Apply();
    }

    public static class DialogBox
    {
        // When set, answers instead of showing a window; an OK answer still goes through CanApply and Apply.
        public static Func<IDialogPage, DialogResult> AutoAnswer;

        public static DialogResult Show(IWin32Window owner, IDialogPage page) => Show(owner, page, null);

        public static DialogResult Show(IWin32Window owner, IDialogPage page, string caption)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (AutoAnswer != null)
            {
                DialogResult answer = AutoAnswer(page);
                if (answer != DialogResult.OK) return answer;
                return page.CanApply && page.Apply() ? DialogResult.OK : DialogResult.Cancel;
            }

            var control = page as Control ?? throw new ArgumentException("A dialog page must be a control.", nameof(page));
            using (var form = new Form())
            {
                Size pageSize = control.Size;
                form.Text = caption ?? page.Caption ?? string.Empty;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MinimizeBox = form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.StartPosition = FormStartPosition.CenterParent;

                var ok = new Button { Text = "OK", Enabled = page.CanApply };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(6) };
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);

                control.Dock = DockStyle.Fill;
                form.Controls.Add(control);
                form.Controls.Add(buttons);
                form.ClientSize = new Size(Math.Max(pageSize.Width, 260), pageSize.Height + buttons.PreferredSize.Height);
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                void Accept()
                {
                    if (page.CanApply && page.Apply()) form.DialogResult = DialogResult.OK;
                }
                EventHandler canApplyChanged = (s, e) => ok.Enabled = page.CanApply;
                EventHandler activated = (s, e) => Accept();
                ok.Click += (s, e) => Accept();
                page.CanApplyChanged += canApplyChanged;
                page.Activated += activated;
                try
                {
                    return form.ShowDialog(owner);
                }
                finally
                {
                    page.CanApplyChanged -= canApplyChanged;
                    page.Activated -= activated;
                    // The caller reads the page afterwards, so it is not disposed with the form.
                    form.Controls.Remove(control);
                    control.Dock = DockStyle.None;
                    control.Size = pageSize;
                }
            }
        }
    }

    public static class Images
    {
        private static Bitmap _warning;

        public static Bitmap Warning => _warning ?? (_warning = new Bitmap(16, 16));
    }

    // Sorts a list view by the clicked column's text; a second click on the same column reverses the order.
    public class ListViewColumnSorter : IComparer
    {
        private readonly int[] _columns;
        private int _column = -1;
        private bool _descending;

        private ListViewColumnSorter(int[] columns) { _columns = columns ?? new int[0]; }

        // columns: the columns that sort on click (none given: all).
        public static void Attach(ListView listView, params int[] columns)
        {
            var sorter = new ListViewColumnSorter(columns);
            listView.ColumnClick += sorter.OnColumnClick;
        }

        private void OnColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (_columns.Length > 0 && !_columns.Contains(e.Column)) return;
            _descending = e.Column == _column && !_descending;
            _column = e.Column;
            var listView = (ListView)sender;
            listView.ListViewItemSorter = this;
            listView.Sort();
        }

        public int Compare(object x, object y)
        {
            int r = string.Compare(Text(x as ListViewItem), Text(y as ListViewItem), StringComparison.CurrentCultureIgnoreCase);
            return _descending ? -r : r;
        }

        private string Text(ListViewItem item) =>
            item != null && _column >= 0 && _column < item.SubItems.Count ? item.SubItems[_column].Text : string.Empty;
    }

    // A dialog page asking for a name; validator returns an error text, or null when the name is fine.
    public class RenameCtrl : UserControl, IDialogPage
    {
        private readonly Label _label;
        private readonly TextBox _textBox;
        private readonly Label _error;
        private readonly Func<string, string> _validator;
        private bool _canApply;

        public RenameCtrl(string label, Func<string, string> validator)
        {
            _validator = validator;
            _label = new Label { Text = label, Location = new Point(8, 8), AutoSize = true };
            _textBox = new TextBox { Location = new Point(8, 28), Width = 264, Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top };
            _error = new Label { Location = new Point(8, 54), AutoSize = true, ForeColor = Color.Red };
            Controls.Add(_label);
            Controls.Add(_textBox);
            Controls.Add(_error);
            Size = new Size(280, 80);
            _textBox.TextChanged += (s, e) => Validate();
            Validate();
        }

        public string InitName
        {
            get => _textBox.Text;
            set { _textBox.Text = value ?? string.Empty; _textBox.SelectAll(); }
        }

        public string NewName => _textBox.Text.Trim();

        public event EventHandler Activated;
        public event EventHandler CanApplyChanged;

        public bool CanApply => _canApply;
        public string Caption => _label.Text;
        public Bitmap Icon => null;

        public bool Apply()
        {
            Validate();
            return _canApply;
        }

        private new void Validate()
        {
            string error = _validator?.Invoke(_textBox.Text);
            _error.Text = error ?? string.Empty;
            bool can = error == null;
            if (can == _canApply) return;
            _canApply = can;
            CanApplyChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public static class Services
    {
        // When set, answers instead of showing a window: a colour for OK, null for Cancel.
        public static Func<Color?> ColorAnswer;

        // Shows a colour dialog seeded with the button's colour; on OK the button takes the chosen colour.
        public static bool ShowColorDialog(Button button, bool fullOpen)
        {
            Color? chosen;
            if (ColorAnswer != null)
            {
                chosen = ColorAnswer();
            }
            else
            {
                using (var dialog = new ColorDialog { Color = button.BackColor, FullOpen = fullOpen })
                    chosen = dialog.ShowDialog(button.FindForm()) == DialogResult.OK ? dialog.Color : (Color?)null;
            }
            if (chosen == null) return false;
            button.BackColor = chosen.Value;
            return true;
        }
    }

    public class ShellSaveFileDialog : IDisposable
    {
        private readonly SaveFileDialog _dialog = new SaveFileDialog();

        public string DefaultExt
        {
            get => _dialog.DefaultExt;
            set => _dialog.DefaultExt = value;
        }

        public string FileName
        {
            get => _dialog.FileName;
            set => _dialog.FileName = value;
        }

        public void SetFilter(string filter) => _dialog.Filter = filter;

        // When set, answers instead of showing a window (it may set FileName).
        public static Func<ShellSaveFileDialog, DialogResult> AutoAnswer;

        public DialogResult ShowDialog(IWin32Window owner) => AutoAnswer != null ? AutoAnswer(this) : _dialog.ShowDialog(owner);

        public void Dispose() => _dialog.Dispose();
    }

    // Tree icons for the object tree; the stand-in has none.
    public static class TreeImageHelper
    {
        public static System.Windows.Media.ImageSource GetImage(string typeName) => null;
    }

    public static class ComboBoxItemsExtensions
    {
        public static void AddRange(this ComboBox.ObjectCollection items, IEnumerable<object> values) =>
            items.AddRange(values.ToArray());
    }
}

namespace ABBInternal.Controller
{
    public static class StationVirtualControllerManager
    {
        // The controller goes down and comes back in the state it had; each change is announced.
        public static Task RestartController(RsIrc5Controller controller)
        {
            if (controller == null) return Task.CompletedTask;
            SystemState state = controller.SystemState;
            controller.SystemState = SystemState.NotStarted;
            global::RobotStudio.API.Internal.ControllerHelper.RaiseControllerStateChanged(controller);
            controller.SystemState = state;
            global::RobotStudio.API.Internal.ControllerHelper.RaiseControllerStateChanged(controller);
            Logger.AddMessage("Controller restarted: " + controller.DisplayName);
            return Task.CompletedTask;
        }
    }

    public static class TaskFrameServices
    {
        // The station's layout goes to the controller: the unit's base frame is put at the connection point on
        // the belt; with alignTaskFrame the task frame is moved there too, so the base frame becomes the identity.
        // Returns whether a frame of the controller changed (it then needs a restart).
        public static Task<bool> UpdateConveyorConnectionBaseFrameAsync(ConveyorConnection connection, bool quiet, bool alignTaskFrame)
        {
            RsMechanicalUnit unit = connection?.GetMechanicalUnit();
            if (unit == null || !(connection.Parent is Conveyor conveyor)) return Task.FromResult(false);
            Matrix4 point = conveyor.GetGlobalBeltFrame(connection.TravelOffset);
            RsTask task = unit.GetTask();
            bool changed = false;
            if (alignTaskFrame && task != null && !Same(task.TaskFrame, point)) { task.TaskFrame = point; changed = true; }
            Matrix4 frame = (task?.TaskFrame ?? Matrix4.Identity).InverseRigid() * point;
            if (!Same(unit.BaseFrame.Matrix, frame)) { unit.BaseFrame.Matrix = frame; changed = true; }
            return Task.FromResult(changed);
        }

        // The controller's layout goes to the station: the conveyor is moved so that the connection point lies on
        // the unit's base frame. The controller keeps its frames, so it needs no restart (false).
        public static Task<bool> AlignSystemLayoutToConveyorConnection(ConveyorConnection connection, bool quiet, bool alignTaskFrame)
        {
            RsMechanicalUnit unit = connection?.GetMechanicalUnit();
            if (unit != null && connection.Parent is Conveyor conveyor)
                conveyor.Transform = unit.GetGlobalBaseFrameMatrix() * new Matrix4(new Vector3(-connection.TravelOffset, 0, 0));
            return Task.FromResult(false);
        }

        static bool Same(Matrix4 a, Matrix4 b) => global::RobotStudio.Services.Controller.VcManager.AreEqual(a, b, false, 0.001, 1e-5);
    }

    public static class VcUtils
    {
        public static RobControllerExecutionState GetExecutionState(RsIrc5Controller controller) => controller.ExecutionState;

        public static bool IsControllerInSysFail(RsIrc5Controller controller) => controller.IsSysFail;
    }
}

namespace ABBInternal.StationLogic
{
    public static class SavedStateHelper
    {
        // A short page naming the saved state and the object; null when the state does not exist.
        public static string GetStateHtml(Station station, string stateName, ProjectObject obj)
        {
            if (station == null || obj == null || station.SavedStates.All(s => s.Name != stateName)) return null;
            return "<html><body><p><b>" + WebUtility.HtmlEncode(stateName) + "</b></p><p>" +
                   WebUtility.HtmlEncode(obj.DisplayName) + "</p></body></html>";
        }
    }

    public static class WorkObjectServices
    {
        // Lists the station's work objects that pass include, one entry each (tag = the work object), checked where isChecked says.
        public static void DisplayWorkObjectCommandGroup(DisplayCommandGroupEventArgs args, Func<RsWorkObject, bool> include, Func<RsWorkObject, bool> isChecked)
        {
            Station station = Station.ActiveStation;
            if (station == null) return;
            var wobjs = station.Irc5Controllers.SelectMany(c => c.Tasks)
                .SelectMany(t => t.DataDeclarations).OfType<RsWorkObject>()
                .Where(w => include == null || include(w));
            foreach (RsWorkObject wobj in wobjs)
                args.Buttons.Add(new CommandBarButton(args.Id + "." + wobj.Name) { Caption = wobj.Name, Tag = wobj, Checked = isChecked != null && isChecked(wobj) });
        }
    }
}

namespace ABBInternal.SpecialNodes
{
    // The "connections" node under a conveyor in the object browser.
    public class SpecialNodeCnvConnections
    {
        public SpecialNodeCnvConnections(ProjectObject parent) { Parent = parent; }

        public ProjectObject Parent { get; }

        public override string ToString() => "Connections";
    }
}

namespace ABBInternal.AttachmentManager
{
    public static class AttachHandler
    {
        // In the stand-in a component counts as attached when it hangs below another component.
        public static bool IsAttached(GraphicComponent component) => component?.Parent is GraphicComponent;
    }
}
