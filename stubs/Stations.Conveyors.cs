// Stand-in for the host application: conveyors, the objects on them, their object source and controller connections.
using System;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations
{
    public enum ConveyorParameterizationType { Absolute, Relative }

    public class ConveyorParameterization : ProjectObject
    {
        private ConveyorParameterizationType _type = ConveyorParameterizationType.Absolute;
        private double _beltRange = 10;
        public ConveyorParameterizationType ParameterizationType { get => _type; set => Set(ref _type, value); }
        // Length of the belt (m); objects that pass it leave the conveyor.
        public double BeltRange { get => _beltRange; set => Set(ref _beltRange, value); }
    }

    public class Conveyor : GraphicComponent
    {
        private bool _stop;
        private double _targetVelocity;
        private Matrix4 _transform = Matrix4.Identity;

        public Conveyor()
        {
            Layout = new ConveyorLayout(this);
            ConveyorParameterization = new ConveyorParameterization();
        }

        public ConveyorLayout Layout { get; }
        public ConveyorParameterization ConveyorParameterization { get; }
        // World frame of the belt start; the belt runs along its x axis.
        public Matrix4 Transform { get => _transform; set => Set(ref _transform, value); }
        // Belt speed (m/s) while simulating.
        public double TargetVelocity { get => _targetVelocity; set => Set(ref _targetVelocity, value); }
        // True holds the belt still during a simulation.
        public bool Stop { get => _stop; set => Set(ref _stop, value); }

        public Matrix4 GetGlobalBeltFrame(double position) => _transform * new Matrix4(new Vector3(position, 0, 0));
        public double GetTravelDistance(Vector3 point) => _transform.InverseRigid().MultiplyPoint(point).x;

        // Puts a component on the belt at a position with an offset from the belt frame.
        public void PlaceObject(GraphicComponent gc, double position, Matrix4 offset) => Place(gc, position, offset, true);

        internal ConveyorObject Place(GraphicComponent gc, double position, Matrix4 offset, bool linkPrototype)
        {
            var co = new ConveyorObject { Name = gc.Name, Offset = offset, Prototype = gc.SourcePrototype };
            co.Graphics.Add(gc);
            Layout.Objects.Add(co);
            co.Position = position;
            co.UpdateGraphic();
            if (linkPrototype && gc.SourcePrototype != null) gc.SourcePrototype.ConveyorObject = co;
            return co;
        }

        // Takes an object off the belt: work objects following it are released, and a placed prototype is no longer placed.
        public void RemoveObject(ConveyorObject co)
        {
            if (co == null) return;
            foreach (var w in co.FollowingWorkObjects().ToList()) co.DetachWorkObject(w);
            Layout.Objects.Remove(co);
            if (co.Prototype != null && co.Prototype.ConveyorObject == co) co.Prototype.ConveyorObject = null;
        }

        // One simulation step: moves the objects at TargetVelocity unless stopped, drops those past
        // the belt's end and lets an enabled object source feed its prototypes at their pitch.
        public void Advance(double seconds)
        {
            if (_stop) return;
            double d = _targetVelocity * seconds;
            double range = ConveyorParameterization.BeltRange;
            foreach (var co in Layout.Objects.ToList())
            {
                co.Position += d;
                if (range > 0 && co.Position > range) RemoveObject(co);
            }
            Layout.ObjectSource.Feed(this, d);
        }
    }

    public class ConveyorLayout
    {
        private readonly Conveyor _conveyor;
        public ConveyorLayout(Conveyor conveyor)
        {
            _conveyor = conveyor;
            ConveyorConnections = new ProjectObjectCollection<ConveyorConnection>(conveyor);
            Objects = new ProjectObjectCollection<ConveyorObject>(conveyor);
            var sources = new ProjectObjectCollection<ConveyorObjectSource>(conveyor);
            sources.Add(ObjectSource = new ConveyorObjectSource { Name = "ObjectSource" });
        }
        // Connections, objects and the source are children of the conveyor itself.
        public ProjectObjectCollection<ConveyorConnection> ConveyorConnections { get; }
        public ProjectObjectCollection<ConveyorObject> Objects { get; }
        public ConveyorObjectSource ObjectSource { get; }

        // Empties the belt and restarts the object source from its first prototype.
        public Task Reset()
        {
            foreach (var co in Objects.ToList()) _conveyor.RemoveObject(co);
            ObjectSource.Restart();
            return Task.FromResult(0);
        }
    }

    public class ConveyorObject : ProjectObject
    {
        private double _position;
        private Matrix4 _offset = Matrix4.Identity;

        public ConveyorObject() { Graphics = new ProjectObjectCollection<GraphicComponent>(this); }

        internal ProjectObjectCollection<GraphicComponent> Graphics { get; }
        public GraphicComponent GraphicComponent => Graphics.FirstOrDefault();
        public ConveyorObjectPrototype Prototype { get; internal set; }
        // Distance along the belt (m).
        public double Position { get => _position; set { Set(ref _position, value); UpdateGraphic(); } }
        public Matrix4 Offset { get => _offset; set { Set(ref _offset, value); UpdateGraphic(); } }
        public Matrix4 GlobalMatrix => Parent is Conveyor c ? c.GetGlobalBeltFrame(_position) * _offset : _offset;

        // Keeps a part's box where the object is on the belt.
        internal void UpdateGraphic()
        {
            if (GraphicComponent is Part p && Parent is Conveyor) p.Position = GlobalMatrix.Translation;
        }

        public void AttachWorkObject(RsWorkObject wobj) => wobj.SetUserFrameFollowObject(this);
        public void DetachWorkObject(RsWorkObject wobj) { if (wobj.GetUserFrameFollowObject() == this) wobj.SetUserFrameFollowObject(null); }

        internal System.Collections.Generic.IEnumerable<RsWorkObject> FollowingWorkObjects() =>
            (ContainingProject as Station)?.Irc5Controllers.SelectMany(c => c.AllTasks).SelectMany(t => t.DataDeclarations)
                .OfType<RsWorkObject>().Where(w => w.GetUserFrameFollowObject() == this) ?? Enumerable.Empty<RsWorkObject>();
    }

    public class ConveyorObjectPrototype : ProjectObject
    {
        private GraphicComponent _gc;
        private double _pitch;
        private Matrix4 _offset = Matrix4.Identity;
        private ConveyorObject _placed;

        // The station component copies are made from (a reference, not a child).
        public GraphicComponent GraphicComponent { get => _gc; set => Set(ref _gc, value); }
        // Distance (m) the belt moves after this object before the source feeds the next one.
        public double Pitch { get => _pitch; set => Set(ref _pitch, value); }
        public Matrix4 Offset { get => _offset; set => Set(ref _offset, value); }
        // The copy placed on the belt by hand, or null.
        public ConveyorObject ConveyorObject { get => _placed; set => Set(ref _placed, value); }
        public bool Placed => _placed != null && _placed.Parent is Conveyor;
    }

    public class ConveyorObjectSource : ProjectObject
    {
        private bool _enabled;
        private double? _sinceLast;
        private double _lastPitch;
        private int _next;

        public ConveyorObjectSource() { ConveyorObjectPrototypes = new ProjectObjectCollection<ConveyorObjectPrototype>(this); }

        public ProjectObjectCollection<ConveyorObjectPrototype> ConveyorObjectPrototypes { get; }
        public bool Enabled { get => _enabled; set => Set(ref _enabled, value); }

        public void AddPart(GraphicComponent gc, double pitch, Matrix4 offset) =>
            ConveyorObjectPrototypes.Add(new ConveyorObjectPrototype { Name = gc.Name, GraphicComponent = gc, Pitch = pitch, Offset = offset });

        // A new, hidden copy of the prototype's component, ready to be placed on the belt.
        public GraphicComponent GetGraphicComponent(ConveyorObjectPrototype prototype)
        {
            var src = prototype?.GraphicComponent;
            if (src == null) return null;
            var gc = (GraphicComponent)Activator.CreateInstance(src.GetType());
            gc.Name = NamingManager.GetUniqueNameFromBaseName(src.Name ?? "Object", src.GetType(), ContainingProject ?? (ProjectObject)this);
            if (src is Part sp && gc is Part p) { p.Size = sp.Size; p.Position = sp.Position; }
            gc.Visible = false;
            gc.SourcePrototype = prototype;
            return gc;
        }

        internal void Restart() { _sinceLast = null; _next = 0; _lastPitch = 0; }

        // Feeds the next prototype when the belt has moved the last fed object's pitch (the first at once).
        internal void Feed(Conveyor conveyor, double moved)
        {
            if (!_enabled || ConveyorObjectPrototypes.Count == 0) return;
            if (_sinceLast == null) { Emit(conveyor, 0); return; }
            _sinceLast += moved;
            while (_lastPitch > 0 && _sinceLast >= _lastPitch) Emit(conveyor, _sinceLast.Value - _lastPitch);
        }

        private void Emit(Conveyor conveyor, double position)
        {
            var proto = ConveyorObjectPrototypes[_next % ConveyorObjectPrototypes.Count];
            _next++;
            _sinceLast = position;
            _lastPitch = proto.Pitch;
            var gc = GetGraphicComponent(proto);
            if (gc == null) return;
            gc.Visible = true;
            conveyor.Place(gc, position, proto.Offset, false);
        }
    }

    public class ConveyorConnection : ProjectObject
    {
        private RsIrc5Controller _ctrl;
        private string _unit = string.Empty;
        private double _max, _min, _window, _offset;

        public RsIrc5Controller Irc5Controller { get => _ctrl; set => Set(ref _ctrl, value); }
        public string MechanicalUnitName { get => _unit; set => Set(ref _unit, value ?? string.Empty); }
        public double MaximumDistance { get => _max; set => Set(ref _max, value); }
        public double MinimumDistance { get => _min; set => Set(ref _min, value); }
        public double StartWindowWidth { get => _window; set => Set(ref _window, value); }
        public double TravelOffset { get => _offset; set => Set(ref _offset, value); }

        // True while a work object of this connection's unit follows an object on the conveyor.
        public bool ObjectConnected =>
            (ContainingProject as Station)?.Irc5Controllers.SelectMany(c => c.AllTasks).SelectMany(t => t.DataDeclarations)
                .OfType<RsWorkObject>().Any(w => w.GetUserFrameFollowObject() is ConveyorObject co && co.Parent == Parent
                    && string.Equals(w.UserFrameMechanicalUnit, _unit, StringComparison.OrdinalIgnoreCase)) ?? false;

        public RsMechanicalUnit GetMechanicalUnit() =>
            _ctrl?.MechanicalUnits.FirstOrDefault(m => string.Equals(m.Name, _unit, StringComparison.OrdinalIgnoreCase));
        public RsTask GetTask() => GetMechanicalUnit()?.GetTask();
    }
}
