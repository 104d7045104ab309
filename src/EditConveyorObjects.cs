/*
 * Lets the user pair a part from the active station with a mechanical unit and a work object. Init
 * fills the part list with parts that are not attached and the unit list with units whose base
 * frame is external. Choosing a unit reloads the work objects from all tasks of that unit's
 * controller. CheckButtonStatus enables Add only when a part, a unit and a work object are all
 * selected. Add records the trio as a ConveyorObjectsData, shows a row and sets Modified, which
 * raises ContentChanged. Apply wraps its work in one undo step.
 */
namespace RobotStudio.UI.Simulation
{
    #region Using statements
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Collections;
    using System.ComponentModel;

    using ABB.Robotics.RobotStudio;
    using ABB.Robotics.RobotStudio.UI;
    using ABB.Robotics.RobotStudio.Environment;
    using ABB.Robotics.RobotStudio.Stations;
    using ABB.Robotics.RobotStudio.Stations.Forms;

    using RobotStudio.Services.RobApi;
    using ABBInternal.AttachmentManager;
    using RobotStudio.Services.Controller;

    using Transformation = ABB.Robotics.Math.Transformation;
    #endregion

    public class EditConveyorObjects : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.Container components;

        /// <summary>
        /// Backing field for Modified; Apply returns at once while it is false. Writing the field
        /// directly does not raise ContentChanged.
        /// </summary>
        private bool m_modified;

        /// <summary>
        /// After UpdateListAvailableParts its items are Part objects rather than strings, so
        /// buttonAdd_Click can cast SelectedItem to GraphicComponent.
        /// </summary>
        private System.Windows.Forms.ListBox listBoxStationParts;

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button buttonRemove;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.GroupBox groupBox4;
        /// <summary>
        /// Holds ConveyorObjectsData entries; Init empties it and adds one empty entry, and
        /// buttonAdd_Click adds the entries the user makes.
        /// </summary>
        private ArrayList m_ListCnvObjects = new ArrayList();

        private System.Windows.Forms.Button buttonDown;
        private System.Windows.Forms.Button buttonUp;

        #region Properties
        // get the display name
        public string DisplayName
        {
            get
            {
                return "TODO: Get Conveyor Name";
            }
        }

        // is modified (unsaved changes?)
        public bool Modified
        {
            get
            {
                return m_modified;
            }
            set
            {
                // The event is raised on every set, even when the value does not change; the null
                // check covers the case of no subscribers.
                m_modified = value;
                if (ContentChanged != null)
                {
                    ContentChanged(this, EventArgs.Empty);
                }
            }
        }
        #endregion

        #region Constructors
        // initialize
        internal EditConveyorObjects()
        {
            // InitializeComponent must run first, because Init clears and fills controls that it
            // creates.
            InitializeComponent();
            Init();
        }
        #endregion

        #region Standard Overrides
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Resets changes made in the dialog.
        /// </summary>
        public void Reset()
        {
            // Rebuilds every list from the active station, drops the entries added since and
            // disables both buttons; Modified keeps its value.
            Init();
        }

        /// <summary>
        /// Applies changes.
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        public bool Apply()
        {
            // An unchanged dialog succeeds without opening an undo step.
            if (!m_modified)
            {
                return true;
            }

            // The finally block ensures EndUndoStep is paired with BeginUndoStep even if the work
            // inside throws.
            Project.UndoContext.BeginUndoStep("");
            try
            {

            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }

            return true;
        }
        #endregion

        #region Events
        // occurs when the content of the dialog changes
        public event System.EventHandler ContentChanged;
        private System.Windows.Forms.Button buttonCnvAddPoints;
        #endregion

        public bool IsValid => true;
        private System.Windows.Forms.GroupBox groupBoxCnvAttachmentPoints;
        private System.Windows.Forms.Button buttonCnvRemovePoints;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.ListView listViewObjectAssociation;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeaderCnvOffset;
        private System.Windows.Forms.ColumnHeader columnHeaderCnvInterval;
        private System.Windows.Forms.ComboBox comboBoxMechanicalUnits;
        private System.Windows.Forms.ListView listViewConveyorObjects;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ComboBox comboBoxWorkobjcts;

