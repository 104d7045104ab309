// Dialog page that lists the data recorder's signals to pick one or several of them.
using ABB.Robotics.RobotStudio.Stations;
using ABBInternal.GUISupport;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RobotStudio.UI.DataRecorder
{
	/// <summary>
	/// Lists the recorder's signals that pass SignalFilter. With MultiSelect the signals are
	/// checked and SelectedSignals holds their ids; otherwise one row is selected as SelectedSignal.
	/// </summary>
	public class SelectSignalDlg : UserControl, IDialogPage
	{
		private readonly ListView _list;
		private Func<DataRecorderSignal, bool> _signalFilter;
		private bool _multiSelect;
		/// <summary>
		/// Ids of the chosen signals; kept apart from the rows so a choice survives a refill.
		/// </summary>
		private readonly HashSet<string> _selectedIds = new HashSet<string>();
		private bool _filling;
		private bool _canApply;

		public SelectSignalDlg()
		{
			_list = new ListView
			{
				Dock = DockStyle.Fill,
				View = View.Details,
				FullRowSelect = true,
				HideSelection = false,
				MultiSelect = false,
			};
			_list.Columns.Add("Signal", 160);
			_list.Columns.Add("Path", 260);
			_list.Columns.Add("Type", 90);
			_list.ItemChecked += list_ItemChecked;
			_list.SelectedIndexChanged += list_SelectedIndexChanged;
			_list.ItemActivate += list_ItemActivate;
			Controls.Add(_list);
			Size = new Size(530, 320);
			Fill();
		}

		public Func<DataRecorderSignal, bool> SignalFilter
		{
			get { return _signalFilter; }
			set
			{
				_signalFilter = value;
				Fill();
			}
		}

		public bool MultiSelect
		{
			get { return _multiSelect; }
			set
			{
				_multiSelect = value;
				Fill();
			}
		}

		/// <summary>
		/// The signal of the selected row, or null. Meant for single selection.
		/// </summary>
		public DataRecorderSignal SelectedSignal
		{
			get
			{
				return _list.Items.Cast<ListViewItem>()
					.Select(i => (DataRecorderSignal)i.Tag)
					.FirstOrDefault(s => _selectedIds.Contains(s.Id));
			}
		}

		/// <summary>
		/// Ids of the chosen signals. Setting null clears the choice.
		/// </summary>
		public IEnumerable<string> SelectedSignals
		{
			get { return _list.Items.Cast<ListViewItem>().Select(i => ((DataRecorderSignal)i.Tag).Id).Where(_selectedIds.Contains).ToList(); }
			set
			{
				_selectedIds.Clear();
				if (value != null)
					_selectedIds.UnionWith(value);
				Fill();
			}
		}

		/// <summary>
		/// Rebuilds the rows from the recorder's signals, marking those already chosen.
		/// </summary>
		private void Fill()
		{
			_filling = true;
			_list.BeginUpdate();
			_list.Items.Clear();
			_list.CheckBoxes = _multiSelect;
			IEnumerable<DataRecorderSignal> signals = Simulator.DataRecorder?.Signals ?? Enumerable.Empty<DataRecorderSignal>();
			foreach (DataRecorderSignal signal in signals.Where(s => _signalFilter == null || _signalFilter(s)))
			{
				ListViewItem item = new ListViewItem(new[] { signal.DisplayName, signal.DisplayPath, signal.Info.DataType.ToString() }) { Tag = signal };
				bool chosen = _selectedIds.Contains(signal.Id);
				if (_multiSelect)
					item.Checked = chosen;
				else
					item.Selected = chosen;
				_list.Items.Add(item);
			}
			_list.EndUpdate();
			_filling = false;
			UpdateCanApply();
		}

		private void list_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			if (_filling || !_multiSelect)
				return;
			string id = ((DataRecorderSignal)e.Item.Tag).Id;
			if (e.Item.Checked)
				_selectedIds.Add(id);
			else
				_selectedIds.Remove(id);
			UpdateCanApply();
		}

		private void list_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_filling || _multiSelect)
				return;
			_selectedIds.Clear();
			foreach (ListViewItem item in _list.SelectedItems)
				_selectedIds.Add(((DataRecorderSignal)item.Tag).Id);
			UpdateCanApply();
		}

		/// <summary>
		/// Activating a row (double-click or Enter) in single selection asks the dialog to accept.
		/// </summary>
		private void list_ItemActivate(object sender, EventArgs e)
		{
			if (!_multiSelect && CanApply)
				Activated?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Single selection needs a selected signal; several may be none at all.
		/// </summary>
		private void UpdateCanApply()
		{
			bool ok = _multiSelect || SelectedSignal != null;
			if (ok != _canApply)
			{
				_canApply = ok;
				CanApplyChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		#region IDialogPage Members
		public event EventHandler Activated;
		public event EventHandler CanApplyChanged;

		public bool Apply()
		{
			return CanApply;
		}

		public bool CanApply
		{
			get { return _canApply; }
		}

		public string Caption
		{
			get { return _multiSelect ? "Select Signals" : "Select Signal"; }
		}

		public Bitmap Icon
		{
			get { return null; }
		}
		#endregion IDialogPage Members
	}
}
