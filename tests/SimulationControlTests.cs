// Simulation control, reset, simulator callbacks, time pane, project change.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABBInternal.GUISupport;
using RobotStudio.UI.DataRecorder;
using RobotStudio.UI.Rapid;
using RobotStudio.UI.Simulation;
using Xunit;
using ExecState = RobotStudio.Services.RobApi.RobControllerExecutionState;

namespace Simulation.Tests
{
    /// <summary>
    /// Each test opens its stations through Host, drives the simulator by clicking its commands or
    /// calling AdvanceStep, and checks the simulator's state and the buttons' captions and
    /// tooltips.
    /// </summary>
    public class SimulationControlTests
    {
        /// <summary>
        /// Unlike Host.Button, this does not refresh the button, so it shows the state left by the
        /// last refresh, such as after an executed command or a Host.Button call.
        /// </summary>
        static CommandBarButton Btn(string id) => CommandBarButton.FromID(id);

        // A smart component (simulated) with a signal, and a mechanism.
        static Station OpenWithMechanism(out Mechanism mech, out IOSignal signal)
        {
            var st = new Station { Name = "Station" };
            var cfg = new SimulationConfiguration { Name = "Configuration" };
            st.SimulationConfigurations.Add(cfg);
            var sc = new SmartComponent { Name = "Logic" };
            // The digital input lives on the simulated smart component; the two-joint mechanism is
            // only added to the station, and its joints start at zero.
            sc.IOSignals.Add(signal = new IOSignal("di", IOSignalType.DigitalInput));
            st.GraphicComponents.Add(sc);
            st.GraphicComponents.Add(mech = new Mechanism { Name = "Robot" });
            mech.SetJointValues(new[] { 0.0, 0.0 }, true);
            cfg.SimulatedObjects.Add(sc);
            return Host.Open(st);
        }

        [Fact]
        public void PlayStepAndStopDriveTheSimulator()
        {
            Host.Open();
            // Nothing runs yet, so Stop is off.
            Assert.False(Host.Button("SimulationStop").Enabled);
            Host.Click("SimulationPlay");
            Assert.Equal(SimulationState.Running, Simulator.State);
            // The executed command refreshed the UI.
            Assert.True(Btn("SimulationStop").Enabled);
            // The state gallery is locked while running and unlocked again after Stop.
            Assert.Equal(CommandBarPopupEnableMode.Never, CommandBarPopup.FromID("SimulationStateGallery").Enabled);
            Assert.Equal(SimulationResource.SimulationPause, Btn("SimulationStep").Caption);
            // Step while running pauses the run: the state becomes Resumed, Play reads Resume and
            // Step reads Step again.
            Host.Click("SimulationStep");
            Assert.Equal(SimulationState.Resumed, Simulator.State);
            Assert.Equal(SimulationResource.SimulationResume, Btn("SimulationPlay").Caption);
            Assert.Equal(SimulationResource.SimulationStep, Btn("SimulationStep").Caption);
            Host.Click("SimulationStep");
            // One step from pause moves the time to 20, the step length that also gives the time
            // pane's 1.2 after 60 steps.
            Assert.Equal(20, Simulator.CurrentTime);
            Host.Click("SimulationPlay");
            Assert.Equal(SimulationResource.SimulationPlay, Btn("SimulationPlay").Caption);
            Host.Click("SimulationStop");
            Assert.Equal(SimulationState.Stopped, Simulator.State);
            Assert.Equal(CommandBarPopupEnableMode.Always, CommandBarPopup.FromID("SimulationStateGallery").Enabled);
            // Options opens the options dialog at the simulation accuracy page.
            Host.Click("SimulationOptions");
            Assert.Equal("SimulationAccuracy", ApplicationMenu.LastOptionsPage);
        }