        #region Component Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditConveyorObjects));
            this.listBoxStationParts = new System.Windows.Forms.ListBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.listViewConveyorObjects = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.buttonDown = new System.Windows.Forms.Button();
            this.buttonUp = new System.Windows.Forms.Button();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.comboBoxWorkobjcts = new System.Windows.Forms.ComboBox();
            this.comboBoxMechanicalUnits = new System.Windows.Forms.ComboBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.buttonCnvAddPoints = new System.Windows.Forms.Button();
            this.groupBoxCnvAttachmentPoints = new System.Windows.Forms.GroupBox();
            this.listViewObjectAssociation = new System.Windows.Forms.ListView();
            this.columnHeaderCnvOffset = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderCnvInterval = new System.Windows.Forms.ColumnHeader();
            this.buttonCnvRemovePoints = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBoxCnvAttachmentPoints.SuspendLayout();
            this.SuspendLayout();
            // 
            // listBoxStationParts
            // 
            this.listBoxStationParts.FormattingEnabled = true;
            this.listBoxStationParts.Items.AddRange(new object[] {
            resources.GetString("listBoxStationParts.Items"),
            resources.GetString("listBoxStationParts.Items1")});
            resources.ApplyResources(this.listBoxStationParts, "listBoxStationParts");
            this.listBoxStationParts.Name = "listBoxStationParts";
            this.listBoxStationParts.SelectedIndexChanged += new System.EventHandler(this.listBoxStationParts_SelectedIndexChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.listBoxStationParts);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.listViewConveyorObjects);
            this.groupBox2.Controls.Add(this.buttonDown);
            this.groupBox2.Controls.Add(this.buttonUp);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // listViewConveyorObjects
            // 
            this.listViewConveyorObjects.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listViewConveyorObjects.GridLines = true;
            this.listViewConveyorObjects.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            ((System.Windows.Forms.ListViewItem)(resources.GetObject("listViewConveyorObjects.Items"))),
            ((System.Windows.Forms.ListViewItem)(resources.GetObject("listViewConveyorObjects.Items1"))),
            ((System.Windows.Forms.ListViewItem)(resources.GetObject("listViewConveyorObjects.Items2"))),
            ((System.Windows.Forms.ListViewItem)(resources.GetObject("listViewConveyorObjects.Items3")))});
            resources.ApplyResources(this.listViewConveyorObjects, "listViewConveyorObjects");
            this.listViewConveyorObjects.Name = "listViewConveyorObjects";
            this.listViewConveyorObjects.UseCompatibleStateImageBehavior = false;
            this.listViewConveyorObjects.View = System.Windows.Forms.View.Details;
            this.listViewConveyorObjects.SelectedIndexChanged += new System.EventHandler(this.listViewConveyorObjects_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // buttonDown
            // 
            resources.ApplyResources(this.buttonDown, "buttonDown");
            this.buttonDown.ForeColor = System.Drawing.Color.Transparent;
            this.buttonDown.Name = "buttonDown";
            // 
            // buttonUp
            // 
            resources.ApplyResources(this.buttonUp, "buttonUp");
            this.buttonUp.ForeColor = System.Drawing.Color.Transparent;
            this.buttonUp.Name = "buttonUp";
            // 
            // buttonRemove
            // 
            resources.ApplyResources(this.buttonRemove, "buttonRemove");
            this.buttonRemove.ForeColor = System.Drawing.Color.Transparent;
            this.buttonRemove.Name = "buttonRemove";
            // 
            // buttonAdd
            // 
            resources.ApplyResources(this.buttonAdd, "buttonAdd");
            this.buttonAdd.ForeColor = System.Drawing.Color.Transparent;
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.comboBoxWorkobjcts);
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // comboBoxWorkobjcts
            // 
            this.comboBoxWorkobjcts.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxWorkobjcts, "comboBoxWorkobjcts");
            this.comboBoxWorkobjcts.Name = "comboBoxWorkobjcts";
            this.comboBoxWorkobjcts.SelectedIndexChanged += new System.EventHandler(this.comboBoxWorkobjcts_SelectedIndexChanged);
            // 
            // comboBoxMechanicalUnits
            // 
            this.comboBoxMechanicalUnits.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxMechanicalUnits, "comboBoxMechanicalUnits");
            this.comboBoxMechanicalUnits.Name = "comboBoxMechanicalUnits";
            this.comboBoxMechanicalUnits.SelectedIndexChanged += new System.EventHandler(this.comboBoxMechanicalUnits_SelectedIndexChanged);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.comboBoxMechanicalUnits);
            resources.ApplyResources(this.groupBox5, "groupBox5");
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.TabStop = false;
            // 
            // buttonCnvAddPoints
            // 
            resources.ApplyResources(this.buttonCnvAddPoints, "buttonCnvAddPoints");
            this.buttonCnvAddPoints.Name = "buttonCnvAddPoints";
            this.buttonCnvAddPoints.UseVisualStyleBackColor = true;
            // 
            // groupBoxCnvAttachmentPoints
            // 
            resources.ApplyResources(this.groupBoxCnvAttachmentPoints, "groupBoxCnvAttachmentPoints");
            this.groupBoxCnvAttachmentPoints.Controls.Add(this.listViewObjectAssociation);
            this.groupBoxCnvAttachmentPoints.Controls.Add(this.buttonCnvRemovePoints);
            this.groupBoxCnvAttachmentPoints.Controls.Add(this.groupBox5);
            this.groupBoxCnvAttachmentPoints.Controls.Add(this.buttonCnvAddPoints);
            this.groupBoxCnvAttachmentPoints.Controls.Add(this.groupBox4);
            this.groupBoxCnvAttachmentPoints.Name = "groupBoxCnvAttachmentPoints";
            this.groupBoxCnvAttachmentPoints.TabStop = false;
            // 
            // listViewObjectAssociation
            // 
            resources.ApplyResources(this.listViewObjectAssociation, "listViewObjectAssociation");
            this.listViewObjectAssociation.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderCnvOffset,
            this.columnHeaderCnvInterval});
            this.listViewObjectAssociation.FullRowSelect = true;
            this.listViewObjectAssociation.GridLines = true;
            this.listViewObjectAssociation.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewObjectAssociation.HideSelection = false;
            this.listViewObjectAssociation.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            ((System.Windows.Forms.ListViewItem)(resources.GetObject("listViewObjectAssociation.Items"))),
            ((System.Windows.Forms.ListViewItem)(resources.GetObject("listViewObjectAssociation.Items1"))),
            ((System.Windows.Forms.ListViewItem)(resources.GetObject("listViewObjectAssociation.Items2")))});
            this.listViewObjectAssociation.Name = "listViewObjectAssociation";
            this.listViewObjectAssociation.UseCompatibleStateImageBehavior = false;
            this.listViewObjectAssociation.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderCnvOffset
            // 
            resources.ApplyResources(this.columnHeaderCnvOffset, "columnHeaderCnvOffset");
            // 
            // columnHeaderCnvInterval
            // 
            resources.ApplyResources(this.columnHeaderCnvInterval, "columnHeaderCnvInterval");
            // 
            // buttonCnvRemovePoints
            // 
            resources.ApplyResources(this.buttonCnvRemovePoints, "buttonCnvRemovePoints");
            this.buttonCnvRemovePoints.Name = "buttonCnvRemovePoints";
            this.buttonCnvRemovePoints.UseVisualStyleBackColor = true;
            // 
            // EditConveyorObjects
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxCnvAttachmentPoints);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.groupBox1);
            this.Name = "EditConveyorObjects";
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBoxCnvAttachmentPoints.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #region private functions
        private void Init()
        {

            // Each list is cleared before it is filled, so calling Init again through Reset shows
            // each part and unit once and drops the entries added since.
            UpdateListAvailableParts();
            UpdateListConveyorObjects();
            UpdateListAvailableMechUnits();
            // These run last, so they override any enabling done while
            // UpdateListAvailableMechUnits selected the first unit.
            buttonAdd.Enabled = false;
            buttonRemove.Enabled = false;
        }

        private void UpdateListAvailableParts()
        {
            listBoxStationParts.Items.Clear();
            Station station = Station.ActiveStation;

            // With no active station the part list stays empty.
            if (station == null)
                return;

            // find all parts in the station
            foreach (GraphicComponent gr in station.GraphicComponents)
            {
                Part part = gr as Part;

                // GraphicComponents can hold components that are not parts, and those are skipped.
                if (part == null)
                    continue;

                // parts that are already attached are not listed
                if (!AttachHandler.IsAttached(part))
                {
                    listBoxStationParts.Items.Add(part);

                }

            }

        }

        private void UpdateListConveyorObjects()
        {
            // After n adds the list holds n+1 entries and the view holds n rows, so view row i
            // matches list entry i+1.
            m_ListCnvObjects.Clear();
            listViewConveyorObjects.Items.Clear();
            ConveyorObjectsData cnvobj = new ConveyorObjectsData();
            // The entry added here has gc, wobj and mechUnit all null, so its Name getter would
            // throw if read.
            m_ListCnvObjects.Add(cnvobj);
            
            
        }

        private void UpdateListAvailableMechUnits()
        {
            comboBoxMechanicalUnits.Items.Clear();
            Station station = Station.ActiveStation;

            // With no active station the unit combo stays empty, and Add cannot be enabled.
            if (station == null)
                return;

            // find all mechanical units in the station
            // only add mech units with external base frame settings

            foreach (RsIrc5Controller controller in station.Irc5Controllers)
            {

                // The configuration is fetched once per controller and is then queried by unit
                // name for each of its units.
                VcConfigurationData configData = VcManager.GetConfigData(controller);              
                foreach (RsMechanicalUnit mu in controller.MechanicalUnits)
                {                    
                   RobBaseFrameType frameType = configData.GetMechUnitBaseFrameType(mu.Name);
                   if (frameType == RobBaseFrameType.ROB_BASEFRAME_EXTERNAL)
                   {
                       comboBoxMechanicalUnits.Items.Add(mu);
                   }                 
                }
                // This runs after each controller. Setting index 0 raises
                // comboBoxMechanicalUnits_SelectedIndexChanged, which loads the work objects for
                // that unit.
                if (comboBoxMechanicalUnits.Items.Count > 0)
                {
                    comboBoxMechanicalUnits.SelectedIndex = 0;
                }
            }

        }


        private void comboBoxMechanicalUnits_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The combo is cleared first so work objects from the previous unit do not remain. If
            // no unit is selected it stays empty.
            comboBoxWorkobjcts.Items.Clear();
            RsMechanicalUnit mu = comboBoxMechanicalUnits.SelectedItem as RsMechanicalUnit;
            if (mu == null)
                return;
            RsIrc5Controller controller = mu.Parent as RsIrc5Controller;


            // Work objects come from every task of the controller, not only from the task that
            // drives this unit.
            foreach (RsTask task in controller.Tasks)
            {

                // get all work objects of the task
                foreach(RsDataDeclaration ddel in task.DataDeclarations)
                {
                    RsWorkObject wobj = ddel as RsWorkObject;
                    //Remove wobj0 as users can not select it
                    if (wobj != null && wobj.Name != "wobj0")
                    {
                        // The work object itself is stored, so buttonAdd_Click can cast the
                        // selected item back to RsWorkObject.
                        comboBoxWorkobjcts.Items.Add(wobj);
                    }
                }


            }
            //select first of available workobjects
            if(comboBoxWorkobjcts.Items.Count>0 && listBoxStationParts.SelectedIndex >= 0)
            {
                comboBoxWorkobjcts.SelectedIndex = 0;
            
            }

            CheckButtonStatus();

        }

        #endregion

        #region Event Handlers

        private void listBoxConveyorObjects_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Deselecting the part means CheckButtonStatus leaves Add disabled.
            listBoxStationParts.ClearSelected();
            CheckButtonStatus();
        }

        private void listBoxStationParts_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            CheckButtonStatus();
        }

        private void comboBoxWorkobjcts_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            CheckButtonStatus();
        }

        private void CheckButtonStatus()
        {
            // Both buttons start disabled on every check; nothing in this method enables Remove.
            buttonAdd.Enabled = false;
            buttonRemove.Enabled = false;

            // All three selections are required. If any index is -1, such as when no work object
            // has been picked yet, Add stays disabled.
            if (listBoxStationParts.SelectedIndex >= 0
                && comboBoxMechanicalUnits.SelectedIndex >= 0
                && comboBoxWorkobjcts.SelectedIndex >= 0)
            {
                buttonAdd.Enabled = true;

            }

        }

        private void buttonAdd_Click(object sender, System.EventArgs e)
        {
            // The new entry is stored in m_ListCnvObjects, shown in the list view and marks the
            // dialog modified.
            ConveyorObjectsData cnvobj = new ConveyorObjectsData();
            // Add is enabled only when all three lists have a selection, and those lists hold
            // Part, RsMechanicalUnit and RsWorkObject items, so these casts receive objects of
            // those types.
            cnvobj.gc = listBoxStationParts.SelectedItem as GraphicComponent;
            cnvobj.mechUnit = comboBoxMechanicalUnits.SelectedItem as RsMechanicalUnit;
            cnvobj.wobj = comboBoxWorkobjcts.SelectedItem as RsWorkObject;

            m_ListCnvObjects.Add(cnvobj);
            // The row shows the part name and the work object name; the mechanical unit is not
            // shown.
            listViewConveyorObjects.Items.Add(new ListViewItem(new string[] { cnvobj.gc.Name, cnvobj.wobj.Name }));
            // Set through the property, not the field, so that ContentChanged fires.
            Modified = true;
        }
        #endregion

        private void listViewConveyorObjects_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Holds one pairing of part, work object and mechanical unit; the fields are public so
        /// that buttonAdd_Click can fill them.
        /// </summary>
        private class ConveyorObjectsData
        {
            public GraphicComponent gc;
            public RsWorkObject wobj;
            public RsMechanicalUnit mechUnit;

            /// <summary>
            /// Private, and reads gc.Name, so it needs gc to be set.
            /// </summary>
            string Name { get => gc.Name; }
        }
    }
}
