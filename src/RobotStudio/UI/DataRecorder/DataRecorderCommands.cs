/*
 * Handles four data recorder commands, which Register sets up on one shared handler instance while
 * also subscribing to simulator state changes. OnUpdateUi enables and checks the commands using
 * the current sink without creating one. OnExecuteCommand asks for the sink with creation forced;
 * if none can be had, _initFailed is set, which then disables every command and gives OnTrack a
 * reason to show. The state listener keeps an open setup window's running status in step with the
 * simulation.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABBInternal.GUISupport;
using System;
using System.Linq;
using System.Windows.Forms;

namespace RobotStudio.UI.DataRecorder
{
	internal class DataRecorderCommands : CommandHandlerBase
	{
		/// <summary>
		/// Set when forced sink creation fails; it is read by OnTrack and OnUpdateUi.
		/// </summary>
		private bool _initFailed;

		internal static void Register()
		{
			DataRecorderCommands cmds = new DataRecorderCommands();
			cmds.Register("DataRecorderEnabled");
			cmds.Register("DataRecorderConfiguration");
			cmds.Register("DataRecorderSessions");
			cmds.Register("DataRecorderSignalAnalyzer");

			Simulator.StateChanged += Simulator_StateChanged;
		}

		#region CommandHandlerBase Members
		public override void OnTrack(string id, TrackCommandBarControlEventArgs args)
		{
			if (_initFailed)
				args.DisabledReason = Resources.DataRecorderNotInitialized;
		}

		public override void OnUpdateUi(string id, UpdateCommandUIEventArgs e)
		{
			if (Simulator.DataRecorder == null || _initFailed)
			{
				e.Enabled = false;
				return;
			}

			DataRecorderDBSink sink = StationSinkManager.GetCurrentSink(false);

			switch (id)
			{
				case "DataRecorderEnabled":
					// Recording can be switched on or off only while a station is open and the
					// simulation is not running.
					e.Enabled = Station.ActiveStation != null && Simulator.State != SimulationState.Running;
					e.Checked = Simulator.ActiveConfiguration != null && sink != null && sink.Enabled;
					break;
				case "DataRecorderConfiguration":
					e.Enabled = Station.ActiveStation != null;
					break;
				case "DataRecorderSessions":
					// The sessions window is offered only when at least one recorded session
					// exists.
					e.Enabled = sink != null && sink.NumberSessions > 0;
					break;
				case "DataRecorderSignalAnalyzer":
					e.Enabled = Station.ActiveStation != null;
					break;
			}
		}

		public override void OnExecuteCommand(ExecuteCommandEventArgs e)
		{
			DataRecorderDBSink sink = StationSinkManager.GetCurrentSink(true);
			if (sink == null)
			{
				_initFailed = true;
				return;
			}
			switch (e.Id)
			{
				case "DataRecorderEnabled":
					sink.Enabled = !sink.Enabled;
					return;

				case "DataRecorderConfiguration":
					{
						// The setup window is found by its Tag, which holds the sink reference, so
						// each sink gets only one window.
						SignalSetupWindow sw = UIEnvironment.Windows.FindWindows<SignalSetupWindow>().Where(w => w.Tag == sink).FirstOrDefault();
						if (sw == null)
						{
							sw = new SignalSetupWindow(sink.DataRecorder, false);
							sw.Tag = sink;
							// Both Running and Resumed count as an active simulation.
							sw.UpdateStatus(Simulator.State == SimulationState.Running || Simulator.State == SimulationState.Resumed);
							// add as a document window for now
							UIEnvironment.Windows.Add(sw);
						}
						sw.Visible = true;
						DocumentWindow.ActiveDocumentWindow = sw;
					}
					break;

				case "DataRecorderSessions":
					{
						// Recordings windows are matched by the sink's Id, and a new one is docked
						// on the right.
						SignalRecordingsWindow srw = UIEnvironment.Windows.OfType<SignalRecordingsWindow>().FirstOrDefault(w => w.DBSink.Equals(sink.Id));
						if (srw == null)
						{
							srw = new SignalRecordingsWindow(sink);
							UIEnvironment.Windows.AddDocked(srw, DockStyle.Right);
						}
						srw.Visible = true;
						srw.ActiveTab = true;
					}
					break;

				case "DataRecorderSignalAnalyzer":
					DataRecording.LaunchSignalAnalyzer(sink, null);
					break;
			}
		}
		#endregion CommandHandlerBase Members

		#region Event Listeners
		private static void Simulator_StateChanged(object sender, EventArgs e)
		{
			// Creation is off here, so a state change alone never creates a sink.
			DataRecorderDBSink sink = StationSinkManager.GetCurrentSink(false);
			if (sink != null)
			{
				SignalSetupWindow sw = UIEnvironment.Windows.FindWindows<SignalSetupWindow>().Where(w => w.Tag == sink).FirstOrDefault();
				if (sw != null)
				{
					sw.UpdateStatus(Simulator.State == SimulationState.Running || Simulator.State == SimulationState.Resumed);
				}
			}
		}
		#endregion Event Listeners
	}
}
