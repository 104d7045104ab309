/*
 * Registers the simulation commands and UI at startup. InitializeFree registers the basic
 * simulator, reset, control and TCP trace pieces. InitializeFull registers setup, collision,
 * conveyor and data recorder tools, adds a status bar pane for simulation time, fills the watch
 * window and subscribes to project changes. The pane is kept in static fields that a
 * Simulator.Tick handler updates. When the active project changes, the signal windows are closed
 * and one control in the Configure ribbon group is swapped.
 */
namespace RobotStudio.UI.Simulation
{
	using System;
	using ABB.Robotics.RobotStudio;
	using ABB.Robotics.RobotStudio.Environment;
    using ABB.Robotics.RobotStudio.Stations;
    using static ABB.Robotics.RobotStudio.Quantity;
    using RobotStudio.UI.DataRecorder;
    using System.Windows.Forms;
    using System.Linq;

    public static class InitSimulationCommands
	{
        public static void InitializeFree()
        {
            SimulatorCallback.Register();
            SimulationReset.Register();
            SimulationControl.Register();
            TcpTrace.Initialize();
        }

        public static void InitializeFull()
        {
            SimulationSetupCmds.Register();
            CollisionEvents.Initialize();
            ClearConveyor.Register();
            DataRecorderCommands.Register();
            StationSinkManager.Initialize();
            CreateConveyorConnectionTool.Register();
            ModifyConveyorConnectionTool.Register();
            ConveyorSimulationPropertiesTool.Register();
            ConveyorObjectSourceTools.Register();
            // Each call inserts another status pane and another Tick handler.
            InitSimTimeStatusBar();

            var watchWindow = UIEnvironment.Windows["SimulationWatch"];
            watchWindow.Control = new SimulationWatchControl();

            Project.ActiveProjectChanged += Project_ActiveProjectChanged;
        }

        /// <summary>
        /// Shared between InitSimTimeStatusBar and the Tick handler it installs.
        /// </summary>
        static StatusBarPane _simTimePane;
        static CommandBarHeader _simTimePaneTextCtl;

        static void InitSimTimeStatusBar()
        {
            _simTimePane = new StatusBarPane();
            // The pane is hidden on every tab except Simulation.
            _simTimePane.DefaultTabVisibility = false;
            _simTimePane.SetTabVisibility("Simulation", true);

            _simTimePaneTextCtl = new CommandBarHeader(string.Format(SimulationResource.SimulationTimePane, (0d).ToString("0.0")));
            _simTimePaneTextCtl.HelpText = SimulationResource.SimulationTimePaneHelpText;

            var clockImageCtl = new ToolBarControl();
            clockImageCtl.CommandBar.Controls.Add(_simTimePaneTextCtl);
            clockImageCtl.Width = clockImageCtl.PreferredWidth;
            _simTimePane.Control = clockImageCtl;
            _simTimePane.Width = clockImageCtl.Width + 30;
            // Inserted at index 0, so it comes before the existing panes.
            UIEnvironment.StatusBar.Panes.Insert(0, _simTimePane);

            // Captured by the lambda, so it keeps its value from one tick to the next.
            string lastPrintedVal = string.Empty;

            // Update the pane text on each simulation tick when the displayed time changes
            Simulator.Tick += (object s, EventArgs e) => 
            {
                // CurrentTime is scaled by 1e-3 into SI seconds before conversion; for example,
                // 2500 becomes 2.5 s, which is then shown in the active display unit.
                var curTimeText = ABB.Robotics.RobotStudio.Quantity.Time.ActiveMeasuringUnit.ConvertFromSIToDisplayString(Simulator.CurrentTime * 1e-3);

                // The caption is rewritten only when the displayed text changes, not on every
                // tick.
                if (curTimeText != lastPrintedVal)
                {
                    lastPrintedVal = curTimeText;
                    _simTimePaneTextCtl.Caption = string.Format(SimulationResource.SimulationTimePane, curTimeText);
                }
            };
        }

        private static void Project_ActiveProjectChanged(object sender, EventArgs e)
        {
            // ToList takes a snapshot, because closing a window changes UIEnvironment.Windows
            // during the loop.
            foreach (var signalAnalyzerWnd in UIEnvironment.Windows.OfType<SignalAnalyzerWindow>().ToList())
                signalAnalyzerWnd.Close();

            foreach (var signalRecordingsWnd in UIEnvironment.Windows.OfType<SignalRecordingsWindow>().ToList())
                signalRecordingsWnd.Close();

            foreach (var signalSetupWnd in UIEnvironment.Windows.OfType<SignalSetupWindow>().ToList())
                signalSetupWnd.Close();

            // Check the active station to determine if the Station editor ribbon menu should be shown
            // or if Station Logic Editor is shown
            var station = Station.ActiveStation;
            if (station == null)
                return;

            bool anyGraphEntries = false;
            // A single configuration with one or more event table entries is enough to pick the
            // logic menu.
            foreach (SimulationConfiguration cfg in station.SimulationConfigurations)
            {
                if (cfg.EventTable.EventTableEntries.Count > 0)
                anyGraphEntries = true;
            }

            var cmdGroup = UIEnvironment.RibbonTabs["Simulation"].Groups["Configure"];

            CommandBarControl cmdControl;

            if (anyGraphEntries)
            {
                cmdControl = CommandBarPopup.FromID("MenuSimulationLogic");
            }
            else
            {
                cmdControl = CommandBarButton.FromID("StationEditor");
            }

            // Slot 1 of the Configure group is replaced in place, keeping its position, and the
            // new control is shown large.
            cmdGroup.Controls.Remove(cmdGroup.Controls[1]);
            cmdGroup.Controls.Insert(1, cmdControl);
            cmdGroup.SetControlLayout(cmdControl, RibbonControlLayout.Large);
        }
    }
}
