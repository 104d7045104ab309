/*
 * Lets the user choose the entry-point procedure of one RAPID task in a controller simulation
 * configuration, and stores the choice in an undo step. UpdateProcedures fills a bound list of
 * ProcInfo items and then reselects the saved entry point. The list holds the connected
 * controller's procedures, the main procedure of a mainloop module and the task's path procedures.
 * It runs each time the control becomes visible and each time the static ProjectObjectChanged
 * event reports this task's configuration object. Picking an item writes its name back and enables
 * the edit link only for procedures found on the controller.
 */
namespace RobotStudio.UI.Simulation
{
    using ABB.Robotics.RobotStudio;
    using ABB.Robotics.RobotStudio.Controllers;
    using ABB.Robotics.RobotStudio.Diagnostics;
    using static ABB.Robotics.RobotStudio.Project;
    using ABB.Robotics.RobotStudio.Stations;
    using RobotStudio.Services.Controller;
    using RobotStudio.Services.Modeling;
    using RobotStudio.Services.RobApi;
    using System;
    using System.Linq;
    using System.Windows.Forms;

    public class TaskSettings : UserControl
    {
        ControllerSimulationConfiguration _cfg;
        RsTask _task;
        /// <summary>
        /// The combo's data source, so items added or removed here show in the drop-down without
        /// rebinding.
        /// </summary>
        System.ComponentModel.BindingList<ProcInfo> _procList;

        private System.ComponentModel.IContainer components;
        private FlowLayoutPanel flowLayoutPanel1;
        private Label label1;
        private ComboBox comboBoxEntryPoint;
        private LinkLabel linkLabelEdit;
        private ErrorProvider errorProvider1;

        public TaskSettings(ControllerSimulationConfiguration cfg, RsTask task)
        {
            InitializeComponent();
            _cfg = cfg;
            _task = task;
            
            _procList = new System.ComponentModel.BindingList<ProcInfo>();
            comboBoxEntryPoint.DataSource = _procList;

            ProjectObject.ProjectObjectChanged += new ProjectObjectChangedEventHandler(ProjectObject_ProjectObjectChanged);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);

            // A new delegate with the same target and method removes the one added in the
            // constructor. The control stays subscribed to the static event until then, or until
            // it is disposed.
            ProjectObject.ProjectObjectChanged -= new ProjectObjectChangedEventHandler(ProjectObject_ProjectObjectChanged);
        }

        private void ProjectObject_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
        {
            // A reference comparison with this task's configuration entry, so changes to any other
            // object, including other tasks' configurations, are ignored.
            if (e.ChangedObject == _cfg.TaskConfigurations[_task])
            {
                UpdateProcedures();
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                UpdateProcedures();
            }
        }

