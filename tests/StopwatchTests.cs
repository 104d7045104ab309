/*
 * Tests the simulation stopwatch through its view model, which is built per test over a station
 * holding a simulated controller, a smart component sensor and two stopwatches, one of them
 * hidden. The constructor opens the station and creates the view model, and Dispose closes both
 * and sets the feature level to None, so each test starts from the same state. Tests set a
 * trigger's type, source, name and value on the single listed item, advance the simulator one step
 * at a time and compare count, total and average times. As the tests show, each step adds 0.02 s,
 * so five steps time 0.1 s. Triggers covered are whole-run value triggers, controller and
 * component signals, and robot motion events at targets.
 */
using System;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABBInternal.GUISupport;
using RobotStudio.API.Internal;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;
using RobotStudio.UI.Simulation;
using RobotStudio.UI.Simulation.Stopwatch;
using Xunit;

namespace Simulation.Tests
{
    // The stopwatch panel (WPF) cannot be shown under Mono: these tests create its view model as
    // StopwatchWindow does and edit triggers through the item properties the panel binds to.
    public class StopwatchTests : IDisposable
    {
        Station station;
        RsIrc5Controller ctrl;
        RsMechanicalUnit robot;
        SmartComponent sensor;
        SimulationStopwatch stopwatch;
        VmStopwatch vm;
        /// <summary>
        /// The item for the visible stopwatch; the hidden one is not listed, which the Single call
        /// in the constructor requires.
        /// </summary>
        VmStopwatchItem item;

        // A simulated controller (robot ROB_1 in T_ROB1 with two targets; digital doGrip and analog aoSpeed in its
        // IO configuration) and a smart component with a digital signal; one stopwatch as the panel's Add makes it.
        public StopwatchTests()
        {
            // Dispose sets this back to None after each test.
            AppConfiguration.FeatureLevel = FeatureLevel.Education;
            station = new Station { Name = "Station" };
            var config = new SimulationConfiguration { Name = "Configuration" };
            station.SimulationConfigurations.Add(config);
            ctrl = new RsIrc5Controller { Name = "Controller" };
            station.Irc5Controllers.Add(ctrl);
            var task = new RsTask { Name = "T_ROB1" };
            ctrl.Tasks.Add(task);
            task.Targets.Add(new RsTarget { Name = "Target_10" });
            task.Targets.Add(new RsTarget { Name = "Target_20" });
            var mechanism = new Mechanism { Name = "Robot", MechanismType = MechanismType.SerialRobot };
            station.GraphicComponents.Add(mechanism);
            robot = new RsMechanicalUnit { Name = "ROB_1", MechanicalUnitType = MechanicalUnitType.Robot, Mechanism = mechanism, TaskName = "T_ROB1" };
            ctrl.MechanicalUnits.Add(robot);
            VcManager.GetConfigData(ctrl).Signals.Add(new VcConfigurationData.EioSignal { Name = "doGrip", Type = RobIOSignalType.DigitalOutput });
            VcManager.GetConfigData(ctrl).Signals.Add(new VcConfigurationData.EioSignal { Name = "aoSpeed", Type = RobIOSignalType.AnalogOutput });
            sensor = new SmartComponent { Name = "Sensor" };
            sensor.IOSignals.Add(new IOSignal("diPart", IOSignalType.DigitalInput));
            station.GraphicComponents.Add(sensor);
            config.SimulatedObjects.Add(ctrl);
            config.SimulatedObjects.Add(sensor);
            // One trigger object serves as both start and stop; its text reads as simulation
            // start, and it times the whole run.
            var value = new StopwatchTrigger { TriggerType = StopwatchTriggerType.Value, Value = "1" };
            config.Stopwatches.Add(stopwatch = new SimulationStopwatch { Name = "Stopwatch_1", StartTrigger = value, StopTrigger = value });
            config.Stopwatches.Add(new SimulationStopwatch { Name = "Hidden", StartTrigger = value, StopTrigger = value, UIVisible = false });
            Host.Open(station);
            // Created after the station is open, so its items come from that station's
            // stopwatches.
            vm = new VmStopwatch();
            item = vm.Items.Single();
        }