        [Fact]
        public void PlayAndStepTellWhyTheyAreDisabled()
        {
            var st = new Station();
            var cfg = new SimulationConfiguration();
            st.SimulationConfigurations.Add(cfg);
            Host.Open(st);
            // A configuration that simulates no controller disables Play, and the tooltip says
            // why.
            Assert.False(Host.Button("SimulationPlay").Enabled);
            Assert.Equal(SimulationResource.DISABLED_NO_CONTROLLER, Btn("SimulationPlay").ToolTip);

            var ctrl = new RsIrc5Controller { Name = "Controller" };
            var task = new RsTask { Name = "T_ROB1" };
            ctrl.Tasks.Add(task);
            st.Irc5Controllers.Add(ctrl);
            cfg.SimulatedObjects.Add(ctrl);
            // A controller with a task, simulated by the configuration, enables Play and clears
            // the tooltip.
            Assert.True(Host.Button("SimulationPlay").Enabled);
            Assert.Null(Btn("SimulationPlay").ToolTip);

            // Refreshes through Host.Button, then reads the tooltip left by that refresh.
            void Reason(string text) { Assert.False(Host.Button("SimulationPlay").Enabled); Assert.Equal(text, Btn("SimulationPlay").ToolTip); }
            // Each cause is cleared before the next is set, so every check sees one cause:
            // executing, system not started, system failure, then an inactive task leaving no
            // entry point.
            ctrl.ExecutionState = ExecState.Running;
            Reason(string.Format(SimulationResource.DISABLED_EXECUTING, "Controller"));
            ctrl.ExecutionState = ExecState.Stopped;
            ctrl.SystemState = SystemState.NotStarted;
            Reason(string.Format(SimulationResource.DISABLED_NOT_STARTED, "Controller"));
            ctrl.SystemState = SystemState.AutoMode;
            ctrl.IsSysFail = true;
            Reason(string.Format(SimulationResource.DISABLED_SYSFAIL, "Controller"));
            ctrl.IsSysFail = false;
            cfg.ControllerConfigurations[ctrl].TaskConfigurations[task].Active = false;
            Reason(SimulationResource.DISABLED_NO_ENTRYPOINT);

            Host.Open();
            // In free-run mode a run can be paused, but a paused run cannot be stepped, and the
            // tooltip gives the reason.
            Simulator.ActiveConfiguration.VirtualTimeMode = VirtualTimeMode.FreeRun;
            Host.Click("SimulationPlay");
            // A free run can be paused, but a paused one cannot be stepped.
            Assert.True(Host.Button("SimulationStep").Enabled);
            Host.Click("SimulationStep");
            Assert.Equal(SimulationState.Resumed, Simulator.State);
            Assert.False(Host.Button("SimulationStep").Enabled);
            Assert.Equal(SimulationResource.FreeRunError, Btn("SimulationStep").ToolTip);
            Host.Click("SimulationStop");
        }

        [Fact]
        public void ResetUndoesTheRunBackToPlay()
        {
            OpenWithMechanism(out var mech, out var signal);
            Host.Click("SimulationPlay");
            // The joints and the signal are changed during the run.
            Simulator.AdvanceStep();
            mech.SetJointValues(new[] { 0.5, 1.0 }, true);
            signal.Value = 1;
            Host.Click("SimulationStop");
            Assert.True(Host.Button("SimulationReset").Enabled);
            // Reset brings back the joint values and the signal value from before Play, and then
            // disables itself.
            Host.Click("SimulationReset");
            Assert.Equal(new[] { 0.0, 0.0 }, mech.GetJointValues());
            Assert.Equal(0, signal.Value);
            Assert.False(Host.Button("SimulationReset").Enabled);

            // A later undo step keeps Reset disabled.
            Host.Click("SimulationPlay");
            Host.Click("SimulationStop");
            // An undo step after the run, here a rename, keeps Reset disabled.
            Project.UndoContext.BeginUndoStep("Rename");
            mech.Name = "Robot2";
            Project.UndoContext.EndUndoStep();
            Assert.False(Host.Button("SimulationReset").Enabled);

            // A controller's robot gets back the joint values it had at Play, not those of an
            // earlier baseline (taken here while the station had no configuration).
            var st = new Station { Name = "S" };
            st.GraphicComponents.Add(mech = new Mechanism { Name = "Robot" });
            var ctrl = new RsIrc5Controller { Name = "Ctrl" };
            ctrl.MechanicalUnits.Add(new RsMechanicalUnit { Name = "ROB_1", Mechanism = mech });
            st.Irc5Controllers.Add(ctrl);
            mech.SetJointValues(new[] { 0.1 }, true);
            // The station is opened with the joint at 0.1 and no configuration; the configuration
            // is added afterwards and made active.
            Host.Open(st);
            var cfg = new SimulationConfiguration { Name = "C" };
            st.SimulationConfigurations.Add(cfg);
            cfg.SimulatedObjects.Add(ctrl);
            Simulator.ActiveConfiguration = cfg;
            // 0.2 is the value at Play, and Reset must return to it rather than to 0.1.
            mech.SetJointValues(new[] { 0.2 }, true);
            Host.Click("SimulationPlay");
            Host.Click("SimulationStop");
            Host.Click("SimulationReset");
            Assert.Equal(new[] { 0.2 }, mech.GetJointValues());
        }

