// Opens the signal analyzer window on a data recorder sink's recordings.
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using System;
using System.Linq;

namespace RobotStudio.UI.DataRecorder
{
	/// <summary>
	/// Opens the signal analyzer on recorded data.
	/// </summary>
	public static class DataRecording
	{
		/// <summary>
		/// Shows the values of one session of the sink, or of all its sessions when session is
		/// null. A window already open on the same sink and session is refreshed and activated.
		/// </summary>
		public static void LaunchSignalAnalyzer(DataRecorderDBSink sink, DataRecorderSession session)
		{
			SignalAnalyzerWindow window = UIEnvironment.Windows.OfType<SignalAnalyzerWindow>().FirstOrDefault(w => w.Sink == sink && w.Session == session);
			if (window == null)
			{
				window = new SignalAnalyzerWindow(sink, session);
				UIEnvironment.Windows.Add(window);
			}
			else
			{
				window.Fill();
			}
			window.Visible = true;
			DocumentWindow.ActiveDocumentWindow = window;
		}

		/// <summary>
		/// Calls refill whenever the sink's sessions change, and when a run stops (values recorded
		/// after a session was added are shown then), until the window closes.
		/// </summary>
		internal static void FollowSessions(Window window, DataRecorderDBSink sink, Action refill)
		{
			void Changed(object sender, EventArgs e) => refill();
			sink.SessionAdded += Changed;
			sink.SessionRemoved += Changed;
			sink.SessionNameChanged += Changed;
			Simulator.StateChanged += Changed;
			window.Closed += (s, e) =>
			{
				sink.SessionAdded -= Changed;
				sink.SessionRemoved -= Changed;
				sink.SessionNameChanged -= Changed;
				Simulator.StateChanged -= Changed;
			};
		}
	}
}
