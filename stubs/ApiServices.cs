// Stand-in for the host application: the internal API services (conveyor, modeling, physics, simulator) and the controller event hub.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;

namespace RobotStudio.API.Internal
{
    public static class ApiServices
    {
        public static ConveyorService Conveyor { get; } = new ConveyorService();
        public static ModelingService Modeling { get; } = new ModelingService();
        // The stand-in has no physics engine, so there is no physics service.
        public static PhysicsService Physics { get; set; }
        public static SimulatorService Simulator { get; } = new SimulatorService();
    }

    // Moves conveyor connection settings between a connection and its controller's configuration (mm there, m here).
    public class ConveyorService
    {
        public ConveyorConnection GetConnection(RsIrc5Controller controller, string mechUnitName) =>
            Project.ActiveProject?.FindObjects(o => o is ConveyorConnection c && c.Irc5Controller == controller
                                                    && string.Equals(c.MechanicalUnitName, mechUnitName, StringComparison.OrdinalIgnoreCase),
                                               o => true)
                   .Cast<ConveyorConnection>().FirstOrDefault();

        public void UpdateConnectionFromController(ConveyorConnection connection)
        {
            var cfg = Config(connection, out var cnv);
            if (cnv == null) return;
            connection.MaximumDistance = Mm(cnv.MaxDist) / 1000;
            connection.MinimumDistance = Mm(cnv.MinDist) / 1000;
            var width = StartWindowWidthMm(cfg, cnv);
            if (width.HasValue) connection.StartWindowWidth = width.Value / 1000;
        }

        public bool IsSetupUpdated(ConveyorConnection connection)
        {
            var cfg = Config(connection, out var cnv);
            if (cnv == null) return false;
            var width = StartWindowWidthMm(cfg, cnv);
            return Near(Mm(cnv.MaxDist) / 1000, connection.MaximumDistance)
                && Near(Mm(cnv.MinDist) / 1000, connection.MinimumDistance)
                && width.HasValue && Near(width.Value / 1000, connection.StartWindowWidth);
        }

        public Task UpdateControllerFromConnection(ConveyorConnection connection)
        {
            var cfg = Config(connection, out var cnv);
            if (cfg == null) return Task.CompletedTask;
            if (cnv == null)
                cfg.Conveyors[connection.MechanicalUnitName] = cnv = new VcConfigurationData.CfgConveyor { Unit = connection.MechanicalUnitName };
            cnv.MaxDist = Text(connection.MaximumDistance * 1000);
            cnv.MinDist = Text(connection.MinimumDistance * 1000);
            if (cfg.IsPaintSystem)
            {
                if (cfg.PaintParameters == null) cfg.PaintParameters = new ConveyorPibFileParameters();
                cfg.PaintParameters.StWndWidth = connection.StartWindowWidth * 1000;
            }
            else
            {
                var entry = StartWinWidthEntry(cfg, cnv);
                if (entry == null) cfg.EioCommands.Add(entry = new VcConfigurationData.EioCommand { Unit = cnv.Unit, Type = "StartWinWidth" });
                entry.Value = Text(connection.StartWindowWidth * 1000);
            }
            return Task.CompletedTask;
        }

        // The unit's base frame sits at the connection point on the belt.
        public bool IsBaseFrameUpdated(ConveyorConnection connection)
        {
            var mu = connection.GetMechanicalUnit();
            if (mu == null || !(connection.Parent is Conveyor conveyor)) return false;
            return mu.GetGlobalBaseFrameMatrix().Translation.AlmostEquals(conveyor.GetGlobalBeltFrame(connection.TravelOffset).Translation, 0.001);
        }

        static VcConfigurationData Config(ConveyorConnection connection, out VcConfigurationData.CfgConveyor cnv)
        {
            cnv = null;
            var cfg = connection.Irc5Controller == null ? null : VcManager.GetConfigData(connection.Irc5Controller);
            if (cfg != null && connection.MechanicalUnitName != null) cfg.Conveyors.TryGetValue(connection.MechanicalUnitName, out cnv);
            return cfg;
        }

        static double? StartWindowWidthMm(VcConfigurationData cfg, VcConfigurationData.CfgConveyor cnv)
        {
            if (cfg.IsPaintSystem) return cfg.PaintParameters?.StWndWidth;
            var entry = StartWinWidthEntry(cfg, cnv);
            return string.IsNullOrEmpty(entry?.Value) ? (double?)null : Mm(entry.Value);
        }

        static VcConfigurationData.EioCommand StartWinWidthEntry(VcConfigurationData cfg, VcConfigurationData.CfgConveyor cnv) =>
            cfg.EioCommands.FirstOrDefault(e => string.Equals(e.Unit, cnv.Unit, StringComparison.OrdinalIgnoreCase) && e.Type != null && e.Type.StartsWith("StartWinWidth"));

        static double Mm(string text) => string.IsNullOrEmpty(text) ? 0 : Convert.ToDouble(text, CultureInfo.InvariantCulture);
        static string Text(double mm) => mm.ToString("R", CultureInfo.InvariantCulture);
        static bool Near(double a, double b) => Math.Abs(a - b) < 1e-9;
    }