        [Fact]
        public void EventTableTimersMoveTheCameraAndLogMacros()
        {
            Host.Open();
            // The camera action moves the view to (10,0,0) over 0.5 s and is triggered by a 0.5 s
            // timer; a 0.25 s timer runs macro M1.
            var cam = new Camera { Position = new Vector3(10, 0, 0) };
            var table = Simulator.ActiveConfiguration.EventTable.EventTableEntries;
            // Builds a timer-triggered entry from a time in seconds and an action.
            EventTableEntry Timer(double s, EventTableAction a) { var t = new EventTableTriggerCustom { TriggerType = "Timer" }; t.Attributes["Time"] = s; return new EventTableEntry { Trigger = t, Action = a }; }
            var move = new EventTableActionCustom { ActionType = "Camera" };
            move.Attributes["Camera"] = cam;
            move.Attributes["TransitionTime"] = 0.5;
            table.Add(Timer(0.5, move));
            table.Add(Timer(0.25, new EventTableActionVstaMacro { MacroName = "M1" }));
            var gc = new GraphicControl();
            GraphicControl.ActiveGraphicControl = gc;
            gc.LookFrom = new Vector3(0, 0, 0);

            Host.Click("SimulationPlay");
            // The Simulation tab flashes for as long as the run lasts.
            Assert.True(UIEnvironment.RibbonTabs["Simulation"].Flash);
            while (Simulator.CurrentTime < 500) Simulator.AdvanceStep();
            Assert.Contains(Logger.Messages, m => m.Text.Contains("'M1' not executed"));
            Assert.Equal(new Vector3(0, 0, 0), gc.LookFrom);
            while (Simulator.CurrentTime < 700) Simulator.AdvanceStep();
            // At 700 ms the move is 200 of its 500 ms in, so the view is 0.4 of the way from 0 to
            // 10, at 4.
            Assert.True(gc.LookFrom.AlmostEquals(new Vector3(4, 0, 0), 1e-9));
            while (Simulator.CurrentTime < 1000) Simulator.AdvanceStep();
            // By 1000 ms the transition is over and the view sits at the camera.
            Assert.Equal(cam.Position, gc.LookFrom);
            Host.Click("SimulationStop");
            Assert.False(UIEnvironment.RibbonTabs["Simulation"].Flash);

            // Stepping a paused run: the view moves at once.
            gc.LookFrom = new Vector3(0, 0, 0);
            Host.Click("SimulationPlay");
            // Stepping from pause, the view jumps to the camera when the timer fires, with no
            // transition.
            Host.Click("SimulationStep");
            while (Simulator.CurrentTime < 500) Host.Click("SimulationStep");
            Assert.Equal(cam.Position, gc.LookFrom);
            Host.Click("SimulationStop");

            var editor = new TextEditorWindow("Module1") { HasUnappliedChanges = true };
            UIEnvironment.Windows.Add(editor);
            // An editor with unapplied changes keeps Play from starting the simulator.
            Host.Click("SimulationPlay");
            Assert.Equal(SimulationState.Stopped, Simulator.State);
            editor.Close();
            gc.Dispose();
        }

