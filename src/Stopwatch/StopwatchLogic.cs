/*
 * Times stopwatch intervals during a simulation as an ISimulationActor. BeforeStart takes a
 * snapshot of the stopwatch view-model items and resets them. It then subscribes to what their
 * start and stop triggers watch: controller I/O signals and motion targets through each
 * controller's info stream, and value changes on virtual I/O sources. Incoming events are matched
 * against every item's triggers to start or stop that item. Start starts items whose start trigger
 * is Value type at zero, and EndSetSimTime ticks each item with the simulation time in seconds.
 * Stop ends Value-triggered items, removes the subscriptions built from the same snapshot and
 * clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;

namespace RobotStudio.UI.Simulation.Stopwatch
{
    internal class StopwatchLogic : ISimulationActor, IDisposable
    {
        /// <summary>
        /// Snapshot of the items for the current run. It is empty outside a run, so events received
        /// then change nothing.
        /// </summary>
        private List<VmStopwatchItem> _items = new List<VmStopwatchItem>();

        /// <summary>
        /// These controller events are static, so Dispose must be called to detach the handlers.
        /// </summary>
        public StopwatchLogic()
        {
            ControllerHelper.IOEvent += ControllerHelper_IOSignalChanged;
            ControllerHelper.MotionEvent += ControllerHelper_MotionEvent;
        }
        public void Dispose()
        {
            ControllerHelper.IOEvent -= ControllerHelper_IOSignalChanged;
            ControllerHelper.MotionEvent -= ControllerHelper_MotionEvent;
        }

        bool CheckTarget(StopwatchTrigger t, RsIrc5Controller ctrl, string mechUnit, string data)
        {
            // A target trigger matches when its source mechanical unit belongs to the reporting
            // controller and has the reported unit name, and the trigger name equals the target.
            return t.TriggerType == StopwatchTriggerType.Target &&
                t.Source != null &&
                t.Source.Parent == ctrl &&
                t.Source.Name == mechUnit &&
                t.Name == data;
        }

        bool CheckSignal(StopwatchTrigger t, object source, string signal, object value)
        {
            // The signal value is compared as text. For example, an int value 1 becomes "1" and
            // matches a trigger value of "1".
            return t.TriggerType == StopwatchTriggerType.Signal &&
                t.Source == source &&
                t.Name == signal &&
                Convert.ToString(value) == t.Value;
        }

        void ControllerHelper_MotionEvent(MotionEventArgs args)
        {
            // Motion events with any other signal number are ignored.
            if (args.Signal != 9875)
                return;
            //split: when stopping due to I/O the 3rd value is "cycle device I/O|99|0/false"
            var split = args.Data.Split('|');
            if (split.Length < 3)
                return;
            // The target is the third '|' field up to its first comma, trimmed. For example, data
            // "a|b|pTarget, x" gives "pTarget".
            var target = split[2].Split(',')[0].Trim();
            if (string.IsNullOrEmpty(target))
                return;
            foreach (var swItem in _items)
            {
                // Start and stop are checked separately, so a target matching both triggers starts
                // and then stops the item at the same process time.
                if (CheckTarget(swItem.SimulationStopwatch.StartTrigger, args.Ctrl, args.MechUnit, target))
                    swItem.Start(args.ProcessTime);
                if (CheckTarget(swItem.SimulationStopwatch.StopTrigger, args.Ctrl, args.MechUnit, target))
                    swItem.Stop(args.ProcessTime);
            }
        }

        void ControllerHelper_IOSignalChanged(IOEventArgs args)
        {            
            foreach (var swItem in _items)
            {
                if (CheckSignal(swItem.SimulationStopwatch.StartTrigger, args.Ctrl, args.Signal, args.Value))
                    swItem.Start(args.ProcessTime);
                if (CheckSignal(swItem.SimulationStopwatch.StopTrigger, args.Ctrl, args.Signal, args.Value))
                    swItem.Stop(args.ProcessTime);
            }
        }


        void VirtualIOSignalValueChanged(object sender, IOSignalChangedEventArgs e)
        {
            foreach (var swItem in _items)
            {
                // Virtual signals carry no process time, so the current simulation time in
                // milliseconds is converted to seconds. For example, 2500 becomes 2.5.
                if (CheckSignal(swItem.SimulationStopwatch.StartTrigger, sender, e.Signal.Name, e.Signal.Value))
                    swItem.Start(Simulator.CurrentTime * 0.001); //in seconds
                if (CheckSignal(swItem.SimulationStopwatch.StopTrigger, sender, e.Signal.Name, e.Signal.Value))
                    swItem.Stop(Simulator.CurrentTime * 0.001); //in seconds
            }
        }
        #region ISimulationActor
        public void Initialize(ProjectObject simulatedObject)
        {

        }

        public async Task<bool> BeforeStart()
        {
            // Clearing first leaves the list empty when no view model exists, so the run then has
            // no stopwatches.
            _items.Clear();

            if (VmStopwatch.Instance == null)
                return false;
            // ToList copies the items, so changes to the view model during the run do not affect
            // the set handled here.
            _items = VmStopwatch.Instance.Items.ToList();
            foreach (var swItem in _items)
                swItem.Reset();
            // Each item contributes both its start trigger and its stop trigger.
            var triggers = _items.SelectMany(sw => new[] { sw.SimulationStopwatch.StartTrigger, sw.SimulationStopwatch.StopTrigger });

            //subscribe to controller I/O singals
            var ioTriggers = triggers.Where(t => t.TriggerType == StopwatchTriggerType.Signal && t.Source is RsIrc5Controller && !string.IsNullOrEmpty(t.Name));
            // Grouping by controller sends one subscription per controller with all of its signal
            // names. Distinct removes names that several triggers share.
            foreach (var c in ioTriggers.GroupBy(t => t.Source))
            {
                var ctrl = c.Key as RsIrc5Controller;
                var conn = ctrl.GetControllerConnection();
                var signals = c.Select(t => t.Name).Distinct();
                await conn.InfoStream.GetInfoStreamHelper().SubscribeIOSignals(nameof(StopwatchLogic), signals); //set up subscriptions for multiple robots as this will remove all subscriptions!
            }

            var targetTriggers = triggers.Where(t => t.TriggerType == StopwatchTriggerType.Target && t.Source is RsMechanicalUnit && !string.IsNullOrEmpty(t.Name));
            foreach (var c in targetTriggers.GroupBy(t => t.Source.Parent)) //group per RsIrc5Controller
            {
                var ctrl = c.Key as RsIrc5Controller;
                var conn = ctrl.GetControllerConnection();
                // Motion target subscriptions are made per mechanical unit name, grouped under the
                // unit's parent controller.
                var signals = c.Select(t => t.Source.Name).Distinct().Select(t => new RobInfoStreamMocSignal(t, RobInfoStreamMocSignalType.RAPID_MOTION_TARGET, -1, 1));
                await conn.InfoStream.GetInfoStreamHelper().SubscribeMocSignals(nameof(StopwatchLogic), signals); //set up subscriptions for multiple robots as this will remove all subscriptions!
            }

            //add virtual signal changed event handlers
            var virtualTriggers = triggers.Where(t => t.TriggerType == StopwatchTriggerType.Signal && t.Source is IHasIOSignals && !string.IsNullOrEmpty(t.Name));
            // Grouping by source attaches the handler once per source, even when several triggers
            // share that source.
            foreach (var node in virtualTriggers.GroupBy(t => t.Source))
            {
                var io = node.Key as IHasIOSignals;
                io.IOSignalValueChanged += VirtualIOSignalValueChanged;
            }
            return true;
        }

        public Task Start()
        {
            foreach (var swItem in _items)
            {
                // Items whose start trigger is Value type start at time 0 when the simulation
                // starts.
                if (swItem.SimulationStopwatch.StartTrigger.TriggerType == StopwatchTriggerType.Value)
                    swItem.Start(0);
            }
            // The work is synchronous, so an already completed task is returned.
            var ts = new TaskCompletionSource<object>();
            ts.SetResult(null);
            return ts.Task;
        }

        public async Task Stop()
        {
            foreach (var swItem in _items)
            {
                // Value-triggered items stop at the current simulation time, converted to seconds.
                if (swItem.SimulationStopwatch.StopTrigger.TriggerType == StopwatchTriggerType.Value)
                    swItem.Stop(Simulator.CurrentTime * 0.001); //in seconds
            }  

            // The triggers are rebuilt from the same snapshot used in BeforeStart, so the same
            // controllers and sources are unsubscribed and detached.
            var triggers = _items.SelectMany(sw => new[] { sw.SimulationStopwatch.StartTrigger, sw.SimulationStopwatch.StopTrigger });

            //unsubscribe to controller I/O singals
            var ioTriggers = triggers.Where(t => t.TriggerType == StopwatchTriggerType.Signal && t.Source is RsIrc5Controller && !string.IsNullOrEmpty(t.Name));
            foreach (var c in ioTriggers.GroupBy(t => t.Source))
            {
                var ctrl = c.Key as RsIrc5Controller;
                var conn = ctrl.GetControllerConnection();
                await conn.InfoStream.GetInfoStreamHelper().SubscribeIOSignals(nameof(StopwatchLogic), null); //removes all subscriptions
            }

            var targetTriggers = triggers.Where(t => t.TriggerType == StopwatchTriggerType.Target && t.Source is RsMechanicalUnit  && !string.IsNullOrEmpty(t.Name));
            foreach (var c in targetTriggers.GroupBy(t => t.Source.Parent)) //group per RsIrc5Controller
            {
                var ctrl = c.Key as RsIrc5Controller;
                var conn = ctrl.GetControllerConnection();
                await conn.InfoStream.GetInfoStreamHelper().SubscribeMocSignals(nameof(StopwatchLogic), null); //removes all subscriptions
            }

            //remove virtual signal changed event handlers
            var virtualTriggers = triggers.Where(t => t.TriggerType == StopwatchTriggerType.Signal && t.Source is IHasIOSignals && !string.IsNullOrEmpty(t.Name));
            foreach (var node in virtualTriggers.GroupBy(t => t.Source))
            {
                var io = node.Key as IHasIOSignals;
                io.IOSignalValueChanged -= VirtualIOSignalValueChanged;
            }            
            // Clearing last stops later events from touching items after the run.
            _items.Clear();
        }

        /// <summary>
        /// The lower the number, the sooner this will be called
        /// </summary>
        public int Priority { get { return 10; } }

        /// <summary>
        /// Leaves both step sizes unchanged, so this actor places no limit on simulation stepping.
        /// </summary>
        public void QuerySimStep(double prevSimTime, ref double suggestedStep, ref double minStep)
        {

        }

        public Task BeginSetSimTime(double simTime, double prevSimTime)
        {
            return null;
        }

        public Task EndSetSimTime(double simTime)
        {
            foreach (var swItem in _items)
            {
                // Simulation time arrives in milliseconds and the items take seconds, so 1200
                // becomes 1.2.
                swItem.Tick(simTime * 0.001);
            }
            return null;
        }

        public SimulationActorState GetSimulationActorState()
        {
            return SimulationActorState.Calculated;
        }

        #endregion
    }
}
