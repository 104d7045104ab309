// Stand-in for the host application: the UI environment (windows, ribbon tabs, status bar, options menu, command refresh and execution).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ABB.Robotics.RobotStudio.Environment
{
    public static class UIEnvironment
    {
        public static WindowCollection Windows { get; } = new WindowCollection();
        public static RibbonTabCollection RibbonTabs { get; } = new RibbonTabCollection();
        public static StatusBar StatusBar { get; } = new StatusBar();
        public static ApplicationMenu ApplicationMenu { get; } = new ApplicationMenu();
        public static VisualStyle VisualStyle { get; } = new VisualStyle();
        public static IWin32Window MainWindow { get; set; }

        public static event EventHandler<ExecutedCommandEventArgs> ExecutedCommand;
        public static event EventHandler Idle;

        static UIEnvironment()
        {
            // The predefined tool window whose control the module supplies.
            Windows.Add(new ToolWindow("SimulationWatch") { Caption = "Simulation Watch" });
            // The host's Simulation tab: group, then id and caption of each control ('>' a popup,
            // '*' a gallery, '+' a button group).
            foreach (var group in Ribbon)
                foreach (var item in group.Item2)
                {
                    var id = item.Item1.TrimStart('>', '*', '+');
                    CommandBarControl c = item.Item1[0] == '>' ? CommandBarPopup.FromID(id)
                        : item.Item1[0] == '*' ? CommandBarGalleryPopup.FromID(id)
                        : item.Item1[0] == '+' ? (CommandBarControl)CommandBarButtonGroup.FromID(id) : CommandBarButton.FromID(id);
                    c.Caption = item.Item2;
                    if (group.Item1 != null) RibbonTabs["Simulation"].Groups[group.Item1].Controls.Add(c);
                }
        }

        static (string, (string, string)[])[] Ribbon => new[]
        {
            ("Configure", new[] { ("SimulationSetup", "Simulation Setup..."), ("StationEditor", "Station Logic"), ("SimulationEntryPoint", "Set as Entry Point") }),
            ("Simulation Control", new[] { (">SimulationStateGallery", "Scenario"), ("*GallerySimulationPlay", "Play"), ("SimulationPlay", "&Play"), ("SimulationStep", "Pause"),
                ("SimulationStop", "Stop"), ("SimulationReset", "Reset"), ("SimulationRecord", "Record"), ("SimulationRecordCollada", "Record to COLLADA..."), ("SimulationOptions", "Options...") }),
            ("Monitor", new[] { ("SimulationStopwatch", "Stopwatch"), ("TcpTraceTool", "TCP Trace"), ("DataRecorderEnabled", "Record Signals"), ("DataRecorderConfiguration", "Signal Setup"),
                ("DataRecorderSessions", "Recordings"), ("DataRecorderSignalAnalyzer", "Signal Analyzer") }),
            ("Conveyor", new[] { ("CreateConveyorConnection", "Create Connection"), ("ModifyConveyorConnection", "Modify Connection"), ("ConveyorSpeed", "Conveyor Speed"),
                ("ResetConveyor", "Reset Conveyor"), ("AddToConveyorObjectSource", "Add Object"), ("RemoveConveyorObjectPrototype", "Remove Object"), ("SetPitchAndOffset", "Pitch and Offset"),
                ("PlaceConveyorObject", "Place Object"), ("+AttachWorkobjectToConveyorObjectGroup", "Attach Work Object"), ("ConveyorObjectSourceEnabled", "Source Enabled") }),
            ((string)null, new[] { (">MenuSimulationLogic", "Event Manager"), ("FileSaveAsViewer", "Save As Viewer...") }),
        };

        // Refreshes every registered command button from its UpdateCommandUI handlers.
        public static void UpdateUI()
        {
            foreach (var b in CommandBarControl.All.OfType<CommandBarButton>()) b.UpdateUI();
        }

        // Host: called when the application is idle.
        public static void RaiseIdle()
        {
            UpdateUI();
            Idle?.Invoke(null, EventArgs.Empty);
        }

        static readonly List<Task> disablingTasks = new List<Task>();
        public static bool CommandsDisabled { get { lock (disablingTasks) { disablingTasks.RemoveAll(t => t.IsCompleted); return disablingTasks.Count > 0; } } }

        // Commands stay disabled until the task completes.
        public static void DisableCommands(Task task)
        {
            if (task == null || task.IsCompleted) return;
            lock (disablingTasks) disablingTasks.Add(task);
            foreach (var b in CommandBarControl.All.OfType<CommandBarButton>()) b.Enabled = false;
            var ctx = SynchronizationContext.Current;
            task.ContinueWith(_ => { if (ctx != null) ctx.Post(__ => UpdateUI(), null); else UpdateUI(); });
        }

        // Runs a command's handlers inside an undo step named after its caption, then reports it executed.
        internal static void RunCommand(CommandBarControl control, string caption, Action run)
        {
            var name = (caption ?? control.Id ?? "").Replace("&", "").Replace("...", "");
            Project.UndoContext.BeginUndoStep(name);
            try { run(); }
            finally { Project.UndoContext.EndUndoStep(); }
            ExecutedCommand?.Invoke(control, new ExecutedCommandEventArgs(control));
        }
    }

    public class ApplicationMenu
    {
        public static event Action<string> OptionsPageRequested;
        public static string LastOptionsPage { get; private set; }
        public void LaunchOptionsPage(string pageId)
        {
            LastOptionsPage = pageId;
            OptionsPageRequested?.Invoke(pageId);
        }
    }

    /// <summary>
    /// Only ControlBackgroundColor is declared here; the library's ThemeColor names many more theme
    /// colors.
    /// </summary>
    public enum ThemeColor { ControlBackgroundColor }

    public class VisualStyle
    {
        /// <summary>
        /// The requested color is ignored and SystemColors.Control is always returned, whereas
        /// RobotStudio's VisualStyle returns the matching color of the active theme.
        /// </summary>
        public Color GetThemeColor(ThemeColor color) => SystemColors.Control;
    }

    // Items shown only on some ribbon tabs.
    public class TabScopedItem
    {
        readonly Dictionary<string, bool> tabs = new Dictionary<string, bool>();
        public bool DefaultTabVisibility { get; set; } = true;
        public void SetTabVisibility(string tab, bool visible) => tabs[tab] = visible;
        public bool IsVisibleOnTab(string tab) => tab != null && tabs.TryGetValue(tab, out var v) ? v : DefaultTabVisibility;
    }

    // ---- Windows ----

    public enum CloseButtonBehavior { Close, Hide }

    public class Window : TabScopedItem
    {
        protected Window(string id) { Id = id; }
        public string Id { get; }

        string caption;
        Control control;
        bool visible = true;
        public string Caption { get => caption; set => Set(ref caption, value); }
        public Control Control { get => control; set => Set(ref control, value); }
        public bool Visible { get => visible; set => Set(ref visible, value); }
        public object Tag { get; set; }
        public Size PreferredSize { get; set; }
        public CloseButtonBehavior CloseButtonBehavior { get; set; }
        // Where the host shows it: Fill = the document area, otherwise a dock side.
        public DockStyle DockStyle { get; set; }

        public bool ActiveTab { get => active == this; set { if (value) ActiveWindow = this; } }

        static Window active;
        public static Window ActiveWindow
        {
            get => active;
            set
            {
                active = value;
                if (value == null) return;
                if (value is DocumentWindow d) DocumentWindow.activeDocument = d;
                value.Visible = true;
                UIEnvironment.Windows.OnActivated(value);
            }
        }

        public event EventHandler Closed;
        public void Close()
        {
            UIEnvironment.Windows.Remove(this);
            if (active == this) active = null;
            if (DocumentWindow.activeDocument == this) DocumentWindow.activeDocument = null;
            Closed?.Invoke(this, EventArgs.Empty);
        }

        void Set<T>(ref T field, T value)
        {
            if (Equals(field, value)) return;
            field = value;
            UIEnvironment.Windows.OnChanged(this);
        }
        public override string ToString() => Caption ?? Id;
    }

    public class ToolWindow : Window
    {
        public ToolWindow(string id) : base(id) { DockStyle = DockStyle.Right; }
    }

    public class DocumentWindow : Window
    {
        public DocumentWindow(string id, Control control, string caption) : base(id)
        {
            DockStyle = DockStyle.Fill;
            Control = control;
            Caption = caption;
        }
        internal static DocumentWindow activeDocument;
        public static DocumentWindow ActiveDocumentWindow { get => activeDocument; set => ActiveWindow = value; }
    }

    public class WindowCollection : IEnumerable<Window>
    {
        readonly List<Window> items = new List<Window>();
        // Followed by the host window.
        public event Action<Window> WindowAdded, WindowRemoved, WindowChanged, WindowActivated;
        internal void OnChanged(Window w) { if (items.Contains(w)) WindowChanged?.Invoke(w); }
        internal void OnActivated(Window w) { if (items.Contains(w)) WindowActivated?.Invoke(w); }

        public Window this[string id] => items.FirstOrDefault(w => w.Id == id);
        public Window this[Control control]
        {
            get
            {
                for (var c = control; c != null; c = c.Parent)
                {
                    var w = items.FirstOrDefault(x => x.Control == c);
                    if (w != null) return w;
                }
                return null;
            }
        }

        public void Add(Window window)
        {
            if (window == null || items.Contains(window)) return;
            items.Add(window);
            WindowAdded?.Invoke(window);
        }
        public void AddDocked(Window window, DockStyle dock) { window.DockStyle = dock; Add(window); }
        /// <summary>
        /// Here this only docks the window at the given side, like AddDocked; the host can instead
        /// add it as a tab next to a window already docked there.
        /// </summary>
        public void AddDockedOrTabbed(Window window, DockStyle dock) => AddDocked(window, dock);
        public bool Remove(Window window)
        {
            if (!items.Remove(window)) return false;
            WindowRemoved?.Invoke(window);
            return true;
        }
        public IEnumerable<T> FindWindows<T>() => items.OfType<T>().ToList();

        public IEnumerator<Window> GetEnumerator() => items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // ---- Ribbon ----

    // Items by name, created on first request.
    public class NamedItems<T> : IEnumerable<T> where T : class
    {
        readonly List<T> items = new List<T>();
        readonly Func<string, T> create;
        readonly Func<T, string> nameOf;
        protected NamedItems(Func<string, T> create, Func<T, string> nameOf) { this.create = create; this.nameOf = nameOf; }
        public T this[string name]
        {
            get
            {
                var item = items.FirstOrDefault(i => nameOf(i) == name);
                if (item == null) items.Add(item = create(name));
                return item;
            }
        }
        public IEnumerator<T> GetEnumerator() => items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RibbonTabCollection : NamedItems<RibbonTab>
    {
        public RibbonTabCollection() : base(n => new RibbonTab(n), t => t.Name) { }
    }

    public class RibbonTab
    {
        public RibbonTab(string name) { Name = name; }
        public string Name { get; }
        public RibbonGroupCollection Groups { get; } = new RibbonGroupCollection();
        bool flash;
        public bool Flash { get => flash; set { if (flash == value) return; flash = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public event EventHandler Changed;
    }

    public class RibbonGroupCollection : NamedItems<RibbonGroup>
    {
        public RibbonGroupCollection() : base(n => new RibbonGroup(n), g => g.Name) { }
    }

    public class RibbonGroup
    {
        public RibbonGroup(string name) { Name = name; }
        public string Name { get; }
        public CommandBarControlCollection Controls { get; } = new CommandBarControlCollection();
        public Dictionary<CommandBarControl, RibbonControlLayout> ControlLayouts { get; } = new Dictionary<CommandBarControl, RibbonControlLayout>();
        public void SetControlLayout(CommandBarControl control, RibbonControlLayout layout) => ControlLayouts[control] = layout;
    }

    // ---- Status bar ----

    public class StatusBar
    {
        public ObservableCollection<StatusBarPane> Panes { get; } = new ObservableCollection<StatusBarPane>();
    }

    public class StatusBarPane : TabScopedItem
    {
        public Control Control { get; set; }
        public int Width { get; set; }
    }

    public static class ProgressPane
    {
        public static bool Visible { get; private set; }
        public static string Text { get; private set; }
        public static event EventHandler Changed;
        public static void SetupProgressBar(string text) { Text = text; Visible = true; Changed?.Invoke(null, EventArgs.Empty); }
        public static void RemoveProgressBar() { Text = null; Visible = false; Changed?.Invoke(null, EventArgs.Empty); }
    }

    // A small strip showing the captions of its command bar's controls.
    public class ToolBarControl : Control
    {
        public ToolBarControl()
        {
            CommandBar.Controls.Changed += (s, e) => { foreach (var c in CommandBar.Controls) { c.Changed -= Redraw; c.Changed += Redraw; } Invalidate(); };
        }
        void Redraw(object sender, EventArgs e) { if (!IsDisposed) Invalidate(); }
        public CommandBar CommandBar { get; } = new CommandBar();
        string Label => string.Join("  ", CommandBar.Controls.Select(c => c.Caption));
        public int PreferredWidth => TextRenderer.MeasureText(Label, Font).Width + Padding.Horizontal + 4;
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Label, Font, ClientRectangle, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
        }
    }
}
