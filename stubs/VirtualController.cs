// Stand-in for the host application: a plain virtual controller that runs the simulated controllers' programs during a run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RobotStudio.API.Internal;

namespace ABB.Robotics.RobotStudio.Stations
{
    // Each simulated controller whose configuration starts its program runs the entry-point procedure of
    // each active motion task: action instructions (SetDO, SetAO) at once, one move every MoveInterval.
    // A move puts the tool's TCP on the target and reports it as motion event 9875; the motion signals
    // (tool and work object names) follow the task's active tool and work object. Controller IO changes
    // during a run are reported as IO events.
    public static class VirtualController
    {
        class Run
        {
            public RsIrc5Controller Ctrl;
            public RsTask Task;
            public RsPathProcedure Proc;
            public RapidExecutionMode Mode;
            public int Next;
            public double Due;   // ms
        }

        static readonly List<Run> _runs = new List<Run>();
        static readonly List<RsIrc5Controller> _listening = new List<RsIrc5Controller>();

        public static double MoveInterval { get; set; } = 500;   // ms of simulated time per target

        internal static void Start(SimulationConfiguration cfg)
        {
            Stop();
            foreach (var ctrl in cfg.SimulatedObjects.OfType<RsIrc5Controller>())
            {
                ctrl.IOSignalValueChanged += OnIOSignalValueChanged;
                _listening.Add(ctrl);
                var cc = cfg.ControllerConfigurations[ctrl];
                if (!cc.AutoStartProgram) continue;
                foreach (var task in ctrl.Tasks.Where(t => cc.TaskConfigurations[t].Active))
                {
                    var proc = task.PathProcedures.FirstOrDefault(p => string.Equals(p.Name, task.EntryPoint, StringComparison.OrdinalIgnoreCase));
                    if (proc != null) _runs.Add(new Run { Ctrl = ctrl, Task = task, Proc = proc, Mode = cc.RunMode });
                }
            }
            Step(0);
        }

        internal static void Stop()
        {
            foreach (var ctrl in _listening) ctrl.IOSignalValueChanged -= OnIOSignalValueChanged;
            _listening.Clear();
            _runs.Clear();
        }

        // Runs the programs up to the given time (ms); Continuous mode starts the procedure again at its end.
        internal static void Step(double now)
        {
            foreach (var run in _runs.ToList())
            {
                var program = run.Proc.Instructions.ToList();
                for (int n = 0; n < program.Count && run.Due <= now; n++)
                {
                    if (run.Next >= program.Count)
                    {
                        if (run.Mode != RapidExecutionMode.Continuous) break;
                        run.Next = 0;
                    }
                    var ins = program[run.Next++];
                    if (ins is RsMoveInstruction move) { Move(run, move, now); run.Due += MoveInterval; }
                    else if (ins is RsActionInstruction act) Execute(run.Ctrl, act);
                }
            }
        }

        static void Move(Run run, RsMoveInstruction move, double now)
        {
            var task = run.Task;
            if (move.Tool != null) task.ActiveTool = move.Tool;
            var wobj = move.WorkObject ?? move.Target?.WorkObject;
            if (wobj != null) task.ActiveWorkObject = wobj;
            var tool = task.ActiveTool;
            var robot = task.Robot;
            if (robot == null || move.Target == null || tool == null) return;
            // A held tool goes with the flange; a stationary tool is not moved by the robot.
            if (tool.RobotHold) robot.Flange = move.Target.Frame.GlobalMatrix * tool.Frame.Matrix.InverseRigid();
            var unit = run.Ctrl.MechanicalUnits.FirstOrDefault(mu => mu.Mechanism == robot);
            ControllerHelper.RaiseMotionEvent(new MotionEventArgs(run.Ctrl, unit?.Name, 9875,
                task.Name + "|" + run.Proc.Name + "|" + move.Target.Name, now / 1000));
        }

        static void Execute(RsIrc5Controller ctrl, RsActionInstruction act)
        {
            string Arg(string name) => act.InstructionArguments.FirstOrDefault(a => a.Name == name)?.Value;
            var signal = ctrl.IOSignals[Arg("Signal") ?? string.Empty];
            if (signal == null || !double.TryParse(Arg("Value"), NumberStyles.Float, CultureInfo.InvariantCulture, out var value)) return;
            if (act.Name == "SetDO") signal.Value = (int)value;
            else if (act.Name == "SetAO") signal.Value = value;
        }

        static void OnIOSignalValueChanged(object sender, IOSignalChangedEventArgs e) =>
            ControllerHelper.RaiseIOEvent(new IOEventArgs((RsIrc5Controller)sender, e.Signal.Name, e.Signal.Value, Simulator.CurrentTime / 1000));
    }
}
