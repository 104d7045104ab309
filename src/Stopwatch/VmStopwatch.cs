/*
 * Supplies the stopwatch window's data: one VmStopwatchItem per UI-visible stopwatch in the active
 * simulation configuration, plus the trigger sources and trigger names the items offer. The
 * constructor subscribes to project-object and active-configuration changes, and Dispose
 * unsubscribes. These events either rebuild the items and source lists or raise property changes
 * on the affected item. Items read their choices back through GetSources and GetNames. The most
 * recently constructed instance is published through Instance until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;

namespace RobotStudio.UI.Simulation.Stopwatch
{
    class VmStopwatch : IDisposable
    {
        /// <summary>
        /// Registers StopwatchLogic as a simulation actor for SimulationConfiguration, with a
        /// predicate that is true only when the configuration holds at least one stopwatch.
        /// </summary>
        static VmStopwatch()
        {
            API.Internal.ApiServices.Simulator.RegisterSimActorType(
                typeof(SimulationConfiguration),
                typeof(StopwatchLogic), 
                o => ((SimulationConfiguration)o).Stopwatches.Count > 0);
        }

        /// <summary>
        /// Set at the end of the constructor and set to null in Dispose.
        /// </summary>
        internal static VmStopwatch Instance { get; private set; }

        /// <summary>
        /// Configuration the items were last built from; change events are compared against it.
        /// </summary>
        private SimulationConfiguration _simConfig;
        /// <summary>
        /// Objects offered as sources for Signal triggers, filled by RebuildSources.
        /// </summary>
        private ObservableCollection<ProjectObject> _ioSources;
        /// <summary>
        /// Robot mechanical units offered as sources for Target triggers.
        /// </summary>
        private ObservableCollection<ProjectObject> _targetSources;

        public VmStopwatch()
        {
            Items = new ObservableCollection<VmStopwatchItem>();

            ProjectObject.ProjectObjectChanged += 
                ProjectObject_ProjectObjectChanged;

            Simulator.ActiveConfigurationChanged += 
                Simulator_ActiveConfigurationChanged;

            _ioSources = new ObservableCollection<ProjectObject>();
            _targetSources = new ObservableCollection<ProjectObject>();
            // RebuildItems must run first because it sets _simConfig, which RebuildSources reads;
            // true makes the initial items start collapsed.
            RebuildItems(true);
            RebuildSources();

            Instance = this;
        }

        public void Dispose()
        {
            Instance = null;
            ProjectObject.ProjectObjectChanged -=
                ProjectObject_ProjectObjectChanged;

            Simulator.ActiveConfigurationChanged -=
                Simulator_ActiveConfigurationChanged;
        }

        public ObservableCollection<VmStopwatchItem> Items { get; private set; }

        /// <summary>
        /// A new active configuration replaces both the items and the source lists.
        /// </summary>
        void Simulator_ActiveConfigurationChanged(object sender, EventArgs e)
        {
            RebuildItems(false);
            RebuildSources();
        }

        void ProjectObject_ProjectObjectChanged(
            object sender, 
            ProjectObjectChangedEventArgs e)
        {
            // Added or Both on the configuration rebuilds the items, Insert or Both rebuilds the
            // sources, so Both does both.
            if(e.ChangedObject == _simConfig)
            {
                if(e.ChangeType == ProjectObjectChangeType.Added ||
                    e.ChangeType == ProjectObjectChangeType.Both)
                {
                    RebuildItems(false);
                }
            }

            if (e.ChangedObject == _simConfig)
            {
                if (e.ChangeType == ProjectObjectChangeType.Insert ||
                    e.ChangeType == ProjectObjectChangeType.Both)
                {
                    RebuildSources();
                }
            }

            // Changes to a stopwatch without an item, such as one that is not UIVisible, are
            // ignored.
            var sw = e.ChangedObject as SimulationStopwatch;
            if(sw != null)
            {
                var item = 
                    (from i in Items
                     where i.SimulationStopwatch == sw
                     select i).FirstOrDefault();
                if(item != null)
                {
                    // A rename only affects Name; Insert or Both may have changed either trigger,
                    // so every trigger-bound property is refreshed.
                    if(e.ChangeType == ProjectObjectChangeType.Renamed)
                    {
                        item.RaisePropertyChanged(nameof(VmStopwatchItem.Name));
                    }
                    else if(e.ChangeType == ProjectObjectChangeType.Insert ||
                        e.ChangeType == ProjectObjectChangeType.Both)
                    {
                        item.RaisePropertyChanged(nameof(VmStopwatchItem.Name));
                        item.RaisePropertyChanged(nameof(VmStopwatchItem.StartTriggerType));
                        item.RaisePropertyChanged(nameof(VmStopwatchItem.StopTriggerType));
                        item.RaisePropertyChanged(nameof(VmStopwatchItem.StartTriggerSources));
                        item.RaisePropertyChanged(nameof(VmStopwatchItem.StopTriggerSources));
                        item.RaisePropertyChanged(nameof(VmStopwatchItem.StartTriggerSource));
                        item.RaisePropertyChanged(nameof(VmStopwatchItem.StopTriggerSource));
                        item.RaisePropertyChanged(nameof(VmStopwatchItem.StartTriggerNames));
                        item.RaisePropertyChanged(nameof(VmStopwatchItem.StopTriggerNames));
                        item.RaisePropertyChanged(nameof(VmStopwatchItem.StartTriggerName));
                        item.RaisePropertyChanged(nameof(VmStopwatchItem.StopTriggerName));
                        item.RaisePropertyChanged(nameof(VmStopwatchItem.StartTriggerValue));
                        item.RaisePropertyChanged(nameof(VmStopwatchItem.StopTriggerValue));
                        item.RaisePropertyChanged(nameof(VmStopwatchItem.StartTriggerText));
                        item.RaisePropertyChanged(nameof(VmStopwatchItem.StopTriggerText));
                    }
                }
            }
        }

        void RebuildItems(bool firstTime)
        {
            _simConfig = Simulator.ActiveConfiguration;
            if (_simConfig == null)
            {
                Items.Clear();
                return;
            }

            // Stopwatches already shown keep their existing item, with its timing and Expanded
            // state; only new stopwatches get a new item, expanded unless this is the first build.
            // The query is deferred, so the lookups into Items run when SyncFrom enumerates it.
            var newItems = 
                from stopwatch in _simConfig.Stopwatches
                where stopwatch.UIVisible
                select Items.FirstOrDefault(i => i.SimulationStopwatch == stopwatch) ?? 
                    new VmStopwatchItem(stopwatch, this, firstTime == false);
            Items.SyncFrom(newItems, false);
        }

        void RebuildSources()
        {
            // Without an active configuration there is nothing to offer, so both lists are
            // emptied.
            if (_simConfig == null)
            {
                _ioSources.Clear();
                _targetSources.Clear();
                return;
            }

            // Signal sources are the simulated controllers and IO holders, joined with station
            // objects that have at least one IO signal; Union drops objects found by both queries.
            var simOrStat = _simConfig.SimulatedObjects.
                Where(po => po is RsIrc5Controller || po is IHasIOSignals);
            var stat = from io in (Station.ActiveStation as ProjectObject)
                       .FindObjects(
                       po => po is IHasIOSignals && 
                        ((IHasIOSignals)po).IOSignals.Count > 0, 
                        po => po is IHasGraphicComponents)
                       select io;
            _ioSources.SyncFrom(simOrStat.Union(stat), false);

            // Target sources are the robot-type mechanical units of each simulated controller.
            var robots = from c in _simConfig.SimulatedObjects.OfType<RsIrc5Controller>()
                         from mu in c.MechanicalUnits
                         where mu.MechanicalUnitType == MechanicalUnitType.Robot
                         select mu;
            _targetSources.SyncFrom(robots, false);
        }

        /// <summary>
        /// Returns the collection a trigger's source picker binds to; the fields themselves are
        /// returned, so later rebuilds show through.
        /// </summary>
        internal IEnumerable<ProjectObject> GetSources(
            StopwatchTriggerType type)
        {
            if(type == StopwatchTriggerType.Signal)
            {
                return _ioSources;
            }
            else if(type == StopwatchTriggerType.Target)
            {
                return _targetSources;
            }
            else
            {
                // Value and None triggers have no source to choose.
                return Enumerable.Empty<ProjectObject>();
            }
        }

        /// <summary>
        /// Checks run in order: a connected controller gives its digital input and output signal
        /// names, any IO holder its digital signal names, a mechanical unit with a task its target
        /// names. A null or unmatched source yields an empty list.
        /// </summary>
        internal IEnumerable<string> GetNames(ProjectObject source)
        {
            var ctrl = source as RsIrc5Controller;
            if (ctrl != null && ctrl.GetControllerConnection() != null)
            {
                return 
                    from s in ctrl.GetControllerConnection().GetRetained().IOConfiguration.Result.Signals
                    where s.Type == RobIOSignalType.DigitalInput ||
                          s.Type == RobIOSignalType.DigitalOutput
                    select s.Name;
            }

            // A controller without a connection skips the block above and is checked here as an IO
            // holder if it is one.
            var withio = source as IHasIOSignals;
            if(withio != null)
            {
                return
                    from s in withio.IOSignals
                    where s.SignalType == IOSignalType.DigitalInput ||
                          s.SignalType == IOSignalType.DigitalOutput
                    select s.Name;
            }

            var mu = source as RsMechanicalUnit;
            if(mu != null && mu.Mechanism != null && 
                mu.Mechanism.Task != null)
            {
                return 
                    from t in mu.Mechanism.Task.Targets
                    select t.Name;
            }

            return Enumerable.Empty<string>();
        }
    }
}