        public void Dispose()
        {
            vm?.Dispose();
            Host.Open();
            AppConfiguration.FeatureLevel = FeatureLevel.None;
        }

        static void Steps(int n) { for (int i = 0; i < n; i++) Simulator.AdvanceStep(); }
        /// <summary>
        /// Simulator time is in ms; it is divided by 1000 to give the seconds used as event
        /// timestamps.
        /// </summary>
        static double Now => Simulator.CurrentTime / 1000;

        /// <summary>
        /// The average is total divided by count, or 0 when the count is 0; for example, count 2
        /// and total 0.08 give 0.04. All times are compared to six decimal places.
        /// </summary>
        void AssertTimes(int count, double total)
        {
            Assert.Equal(count, item.Count);
            Assert.Equal(total, item.TotalTime, 6);
            Assert.Equal(count == 0 ? 0 : total / count, item.AverageTime, 6);
        }

        [Fact]
        public void ValueTriggerTimesTheWholeRunAndRecordsIt()
        {
            Assert.Equal(SimulationResource.SimulationStart, item.StartTriggerText);
            Host.Click("SimulationPlay");
            Steps(5);
            Assert.Equal(0.1, item.TotalTime, 6);
            Host.Click("SimulationStop");
            AssertTimes(1, 0.1);
            var recorded = SimRecorder.GetRecording().Events.Last();
            Assert.Equal(stopwatch, recorded.Source);
            // The recorded data carries a count of 1 and the 0.1 s time.
            Assert.Equal("1;0.1;0.1", recorded.Data);

            // Each run starts from zero; with the panel closed nothing is timed.
            Host.Click("SimulationPlay");
            Steps(2);
            Host.Click("SimulationStop");
            // A second run of two steps replaces the earlier result with count 1 and 0.04 s
            // instead of adding to it.
            AssertTimes(1, 0.04);
            // With the view model disposed, the third run leaves the values from the second run
            // unchanged.
            vm.Dispose();
            Host.Click("SimulationPlay");
            Steps(3);
            Host.Click("SimulationStop");
            AssertTimes(1, 0.04);

            // A stopwatch started by a signal is stopped by the simulation's stop.
            vm = new VmStopwatch();
            item = vm.Items.Single();
            // The start trigger type is set as the enum value minus one, while the stop type at
            // the other test's stop edit uses the enum value as it is.
            item.StartTriggerType = (int)StopwatchTriggerType.Signal - 1;
            item.StartTriggerSource = sensor;
            item.StartTriggerName = "diPart";
            Assert.Equal(SimulationResource.SimulationStop, item.StopTriggerText);
            Host.Click("SimulationPlay");
            Steps(2);
            sensor.IOSignals["diPart"].Value = 1;
            Steps(3);
            Host.Click("SimulationStop");
            // The signal fires at 0.04 s and the stop comes at 0.10 s, giving 0.06 s.
            AssertTimes(1, 0.06);
        }

