// Stand-in for the host application: the main window (ribbon as tool strips, object browser, tool area, documents, dock, status bar, output, file menu).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CM = System.ComponentModel;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using Sel = ABB.Robotics.RobotStudio.Selection.SelectedObjects;
using Win = ABB.Robotics.RobotStudio.Environment.Window;

namespace ABB.Robotics.RobotStudio
{
    public class HostWindow : Form
    {
        /// <summary>
        /// Only the groups of this one ribbon tab are laid out, plus registered controls that no
        /// group holds under "Other", whereas the real host shows several ribbon tabs.
        /// </summary>
        const string Tab = "Simulation";
        static readonly Dictionary<string, string[]> PopupButtons = new Dictionary<string, string[]>
        {
            ["GallerySimulationPlay"] = new[] { "SimulationPlay", "SimulationRecord", "SimulationRecordCollada" },
            ["MenuSimulationLogic"] = new[] { "StationEditor" },
        };

        readonly FlowLayoutPanel ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(2) };
        readonly Label tabLabel = new Label { Text = Tab, AutoSize = true, Padding = new Padding(6), Margin = new Padding(2, 4, 8, 2) };
        readonly TreeView tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        readonly PropertyGrid props = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, HelpVisible = false };
        readonly Panel toolArea = new Panel { Dock = DockStyle.Left, Width = 320, Visible = false, BorderStyle = BorderStyle.FixedSingle };
        readonly Panel toolBody = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        readonly Label toolCaption = new Label { Dock = DockStyle.Top, Height = 24, TextAlign = ContentAlignment.MiddleLeft };
        readonly Button apply = new Button { Text = "Apply", AutoSize = true }, close = new Button { Text = "Close", AutoSize = true };
        readonly TabControl documents = new TabControl { Dock = DockStyle.Fill };
        readonly TabControl dock = new TabControl { Dock = DockStyle.Right, Width = 340 };
        readonly ListBox output = new ListBox { Dock = DockStyle.Bottom, Height = 150, HorizontalScrollbar = true, IntegralHeight = false };
        readonly ListBox graphics = new ListBox { Dock = DockStyle.Bottom, Height = 200, HorizontalScrollbar = true, IntegralHeight = false };
        readonly StatusStrip status = new StatusStrip();
        readonly ToolStripStatusLabel progressText = new ToolStripStatusLabel { Visible = false };
        readonly ToolStripProgressBar progressBar = new ToolStripProgressBar { Style = ProgressBarStyle.Marquee, Visible = false };
        readonly Timer simTimer = new Timer();
        readonly Stopwatch idleClock = Stopwatch.StartNew();
        readonly Dictionary<Win, TabPage> pages = new Dictionary<Win, TabPage>();
        readonly List<Action> ribbonUnhook = new List<Action>();
        ToolControlBase shownTool;
        string path;
        bool ribbonDirty = true, treeDirty = true, propsDirty, selecting;

        public HostWindow()
        {
            Text = "Station host (stand-in)";
            Size = new Size(1380, 880);
            StartPosition = FormStartPosition.CenterScreen;
            UIEnvironment.MainWindow = this;
            tabLabel.Font = new Font(Font, FontStyle.Bold);
            status.Font = Font;   // the panes measured their width with the default font

            // Layout: the last added control docks first.
            var center = new Panel { Dock = DockStyle.Fill };
            center.Controls.Add(documents);
            center.Controls.Add(new Splitter { Dock = DockStyle.Bottom });
            center.Controls.Add(output);
            var browser = new SplitContainer { Dock = DockStyle.Left, Width = 500 };
            browser.SplitterDistance = 240;
            browser.Panel1.Controls.Add(tree);
            browser.Panel2.Controls.Add(props);
            var toolButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            toolButtons.Controls.Add(close);
            toolButtons.Controls.Add(apply);
            toolArea.Controls.Add(toolBody);
            toolArea.Controls.Add(toolButtons);
            toolArea.Controls.Add(toolCaption);
            Controls.Add(center);
            Controls.Add(new Splitter { Dock = DockStyle.Right });
            Controls.Add(dock);
            Controls.Add(toolArea);
            Controls.Add(browser);
            Controls.Add(ribbon);
            Controls.Add(status);
            Controls.Add(BuildMenu());
            documents.TabPages.Add(new TabPage("View") { Controls = { new GraphicControl { Dock = DockStyle.Fill, BackColor = Color.White }, graphics } });
            documents.ContextMenuStrip = dock.ContextMenuStrip = TabMenu();

            // Ribbon: rebuilt on idle after a control is registered or a group changes.
            CommandBarControl.ControlRegistered += (s, e) => ribbonDirty = true;
            var simTab = UIEnvironment.RibbonTabs[Tab];
            simTab.Changed += (s, e) => Ui(() => tabLabel.BackColor = simTab.Flash ? Color.Orange : SystemColors.Control);
            var viewer = CommandBarButton.FromID("FileSaveAsViewer");
            viewer.UpdateCommandUI += (s, e) => e.Enabled = Station.ActiveStation != null;
            viewer.ExecuteCommand += (s, e) => SaveViewer();

            // Object browser and selection.
            tree.AfterSelect += (s, e) => { if (!selecting) Select(e.Node?.Tag); };
            Sel.SelectionChanged += (s, e) => { if (!selecting) Ui(FollowSelection); };
            ProjectObject.ProjectObjectChanged += (s, e) =>
            {
                if (e.ChangeType == ProjectObjectChangeType.UpdateState) propsDirty |= e.ChangedObject == props.SelectedObject;
                else treeDirty = true;
            };
            Project.ActiveProjectChanged += (s, e) => Ui(() => { ToolControlManager.CloseActiveTool(); Select(null); treeDirty = true; UpdateTitle(); });
            foreach (var t in new[] { typeof(DynamicProperty), typeof(IOSignal) }) CM.TypeDescriptor.AddProvider(new ValueAsText(t), t);

            // Tool area.
            ToolControlManager.ToolShown += (s, e) => Ui(() => ShowTool((ToolControlBase)s));
            ToolControlManager.ToolClosed += (s, e) => Ui(() => { if (s == shownTool) HideTool(); });
            apply.Click += (s, e) => Run(() => ToolControlManager.ApplyActiveTool());
            close.Click += (s, e) => Run(ToolControlManager.CloseActiveTool);

            // Windows, status bar, output, options.
            foreach (var w in UIEnvironment.Windows) SyncWindow(w);
            UIEnvironment.Windows.WindowAdded += w => Ui(() => SyncWindow(w));
            UIEnvironment.Windows.WindowChanged += w => Ui(() => SyncWindow(w));
            UIEnvironment.Windows.WindowRemoved += w => Ui(() => RemoveWindow(w));
            UIEnvironment.Windows.WindowActivated += w => Ui(() => { SyncWindow(w); if (pages.TryGetValue(w, out var p) && p.Parent is TabControl tc) tc.SelectedTab = p; });
            UIEnvironment.StatusBar.Panes.CollectionChanged += (s, e) => Ui(BuildStatus);
            ProgressPane.Changed += (s, e) => Ui(() =>
            {
                progressText.Text = ProgressPane.Text;
                progressText.Visible = progressBar.Visible = ProgressPane.Visible;
            });
            BuildStatus();
            foreach (var m in Logger.Messages.ToList()) AddOutput(m);
            Logger.MessageAdded += m => Ui(() => AddOutput(m));
            // Shown after the requesting command has returned (and closed its undo step).
            ApplicationMenu.OptionsPageRequested += page => { if (IsHandleCreated && !IsDisposed) BeginInvoke(new Action(() => ShowOptions(page))); };

            // Idle refresh (throttled) and the simulation clock.
            Application.Idle += OnIdle;
            FormClosed += (s, e) => { Application.Idle -= OnIdle; simTimer.Stop(); };
            simTimer.Interval = System.Math.Max(10, (int)Simulator.TimeStep);
            simTimer.Tick += (s, e) => { if (Simulator.State == SimulationState.Running) Run(Simulator.AdvanceStep); };
            simTimer.Start();
        }

        public void OpenStation(string file)
        {
            try
            {
                var station = StationFile.Load(file);
                path = file;
                Project.ActiveProject = station;
                Logger.AddMessage("Station opened: " + Path.GetFullPath(file));
            }
            catch (Exception ex)
            {
                Logger.AddMessage(new LogMessage($"Cannot open {file}: {ex.Message}", "Host", LogMessageSeverity.Error));
            }
            UpdateTitle();
            RefreshNow();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            RefreshNow();
        }

        void OnIdle(object sender, EventArgs e)
        {
            if (idleClock.ElapsedMilliseconds < 150) return;
            RefreshNow();
        }

        void RefreshNow()
        {
            idleClock.Restart();
            if (ribbonDirty) BuildRibbon();
            // Objects taken out of the station leave the selection, as deleted objects do.
            if (Sel.All.Any(o => o is ProjectObject p && p.ContainingProject != Station.ActiveStation))
                Sel.Select(Sel.All.Where(o => !(o is ProjectObject p) || p.ContainingProject == Station.ActiveStation).ToArray());
            UIEnvironment.RaiseIdle();
            if (treeDirty) BuildTree();
            if (propsDirty) { propsDirty = false; props.Refresh(); }
            ListGraphics();
        }

        // The station's temporary graphics, listed under the view (the stand-in does not render them).
        string graphicsShown;
        void ListGraphics()
        {
            var all = Station.ActiveStation?.TemporaryGraphics.ToList() ?? new List<TemporaryGraphic>();
            var key = all.Count + ":" + string.Join(",", all.Select(g => g.Points.Count + "/" + g.Breaks.Count + "/" + g.Text));
            if (key == graphicsShown) return;
            graphicsShown = key;
            string P(ABB.Robotics.Math.Vector3 v) => FormattableString.Invariant($"({v.x * 1000:0.#}, {v.y * 1000:0.#}, {v.z * 1000:0.#}) mm");
            string C(Color c) => c.IsNamedColor ? c.Name : "#" + (c.ToArgb() & 0xFFFFFF).ToString("X6");
            var lines = new List<string> { $"Temporary graphics: {all.Count}" };
            foreach (var g in all)
            {
                lines.Add(g.Kind == TemporaryGraphicKind.Trace ? $"Trace: {g.Points.Count} points, {g.Breaks.Count + 1} piece(s)"
                    : g.Kind == TemporaryGraphicKind.Text ? $"Text \"{g.Text}\" at {P(g.Points[0])}, {C(g.Color)} on {C(g.BackColor)}"
                    : $"{g.Kind}: {string.Join(" ", g.Points.Select(P))}, {C(g.Color)}");
                if (g.Kind != TemporaryGraphicKind.Trace) continue;
                for (int i = 0; i < g.Points.Count && i < 500; i++)
                    lines.Add(i == 0 ? $"    start {P(g.Points[i])}" : $"    {(g.Breaks.Contains(i) ? "break, " : "")}{P(g.Points[i])} {C(g.Colors[i])}");
                if (g.Points.Count > 500) lines.Add($"    ... {g.Points.Count - 500} more");
            }
            graphics.BeginUpdate();
            graphics.Items.Clear();
            graphics.Items.AddRange(lines.ToArray());
            graphics.EndUpdate();
        }

        void Ui(Action a)
        {
            if (IsDisposed) return;
            if (InvokeRequired) BeginInvoke(a); else a();
        }

        static void Run(Action a)
        {
            try { a(); }
            catch (Exception ex) { Logger.AddMessage(new LogMessage(ex.GetType().Name + ": " + ex.Message, "Host", LogMessageSeverity.Error)); }
        }

        void UpdateTitle() => Text = (Station.ActiveStation?.Name ?? "No station") + " - Station host (stand-in)";

        // ---- ribbon ----

        void BuildRibbon()
        {
            ribbonDirty = false;
            foreach (var u in ribbonUnhook) u();
            ribbonUnhook.Clear();
            ribbon.SuspendLayout();
            foreach (var c in ribbon.Controls.Cast<Control>().Where(c => c != tabLabel).ToList()) c.Dispose();
            ribbon.Controls.Clear();
            ribbon.Controls.Add(tabLabel);
            var placed = new HashSet<CommandBarControl>();
            foreach (var g in UIEnvironment.RibbonTabs[Tab].Groups)
            {
                EventHandler changed = (s, e) => ribbonDirty = true;
                g.Controls.Changed += changed;
                ribbonUnhook.Add(() => g.Controls.Changed -= changed);
                ribbon.Controls.Add(Strip(g.Name, g.Controls));
                placed.UnionWith(g.Controls);
            }
            // Registered controls that no group holds (e.g. the one the Configure group swapped out).
            var rest = CommandBarControl.All.Where(c => !placed.Contains(c) && c.Id != "FileSaveAsViewer").ToList();
            if (rest.Count > 0) ribbon.Controls.Add(Strip("Other", rest));
            ribbon.ResumeLayout();
        }

        ToolStrip Strip(string name, IEnumerable<CommandBarControl> controls)
        {
            var strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.None, AutoSize = true, CanOverflow = false, ShowItemToolTips = true, Font = Font };
            strip.Items.Add(new ToolStripLabel(name) { ForeColor = Color.DimGray });
            strip.Items.Add(new ToolStripSeparator());
            foreach (var c in controls) strip.Items.Add(Item(c));
            return strip;
        }

        ToolStripItem Item(CommandBarControl c)
        {
            ToolStripItem item;
            if (c is CommandBarButton b)
            {
                item = new ToolStripButton();
                item.Click += (s, e) => Run(b.Execute);
            }
            else if (c is CommandBarButtonGroup || c is CommandBarPopup)
            {
                var dd = new ToolStripDropDownButton();
                dd.DropDownItems.Add("...");
                dd.DropDownOpening += (s, e) => FillDropDown(dd, c);
                item = dd;
            }
            else item = new ToolStripLabel();
            RefreshItem(item, c);
            EventHandler changed = (s, e) => Ui(() => RefreshItem(item, c));
            c.Changed += changed;
            ribbonUnhook.Add(() => c.Changed -= changed);
            return item;
        }

        static void RefreshItem(ToolStripItem item, CommandBarControl c)
        {
            if (item.IsDisposed) return;
            item.Text = c.Caption ?? c.Id;
            item.ToolTipText = (c.Caption ?? c.Id ?? "").Replace("&", "");
            if (c is CommandBarButton b && item is ToolStripButton tb)
            {
                tb.Enabled = b.Enabled;
                tb.Checked = b.Checked;
                if (b.Checked && !b.Enabled) tb.Text = "\u2713 " + tb.Text;   // Mono draws no check on a disabled button
                if (!string.IsNullOrEmpty(b.ToolTip)) tb.ToolTipText = b.ToolTip;
            }
            else if (c is CommandBarPopup p) item.Enabled = p.Enabled != CommandBarPopupEnableMode.Never;
            else if (c is CommandBarHeader h && h.HelpText != null) item.ToolTipText = h.HelpText;
        }

        static void FillDropDown(ToolStripDropDownButton dd, CommandBarControl c)
        {
            dd.DropDownItems.Clear();
            if (c is CommandBarButtonGroup g)
                foreach (var entry in g.Display())
                {
                    var e = entry;
                    dd.DropDownItems.Add(new ToolStripMenuItem(e.Caption, null, (s, a) => Run(() => g.Execute(e))) { Checked = e.Checked, Enabled = e.Enabled });
                }
            else if (c.Id == "SimulationStateGallery")
                foreach (var cfg in Station.ActiveStation?.SimulationConfigurations.ToList() ?? new List<SimulationConfiguration>())
                {
                    var k = cfg;
                    dd.DropDownItems.Add(new ToolStripMenuItem(k.Name, null, (s, a) => Run(() => Simulator.ActiveConfiguration = k)) { Checked = Simulator.ActiveConfiguration == k });
                }
            else if (PopupButtons.TryGetValue(c.Id ?? "", out var ids))
                foreach (var b in ids.Select(CommandBarButton.FromID))
                {
                    b.UpdateUI();
                    dd.DropDownItems.Add(new ToolStripMenuItem(b.Caption, null, (s, a) => Run(b.Execute)) { Checked = b.Checked, Enabled = b.Enabled });
                }
            if (dd.DropDownItems.Count == 0) dd.DropDownItems.Add(new ToolStripMenuItem("(empty)") { Enabled = false });
        }

        // ---- object browser, selection and tools ----

        void BuildTree()
        {
            treeDirty = false;
            var selected = tree.SelectedNode?.Tag;
            var expanded = new HashSet<object>(Nodes(tree.Nodes).Where(n => n.IsExpanded).Select(n => n.Tag));
            selecting = true;
            tree.BeginUpdate();
            tree.Nodes.Clear();
            if (Station.ActiveStation is Station st) { var root = Node(st); tree.Nodes.Add(root); root.Expand(); }
            foreach (var n in Nodes(tree.Nodes))
            {
                if (expanded.Contains(n.Tag)) n.Expand();
                if (n.Tag == selected) tree.SelectedNode = n;
            }
            tree.EndUpdate();
            selecting = false;
        }

        static TreeNode Node(ProjectObject o)
        {
            var n = new TreeNode($"{o.DisplayName ?? "(unnamed)"}  ({o.GetType().Name})") { Tag = o };
            foreach (var c in o.Children) n.Nodes.Add(Node(c));
            return n;
        }

        static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes) =>
            nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes)));

        void Select(object o)
        {
            selecting = true;
            try { Sel.Select(o); }
            finally { selecting = false; }
            props.SelectedObject = o;
            Run(() => ToolControlManager.UpdateSelection(o == null ? new object[0] : new[] { o }));
        }

        void FollowSelection()
        {
            var o = Sel.SingleSelectedObject;
            selecting = true;
            tree.SelectedNode = Nodes(tree.Nodes).FirstOrDefault(n => n.Tag == o);
            selecting = false;
            props.SelectedObject = o;
            Run(() => ToolControlManager.UpdateSelection(Sel.All));
        }

        void ShowTool(ToolControlBase tool)
        {
            HideTool();
            shownTool = tool;
            apply.Text = tool.ShowCreateButton ? "Create" : "Apply";
            apply.Visible = tool.ShowApplyButton || tool.ShowCreateButton;
            close.Visible = tool.ShowCloseButton;
            tool.ApplyButtonEnabledChanged += ToolChanged;
            tool.SelectionChanged += ToolChanged;
            ToolChanged(tool, EventArgs.Empty);
            tool.Location = new Point(0, 0);
            toolBody.Controls.Add(tool);
            toolArea.Width = System.Math.Min(System.Math.Max(300, tool.Width + 24), 520);
            toolArea.Visible = true;
        }

        void ToolChanged(object sender, EventArgs e)
        {
            if (shownTool == null) return;
            toolCaption.Text = shownTool.DisplayCaption;
            apply.Enabled = shownTool.ApplyButtonEnabled;
        }

        void HideTool()
        {
            if (shownTool != null)
            {
                shownTool.ApplyButtonEnabledChanged -= ToolChanged;
                shownTool.SelectionChanged -= ToolChanged;
            }
            shownTool = null;
            toolBody.Controls.Clear();
            toolArea.Visible = false;
        }

        // ---- windows ----

        void SyncWindow(Win w)
        {
            if (!pages.TryGetValue(w, out var page)) pages[w] = page = new TabPage();
            page.Text = w.Caption ?? w.Id;
            if (w.Control == null) page.Controls.Clear();
            else if (w.Control.Parent != page)
            {
                page.Controls.Clear();
                w.Control.Dock = DockStyle.Fill;
                page.Controls.Add(w.Control);
            }
            var target = w is DocumentWindow || w.DockStyle == DockStyle.Fill ? documents : dock;
            bool show = w.Visible && UIEnvironment.Windows.Contains(w);
            if (show && page.Parent != target) { Detach(page); target.TabPages.Add(page); }
            if (!show) Detach(page);
            dock.Visible = dock.TabPages.Count > 0;
        }

        void RemoveWindow(Win w)
        {
            if (!pages.TryGetValue(w, out var page)) return;
            pages.Remove(w);
            Detach(page);
            page.Controls.Clear();
            page.Dispose();
            dock.Visible = dock.TabPages.Count > 0;
        }

        // Takes a page out of its tab control; the selection moves off it first (Mono otherwise paints a stale index).
        static void Detach(TabPage page)
        {
            if (!(page.Parent is TabControl tc)) return;
            int i = tc.TabPages.IndexOf(page);
            if (tc.SelectedIndex == i) tc.SelectedIndex = i > 0 ? i - 1 : tc.TabPages.Count > 1 ? 1 : -1;
            tc.TabPages.Remove(page);
        }

        ContextMenuStrip TabMenu()
        {
            var menu = new ContextMenuStrip();
            // Only on a tab header: a right-click inside a window reaches the tab control too.
            menu.Opening += (s, e) => e.Cancel = !(menu.SourceControl is TabControl t &&
                Enumerable.Range(0, t.TabCount).Any(i => t.GetTabRect(i).Contains(t.PointToClient(Cursor.Position))));
            menu.Items.Add("Close", null, (s, e) =>
            {
                var tc = (menu.SourceControl as TabControl) ?? menu.SourceControl?.Parent as TabControl;
                var w = pages.FirstOrDefault(kv => kv.Value == tc?.SelectedTab).Key;
                if (w == null) return;
                if (w.CloseButtonBehavior == CloseButtonBehavior.Hide) w.Visible = false; else Run(w.Close);
            });
            return menu;
        }

        // ---- status bar and output ----

        void BuildStatus()
        {
            status.Items.Clear();
            foreach (var pane in UIEnvironment.StatusBar.Panes.Where(p => p.IsVisibleOnTab(Tab)))
                status.Items.Add(pane.Control == null ? new ToolStripStatusLabel() :
                    (ToolStripItem)new ToolStripControlHost(pane.Control) { AutoSize = false, Size = new Size(System.Math.Max(pane.Width, 40), 20) });
            status.Items.Add(new ToolStripStatusLabel { Spring = true });
            status.Items.Add(progressText);
            status.Items.Add(progressBar);
        }

        void AddOutput(LogMessage m)
        {
            var prefix = m.Severity == LogMessageSeverity.Information ? "" : m.Severity + ": ";
            output.Items.Add(prefix + (m.Text ?? "").Replace("\r", "").Replace("\n", " | "));
            output.TopIndex = System.Math.Max(0, output.Items.Count - 1);
        }

        // ---- menu, files and options ----

        MenuStrip BuildMenu()
        {
            var file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("&Open...", null, (s, e) =>
            {
                // This stub offers .xml files to open, whereas the real host opens stations saved
                // as .rsstn files.
                using (var dlg = new OpenFileDialog { Filter = "Station files (*.xml)|*.xml|All files|*.*" })
                    if (dlg.ShowDialog(this) == DialogResult.OK) OpenStation(dlg.FileName);
            });
            file.DropDownItems.Add("&Save", null, (s, e) => Save(path));
            file.DropDownItems.Add("Save &As...", null, (s, e) => Save(null));
            file.DropDownItems.Add("Save As &Viewer...", null, (s, e) => Run(CommandBarButton.FromID("FileSaveAsViewer").Execute));
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add("E&xit", null, (s, e) => Close());
            var menu = new MenuStrip();
            menu.Items.Add(file);
            menu.Items.Add(new ToolStripMenuItem("&Options...", null, (s, e) => ShowOptions(null)));
            return menu;
        }

        void Save(string file)
        {
            var st = Station.ActiveStation;
            if (st == null) return;
            if (file == null)
                using (var dlg = new SaveFileDialog { Filter = "Station files (*.xml)|*.xml", FileName = (st.Name ?? "Station") + ".xml" })
                {
                    if (dlg.ShowDialog(this) != DialogResult.OK) return;
                    file = dlg.FileName;
                }
            Run(() =>
            {
                StationFile.Save(st, file);
                st.IsDirty = false;
                path = file;
                Logger.AddMessage("Station saved: " + file);
            });
        }

        // The host's own "save as viewer" command: the station goes to <name>.viewer.xml in the temp folder.
        static void SaveViewer()
        {
            var st = Station.ActiveStation;
            if (st == null) return;
            var name = string.Concat((st.Name ?? "Station").Select(ch => Path.GetInvalidFileNameChars().Contains(ch) ? '_' : ch));
            var file = Path.Combine(Path.GetTempPath(), name + ".viewer.xml");
            StationFile.Save(st, file);
            Logger.AddMessage("Viewer file saved: " + file);
        }

        // The options of the module's section, edited as text and written back with Options.SetValue.
        void ShowOptions(string page)
        {
            var ns = typeof(Options).Namespace;
            var section = ns.Substring(ns.LastIndexOf('.') + 1);
            var grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            grid.Columns.Add("key", "Option");
            grid.Columns.Add("value", "Value");
            grid.Columns[0].ReadOnly = true;
            foreach (var key in Options.Defaults.Keys.Where(k => k.StartsWith(section + ".")).Select(k => k.Substring(section.Length + 1)).OrderBy(k => k))
                grid.Rows.Add(key, Convert.ToString(Options.GetValue(section, key), CultureInfo.InvariantCulture));
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            using (var form = new Form { Text = "Options" + (page == null ? "" : " - " + page), Size = new Size(620, 380), StartPosition = FormStartPosition.CenterParent, AcceptButton = ok, CancelButton = cancel })
            {
                form.Controls.Add(grid);
                form.Controls.Add(buttons);
                if (form.ShowDialog(this) != DialogResult.OK) return;
                grid.EndEdit();
                foreach (DataGridViewRow row in grid.Rows)
                {
                    var key = (string)row.Cells[0].Value;
                    var text = Convert.ToString(row.Cells[1].Value, CultureInfo.InvariantCulture);
                    var old = Options.GetValue(section, key);
                    if (text == Convert.ToString(old, CultureInfo.InvariantCulture)) continue;
                    Run(() => Options.SetValue(section, key, old == null ? text : old.GetType().IsEnum ? Enum.Parse(old.GetType(), text)
                        : Convert.ChangeType(text, old.GetType(), CultureInfo.InvariantCulture)));
                }
            }
        }
    }

    // Lets the property grid edit an object-typed Value (smart component properties, IO signals) as text,
    // converted to the type of the value it replaces.
    class ValueAsText : CM.TypeDescriptionProvider
    {
        public ValueAsText(Type t) : base(CM.TypeDescriptor.GetProvider(t)) { }
        public override CM.ICustomTypeDescriptor GetTypeDescriptor(Type t, object instance) => new Descriptor(base.GetTypeDescriptor(t, instance));

        class Descriptor : CM.CustomTypeDescriptor
        {
            public Descriptor(CM.ICustomTypeDescriptor parent) : base(parent) { }
            public override CM.PropertyDescriptorCollection GetProperties() => Wrap(base.GetProperties());
            public override CM.PropertyDescriptorCollection GetProperties(Attribute[] a) => Wrap(base.GetProperties(a));
            static CM.PropertyDescriptorCollection Wrap(CM.PropertyDescriptorCollection all) =>
                new CM.PropertyDescriptorCollection(all.Cast<CM.PropertyDescriptor>()
                    .Select(p => p.Name == "Value" && p.PropertyType == typeof(object) ? new Text(p) : p).ToArray());
        }

        class Text : CM.PropertyDescriptor
        {
            readonly CM.PropertyDescriptor p;
            public Text(CM.PropertyDescriptor p) : base(p) { this.p = p; }
            public override Type ComponentType => p.ComponentType;
            public override Type PropertyType => typeof(string);
            public override bool IsReadOnly => p.IsReadOnly;
            public override bool CanResetValue(object c) => false;
            public override void ResetValue(object c) { }
            public override bool ShouldSerializeValue(object c) => false;
            public override object GetValue(object c) => Convert.ToString(p.GetValue(c), CultureInfo.InvariantCulture);
            public override void SetValue(object c, object v)
            {
                var type = (c as DynamicProperty)?.ValueType ?? p.GetValue(c)?.GetType() ?? typeof(string);
                p.SetValue(c, type == typeof(object) ? v : Convert.ChangeType(v, type, CultureInfo.InvariantCulture));
            }
        }
    }
}
