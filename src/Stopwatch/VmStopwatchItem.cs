/*
 * Wraps one SimulationStopwatch for binding: trigger properties read from and write to the
 * stopwatch, while private fields accumulate measured time. Each setter runs its change through
 * DoEdit as one undo step, then raises notifications for the dependent source, name and text
 * properties. Trigger edits read the trigger, change it and assign it back. Timing runs through
 * Start, Tick, Stop and Reset: Start arms a start time, Tick activates once time reaches it and
 * adds elapsed time, Stop folds the running time into total and count, and Tick and Stop record
 * the results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;

namespace RobotStudio.UI.Simulation.Stopwatch
{
    class VmStopwatchItem : INotifyPropertyChanged
    {
        private SimulationStopwatch _sw;
        private VmStopwatch _parent;
        /// <summary>
        /// double.MaxValue means no start is pending, since no tick time reaches it; Start sets a
        /// real time, and activation, Stop and Reset put the sentinel back.
        /// </summary>
        private double _startTime = double.MaxValue;
        /// <summary>
        /// Sum of completed runs only; the running segment is kept in _currentTime.
        /// </summary>
        private double _totalTime;
        private double _currentTime;
        /// <summary>
        /// Time of the previous tick, or of activation, used to measure each tick's increment.
        /// </summary>
        private double _lastTime;
        /// <summary>
        /// Number of completed runs, incremented by each Stop of an active item.
        /// </summary>
        private int _count;

        public VmStopwatchItem(
            SimulationStopwatch sw,
            VmStopwatch parent,
            bool expanded)
        {
            _sw = sw;
            _parent = parent;
            // VmStopwatch passes false on the first build, so initial items start collapsed and
            // items added later start expanded.
            Expanded = expanded;
        }

        public bool Expanded { get; set; }

        public string Name
        {
            get
            {
                return _sw.Name;
            }

            set
            {
                // DoEdit labels the undo step with the current name, read before this assignment
                // runs.
                DoEdit(() => _sw.Name = value);
            }
        }

        public int StartTriggerType
        {
            get
            {
                // The bound index is offset by one from the enum: index 0 stores trigger type
                // value 1, and value 1 reads back as index 0. StopTriggerType uses no offset.
                return (int)(_sw.StartTrigger.TriggerType) - 1;
            }

            set
            {
                DoEdit(() =>
                {
                    var tr = _sw.StartTrigger;
                    tr.TriggerType = (StopwatchTriggerType)(1 + value);
                    _sw.StartTrigger = tr;
                });

                // A new type selects a different source list, so the sources and summary text are
                // refreshed; these notifications fire even if the edit threw and was logged.
                RaisePropertyChanged(nameof(StartTriggerSources));
                RaisePropertyChanged(nameof(StartTriggerText));
            }
        }

        public IEnumerable<ProjectObject> StartTriggerSources
        {
            get
            {
                return _parent.GetSources(_sw.StartTrigger.TriggerType);
            }
        }

        public ProjectObject StartTriggerSource
        {
            get
            {
                return _sw.StartTrigger.Source;
            }

            set
            {
                DoEdit(() =>
                {
                    var tr = _sw.StartTrigger;
                    tr.Source = value;
                    _sw.StartTrigger = tr;
                });
                // The name choices depend on the source, so they are refreshed along with the
                // text.
                RaisePropertyChanged(nameof(StartTriggerNames));
                RaisePropertyChanged(nameof(StartTriggerText));
            }
        }

        public IEnumerable<string> StartTriggerNames
        {
            get
            {
                return _parent.GetNames(_sw.StartTrigger.Source);
            }
        }

        public string StartTriggerName
        {
            get
            {
                return _sw.StartTrigger.Name;
            }

            set
            {
                DoEdit(() =>
                {
                    var tr = _sw.StartTrigger;
                    // Input is trimmed; a null value throws inside the lambda, which DoEdit
                    // catches and logs, leaving the trigger unchanged.
                    tr.Name = value.Trim();
                    _sw.StartTrigger = tr;
                });

                RaisePropertyChanged(nameof(StartTriggerText));
            }
        }

        public string StartTriggerValue
        {
            get
            {
                return _sw.StartTrigger.Value;
            }

            set
            {
                DoEdit(() =>
                {
                    var tr = _sw.StartTrigger;
                    tr.Value = value.Trim();
                    _sw.StartTrigger = tr;
                });

                RaisePropertyChanged(nameof(StartTriggerText));
            }
        }

        public string StartTriggerText
        {
            get
            {
                // Builds the one-line summary of the start trigger; null arguments to
                // String.Format print as empty, so a Target trigger without a task reads as "//"
                // before the name.
                switch (_sw.StartTrigger.TriggerType)
                {
                    case StopwatchTriggerType.None:
                        return SimulationResource.None;
                    case StopwatchTriggerType.Value:
                        return SimulationResource.SimulationStart;
                    case StopwatchTriggerType.Target:
                        var mu = _sw.StartTrigger.Source as RsMechanicalUnit;
                        var task = mu != null && mu.Mechanism != null ?
                            mu.Mechanism.Task : null;
                        // The controller is the task's parent when that parent is an
                        // RsIrc5Controller, otherwise null.
                        var ctrl = task != null ?
                            task.Parent as RsIrc5Controller : null;
                        return String.Format("{0}/{1}/{2}",
                            ctrl,
                            task,
                            _sw.StartTrigger.Name);
                    case StopwatchTriggerType.Signal:
                        // Signal triggers read as source/signal = value.
                        return String.Format("{0}/{1} = {2}",
                            _sw.StartTrigger.Source,
                            _sw.StartTrigger.Name,
                            _sw.StartTrigger.Value);
                    default:
                        return String.Empty;
                }
            }
        }

        public int StopTriggerType
        {
            get
            {
                // Unlike StartTriggerType, the index is the enum value itself.
                return (int)(_sw.StopTrigger.TriggerType);
            }

            set
            {
                DoEdit(() =>
                {
                    var tr = _sw.StopTrigger;
                    tr.TriggerType = (StopwatchTriggerType)value;
                    _sw.StopTrigger = tr;
                });

                RaisePropertyChanged(nameof(StopTriggerSources));
                RaisePropertyChanged(nameof(StopTriggerText));
            }
        }

        public IEnumerable<ProjectObject> StopTriggerSources
        {
            get
            {
                return _parent.GetSources(_sw.StopTrigger.TriggerType);
            }
        }

        public ProjectObject StopTriggerSource
        {
            get
            {
                return _sw.StopTrigger.Source;
            }

            set
            {
                DoEdit(() =>
                {
                    var tr = _sw.StopTrigger;
                    tr.Source = value;
                    _sw.StopTrigger = tr;
                });
                RaisePropertyChanged(nameof(StopTriggerNames));
                RaisePropertyChanged(nameof(StopTriggerText));
            }
        }

        public IEnumerable<string> StopTriggerNames
        {
            get
            {
                return _parent.GetNames(_sw.StopTrigger.Source);
            }
        }

        public string StopTriggerName
        {
            get
            {
                return _sw.StopTrigger.Name;
            }

            set
            {
                DoEdit(() =>
                {
                    var tr = _sw.StopTrigger;
                    tr.Name = value.Trim();
                    _sw.StopTrigger = tr;
                });

                RaisePropertyChanged(nameof(StopTriggerText));
            }
        }

        public string StopTriggerValue
        {
            get
            {
                return _sw.StopTrigger.Value;
            }

            set
            {
                DoEdit(() =>
                {
                    var tr = _sw.StopTrigger;
                    tr.Value = value.Trim();
                    _sw.StopTrigger = tr;
                });

                RaisePropertyChanged(nameof(StopTriggerText));
            }
        }

        public string StopTriggerText
        {
            get
            {
                switch (_sw.StopTrigger.TriggerType)
                {
                    case StopwatchTriggerType.None:
                        return SimulationResource.None;
                    case StopwatchTriggerType.Value:
                        return SimulationResource.SimulationStop;
                    case StopwatchTriggerType.Target:
                        var mu = _sw.StopTrigger.Source as RsMechanicalUnit;
                        var task = mu != null && mu.Mechanism != null ?
                            mu.Mechanism.Task : null;
                        var ctrl = task != null ?
                            task.Parent as RsIrc5Controller : null;
                        return String.Format("{0}/{1}/{2}",
                            ctrl,
                            task,
                            _sw.StopTrigger.Name);
                    case StopwatchTriggerType.Signal:
                        return String.Format("{0}/{1} = {2}",
                            _sw.StopTrigger.Source,
                            _sw.StopTrigger.Name,
                            _sw.StopTrigger.Value);
                    default:
                        return String.Empty;
                }
            }
        }

        public int Count
        {
            get
            {
                return _count;
            }
        }

        /// <summary>
        /// Includes the running segment, so it grows on each tick while active; after Start(2.0),
        /// Tick(2.5), Tick(3.0) it is 0 + 1.0 = 1.0.
        /// </summary>
        public double TotalTime
        {
            get
            {
                return _totalTime + _currentTime;
            }
        }

        /// <summary>
        /// Mean of completed runs only, _totalTime over Count, returning 0 when nothing has
        /// finished; the running segment is not included.
        /// </summary>
        public double AverageTime
        {
            get
            {
                if(_count <= 0)
                {
                    return 0.0;
                }

                return _totalTime / Count;
            }
        }

        /// <summary>
        /// Runs one edit as a single undo step named after the stopwatch; any exception is logged
        /// and not rethrown, and the step is ended in finally even when the action throws.
        /// </summary>
        private void DoEdit(Action action)
        {
            Project.UndoContext.BeginUndoStep("Edit " + Name);
            try
            {
                action.Invoke();
            }
            catch(Exception e)
            {
                ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(e);
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }

        internal SimulationStopwatch SimulationStopwatch
        {
            get
            {
                return _sw;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called here and by VmStopwatch when the stopwatch changes in the project.
        /// </summary>
        internal void RaisePropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this,
                    new PropertyChangedEventArgs(prop));
            }
        }

        /// <summary>
        /// True from the tick that reaches the start time until the next Stop or Reset.
        /// </summary>
        internal bool Active { get; set; }

        /// <summary>
        /// Example: Start(2.0), then Tick(2.5) activates with _lastTime 2.0 and adds 0.5; Tick(3.0)
        /// adds 0.5 more, giving _currentTime 1.0.
        /// </summary>
        internal void Tick(double time)
        {
            if(time >= _startTime)
            {
                Active = true;
                // Measurement begins at the armed start time, not at this tick, so the time
                // between the two is counted.
                _lastTime = _startTime;
                _startTime = Double.MaxValue;
            }

            if(Active)
            {
                _currentTime += time - _lastTime;
                RaisePropertyChanged(nameof(TotalTime));
            }

            _lastTime = time;

            // Records the results on every tick, active or not.
            RecordEvent();
        }

        internal void Start(double time)
        {
            // Restarting while active first closes the running segment as a completed run.
            if(Active)
            {
                Stop(time);
            }

            _startTime = time;
        }

        /// <summary>
        /// Continuing the Tick example, Stop(3.2) adds 1.0 plus 0.2 to _totalTime, giving 1.2, sets
        /// Count to 1 and AverageTime to 1.2. A Stop before the armed start is reached returns here
        /// and leaves that start pending.
        /// </summary>
        internal void Stop(double time)
        {
            if(Active == false)
            {
                return;
            }

            Active = false;
            _totalTime += _currentTime + (time - _lastTime);
            _lastTime = time;
            _currentTime = 0.0;
            _startTime = double.MaxValue;
            ++_count;
            RaisePropertyChanged(nameof(Count));
            RaisePropertyChanged(nameof(AverageTime));
            RaisePropertyChanged(nameof(TotalTime));
            RecordEvent();
        }

        /// <summary>
        /// Clears counts, totals and any pending start; _lastTime is left as is because the next
        /// activation sets it. No event is recorded.
        /// </summary>
        internal void Reset()
        {
            Active = false;
            _count = 0;
            _currentTime = 0.0;
            _totalTime = 0.0;
            _startTime = double.MaxValue;
            RaisePropertyChanged(nameof(Count));
            RaisePropertyChanged(nameof(AverageTime));
            RaisePropertyChanged(nameof(TotalTime));
        }

        internal void RecordEvent()
        {
            // Payload is count;average;total with three significant digits, for example
            // "1;1.2;1.2".
            SimRecorder.RecordEvent(_sw, SimEventType.StopwatchResult,
                 String.Format("{0};{1:G3};{2:G3}",
                 Count, AverageTime, TotalTime));
        }

    }
}
