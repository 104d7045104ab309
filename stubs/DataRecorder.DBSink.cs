// Stand-in for the host application: the recording store (sessions of recorded values kept in a file).
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace ABB.Robotics.RobotStudio.Stations
{
    public class DataRecorderSample
    {
        public double Time { get; set; }   // s
        public string SignalId { get; set; }
        public object Value { get; set; }
    }

    public class DataRecorderSessionSignal
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string DisplayPath { get; set; }
        public SignalDataType DataType { get; set; }
    }

    public class DataRecorderSession
    {
        string _name;
        internal DataRecorderDBSink Sink;

        public int Id { get; internal set; }
        public DateTime StartTime { get; internal set; }
        public double Duration { get; internal set; }   // s
        public List<DataRecorderSessionSignal> Signals { get; } = new List<DataRecorderSessionSignal>();
        public List<DataRecorderSample> Samples { get; } = new List<DataRecorderSample>();

        public string Name
        {
            get => _name;
            set
            {
                if (_name == value) return;
                var old = _name;
                _name = value;
                Sink?.OnSessionRenamed(this, old);
            }
        }

        public IEnumerable<DataRecorderSample> SamplesOf(string signalId) => Samples.Where(s => s.SignalId == signalId);
        internal void SetNameSilently(string name) => _name = name;
    }

    public class DBStuffObject
    {
        readonly DataRecorderDBSink _sink;
        internal DBStuffObject(DataRecorderDBSink sink) { _sink = sink; }

        // Renames a value (e.g. a controller's system id) wherever it appears as a segment of a signal id.
        public void UpdateValue(string oldValue, string newValue) => _sink.RenameIdSegment(oldValue, newValue);
    }

    public class DataRecorderDBSink : DataRecorderSinkBase, IDisposable
    {
        public class SessionAddedEventArgs : EventArgs
        {
            public SessionAddedEventArgs(DataRecorderSession session) { Session = session; }
            public DataRecorderSession Session { get; }
        }
        public class SessionRemovedEventArgs : EventArgs
        {
            public SessionRemovedEventArgs(DataRecorderSession session) { Session = session; }
            public DataRecorderSession Session { get; }
        }
        public class SessionNameChangedEventArgs : EventArgs
        {
            public SessionNameChangedEventArgs(DataRecorderSession session, string oldName) { Session = session; OldName = oldName; }
            public DataRecorderSession Session { get; }
            public string OldName { get; }
        }

        const string Root = "DataRecorderStore";
        readonly List<DataRecorderSession> _sessions = new List<DataRecorderSession>();
        DataRecorderSession _current;
        bool _disposed;

        public static string Version => "1.0";

        // Opens the store in fileName (creating it when missing or empty); data it cannot read throws SqlCeException.
        public DataRecorderDBSink(string id, string fileName, DataRecorderSignalSet signals) : base(id)
        {
            FileName = fileName;
            AvailableSignals = signals;
            DBStuff = new DBStuffObject(this);
            if (File.Exists(fileName) && new FileInfo(fileName).Length > 0) Load(File.ReadAllBytes(fileName));
            else Save();
        }

        public string FileName { get; }
        public DBStuffObject DBStuff { get; }
        public DataRecorderSignalSet AvailableSignals { get; }
        public int NumberSessions => _sessions.Count;
        public IReadOnlyList<DataRecorderSession> Sessions => _sessions;

        public event EventHandler<SessionAddedEventArgs> SessionAdded;
        public event EventHandler<SessionRemovedEventArgs> SessionRemoved;
        public event EventHandler<SessionNameChangedEventArgs> SessionNameChanged;

        public void RemoveSession(DataRecorderSession session)
        {
            if (!_sessions.Remove(session)) return;
            session.Sink = null;
            Save();
            SessionRemoved?.Invoke(this, new SessionRemovedEventArgs(session));
        }

        internal void OnSessionRenamed(DataRecorderSession session, string oldName)
        {
            Save();
            SessionNameChanged?.Invoke(this, new SessionNameChangedEventArgs(session, oldName));
        }

        protected override void OnStart()
        {
            var n = _sessions.Count == 0 ? 1 : _sessions.Max(s => s.Id) + 1;
            _current = new DataRecorderSession { Id = n, StartTime = DateTime.Now, Sink = this };
            _current.SetNameSilently("Session " + n);
            foreach (var s in Signals)
                _current.Signals.Add(new DataRecorderSessionSignal { Id = s.Id, DisplayName = s.DisplayName, DisplayPath = s.DisplayPath, DataType = s.Info.DataType });
            _sessions.Add(_current);
            Save();
            SessionAdded?.Invoke(this, new SessionAddedEventArgs(_current));
        }

        protected override void OnData(double time, DataRecorderSignal signal, object value)
            => _current?.Samples.Add(new DataRecorderSample { Time = time, SignalId = signal.Id, Value = value });

        protected override void OnStop(double duration)
        {
            if (_current != null) _current.Duration = duration;
            _current = null;
            Save();
        }

        public void Dispose() { _disposed = true; }

        internal void RenameIdSegment(string oldValue, string newValue)
        {
            string Fix(string id) => id == null ? null : string.Join("/", id.Split('/').Select(p => p == oldValue ? newValue : p));
            foreach (var session in _sessions)
            {
                foreach (var sig in session.Signals) sig.Id = Fix(sig.Id);
                foreach (var sample in session.Samples) sample.SignalId = Fix(sample.SignalId);
            }
            for (int i = 0; i < Signals.Count; i++)
            {
                var renamed = AvailableSignals?.Find(Fix(Signals[i].Id));
                if (renamed != null) Signals[i] = renamed;
            }
            Save();
        }

        internal void Save()
        {
            if (!_disposed) File.WriteAllBytes(FileName, ToBytes());
        }

        public byte[] ToBytes()
        {
            var root = new XElement(Root, new XAttribute("version", Version),
                Signals.Select(s => new XElement("Chosen", new XAttribute("id", s.Id))),
                _sessions.Select(s => new XElement("Session",
                    new XAttribute("id", s.Id), new XAttribute("name", s.Name ?? ""),
                    new XAttribute("start", s.StartTime.ToString("o", CultureInfo.InvariantCulture)),
                    new XAttribute("duration", s.Duration.ToString("R", CultureInfo.InvariantCulture)),
                    s.Signals.Select(g => new XElement("Signal", new XAttribute("id", g.Id), new XAttribute("name", g.DisplayName ?? ""),
                        new XAttribute("path", g.DisplayPath ?? ""), new XAttribute("type", g.DataType))),
                    s.Samples.Select(v => new XElement("V", new XAttribute("t", v.Time.ToString("R", CultureInfo.InvariantCulture)),
                        new XAttribute("s", v.SignalId), new XAttribute("k", Kind(v.Value)), new XAttribute("v", Text(v.Value)))))));
            return Encoding.UTF8.GetBytes(root.ToString());
        }

        void Load(byte[] data)
        {
            try
            {
                var root = XElement.Parse(Encoding.UTF8.GetString(data));
                if (root.Name != Root) throw new SqlCeException("Not a recording store: " + FileName);
                foreach (var c in root.Elements("Chosen"))
                {
                    var sig = AvailableSignals?.Find(Req(c, "id"));
                    if (sig != null && !Signals.Contains(sig)) Signals.Add(sig);
                }
                foreach (var e in root.Elements("Session"))
                {
                    var s = new DataRecorderSession
                    {
                        Id = int.Parse(Req(e, "id"), CultureInfo.InvariantCulture),
                        StartTime = DateTime.Parse(Req(e, "start"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                        Duration = double.Parse(Req(e, "duration"), CultureInfo.InvariantCulture),
                        Sink = this,
                    };
                    s.SetNameSilently(Req(e, "name"));
                    foreach (var g in e.Elements("Signal"))
                        s.Signals.Add(new DataRecorderSessionSignal
                        {
                            Id = Req(g, "id"), DisplayName = Req(g, "name"), DisplayPath = Req(g, "path"),
                            DataType = (SignalDataType)Enum.Parse(typeof(SignalDataType), Req(g, "type")),
                        });
                    foreach (var v in e.Elements("V"))
                        s.Samples.Add(new DataRecorderSample
                        {
                            Time = double.Parse(Req(v, "t"), CultureInfo.InvariantCulture),
                            SignalId = Req(v, "s"),
                            Value = Parse(Req(v, "k"), Req(v, "v")),
                        });
                    _sessions.Add(s);
                }
            }
            catch (SqlCeException) { throw; }
            catch (Exception ex) { throw new SqlCeException("Cannot read recording store " + FileName + ": " + ex.Message); }
        }

        static string Req(XElement e, string name) => e.Attribute(name)?.Value ?? throw new FormatException("missing " + name);

        static string Kind(object v) => v == null ? "n" : v is bool ? "b" : v is string ? "s" : IsNumber(v) ? "d" : "s";
        static bool IsNumber(object v) => v is double || v is float || v is int || v is long || v is short || v is byte || v is decimal || v is uint || v is ulong || v is ushort || v is sbyte;
        static string Text(object v) => v == null ? "" : IsNumber(v) ? Convert.ToDouble(v).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);

        static object Parse(string kind, string text)
        {
            switch (kind)
            {
                case "n": return null;
                case "b": return bool.Parse(text);
                case "d": return double.Parse(text, CultureInfo.InvariantCulture);
                case "s": return text;
                default: throw new FormatException("unknown value kind " + kind);
            }
        }
    }
}