    public class ModelingService
    {
        public SmartComponentService SmartComponent { get; } = new SmartComponentService();
    }

    // The chain of signals/properties (or texts) that smart component logic is currently evaluating, innermost first.
    public class SmartComponentService
    {
        readonly List<object> context = new List<object>();
        public IEnumerable<object> Context => context.AsReadOnly();
        // Whoever propagates a smart component change pushes the object it is evaluating and pops it afterwards.
        public void PushContext(object item) => context.Insert(0, item);
        public void PopContext() { if (context.Count > 0) context.RemoveAt(0); }
    }

    public class PhysicsService
    {
        // Physical bodies the engine would simulate.
        public List<ProjectObject> Bodies { get; } = new List<ProjectObject>();
        public bool CanSimulate() => Bodies.Count > 0;
    }

    // Registered simulation actors: the simulator creates them for the configuration it starts.
    public class SimulatorService
    {
        public void RegisterSimActorType(Type objectType, Type actorType, Func<object, bool> predicate) =>
            ABB.Robotics.RobotStudio.Stations.Simulator.RegisterSimActorType(objectType, actorType, predicate);
    }

    public class IOEventArgs : EventArgs
    {
        public IOEventArgs(RsIrc5Controller ctrl, string signal, object value, double processTime)
        { Ctrl = ctrl; Signal = signal; Value = value; ProcessTime = processTime; }
        public RsIrc5Controller Ctrl { get; }
        public string Signal { get; }
        public object Value { get; }
        public double ProcessTime { get; }   // seconds
    }

    public class MotionEventArgs : EventArgs
    {
        public MotionEventArgs(RsIrc5Controller ctrl, string mechUnit, int signal, string data, double processTime)
        { Ctrl = ctrl; MechUnit = mechUnit; Signal = signal; Data = data; ProcessTime = processTime; }
        public RsIrc5Controller Ctrl { get; }
        public string MechUnit { get; }
        public int Signal { get; }
        public string Data { get; }
        public double ProcessTime { get; }   // seconds
    }

    // Controller events; a virtual controller raises them through the Raise methods.
    public static class ControllerHelper
    {
        public static event EventHandler ControllerStateChanged;
        public static event Action<IOEventArgs> IOEvent;
        public static event Action<MotionEventArgs> MotionEvent;
        public static event Action<RsIrc5Controller, string> SystemIdChanged;

        public static void RaiseControllerStateChanged(RsIrc5Controller controller) => ControllerStateChanged?.Invoke(controller, EventArgs.Empty);

        // Delivered only when the signal is subscribed on the controller's info stream (as the real stream does).
        public static void RaiseIOEvent(IOEventArgs args)
        {
            if (args.Ctrl == null || args.Ctrl.GetControllerConnection().InfoStream.GetInfoStreamHelper().IsIOSignalSubscribed(args.Signal))
                IOEvent?.Invoke(args);
        }

        // Delivered only when the mechanical unit's motion signals are subscribed on the controller's info stream.
        public static void RaiseMotionEvent(MotionEventArgs args)
        {
            if (args.Ctrl == null || args.Ctrl.GetControllerConnection().InfoStream.GetInfoStreamHelper().IsMocSignalSubscribed(args.MechUnit))
                MotionEvent?.Invoke(args);
        }

        public static void RaiseSystemIdChanged(RsIrc5Controller controller, string oldSystemId) => SystemIdChanged?.Invoke(controller, oldSystemId);
    }

    // Connects queued objects on a conveyor to its connection's work object, one at a time.
    public class ConveyorConnectionQueueManager
    {
        static readonly Dictionary<ConveyorConnection, List<ConveyorObject>> queues = new Dictionary<ConveyorConnection, List<ConveyorObject>>();
        static readonly Dictionary<ConveyorConnection, ConveyorObject> connected = new Dictionary<ConveyorConnection, ConveyorObject>();
        readonly ConveyorConnection connection;

        public ConveyorConnectionQueueManager(ConveyorConnection connection)
        {
            this.connection = connection;
            if (!queues.ContainsKey(connection)) queues[connection] = new List<ConveyorObject>();
        }

        public IReadOnlyList<ConveyorObject> Queue => queues[connection];
        public ConveyorObject ConnectedObject => connected.TryGetValue(connection, out var o) ? o : null;

        public Task AddObjectToQueue(ConveyorObject obj) { queues[connection].Add(obj); return Task.CompletedTask; }
        public Task ClearQueue() { queues[connection].Clear(); return Task.CompletedTask; }

        // Connects the first queued object at once, wherever it is on the belt.
        public Task ForceConnection()
        {
            var q = queues[connection];
            if (q.Count > 0) { connected[connection] = q[0]; q.RemoveAt(0); }
            return Task.CompletedTask;
        }

        // The stand-in's controller runs no RAPID, so no WaitWObj instruction is ever waited for.
        public Task WaitForWaitWobj(int timeoutMs) => Task.CompletedTask;
    }
}
