// Stand-in for the host application: the simulator (state, time steps, events, simulation actors, recording).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace ABB.Robotics.RobotStudio.Stations
{
    public enum SimulationState
    {
        Undefined, NoSimulationConfiguration, Stopped, Starting, Running, Paused, Resumed,
        PausedByUser, PausedTimeBreakpoint, PausedRapidBreakpoint
    }

    public enum VirtualTimeMode { TimeSlice, FreeRun }

    public enum SimulationActorState { Calculated }

    public enum SimEventType { StopwatchResult }

    public class TickEventArgs : EventArgs
    {
        public TickEventArgs(double time) { Time = time; }
        public double Time { get; }   // ms
    }

    public class EvaluateTriggerEventArgs : EventArgs
    {
        public EvaluateTriggerEventArgs(EventTableTrigger trigger, double time) { Trigger = trigger; Time = time; }
        public EventTableTrigger Trigger { get; }
        public double Time { get; }   // ms
        public bool Execute { get; set; }
    }

    public class ExecuteActionEventArgs : EventArgs
    {
        public ExecuteActionEventArgs(EventTableAction action, double time) { Action = action; Time = time; }
        public EventTableAction Action { get; }
        public double Time { get; }   // ms
    }

    public interface ISimulationActor
    {
        int Priority { get; }
        void Initialize(ProjectObject simulatedObject);
        Task<bool> BeforeStart();
        Task Start();
        Task Stop();
        void QuerySimStep(double prevSimTime, ref double suggestedStep, ref double minStep);
        Task BeginSetSimTime(double simTime, double prevSimTime);
        Task EndSetSimTime(double simTime);
        SimulationActorState GetSimulationActorState();
    }

    public static class Simulator
    {
        class ActorRegistration { public Type ObjectType, ActorType; public Func<object, bool> Predicate; }

        static readonly List<ActorRegistration> _registrations = new List<ActorRegistration>();
        static readonly List<ISimulationActor> _actors = new List<ISimulationActor>();
        static readonly Dictionary<object, bool> _fired = new Dictionary<object, bool>();
        static SimulationConfiguration _active;
        static Project _syncedProject;
        static SimulationState _state = SimulationState.NoSimulationConfiguration;   // until a station with a configuration is open

        static Simulator()
        {
            Project.ActiveProjectChanged += (s, e) =>
            {
                if (_state == SimulationState.Running || _state == SimulationState.Resumed)
                    StopAsync();
                SyncToProject();
            };
        }

        public static double TimeStep { get; set; } = 20;   // ms
        public static double CurrentTime { get; private set; }   // ms
        public static bool RecordingEnabled { get; set; }
        public static DataRecorder DataRecorder { get; } = new DataRecorder();
        public static SimulationState State => _state;

        public static SimulationConfiguration ActiveConfiguration
        {
            get { if (Project.ActiveProject != _syncedProject) SyncToProject(); return _active; }
            set { if (Project.ActiveProject != _syncedProject) SyncToProject(); SetActive(value); }
        }

        public static event EventHandler ActiveConfigurationChanged;
        public static event CancelEventHandler Starting;
        public static event EventHandler StateChanged;
        public static event EventHandler Tick;
        public static event EventHandler Stepping;
        public static event EventHandler<EvaluateTriggerEventArgs> EvaluateTrigger;
        public static event EventHandler<ExecuteActionEventArgs> ExecuteAction;

        // The active configuration follows the active station: its first configuration when it changes.
        static void SyncToProject()
        {
            _syncedProject = Project.ActiveProject;
            SetActive((_syncedProject as Station)?.SimulationConfigurations.FirstOrDefault());
        }

        static void SetActive(SimulationConfiguration value)
        {
            if (value == _active) return;
            _active = value;
            ActiveConfigurationChanged?.Invoke(null, EventArgs.Empty);
            if (value == null && _state == SimulationState.Stopped) SetState(SimulationState.NoSimulationConfiguration);
            else if (value != null && _state == SimulationState.NoSimulationConfiguration) SetState(SimulationState.Stopped);
        }

        static void SetState(SimulationState s)
        {
            _state = s;
            StateChanged?.Invoke(null, EventArgs.Empty);
        }

        // Actors of actorType are created at each start for every object of objectType (the active
        // configuration or one of its simulated objects) that the predicate accepts.
        public static void RegisterSimActorType(Type objectType, Type actorType, Func<object, bool> predicate)
            => _registrations.Add(new ActorRegistration { ObjectType = objectType, ActorType = actorType, Predicate = predicate });

        public static void RegisterSimulationActor(Type actorType, Func<SimulationConfiguration, bool> predicate)
            => RegisterSimActorType(typeof(SimulationConfiguration), actorType, o => predicate((SimulationConfiguration)o));

        public static async Task StartAsync()
        {
            var cfg = ActiveConfiguration;
            if (cfg == null || (_state != SimulationState.Stopped && _state != SimulationState.Undefined)) return;
            var args = new CancelEventArgs();
            Starting?.Invoke(null, args);
            if (args.Cancel) return;

            // The run's changes join the newest undo step (the Play command's) until it stops.
            Project.UndoContext.AppendToUndoStep(null);
            CurrentTime = 0;
            _fired.Clear();
            SimRecorder.Clear();
            _actors.Clear();
            var candidates = new List<ProjectObject> { cfg };
            candidates.AddRange(cfg.SimulatedObjects);
            var created = new List<ISimulationActor>();
            foreach (var reg in _registrations)
                foreach (var obj in candidates.Where(o => reg.ObjectType.IsInstanceOfType(o) && (reg.Predicate == null || reg.Predicate(o))))
                {
                    var actor = (ISimulationActor)Activator.CreateInstance(reg.ActorType);
                    actor.Initialize(obj);
                    created.Add(actor);
                }
            foreach (var actor in created.OrderBy(a => a.Priority))
            {
                if (await (actor.BeforeStart() ?? Task.FromResult(true))) _actors.Add(actor);
                else (actor as IDisposable)?.Dispose();
            }
            foreach (var actor in _actors)
            {
                var t = actor.Start();
                if (t != null) await t;
            }
            VirtualController.Start(cfg);
            DataRecorder.StartSinks();
            SetState(SimulationState.Running);
        }

        // A paused run that can be resumed is reported as Resumed.
        public static Task PauseAsync()
        {
            if (_state == SimulationState.Running) SetState(SimulationState.Resumed);
            return Task.CompletedTask;
        }

        public static Task ResumeAsync()
        {
            if (_state == SimulationState.Resumed) SetState(SimulationState.Running);
            return Task.CompletedTask;
        }

        // Steps a paused run by one time step (it stays Resumed); pauses a running one.
        public static Task StepAsync()
        {
            if (_state == SimulationState.Running) SetState(SimulationState.Resumed);
            else if (_state == SimulationState.Resumed) DoStep();
            return Task.CompletedTask;
        }

        public static async Task StopAsync()
        {
            if (_state != SimulationState.Running && _state != SimulationState.Resumed) return;
            VirtualController.Stop();
            var actors = _actors.ToList();
            _actors.Clear();
            foreach (var actor in actors)
            {
                var t = actor.Stop();
                if (t != null) await t;
                (actor as IDisposable)?.Dispose();
            }
            DataRecorder.StopSinks(CurrentTime / 1000.0);
            SetState(SimulationState.Stopped);
            Project.UndoContext.EndUndoStep();
        }

        // One time step while running; the host window's timer calls it, tests call it directly.
        public static void AdvanceStep()
        {
            if (_state == SimulationState.Running) DoStep();
        }

        static void DoStep()
        {
            var prev = CurrentTime;
            CurrentTime = prev + TimeStep;
            var now = CurrentTime;
            foreach (var actor in _actors.ToList()) actor.BeginSetSimTime(now, prev);
            VirtualController.Step(now);
            Stepping?.Invoke(null, EventArgs.Empty);
            var station = Station.ActiveStation;
            if (station != null)
                foreach (var conveyor in station.GraphicComponents.OfType<Conveyor>().ToList())
                    conveyor.Advance(TimeStep / 1000.0);
            foreach (var actor in _actors.ToList()) actor.EndSetSimTime(now);
            if (NotRunning) return;
            DataRecorder.Feed(now / 1000.0);
            if (station != null && CollisionDetector.AutoCheck) CollisionDetector.Check(station);
            if (NotRunning) return;
            EvaluateEventTable(now);
            if (NotRunning) return;
            if (RecordingEnabled) SimRecorder.AddFrame(now);
            Tick?.Invoke(null, new TickEventArgs(now));
        }

        static bool NotRunning => _state != SimulationState.Running && _state != SimulationState.Resumed;

        // Each entry's trigger is evaluated; its action runs when the trigger becomes true.
        static void EvaluateEventTable(double time)
        {
            var table = _active?.EventTable;
            if (table == null) return;
            foreach (var entry in table.EventTableEntries.ToList())
            {
                var e = new EvaluateTriggerEventArgs(entry.Trigger, time);
                EvaluateTrigger?.Invoke(null, e);
                _fired.TryGetValue(entry, out bool was);
                _fired[entry] = e.Execute;
                if (e.Execute && !was && entry.Action != null)
                    ExecuteAction?.Invoke(null, new ExecuteActionEventArgs(entry.Action, time));
            }
        }
    }

    // Keeps the last run's recorded frames and events.
    public static class SimRecorder
    {
        public class Recording
        {
            public List<double> FrameTimes { get; } = new List<double>();
            // The joint values of the station's mechanisms at each frame.
            public List<Dictionary<Mechanism, double[]>> FrameJoints { get; } = new List<Dictionary<Mechanism, double[]>>();
            public List<RecordedEvent> Events { get; } = new List<RecordedEvent>();
        }
        public class RecordedEvent
        {
            public double Time; public ProjectObject Source; public SimEventType Type; public string Data;
        }

        static Recording _recording = new Recording();

        public static Recording GetRecording() => _recording;
        public static void RecordEvent(ProjectObject source, SimEventType type, string data)
            => _recording.Events.Add(new RecordedEvent { Time = Simulator.CurrentTime, Source = source, Type = type, Data = data });
        internal static void Clear() => _recording = new Recording();
        internal static void AddFrame(double time)
        {
            _recording.FrameTimes.Add(time);
            _recording.FrameJoints.Add(Station.ActiveStation?.Mechanisms.ToDictionary(m => m, m => m.GetJointValues()) ?? new Dictionary<Mechanism, double[]>());
        }
    }
}
