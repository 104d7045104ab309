/*
 * Drives the tools that create and modify conveyor connections, and the connection point panel
 * they use, through the host UI. Build gives the controller configuration CNV1 limits in
 * millimetres and an EIO start-window width, which the panel shows in metres: 1500 becomes 1.5 and
 * 250 becomes 0.25. ShowActiveTool puts the active tool in a form so its controls get handles and
 * handle their events. Find searches a control tree, and Field reads private fields by reflection.
 * The tests set values through named controls, apply the tool, then check the connection, the
 * controller configuration, the work object, the base frame and the log.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Internal;
using RobotStudio.Services.Controller;
using RobotStudio.UI.Simulation;
using Xunit;
using Sel = ABB.Robotics.RobotStudio.Selection.SelectedObjects;

namespace Simulation.Tests
{
    public class ConveyorConnectionTests
    {
        // A station with a conveyor along x from (1,0,0) and a controller with a free conveyor unit CNV1 in T_ROB1.
        static Station Build(out RsIrc5Controller ctrl, out RsMechanicalUnit unit, out Conveyor cnv)
        {
            var st = new Station { Name = "Station" };
            // The conveyor origin is at x = 1 and its belt range is 2. The panel measures the
            // connection point along the belt from that origin.
            cnv = new Conveyor { Name = "Conveyor", Transform = new Matrix4(new Vector3(1, 0, 0)) };
            cnv.ConveyorParameterization.BeltRange = 2;
            st.GraphicComponents.Add(cnv);
            ctrl = new RsIrc5Controller { Name = "Controller", SystemState = SystemState.MotorsOff };
            ctrl.Tasks.Add(new RsTask { Name = "T_ROB1" });
            unit = new RsMechanicalUnit { Name = "CNV1", MechanicalUnitType = MechanicalUnitType.Conveyor, TaskName = "T_ROB1" };
            ctrl.MechanicalUnits.Add(unit);
            st.Irc5Controllers.Add(ctrl);
            var cfg = VcManager.GetConfigData(ctrl);
            // The conveyor unit is "qtv1" and the EIO entry's unit is "QTV1". The panel test still
            // expects the 250 mm width to be found, so the lookup is expected to ignore case.
            cfg.Conveyors["CNV1"] = new VcConfigurationData.CfgConveyor { Unit = "qtv1", MaxDist = "1500", MinDist = "-100" };
            cfg.EioCommands.Add(new VcConfigurationData.EioCommand { Unit = "QTV1", Type = "StartWinWidth", Value = "250" });
            return st;
        }

        /// <summary>
        /// Visits each child, then that child's subtree, before the next sibling. It returns the
        /// first control of type T whose name matches, or any control of type T when name is null,
        /// and null if nothing matches.
        /// </summary>
        static T Find<T>(Control root, string name = null) where T : Control =>
            root.Controls.Cast<Control>().SelectMany(c => new[] { c as T }.Concat(new[] { Find<T>(c, name) }))
                .FirstOrDefault(c => c != null && (name == null || c.Name == name));

        // Shows the active tool in a window, as the host's tool area does.
        static ToolControlBase ShowActiveTool()
        {
            var tool = ToolControlManager.ActiveTool;
            var form = new Form();
            form.Controls.Add(tool);
            // Disposing the form together with the tool means closing the tool does not leave
            // windows behind.
            tool.Disposed += (s, e) => form.Dispose();
            form.Show();
            // Processing pending messages lets the tool finish loading and filling its controls
            // before the test reads them.
            Application.DoEvents();
            return tool;
        }

        /// <summary>
        /// GetField returns null for a field that does not exist, so a wrong name ends in a
        /// NullReferenceException rather than a default value.
        /// </summary>
        static T Field<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        [Fact]
        public void CreateToolAddsAConnectionWithItsWorkObject()
        {
            var st = Build(out var ctrl, out var unit, out var cnv);
            // Another conveyor placed first in the list checks that the tool picks the selected
            // conveyor, not simply the first one.
            st.GraphicComponents.Insert(0, new Conveyor { Name = "Other" });
            Host.Open(st);
            Sel.Select(cnv);
            Assert.True(Host.Button("CreateConveyorConnection").Enabled);
            Host.Click("CreateConveyorConnection");
            var tool = ShowActiveTool();
            var conveyors = Find<ComboBox>(tool, "comboConveyors");
            Assert.Same(cnv, conveyors.SelectedItem);
            var combo = Find<ComboBox>(tool, "comboMechUnit");
            Assert.Equal("CNV1 (Controller)", combo.GetItemText(combo.SelectedItem));
            var panel = Find<ConnectionPointControl>(tool);
            Assert.True(panel.Enabled && tool.ApplyButtonEnabled);
            Assert.Equal(0, panel.ConnectionPoint);   // base frame at the origin lies before the belt start: clamped
            // The 1500 mm MaxDist and the 250 mm EIO width from Build, shown in metres.
            Assert.Equal(1.5, panel.MaxDistance);
            Assert.Equal(0.25, panel.StartWindowWidth);

            // The helper graphics are expected to appear when the max-distance box gets focus.
            // DoEvents lets the focus event run before they are counted.
            Find<NumericTextBox>(panel, "numericMaxDist").InnerTextBox.Focus();
            Application.DoEvents();
            Assert.Equal(3, st.TemporaryGraphics.Count);   // helper graphics: text, arrow and plane
            // 1.2 m should reach the controller as "1200". A connection point of 0.5 on a conveyor
            // at x = 1 should put the base frame at x = 1.5.
            Find<NumericTextBox>(panel, "numericMaxDist").Value = 1.2;
            Find<NumericTextBox>(panel, "numericConnectionPoint").Value = 0.5;
            int logged = Logger.Messages.Count;
            Assert.True(ToolControlManager.ApplyActiveTool());

            // A single new connection is expected, linked to the unit. Its work object is named
            // from the lower-case unit name and becomes the task's active work object.
            var conn = cnv.Layout.ConveyorConnections.Single();
            Assert.Equal("ConveyorConnection_1", conn.Name);
            Assert.Same(conn, unit.GetConveyorConnection());
            Assert.Equal("1200", VcManager.GetConfigData(ctrl).Conveyors["CNV1"].MaxDist);
            var task = unit.GetTask();
            var wobj = task.DataDeclarations.OfType<RsWorkObject>().Single();
            Assert.Equal("wobj_cnv1", wobj.Name);
            Assert.Same(wobj, task.ActiveWorkObject);
            Assert.True(unit.GetGlobalBaseFrameMatrix().Translation.AlmostEquals(new Vector3(1.5, 0, 0), 1e-9));
            var texts = Logger.Messages.Skip(logged).Select(m => m.Text).ToList();
            Assert.Contains(string.Format(SimulationResource.WORKOBJECT_CREATED_MESSAGE, "wobj_cnv1", "CNV1"), texts);
            // Applying is expected to restart the controller and log a line saying so.
            Assert.Contains("Controller restarted: Controller", texts);
            // Once the connection exists, the create command is expected to be disabled.
            Assert.False(Host.Button("CreateConveyorConnection").Enabled);

            // The lists follow conveyors and units added, renamed and removed while the tool is open.
            var cnv2 = new Conveyor { Name = "Conveyor2" };
            st.GraphicComponents.Add(cnv2);
            Assert.Contains(cnv2, conveyors.Items.Cast<object>());
            st.GraphicComponents.Remove(cnv2);
            Assert.DoesNotContain(cnv2, conveyors.Items.Cast<object>());
            var unit2 = new RsMechanicalUnit { Name = "CNV2", MechanicalUnitType = MechanicalUnitType.Conveyor, TaskName = "T_ROB1" };
            ctrl.MechanicalUnits.Add(unit2);
            Assert.Contains(unit2, combo.Items.Cast<object>());
            // Renaming the unit should change its displayed text without the item being added
            // again.
            unit2.Name = "CNV3";
            Assert.Equal("CNV3 (Controller)", combo.GetItemText(unit2));
            ctrl.MechanicalUnits.Remove(unit2);
            Assert.DoesNotContain(unit2, combo.Items.Cast<object>());
            // Closing the tool should remove every helper graphic it added.
            ToolControlManager.CloseActiveTool();
            Assert.Empty(st.TemporaryGraphics);
        }

        [Fact]
        public void ModifyToolWritesChangesAndClosesWhenTheConnectionGoes()
        {
            var st = Build(out var ctrl, out var unit, out var cnv);
            unit.BaseFrame.Matrix = new Matrix4(new Vector3(1, 0, 0));   // at the belt start
            // These values match the controller configuration in metres (1500, -100 and 250 mm),
            // so the tool opens with nothing to apply.
            var conn = new ConveyorConnection { Name = "Conn", Irc5Controller = ctrl, MechanicalUnitName = "CNV1",
                MaximumDistance = 1.5, MinimumDistance = -0.1, StartWindowWidth = 0.25 };
            cnv.Layout.ConveyorConnections.Add(conn);
            Host.Open(st);
            Sel.Select(cnv);
            // The modify command needs the connection itself to be selected; selecting the
            // conveyor is not enough.
            Assert.False(Host.Button("ModifyConveyorConnection").Enabled);
            Sel.Select(conn);
            Assert.True(Host.Button("ModifyConveyorConnection").Enabled);
            Host.Click("ModifyConveyorConnection");
            var tool = ShowActiveTool();
            Assert.Equal("Conn", Find<TextBox>(tool, "textBoxConnection").Text);
            Assert.Equal("CNV1 (Controller)", Find<ComboBox>(tool, "comboMechUnit").Text);
            Assert.False(tool.ApplyButtonEnabled);   // nothing differs

            // A changed value is written to the connection and the controller.
            Find<NumericTextBox>(tool, "numericMinDist").Value = -0.2;
            // The test raises an idle event after each change before applying or reading the Apply
            // state, as if the tool updates that state when the UI goes idle.
            UIEnvironment.RaiseIdle();
            Assert.True(ToolControlManager.ApplyActiveTool());
            Assert.Equal(-0.2, conn.MinimumDistance);
            // -0.2 m is written to the controller as "-200" in millimetres.
            Assert.Equal("-200", VcManager.GetConfigData(ctrl).Conveyors["CNV1"].MinDist);
            UIEnvironment.RaiseIdle();
            Assert.False(tool.ApplyButtonEnabled);

            // A moved conveyor leaves the base frame to update; Apply puts it at the connection point.
            cnv.Transform = new Matrix4(new Vector3(2, 0, 0));
            UIEnvironment.RaiseIdle();
            Assert.True(ToolControlManager.ApplyActiveTool());
            // The base frame started at the belt start, so the connection point is 0. With the
            // conveyor at x = 2 it lands at (2, 0, 0).
            Assert.True(unit.GetGlobalBaseFrameMatrix().Translation.AlmostEquals(new Vector3(2, 0, 0), 1e-9));
            UIEnvironment.RaiseIdle();
            Assert.False(tool.ApplyButtonEnabled);

            // Aligning the task frame counts as a change while the base frame is not the identity.
            Find<CheckBox>(tool, "checkBoxAlignTaskFrame").Checked = true;
            UIEnvironment.RaiseIdle();
            Assert.True(tool.ApplyButtonEnabled);

            // Removing the connection from the layout is expected to close the open tool.
            cnv.Layout.ConveyorConnections.Remove(conn);
            Assert.Null(ToolControlManager.ActiveTool);
        }

        [Fact]
        public void PanelReadsTheControllerConfiguration()
        {
            var st = Build(out var ctrl, out var unit, out var cnv);
            Host.Open(st);
            var cfg = VcManager.GetConfigData(ctrl);
            // The panel is used on its own here, outside any tool, and the using block disposes it
            // at the end.
            using (var panel = new ConnectionPointControl())
            {
                // errorProvider1 puts its warnings on the connection-window group.
                // ErrorProvider.GetError returns an empty string when there is no error.
                var warning = Field<ErrorProvider>(panel, "errorProvider1");
                var group = Find<GroupBox>(panel, "groupBoxConnectionWindow");
                // The panel is refreshed before every read so it picks up the configuration change
                // just made.
                double Width() { panel.UpdateContent(cnv, unit); return panel.StartWindowWidth; }

                // On the belt, clamped to its range only for an absolute conveyor; mm become m.
                unit.BaseFrame.Matrix = new Matrix4(new Vector3(3.5, 0, 0));
                panel.UpdateContent(cnv, unit);
                // At x = 3.5 the base frame is 3.5 − 1 = 2.5 along the belt. The default absolute
                // conveyor clamps that to the belt range 2; the relative conveyor below keeps 2.5.
                Assert.Equal(2, panel.ConnectionPoint);
                Assert.Equal(1.5, panel.MaxDistance);
                Assert.Equal(-0.1, panel.MinDistance);
                cnv.ConveyorParameterization.ParameterizationType = ConveyorParameterizationType.Relative;
                panel.UpdateContent(cnv, unit);
                Assert.Equal(2.5, panel.ConnectionPoint);

                // Start window width: EIO entry, else the default with a warning; on a paint system the
                // parameter file, else the stored connection (warned), else the default.
                Assert.Equal(0.25, Width());
                Assert.Equal("", warning.GetError(group));
                cfg.EioCommands.Clear();
                // With no EIO entry, the width falls back to 0.010 and the panel shows the
                // paint-parameters warning.
                Assert.Equal(0.010, Width());
                Assert.Equal(SimulationResource.CnvPaintParamsWarning, warning.GetError(group));
                cfg.IsPaintSystem = true;
                // On a paint system, StWndWidth 300 from the parameter file gives 0.3, with no
                // warning.
                cfg.PaintParameters = new ConveyorPibFileParameters { StWndWidth = 300 };
                Assert.Equal(0.3, Width());
                Assert.Equal("", warning.GetError(group));
                cfg.PaintParameters = null;
                Assert.Equal(0.010, Width());
                // The stored connection names its unit "cnv1" in lower case, and its 0.07 width is
                // still expected to be used, together with the warning.
                cnv.Layout.ConveyorConnections.Add(new ConveyorConnection { Irc5Controller = ctrl, MechanicalUnitName = "cnv1", StartWindowWidth = 0.07 });
                Assert.Equal(0.07, Width());
                Assert.Equal(SimulationResource.CnvPaintParamsWarning, warning.GetError(group));

                // Enabled only while the controller is in RunningRMMD or MotorsOff.
                foreach (var state in new[] { SystemState.AutoMode, SystemState.RunningRMMD, SystemState.SystemFailure })
                {
                    ctrl.SystemState = state;
                    panel.UpdateContent(cnv, unit);
                    // Of these three states, only RunningRMMD should enable the panel. MotorsOff,
                    // set in Build, is covered by the earlier reads.
                    Assert.Equal(state == SystemState.RunningRMMD, panel.Enabled);
                }

                // A unit with no task cannot have its base frame set up here.
                unit.TaskName = null;
                panel.UpdateContent(cnv, unit);
                var frames = Find<GroupBox>(panel, "groupBoxBaseFrames");
                Assert.False(frames.Enabled);
                // errorProvider2 shows its message on the base-frame group, formatted with the
                // unit name.
                Assert.Equal(string.Format(SimulationResource.ErrorMechUnitNoTaskNoSetup, "CNV1"),
                             Field<ErrorProvider>(panel, "errorProvider2").GetError(frames));
            }
        }
    }
}
