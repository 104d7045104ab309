// Test helpers: load the module into the host stand-in as the example does, and build small stations.
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.UI.Simulation;

namespace Simulation.Tests
{
    /// <summary>
    /// Static helpers shared by the test classes; the started flag and the active project they set
    /// persist for the rest of the app domain.
    /// </summary>
    static class Host
    {
        /// <summary>
        /// Statics belong to an app domain, so a new domain registers the commands again.
        /// </summary>
        static bool started;

        public static void Start()
        {
            // Commands are registered once per domain; later calls return at once.
            if (started) return;
            started = true;
            // The free command set is registered before the full one.
            InitSimulationCommands.InitializeFree();
            InitSimulationCommands.InitializeFull();
        }

        // Opens a station with one configuration that simulates one smart component.
        public static Station Open(Station station = null)
        {
            Start();
            // A running or paused (Resumed) run is stopped, and the wait lets the stop finish
            // before the project is swapped, so no test inherits a live simulation.
            if (Simulator.State == SimulationState.Running || Simulator.State == SimulationState.Resumed)
                Simulator.StopAsync().Wait();
            if (station == null)
            {
                station = new Station { Name = "Station" };
                var config = new SimulationConfiguration { Name = "Configuration" };
                station.SimulationConfigurations.Add(config);
                var sc = new SmartComponent { Name = "Logic" };
                station.GraphicComponents.Add(sc);
                config.SimulatedObjects.Add(sc);
            }
            // Making the station active and then refreshing the UI lets the buttons reflect the
            // new station.
            Project.ActiveProject = station;
            UIEnvironment.UpdateUI();
            return station;
        }

        public static CommandBarButton Button(string id)
        {
            var b = CommandBarButton.FromID(id);
            // Refreshing first makes Enabled, Checked and ToolTip current before a test reads
            // them; Click executes the refreshed button.
            b.UpdateUI();
            return b;
        }

        public static void Click(string id) => Button(id).Execute();
    }
}
