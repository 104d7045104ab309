/*
 * Code-behind for the stopwatch panel. Its buttons add and remove SimulationStopwatch entries in
 * the active simulation configuration, each inside its own undo step, and its value boxes accept
 * only the characters 0 and 1.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static ABB.Robotics.RobotStudio.Project;
using ABB.Robotics.RobotStudio.Stations;
using ABBInternal.StationLogic;

namespace RobotStudio.UI.Simulation.Stopwatch
{
    /// <summary>
    /// Interaction logic for StopwatchControl.xaml
    /// </summary>
    [DesignTimeVisible(false)]
    public
    partial class StopwatchControl : UserControl
    {
        public StopwatchControl()
        {
            InitializeComponent();
        }

        private void add_Click(object sender, RoutedEventArgs e)
        {
            var config = Simulator.ActiveConfiguration;
            if (config == null)
                return;
            // Both triggers start as Value type with value "1". StopwatchLogic starts Value-type
            // items at time 0 and stops them when the simulation stops, so by default a new
            // stopwatch spans the whole run.
            var item = new SimulationStopwatch()
            {
                StartTrigger = new StopwatchTrigger()
                {
                    TriggerType = StopwatchTriggerType.Value,
                    Value = "1"
                },
                StopTrigger = new StopwatchTrigger()
                {
                    TriggerType = StopwatchTriggerType.Value,
                    Value = "1"
                },
            };
            // The name is made unique within the configuration, starting from the base name
            // Stopwatch.
            item.Name = NamingManager.GetUniqueNameFromBaseName("Stopwatch", typeof(SimulationStopwatch), config);
            // The add happens between BeginUndoStep and EndUndoStep, so it can be undone as a
            // single step.
            UndoContext.BeginUndoStep("Add Stopwatch");
            config.Stopwatches.Add(item);
            UndoContext.EndUndoStep();
        }

        private void delete_Click(object sender, RoutedEventArgs e)
        {
            var config = Simulator.ActiveConfiguration;
            if (config == null)
                return;
            // Each delete button's DataContext is the row's VmStopwatchItem, and the
            // SimulationStopwatch it wraps is what gets removed.
            var item = ((Button)sender).DataContext as VmStopwatchItem;
            UndoContext.BeginUndoStep("Delete Stopwatch");
            config.Stopwatches.Remove(item.SimulationStopwatch);
            UndoContext.EndUndoStep();
        }

        private void startValueBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the input handled rejects any typed text other than a single 0 or 1.
            if (e.Text != "0" && e.Text != "1")
                e.Handled = true;
        }

        private void stopValueBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Text != "0" && e.Text != "1")
                e.Handled = true;
        }
    }
}
