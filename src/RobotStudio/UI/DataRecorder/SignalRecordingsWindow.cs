// Docked window listing the recorded sessions of a data recorder sink.
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using System;
using System.Linq;
using System.Windows.Forms;

namespace RobotStudio.UI.DataRecorder
{
	/// <summary>
	/// One row a session, kept in step with the sink's session events. Activating a row opens
	/// the signal analyzer on that session.
	/// </summary>
	public class SignalRecordingsWindow : ToolWindow
	{
		private readonly DataRecorderDBSink _sink;
		private readonly ListView _list;

		public SignalRecordingsWindow(DataRecorderDBSink sink)
			: base("DataRecorderSessions")
		{
			_sink = sink;
			_list = new ListView
			{
				Dock = DockStyle.Fill,
				View = View.Details,
				FullRowSelect = true,
				MultiSelect = false,
			};
			_list.Columns.Add("Session", 160);
			_list.Columns.Add("Started", 140);
			_list.Columns.Add("Values", 60);
			_list.ItemActivate += list_ItemActivate;
			Control = _list;
			Caption = "Recordings";

			DataRecording.FollowSessions(this, _sink, Fill);
			Fill();
		}

		/// <summary>
		/// The id of the sink whose sessions are listed.
		/// </summary>
		public string DBSink => _sink.Id;

		private void Fill()
		{
			_list.BeginUpdate();
			_list.Items.Clear();
			foreach (DataRecorderSession session in _sink.Sessions)
			{
				_list.Items.Add(new ListViewItem(new[] { session.Name, session.StartTime.ToString("g"), session.Samples.Count.ToString() }) { Tag = session });
			}
			_list.EndUpdate();
		}

		private void list_ItemActivate(object sender, EventArgs e)
		{
			if (_list.SelectedItems.Count > 0)
				DataRecording.LaunchSignalAnalyzer(_sink, (DataRecorderSession)_list.SelectedItems[0].Tag);
		}
	}
}
