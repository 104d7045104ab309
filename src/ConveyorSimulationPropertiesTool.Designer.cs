using ABB.Robotics.RobotStudio.Stations.Forms;

namespace RobotStudio.UI.Simulation {
    partial class ConveyorSimulationPropertiesTool {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConveyorSimulationPropertiesTool));
            this.numericTextBox1 = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
            this.buttonStop = new System.Windows.Forms.Button();
            this.buttonStart = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // numericTextBox1
            // 
            resources.ApplyResources(this.numericTextBox1, "numericTextBox1");
            this.numericTextBox1.ErrorProviderControl = null;
            this.numericTextBox1.MaxValue = 1000000000D;
            this.numericTextBox1.MinValue = -1000000000D;
            this.numericTextBox1.Name = "numericTextBox1";
            this.numericTextBox1.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Velocity;
            this.numericTextBox1.ReadOnly = false;
            this.numericTextBox1.ShowLabel = true;
            this.numericTextBox1.StepSize = 1D;
            this.numericTextBox1.UserEdited = false;
            this.numericTextBox1.Value = 0D;
            this.numericTextBox1.ValueChanged += new System.EventHandler(this.numericTextBox1_ValueChanged);
            // 
            // buttonStop
            // 
            resources.ApplyResources(this.buttonStop, "buttonStop");
            this.buttonStop.Name = "buttonStop";
            this.buttonStop.UseVisualStyleBackColor = true;
            this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
            // 
            // buttonStart
            // 
            resources.ApplyResources(this.buttonStart, "buttonStart");
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.UseVisualStyleBackColor = true;
            this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
            // 
            // ConveyorSimulationPropertiesTool
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonStart);
            this.Controls.Add(this.buttonStop);
            this.Controls.Add(this.numericTextBox1);
            this.Name = "ConveyorSimulationPropertiesTool";
            this.ShowCloseButton = true;
            this.ResumeLayout(false);

        }

        #endregion

        private ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox numericTextBox1;
        private System.Windows.Forms.Button buttonStop;
        private System.Windows.Forms.Button buttonStart;
    }
}
