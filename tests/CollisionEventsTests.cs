/*
 * Exercises collision reporting through the host: each test builds a station with two boxes in one
 * collision set, changes collision options, drives the simulator and inspects what gets logged.
 * The options are process-wide, so every test restores the defaults in a finally block whether it
 * passes or fails. Run isolates the messages of one action by counting the log before the action
 * and skipping that many entries afterwards. The log-file test reads a private static writer field
 * by reflection to see when the file is closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.UI.Simulation;
using Xunit;

namespace Simulation.Tests
{
    public class CollisionEventsTests
    {
        // The options section the module reads: the last part of the host namespace.
        static readonly string Section = typeof(Options).Namespace.Split('.').Last();

        /// <summary>
        /// Keys are stored under "Collision." in the module's section, so Set("Mode", 1) writes the
        /// key "Collision.Mode".
        /// </summary>
        static void Set(string key, object value) => Options.SetValue(Section, "Collision." + key, value);

        static void RestoreOptions()
        {
            // Each default is looked up under the full dotted key, for example Section +
            // ".Collision.Mode". Any option a test changes must be in this list, or later tests
            // inherit the changed value.
            foreach (var key in new[] { "Mode", "StopSimulation", "LogToOutput", "LogToFile", "LogFile", "FastCheck" })
                Set(key, Options.Defaults[Section + ".Collision." + key]);
        }

        // Two 1 m boxes, B at x = bx, checked against each other in "Set1"; a smart component to simulate.
        static (SimulationConfiguration, Part) Open(double bx)
        {
            var station = new Station { Name = "Station" };
            var config = new SimulationConfiguration { Name = "Configuration" };
            station.SimulationConfigurations.Add(config);
            var sc = new SmartComponent { Name = "Logic" };
            var a = new Part { Name = "PartA", Size = new Vector3(1, 1, 1) };
            // The tests pass bx = 0.5 where they expect the boxes to collide and bx = 3 where they
            // expect no collision.
            var b = new Part { Name = "PartB", Size = new Vector3(1, 1, 1), Position = new Vector3(bx, 0, 0) };
            station.GraphicComponents.Add(sc);
            station.GraphicComponents.Add(a);
            station.GraphicComponents.Add(b);
            config.SimulatedObjects.Add(sc);
            var set = new CollisionSet { Name = "Set1" };
            set.ObjectsA.Add(a);
            set.ObjectsB.Add(b);
            station.CollisionSets.Add(set);
            // The configuration is returned so a test can switch its time mode, and B is returned
            // so a test can move it.
            Host.Open(station);
            return (config, b);
        }

        static LogMessage[] Run(Action act)
        {
            // The slice after n holds only messages added by act. This relies on the log only
            // being appended to while act runs.
            int n = Logger.Messages.Count;
            act();
            return Logger.Messages.Skip(n).ToArray();
        }

        [Fact]
        public void CollisionDuringRunPausesOrStopsAndLogs()
        {
            try
            {
                var (config, b) = Open(0.5);
                // With the default time mode, the step that finds the collision is expected to
                // leave the state Resumed, and to log exactly one warning naming the set and both
                // parts.
                Set("StopSimulation", true);
                Host.Click("SimulationPlay");
                var log = Run(Simulator.AdvanceStep);
                Assert.Equal(SimulationState.Resumed, Simulator.State);
                var warning = log.Single(m => m.Severity == LogMessageSeverity.Warning);
                Assert.Contains("Set1", warning.Text);
                Assert.Contains("PartA", warning.Text);
                Assert.Contains("PartB", warning.Text);
                Host.Click("SimulationStop");

                // In free-run mode the same option is expected to stop the simulation instead.
                config.VirtualTimeMode = VirtualTimeMode.FreeRun;
                Host.Click("SimulationPlay");
                Simulator.AdvanceStep();
                Assert.Equal(SimulationState.Stopped, Simulator.State);

                // Without stopping, the run goes on; the end of the collision is an information line.
                Set("StopSimulation", false);
                Host.Click("SimulationPlay");
                Simulator.AdvanceStep();
                Assert.Equal(SimulationState.Running, Simulator.State);
                // Moving B to x = 3 separates the boxes, so the next step should log a single
                // information line.
                b.Position = new Vector3(3, 0, 0);
                log = Run(Simulator.AdvanceStep);
                Assert.Equal(LogMessageSeverity.Information, log.Single().Severity);
                Assert.StartsWith(SimulationResource.COLLISION_COLLISION_ENDED, log.Single().Text);
                Host.Click("SimulationStop");
            }
            finally { RestoreOptions(); }
        }

        [Fact]
        public void LogFileGetsTheLinesAndIsClosedAfterTwoSeconds()
        {
            // A GUID in the name keeps repeated or parallel runs from sharing one log file.
            string file = Path.Combine(Path.GetTempPath(), "collision-test-" + Guid.NewGuid().ToString("N") + ".log");
            // A non-null value means the log file is still open, and null means it has been
            // closed.
            var writer = typeof(CollisionEvents).GetField("swLog", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            try
            {
                Open(0.5);
                // With output logging off, the collision is written only to the file, so the
                // Logger slice for the step must be empty.
                Set("LogToOutput", false);
                Set("LogToFile", true);
                Set("LogFile", file);
                Host.Click("SimulationPlay");
                Assert.Empty(Run(Simulator.AdvanceStep));
                // Timing starts just before the simulation stops. The writer must still be open
                // right after the stop, then close within 8 s. The range check expects that to
                // take about two seconds, not to happen at the stop.
                var written = System.Diagnostics.Stopwatch.StartNew();
                Host.Click("SimulationStop");
                Assert.NotNull(writer.GetValue(null));
                while (writer.GetValue(null) != null && written.ElapsedMilliseconds < 8000) Thread.Sleep(50);
                Assert.Null(writer.GetValue(null));
                Assert.InRange(written.ElapsedMilliseconds, 1900, 8000);

                // The file should hold exactly one line: a timestamp, then ": " and the collision
                // text. The part before that separator must parse as a DateTime.
                var line = File.ReadAllLines(file).Single();
                int colon = line.IndexOf(": " + SimulationResource.COLLISION_COLLISION);
                Assert.True(DateTime.TryParse(line.Substring(0, colon), out _), line);
                Assert.Contains("Set1", line);
            }
            finally { RestoreOptions(); File.Delete(file); }
        }

        [Fact]
        public void OptionChangeIsPickedUp()
        {
            try
            {
                // With B at x = 3 the boxes start apart, and automatic checking is expected to be
                // off under the default mode.
                var (config, b) = Open(3);
                Assert.False(CollisionDetector.AutoCheck);
                // "Always" checks outside a run too: moving a part onto another is reported at once.
                Set("Mode", 1);
                // Once mode 1 is set, AutoCheck is read again right away, and moving B onto A
                // outside a run logs one warning.
                Assert.True(CollisionDetector.AutoCheck);
                var log = Run(() => b.Position = new Vector3(0.5, 0, 0));
                Assert.Equal(LogMessageSeverity.Warning, log.Single().Severity);

                // With output logging off, the separation reported by the next move produces no
                // Logger message.
                Set("LogToOutput", false);
                Assert.Empty(Run(() => b.Position = new Vector3(3, 0, 0)));

                // Setting the mode back to 0 is expected to turn automatic checking off at once.
                Set("Mode", 0);
                Assert.False(CollisionDetector.AutoCheck);
            }
            finally { RestoreOptions(); }
        }
    }
}
