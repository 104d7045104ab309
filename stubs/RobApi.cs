// Stand-in for the host application: the controller connection API (RAPID symbols from the station's tasks, info stream subscriptions, retained IO configuration).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Controller;

namespace RobotStudio.Services.RobApi
{
    public enum RobBaseFrameType { ROB_BASEFRAME_FIXED, ROB_BASEFRAME_EXTERNAL }
    public enum RobControllerExecutionState { Stopped, Running }
    public enum RobInfoStreamMocSignalType { RAPID_MOTION_TARGET }
    public enum RobIOSignalType { DigitalInput, DigitalOutput, AnalogInput, AnalogOutput, GroupInput, GroupOutput }
    public enum RobSymbolType { Procedure }
    public enum RobSymbolSearchMethod { Name }

    public static class RobControllerConnectionExtensions
    {
        static readonly ConditionalWeakTable<RsIrc5Controller, RobControllerConnection> connections =
            new ConditionalWeakTable<RsIrc5Controller, RobControllerConnection>();

        // One connection per controller.
        public static RobControllerConnection GetControllerConnection(this RsIrc5Controller controller) =>
            controller == null ? null : connections.GetValue(controller, c => new RobControllerConnection(c));
    }

    public class RobControllerConnection
    {
        internal RobControllerConnection(RsIrc5Controller controller)
        {
            Controller = controller;
            Rapid = new RobRapid(this);
            InfoStream = new RobInfoStream();
        }

        public RsIrc5Controller Controller { get; }
        // A started virtual controller is reachable.
        public bool IsConnected =>
            Controller.SystemState == SystemState.RunningRMMD || Controller.SystemState == SystemState.MotorsOff || Controller.SystemState == SystemState.AutoMode;
        public RobRapid Rapid { get; }
        public RobInfoStream InfoStream { get; }
        public RobRetained GetRetained() => new RobRetained(this);

        internal IEnumerable<RsTask> AllTasks => Controller.Tasks.Concat(Controller.NonMotionTasks.Select(t => (RsTask)t));
    }

    public class RobSymbol
    {
        public string Name { get; internal set; }
        // Relative to the system: RAPID/<task>/<module>[/<routine>].
        public string Url { get; internal set; }
        public override string ToString() => Name;
    }

    public class RobSymbolModule : RobSymbol { }

    public class RobSymbolProcedure : RobSymbol
    {
        public int NumParameters { get; internal set; }
        public bool Local { get; internal set; }
    }

    public class RobSymbolSearchProperties
    {
        public RobSymbolSearchProperties(RobSymbolType symbolType, RobSymbolSearchMethod method) { SymbolType = symbolType; Method = method; }
        public RobSymbolType SymbolType { get; }
        public RobSymbolSearchMethod Method { get; }
        public string BlockUrl { get; set; } = "/RAPID";
        public bool Recursive { get; set; }
    }

    // The RAPID program of the controller: the procedures of its tasks, grouped in modules.
    public class RobRapid
    {
        readonly RobControllerConnection connection;
        internal RobRapid(RobControllerConnection connection) { this.connection = connection; }

        public Task<RobSymbol[]> SearchSymbols(RobSymbolSearchProperties props)
        {
            var block = Split(props.BlockUrl);   // e.g. [RAPID, T_ROB1]
            var found = new List<RobSymbol>();
            if (props.SymbolType == RobSymbolType.Procedure && block.Length >= 1 && Eq(block[0], "RAPID"))
                foreach (var (task, proc) in Procedures())
                {
                    var path = Split(UrlOf(task, proc));        // RAPID, task, [module,] proc
                    var parent = path.Take(path.Length - 1).ToArray();
                    bool inside = parent.Length >= block.Length && block.Select((b, i) => Eq(b, parent[i])).All(x => x);
                    if (inside && (props.Recursive || parent.Length == block.Length)) found.Add(Symbol(task, proc));
                }
            return Task.FromResult(found.ToArray());
        }

