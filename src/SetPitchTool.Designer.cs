using System;
namespace RobotStudio.UI.Simulation {
    partial class SetPitchTool {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox numericTextBox1;
        private ABB.Robotics.RobotStudio.Stations.Forms.PositionControl positionControl1;
        private ABB.Robotics.RobotStudio.Stations.Forms.OrientationControl orientationControl1;
        private ABB.Robotics.RobotStudio.Stations.Forms.ObjectSelectionControl objectSelectionControl1;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                ABB.Robotics.RobotStudio.ProjectObject.ProjectObjectChanged -= Project_ProjectObjectChanged;
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        protected void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetPitchTool));
            this.numericTextBox1 = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
            this.positionControl1 = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
            this.orientationControl1 = new ABB.Robotics.RobotStudio.Stations.Forms.OrientationControl();
            this.objectSelectionControl1 = new ABB.Robotics.RobotStudio.Stations.Forms.ObjectSelectionControl();
            this.SuspendLayout();
            // 
            // numericTextBox1
            // 
            resources.ApplyResources(this.numericTextBox1, "numericTextBox1");
            this.numericTextBox1.ErrorProviderControl = null;
            this.numericTextBox1.MaxValue = 1000000000D;
            this.numericTextBox1.MinValue = -1000000000D;
            this.numericTextBox1.Name = "numericTextBox1";
            this.numericTextBox1.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
            this.numericTextBox1.ReadOnly = false;
            this.numericTextBox1.ShowLabel = true;
            this.numericTextBox1.StepSize = 1D;
            this.numericTextBox1.UserEdited = false;
            this.numericTextBox1.Value = 0;
            // 
            // positionControl1
            // 
            resources.ApplyResources(this.positionControl1, "positionControl1");
            this.positionControl1.ErrorProviderControl = null;
            this.positionControl1.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
            this.positionControl1.Name = "positionControl1";
            this.positionControl1.NumTextBoxes = 3;
            this.positionControl1.ReadOnly = false;
            this.positionControl1.RefCoordSys = null;
            this.positionControl1.ShowLabel = true;
            this.positionControl1.VerticalLayout = false;
            // 
            // orientationControl1
            // 
            resources.ApplyResources(this.orientationControl1, "orientationControl1");
            this.orientationControl1.EnableModeChange = true;
            this.orientationControl1.ErrorProviderControl = null;
            this.orientationControl1.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Angle;
            this.orientationControl1.Name = "orientationControl1";
            this.orientationControl1.NumTextBoxes = 3;
            this.orientationControl1.QuaternionMode = false;
            this.orientationControl1.ReadOnly = false;
            this.orientationControl1.ShowLabel = true;
            this.orientationControl1.VerticalLayout = false;
            // 
            // objectSelectionControl1
            // 
            resources.ApplyResources(this.objectSelectionControl1, "objectSelectionControl1");
            this.objectSelectionControl1.AutoSelectNextControl = true;
            this.objectSelectionControl1.Filter = null;
            this.objectSelectionControl1.InitialText = "";
            this.objectSelectionControl1.Name = "objectSelectionControl1";
            this.objectSelectionControl1.ReadOnly = false;
            this.objectSelectionControl1.SelectedObject = null;
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.objectSelectionControl1);
            this.Controls.Add(this.positionControl1);
            this.Controls.Add(this.numericTextBox1);
            this.Controls.Add(this.orientationControl1);
            this.Name = "SetPitchTool";
            this.ShowApplyButton = true;
            this.ShowCloseButton = true;
            this.Load += new System.EventHandler(this.SetPitchTool_Load);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