        [Fact]
        public void SignalTriggersStartOnAControllerSignalAndStopOnAComponentSignal()
        {
            item.StartTriggerType = (int)StopwatchTriggerType.Signal - 1;
            // Both the controller and the sensor, which are the simulated objects with signals,
            // are offered as sources.
            Assert.Equal(new ProjectObject[] { ctrl, sensor }, item.StartTriggerSources);
            item.StartTriggerSource = ctrl;
            // Only the digital doGrip is offered; the analog aoSpeed is not.
            Assert.Equal(new[] { "doGrip" }, item.StartTriggerNames);
            // Surrounding spaces are dropped, as the trigger text "Controller/doGrip = 1" shows.
            item.StartTriggerName = " doGrip ";
            item.StartTriggerValue = "1";
            item.StopTriggerType = (int)StopwatchTriggerType.Signal;
            item.StopTriggerSource = sensor;
            item.StopTriggerName = "diPart";
            // Each edit is an undo step named after the stopwatch, so Undo reverts only the last
            // one, the stop name.
            Assert.Equal("Edit Stopwatch_1", Project.UndoContext.GetUndoNames()[0]);
            Project.UndoContext.Undo();
            Assert.Null(item.StopTriggerName);
            item.StopTriggerName = "diPart";
            Assert.Equal(new[] { "Controller/doGrip = 1", "Sensor/diPart = 1" }, new[] { item.StartTriggerText, item.StopTriggerText });

            Host.Click("SimulationPlay");
            Steps(2);
            // doGrip goes to 1 at 0.04 s, and diPart goes to 1 at 0.10 s after three more steps,
            // so the time is 0.06 s.
            ControllerHelper.RaiseIOEvent(new IOEventArgs(ctrl, "doGrip", 1, Now));
            Steps(3);
            sensor.IOSignals["diPart"].Value = 1;
            AssertTimes(1, 0.06);
            sensor.IOSignals["diPart"].Value = 0;
            // Both signals return to 0, and neither change starts a new timing.
            ControllerHelper.RaiseIOEvent(new IOEventArgs(ctrl, "doGrip", 0, Now));
            Steps(1);
            Assert.Equal(0.06, item.TotalTime, 6);
            ControllerHelper.RaiseIOEvent(new IOEventArgs(ctrl, "doGrip", 1, Now));
            Steps(1);
            sensor.IOSignals["diPart"].Value = 1;
            // A second start at 0.12 s and stop at 0.14 s add 0.02 s, giving count 2 and a total
            // of 0.08.
            AssertTimes(2, 0.08);
            Host.Click("SimulationStop");
            // Stopping the simulation ends the subscription to the controller signal, and later
            // sensor changes are not timed.
            Assert.False(ctrl.GetControllerConnection().InfoStream.GetInfoStreamHelper().IsIOSignalSubscribed("doGrip"));
            sensor.IOSignals["diPart"].Value = 0;
            sensor.IOSignals["diPart"].Value = 1;
            AssertTimes(2, 0.08);
        }

        [Fact]
        public void TargetTriggersFollowTheRobotReachingNamedTargets()
        {
            item.StartTriggerType = (int)StopwatchTriggerType.Target - 1;
            // Only the robot is offered as a target source, and its names are the targets of task
            // T_ROB1.
            Assert.Equal(new ProjectObject[] { robot }, item.StartTriggerSources);
            item.StartTriggerSource = robot;
            Assert.Equal(new[] { "Target_10", "Target_20" }, item.StartTriggerNames);
            item.StartTriggerName = "Target_10";
            item.StopTriggerType = (int)StopwatchTriggerType.Target;
            item.StopTriggerSource = robot;
            item.StopTriggerName = "Target_20";
            Assert.Equal("Controller/T_ROB1/Target_10", item.StartTriggerText);

            Host.Click("SimulationPlay");
            Steps(1);
            // The start event arrives at 0.02 s; its text has extra content after Target_10 and
            // still matches.
            ControllerHelper.RaiseMotionEvent(new MotionEventArgs(ctrl, "ROB_1", 9875, "0|T_ROB1|Target_10, 0", Now));
            Steps(4);
            // At 0.10 s, neither an event with the other code nor one with the unqualified target
            // name stops the watch, so the count stays 0 while the running total is 0.08.
            ControllerHelper.RaiseMotionEvent(new MotionEventArgs(ctrl, "ROB_1", 9874, "0|T_ROB1|Target_20", Now));
            ControllerHelper.RaiseMotionEvent(new MotionEventArgs(ctrl, "ROB_1", 9875, "Target_20", Now));
            AssertTimes(0, 0.08);
            // The task-qualified Target_20, with the same code as the start event, stops the
            // watch.
            ControllerHelper.RaiseMotionEvent(new MotionEventArgs(ctrl, "ROB_1", 9875, "0|T_ROB1|Target_20", Now));
            AssertTimes(1, 0.08);
            Host.Click("SimulationStop");
            AssertTimes(1, 0.08);
        }
    }
}
