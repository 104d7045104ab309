// Stand-in for the host application: project object model, undo, logging, options, quantities and selection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using ABB.Robotics.RobotStudio.Stations;

namespace ABB.Robotics.RobotStudio
{
    // ---------------------------------------------------------------- object model

    public enum ProjectObjectChangeType
    {
        Added = 1,
        Insert = 2,
        Both = Added | Insert,
        UpdateState = 4,
        Renamed = 8,
        Removed = 16,
    }

    public class ProjectObjectChangedEventArgs : EventArgs
    {
        public ProjectObjectChangedEventArgs(ProjectObject changedObject, ProjectObjectChangeType changeType)
        {
            ChangedObject = changedObject;
            ChangeType = changeType;
        }

        public ProjectObject ChangedObject { get; }
        public ProjectObjectChangeType ChangeType { get; }
    }

    public delegate void ProjectObjectChangedEventHandler(object sender, ProjectObjectChangedEventArgs e);

    public class ProjectObject
    {
        private string _name;
        private ProjectObjectAttributes _attributes;
        private readonly List<IEnumerable<ProjectObject>> _childCollections = new List<IEnumerable<ProjectObject>>();

        public ProjectObject()
        {
            UniqueId = Guid.NewGuid().ToString();
        }

        public static event ProjectObjectChangedEventHandler ProjectObjectChanged;

        public virtual string Name
        {
            get => _name;
            set
            {
                if (_name == value) return;
                string old = _name;
                _name = value;
                Project.UndoContext.Record(() => Name = old);
                NotifyChanged(ProjectObjectChangeType.Renamed);
            }
        }

        public virtual string DisplayName => Name;

        public ProjectObject Parent { get; set; }

        public Project ContainingProject
        {
            get
            {
                for (ProjectObject o = this; o != null; o = o.Parent)
                    if (o is Project p) return p;
                return null;
            }
        }

        public string UniqueId { get; set; }

        public ProjectObjectAttributes Attributes => _attributes ?? (_attributes = new ProjectObjectAttributes());

        public virtual IEnumerable<ProjectObject> Children => _childCollections.SelectMany(c => c);

        internal void RegisterChildCollection(IEnumerable<ProjectObject> collection) => _childCollections.Add(collection);

        // Yields the descendants that match; goes below a child only when descend accepts it (null: always).
        public IEnumerable<ProjectObject> FindObjects(Func<ProjectObject, bool> match, Func<ProjectObject, bool> descend)
        {
            foreach (var child in Children.ToList())
            {
                if (match == null || match(child)) yield return child;
                if (descend == null || descend(child))
                    foreach (var d in child.FindObjects(match, descend)) yield return d;
            }
        }

        public void NotifyChanged(ProjectObjectChangeType type) =>
            ProjectObjectChanged?.Invoke(this, new ProjectObjectChangedEventArgs(this, type));

        // Assigns a property's backing field; the undo step learns to restore the old value through the property setter.
        protected void Set<T>(ref T field, T value, [CallerMemberName] string property = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            T old = field;
            field = value;
            MethodInfo setter = FindSetter(property);
            if (setter != null)
                Project.UndoContext.Record(() => setter.Invoke(this, new object[] { old }));
            NotifyChanged(ProjectObjectChangeType.UpdateState);
        }

        private MethodInfo FindSetter(string property)
        {
            if (property == null) return null;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                try
                {
                    MethodInfo m = t.GetProperty(property, flags)?.GetSetMethod(true);
                    if (m != null) return m;
                }
                catch (AmbiguousMatchException) { return null; }
            }
            return null;
        }

