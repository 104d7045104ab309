// Stand-in for the host application: simulation configurations, per-controller and per-task settings, stopwatches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ABB.Robotics.RobotStudio.Stations
{
    public class SimulationConfiguration : ProjectObject
    {
        VirtualTimeMode _timeMode = VirtualTimeMode.TimeSlice;
        string _initialState;

        public SimulationConfiguration()
        {
            ControllerConfigurations = new SettingsByKey<RsIrc5Controller, ControllerSimulationConfiguration>(this, c => new ControllerSimulationConfiguration(c));
            SimulatedObjects = new SimulatedObjectCollection(this);
            Stopwatches = new ProjectObjectCollection<SimulationStopwatch>(this);
            EventTable = new EventTable { Parent = this };
        }

        public VirtualTimeMode VirtualTimeMode { get => _timeMode; set => Set(ref _timeMode, value); }
        public string InitialState { get => _initialState; set => Set(ref _initialState, value); }
        public SettingsByKey<RsIrc5Controller, ControllerSimulationConfiguration> ControllerConfigurations { get; }
        public SimulatedObjectCollection SimulatedObjects { get; }
        public ProjectObjectCollection<SimulationStopwatch> Stopwatches { get; }
        public EventTable EventTable { get; }
    }

    // References to station objects (their Parent stays the station); changes are undoable and
    // reported as UpdateState on the configuration.
    public class SimulatedObjectCollection : Collection<ProjectObject>
    {
        readonly ProjectObject _owner;
        public SimulatedObjectCollection(ProjectObject owner) { _owner = owner; }

        protected override void InsertItem(int index, ProjectObject item)
        {
            base.InsertItem(index, item);
            Changed(() => { base.RemoveItem(index); });
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            Changed(() => { base.InsertItem(index, item); });
        }

        protected override void SetItem(int index, ProjectObject item)
        {
            var old = this[index];
            base.SetItem(index, item);
            Changed(() => { base.SetItem(index, old); });
        }

        protected override void ClearItems()
        {
            var old = new List<ProjectObject>(this);
            base.ClearItems();
            Changed(() => { foreach (var o in old) base.InsertItem(Count, o); });
        }

        void Changed(System.Action revert)
        {
            if (!Project.UndoContext.IsUndoing)
                Project.UndoContext.Record(() => { revert(); _owner.NotifyChanged(ProjectObjectChangeType.UpdateState); });
            _owner.NotifyChanged(ProjectObjectChangeType.UpdateState);
        }
    }

    // Settings per controller or per task; an entry is created with defaults on first access.
    public class SettingsByKey<TKey, TItem> : IEnumerable<TItem> where TItem : ProjectObject
    {
        readonly ProjectObject _owner;
        readonly Func<TKey, TItem> _create;
        readonly Dictionary<TKey, TItem> _items = new Dictionary<TKey, TItem>();
        public SettingsByKey(ProjectObject owner, Func<TKey, TItem> create) { _owner = owner; _create = create; }

        public TItem this[TKey key]
        {
            get
            {
                if (!_items.TryGetValue(key, out var cfg))
                {
                    _items[key] = cfg = _create(key);
                    cfg.Parent = _owner;
                }
                return cfg;
            }
        }

        public IEnumerator<TItem> GetEnumerator() => _items.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ControllerSimulationConfiguration : ProjectObject
    {
        bool _autoStart = true, _autoStop = true;
        RapidExecutionMode _runMode = RapidExecutionMode.Continuous;

        public ControllerSimulationConfiguration(RsIrc5Controller controller)
        {
            Controller = controller;
            TaskConfigurations = new SettingsByKey<RsTask, TaskSimulationConfiguration>(this, t => new TaskSimulationConfiguration(t));
        }

        public RsIrc5Controller Controller { get; }
        public override string DisplayName => Controller?.DisplayName;
        public bool AutoStartProgram { get => _autoStart; set => Set(ref _autoStart, value); }
        public bool AutoStopSimulation { get => _autoStop; set => Set(ref _autoStop, value); }
        public RapidExecutionMode RunMode { get => _runMode; set => Set(ref _runMode, value); }
        public SettingsByKey<RsTask, TaskSimulationConfiguration> TaskConfigurations { get; }
    }

    public class TaskSimulationConfiguration : ProjectObject
    {
        bool _active = true;
        string _entryPoint = "main";

        public TaskSimulationConfiguration(RsTask task) { Task = task; }

        public RsTask Task { get; }
        public override string DisplayName => Task?.DisplayName;
        public bool Active { get => _active; set => Set(ref _active, value); }
        public string EntryPoint { get => _entryPoint; set => Set(ref _entryPoint, value); }
    }

    public enum StopwatchTriggerType { None = 0, Value = 1, Signal = 2, Target = 3 }

    // A value: edited by copy, change, assign back.
    public struct StopwatchTrigger
    {
        public StopwatchTriggerType TriggerType { get; set; }
        public ProjectObject Source { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class SimulationStopwatch : ProjectObject
    {
        StopwatchTrigger _start, _stop;
        bool _uiVisible = true;

        public StopwatchTrigger StartTrigger { get => _start; set => Set(ref _start, value); }
        public StopwatchTrigger StopTrigger { get => _stop; set => Set(ref _stop, value); }
        public bool UIVisible { get => _uiVisible; set => Set(ref _uiVisible, value); }
    }
}
