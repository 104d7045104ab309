// Stand-in for the host application: command bar controls (buttons, popups, headers, groups), their event args and the command handler base.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace ABB.Robotics.RobotStudio.Environment
{
    public delegate void ExecuteCommandEventHandler(object sender, ExecuteCommandEventArgs e);
    public delegate void UpdateCommandUIEventHandler(object sender, UpdateCommandUIEventArgs e);

    public enum ExecuteCommandReason { Program }
    public enum CommandBarPopupEnableMode { Always, Never }
    public enum RibbonControlLayout { Large }

    public class ExecuteCommandEventArgs : EventArgs
    {
        public ExecuteCommandEventArgs(string id, object tag = null) { Id = id; Tag = tag; }
        public string Id { get; }
        public object Tag { get; }
        public Task CompletionTask { get; set; }
    }

    public class UpdateCommandUIEventArgs : EventArgs
    {
        public UpdateCommandUIEventArgs(string id) { Id = id; }
        public string Id { get; }
        public bool Enabled { get; set; } = true;
        public bool Checked { get; set; }
    }

    public class TrackCommandBarControlEventArgs : EventArgs
    {
        public TrackCommandBarControlEventArgs(string id) { Id = id; }
        public string Id { get; }
        public string DisabledReason { get; set; }
    }

    public class ExecutedCommandEventArgs : EventArgs
    {
        public ExecutedCommandEventArgs(CommandBarControl control) { Control = control; }
        public CommandBarControl Control { get; }
    }

    // Filled by DisplayCommandGroup handlers: one button per entry of the group (Caption, Checked, Tag).
    public class DisplayCommandGroupEventArgs : EventArgs
    {
        public DisplayCommandGroupEventArgs(string id) { Id = id; }
        public string Id { get; }
        public List<CommandBarButton> Buttons { get; } = new List<CommandBarButton>();
    }

    public class CommandBarControl
    {
        static readonly Dictionary<string, CommandBarControl> registry = new Dictionary<string, CommandBarControl>();
        // Every control registered by id, in the order of first request.
        public static IEnumerable<CommandBarControl> All => registry.Values.ToList();
        public static event EventHandler ControlRegistered;

        protected static T Get<T>(string id, Func<T> create) where T : CommandBarControl
        {
            if (id == null) return null;
            if (!registry.TryGetValue(id, out var c))
            {
                registry[id] = c = create();
                ControlRegistered?.Invoke(c, EventArgs.Empty);
            }
            return c as T;
        }

        public static CommandBarControl FromID(string id) => id != null && registry.TryGetValue(id, out var c) ? c : null;

        protected CommandBarControl(string id, string caption) { Id = id; caption_ = caption; }
        public string Id { get; }
        string caption_;
        public string Caption { get => caption_; set => Set(ref caption_, value); }

        // Raised when a shown property changes, so the host window can refresh.
        public event EventHandler Changed;
        protected void Set<T>(ref T field, T value)
        {
            if (Equals(field, value)) return;
            field = value;
            Changed?.Invoke(this, EventArgs.Empty);
        }
        public override string ToString() => Caption;
    }

    public class CommandBarButton : CommandBarControl
    {
        // An unregistered button (e.g. an entry of a button group).
        public CommandBarButton(string id) : base(id, id) { }
        public static new CommandBarButton FromID(string id) => Get(id, () => new CommandBarButton(id));

        bool enabled = true, isChecked;
        string toolTip;
        public bool Enabled { get => enabled; set => Set(ref enabled, value); }
        public bool Checked { get => isChecked; set => Set(ref isChecked, value); }
        public string ToolTip { get => toolTip; set => Set(ref toolTip, value); }
        public object Tag { get; set; }

        public event ExecuteCommandEventHandler ExecuteCommand;
        public event UpdateCommandUIEventHandler UpdateCommandUI;
        public event EventHandler<TrackCommandBarControlEventArgs> TrackCommandBarControl;

        // Host: asks the handlers for the state and keeps it; the tracked reason becomes the tooltip.
        public void UpdateUI()
        {
            // A command starts disabled for its handlers (they enable it); one without handlers stays enabled.
            var e = new UpdateCommandUIEventArgs(Id) { Enabled = UpdateCommandUI == null };
            UpdateCommandUI?.Invoke(this, e);
            Enabled = e.Enabled && !UIEnvironment.CommandsDisabled;
            Checked = e.Checked;
            Track();
        }

        public string Track()
        {
            var e = new TrackCommandBarControlEventArgs(Id);
            TrackCommandBarControl?.Invoke(this, e);
            return ToolTip = e.DisabledReason;
        }

        public void Execute() => Run();
        public Task ExecuteAsync(ExecuteCommandReason reason) => Run().CompletionTask ?? Task.FromResult(0);

        ExecuteCommandEventArgs Run()
        {
            var e = new ExecuteCommandEventArgs(Id, Tag);
            UIEnvironment.RunCommand(this, Caption, () => ExecuteCommand?.Invoke(this, e));
            return e;
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        protected CommandBarPopup(string id) : base(id, id) { }
        public static new CommandBarPopup FromID(string id) => Get(id, () => new CommandBarPopup(id));
        CommandBarPopupEnableMode enabled;
        public CommandBarPopupEnableMode Enabled { get => enabled; set => Set(ref enabled, value); }
    }

    public class CommandBarGalleryPopup : CommandBarPopup
    {
        CommandBarGalleryPopup(string id) : base(id) { }
        public static new CommandBarGalleryPopup FromID(string id) => Get(id, () => new CommandBarGalleryPopup(id));
    }

    public class CommandBarHeader : CommandBarControl
    {
        public CommandBarHeader(string caption) : base(null, caption) { }
        string helpText;
        public string HelpText { get => helpText; set => Set(ref helpText, value); }
    }

    public class CommandBarButtonGroup : CommandBarControl
    {
        CommandBarButtonGroup(string id) : base(id, id) { }
        public static new CommandBarButtonGroup FromID(string id) => Get(id, () => new CommandBarButtonGroup(id));

        public event EventHandler<DisplayCommandGroupEventArgs> DisplayCommandGroup;
        public event ExecuteCommandEventHandler ExecuteCommand;

        // Host: the entries to show when the group opens.
        public List<CommandBarButton> Display()
        {
            var e = new DisplayCommandGroupEventArgs(Id);
            DisplayCommandGroup?.Invoke(this, e);
            return e.Buttons;
        }

        // Host: runs the group's command for one entry; its Tag is handed to the handlers.
        public void Execute(CommandBarButton entry)
        {
            var e = new ExecuteCommandEventArgs(Id, entry?.Tag);
            UIEnvironment.RunCommand(this, entry?.Caption ?? Caption, () => ExecuteCommand?.Invoke(this, e));
        }
    }

    public class CommandBarControlCollection : Collection<CommandBarControl>
    {
        public event EventHandler Changed;
        protected override void InsertItem(int index, CommandBarControl item) { base.InsertItem(index, item); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void SetItem(int index, CommandBarControl item) { base.SetItem(index, item); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void ClearItems() { base.ClearItems(); Changed?.Invoke(this, EventArgs.Empty); }
    }

    public class CommandBar
    {
        public CommandBarControlCollection Controls { get; } = new CommandBarControlCollection();
    }

    // Routes the events of the buttons it registers to overridable methods.
    public class CommandHandlerBase
    {
        public void Register(string id)
        {
            var button = CommandBarButton.FromID(id);
            button.UpdateCommandUI += (s, e) => OnUpdateUi(e.Id, e);
            button.ExecuteCommand += (s, e) => OnExecuteCommand(e);
            button.TrackCommandBarControl += (s, e) => OnTrack(e.Id, e);
        }
        public virtual void OnTrack(string id, TrackCommandBarControlEventArgs args) { }
        public virtual void OnUpdateUi(string id, UpdateCommandUIEventArgs e) { }
        public virtual void OnExecuteCommand(ExecuteCommandEventArgs e) { }
    }
}