        public override string ToString() => DisplayName;
    }

    public class ProjectObjectCollection<T> : Collection<T> where T : ProjectObject
    {
        private readonly ProjectObject _owner;

        public ProjectObjectCollection(ProjectObject owner)
        {
            _owner = owner;
            owner?.RegisterChildCollection(this);
        }

        public event EventHandler<CollectionChangedEventArgs> Changed;

        public T this[string name] => this.FirstOrDefault(o => o.Name == name);

        public bool Contains(string name) => this[name] != null;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.Parent = _owner;
            Project.UndoContext.Record(() => Remove(item));
            item.NotifyChanged(ProjectObjectChangeType.Added);
            OnChanged();
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            if (item.Parent == _owner) item.Parent = null;
            Project.UndoContext.Record(() => Insert(System.Math.Min(index, Count), item));
            item.NotifyChanged(ProjectObjectChangeType.Removed);
            OnChanged();
        }

        protected override void SetItem(int index, T item)
        {
            T old = this[index];
            base.SetItem(index, item);
            if (old.Parent == _owner) old.Parent = null;
            item.Parent = _owner;
            Project.UndoContext.Record(() => this[index] = old);
            old.NotifyChanged(ProjectObjectChangeType.Removed);
            item.NotifyChanged(ProjectObjectChangeType.Added);
            OnChanged();
        }

        protected override void ClearItems()
        {
            var old = this.ToList();
            base.ClearItems();
            foreach (T item in old)
                if (item.Parent == _owner) item.Parent = null;
            Project.UndoContext.Record(() => { foreach (T item in old) Add(item); });
            foreach (T item in old) item.NotifyChanged(ProjectObjectChangeType.Removed);
            OnChanged();
        }

        // The owner hears Added (a child collection changed) and UpdateState (its list changed).
        private void OnChanged()
        {
            if (_owner != null)
            {
                _owner.NotifyChanged(ProjectObjectChangeType.Added);
                _owner.NotifyChanged(ProjectObjectChangeType.UpdateState);
            }
            Changed?.Invoke(this, new CollectionChangedEventArgs());
        }
    }

    public class ProjectObjectAttributes : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        // Null when the key is missing.
        public string this[string key]
        {
            get => _values.TryGetValue(key, out string v) ? v : null;
            set => _values[key] = value;
        }

        // Adds or overwrites.
        public void Add(string key, string value) => _values[key] = value;

        public bool ContainsAttributeKey(string key) => _values.ContainsKey(key);

        public bool TryGetValue(string key, out string value) => _values.TryGetValue(key, out value);

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum CancelUndoStepType
    {
        Rollback,
    }

    public class SavingProjectEventArgs : EventArgs
    {
    }

    public class Project : ProjectObject
    {
        private static Project _activeProject;

        public static Project ActiveProject
        {
            get => _activeProject;
            set
            {
                if (ReferenceEquals(_activeProject, value)) return;
                _activeProject = value;
                ActiveProjectChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        public static event EventHandler ActiveProjectChanged;

        public bool IsDirty { get; set; }

        public event EventHandler<SavingProjectEventArgs> Saving;

        public void RaiseSaving() => Saving?.Invoke(this, new SavingProjectEventArgs());

        public ProjectObject GetObjectFromUniqueId(string id)
        {
            if (id == null) return null;
            if (UniqueId == id) return this;
            return FindObjects(o => o.UniqueId == id, null).FirstOrDefault();
        }

        // Undo steps: each step keeps the actions that revert the changes recorded while it was open.
        public static class UndoContext
        {
            private class Step
            {
                public string Name;
                public bool Reopened;
                public readonly List<Action> Reverts = new List<Action>();
            }

            private static readonly List<Step> _steps = new List<Step>();   // completed, oldest first
            private static readonly Stack<int> _marks = new Stack<int>();   // revert count at each nested Begin
            private static Step _open;
            private static bool _cancelled;

            public static event EventHandler Undone;
            /// <summary>
            /// Nothing in this stub raises Redone and it has no redo, unlike RobotStudio, which can
            /// redo an undone step.
            /// </summary>
            public static event EventHandler Redone;

            public static bool IsUndoing { get; private set; }

            public static void BeginUndoStep(string name)
            {
                if (_marks.Count == 0)
                {
                    _open = new Step { Name = name ?? string.Empty };
                    _cancelled = false;
                }
                _marks.Push(_open.Reverts.Count);
            }

            // Reopens the newest step so that the next changes join it.
            public static void AppendToUndoStep(string name)
            {
                if (_marks.Count == 0)
                {
                    if (_steps.Count > 0)
                    {
                        _open = _steps[_steps.Count - 1];
                        _steps.RemoveAt(_steps.Count - 1);
                        _open.Reopened = true;
                    }
                    else
                    {
                        _open = new Step { Name = name ?? string.Empty };
                    }
                    _cancelled = false;
                }
                _marks.Push(_open.Reverts.Count);
            }

            public static void EndUndoStep()
            {
                if (_marks.Count == 0) return;
                _marks.Pop();
                if (_marks.Count > 0) return;
                if (!_cancelled || _open.Reopened) _steps.Add(_open);
                _open = null;
            }

            // Rollback reverts what was recorded since the innermost Begin; a cancelled outermost step is dropped at its End.
            public static void CancelUndoStep(CancelUndoStepType type)
            {
                if (_marks.Count == 0) return;
                int mark = _marks.Peek();
                if (type == CancelUndoStepType.Rollback)
                {
                    var reverts = _open.Reverts.Skip(mark).ToList();
                    _open.Reverts.RemoveRange(mark, reverts.Count);
                    Run(reverts);
                }
                if (_marks.Count == 1) _cancelled = true;
            }

            public static string[] GetUndoNames() => _steps.Select(s => s.Name).Reverse().ToArray();

            // Reverts the newest completed step, also from inside a command's open step (e.g. a reset command).
            public static void Undo()
            {
                if (_steps.Count == 0) return;
                Step step = _steps[_steps.Count - 1];
                _steps.RemoveAt(_steps.Count - 1);
                Run(step.Reverts);
                Undone?.Invoke(null, EventArgs.Empty);
            }

            public static void Record(Action revert)
            {
                if (IsUndoing || _marks.Count == 0 || revert == null) return;
                _open.Reverts.Add(revert);
            }

            private static void Run(List<Action> reverts)
            {
                bool was = IsUndoing;
                IsUndoing = true;
                try
                {
                    for (int i = reverts.Count - 1; i >= 0; i--) reverts[i]();
                }
                finally { IsUndoing = was; }
            }
        }
    }

    [Flags]
    public enum ProjectDocumentFlags
    {
        None = 0,
        Compress = 1,
    }

    public class ProjectDocument : ProjectObject
    {
        private byte[] _data;

        public ProjectDocument(string name, byte[] data)
        {
            Name = name;
            _data = data;
        }

        public string Comment { get; set; }
        public ProjectDocumentFlags Flags { get; set; }
        public bool UIVisible { get; set; } = true;

        public byte[] GetData() => _data;
        public void SetData(byte[] data) => _data = data;
    }

    public static class CollectionSyncExtensions
    {
        // Makes target hold exactly source's items in source order, with few removes, moves and inserts.
        // The flag is false at every call site and changes nothing here.
        public static void SyncFrom<T>(this IList<T> target, IEnumerable<T> source, bool flag)
        {
            var src = source.ToList();
            var eq = EqualityComparer<T>.Default;

            // Drop what source lacks (duplicates counted).
            var pool = new List<T>(src);
            var keep = new bool[target.Count];
            for (int i = 0; i < target.Count; i++)
            {
                int k = pool.FindIndex(p => eq.Equals(p, target[i]));
                if (k >= 0) { pool.RemoveAt(k); keep[i] = true; }
            }
            for (int i = target.Count - 1; i >= 0; i--)
                if (!keep[i]) target.RemoveAt(i);

            // Walk source: keep, move forward or insert.
            for (int i = 0; i < src.Count; i++)
            {
                if (i < target.Count && eq.Equals(target[i], src[i])) continue;
                int j = -1;
                for (int k = i + 1; k < target.Count; k++)
                    if (eq.Equals(target[k], src[i])) { j = k; break; }
                if (j < 0) target.Insert(i, src[i]);
                else if (target is ObservableCollection<T> oc) oc.Move(j, i);
                else { T item = target[j]; target.RemoveAt(j); target.Insert(i, item); }
            }
            while (target.Count > src.Count) target.RemoveAt(target.Count - 1);
        }
    }

    // ---------------------------------------------------------------- logging

    public enum LogMessageSeverity
    {
        Information,
        Warning,
        Error,
    }

    public class LogMessage
    {
        public LogMessage(string text) : this(text, "General", LogMessageSeverity.Information) { }

        public LogMessage(string text, string category, LogMessageSeverity severity)
        {
            Text = text;
            Category = category;
            Severity = severity;
        }

        public string Text { get; }
        public string Category { get; }
        public LogMessageSeverity Severity { get; }

        public override string ToString() => Text;
    }

    public static class Logger
    {
        private static readonly object _lock = new object();

        public static List<LogMessage> Messages { get; } = new List<LogMessage>();

        public static event Action<LogMessage> MessageAdded;

        public static void AddMessage(string text) => AddMessage(new LogMessage(text));

        public static void AddMessage(LogMessage message)
        {
            if (message == null) return;
            lock (_lock) Messages.Add(message);
            MessageAdded?.Invoke(message);
        }
    }

    // ---------------------------------------------------------------- options

    public class SectionChangedEventArgs : EventArgs
    {
        public SectionChangedEventArgs(string section) { Section = section; }
        public string Section { get; }
    }

    public delegate void SectionChangedEventHandler(object sender, SectionChangedEventArgs e);

    // Values are keyed "<section>.<key>".
    public static class Options
    {
        // The module reads its options from a section named like the last part of this namespace.
        private static readonly string Main = typeof(Options).Namespace.Substring(typeof(Options).Namespace.LastIndexOf('.') + 1);

        private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static IDictionary<string, object> Defaults { get; } = new Dictionary<string, object>
        {
            [Main + ".Collision.Mode"] = 0,
            [Main + ".Collision.StopSimulation"] = false,
            [Main + ".Collision.LogToOutput"] = true,
            [Main + ".Collision.LogToFile"] = false,
            [Main + ".Collision.LogFile"] = Path.Combine(Path.GetTempPath(), "collisions.log"),
            [Main + ".Collision.FastCheck"] = false,
            [Main + ".SyncDataWorkObject.ModuleName"] = "CalibData",
            [Main + ".CreateWorkObjectTool.WobjStorageType"] = RapidStorageType.Persistent,
            [Main + ".CreateWorkObjectTool.SetWorkobjectAsActive"] = true,
        };

        public static event SectionChangedEventHandler SectionChanged;

        public static object GetValue(string section, string key)
        {
            string k = section + "." + key;
            if (_values.TryGetValue(k, out object v)) return v;
            return Defaults.TryGetValue(k, out v) ? v : null;
        }

        public static void SetValue(string section, string key, object value)
        {
            _values[section + "." + key] = value;
            int dot = key.IndexOf('.');
            SectionChanged?.Invoke(null, new SectionChangedEventArgs(section + "." + (dot < 0 ? key : key.Substring(0, dot))));
        }
    }

    // ---------------------------------------------------------------- quantities

    public enum BuiltinQuantity
    {
        None,
        Unknown,
        Length,
        Angle,
        Velocity,
        Time,
    }

    // A display unit: SI value = display value * factor.
    public class MeasuringUnit
    {
        private readonly double _factor;
        private readonly string _format;

        public MeasuringUnit(string displayName, double factor, string format)
        {
            DisplayName = displayName;
            _factor = factor;
            _format = format;
        }

        public string DisplayName { get; }

        public string ConvertFromSIToDisplayString(double value) =>
            (value / _factor).ToString(_format, CultureInfo.InvariantCulture);

        public double ConvertToSIFromDisplayString(string text)
        {
            if (text == null) throw new FormatException("No value.");
            return double.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture) * _factor;
        }

        public override string ToString() => DisplayName;
    }

    public class Quantity
    {
        /// <summary>
        /// Each quantity has one fixed display unit in this stub, unlike RobotStudio, where the
        /// user picks the units in the options.
        /// </summary>
        private static readonly Dictionary<BuiltinQuantity, Quantity> _builtin = new Dictionary<BuiltinQuantity, Quantity>
        {
            [BuiltinQuantity.None] = new Quantity(new MeasuringUnit(string.Empty, 1, "0.###")),
            [BuiltinQuantity.Unknown] = new Quantity(new MeasuringUnit(string.Empty, 1, "0.###")),
            [BuiltinQuantity.Length] = new Quantity(new MeasuringUnit("mm", 0.001, "0.###")),
            [BuiltinQuantity.Angle] = new Quantity(new MeasuringUnit("deg", System.Math.PI / 180, "0.###")),
            [BuiltinQuantity.Velocity] = new Quantity(new MeasuringUnit("mm/s", 0.001, "0.###")),
            [BuiltinQuantity.Time] = new Quantity(new MeasuringUnit("s", 1, "0.0#")),
        };

        private Quantity(MeasuringUnit unit) { ActiveMeasuringUnit = unit; }

        public MeasuringUnit ActiveMeasuringUnit { get; }

        public static Quantity Time => GetBuiltinQuantity(BuiltinQuantity.Time);

        public static Quantity GetBuiltinQuantity(BuiltinQuantity quantity) =>
            _builtin.TryGetValue(quantity, out Quantity q) ? q : throw new ArgumentOutOfRangeException(nameof(quantity));
    }
}

