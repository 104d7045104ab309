using ABB.Robotics.RobotStudio.Stations.Forms;

namespace RobotStudio.UI.Simulation {
    partial class CreateConveyorConnectionTool {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            connectionPointControl.EnabledChanged -= connectionPointControl_EnabledChanged;
            ABB.Robotics.RobotStudio.ProjectObject.ProjectObjectChanged -=
                                                   Project_ProjectObjectChanged;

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
            System.Windows.Forms.Panel panelTop;
            System.Windows.Forms.Label labelMechUnit;
            System.Windows.Forms.Label labelConveyor;
            System.Windows.Forms.Panel panelConnectionPoint;
            System.Windows.Forms.Label labelWarning;
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(
                    CreateConveyorConnectionTool));

            panelTop = new System.Windows.Forms.Panel();
            labelMechUnit = new System.Windows.Forms.Label();
            comboMechUnit = new System.Windows.Forms.ComboBox();
            labelConveyor = new System.Windows.Forms.Label();
            comboConveyors = new System.Windows.Forms.ComboBox();
            panelConnectionPoint = new System.Windows.Forms.Panel();
            connectionPointControl = new ConnectionPointControl();
            labelWarning = new System.Windows.Forms.Label();
            panelBottom = new System.Windows.Forms.Panel();
            pictureBoxWarning = new System.Windows.Forms.PictureBox();
            panelTop.SuspendLayout();
            panelConnectionPoint.SuspendLayout();
            panelBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWarning)).BeginInit();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            panelTop.Controls.Add(labelMechUnit);
            panelTop.Controls.Add(this.comboMechUnit);
            panelTop.Controls.Add(labelConveyor);
            panelTop.Controls.Add(this.comboConveyors);
            resources.ApplyResources(panelTop, "panelTop");
            panelTop.Name = "panelTop";
            // 
            // labelMechUnit
            // 
            resources.ApplyResources(labelMechUnit, "labelMechUnit");
            labelMechUnit.Name = "labelMechUnit";
            // 
            // comboMechUnit
            // 
            resources.ApplyResources(this.comboMechUnit, "comboMechUnit");
            this.comboMechUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboMechUnit.FormattingEnabled = true;
            this.comboMechUnit.Name = "comboMechUnit";
            this.comboMechUnit.Sorted = true;
            this.comboMechUnit.SelectedIndexChanged += new System.EventHandler(this.combo_SelectedIndexChanged);
            this.comboMechUnit.Format += new System.Windows.Forms.
                                         ListControlConvertEventHandler(this.comboMechUnit_Format);
            // 
            // labelConveyor
            // 
            resources.ApplyResources(labelConveyor, "labelConveyor");
            labelConveyor.Name = "labelConveyor";
            // 
            // comboConveyors
            // 
            resources.ApplyResources(this.comboConveyors, "comboConveyors");
            this.comboConveyors.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboConveyors.FormattingEnabled = true;
            this.comboConveyors.Name = "comboConveyors";
            this.comboConveyors.SelectedIndexChanged += new System.EventHandler(this.combo_SelectedIndexChanged);
            // 
            // panelConnectionPoint
            // 
            panelConnectionPoint.Controls.Add(this.connectionPointControl);
            resources.ApplyResources(panelConnectionPoint, "panelConnectionPoint");
            panelConnectionPoint.Name = "panelConnectionPoint";
            // 
            // connectionPointControl
            // 
            resources.ApplyResources(this.connectionPointControl, "connectionPointControl");
            this.connectionPointControl.Name = "connectionPointControl";
            this.connectionPointControl.EnabledChanged += new System.EventHandler(this.connectionPointControl_EnabledChanged);
            // 
            // labelWarning
            // 
            resources.ApplyResources(labelWarning, "labelWarning");
            labelWarning.Name = "labelWarning";
            // 
            // panelBottom
            // 
            panelBottom.Controls.Add(this.pictureBoxWarning);
            panelBottom.Controls.Add(labelWarning);
            resources.ApplyResources(panelBottom, "panelBottom");
            panelBottom.Name = "panelBottom";
            // 
            // pictureBoxWarning
            // 
            resources.ApplyResources(this.pictureBoxWarning, "pictureBoxWarning");
            this.pictureBoxWarning.Name = "pictureBoxWarning";
            this.pictureBoxWarning.TabStop = false;
            // 
            // CreateConveyorConnectionTool
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(panelConnectionPoint);
            this.Controls.Add(panelBottom);
            this.Controls.Add(panelTop);
            this.Name = "CreateConveyorConnectionTool";
            this.ShowCloseButton = true;
            this.ShowCreateButton = true;
            this.Load += new System.EventHandler(this.CreateConveyorConnectionTool_Load);
            this.Apply += new System.EventHandler(this.
                                                           CreateConveyorConnectionTool_Apply);
            panelTop.ResumeLayout(false);
            panelTop.PerformLayout();
            panelConnectionPoint.ResumeLayout(false);
            panelBottom.ResumeLayout(false);
            panelBottom.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWarning)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.ComboBox comboConveyors;
        private System.Windows.Forms.ComboBox comboMechUnit;
        private System.Windows.Forms.Panel panelBottom;
        private ConnectionPointControl connectionPointControl;
        private System.Windows.Forms.PictureBox pictureBoxWarning;
    }
}
