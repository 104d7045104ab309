// Document window showing the values a data recorder sink recorded.
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using System;
using System.Linq;
using System.Windows.Forms;

namespace RobotStudio.UI.DataRecorder
{
	/// <summary>
	/// One row a recorded value: session, time, signal and value. Shows one session, or every
	/// session of the sink when none is given, and follows the sink's session events.
	/// </summary>
	public class SignalAnalyzerWindow : DocumentWindow
	{
		private readonly ListView _list;

		public SignalAnalyzerWindow(DataRecorderDBSink sink, DataRecorderSession session)
			: base("DataRecorderSignalAnalyzer", CreateList(), session == null ? "Signal Analyzer" : "Signal Analyzer - " + session.Name)
		{
			Sink = sink;
			Session = session;
			_list = (ListView)Control;
			DataRecording.FollowSessions(this, Sink, Fill);
			Fill();
		}

		public DataRecorderDBSink Sink { get; }

		/// <summary>
		/// The session shown, or null for all of the sink's sessions.
		/// </summary>
		public DataRecorderSession Session { get; }

		private static ListView CreateList()
		{
			ListView list = new ListView
			{
				Dock = DockStyle.Fill,
				View = View.Details,
				FullRowSelect = true,
			};
			list.Columns.Add("Session", 140);
			list.Columns.Add("Time", 90);
			list.Columns.Add("Signal", 260);
			list.Columns.Add("Value", 140);
			return list;
		}

		/// <summary>
		/// Rebuilds the rows; a session no longer in the sink shows nothing.
		/// </summary>
		internal void Fill()
		{
			_list.BeginUpdate();
			_list.Items.Clear();
			foreach (DataRecorderSession session in Sink.Sessions.Where(s => Session == null || s == Session))
			{
				foreach (DataRecorderSample value in session.Samples)
				{
					DataRecorderSignal signal = Sink.DataRecorder?.FindSignal(value.SignalId);
					_list.Items.Add(new ListViewItem(new[] { session.Name, value.Time.ToString(), signal?.DisplayPath ?? value.SignalId, Convert.ToString(value.Value) }));
				}
			}
			_list.EndUpdate();
		}
	}
}
