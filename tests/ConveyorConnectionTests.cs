using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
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
            cnv = new Conveyor { Name = "Conveyor", Transform = new Matrix4(new Vector3(1, 0, 0)) };
            cnv.ConveyorParameterization.BeltRange = 2;
            st.GraphicComponents.Add(cnv);
            ctrl = new RsIrc5Controller { Name = "IRC5", SystemState = SystemState.MotorsOff };
            ctrl.Tasks.Add(new RsTask { Name = "T_ROB1" });
            unit = new RsMechanicalUnit { Name = "CNV1", MechanicalUnitType = MechanicalUnitType.Conveyor, TaskName = "T_ROB1" };
            ctrl.MechanicalUnits.Add(unit);
            st.Irc5Controllers.Add(ctrl);
            var cfg = VcManager.GetConfigData(ctrl);
            cfg.Conveyors["CNV1"] = new VcConfigurationData.CfgConveyor { Unit = "qtv1", MaxDist = "1500", MinDist = "-100" };
            cfg.EioCommands.Add(new VcConfigurationData.EioCommand { Unit = "QTV1", Type = "StartWinWidth", Value = "250" });
            return st;
        }

        static T Find<T>(Control root, string name = null) where T : Control =>
            root.Controls.Cast<Control>().SelectMany(c => new[] { c as T }.Concat(new[] { Find<T>(c, name) }))
                .FirstOrDefault(c => c != null && (name == null || c.Name == name));

        // Shows the active tool in a window, as the host's tool area does.
        static ToolControlBase ShowActiveTool()
        {
            var tool = ToolControlManager.ActiveTool;
            var form = new Form();
            form.Controls.Add(tool);
            form.Show();
            Application.DoEvents();
            return tool;
        }

        [Fact]
        public void CreateToolAddsAConnectionWithItsWorkObject()
        {
            var st = Build(out var ctrl, out var unit, out var cnv);
            Host.Open(st);
            Sel.Select(cnv);
            Assert.True(Host.Button("CreateConveyorConnection").Enabled);
            Host.Click("CreateConveyorConnection");
            var tool = ShowActiveTool();
            var combo = Find<ComboBox>(tool, "comboMechUnit");
            Assert.Equal("CNV1 (IRC5)", combo.GetItemText(combo.SelectedItem));
            var panel = Find<ConnectionPointControl>(tool);
            Assert.True(panel.Enabled && tool.ApplyButtonEnabled);
            Assert.Equal(0, panel.ConnectionPoint);   // base frame at the origin lies before the belt start: clamped
            Assert.Equal(1.5, panel.MaxDistance);
            Assert.Equal(0.25, panel.StartWindowWidth);

            Find<NumericTextBox>(panel, "numericMaxDist").Value = 1.2;
            Find<NumericTextBox>(panel, "numericConnectionPoint").Value = 0.5;
            int logged = Logger.Messages.Count;
            Assert.True(ToolControlManager.ApplyActiveTool());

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
            Assert.Contains("Controller restarted: IRC5", texts);
            Assert.False(Host.Button("CreateConveyorConnection").Enabled);

            // The unit list follows units added and renamed while the tool is open.
            var unit2 = new RsMechanicalUnit { Name = "CNV2", MechanicalUnitType = MechanicalUnitType.Conveyor, TaskName = "T_ROB1" };
            ctrl.MechanicalUnits.Add(unit2);
            Assert.Contains(unit2, combo.Items.Cast<object>());
            unit2.Name = "CNV3";
            Assert.Equal("CNV3 (IRC5)", combo.GetItemText(unit2));
            ctrl.MechanicalUnits.Remove(unit2);
            Assert.DoesNotContain(unit2, combo.Items.Cast<object>());
            ToolControlManager.CloseActiveTool();
        }
    }
}
