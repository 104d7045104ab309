using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Selection;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.UI.Simulation;
using Xunit;

namespace Simulation.Tests
{
    public class SimulationSetupTests
    {
        // A station with one controller, its task T_ROB1 and the task's procedures as (name, parameters, local).
        static (Station, RsIrc5Controller, RsTask) Open(params (string, int, bool)[] procs)
        {
            var station = new Station { Name = "Station" };
            var config = new SimulationConfiguration { Name = "Configuration" };
            station.SimulationConfigurations.Add(config);
            var ctrl = new RsIrc5Controller { Name = "Robot_1" };
            var task = new RsTask { Name = "T_ROB1" };
            ctrl.Tasks.Add(task);
            foreach (var (name, n, local) in procs)
                task.PathProcedures.Add(new RsPathProcedure(name) { ParameterCount = n, IsLocal = local });
            station.Irc5Controllers.Add(ctrl);
            config.SimulatedObjects.Add(ctrl);
            Host.Open(station);
            return (station, ctrl, task);
        }

        // Shows a settings panel in a form, as the setup window shows it in its object group.
        static Form Show(Control panel)
        {
            var form = new Form();
            panel.Dock = DockStyle.Top;
            form.Controls.Add(panel);
            form.Show();
            Application.DoEvents();
            return form;
        }

        const BindingFlags NonPublic = BindingFlags.NonPublic | BindingFlags.Instance;

        static T Find<T>(Control panel, string name) where T : Control => (T)panel.Controls.Find(name, true).Single();

        static string[] Listed(ComboBox combo) => combo.Items.Cast<object>().Select(o => o.ToString()).ToArray();

        [Fact]
        public void SetupButtonFollowsTheStation()
        {
            Open();
            Assert.True(Host.Button("SimulationSetup").Enabled);
            Project.ActiveProject = null;
            Assert.False(Host.Button("SimulationSetup").Enabled);
        }

        [Fact]
        public void EntryPointCommandMakesTheSelectedProcedureTheEntryPoint()
        {
            var (station, ctrl, task) = Open(("main", 0, false), ("Path_10", 0, false));
            SelectedObjects.Select();
            Assert.False(Host.Button("SimulationEntryPoint").Enabled);
            SelectedObjects.Select(task.PathProcedures["Path_10"]);
            Assert.True(Host.Button("SimulationEntryPoint").Enabled);
            Assert.False(Host.Button("SimulationEntryPoint").Checked);

            Host.Click("SimulationEntryPoint");
            Assert.Equal("Path_10", Simulator.ActiveConfiguration.ControllerConfigurations[ctrl].TaskConfigurations[task].EntryPoint);
            var b = Host.Button("SimulationEntryPoint");
            Assert.True(b.Checked);
            Assert.False(b.Enabled);

            // One undo step named after the command reverts it.
            Assert.Equal("Set as Entry Point", Project.UndoContext.GetUndoNames()[0]);
            Project.UndoContext.Undo();
            Assert.Equal("main", task.EntryPoint);

            // A procedure of a task that is not on a controller is not offered.
            var loose = new RsTask { Name = "Loose" };
            loose.PathProcedures.Add(new RsPathProcedure("Path_20"));
            SelectedObjects.Select(loose.PathProcedures[0]);
            Assert.False(Host.Button("SimulationEntryPoint").Enabled);
            SelectedObjects.Select();
        }

