/*
 * Shows a watch list of dynamic properties and I/O signals of project objects during simulation,
 * and pauses the simulator when a checked row's break condition holds. Rows are added from a
 * context menu built from the active project's objects and their child smart components. Each row
 * keeps its object in Tag, with the entry name, type code and raw condition in sub-items. Handlers
 * on the watched objects send value changes through UpdateValue into CheckBreak, while
 * UpdateSubscriptions keeps those handlers matched to the distinct objects found in the rows. The
 * list is stored as XML in a project attribute when the project saves, and is rebuilt when a
 * project becomes active.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABBInternal.GUISupport;
using RobotStudio.API.Internal;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace RobotStudio.UI.Simulation
{
    /// <summary>
    /// Each row holds seven sub-items: 0 the shown condition, 1 the object name, 2 the property or
    /// signal name, 3 the current value, 4 the trace shown on a break, 5 the type code "DP" or
    /// "IO", and 6 the raw condition text. The view has only five columns, so sub-items 5 and 6 are
    /// hidden storage that FindItem, FindValueObject and SaveConfig read.
    /// </summary>
    public class SimulationWatchControl : UserControl
    {
        /// <summary>
        /// The project whose Saving event this control is attached to, kept so the handler can be
        /// detached when the active project changes or the control is disposed.
        /// </summary>
        private Project activeProject;
        /// <summary>
        /// Objects whose change events currently reach this control. Only UpdateSubscriptions adds
        /// or removes entries, so after each call it matches the distinct Tag objects of the rows.
        /// </summary>
        private List<ProjectObject> subscribedObjects = new List<ProjectObject>();
        /// <summary>
        /// Font restored on rows that are not at a break.
        /// </summary>
        private Font normalFont;
        /// <summary>
        /// Bold form of the list font, set on a row whose condition pauses the simulation.
        /// </summary>
        private Font boldFont;
        /// <summary>
        /// Last simulator state seen other than Starting, used to tell a fresh start from Stopped
        /// apart from other transitions.
        /// </summary>
        private SimulationState lastState;

        public SimulationWatchControl()
        {
            InitializeComponent();

            // These are static events, so they are detached in Dispose; while attached they keep
            // this control reachable.
            Project.ActiveProjectChanged += Project_ActiveProjectChanged;
            ProjectObject.ProjectObjectChanged += Project_ProjectObjectChanged;
            Simulator.StateChanged += Simulator_StateChanged;

            this.normalFont = this.listView1.Font;
            this.boldFont = new Font(this.normalFont, FontStyle.Bold);

            ListViewColumnSorter.Attach(this.listView1, 1, 2, 3);

            // An Undefined state is recorded as Stopped, so the first run after the control opens
            // is handled like a start from Stopped.
            this.lastState = Simulator.State;
            if (this.lastState == SimulationState.Undefined)
                this.lastState = SimulationState.Stopped;
        }

        private void Project_ActiveProjectChanged(object sender, EventArgs e)
        {
            this.listView1.Items.Clear();
            // With no rows left, the old project's objects lose this control's handlers.
            UpdateSubscriptions();

            // The Saving handler moves from the previous project to the new one, so only the
            // active project's save writes this list.
            if (this.activeProject != null)
                this.activeProject.Saving -= activeProject_Saving;

            this.activeProject = Project.ActiveProject;

            if (this.activeProject != null)
            {
                this.activeProject.Saving += activeProject_Saving;
                // LoadConfig runs after the rows were cleared, so rows from the previous project
                // never mix with the loaded ones.
                LoadConfig();
            }
        }

        private void activeProject_Saving(object sender, SavingProjectEventArgs e)
        {
            // Writes the rows into the project attribute when the project raises Saving, so the
            // XML is saved with it.
            SaveConfig();
        }

        private void Project_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
        {
            // Only objects that have rows are handled; CheckItems re-validates their rows, for
            // example dropping them once the object left the active project, without re-reading
            // values.
            if (this.subscribedObjects.Contains(e.ChangedObject))
                CheckItems(e.ChangedObject, false);
        }

        private void Simulator_StateChanged(object sender, EventArgs e)
        {
            // Any new state other than Resumed clears the break highlight and trace of every row.
            if (Simulator.State != SimulationState.Resumed)
            {
                foreach (ListViewItem item in this.listView1.Items)
                {
                    item.ForeColor = System.Drawing.Color.Black;
                    item.SubItems[4].Text = string.Empty;
                    item.Font = this.normalFont;

                    // Conditions are re-evaluated against current values only on a transition from
                    // Stopped to Running. valueChanged is false here, so a row with no condition
                    // cannot break; only a row whose condition already holds can.
                    if (Simulator.State == SimulationState.Running && lastState == SimulationState.Stopped)
                        CheckBreak(item, FindValue(item), false);
                }
            }

            // Starting is not recorded, so the sequence Stopped, Starting, Running still reads as
            // a start from Stopped when the Running event arrives.
            if (Simulator.State != SimulationState.Starting)
                lastState = Simulator.State;
        }

        #region Save & Load

        private void LoadConfig()
        {
            // With no SimulationWatch attribute on the project, nothing is loaded and the list
            // stays empty.
            if (this.activeProject.Attributes.ContainsAttributeKey("SimulationWatch"))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(this.activeProject.Attributes["SimulationWatch"]);
                XmlNodeList nodes = doc.SelectNodes("SimulationWatch/Watch");
                foreach (XmlElement node in nodes)
                {
                    // Entries whose stored unique id no longer resolves to an object are skipped,
                    // so they drop out of the list and out of the next save.
                    ProjectObject obj = this.activeProject.GetObjectFromUniqueId(node.GetAttribute("object"));
                    if (obj != null)
                    {
                        // Rebuilds the seven sub-items in the same layout watchItem_Click uses,
                        // leaving the value and trace empty for CheckItems to fill.
                        ListViewItem lvi = new ListViewItem(new string[] { "", obj.Name, node.GetAttribute("id"), "", "", node.GetAttribute("type"), node.GetAttribute("condition") });
                        lvi.Tag = obj;
                        // The flag was written with bool.ToString, so it reads back from True or
                        // False.
                        lvi.Checked = Convert.ToBoolean(node.GetAttribute("break"));
                        this.listView1.Items.Add(lvi);
                        UpdateConditionText(lvi);
                    }
                }
                // A null object makes CheckItems visit every row: it drops rows whose property or
                // signal is gone, fills in the values and subscribes to the remaining objects.
                CheckItems(null, true);
            }
        }

        private void SaveConfig()
        {
            // Builds a SimulationWatch root with one Watch element per row, holding the object's
            // unique id, entry name, type code, checked flag and raw condition. This is the format
            // LoadConfig reads back.
            XmlDocument doc = new XmlDocument();
            XmlElement e = doc.CreateElement("SimulationWatch");
            doc.AppendChild(e);
            foreach (ListViewItem item in this.listView1.Items)
            {
                XmlElement i = doc.CreateElement("Watch");
                i.SetAttribute("object", ((ProjectObject)item.Tag).UniqueId);
                i.SetAttribute("id", item.SubItems[2].Text);
                i.SetAttribute("type", item.SubItems[5].Text);
                i.SetAttribute("break", item.Checked.ToString());
                i.SetAttribute("condition", item.SubItems[6].Text);
                e.AppendChild(i);
            }
            this.activeProject.Attributes.Add("SimulationWatch", doc.OuterXml);
        }

        #endregion

        #region About the listView

        private void listView1_MouseDown(object sender, MouseEventArgs e)
        {
            // Only the right button opens the menu, which is shown at the click point relative to
            // the list.
            if (e.Button == MouseButtons.Right)
                this.contextMenuStrip1.Show(this.listView1, e.Location);
        }

        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Delete needs at least one selected row. Condition needs exactly one row whose value
            // type is a value type or string, because CheckBreak converts the condition text to
            // that type.
            this.deleteToolStripMenuItem.Enabled = (this.listView1.SelectedItems.Count > 0);
            this.conditionToolStripMenuItem.Enabled = false;
            if (this.listView1.SelectedItems.Count == 1)
            {
                Type t = FindValueType(this.listView1.SelectedItems[0]);
                if (t != null && (t.IsValueType || t == typeof(string)))
                    this.conditionToolStripMenuItem.Enabled = true;
            }
        }

        private void listView1_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Toggling the check box re-evaluates the row with valueChanged false. Unchecking
            // clears any highlight; checking can only highlight a row whose condition already
            // holds.
            object value = FindValue(e.Item);
            CheckBreak(e.Item, value, false);
        }

        private void listView1_KeyDown(object sender, KeyEventArgs e)
        {
            // The Delete key goes through the menu item, so the key and the menu share one removal
            // path.
            if (e.KeyCode == Keys.Delete)
                this.deleteToolStripMenuItem.PerformClick();
        }

        #endregion

        #region Context menu

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in this.listView1.SelectedItems)
                this.listView1.Items.Remove(item);
            // Once the rows are gone, objects with no remaining row lose this control's handlers.
            UpdateSubscriptions();
        }

        private void conditionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The menu item is enabled only when exactly one row is selected, so index 0 is that
            // row.
            ListViewItem lvi = this.listView1.SelectedItems[0];
            BreakCondition bc = new BreakCondition();
            bc.VariableName = lvi.SubItems[2].Text;
            bc.VariableType = FindValueType(lvi);
            bc.VariableQuantity = FindValueQuantity(lvi);
            bc.Condition = lvi.SubItems[6].Text;
            // Only an OK result stores the new condition. The shown text is then rebuilt and the
            // row re-evaluated with valueChanged false, so a condition that already holds breaks
            // at once while running.
            if (DialogBox.Show(this, bc) == DialogResult.OK)
            {
                lvi.SubItems[6].Text = bc.Condition;
                UpdateConditionText(lvi);
                CheckBreak(lvi, FindValue(lvi), false);
            }
        }

        private void UpdateConditionText(ListViewItem lvi)
        {
            string condStr = lvi.SubItems[6].Text;
            lvi.Text = condStr;

            // For a property with a quantity, the third part of the condition is stored in SI. It
            // is shown converted to the active display unit, followed by the unit's display name.
            BuiltinQuantity quantity = FindValueQuantity(lvi);
            if (quantity != BuiltinQuantity.None)
            {
                // Splitting into at most three parts keeps any spaces inside the value. A
                // condition with fewer than three parts is shown unchanged.
                string[] condParts = condStr.Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (condParts.Length > 2)
                {
                    double value = Convert.ToDouble(condParts[2]);
                    MeasuringUnit unit = ABB.Robotics.RobotStudio.Quantity.GetBuiltinQuantity(quantity).ActiveMeasuringUnit;
                    condParts[2] = unit.ConvertFromSIToDisplayString(value) + " " + unit.DisplayName;
                    lvi.Text = string.Join(" ", condParts);
                }
            }
        }

        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The Add menu is rebuilt each time it opens from the active project, so it lists only
            // entries not yet watched. With nothing to offer, it is disabled.
            FillDropDown(this.addToolStripMenuItem, Project.ActiveProject);
            this.addToolStripMenuItem.Enabled = (this.addToolStripMenuItem.DropDownItems.Count > 0);
        }

        private void tsi_DropDownOpening(object sender, EventArgs e)
        {
            ToolStripMenuItem tsi = (ToolStripMenuItem)sender;
            // Smart component submenus are filled only when opened, from the component held in
            // Tag.
            FillDropDown(tsi, tsi.Tag as ProjectObject);
        }

        /// <summary>
        /// Fills one menu level for an object. First come its unwatched dynamic properties and IO
        /// signals, with an Add all item on top when there is any. Then come one submenu per child
        /// smart component, and a separator goes between the two groups only when both exist.
        /// </summary>
        private void FillDropDown(ToolStripMenuItem parentItem, ProjectObject parentObj)
        {
            // Clear
            parentItem.DropDownItems.Clear();

            // DynamicProperty
            IHasDynamicProperties ihp = parentObj as IHasDynamicProperties;
            if (ihp != null)
            {
                foreach (DynamicProperty dp in ihp.Properties)
                {
                    // FindItem checks the name and type code against the existing rows of this
                    // object, so an entry already watched is not offered again.
                    if (FindItem(parentObj, dp.Name, "DP") == null)
                    {
                        ToolStripMenuItem tsi = new ToolStripMenuItem(dp.Name);
                        tsi.Tag = dp;
                        tsi.Click += watchItem_Click;
                        parentItem.DropDownItems.Add(tsi);
                    }
                }
            }

            // IOSignal
            IHasIOSignals ihs = parentObj as IHasIOSignals;
            if (ihs != null)
            {
                foreach (IOSignal s in ihs.IOSignals)
                {
                    if (FindItem(parentObj, s.Name, "IO") == null)
                    {
                        ToolStripMenuItem tsi = new ToolStripMenuItem(s.Name);
                        tsi.Tag = s;
                        tsi.Click += watchItem_Click;
                        parentItem.DropDownItems.Add(tsi);
                    }
                }
            }

            // "All" item
            if (parentItem.DropDownItems.Count > 0)
            {
                // Inserted at index 0 after the leaf items were added, so it sits above them and
                // allItem_Click can walk down from it.
                ToolStripMenuItem tsi = new ToolStripMenuItem(SimulationResource.AddAll);
                tsi.Tag = parentObj;
                tsi.Click += allItem_Click;
                parentItem.DropDownItems.Insert(0, tsi);
            }

            // SmartComponent
            int count = parentItem.DropDownItems.Count;
            // count marks where the leaf items and Add all end; the separator is later inserted at
            // this index.
            IHasGraphicComponents ihg = parentObj as IHasGraphicComponents;
            SmartComponent sc = parentObj as SmartComponent;
            // Children of a protected smart component are not offered.
            if (ihg != null && (sc == null || !sc.IsProtected))
            {
                foreach (GraphicComponent gc in ihg.GraphicComponents)
                    if (gc is SmartComponent)
                    {
                        ToolStripMenuItem tsi = new ToolStripMenuItem(gc.Name);
                        tsi.Tag = gc;
                        // An empty placeholder item makes the entry show as a submenu;
                        // FillDropDown clears it when the submenu opens.
                        tsi.DropDownItems.Add("");
                        tsi.DropDownOpening += tsi_DropDownOpening;
                        parentItem.DropDownItems.Add(tsi);
                    }
            }
            // Example: two properties plus Add all give count 3, and one child smart component
            // raises the total to 4, so a separator goes in at index 3. With count 0 there is no
            // separator, so a menu of only submenus has none.
            if (count > 0 && parentItem.DropDownItems.Count > count)
                parentItem.DropDownItems.Insert(count, new ToolStripSeparator());
        }

        private void allItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsiAll = (ToolStripMenuItem)sender;
            // The owner is the menu level FillDropDown built, with this item first.
            ToolStripMenuItem tsiOwner = (ToolStripMenuItem)tsiAll.OwnerItem;
            foreach (ToolStripItem tsi in tsiOwner.DropDownItems)
            {
                if (tsi != tsiAll)
                {
                    // Clicking stops at the separator, so only the property and signal items are
                    // triggered and the smart component submenus are left alone. A level without a
                    // separator holds only leaf items anyway.
                    if (tsi is ToolStripSeparator)
                        break;
                    else
                        tsi.PerformClick();
                }
            }
        }

        /// <summary>
        /// Tag holds the picked DynamicProperty or IOSignal. A new row is built with the parent
        /// object in Tag and the matching type code, and then its value is read and its object
        /// subscribed. A Tag of any other kind adds nothing.
        /// </summary>
        private void watchItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            ListViewItem lvi = null;
            ProjectObject obj = null;

            DynamicProperty dp = item.Tag as DynamicProperty;
            if (dp != null)
            {
                obj = dp.Parent;
                lvi = new ListViewItem(new string[] { "", obj.Name, dp.Name, "", "", "DP", "" });
            }

            IOSignal io = item.Tag as IOSignal;
            if (io != null)
            {
                obj = io.Parent;
                lvi = new ListViewItem(new string[] { "", obj.Name, io.Name, "", "", "IO", "" });
            }

            if (lvi == null)
                return;

            lvi.Tag = obj;
            this.listView1.Items.Add(lvi);

            // A new row starts unchecked, so this only fills the value column and leaves the row
            // in normal style.
            if (dp != null)
                UpdateValue(dp, false);
            else if (io != null)
                UpdateValue(io, false);

            // The parent object gets handlers here if it had no row before.
            UpdateSubscriptions();
        }
        #endregion

        /// <summary>
        /// This and the signal value handler are the only callers that pass valueChanged true,
        /// which is the only way a row with no condition can break.
        /// </summary>
        private void ihp_PropertyValueChanged(object sender, DynamicPropertyChangedEventArgs e)
        {
            UpdateValue(e.Property, true);
        }

        private void ihs_IOSignalValueChanged(object sender, IOSignalChangedEventArgs e)
        {
            UpdateValue(e.Signal, true);
        }

        /// <summary>
        /// A change to the property itself re-validates its object's rows, then refreshes its own
        /// row without counting as a value change.
        /// </summary>
        private void ihp_PropertyChanged(object sender, DynamicPropertyChangedEventArgs e)
        {
            CheckItems((ProjectObject)sender, false);
            UpdateValue(e.Property, false);
        }

        private void ihs_IOSignalChanged(object sender, IOSignalChangedEventArgs e)
        {
            CheckItems((ProjectObject)sender, false);
            UpdateValue(e.Signal, false);
        }

        /// <summary>
        /// Adding or removing signals can leave rows pointing at nothing, so every row of the
        /// owning object is re-validated and its value reloaded.
        /// </summary>
        private void IOSignals_Changed(object sender, CollectionChangedEventArgs e)
        {
            CheckItems(((IOSignalCollection)sender).Parent, true);
        }

        private void Properties_Changed(object sender, CollectionChangedEventArgs e)
        {
            CheckItems(((DynamicPropertyCollection)sender).Parent, true);
        }

        private void UpdateSubscriptions()
        {
            // Collects each distinct Tag object once, so an object with several rows gets one set
            // of handlers.
            List<ProjectObject> objects = new List<ProjectObject>();
            foreach (ListViewItem item in this.listView1.Items)
            {
                ProjectObject obj = item.Tag as ProjectObject;
                if (!objects.Contains(obj))
                    objects.Add(obj);
            }

            // adding
            foreach (ProjectObject po in objects)
            {
                // Only objects not yet in subscribedObjects get handlers, so repeated calls never
                // attach a handler twice.
                if (!this.subscribedObjects.Contains(po))
                {
                    // has dynprop
                    IHasDynamicProperties ihave = po as IHasDynamicProperties;
                    if (ihave != null)
                    {
                        // watch changes
                        ihave.PropertyValueChanged += ihp_PropertyValueChanged;
                        ihave.PropertyChanged += ihp_PropertyChanged;
                        ihave.Properties.Changed += Properties_Changed;
                    }

                    // has io
                    IHasIOSignals ihas = po as IHasIOSignals;
                    if (ihas != null)
                    {
                        // watch changes
                        ihas.IOSignalValueChanged += ihs_IOSignalValueChanged;
                        ihas.IOSignalChanged += ihs_IOSignalChanged;
                        ihas.IOSignals.Changed += IOSignals_Changed;
                    }

                    subscribedObjects.Add(po);
                }
            }

            // removing
            foreach (ProjectObject po in this.subscribedObjects.ToArray())
            {
                // The loop runs over a copy, so entries can be removed from subscribedObjects
                // inside it. Each object that no longer has any row loses every handler added
                // above.
                if (!objects.Contains(po))
                {
                    // has dynprop
                    IHasDynamicProperties ihave = po as IHasDynamicProperties;
                    if (ihave != null)
                    {
                        // stop watching changes
                        ihave.PropertyValueChanged -= ihp_PropertyValueChanged;
                        ihave.PropertyChanged -= ihp_PropertyChanged;
                        ihave.Properties.Changed -= Properties_Changed;
                    }

                    // has io
                    IHasIOSignals ihas = po as IHasIOSignals;
                    if (ihas != null)
                    {
                        // stop watching changes
                        ihas.IOSignalValueChanged -= ihs_IOSignalValueChanged;
                        ihas.IOSignalChanged -= ihs_IOSignalChanged;
                        ihas.IOSignals.Changed -= IOSignals_Changed;
                    }
                    this.subscribedObjects.Remove(po);
                }
            }
        }

        /// <summary>
        /// A null changedObj applies to every row; otherwise only that object's rows are handled.
        /// Rows whose object left the active project, or whose entry can no longer be found, are
        /// removed. The rest get their name column refreshed and, with updateValues, their value
        /// re-read.
        /// </summary>
        private void CheckItems(ProjectObject changedObj, bool updateValues)
        {
            List<ListViewItem> toRemove = new List<ListViewItem>();
            foreach (ListViewItem lvi in this.listView1.Items)
            {
                ProjectObject obj = lvi.Tag as ProjectObject;
                if (changedObj == null || obj == changedObj)
                {
                    // inside a project?
                    if (obj.ContainingProject != Project.ActiveProject)
                    {
                        // Such a row skips the lookup and the rename, since it is removed anyway.
                        toRemove.Add(lvi);
                        continue;
                    }

                    // parent exists?
                    object valueObj = FindValueObject(lvi);
                    if (valueObj == null)
                        toRemove.Add(lvi);
                    // update?
                    else if (updateValues)
                        UpdateValue(valueObj, false);

                    // update name?
                    lvi.SubItems[1].Text = obj.Name;
                }
            }

            // Removal waits until after the loop because the item collection cannot change while
            // it is being enumerated.
            foreach (ListViewItem item in toRemove)
                if (this.listView1.Items.Contains(item))
                    this.listView1.Items.Remove(item);

            // Objects whose last row was removed lose their handlers here.
            UpdateSubscriptions();
        }

        /// <summary>
        /// Linear search matching the object reference, entry name and type code; returns the first
        /// match, or null.
        /// </summary>
        private ListViewItem FindItem(ProjectObject obj, string id, string type)
        {
            foreach (ListViewItem item in this.listView1.Items)
                if (obj == item.Tag && id == item.SubItems[2].Text && type == item.SubItems[5].Text)
                    return item;
            return null;
        }

        private Type FindValueType(ListViewItem lvi)
        {
            object valueObj = FindValueObject(lvi);
            if (valueObj is DynamicProperty)
            {
                return ((DynamicProperty)valueObj).ValueType;
            }
            else if (valueObj is IOSignal)
            {
                // A signal's type comes from its current value at runtime, while a property
                // reports its declared value type.
                return ((IOSignal)valueObj).Value.GetType();
            }
            return null;
        }

        private BuiltinQuantity FindValueQuantity(ListViewItem lvi)
        {
            object valueObj = FindValueObject(lvi);
            string quantity;
            // The Quantity attribute text is parsed as a BuiltinQuantity name. IO signals, and
            // properties without that attribute, give None.
            if (valueObj is DynamicProperty && ((DynamicProperty)valueObj).Attributes.TryGetValue(KnownAttributeKey.Quantity, out quantity))
                return (BuiltinQuantity)Enum.Parse(typeof(BuiltinQuantity), quantity);
            return BuiltinQuantity.None;
        }

        private object FindValue(ListViewItem lvi)
        {
            object valueObj = FindValueObject(lvi);
            if (valueObj is DynamicProperty)
            {
                return ((DynamicProperty)valueObj).Value;
            }
            else if (valueObj is IOSignal)
            {
                return ((IOSignal)valueObj).Value;
            }
            return null;
        }

        private object FindValueObject(ListViewItem lvi)
        {
            // The hidden type code chooses which collection of the Tag object is searched by entry
            // name. An unknown code, or a Tag without that collection, gives null.
            switch (lvi.SubItems[5].Text)
            {
                case "DP":
                    {
                        IHasDynamicProperties ihas = lvi.Tag as IHasDynamicProperties;
                        if (ihas == null)
                            break;
                        return ihas.Properties[lvi.SubItems[2].Text];
                    }
                case "IO":
                    {
                        IHasIOSignals ihas = lvi.Tag as IHasIOSignals;
                        if (ihas == null)
                            break;
                        return ihas.IOSignals[lvi.SubItems[2].Text];
                    }
            }
            return null;
        }

        private void UpdateValue(object valueObj, bool valueChanged)
        {
            // Routes to the typed overload; any other kind of object is ignored.
            if (valueObj is DynamicProperty)
            {
                UpdateValue((DynamicProperty)valueObj, valueChanged);
            }
            else if (valueObj is IOSignal)
            {
                UpdateValue((IOSignal)valueObj, valueChanged);
            }
        }

        private void UpdateValue(DynamicProperty prop, bool valueChanged)
        {
            // Finds the row through the property's parent and name; a property with no row is
            // ignored.
            ListViewItem lvi = FindItem(prop.Parent, prop.Name, "DP");
            if (lvi != null)
            {
                // The value column shows the property's display text, while CheckBreak gets the
                // raw value.
                lvi.SubItems[3].Text = prop.DisplayValue;
                CheckBreak(lvi, prop.Value, valueChanged);
            }
        }

        private void UpdateValue(IOSignal signal, bool valueChanged)
        {
            ListViewItem lvi = FindItem(signal.Parent, signal.Name, "IO");
            if (lvi != null)
            {
                // A signal's value is shown through Convert.ToString.
                lvi.SubItems[3].Text = Convert.ToString(signal.Value);
                CheckBreak(lvi, signal.Value, valueChanged);
            }
        }

        /// <summary>
        /// Decides whether a row's break fires. An unchecked row never fires, a row with no
        /// condition fires only on a value change, and a row with a condition fires when it holds
        /// for newValue. A row that does not fire is reset to normal style; a firing row pauses the
        /// simulation only while Running.
        /// </summary>
        private void CheckBreak(ListViewItem lvi, object newValue, bool valueChanged)
        {
            bool eval = false;
            if (lvi.Checked)
            {
                // evaluate
                string condStr = lvi.SubItems[6].Text;
                if (string.IsNullOrEmpty(condStr))
                {
                    // without condition
                    eval = valueChanged;
                }
                else
                {
                    // with condition
                    try
                    {
                        // A condition reads as three space-separated parts: a name, an operator
                        // and a value, which keeps any spaces of its own. Only the operator and
                        // value are used, and the value is stored in SI units.
                        string[] condParts = condStr.Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                        string op = condParts[1];
                        // The value text is converted to the runtime type of newValue. A null
                        // value, fewer than three parts or text that cannot be converted throws,
                        // and the catch below leaves eval false.
                        object rightValue = Convert.ChangeType(condParts[2], newValue.GetType());
                        // A string is not read as a number; its "=" and "!=" compare the values.
                        double leftNumber = newValue is string ? double.NaN : Convert.ToDouble(newValue);
                        // NaN makes every <, <=, > and >= comparison false for string values.
                        double rightNumber = newValue is string ? double.NaN : Convert.ToDouble(rightValue);

                        if (op == "=")
                        {
                            BuiltinQuantity quantity = FindValueQuantity(lvi);
                            // For Length, = accepts the half-open band from right minus 0.012 up
                            // to right plus 0.012. With right 0.5, a value of 0.51 matches and
                            // 0.52 does not.
                            if (quantity == BuiltinQuantity.Length)
                                eval = (leftNumber >= rightNumber - 0.012 && leftNumber < rightNumber + 0.012);
                            else
                                eval = object.Equals(newValue, rightValue);
                        }
                        else if (op == "!=")
                        {
                            BuiltinQuantity quantity = FindValueQuantity(lvi);
                            // This is the exact complement of the = band, so every length matches
                            // exactly one of = and !=.
                            if (quantity == BuiltinQuantity.Length)
                                eval = (leftNumber < rightNumber - 0.012 || leftNumber >= rightNumber + 0.012);
                            else
                                eval = !object.Equals(newValue, rightValue);
                        }
                        else if (op == "<")
                        {
                            eval = (leftNumber < rightNumber);
                        }
                        else if (op == "<=")
                        {
                            eval = (leftNumber <= rightNumber);
                        }
                        else if (op == ">")
                        {
                            eval = (leftNumber > rightNumber);
                        }
                        else if (op == ">=")
                        {
                            eval = (leftNumber >= rightNumber);
                        }
                    }
                    catch
                    {
                        // skip
                    }
                }
            }

            // An unknown operator also leaves eval false and ends here.
            if (!eval)
            {
                // no break
                lvi.ForeColor = System.Drawing.Color.Black;
                lvi.Font = this.normalFont;
                lvi.SubItems[4].Text = string.Empty;
                return;
            }

            // should stop?
            if (Simulator.State == SimulationState.Running)
            {
                // Pauses without waiting, then marks the row red and bold and stores the trace.
                // When eval holds but the simulation is not Running, the row keeps its current
                // look.
                Simulator.PauseAsync();
                lvi.ForeColor = System.Drawing.Color.Red;
                lvi.Font = this.boldFont;

                // The trace lists the smart component context after its first entry: each signal
                // or property as parent/name (value), other entries as their string, all joined by
                // " <- ". A non-empty trace also gets a leading " <- ".
                string callstack = string.Join(" <- ", from obj in ApiServices.Modeling.SmartComponent.Context.Skip(1)
                                                       let io = obj as IOSignal
                                                       let dp = obj as DynamicProperty
                                                       select
                                                         io != null
                                                         ? string.Format("{0}/{1} ({2})", io.Parent, io.Name, io.Value)
                                                         : (dp != null
                                                            ? string.Format("{0}/{1} ({2})", dp.Parent, dp.Name, dp.Value)
                                                            : obj as string));
                if (!string.IsNullOrEmpty(callstack))
                    callstack = " <- " + callstack;
                lvi.SubItems[4].Text = callstack;

                // When the control is hosted in a tool window, that window's tab is made active.
                ToolWindow tw = (ToolWindow)UIEnvironment.Windows[this];
                if (tw != null)
                    tw.ActiveTab = true;
            }
        }

        #region Designer

        private System.ComponentModel.IContainer components = null;
        private ListView listView1;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem addToolStripMenuItem;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private ToolStripMenuItem conditionToolStripMenuItem;
        private ColumnHeader columnHeader5;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches the static events and the active project's Saving handler attached
                // earlier.
                Project.ActiveProjectChanged -= Project_ActiveProjectChanged;
                ProjectObject.ProjectObjectChanged -= Project_ProjectObjectChanged;
                Simulator.StateChanged -= Simulator_StateChanged;
                if (this.activeProject != null)
                    this.activeProject.Saving -= activeProject_Saving;
                // With no rows left, the watched objects' handlers are detached too.
                this.listView1.Items.Clear();
                UpdateSubscriptions();
            }
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a details-view list with check boxes and five columns whose text
        /// comes from resources, plus the Add, Delete and Condition context menu items wired to the
        /// handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimulationWatchControl));
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.conditionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.AutoArrange = false;
            this.listView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listView1.CheckBoxes = true;
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5});
            resources.ApplyResources(this.listView1, "listView1");
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.Name = "listView1";
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listView1_ItemChecked);
            this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            this.listView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView1_KeyDown);
            this.listView1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listView1_MouseDown);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // columnHeader3
            // 
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            // 
            // columnHeader4
            // 
            resources.ApplyResources(this.columnHeader4, "columnHeader4");
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.conditionToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // addToolStripMenuItem
            // 
            this.addToolStripMenuItem.Name = "addToolStripMenuItem";
            resources.ApplyResources(this.addToolStripMenuItem, "addToolStripMenuItem");
            // 
            // deleteToolStripMenuItem
            // 
            resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // conditionToolStripMenuItem
            // 
            resources.ApplyResources(this.conditionToolStripMenuItem, "conditionToolStripMenuItem");
            this.conditionToolStripMenuItem.Name = "conditionToolStripMenuItem";
            this.conditionToolStripMenuItem.Click += new System.EventHandler(this.conditionToolStripMenuItem_Click);
            // 
            // columnHeader5
            // 
            resources.ApplyResources(this.columnHeader5, "columnHeader5");
            // 
            // SimulationWatchControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listView1);
            this.Name = "SimulationWatchControl";
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