        /// <summary>
        /// Callers do not wait for it, so the entry point is reselected only after the awaited
        /// controller calls finish.
        /// </summary>
        private async void UpdateProcedures()
        {
            // Cleared first. If a step below throws, the list keeps what was gathered so far, and
            // the saved entry point is still restored. The bound combo selects the first item added
            // to the empty list by itself, so the handler is off while the list is rebuilt.
            comboBoxEntryPoint.SelectedIndexChanged -= comboBoxEntryPoint_SelectedIndexChanged;
            _procList.Clear();

            try
            {
                // If the parent is not an RsIrc5Controller, the next line throws into the catch,
                // so neither controller nor path procedures are listed.
                RsIrc5Controller irc5 = _task.Parent as RsIrc5Controller;

                RobControllerConnection conn = irc5.GetControllerConnection();
                if (conn.IsConnected)
                {
                  // Searches procedure symbols by name under the task's RAPID block and its
                  // modules, for example "/RAPID/T_ROB1" for a task named T_ROB1.
                  RobSymbolSearchProperties sp = new RobSymbolSearchProperties(RobSymbolType.Procedure, RobSymbolSearchMethod.Name);
                  sp.BlockUrl = "/RAPID/" + _task.Name;
                  sp.Recursive = true;
                  RobSymbol[] symbols = await conn.Rapid.SearchSymbols(sp);
                  foreach (RobSymbolProcedure proc in symbols)
                  {
                    // Only global procedures that take no parameters are listed.
                    if (proc.NumParameters == 0 && !proc.Local)
                    {
                      this._procList.Add(new ProcInfo { Proc = proc });
                    }
                  }

                  RobSymbol symbol = await conn.Rapid.GetSymbol(sp.BlockUrl + "/mainloop");
                  RobSymbolModule mainloopModule = symbol as RobSymbolModule;
                  symbol = await conn.Rapid.GetSymbol(sp.BlockUrl + "/mainloop/main");
                  // The main procedure of a module named mainloop is added without the parameter
                  // and locality check above.
                  if(mainloopModule != null)
                  {
                    RobSymbolProcedure mainloopProc = symbol as RobSymbolProcedure;
                    if (mainloopProc != null)
                    {
                      _procList.Add(new ProcInfo { Proc = mainloopProc });
                    }                    
                  }
                }

                foreach (RsPathProcedure proc in _task.PathProcedures)
                {
                    // A path procedure is added only when no listed item has the same name, and it
                    // carries no Proc, so it counts as not found on the controller.
                    if (!_procList.Any(p => (p.Name == proc.Name)))
                    {
                        _procList.Add(new ProcInfo { Name = proc.Name });
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }

            comboBoxEntryPoint.SelectedIndexChanged += comboBoxEntryPoint_SelectedIndexChanged;
            // When this changes the index, the handler runs with no item, which clears the error
            // and disables the link. With an empty saved entry point nothing is selected.
            comboBoxEntryPoint.SelectedItem = null;
            string EntryPoint = _cfg.TaskConfigurations[_task].EntryPoint;
            if (!string.IsNullOrEmpty(EntryPoint))
            {
                var pi = _procList.FirstOrDefault(p => (p.Name == EntryPoint));
                // A saved name that matches nothing is appended as a name-only item, so it stays
                // visible with a not-found error.
                if (pi == null)
                {
                    pi = new ProcInfo { Name = EntryPoint };
                    _procList.Add(pi);
                }
                comboBoxEntryPoint.SelectedItem = pi;
            }
        }

        /// <summary>
        /// Writes the chosen name inside an undo step named from the label text and the task. The
        /// finally block closes the step even if the setter throws. Reselecting the saved entry
        /// point also writes the same name again.
        /// </summary>
        private void comboBoxEntryPoint_SelectedIndexChanged(object sender, EventArgs e)
        {
            errorProvider1.Clear();
            ProcInfo pi = comboBoxEntryPoint.SelectedItem as ProcInfo;

            if (pi != null)
            {
                try
                {
                    UndoContext.BeginUndoStep(label1.Text + " " + _task);
                    _cfg.TaskConfigurations[_task].EntryPoint = pi.Name;
                }
                finally
                {
                    UndoContext.EndUndoStep();
                }

                if (pi.Proc == null)
                {
                    errorProvider1.SetError(comboBoxEntryPoint, string.Format(SimulationResource.ProcedureNotFound, pi.Name));
                }
            }

            linkLabelEdit.Enabled = (pi != null) && (pi.Proc != null);
        }

        private void linkLabelEdit_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            RsIrc5Controller irc5 = _task.Parent as RsIrc5Controller;
            ProcInfo pi = comboBoxEntryPoint.SelectedItem as ProcInfo;
            if ((irc5 != null) && (pi != null))
            {
                // The link is enabled only when Proc is set, so its URL can be appended to the
                // controller's system id.
                string Url = irc5.SystemId + "/" + pi.Proc.Url;
                ControllerManager.ShowControllerUserInterface(Url);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // A control disposed before its handle was created never reaches OnHandleDestroyed.
            ProjectObject.ProjectObjectChanged -= new ProjectObjectChangedEventHandler(ProjectObject_ProjectObjectChanged);
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the child controls and attaches the combo handler that UpdateProcedures detaches
        /// and reattaches around each rebuild.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskSettings));
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.label1 = new Label();
            this.comboBoxEntryPoint = new ComboBox();
            this.linkLabelEdit = new LinkLabel();
            this.errorProvider1 = new ErrorProvider(this.components);
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.label1);
            this.flowLayoutPanel1.Controls.Add(this.comboBoxEntryPoint);
            this.flowLayoutPanel1.Controls.Add(this.linkLabelEdit);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // comboBoxEntryPoint
            // 
            this.comboBoxEntryPoint.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxEntryPoint.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxEntryPoint, "comboBoxEntryPoint");
            this.comboBoxEntryPoint.Name = "comboBoxEntryPoint";
            this.comboBoxEntryPoint.SelectedIndexChanged += new EventHandler(this.comboBoxEntryPoint_SelectedIndexChanged);
            // 
            // linkLabelEdit
            // 
            resources.ApplyResources(this.linkLabelEdit, "linkLabelEdit");
            this.linkLabelEdit.Name = "linkLabelEdit";
            this.linkLabelEdit.TabStop = true;
            this.linkLabelEdit.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelEdit_LinkClicked);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // TaskSettings
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "TaskSettings";
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Combo item for one procedure. Proc holds the controller symbol when one was found; otherwise
    /// only the stored name is used. Name prefers Proc.Name, and ToString returns Name so the combo
    /// displays it.
    /// </summary>
    class ProcInfo
    {
        private string _name;
        public RobSymbolProcedure Proc;

        public string Name
        {
            get
            {
                return Proc != null ? Proc.Name : _name;
            }
            set { _name = value; }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