        [Fact]
        public void ControllerSettingsWriteAutoStartAndRunMode()
        {
            var (station, ctrl, task) = Open();
            var cfg = Simulator.ActiveConfiguration.ControllerConfigurations[ctrl];
            var panel = new ControllerSettings(cfg);   // as the setup window creates it for a selected controller
            using (Show(panel))
            {
                var auto = Find<CheckBox>(panel, "checkBoxAutoStart");
                var group = Find<GroupBox>(panel, "groupBox1");
                Assert.True(auto.Checked);
                Assert.True(Find<RadioButton>(panel, "radioButtonContinuous").Checked);

                auto.Checked = false;
                Assert.False(cfg.AutoStartProgram);
                Assert.False(cfg.AutoStopSimulation);
                Assert.False(group.Enabled);
                Assert.Equal(auto.Text, Project.UndoContext.GetUndoNames()[0]);
                Project.UndoContext.Undo();
                Assert.True(cfg.AutoStartProgram && cfg.AutoStopSimulation);

                Find<RadioButton>(panel, "radioButtonSingle").Checked = true;
                Assert.Equal(RapidExecutionMode.Single, cfg.RunMode);
                Assert.Equal(group.Text, Project.UndoContext.GetUndoNames()[0]);
            }
        }

        [Fact]
        public void TaskSettingsListEntryPointsAndWriteTheChoice()
        {
            var (station, ctrl, task) = Open(("main", 0, false), ("Helper", 1, false), ("Hidden", 0, true), ("Path_10", 0, false));
            var cfg = Simulator.ActiveConfiguration.ControllerConfigurations[ctrl];
            var panel = new TaskSettings(cfg, task);   // as the setup window creates it for a selected task
            using (Show(panel))
            {
                var combo = Find<ComboBox>(panel, "comboBoxEntryPoint");
                var edit = Find<LinkLabel>(panel, "linkLabelEdit");
                // Controller procedures without parameters that are not local first, then the other path procedures.
                Assert.Equal(new[] { "main", "Path_10", "Helper", "Hidden" }, Listed(combo));
                Assert.Equal("main", combo.Text);
                Assert.True(edit.Enabled);

                // Choosing writes the task configuration's entry point in an undo step.
                combo.SelectedIndex = 1;
                Assert.Equal("Path_10", task.EntryPoint);
                Assert.Equal(Find<Label>(panel, "label1").Text + " T_ROB1", Project.UndoContext.GetUndoNames()[0]);

                // Edit opens the controller's user interface at the procedure.
                typeof(LinkLabel).GetMethod("OnLinkClicked", NonPublic).Invoke(edit, new object[] { new LinkLabelLinkClickedEventArgs(null) });
                Assert.Equal("Robot_1/RAPID/T_ROB1/Module1/Path_10", ControllerManager.LastUrl);

                // A path procedure the controller does not offer cannot be edited.
                combo.SelectedIndex = 2;
                Assert.False(edit.Enabled);

                // A saved entry point that is not found stays listed, with an error; the list follows the configuration.
                task.EntryPoint = "Gone";
                Assert.Equal(new[] { "main", "Path_10", "Helper", "Hidden", "Gone" }, Listed(combo));
                Assert.Equal("Gone", combo.Text);
                var provider = (ErrorProvider)typeof(TaskSettings).GetField("errorProvider1", NonPublic).GetValue(panel);
                Assert.Equal(string.Format(SimulationResource.ProcedureNotFound, "Gone"), provider.GetError(combo));
                Assert.False(edit.Enabled);

                // Without a connected controller only the path procedures are offered, none editable.
                ctrl.SystemState = SystemState.NotStarted;
                task.EntryPoint = "main";
                Assert.Equal(new[] { "main", "Helper", "Hidden", "Path_10" }, Listed(combo));
                Assert.False(edit.Enabled);
            }

            // Another task's panel offers that task's procedures, not the main of this task's mainloop module.
            task.PathProcedures.Add(new RsPathProcedure("main") { ModuleName = "mainloop" });
            var task2 = new RsTask { Name = "T_ROB2" };
            task2.PathProcedures.Add(new RsPathProcedure("Path_20"));
            ctrl.Tasks.Add(task2);
            task2.EntryPoint = "Path_20";
            ctrl.SystemState = SystemState.AutoMode;
            panel = new TaskSettings(cfg, task2);
            using (Show(panel))
                Assert.Equal(new[] { "Path_20" }, Listed(Find<ComboBox>(panel, "comboBoxEntryPoint")));
        }
    }
}
