// Document window to choose the signals the station recording records.
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace RobotStudio.UI.DataRecorder
{
	// The namespace of this file hides the recorder type's simple name.
	using Recorder = ABB.Robotics.RobotStudio.Stations.DataRecorder;

	/// <summary>
	/// Lists the recorder's signals with a check box each; a checked signal is one the sink in Tag
	/// records. The choice is locked while a simulation runs and in a read-only window.
	/// </summary>
	public class SignalSetupWindow : DocumentWindow
	{
		private readonly Recorder _recorder;
		private readonly bool _readOnly;
		private readonly ListView _list;
		private bool _filling;

		public SignalSetupWindow(Recorder recorder, bool readOnly)
			: base("DataRecorderSignalSetup", CreateList(), "Signal Setup")
		{
			_recorder = recorder;
			_readOnly = readOnly;
			_list = (ListView)Control;
			_list.ItemChecked += list_ItemChecked;
			Fill();
		}

		/// <summary>
		/// The sink whose signals are chosen: the one the window is tagged with.
		/// </summary>
		private DataRecorderSinkBase Sink => Tag as DataRecorderSinkBase;

		/// <summary>
		/// Refreshes the list from the recorder and the sink, and locks it while running.
		/// </summary>
		public void UpdateStatus(bool running)
		{
			Fill();
			_list.Enabled = !running && !_readOnly;
		}

		private static ListView CreateList()
		{
			ListView list = new ListView
			{
				Dock = DockStyle.Fill,
				View = View.Details,
				CheckBoxes = true,
				FullRowSelect = true,
			};
			list.Columns.Add("Signal", 180);
			list.Columns.Add("Path", 320);
			list.Columns.Add("Type", 100);
			return list;
		}

		private void Fill()
		{
			DataRecorderSinkBase sink = Sink;
			_filling = true;
			_list.BeginUpdate();
			_list.Items.Clear();
			foreach (DataRecorderSignal signal in _recorder?.Signals ?? Enumerable.Empty<DataRecorderSignal>())
			{
				_list.Items.Add(new ListViewItem(new[] { signal.DisplayName, signal.DisplayPath, signal.Info.DataType.ToString() })
				{
					Tag = signal,
					Checked = sink != null && sink.Signals.Any(s => s.Id == signal.Id),
				});
			}
			_list.EndUpdate();
			_filling = false;
		}

		/// <summary>
		/// Adds a checked signal to the sink and removes an unchecked one.
		/// </summary>
		private void list_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			DataRecorderSinkBase sink = Sink;
			if (_filling || sink == null)
				return;
			DataRecorderSignal signal = (DataRecorderSignal)e.Item.Tag;
			List<DataRecorderSignal> present = sink.Signals.Where(s => s.Id == signal.Id).ToList();
			if (e.Item.Checked && present.Count == 0)
				sink.Signals.Add(signal);
			else if (!e.Item.Checked)
				present.ForEach(s => sink.Signals.Remove(s));
		}
	}
}
