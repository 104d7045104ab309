/*
 * A Windows Forms panel that edits a controller simulation configuration. The constructor copies
 * auto-start and run mode from the configuration into a checkbox and two radio buttons. The change
 * handlers write user edits back inside undo steps. The run mode group is enabled only while
 * auto-start is checked.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using static ABB.Robotics.RobotStudio.Project;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.UI.Simulation
{
	/// <summary>
	/// Summary description for ControllerSettings.
	/// </summary>
	public class ControllerSettings : UserControl
	{
		private ControllerSimulationConfiguration _cfg = null;
		private IContainer components;
		private CheckBox checkBoxAutoStart;
		private RadioButton radioButtonSingle;
		private GroupBox groupBox1;
		private RadioButton radioButtonContinuous;

		public ControllerSettings(ControllerSimulationConfiguration cfg)
		{
			// Required for Windows.Forms Class Composition Designer support
			InitializeComponent();
			_cfg = cfg;
			checkBoxAutoStart.Checked = _cfg.AutoStartProgram;
			// Also when that assignment changes nothing, the run mode group follows auto-start.
			groupBox1.Enabled = checkBoxAutoStart.Checked;
			// If the run mode is neither value, neither button is checked.
			if (_cfg.RunMode == RapidExecutionMode.Single)
			{
				radioButtonSingle.Checked = true;
			}
			else if (_cfg.RunMode == RapidExecutionMode.Continuous)
			{
				radioButtonContinuous.Checked = true;
			}
		}

		private void checkBoxAutoStart_CheckedChanged(object sender, EventArgs e)
		{
			// update the configuration
			groupBox1.Enabled = checkBoxAutoStart.Checked;
			// The finally block closes the undo step even when a setter throws.
			try
			{
				UndoContext.BeginUndoStep(checkBoxAutoStart.Text);
				// One checkbox drives both auto-start and auto-stop.
				_cfg.AutoStartProgram = _cfg.AutoStopSimulation = checkBoxAutoStart.Checked;
			}
			finally
			{
				UndoContext.EndUndoStep();
			}
		}

		private void radioButtonRunMode_CheckedChanged(object sender, EventArgs e)
		{
			// update the configuration
			try
			{
				UndoContext.BeginUndoStep(groupBox1.Text);
				// Both buttons share this handler, so switching modes runs it twice: once for the
				// button that clears and once for the one that checks.
				_cfg.RunMode = (radioButtonSingle.Checked) ? RapidExecutionMode.Single : RapidExecutionMode.Continuous;
			}
			finally
			{
				UndoContext.EndUndoStep();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ControllerSettings));
            this.checkBoxAutoStart = new System.Windows.Forms.CheckBox();
            this.radioButtonSingle = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radioButtonContinuous = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // checkBoxAutoStart
            // 
            resources.ApplyResources(this.checkBoxAutoStart, "checkBoxAutoStart");
            this.checkBoxAutoStart.Name = "checkBoxAutoStart";
            this.checkBoxAutoStart.UseVisualStyleBackColor = true;
            this.checkBoxAutoStart.CheckedChanged += new System.EventHandler(this.checkBoxAutoStart_CheckedChanged);
            // 
            // radioButtonSingle
            // 
            resources.ApplyResources(this.radioButtonSingle, "radioButtonSingle");
            this.radioButtonSingle.Name = "radioButtonSingle";
            this.radioButtonSingle.TabStop = true;
            this.radioButtonSingle.UseVisualStyleBackColor = true;
            this.radioButtonSingle.CheckedChanged += new System.EventHandler(this.radioButtonRunMode_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioButtonContinuous);
            this.groupBox1.Controls.Add(this.radioButtonSingle);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // radioButtonContinuous
            // 
            resources.ApplyResources(this.radioButtonContinuous, "radioButtonContinuous");
            this.radioButtonContinuous.Name = "radioButtonContinuous";
            this.radioButtonContinuous.TabStop = true;
            this.radioButtonContinuous.UseVisualStyleBackColor = true;
            this.radioButtonContinuous.CheckedChanged += new System.EventHandler(this.radioButtonRunMode_CheckedChanged);
            // 
            // ControllerSettings
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.checkBoxAutoStart);
            this.Name = "ControllerSettings";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
