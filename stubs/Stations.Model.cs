// Stand-in for the host application: the station object model (station, components, signals, properties, collisions, graphics).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations
{
    /// <summary>
    /// Holds an in-memory station model. The station owns collections of controllers, components,
    /// collision sets and other objects. Components, I/O signals and dynamic properties raise
    /// change events through their owning collections, and value-change handlers run inside a smart
    /// component context that is pushed before them and popped after. Names are made unique by
    /// numbered suffixes over a scope and its descendants, and temporary graphics are kept in a
    /// plain list that the station owns. Collision checks compare part boxes within each active set
    /// and remember the last contact for each pair, so only starts and ends are reported.
    /// </summary>
    public class CollectionChangedEventArgs : EventArgs { }

    public class Station : Project, IHasGraphicComponents
    {
        public static Station ActiveStation => Project.ActiveProject as Station;

        public Station()
        {
            Irc5Controllers = new ProjectObjectCollection<RsIrc5Controller>(this);
            GraphicComponents = new ProjectObjectCollection<GraphicComponent>(this);
            CollisionSets = new ProjectObjectCollection<CollisionSet>(this);
            SimulationConfigurations = new ProjectObjectCollection<SimulationConfiguration>(this);
            SavedStates = new ProjectObjectCollection<SavedState>(this);
            Cameras = new ProjectObjectCollection<Camera>(this);
        }

        public ProjectObjectCollection<RsIrc5Controller> Irc5Controllers { get; }
        public ProjectObjectCollection<GraphicComponent> GraphicComponents { get; }
        IEnumerable<GraphicComponent> IHasGraphicComponents.GraphicComponents => GraphicComponents;
        public IEnumerable<Conveyor> Conveyors => GraphicComponents.OfType<Conveyor>();
        public IEnumerable<Mechanism> Mechanisms => GraphicComponents.OfType<Mechanism>();
        public IEnumerable<SmartComponent> SmartComponents => GraphicComponents.OfType<SmartComponent>();
        public IEnumerable<Part> Parts => GraphicComponents.OfType<Part>();
        public ProjectObjectCollection<CollisionSet> CollisionSets { get; }
        public ProjectObjectCollection<SimulationConfiguration> SimulationConfigurations { get; }
        public ProjectObjectCollection<SavedState> SavedStates { get; }
        public ProjectObjectCollection<Camera> Cameras { get; }
        public Collection<ProjectDocument> Documents { get; } = new Collection<ProjectDocument>();
        public TemporaryGraphicCollection TemporaryGraphics { get; } = new TemporaryGraphicCollection();

        private RsTask _activeTask;
        // The task RAPID edits go to; the first motion task of the first controller unless set.
        public RsTask ActiveTask
        {
            get => _activeTask ?? Irc5Controllers.SelectMany(c => c.Tasks).FirstOrDefault();
            set => Set(ref _activeTask, value);
        }

        private BuiltInDataRecorderSignals _builtInSignals;
        public BuiltInDataRecorderSignals BuiltInDataRecorderSignals => _builtInSignals ?? (_builtInSignals = new BuiltInDataRecorderSignals(this));
        public DataRecorderSignalSet GetDataRecorderSignals() => new DataRecorderSignalSet(this);
    }

    public class SavedState : ProjectObject { }

    public class Camera : ProjectObject
    {
        private Vector3 _position, _target;
        public Vector3 Position { get => _position; set => Set(ref _position, value); }
        public Vector3 Target { get => _target; set => Set(ref _target, value); }
    }

    public interface IHasGraphicComponents { IEnumerable<GraphicComponent> GraphicComponents { get; } }

    public class GraphicComponent : ProjectObject
    {
        private bool _visible = true;
        private object _library;
        public bool Visible { get => _visible; set => Set(ref _visible, value); }
        // The library the component is linked to; null for a component owned by the station.
        public object Library { get => _library; set => Set(ref _library, value); }
        // The prototype a conveyor object source made this component from.
        internal ConveyorObjectPrototype SourcePrototype;
    }

    public class Part : GraphicComponent
    {
        private Vector3 _position, _size;
        // Centre of the part's axis-aligned box in world coordinates (m).
        public Vector3 Position { get => _position; set => Set(ref _position, value); }
        // Extent of the box along x, y and z (m).
        public Vector3 Size { get => _size; set => Set(ref _size, value); }
    }

    public class SmartComponent : GraphicComponent, IHasDynamicProperties, IHasIOSignals, IHasGraphicComponents
    {
        private bool _isProtected, _isBaseComponent, _canBeSimulated = true;

        public SmartComponent()
        {
            Properties = new DynamicPropertyCollection(this);
            IOSignals = new IOSignalCollection(this);
            GraphicComponents = new ProjectObjectCollection<GraphicComponent>(this);
        }

        public bool IsProtected { get => _isProtected; set => Set(ref _isProtected, value); }
        public bool IsBaseComponent { get => _isBaseComponent; set => Set(ref _isBaseComponent, value); }
        public bool CanBeSimulated { get => _canBeSimulated; set => Set(ref _canBeSimulated, value); }
        public DynamicPropertyCollection Properties { get; }
        public IOSignalCollection IOSignals { get; }
        public ProjectObjectCollection<GraphicComponent> GraphicComponents { get; }
        IEnumerable<GraphicComponent> IHasGraphicComponents.GraphicComponents => GraphicComponents;

        public event EventHandler<DynamicPropertyChangedEventArgs> PropertyChanged { add => Properties.DefinitionChanged += value; remove => Properties.DefinitionChanged -= value; }
        public event EventHandler<DynamicPropertyChangedEventArgs> PropertyValueChanged { add => Properties.ValueChanged += value; remove => Properties.ValueChanged -= value; }
        public event EventHandler<IOSignalChangedEventArgs> IOSignalChanged { add => IOSignals.DefinitionChanged += value; remove => IOSignals.DefinitionChanged -= value; }
        public event EventHandler<IOSignalChangedEventArgs> IOSignalValueChanged { add => IOSignals.ValueChanged += value; remove => IOSignals.ValueChanged -= value; }
    }

    public enum MechanismType { SerialRobot, ExternalAxis, Conveyor, Tool, Device }

    public class Mechanism : GraphicComponent
    {
        private MechanismType _type;
        private double[] _joints = new double[0];
        private bool _traceTcp;
        private Color? _traceColor;
        private Matrix4 _flange = Matrix4.Identity;
        private RsTask _task;

        public MechanismType MechanismType { get => _type; set => Set(ref _type, value); }
        public bool TraceTCP { get => _traceTcp; set => Set(ref _traceTcp, value); }
        public Color? TraceColor { get => _traceColor; set => Set(ref _traceColor, value); }
        // World frame of the mounting flange; tools held by the robot sit on it. Set by whatever moves the robot.
        public Matrix4 Flange { get => _flange; set => Set(ref _flange, value); }

        public double[] GetJointValues() => (double[])_joints.Clone();
        // The flag is the host's "check limits" switch; the stand-in has no joint limits.
        public void SetJointValues(double[] values, bool checkLimits)
        {
            var old = _joints;
            _joints = (double[])(values ?? new double[0]).Clone();
            Project.UndoContext.Record(() => SetJointValues(old, false));
            NotifyChanged(ProjectObjectChangeType.UpdateState);
        }

        // The task that drives this mechanism: as set, else the task of the mechanical unit that uses it.
        public RsTask Task
        {
            get => _task ?? ((ContainingProject as Station)?.Irc5Controllers
                .SelectMany(c => c.MechanicalUnits).FirstOrDefault(mu => mu.Mechanism == this)?.GetTask());
            set => Set(ref _task, value);
        }
    }

    public static class MechanismHelper
    {
        public static event EventHandler ClearTrace;
        // What the host's "clear TCP trace" command does for one mechanism.
        public static void RaiseClearTrace(Mechanism mechanism) => ClearTrace?.Invoke(mechanism, EventArgs.Empty);
    }

    // ---- signals and dynamic properties ----

    public enum IOSignalType { DigitalInput, DigitalOutput, AnalogInput, AnalogOutput, GroupInput, GroupOutput }

    public interface IHasIOSignals
    {
        IOSignalCollection IOSignals { get; }
        event EventHandler<IOSignalChangedEventArgs> IOSignalChanged;
        event EventHandler<IOSignalChangedEventArgs> IOSignalValueChanged;
    }

    public class IOSignalChangedEventArgs : EventArgs
    {
        public IOSignalChangedEventArgs(IOSignal signal) { Signal = signal; }
        public IOSignal Signal { get; }
    }

    public class IOSignal : ProjectObject
    {
        private object _value = 0;
        private IOSignalType _type;

        public IOSignal() { }
        public IOSignal(string name, IOSignalType type) { Name = name; _type = type; }

        public override string Name
        {
            get => base.Name;
            set { var old = base.Name; base.Name = value; if (old != value) Owner?.RaiseDefinitionChanged(this); }
        }
        public IOSignalType SignalType { get => _type; set { if (_type == value) return; Set(ref _type, value); Owner?.RaiseDefinitionChanged(this); } }
        // Digital and group signals hold an int, analog ones a double; the owner's IOSignalValueChanged follows each change.
        public object Value
        {
            get => _value;
            set { if (Equals(_value, value)) return; Set(ref _value, value); Owner?.RaiseValueChanged(this); }
        }
        private IOSignalCollection Owner => (Parent as IHasIOSignals)?.IOSignals;
    }

    public class IOSignalCollection : ProjectObjectCollection<IOSignal>
    {
        public IOSignalCollection(ProjectObject owner) : base(owner) { Parent = owner; }
        public ProjectObject Parent { get; }
        internal event EventHandler<IOSignalChangedEventArgs> ValueChanged, DefinitionChanged;
        // The changed signal heads the smart component change context while its handlers run.
        internal void RaiseValueChanged(IOSignal s) => InContext(s, () => ValueChanged?.Invoke(Parent, new IOSignalChangedEventArgs(s)));
        internal void RaiseDefinitionChanged(IOSignal s) => DefinitionChanged?.Invoke(Parent, new IOSignalChangedEventArgs(s));
        internal static void InContext(object item, Action raise)
        {
            var sc = global::RobotStudio.API.Internal.ApiServices.Modeling.SmartComponent;
            sc.PushContext(item);
            try { raise(); } finally { sc.PopContext(); }
        }
    }

    public static class KnownAttributeKey { public const string Quantity = "Quantity"; }

    public interface IHasDynamicProperties
    {
        DynamicPropertyCollection Properties { get; }
        event EventHandler<DynamicPropertyChangedEventArgs> PropertyChanged;
        event EventHandler<DynamicPropertyChangedEventArgs> PropertyValueChanged;
    }

    public class DynamicPropertyChangedEventArgs : EventArgs
    {
        public DynamicPropertyChangedEventArgs(DynamicProperty property) { Property = property; }
        public DynamicProperty Property { get; }
    }

    public class DynamicProperty : ProjectObject
    {
        private object _value;
        private Type _valueType;

        public DynamicProperty() { }
        public DynamicProperty(string name, Type valueType, object value) { Name = name; _valueType = valueType; _value = value; }

        public override string Name
        {
            get => base.Name;
            set { var old = base.Name; base.Name = value; if (old != value) Owner?.RaiseDefinitionChanged(this); }
        }
        public Type ValueType
        {
            get => _valueType ?? _value?.GetType() ?? typeof(object);
            set { if (_valueType == value) return; Set(ref _valueType, value); Owner?.RaiseDefinitionChanged(this); }
        }
        public object Value
        {
            get => _value;
            set { if (Equals(_value, value)) return; Set(ref _value, value); Owner?.RaiseValueChanged(this); }
        }
        // The value as shown: numbers with a Quantity attribute in the active unit of that quantity.
        public string DisplayValue
        {
            get
            {
                bool numeric = _value is double || _value is float || _value is int || _value is long || _value is short || _value is decimal;
                if (numeric && Attributes.TryGetValue(KnownAttributeKey.Quantity, out string q)
                    && Enum.TryParse(q, out BuiltinQuantity bq) && bq != BuiltinQuantity.None && bq != BuiltinQuantity.Unknown)
                {
                    var unit = Quantity.GetBuiltinQuantity(bq).ActiveMeasuringUnit;
                    return unit.ConvertFromSIToDisplayString(Convert.ToDouble(_value, CultureInfo.InvariantCulture)) + " " + unit.DisplayName;
                }
                return Convert.ToString(_value, CultureInfo.CurrentCulture) ?? string.Empty;
            }
        }
        private DynamicPropertyCollection Owner => (Parent as IHasDynamicProperties)?.Properties;
    }

    public class DynamicPropertyCollection : ProjectObjectCollection<DynamicProperty>
    {
        public DynamicPropertyCollection(ProjectObject owner) : base(owner) { Parent = owner; }
        public ProjectObject Parent { get; }
        internal event EventHandler<DynamicPropertyChangedEventArgs> ValueChanged, DefinitionChanged;
        internal void RaiseValueChanged(DynamicProperty p) => IOSignalCollection.InContext(p, () => ValueChanged?.Invoke(Parent, new DynamicPropertyChangedEventArgs(p)));
        internal void RaiseDefinitionChanged(DynamicProperty p) => DefinitionChanged?.Invoke(Parent, new DynamicPropertyChangedEventArgs(p));
    }

    // ---- names ----

    public static class NamingManager
    {
        public static string GetDefaultNameForType(Type type)
        {
            if (type == typeof(RsWorkObject)) return "Workobject";
            if (type == typeof(RsToolData)) return "Tooldata";
            var n = type.Name;
            return n.StartsWith("Rs") && n.Length > 2 && char.IsUpper(n[2]) ? n.Substring(2) : n;
        }

        public static string GetUniqueNameForType(Type type, ProjectObject scope) =>
            GetUniqueNameFromBaseName(GetDefaultNameForType(type), type, scope);

        // baseName_1, baseName_2, ...: the first not used by an object of the type in the scope (the scope and its descendants).
        public static string GetUniqueNameFromBaseName(string baseName, Type type, ProjectObject scope)
        {
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (scope != null)
            {
                if (type.IsInstanceOfType(scope) && scope.Name != null) used.Add(scope.Name);
                foreach (var o in scope.FindObjects(o => type.IsInstanceOfType(o), o => true))
                    if (o.Name != null) used.Add(o.Name);
            }
            for (int i = 1; ; i++)
            {
                var name = baseName + "_" + i.ToString(CultureInfo.InvariantCulture);
                if (!used.Contains(name)) return name;
            }
        }
    }

    // ---- temporary graphics (not part of the station model: never undone, never saved) ----

    public enum TemporaryGraphicKind { Text, Arrow, SurfaceRectangle, Trace }

    public class TemporaryGraphic
    {
        internal TemporaryGraphicCollection Owner;
        public TemporaryGraphicKind Kind { get; internal set; }
        public List<Vector3> Points { get; } = new List<Vector3>();
        public List<Color> Colors { get; } = new List<Color>();
        // Indices in Points where a trace starts a new, unconnected piece.
        public List<int> Breaks { get; } = new List<int>();
        public string Text { get; internal set; }
        public Color Color { get; internal set; }
        public Color BackColor { get; internal set; }
        public int Size { get; internal set; }
        public double Width { get; internal set; }
        public double Length { get; internal set; }
        public Vector2 ScreenOffset { get; internal set; }
        public bool Topmost { get; set; }
        public ProjectObject AttachedTo { get; private set; }
        public bool Deleted { get; private set; }

        public void Attach(ProjectObject obj) => AttachedTo = obj;
        public void ContinueTrace(Vector3 point, Color color, bool discontinue)
        {
            if (discontinue && Points.Count > 0) Breaks.Add(Points.Count);
            Points.Add(point);
            Colors.Add(color);
        }
        public void Delete()
        {
            Deleted = true;
            Owner?.Items.Remove(this);
        }
    }

    public class TemporaryGraphicCollection : IEnumerable<TemporaryGraphic>
    {
        internal List<TemporaryGraphic> Items { get; } = new List<TemporaryGraphic>();
        public int Count => Items.Count;
        public void Clear() { foreach (var g in Items.ToArray()) g.Delete(); }
        public IEnumerator<TemporaryGraphic> GetEnumerator() => Items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private TemporaryGraphic Add(TemporaryGraphic g) { g.Owner = this; Items.Add(g); return g; }

        /// <summary>
        /// Nothing is drawn in this stub: each Draw call only records the graphic's kind, points
        /// and style in the list, while RobotStudio shows the graphic in its 3D view.
        /// </summary>
        public TemporaryGraphic DrawText(Vector3 position, string text) =>
            DrawText(position, text, 12, Color.Black, Color.Transparent, new Vector2(0, 0), false);
        public TemporaryGraphic DrawText(Vector3 position, string text, int size, Color color, Color backColor, Vector2 offset, bool topmost)
        {
            var g = new TemporaryGraphic { Kind = TemporaryGraphicKind.Text, Text = text, Size = size, Color = color, BackColor = backColor, ScreenOffset = offset, Topmost = topmost };
            g.Points.Add(position);
            return Add(g);
        }
        public TemporaryGraphic DrawArrow(Vector3 from, Vector3 to, double length, int width, Color color)
        {
            var g = new TemporaryGraphic { Kind = TemporaryGraphicKind.Arrow, Length = length, Width = width, Color = color };
            g.Points.Add(from); g.Points.Add(to);
            return Add(g);
        }
        // A rectangle at origin spanned by the two edge vectors.
        public TemporaryGraphic DrawSurfaceRectangle(Vector3 origin, Vector3 edge1, Vector3 edge2, Color color)
        {
            var g = new TemporaryGraphic { Kind = TemporaryGraphicKind.SurfaceRectangle, Color = color };
            g.Points.Add(origin); g.Points.Add(edge1); g.Points.Add(edge2);
            return Add(g);
        }
        public TemporaryGraphic DrawTrace(Vector3 start, double width, double length)
        {
            var g = new TemporaryGraphic { Kind = TemporaryGraphicKind.Trace, Width = width, Length = length };
            g.Points.Add(start);
            g.Colors.Add(Color.Yellow);
            return Add(g);
        }
    }

    // ---- collisions ----

    public class CollisionSet : ProjectObject
    {
        private bool _active = true;
        private double _nearMiss;
        public bool Active { get => _active; set => Set(ref _active, value); }
        // Distance (m) under which two separate objects count as a near miss; 0 turns near misses off.
        public double NearMissDistance { get => _nearMiss; set => Set(ref _nearMiss, value); }
        // References, not children: the objects stay where they are in the station.
        public List<ProjectObject> ObjectsA { get; } = new List<ProjectObject>();
        public List<ProjectObject> ObjectsB { get; } = new List<ProjectObject>();
    }

    public enum CollisionEvent { CollisionStart, CollisionEnd, NearMissStart, NearMissEnd }

    public class CollisionEventArgs : EventArgs
    {
        public CollisionEventArgs(CollisionEvent ev, CollisionSet set, GraphicComponent first, GraphicComponent second)
        { CollisionEvent = ev; CollisionSet = set; FirstPart = first; SecondPart = second; }
        public CollisionEvent CollisionEvent { get; }
        public CollisionSet CollisionSet { get; }
        public GraphicComponent FirstPart { get; }
        public GraphicComponent SecondPart { get; }
    }

    public delegate void CollisionEventHandler(object sender, CollisionEventArgs e);

    public static class CollisionDetector
    {
        private enum Contact { None, NearMiss, Collision }
        private static readonly Dictionary<(CollisionSet, Part, Part), Contact> _reported = new Dictionary<(CollisionSet, Part, Part), Contact>();

        public static bool AutoCheck { get; set; }
        public static bool FastCheck { get; set; }
        public static event CollisionEventHandler Collision;

        public static void ResetCollisions() => _reported.Clear();

        // While a run steps, the simulator checks after each step; with AutoCheck on outside a run
        // (option "always"), a part moved or resized by the user is checked at once.
        static CollisionDetector()
        {
            ProjectObject.ProjectObjectChanged += (s, e) =>
            {
                if (AutoCheck && e.ChangeType == ProjectObjectChangeType.UpdateState && e.ChangedObject is Part
                    && Simulator.State != SimulationState.Running && e.ChangedObject.ContainingProject == Station.ActiveStation)
                    Check(Station.ActiveStation);
            };
        }

        // Compares the boxes of the parts of each active set (A against B) and reports what started or ended since the last check.
        public static void Check(Station station)
        {
            if (station == null) return;
            foreach (var set in station.CollisionSets.Where(s => s.Active).ToList())
            {
                var a = PartsOf(set.ObjectsA);
                var b = PartsOf(set.ObjectsB);
                foreach (var pa in a)
                    foreach (var pb in b)
                    {
                        if (pa == pb) continue;
                        var key = (set, pa, pb);
                        _reported.TryGetValue(key, out var old);
                        var now = Evaluate(pa, pb, set.NearMissDistance);
                        if (now == old) continue;
                        _reported[key] = now;
                        if (old == Contact.Collision) Raise(CollisionEvent.CollisionEnd, set, pa, pb);
                        if (old == Contact.NearMiss) Raise(CollisionEvent.NearMissEnd, set, pa, pb);
                        if (now == Contact.NearMiss) Raise(CollisionEvent.NearMissStart, set, pa, pb);
                        if (now == Contact.Collision) Raise(CollisionEvent.CollisionStart, set, pa, pb);
                    }
            }
        }

        private static void Raise(CollisionEvent ev, CollisionSet set, Part a, Part b) =>
            Collision?.Invoke(set, new CollisionEventArgs(ev, set, a, b));

        private static List<Part> PartsOf(IEnumerable<ProjectObject> objects) =>
            objects.SelectMany(o => o is Part p ? new[] { p } : o.FindObjects(c => c is Part, c => true).OfType<Part>())
                   .Where(p => p.ContainingProject != null).Distinct().ToList();

        /// <summary>
        /// Contact is judged only from each part's axis-aligned box, built from Position and Size,
        /// whereas RobotStudio tests the parts' geometry. Shapes that are not boxes, or rotated
        /// parts, can therefore collide or miss here where they would not in RobotStudio.
        /// </summary>
        private static Contact Evaluate(Part a, Part b, double nearMiss)
        {
            double g1 = Gap(a.Position.x, a.Size.x, b.Position.x, b.Size.x);
            double g2 = Gap(a.Position.y, a.Size.y, b.Position.y, b.Size.y);
            double g3 = Gap(a.Position.z, a.Size.z, b.Position.z, b.Size.z);
            if (g1 < 0 && g2 < 0 && g3 < 0) return Contact.Collision;
            double d = System.Math.Sqrt(Sq(System.Math.Max(g1, 0)) + Sq(System.Math.Max(g2, 0)) + Sq(System.Math.Max(g3, 0)));
            return nearMiss > 0 && d <= nearMiss ? Contact.NearMiss : Contact.None;
        }
        // Distance between two intervals given as centre and length; negative when they overlap.
        private static double Gap(double c1, double l1, double c2, double l2) => System.Math.Abs(c1 - c2) - (System.Math.Abs(l1) + System.Math.Abs(l2)) / 2;
        private static double Sq(double v) => v * v;
    }

    // ---- event table ----

    public class AttributeDictionary : Dictionary<string, object>
    {
        public new object this[string key]
        {
            get => TryGetValue(key, out var v) ? v : null;
            set => base[key] = value;
        }
    }

    public class EventTable : ProjectObject
    {
        public EventTable() { EventTableEntries = new ProjectObjectCollection<EventTableEntry>(this); }
        public ProjectObjectCollection<EventTableEntry> EventTableEntries { get; }
    }

    // One row: when the trigger evaluates true the action is executed.
    public class EventTableEntry : ProjectObject
    {
        private EventTableTrigger _trigger;
        private EventTableAction _action;
        public EventTableTrigger Trigger { get => _trigger; set => Set(ref _trigger, value); }
        public EventTableAction Action { get => _action; set => Set(ref _action, value); }
    }

    public class EventTableTrigger : ProjectObject { }
    public class EventTableAction : ProjectObject { }

    public class EventTableTriggerCustom : EventTableTrigger
    {
        private string _type;
        public string TriggerType { get => _type; set => Set(ref _type, value); }
        public new AttributeDictionary Attributes { get; } = new AttributeDictionary();
    }

    public class EventTableActionCustom : EventTableAction
    {
        private string _type;
        public string ActionType { get => _type; set => Set(ref _type, value); }
        public new AttributeDictionary Attributes { get; } = new AttributeDictionary();
    }

    public class EventTableActionVstaMacro : EventTableAction
    {
        private string _macro;
        public string MacroName { get => _macro; set => Set(ref _macro, value); }
    }
}