        // "/RAPID/<task>/<module>" is a module, "/RAPID/<task>/<module>/<routine>" a procedure; null when missing.
        public Task<RobSymbol> GetSymbol(string url)
        {
            var p = Split(url);
            RobSymbol result = null;
            if (p.Length >= 3 && Eq(p[0], "RAPID"))
            {
                var inTask = Procedures().Where(x => Eq(x.Task.Name, p[1])).ToList();
                if (p.Length == 3)
                {
                    var hit = inTask.FirstOrDefault(x => Eq(x.Proc.ModuleName, p[2]));
                    if (hit.Proc != null) result = new RobSymbolModule { Name = hit.Proc.ModuleName, Url = $"RAPID/{hit.Task.Name}/{hit.Proc.ModuleName}" };
                    else result = inTask.Where(x => string.IsNullOrEmpty(x.Proc.ModuleName) && Eq(x.Proc.Name, p[2])).Select(x => Symbol(x.Task, x.Proc)).FirstOrDefault();
                }
                else if (p.Length == 4)
                    result = inTask.Where(x => Eq(x.Proc.ModuleName, p[2]) && Eq(x.Proc.Name, p[3])).Select(x => Symbol(x.Task, x.Proc)).FirstOrDefault();
            }
            return Task.FromResult(result);
        }

        IEnumerable<(RsTask Task, RsPathProcedure Proc)> Procedures() =>
            connection.AllTasks.SelectMany(t => t.PathProcedures.Select(p => (t, p)));

        static RobSymbolProcedure Symbol(RsTask task, RsPathProcedure proc) =>
            new RobSymbolProcedure { Name = proc.Name, Url = UrlOf(task, proc), NumParameters = proc.ParameterCount, Local = proc.IsLocal };

        static string UrlOf(RsTask task, RsPathProcedure proc) =>
            string.IsNullOrEmpty(proc.ModuleName) ? $"RAPID/{task.Name}/{proc.Name}" : $"RAPID/{task.Name}/{proc.ModuleName}/{proc.Name}";

        static string[] Split(string url) => (url ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);   // RAPID names ignore case
    }

    public class RobInfoStreamMocSignal
    {
        public RobInfoStreamMocSignal(string mechUnit, RobInfoStreamMocSignalType type, int index, int rate)
        { MechUnit = mechUnit; Type = type; Index = index; Rate = rate; }
        public string MechUnit { get; }
        public RobInfoStreamMocSignalType Type { get; }
        public int Index { get; }
        public int Rate { get; }
    }

    public class RobInfoStream
    {
        readonly RobInfoStreamHelper helper = new RobInfoStreamHelper();
        public RobInfoStreamHelper GetInfoStreamHelper() => helper;
    }

    // Subscriptions per subscriber; each call replaces that subscriber's earlier ones (null clears them).
    public class RobInfoStreamHelper
    {
        readonly Dictionary<string, List<string>> io = new Dictionary<string, List<string>>();
        readonly Dictionary<string, List<RobInfoStreamMocSignal>> moc = new Dictionary<string, List<RobInfoStreamMocSignal>>();

        public Task SubscribeIOSignals(string subscriber, IEnumerable<string> signals)
        {
            if (signals == null) io.Remove(subscriber); else io[subscriber] = signals.ToList();
            return Task.CompletedTask;
        }

        public Task SubscribeMocSignals(string subscriber, IEnumerable<RobInfoStreamMocSignal> signals)
        {
            if (signals == null) moc.Remove(subscriber); else moc[subscriber] = signals.ToList();
            return Task.CompletedTask;
        }

        public bool IsIOSignalSubscribed(string signal) => io.Values.Any(l => l.Contains(signal));
        public bool IsMocSignalSubscribed(string mechUnit) => moc.Values.Any(l => l.Any(s => s.MechUnit == mechUnit));
    }

    public class RobIOSignal
    {
        public string Name { get; internal set; }
        public RobIOSignalType Type { get; internal set; }
        public override string ToString() => Name;
    }

    public class RobIOConfiguration
    {
        public IEnumerable<RobIOSignal> Signals { get; internal set; }
    }

    // The controller's retained data: its IO configuration from the controller configuration's signals.
    public class RobRetained
    {
        readonly RobControllerConnection connection;
        internal RobRetained(RobControllerConnection connection) { this.connection = connection; }

        public Task<RobIOConfiguration> IOConfiguration
        {
            get
            {
                var cfg = VcManager.GetConfigData(connection.Controller);
                var signals = cfg == null ? new List<RobIOSignal>() : cfg.Signals.Select(s => new RobIOSignal { Name = s.Name, Type = s.Type }).ToList();
                return Task.FromResult(new RobIOConfiguration { Signals = signals });
            }
        }
    }
}
