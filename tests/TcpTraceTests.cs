/*
 * Drives the TCP trace tool against a station whose robot program visits four targets while
 * setting a digital and an analog output. Build creates that station. OpenTool closes any active
 * tool, runs the tool's host command and parents the new tool in a shared form, and Ctl reads the
 * tool's private controls by field name so tests can set and read them. Colour and signal dialogs
 * are answered through Services.ColorAnswer and DialogBox.AutoAnswer, set before the click that
 * opens them. RunTo starts a stopped simulation and steps to a time in ms, after which tests read
 * the trace and text temporary graphics the tool added to the station.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABBInternal.GUISupport;
using RobotStudio.UI.DataRecorder;
using RobotStudio.UI.Simulation;
using Xunit;

namespace Simulation.Tests
{
    public class TcpTraceTests
    {
        /// <summary>
        /// Signal ids in path form, as the signal dialog returns them; the tool's signal box shows
        /// only the last part, such as "doGlue".
        /// </summary>
        const string Glue = "Controllers/Ctrl/IO/doGlue", Flow = "Controllers/Ctrl/IO/aoFlow";
        /// <summary>
        /// Target positions in metres relative to wobj1; trace points and label positions are
        /// compared with these after rounding.
        /// </summary>
        static readonly Vector3[] P = { new Vector3(0.1, 0, 0), new Vector3(0.2, 0, 0), new Vector3(0.2, 0.1, 0), new Vector3(0.1, 0.1, 0) };

        // One robot whose main procedure moves through p10..p40 in wobj1 (tool2 at p40), setting doGlue and aoFlow on the way.
        static (Station, Mechanism) Build()
        {
            var st = new Station { Name = "Traced" };
            var cfg = new SimulationConfiguration { Name = "Cfg" };
            st.SimulationConfigurations.Add(cfg);
            var robot = new Mechanism { Name = "Robot", MechanismType = MechanismType.SerialRobot };
            st.GraphicComponents.Add(robot);
            var ctrl = new RsIrc5Controller { Name = "Ctrl" };
            st.Irc5Controllers.Add(ctrl);
            var task = new RsTask { Name = "T_ROB1" };
            ctrl.Tasks.Add(task);
            ctrl.MechanicalUnits.Add(new RsMechanicalUnit { Name = "ROB_1", TaskName = "T_ROB1", Mechanism = robot });
            ctrl.IOSignals.Add(new IOSignal("doGlue", IOSignalType.DigitalOutput));
            ctrl.IOSignals.Add(new IOSignal("aoFlow", IOSignalType.AnalogOutput) { Value = 0.0 });
            cfg.SimulatedObjects.Add(ctrl);
            var wobj1 = new RsWorkObject { Name = "wobj1" };
            wobj1.UserFrame.Matrix = new Matrix4(new Vector3(1, 0.5, 0.3), new Vector3(0, 0, 0.5));
            var tool1 = new RsToolData { Name = "tool1" };
            tool1.Frame.Matrix = new Matrix4(new Vector3(0, 0, 0.2));
            var tool2 = new RsToolData { Name = "tool2" };
            tool2.Frame.Matrix = new Matrix4(new Vector3(0.05, 0, 0.1));
            foreach (var d in new RsDataDeclaration[] { new RsWorkObject { Name = "wobj0" }, wobj1, tool1, tool2 })
                task.DataDeclarations.Add(d);
            var main = new RsPathProcedure("main");
            task.PathProcedures.Add(main);
            // Appends an action instruction whose Signal and Value arguments are set as text.
            void Set(string ins, string sig, string value)
            {
                var a = new RsActionInstruction(task, ins, ins);
                a.InstructionArguments["Signal"].Value = sig;
                a.InstructionArguments["Value"].Value = value;
                main.Instructions.Add(a);
            }
            // Names targets from the index: 0 gives p10 and 3 gives p40.
            void Move(int i, RsToolData tool)
            {
                var t = new RsTarget { Name = "p" + (i + 1) + "0", WorkObject = wobj1 };
                t.Frame.Matrix = new Matrix4(P[i]);
                task.Targets.Add(t);
                main.Instructions.Add(new RsMoveInstruction { Target = t, Tool = tool });
            }
            // Each target's settings come before its move, so at p20 doGlue is 1 and aoFlow 5, at
            // p30 aoFlow is 10, and at p40 aoFlow is 2.5 with tool2.
            Set("SetDO", "doGlue", "0"); Set("SetAO", "aoFlow", "0"); Move(0, tool1);
            Set("SetDO", "doGlue", "1"); Set("SetAO", "aoFlow", "5"); Move(1, tool1);
            Set("SetDO", "doGlue", "0"); Set("SetAO", "aoFlow", "10"); Move(2, tool1);
            Set("SetAO", "aoFlow", "2.5"); Move(3, tool2);
            return (st, robot);
        }

        /// <summary>
        /// Looks only at fields declared on TcpTraceTool itself; a wrong name makes GetField return
        /// null and the GetValue call throw.
        /// </summary>
        static T Ctl<T>(object tool, string name) =>
            (T)typeof(TcpTraceTool).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tool);

        /// <summary>
        /// Shared by all tests, and cleared on each OpenTool so that it holds only the current
        /// tool.
        /// </summary>
        static Form form;

        // Opens the tool through its command and shows it in a window, as the host does.
        static TcpTraceTool OpenTool()
        {
            // Closing first means the ActiveTool read after the click is the tool this command
            // opened.
            ToolControlManager.CloseActiveTool();
            // The command is enabled even with no station open, as the no-robot test shows.
            Assert.True(Host.Button("TcpTraceTool").Enabled);
            Host.Click("TcpTraceTool");
            var tool = Assert.IsType<TcpTraceTool>(ToolControlManager.ActiveTool);
            if (form == null) form = new Form { Width = 400, Height = 600 };
            form.Controls.Clear();
            form.Controls.Add(tool);
            form.Show();
            return tool;
        }

        // Answers the signal dialog by choosing the given signal.
        static void Choose(params string[] ids) =>
            DialogBox.AutoAnswer = page => { ((SelectSignalDlg)page).SelectedSignals = ids; return DialogResult.OK; };

        /// <summary>
        /// Play is clicked only when stopped, so a run already under way is not toggled; steps
        /// continue until CurrentTime reaches ms.
        /// </summary>
        static void RunTo(double ms)
        {
            if (Simulator.State == SimulationState.Stopped) Host.Click("SimulationPlay");
            while (Simulator.CurrentTime < ms) Simulator.AdvanceStep();
        }

        /// <summary>
        /// Single requires the station to hold exactly one trace graphic.
        /// </summary>
        static TemporaryGraphic Trace(Station st) => st.TemporaryGraphics.Single(g => g.Kind == TemporaryGraphicKind.Trace);

        [Fact]
        public void TracedRunFollowsTheTcpAndColoursByPrimaryConditionAndScale()
        {
            var (st, robot) = Build();
            Host.Open(st);
            var tool = OpenTool();
            // The single serial robot is the only entry in the robot list.
            Assert.Equal(robot, Assert.Single(Ctl<ComboBox>(tool, "comboBoxRobots").Items.Cast<object>()));
            Ctl<CheckBox>(tool, "checkBoxEnable").Checked = true;
            Services.ColorAnswer = () => Color.Blue;
            Ctl<Button>(tool, "buttonPrimaryColor").PerformClick();

            // Tracing is off over p20, and the tool changes at p40: the line breaks at both.
            RunTo(100);
            Ctl<CheckBox>(tool, "checkBoxEnable").Checked = false;
            RunTo(1000);
            Ctl<CheckBox>(tool, "checkBoxEnable").Checked = true;
            RunTo(1600);
            Host.Click("SimulationStop");
            var trace = Trace(st);
            // Tracing was off from 100 ms to 1000 ms, so the p20 point is missing; breaks at
            // indices 1 and 2 mark that gap and the tool change.
            Assert.Equal(new[] { P[0], P[2], P[3] }, trace.Points.Select(Round));
            Assert.Equal(new[] { 1, 2 }, trace.Breaks);
            // Points are kept relative to wobj1, since the trace is attached to that work object.
            Assert.Equal(wobj(st), trace.AttachedTo);
            // The first colour is skipped and every later one is the chosen primary blue.
            Assert.All(trace.Colors.Skip(1), c => Assert.Equal(Color.Blue.ToArgb(), c.ToArgb()));

            // Secondary colour while doGlue is high (p20 only).
            Choose(Glue);
            // Checking this opens the signal dialog, which Choose has already answered with
            // doGlue.
            Ctl<CheckBox>(tool, "checkBoxColorBySignal").Checked = true;
            Assert.Equal("doGlue", Ctl<TextBox>(tool, "textBoxSignal").Text);
            Ctl<RadioButton>(tool, "radioButtonSecondaryColor").Checked = true;
            Services.ColorAnswer = () => Color.Red;
            Ctl<Button>(tool, "buttonSecondaryColor").PerformClick();
            RunTo(1600);
            Host.Click("SimulationStop");
            // The segment toward p20, where doGlue is 1, is red; the others are blue.
            Assert.Equal(new[] { Color.Red, Color.Blue, Color.Blue }.Select(c => c.ToArgb()), Trace(st).Colors.Skip(1).Select(c => c.ToArgb()));

            // A colour scale over aoFlow's range 0..10: 5, 10 and 2.5 at p20, p30, p40.
            Choose(Flow);
            // The button opens the dialog again, this time answered with aoFlow.
            Ctl<Button>(tool, "buttonSignal").PerformClick();
            Ctl<RadioButton>(tool, "radioButtonColorScale").Checked = true;
            // Choosing the colour scale clears the secondary-colour choice.
            Assert.False(Ctl<RadioButton>(tool, "radioButtonSecondaryColor").Checked);
            RunTo(1600);
            Host.Click("SimulationStop");
            // On the 0..10 range, 5 maps to (255, 255, 0), 10 to (255, 0, 0) and 2.5 to (180, 255,
            // 0).
            Assert.Equal(new[] { Color.FromArgb(255, 255, 0), Color.FromArgb(255, 0, 0), Color.FromArgb(180, 255, 0) }.Select(c => c.ToArgb()),
                Trace(st).Colors.Skip(1).Select(c => c.ToArgb()));

            // A numeric signal offers above/below/between in its unit; Between compares inside the two values.
            var cond = Ctl<ComboBox>(tool, "comboBoxCondition");
            Assert.Equal(3, cond.Items.Count);
            Ctl<RadioButton>(tool, "radioButtonSecondaryColor").Checked = true;
            // With Between chosen and the bounds given as 6 then 2, the values 5 and 2.5 fall
            // inside and are red, while 10 is outside and blue, so the bounds work in either
            // order.
            cond.SelectedIndex = 2;
            Ctl<NumericTextBox>(tool, "numConditionValue1").Value = 6;
            Ctl<NumericTextBox>(tool, "numConditionValue2").Value = 2;
            RunTo(1600);
            Host.Click("SimulationStop");
            Assert.Equal(new[] { Color.Red, Color.Blue, Color.Red }.Select(c => c.ToArgb()), Trace(st).Colors.Skip(1).Select(c => c.ToArgb()));
            DialogBox.AutoAnswer = null;
            Services.ColorAnswer = null;
        }

        [Fact]
        public void WithNoSerialRobotTheToolListsNoneAndItsChecksStillWork()
        {
            Host.Open();
            var tool = OpenTool();
            // With no station open, no robot is listed, yet the checks still work and the trace
            // group is enabled.
            Assert.Empty(Ctl<ComboBox>(tool, "comboBoxRobots").Items);
            Ctl<CheckBox>(tool, "checkBoxEnable").Checked = true;
            Ctl<CheckBox>(tool, "checkBoxFollowWobj").Checked = true;
            Assert.True(Ctl<GroupBox>(tool, "groupBoxTrace").Enabled);
        }

        /// <summary>
        /// Takes the first controller's first task and finds wobj1 by name.
        /// </summary>
        static RsWorkObject wobj(Station st) => (RsWorkObject)st.Irc5Controllers[0].Tasks[0].DataDeclarations["wobj1"];
        /// <summary>
        /// Rounds each axis to six places; adding 0.0 turns a negative zero into positive zero.
        /// </summary>
        static Vector3 Round(Vector3 v) => new Vector3(Math.Round(v.x, 6) + 0.0, Math.Round(v.y, 6) + 0.0, Math.Round(v.z, 6) + 0.0);

        [Fact]
        public void SettingsAreSavedOnTheRobotAndRestoredOnOpen()
        {
            var (st, robot) = Build();
            Host.Open(st);
            var tool = OpenTool();
            Ctl<CheckBox>(tool, "checkBoxEnable").Checked = true;
            Ctl<CheckBox>(tool, "checkBoxFollowWobj").Checked = false;
            Ctl<CheckBox>(tool, "checkBoxClearTrace").Checked = false;
            Services.ColorAnswer = () => Color.Green;
            Ctl<Button>(tool, "buttonPrimaryColor").PerformClick();
            Services.ColorAnswer = null;
            Choose(Flow);
            Ctl<CheckBox>(tool, "checkBoxColorBySignal").Checked = true;
            Ctl<RadioButton>(tool, "radioButtonSecondaryColor").Checked = true;
            // Index 1 is the Below condition, as the restored selection shows.
            Ctl<ComboBox>(tool, "comboBoxCondition").SelectedIndex = 1;
            DialogBox.AutoAnswer = null;
            // The edits mark the station dirty, and the save writes them to the robot's
            // TcpTraceData attribute.
            Assert.True(st.IsDirty);
            st.RaiseSaving();
            Assert.Contains("<FollowWorkobject>false</FollowWorkobject>", robot.Attributes["TcpTraceData"]);

            // Closing and reopening the station makes the new tool read the settings back from the
            // attribute.
            Host.Open();
            Host.Open(st);
            tool = OpenTool();
            Assert.True(Ctl<CheckBox>(tool, "checkBoxEnable").Checked);
            Assert.False(Ctl<CheckBox>(tool, "checkBoxFollowWobj").Checked);
            Assert.False(Ctl<CheckBox>(tool, "checkBoxClearTrace").Checked);
            Assert.Equal(Color.Green.ToArgb(), Ctl<Button>(tool, "buttonPrimaryColor").BackColor.ToArgb());
            Assert.True(Ctl<CheckBox>(tool, "checkBoxColorBySignal").Checked);
            Assert.True(Ctl<RadioButton>(tool, "radioButtonSecondaryColor").Checked);
            Assert.Equal("aoFlow", Ctl<TextBox>(tool, "textBoxSignal").Text);
            Assert.Equal(SimulationResource.SignalBelow, Ctl<ComboBox>(tool, "comboBoxCondition").SelectedItem.ToString());

            // Unreadable settings fall back to the defaults.
            robot.Attributes["TcpTraceData"] = "<TcpTraceData><FollowWorkobject>maybe";
            Host.Open();
            Host.Open(st);
            tool = OpenTool();
            // With the truncated XML, following the work object is on again and the primary colour
            // is white.
            Assert.True(Ctl<CheckBox>(tool, "checkBoxFollowWobj").Checked);
            Assert.Equal(Color.White.ToArgb(), Ctl<Button>(tool, "buttonPrimaryColor").BackColor.ToArgb());
        }

        [Fact]
        public void EventsAreLabelledWithTheirTimeAtTheTcpAndClearedOnRequest()
        {
            var (st, robot) = Build();
            Host.Open(st);
            var tool = OpenTool();
            Ctl<CheckBox>(tool, "checkBoxEnable").Checked = true;
            Choose(Glue);
            Ctl<CheckBox>(tool, "checkBoxEvents").Checked = true;
            DialogBox.AutoAnswer = null;
            RunTo(1100);
            Host.Click("SimulationStop");
            var labels = st.TemporaryGraphics.Where(g => g.Kind == TemporaryGraphicKind.Text).ToList();
            // Each doGlue change gets a label with its time in seconds and the new value, at 0,
            // 0.5 and 1.0 s.
            Assert.Equal(new[] { "(0.000) doGlue: 0", "(0.500) doGlue: 1", "(1.000) doGlue: 0" }, labels.Select(g => g.Text));
            // Labels are placed at the TCP position where the change happened, here p10, p20 and
            // p30.
            Assert.Equal(new[] { P[0], P[1], P[2] }, labels.Select(g => Round(g.Points[0])));

            // Clear all removes every temporary graphic, and the robot's clear-trace event does
            // the same after a new run.
            Ctl<Button>(tool, "buttonClearAll").PerformClick();
            Assert.Equal(0, st.TemporaryGraphics.Count);
            RunTo(600);
            Host.Click("SimulationStop");
            Assert.NotEqual(0, st.TemporaryGraphics.Count);
            MechanismHelper.RaiseClearTrace(robot);
            Assert.Equal(0, st.TemporaryGraphics.Count);
        }
    }
}
