namespace RobotStudio.UI.Simulation
{
	partial class BreakCondition
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BreakCondition));
			this.radioButton1 = new System.Windows.Forms.RadioButton();
			this.radioButton2 = new System.Windows.Forms.RadioButton();
			this.comboOperator = new System.Windows.Forms.ComboBox();
			this.textBoxRHS = new System.Windows.Forms.TextBox();
			this.labelLHS = new System.Windows.Forms.Label();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.unitLabel1 = new ABB.Robotics.RobotStudio.Stations.Forms.UnitLabel();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// radioButton1
			// 
			resources.ApplyResources(this.radioButton1, "radioButton1");
			this.radioButton1.Name = "radioButton1";
			this.radioButton1.TabStop = true;
			this.radioButton1.UseVisualStyleBackColor = true;
			this.radioButton1.CheckedChanged += new System.EventHandler(this.control_Changed);
			// 
			// radioButton2
			// 
			resources.ApplyResources(this.radioButton2, "radioButton2");
			this.radioButton2.Name = "radioButton2";
			this.radioButton2.TabStop = true;
			this.radioButton2.UseVisualStyleBackColor = true;
			this.radioButton2.CheckedChanged += new System.EventHandler(this.control_Changed);
			// 
			// comboOperator
			// 
			this.comboOperator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboOperator.FormattingEnabled = true;
			resources.ApplyResources(this.comboOperator, "comboOperator");
			this.comboOperator.Name = "comboOperator";
			this.comboOperator.SelectedIndexChanged += new System.EventHandler(this.control_Changed);
			// 
			// textBoxRHS
			// 
			this.errorProvider1.SetIconAlignment(this.textBoxRHS, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("textBoxRHS.IconAlignment"))));
			resources.ApplyResources(this.textBoxRHS, "textBoxRHS");
			this.textBoxRHS.Name = "textBoxRHS";
			this.textBoxRHS.TextChanged += new System.EventHandler(this.control_Changed);
			// 
			// labelLHS
			// 
			resources.ApplyResources(this.labelLHS, "labelLHS");
			this.labelLHS.Name = "labelLHS";
			// 
			// errorProvider1
			// 
			this.errorProvider1.ContainerControl = this;
			// 
			// flowLayoutPanel1
			// 
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.Controls.Add(this.labelLHS);
			this.flowLayoutPanel1.Controls.Add(this.comboOperator);
			this.flowLayoutPanel1.Controls.Add(this.textBoxRHS);
			this.flowLayoutPanel1.Controls.Add(this.unitLabel1);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// unitLabel1
			// 
			resources.ApplyResources(this.unitLabel1, "unitLabel1");
			this.unitLabel1.Name = "unitLabel1";
			this.unitLabel1.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.None;
			// 
			// BreakCondition
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.flowLayoutPanel1);
			this.Controls.Add(this.radioButton2);
			this.Controls.Add(this.radioButton1);
			this.Name = "BreakCondition";
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private System.Windows.Forms.RadioButton radioButton1;
		private System.Windows.Forms.RadioButton radioButton2;
		private System.Windows.Forms.ComboBox comboOperator;
		private System.Windows.Forms.TextBox textBoxRHS;
		private System.Windows.Forms.Label labelLHS;
		private System.Windows.Forms.ErrorProvider errorProvider1;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private ABB.Robotics.RobotStudio.Stations.Forms.UnitLabel unitLabel1;
	}
}
