/*
 * Tests of signal recording that work only through the host's command buttons and the windows
 * those buttons open. A run with a checked controller signal becomes a session in the database
 * sink, and the sessions and analyzer windows list that session and update after each later run.
 * Saving puts the sink's store into a hidden station document stamped with the sink's version.
 * Opening a station that carries this document loads the sessions back, while a wrong stamp or
 * unreadable data leaves no sessions. Each test opens its own station through Host, and log checks
 * only look at messages added after a count taken beforehand.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using RobotStudio.UI.DataRecorder;
using Xunit;

namespace Simulation.Tests
{
    public class DataRecorderTests
    {
        /// <summary>
        /// Name under which the sink's store is kept among the station's documents; tests find the
        /// saved copy by this name and hand in copies under the same name so that opening loads
        /// them.
        /// </summary>
        const string DocName = "StationDbSink.sdf";

        // A station whose smart component and controller each offer one IO signal; documents are copied in.
        static Station NewStation(params ProjectDocument[] docs)
        {
            var station = new Station { Name = "Recorded" };
            var config = new SimulationConfiguration { Name = "Configuration" };
            station.SimulationConfigurations.Add(config);
            var sc = new SmartComponent { Name = "Logic" };
            sc.IOSignals.Add(new IOSignal("Start", IOSignalType.DigitalOutput));
            station.GraphicComponents.Add(sc);
            config.SimulatedObjects.Add(sc);
            var ctrl = new RsIrc5Controller { Name = "Ctrl", SystemId = "Sys1" };
            ctrl.IOSignals.Add(new IOSignal("Speed", IOSignalType.AnalogOutput) { Value = 0.0 });
            station.Irc5Controllers.Add(ctrl);
            // Each given document becomes a new ProjectDocument built from its name and data, with
            // comment, visibility and flags carried over, so a document read from one station can
            // be given to another.
            foreach (var d in docs)
                station.Documents.Add(new ProjectDocument(d.Name, d.GetData()) { Comment = d.Comment, UIVisible = d.UIVisible, Flags = d.Flags });
            return station;
        }

        /// <summary>
        /// Read afresh on each use from the simulator's data recorder, so it follows whichever
        /// station is open; it is null when no database sink is present, as after opening a store
        /// stamped with another version, and SingleOrDefault throws if there are two.
        /// </summary>
        static DataRecorderDBSink Sink => Simulator.DataRecorder.Sinks.OfType<DataRecorderDBSink>().SingleOrDefault();

        // Shows a window's control in a form, as the host's dock does.
        static T Shown<T>(T window) where T : Window
        {
            var form = new Form();
            window.Control.Dock = DockStyle.Fill;
            form.Controls.Add(window.Control);
            form.Show();
            // DoEvents processes the new form's pending messages, so the docked control is shown
            // before the test reads or changes its items.
            Application.DoEvents();
            return window;
        }

        // Turns recording on, checks the controller's signal in the setup window and records one run.
        static Station RecordRun()
        {
            var station = Host.Open(NewStation());
            Host.Click("DataRecorderEnabled");
            Host.Click("DataRecorderConfiguration");
            // Single fails if the configuration click opened no setup window or more than one; the
            // window's control is the list of station signals.
            var setup = Shown(UIEnvironment.Windows.OfType<SignalSetupWindow>().Single());
            var list = (ListView)setup.Control;
            // Checking the controller's analog Speed signal selects it for recording; its value
            // starts at 0.0.
            list.Items.Cast<ListViewItem>().Single(i => i.Text == "Speed").Checked = true;
            Host.Click("SimulationPlay");
            // While a run is going, both the signal list and the recording toggle are locked.
            Assert.False(list.Enabled);
            Assert.False(Host.Button("DataRecorderEnabled").Enabled);
            // This first step records Speed at 0.0; Step then pauses the run, and the list stays
            // locked while paused.
            Simulator.AdvanceStep();
            Host.Click("SimulationStep");
            Assert.False(list.Enabled);
            Host.Click("SimulationPlay");
            // Raising Speed to 2.5 before the next step makes the session's two samples 0.0 and
            // 2.5, which the tests compare against.
            station.Irc5Controllers[0].IOSignals["Speed"].Value = 2.5;
            Simulator.AdvanceStep();
            Host.Click("SimulationStop");
            // Stop unlocks the list again.
            Assert.True(list.Enabled);
            return station;
        }

        [Fact]
        public void ARecordedRunIsASessionListedAndAnalyzed()
        {
            Host.Open(NewStation());
            // Before any recording there is no session to list, and recording starts off.
            Assert.False(Host.Button("DataRecorderSessions").Enabled);
            Assert.False(Host.Button("DataRecorderEnabled").Checked);

            RecordRun();
            Assert.True(Host.Button("DataRecorderEnabled").Checked);
            Host.Click("DataRecorderConfiguration");
            // A second configuration click reuses the open setup window rather than adding one.
            Assert.Single(UIEnvironment.Windows.OfType<SignalSetupWindow>());
            var session = Assert.Single(Sink.Sessions);
            Assert.Equal(new object[] { 0.0, 2.5 }, session.Samples.Select(s => s.Value));
            // The sample's signal id is built from the controller's system id, an IO part and the
            // signal name.
            Assert.Equal("Controllers/Sys1/IO/Speed", session.Samples[0].SignalId);

            Assert.True(Host.Button("DataRecorderSessions").Enabled);
            Host.Click("DataRecorderSessions");
            var rec = Shown(UIEnvironment.Windows.OfType<SignalRecordingsWindow>().Single());
            Assert.Equal(session.Name, ((ListView)rec.Control).Items.Cast<ListViewItem>().Single().Text);
            Host.Click("DataRecorderSignalAnalyzer");
            var an = Shown(UIEnvironment.Windows.OfType<SignalAnalyzerWindow>().Single());
            // The analyzer's fourth column holds each sample's value as text, so 0.0 shows as "0".
            Assert.Equal(new[] { "0", "2.5" }, ((ListView)an.Control).Items.Cast<ListViewItem>().Select(i => i.SubItems[3].Text));

            // A further run shows in the open windows once it stops.
            Host.Click("SimulationPlay");
            Simulator.AdvanceStep();
            Host.Click("SimulationStop");
            // The second run, with Speed still 2.5, adds one session to the sessions list and one
            // 2.5 sample to the analyzer without reopening either window.
            Assert.Equal(2, ((ListView)rec.Control).Items.Count);
            Assert.Equal(new[] { "0", "2.5", "2.5" }, ((ListView)an.Control).Items.Cast<ListViewItem>().Select(i => i.SubItems[3].Text));

            // Opening another station closes all three recorder windows.
            Host.Open();
            Assert.Empty(UIEnvironment.Windows.OfType<SignalSetupWindow>());
            Assert.Empty(UIEnvironment.Windows.OfType<SignalRecordingsWindow>());
            Assert.Empty(UIEnvironment.Windows.OfType<SignalAnalyzerWindow>());
        }

        [Fact]
        public void SavingStoresTheRecordingThatOpeningBringsBack()
        {
            var station = RecordRun();
            // A save that cannot read the store is logged, and the next save still writes it.
            int logged = Logger.Messages.Count;
            // An exclusive lock on the sink's file, held only during this save, makes the save
            // fail to read the store; only log messages added after the count taken above are
            // searched.
            using (File.Open(Sink.FileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                station.RaiseSaving();
            Assert.Contains(Logger.Messages.Skip(logged), m => m.Text.StartsWith("IOException"));
            station.RaiseSaving();
            // The retried save has stored the recording as a hidden document whose comment is the
            // sink's version.
            var doc = station.Documents.Single(d => d.Name == DocName);
            Assert.False(doc.UIVisible);
            Assert.Equal(DataRecorderDBSink.Version, doc.Comment);

            // A fresh station carrying a copy of that document loads the recorded session and
            // signal on opening.
            Host.Open(NewStation(doc));
            Assert.True(Host.Button("DataRecorderSessions").Enabled);
            Assert.Equal(new object[] { 0.0, 2.5 }, Sink.Sessions.Single().Samples.Select(s => s.Value));
            Assert.Equal("Speed", Sink.Signals.Single().DisplayName);

            // A new system id is renamed inside the recorded data.
            var ctrl = Station.ActiveStation.Irc5Controllers[0];
            ctrl.SystemId = "Sys2";
            // The event carries the old id Sys1, and the sink rewrites it to Sys2 in the stored
            // signal ids.
            ControllerHelper.RaiseSystemIdChanged(ctrl, "Sys1");
            Assert.Equal("Controllers/Sys2/IO/Speed", Sink.Sessions.Single().Samples[1].SignalId);

            // A copy stamped with another version is not loaded.
            Host.Open(NewStation(new ProjectDocument(DocName, doc.GetData()) { Comment = "0.9", UIVisible = false }));
            // When the stamp does not match, no sink is found and the sessions command stays
            // disabled.
            Assert.False(Host.Button("DataRecorderSessions").Enabled);
            Assert.Null(Sink);
        }

        [Fact]
        public void AnUnreadableStoredCopyIsLoggedAndReplacedByAnEmptyStore()
        {
            // Plain text stored under the right name and version stamp cannot be opened as a
            // store.
            var bad = new ProjectDocument(DocName, Encoding.UTF8.GetBytes("not a store")) { Comment = DataRecorderDBSink.Version, UIVisible = false };
            int logged = Logger.Messages.Count;
            var station = Host.Open(NewStation(bad));
            // The failed open is logged, yet a sink with zero sessions is present, so recording
            // can still be switched on.
            Assert.Contains(Logger.Messages.Skip(logged), m => m.Text.StartsWith("SqlCeException"));
            Assert.Equal(0, Sink.NumberSessions);
            Assert.False(Host.Button("DataRecorderSessions").Enabled);
            Assert.True(Host.Button("DataRecorderEnabled").Enabled);

            // The save writes the empty store over the unreadable copy, which then opens without error.
            station.RaiseSaving();
            logged = Logger.Messages.Count;
            // The station's only document is now the rewritten store; opening a copy of it logs no
            // new store error.
            Host.Open(NewStation(station.Documents.Single()));
            Assert.Equal(0, Sink.NumberSessions);
            Assert.DoesNotContain(Logger.Messages.Skip(logged), m => m.Text.StartsWith("SqlCeException"));
        }
    }
}