namespace ABB.Robotics.RobotStudio.Diagnostics
{
    public static class ApplicationLogger
    {
        public static void LogException(Exception ex) => LogException(ex, true);

        // The flag is accepted as the host does; the stand-in always logs to the output.
        public static void LogException(Exception ex, bool flag)
        {
            if (ex == null) return;
            Logger.AddMessage(new LogMessage(ex.GetType().Name + ": " + ex.Message, "Exception", LogMessageSeverity.Error));
        }
    }
}

namespace ABB.Robotics.RobotStudio.Controllers
{
    public static class ControllerManager
    {
        public static string LastUrl { get; private set; }

        public static void ShowControllerUserInterface(string url)
        {
            LastUrl = url;
            Logger.AddMessage("Controller user interface: " + url);
        }
    }
}

namespace ABB.Robotics.RobotStudio.Selection
{
    public static class SelectedObjects
    {
        private static readonly List<object> _items = new List<object>();

        public static event EventHandler SelectionChanged;

        public static IReadOnlyList<object> All => _items.AsReadOnly();

        // The one selected object, null when nothing or several are selected.
        public static object SingleSelectedObject
        {
            get => _items.Count == 1 ? _items[0] : null;
            set => Select(value);
        }

        // Replaces the selection (no argument or null clears it).
        public static void Select(params object[] objects)
        {
            _items.Clear();
            if (objects != null) _items.AddRange(objects.Where(o => o != null));
            SelectionChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
