using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Selection;
using ABB.Robotics.RobotStudio.Stations;
using System.Linq;
using System.Windows.Forms;

namespace RobotStudio.UI.Simulation
{
	// Class to set up the commands in the command bar and register the corresponding executions 
	public class SimulationSetupCmds
	{
		// Set up call backs for the commands in the command bar and link the tasks to be executed 
		// when the command is clicked.
		internal static void Register()
		{
			// Both buttons share one pair of handlers, which branch on e.Id, so each ID string
			// here must match a case label below.
			CommandBarButton cmd = CommandBarButton.FromID("SimulationSetup");
			cmd.UpdateCommandUI += new UpdateCommandUIEventHandler(cmd_UpdateCommandUI);
			cmd.ExecuteCommand += new ExecuteCommandEventHandler(cmd_ExecuteCommand);
			cmd = CommandBarButton.FromID("SimulationEntryPoint");
			cmd.UpdateCommandUI += new UpdateCommandUIEventHandler(cmd_UpdateCommandUI);
			cmd.ExecuteCommand += new ExecuteCommandEventHandler(cmd_ExecuteCommand);
		}

		// Check if simulation setup and entry point should be enabled.
		private static void cmd_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			// An ID with no matching case leaves Enabled and Checked as the event args supplied
			// them.
			switch (e.Id)
			{
				case "SimulationSetup":
					// If there is an active station SimulationSetup should be enabled
					e.Enabled = ABB.Robotics.RobotStudio.Project.ActiveProject is Station;
					break;
				case "SimulationEntryPoint":
					// If there is a selected object and it's a path procedure in a task in a virtual controller that
					// could possibly be a entry point and the EntryPoint button should be enabled
					var selectedProc = SelectedObjects.SingleSelectedObject as RsPathProcedure;
					// Only a procedure whose parent is a task on an IRC5 controller qualifies, so
					// routines elsewhere keep the button's default state.
					var task = selectedProc != null ? selectedProc.Parent as RsTask : null;
					if (task != null && task.Parent is RsIrc5Controller)
					{
						// Enabled and Checked are always opposite: once the procedure is the entry
						// point the button shows checked and can't be clicked again.
						e.Enabled = task.EntryPoint != selectedProc.Name;
						e.Checked = task.EntryPoint == selectedProc.Name;
					}
					break;
			}
		}

		// Mono cannot compile a method that names the WPF-backed SimulationSetup, so it is created here.
		private static System.Windows.Forms.Control CreateSimulationSetup() => new SimulationSetup();

		// Execute the task of the executed command
		private static void cmd_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
		{
			switch (e.Id)
			{
				case "SimulationSetup":
					// Bring up the simulation setup window as a tabbed document or activate an already open instance
					Window window = UIEnvironment.Windows.FirstOrDefault((Window w) => w.Control is SimulationSetup);
					if (window != null)
					{
						window.ActiveTab = true;
					}
					else
					{
						System.Windows.Forms.Control setuptab = CreateSimulationSetup();
						// The document tab takes the button's caption as its title.
						UIEnvironment.Windows.Add(new DocumentWindow("SimulationSetup", setuptab, CommandBarButton.FromID(e.Id).Caption));
					}
					break;
				case "SimulationEntryPoint":
					// Set the selcted proc to entry point
					var selectedProc = SelectedObjects.SingleSelectedObject as RsPathProcedure;
					// The selection is checked again at execute time, since it may have changed
					// after the UI was last updated.
					var task = selectedProc != null ? selectedProc.Parent as RsTask : null;
					if (task != null && task.Parent is RsIrc5Controller)
					{
						task.EntryPoint = selectedProc.Name;
					}
					break;
				default:
					break;
			}
		}
	}
}