        [Fact]
        public void TimePaneAndProjectChange()
        {
            Host.Open();
            // The time pane is the status-bar header carrying the time pane help text.
            var pane = UIEnvironment.StatusBar.Panes.Select(p => p.Control).OfType<ToolBarControl>()
                .SelectMany(t => t.CommandBar.Controls).OfType<CommandBarHeader>().Single(h => h.HelpText == SimulationResource.SimulationTimePaneHelpText);
            Host.Click("SimulationPlay");
            for (int i = 0; i < 60; i++) Simulator.AdvanceStep();
            // 60 steps of 20 ms give 1200 ms, shown as 1.2.
            Assert.Equal(string.Format(SimulationResource.SimulationTimePane, "1.2"), pane.Caption);
            Host.Click("SimulationStop");

            // The Configure group's controls; its second entry depends on the open station.
            var configure = UIEnvironment.RibbonTabs["Simulation"].Groups["Configure"].Controls;
            var setup = new SignalSetupWindow(Simulator.DataRecorder, false);
            // Opening another station removes this setup window.
            UIEnvironment.Windows.Add(setup);
            var st = new Station();
            st.SimulationConfigurations.Add(new SimulationConfiguration());
            st.SimulationConfigurations[0].EventTable.EventTableEntries.Add(new EventTableEntry());
            Host.Open(st);
            Assert.DoesNotContain(setup, UIEnvironment.Windows);
            // For a station whose configuration has an event table entry, the group shows the
            // logic menu; for the default station, it shows the station editor button.
            Assert.Same(CommandBarPopup.FromID("MenuSimulationLogic"), configure[1]);
            Host.Open();
            Assert.Same(Btn("StationEditor"), configure[1]);
        }

        // The module reads the tier once, at registration, and Host.Start() loads it once a process: so each tier
        // is tried in a domain of its own, set before the module loads; this process's tier stays None.
        [Fact]
        public void RecordCommandsOnlyBehindTheLicenceCheck()
        {
            // None is tried first, then Education, each in a new domain.
            InDomain(FeatureLevel.None);
            InDomain(FeatureLevel.Education);
        }

        static void InDomain(FeatureLevel level)
        {
            // Not unloaded: under Mono that breaks the next domain using Windows Forms.
            var domain = AppDomain.CreateDomain(level.ToString(), null, AppDomain.CurrentDomain.SetupInformation);
            // The tier goes across as an int through the domain's data, and TryTier casts it back.
            domain.SetData("tier", (int)level);
            domain.DoCallBack(TryTier);
            // Assertions fail inside the other domain, so TryTier stores any exception as text
            // under "error", and that value is checked here.
            Assert.Null(domain.GetData("error"));
        }

        static void TryTier()
        {
            try
            {
                // The tier is set before Host.Open loads the module in this domain.
                AppConfiguration.FeatureLevel = (FeatureLevel)(int)AppDomain.CurrentDomain.GetData("tier");
                var gc = new GraphicControl();
                // The view position before recording, which Stop must restore.
                var from = gc.LookFrom;
                Host.Open();
                Host.Click("SimulationRecord");
                // Without a tier, Record starts nothing.
                if (AppConfiguration.FeatureLevel == FeatureLevel.None)
                {
                    Assert.Equal(SimulationState.Stopped, Simulator.State);
                    return;
                }
                Assert.Equal(SimulationState.Running, Simulator.State);
                gc.LookFrom = new Vector3(9, 9, 9);
                bool saved = false;
                // Stopping a Record run executes the save-as-viewer command and puts the view
                // back.
                Btn("FileSaveAsViewer").ExecuteCommand += (s, e) => saved = true;
                Host.Click("SimulationStop");
                Assert.True(saved);
                Assert.Equal(from, gc.LookFrom);

                // Record to COLLADA: after Stop a save dialog, then the file.
                OpenWithMechanism(out var mech, out _);
                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dae");
                // The save dialog is answered with a temporary .dae path and OK.
                ShellSaveFileDialog.AutoAnswer = d => { d.FileName = file; return DialogResult.OK; };
                Host.Click("SimulationRecordCollada");
                // Two steps are recorded, the second after the joints change.
                Simulator.AdvanceStep();
                mech.SetJointValues(new[] { 0.5, 1.0 }, true);
                Simulator.AdvanceStep();
                Host.Click("SimulationStop");
                XNamespace ns = "http://www.collada.org/2005/11/COLLADASchema";
                var doc = XDocument.Load(file);
                File.Delete(file);
                // The file has a node for the smart component and one for the mechanism, and one
                // joints entry per recorded step: 0 0, then 0.5 1.
                Assert.Equal(new[] { "Logic", "Robot" }, doc.Descendants(ns + "node").Select(n => (string)n.Attribute("name")));
                Assert.Equal(new[] { "0 0", "0.5 1" }, doc.Descendants(ns + "joints").Select(j => j.Value));
            }
            catch (Exception ex) { AppDomain.CurrentDomain.SetData("error", ex.ToString()); }
        }
    }
}
