using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RobotStudio.UI.Simulation {
    partial class ModifyConveyorConnectionTool {
        private IContainer components;
        private ComboBox comboMechUnit;
        private TextBox textBoxConnection;
        private Panel panelBottom;
        private PictureBox pictureBoxWarning;
        private ConnectionPointControl connectionPointControl;

        #region Component Designer generated code
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ModifyConveyorConnectionTool));
            this.textBoxConnection = new TextBox();
            this.comboMechUnit = new ComboBox();
            this.connectionPointControl = new ConnectionPointControl();
            this.panelBottom = new Panel();
            this.pictureBoxWarning = new PictureBox();
            Panel panelTop = new Panel();
            Label labelMechUnit = new Label();
            Label labelConnection = new Label();
            Label labelWarning = new Label();
            Panel panelConnectionPoint = new Panel();
            panelTop.SuspendLayout();
            panelConnectionPoint.SuspendLayout();
            this.panelBottom.SuspendLayout();
            ((ISupportInitialize)(this.pictureBoxWarning)).BeginInit();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            panelTop.Controls.Add(this.textBoxConnection);
            panelTop.Controls.Add(labelMechUnit);
            panelTop.Controls.Add(this.comboMechUnit);
            panelTop.Controls.Add(labelConnection);
            resources.ApplyResources(panelTop, "panelTop");
            panelTop.Name = "panelTop";
            // 
            // textBoxConnection
            // 
            resources.ApplyResources(this.textBoxConnection, "textBoxConnection");
            this.textBoxConnection.Name = "textBoxConnection";
            this.textBoxConnection.ReadOnly = true;
            // 
            // labelMechUnit
            // 
            resources.ApplyResources(labelMechUnit, "labelMechUnit");
            labelMechUnit.Name = "labelMechUnit";
            // 
            // comboMechUnit
            // 
            resources.ApplyResources(this.comboMechUnit, "comboMechUnit");
            this.comboMechUnit.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboMechUnit.FormattingEnabled = true;
            this.comboMechUnit.Name = "comboMechUnit";
            this.comboMechUnit.Sorted = true;
            this.comboMechUnit.SelectedIndexChanged += new EventHandler(this.comboMechUnit_SelectedIndexChanged);
            this.comboMechUnit.Format += new ListControlConvertEventHandler(this.comboMechUnit_Format);
            // 
            // labelConnection
            // 
            resources.ApplyResources(labelConnection, "labelConnection");
            labelConnection.Name = "labelConnection";
            // 
            // labelWarning
            // 
            resources.ApplyResources(labelWarning, "labelWarning");
            labelWarning.Name = "labelWarning";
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
            this.connectionPointControl.EnabledChanged += new EventHandler(this.connectionPointControl_EnabledChanged);
            // 
            // panelBottom
            // 
            this.panelBottom.Controls.Add(this.pictureBoxWarning);
            this.panelBottom.Controls.Add(labelWarning);
            resources.ApplyResources(this.panelBottom, "panelBottom");
            this.panelBottom.Name = "panelBottom";
            // 
            // pictureBoxWarning
            // 
            resources.ApplyResources(this.pictureBoxWarning, "pictureBoxWarning");
            this.pictureBoxWarning.Name = "pictureBoxWarning";
            this.pictureBoxWarning.TabStop = false;
            // 
            // ModifyConveyorConnectionTool
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(panelConnectionPoint);
            this.Controls.Add(this.panelBottom);
            this.Controls.Add(panelTop);
            this.Name = "ModifyConveyorConnectionTool";
            this.ShowApplyButton = true;
            this.ShowCloseButton = true;
            this.Apply += new EventHandler(this.ModifyConveyorConnectionTool_Apply);
            this.Load += new EventHandler(this.ModifyConveyorConnectionTool_Load);
            panelTop.ResumeLayout(false);
            panelTop.PerformLayout();
            panelConnectionPoint.ResumeLayout(false);
            this.panelBottom.ResumeLayout(false);
            ((ISupportInitialize)(this.pictureBoxWarning)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
