/*
 * Edits a break condition on one variable: either no condition (first radio button) or a condition
 * of the form "name operator value" (second radio button). VariableType fills the operator list,
 * and VariableQuantity picks the unit used to show the value. The Condition setter splits a stored
 * condition into the controls, and the getter joins them back, converting between SI and the
 * active display unit when a quantity is set. Set VariableType and VariableQuantity before
 * Condition, because the setter and the validation read both. Every control change runs
 * ValidateInput, which updates CanApply and so raises CanApplyChanged.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABBInternal.GUISupport;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RobotStudio.UI.Simulation
{
	public partial class BreakCondition : UserControl, IDialogPage
	{
		bool _canApply;
		Type _type;

		public BreakCondition()
		{
			InitializeComponent();
		}

		public string VariableName
		{
			set
			{
				labelLHS.Text = value;
			}
		}

		public Type VariableType
		{
			set
			{
				_type = value;
				comboOperator.Items.Clear();
				comboOperator.Items.Add("=");
				comboOperator.Items.Add("!=");
				// Only numeric types get the ordering operators; any other type offers just "="
				// and "!=".
				if (_type == typeof(double) || _type == typeof(float) || _type == typeof(int) || _type == typeof(short))
				{
					comboOperator.Items.AddRange(new string[] { "<", "<=", ">", ">=" });
				}
			}
		}

		public BuiltinQuantity VariableQuantity
		{
			get { return unitLabel1.Quantity; }
			set { unitLabel1.Quantity = value; }
		}

		public string Condition
		{
			get
			{
				// An empty string means no condition, and the setter maps a null or empty value
				// back to this radio button.
				if (this.radioButton1.Checked) return String.Empty;
				string rhs = textBoxRHS.Text.Trim();
				if (VariableQuantity != BuiltinQuantity.None)
				{
					var unit = Quantity.GetBuiltinQuantity(VariableQuantity).ActiveMeasuringUnit;
					// The stored condition always holds the SI value, while the text box shows the
					// value in the active unit; the setter does the reverse conversion.
					var dbl = unit.ConvertToSIFromDisplayString(rhs);
					rhs = Convert.ToString(dbl);
				}
				return labelLHS.Text + " " + comboOperator.Text + " " + rhs;
			}
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					radioButton1.Checked = true;
				}
				else
				{
					radioButton2.Checked = true;
					// The limit of 3 keeps any spaces inside the right-hand side; "speed >= 2.5"
					// gives ["speed", ">=", "2.5"]. The name part is not read back, because
					// labelLHS keeps the VariableName text.
					string[] splitValues = value.Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
					if (splitValues.Length > 1) comboOperator.Text = splitValues[1];
					if (splitValues.Length > 2)
					{
						if (VariableQuantity != BuiltinQuantity.None)
						{
							double dbl = Convert.ToDouble(splitValues[2]);
							textBoxRHS.Text = Quantity.GetBuiltinQuantity(VariableQuantity).ActiveMeasuringUnit.ConvertFromSIToDisplayString(dbl);
						}
						else
						{
							textBoxRHS.Text = splitValues[2];
						}
					}
				}

				ValidateInput();
			}
		}

		void ValidateInput()
		{
			flowLayoutPanel1.Enabled = radioButton2.Checked;
			bool ok = true;
			if (radioButton2.Checked)
			{
				if (comboOperator.SelectedIndex == -1) ok = false;
				if (string.IsNullOrEmpty(textBoxRHS.Text)) ok = false;
				else
				{
					try
					{
						// The value only has to convert to the variable type; on failure the error
						// icon shows next to the text box, and a valid state clears it below.
						Convert.ChangeType(textBoxRHS.Text.Trim(), _type);
					}
					catch
					{
						ok = false;
						errorProvider1.SetError(textBoxRHS, string.Format(SimulationResource.ValueMustBeOfType, _type.Name));
					}
				}
			}
			if (ok)
			{
				errorProvider1.Clear();
			}
			CanApply = ok;
		}

		private void control_Changed(object sender, EventArgs e)
		{
			ValidateInput();
		}

		public event EventHandler Activated;
		public bool Apply()
		{
			return true;
		}

		public bool CanApply
		{
			get
			{
				return _canApply;
			}
			internal set
			{
				// The event fires only on a real change, so repeated validation with the same
				// result stays silent.
				if (value != _canApply)
				{
					_canApply = value;
					if (CanApplyChanged != null)
						CanApplyChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler CanApplyChanged;

		public string Caption
		{
			get { return SimulationResource.BreakCondition; }
		}

		public System.Drawing.Bitmap Icon
		{
			get { return null; }
		}
	}
}
