// Stand-in for the host application: the data recorder, its sinks and the signals a station offers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ABB.Robotics.RobotStudio.Stations
{
    public enum SignalDataType { Boolean, Number, StringLiteral }

    // Nonzero values: the sinks parse the last path segment of every signal id as this number.
    public enum BuiltInDataRecorderMotionSignal { TCP_WobjName = 1, TCP_ToolName = 2, ErrorNumber = 3 }

    public class DataRecorderSignalInfo
    {
        public DataRecorderSignalInfo(SignalDataType dataType, BuiltinQuantity quantity, string tag, double approximateMin, double approximateMax)
        {
            DataType = dataType; Quantity = quantity; Tag = tag; ApproximateMin = approximateMin; ApproximateMax = approximateMax;
        }
        public SignalDataType DataType { get; }
        public BuiltinQuantity Quantity { get; }
        public string Tag { get; }
        public double ApproximateMin { get; }
        public double ApproximateMax { get; }
    }

    // A recordable value; its current value is read through the function given at creation.
    public class DataRecorderSignal
    {
        readonly Func<object> _read;

        public DataRecorderSignal(string id, string displayName, string displayPath, DataRecorderSignalInfo info, Func<object> read)
        {
            Id = id; DisplayName = displayName; DisplayPath = displayPath; Info = info; _read = read;
        }

        public string Id { get; }
        public string DisplayName { get; }
        public string DisplayPath { get; }
        public DataRecorderSignalInfo Info { get; }
        public object ReadValue() => _read?.Invoke();

        public static string[] GetParametersFromPath(string path) => (path ?? string.Empty).Split('/');

        public override bool Equals(object obj) => obj is DataRecorderSignal s && s.Id == Id;
        public override int GetHashCode() => Id?.GetHashCode() ?? 0;
        public override string ToString() => DisplayPath;
    }

    public class DataRecorder
    {
        public DataRecorder() { Sinks = new DataRecorderSinkCollection(this); }

        public DataRecorderSinkCollection Sinks { get; }

        // Further signal providers (e.g. a virtual controller's IO signals) may add themselves here.
        public static List<Func<Station, IEnumerable<DataRecorderSignal>>> SignalSources { get; } = new List<Func<Station, IEnumerable<DataRecorderSignal>>>();

        public IEnumerable<DataRecorderSignal> Signals => GetSignals(Station.ActiveStation);

        public DataRecorderSignal FindSignal(string id) => Signals.FirstOrDefault(s => s.Id == id);

        // Smart component and other IO signals, the built-in motion signals, then the added sources.
        public static IEnumerable<DataRecorderSignal> GetSignals(Station station)
        {
            if (station == null) yield break;
            var owners = station.FindObjects(po => po is IHasIOSignals, po => true).ToList();
            if ((object)station is IHasIOSignals && !owners.Contains(station)) owners.Insert(0, station);
            foreach (var owner in owners)
                foreach (var sig in ((IHasIOSignals)owner).IOSignals.ToList())
                    yield return IOSignalSignal(owner, sig);
            foreach (var s in new BuiltInControllerSourceSignals(station).Signals)
                yield return s;
            foreach (var source in SignalSources.ToList())
                foreach (var s in source(station) ?? Enumerable.Empty<DataRecorderSignal>())
                    yield return s;
        }

        static DataRecorderSignal IOSignalSignal(ProjectObject owner, IOSignal sig)
        {
            var name = sig.Name;
            var value = sig.Value;
            var type = sig.SignalType == IOSignalType.DigitalInput || sig.SignalType == IOSignalType.DigitalOutput || value is bool
                ? SignalDataType.Boolean
                : value is string || value == null ? SignalDataType.StringLiteral : SignalDataType.Number;
            var info = new DataRecorderSignalInfo(type, BuiltinQuantity.Unknown, "IOSignal", 0, type == SignalDataType.Number ? 10 : 1);
            var io = (IHasIOSignals)owner;
            var id = owner is RsIrc5Controller c ? "Controllers/" + c.SystemId + "/IO/" + name : "Station/" + owner.Name + "/" + name;
            return new DataRecorderSignal(id, name, owner.DisplayName + "/" + name, info,
                () => io.IOSignals[name]?.Value);
        }

        internal void StartSinks()
        {
            foreach (var sink in Sinks.Where(s => s.Enabled).ToList()) sink.StartRecording();
            Feed(0);
        }

        internal void Feed(double time)
        {
            foreach (var sink in Sinks.Where(s => s.Recording).ToList()) sink.Feed(time);
        }

        internal void StopSinks(double duration)
        {
            foreach (var sink in Sinks.Where(s => s.Recording).ToList()) sink.StopRecording(duration);
        }
    }

    public class DataRecorderSinkCollection : Collection<DataRecorderSinkBase>
    {
        readonly DataRecorder _owner;
        public DataRecorderSinkCollection(DataRecorder owner) { _owner = owner; }

        public bool Contains(string id) => this.Any(s => s.Id == id);

        protected override void InsertItem(int index, DataRecorderSinkBase item)
        {
            base.InsertItem(index, item);
            item.DataRecorder = _owner;
        }

        protected override void RemoveItem(int index)
        {
            var sink = this[index];
            base.RemoveItem(index);
            if (sink.Recording) sink.StopRecording(Simulator.CurrentTime / 1000.0);
            sink.DataRecorder = null;
        }

        protected override void ClearItems()
        {
            foreach (var sink in this.ToList()) Remove(sink);
        }
    }

    // A receiver of recorded values: started with each run while Enabled, then given every chosen
    // signal's value at the start and whenever it changes (times in seconds), then stopped.
    public abstract class DataRecorderSinkBase
    {
        readonly Dictionary<string, object> _last = new Dictionary<string, object>();

        protected DataRecorderSinkBase(string id) { Id = id; DisplayName = id; }

        public string Id { get; }
        public string DisplayName { get; set; }
        public bool UIVisible { get; set; }
        public bool Enabled { get; set; }
        public DataRecorder DataRecorder { get; internal set; }
        public Collection<DataRecorderSignal> Signals { get; } = new Collection<DataRecorderSignal>();
        internal bool Recording { get; private set; }

        protected virtual void OnStart() { }
        protected virtual void OnData(double time, DataRecorderSignal signal, object value) { }
        protected virtual void OnStop(double duration) { }

        internal void StartRecording()
        {
            Recording = true;
            _last.Clear();
            OnStart();
        }

        internal void Feed(double time)
        {
            foreach (var signal in Signals.ToList())
            {
                var value = signal.ReadValue();
                bool known = _last.TryGetValue(signal.Id, out var old);
                if (known ? Equals(old, value) : value == null) continue;
                _last[signal.Id] = value;
                OnData(time, signal, value);
            }
        }

        internal void StopRecording(double duration)
        {
            Recording = false;
            OnStop(duration);
        }
    }

    // The signals a station offers, read afresh on each enumeration.
    public class DataRecorderSignalSet : IEnumerable<DataRecorderSignal>
    {
        public DataRecorderSignalSet(Station station) { Station = station; }
        public Station Station { get; }
        public DataRecorderSignal Find(string id) => this.FirstOrDefault(s => s.Id == id);
        public IEnumerator<DataRecorderSignal> GetEnumerator() => DataRecorder.GetSignals(Station).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BuiltInDataRecorderSignals
    {
        readonly Station _station;
        public BuiltInDataRecorderSignals(Station station) { _station = station; }
        public BuiltInControllerSourceSignals ControllerSignals => new BuiltInControllerSourceSignals(_station);
    }

    // Motion signals of the station's controllers: id "Controllers/<system id>/Motion/<unit>/<number>".
    public class BuiltInControllerSourceSignals
    {
        public const string MotionSignalTag = "Motion";
        public const string EventLogSignalTag = "EventLog";

        readonly Station _station;
        public BuiltInControllerSourceSignals(Station station) { _station = station; }

        public DataRecorderSignal GetMotionSignal(string systemId, string mechUnit, BuiltInDataRecorderMotionSignal signal)
        {
            var ctrl = _station?.Irc5Controllers.FirstOrDefault(c => c.SystemId == systemId);
            var mu = ctrl?.MechanicalUnits.FirstOrDefault(m => m.Name == mechUnit);
            return mu == null ? null : Motion(ctrl, mu, signal);
        }

        public IEnumerable<DataRecorderSignal> Signals =>
            _station == null ? Enumerable.Empty<DataRecorderSignal>() :
            from c in _station.Irc5Controllers
            from mu in c.MechanicalUnits
            where mu.Mechanism != null
            from k in (BuiltInDataRecorderMotionSignal[])Enum.GetValues(typeof(BuiltInDataRecorderMotionSignal))
            select Motion(c, mu, k);

        static DataRecorderSignal Motion(RsIrc5Controller ctrl, RsMechanicalUnit mu, BuiltInDataRecorderMotionSignal kind)
        {
            Func<object> read = () => null;   // no error source in the stand-in
            if (kind == BuiltInDataRecorderMotionSignal.TCP_WobjName) read = () => mu.Mechanism?.Task?.ActiveWorkObject?.Name;
            if (kind == BuiltInDataRecorderMotionSignal.TCP_ToolName) read = () => mu.Mechanism?.Task?.ActiveTool?.Name;
            var info = new DataRecorderSignalInfo(SignalDataType.StringLiteral, BuiltinQuantity.Unknown, MotionSignalTag, 0, 1);
            return new DataRecorderSignal($"Controllers/{ctrl.SystemId}/Motion/{mu.Name}/{(int)kind}", kind.ToString(),
                $"{ctrl.DisplayName}/{mu.Name}/{kind}", info, read);
        }
    }
}
