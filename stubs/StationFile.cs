// Stand-in for the host application: the station file, plain XML of the stand-in's own (one element per station object).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using ABB.Robotics.Math;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;

namespace ABB.Robotics.RobotStudio.Stations
{
    // Lengths in m, angles in rad, times in s. References to other objects ("ref", "part", "mechanism", ...)
    // are names; a name that is not unique in the station is written as a path of names from the station down ("/Conveyor/Box").
    // Any object element may hold <Attribute key value/> children (ProjectObject.Attributes).
    public static class StationFile
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // Loads a station; the caller makes it the active project.
        public static Station Load(string path) => new Reader().Read(XDocument.Load(path).Root);

        // Raises Saving first (the module stores its documents then), then writes the station.
        public static void Save(Station station, string path)
        {
            station.RaiseSaving();
            new XDocument(new Writer(station).Station()).Save(path);
        }

        // ---- values ----

        static string F(double v) => v.ToString("R", Inv);
        static string F(Vector3 v) => F(v.x) + " " + F(v.y) + " " + F(v.z);
        static double D(XElement e, string n, double def = 0) => e.Attribute(n) is XAttribute a ? double.Parse(a.Value, Inv) : def;
        static bool B(XElement e, string n, bool def = false) => e.Attribute(n) is XAttribute a ? bool.Parse(a.Value) : def;
        static int I(XElement e, string n, int def = 0) => e.Attribute(n) is XAttribute a ? int.Parse(a.Value, Inv) : def;
        static string S(XElement e, string n) => e.Attribute(n)?.Value;
        static T E<T>(XElement e, string n, T def) where T : struct => e.Attribute(n) is XAttribute a ? (T)Enum.Parse(typeof(T), a.Value, true) : def;
        static double[] Ds(string s) => (s ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, Inv)).ToArray();
        static Vector3 V(XElement e, string n) { var d = Ds(S(e, n)); return d.Length == 3 ? new Vector3(d[0], d[1], d[2]) : new Vector3(); }
        // A frame: pos="x y z" rot="rx ry rz" (Euler ZYX angles about x, y, z).
        static Matrix4 M(XElement e) => new Matrix4(V(e, "pos"), V(e, "rot"));
        static IEnumerable<XAttribute> M(Matrix4 m) => new[] { new XAttribute("pos", F(m.Translation)), new XAttribute("rot", F(m.EulerZYX)) };
        static object ParseValue(Type t, string s)
        {
            if (s == null) return null;
            if (t.IsEnum) return Enum.Parse(t, s);
            return typeof(IConvertible).IsAssignableFrom(t) ? Convert.ChangeType(s, t, Inv) : s;
        }
        static bool IsAnalog(IOSignalType t) => t == IOSignalType.AnalogInput || t == IOSignalType.AnalogOutput;

        static ProjectObject Resolve(Station st, string r)
        {
            if (string.IsNullOrEmpty(r)) return null;
            if (r.IndexOf('/') < 0) return st.FindObjects(o => o.Name == r, null).FirstOrDefault();
            ProjectObject cur = st;
            foreach (var part in r.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)) cur = cur?.Children.FirstOrDefault(c => c.Name == part);
            return cur;
        }

        static string RefOf(Station st, ProjectObject o)
        {
            if (o == null) return null;
            if (st.FindObjects(x => x.Name == o.Name, null).Take(2).Count() == 1) return o.Name;
            var names = new List<string>();
            for (var p = o; p != null && p != st; p = p.Parent) names.Insert(0, p.Name);
            return "/" + string.Join("/", names);
        }

        // ---- reading ----

        class Reader
        {
            Station st;
            readonly List<Action> fixups = new List<Action>();

            ProjectObject Ref(string r) => Resolve(st, r);
            void Later(Action a) => fixups.Add(a);

            static T Named<T>(T o, XElement e) where T : ProjectObject
            {
                if (e.Attribute("name") != null) o.Name = S(e, "name");
                if (e.Attribute("id") != null) o.UniqueId = S(e, "id");   // kept, so references by unique id survive a save
                foreach (var a in e.Elements("Attribute")) o.Attributes.Add(S(a, "key"), S(a, "value"));
                return o;
            }

            public Station Read(XElement root)
            {
                st = Named(new Station(), root);
                foreach (var d in root.Elements("Document"))
                    st.Documents.Add(new ProjectDocument(S(d, "name"), Convert.FromBase64String(d.Value.Trim()))
                    { Comment = S(d, "comment"), Flags = E(d, "flags", ProjectDocumentFlags.None), UIVisible = B(d, "visible", true) });
                foreach (var e in root.Elements())
                {
                    switch (e.Name.LocalName)
                    {
                        case "Controller": st.Irc5Controllers.Add(Controller(e)); break;
                        case "Camera": st.Cameras.Add(Named(new Camera { Position = V(e, "pos"), Target = V(e, "target") }, e)); break;
                        case "CollisionSet": st.CollisionSets.Add(CollisionSet(e)); break;
                        case "SimulationConfiguration": st.SimulationConfigurations.Add(Configuration(e)); break;
                        default: var gc = Graphic(e); if (gc != null) st.GraphicComponents.Add(gc); break;
                    }
                }
                foreach (var f in fixups) f();
                st.IsDirty = false;
                return st;
            }

            RsIrc5Controller Controller(XElement e)
            {
                var c = Named(new RsIrc5Controller { SystemState = E(e, "state", SystemState.AutoMode) }, e);
                if (S(e, "systemId") != null) c.SystemId = S(e, "systemId");
                foreach (var t in e.Elements("Task"))
                    (B(t, "motion", true) ? c.Tasks : c.NonMotionTasks).Add(Task(t));
                foreach (var m in e.Elements("MechanicalUnit"))
                {
                    var mu = Named(new RsMechanicalUnit { MechanicalUnitType = E(m, "type", MechanicalUnitType.Robot), TaskName = S(m, "task") }, m);
                    mu.BaseFrame.Matrix = M(m);
                    var mech = S(m, "mechanism");
                    Later(() => mu.Mechanism = Ref(mech) as Mechanism);
                    c.MechanicalUnits.Add(mu);
                }
                foreach (var s in e.Elements("IOSignal")) c.IOSignals.Add(Signal(s));
                if (e.Element("Config") is XElement cfg) Config(cfg, VcManager.GetConfigData(c));
                return c;
            }

            RsTask Task(XElement e)
            {
                var t = Named(new RsTask(), e);
                foreach (var w in e.Elements("WorkObject"))
                {
                    var wo = Named(new RsWorkObject { ModuleName = S(w, "module"), StorageType = E(w, "storage", RapidStorageType.Persistent),
                        RobotHold = B(w, "robotHold"), UserFrameProgrammed = B(w, "programmed"), UserFrameMechanicalUnit = S(w, "unit") }, w);
                    wo.UserFrame.Matrix = M(w);
                    t.DataDeclarations.Add(wo);
                }
                foreach (var d in e.Elements("ToolData"))
                {
                    var td = Named(new RsToolData { ModuleName = S(d, "module"), StorageType = E(d, "storage", RapidStorageType.Persistent), RobotHold = B(d, "robotHold", true) }, d);
                    td.Frame.Matrix = M(d);
                    t.DataDeclarations.Add(td);
                }
                foreach (var x in e.Elements("Target")) Target(t, x);
                foreach (var p in e.Elements("Procedure"))
                {
                    var proc = Named(new RsPathProcedure { ModuleName = S(p, "module") ?? "", ParameterCount = I(p, "params"), IsLocal = B(p, "local") }, p);
                    foreach (var i in p.Elements())
                    {
                        if (i.Name == "Target")
                            proc.Instructions.Add(new RsMoveInstruction { Name = S(i, "move") ?? "MoveL", Target = Target(t, i), Tool = Data<RsToolData>(t, S(i, "tool")) });
                        else if (i.Name == "Action")
                        {
                            var a = new RsActionInstruction(t, S(i, "name"), S(i, "template") ?? S(i, "name"));
                            foreach (var arg in i.Elements("Arg")) a.InstructionArguments[S(arg, "name")].Value = S(arg, "value");
                            proc.Instructions.Add(a);
                        }
                    }
                    t.PathProcedures.Add(proc);
                }
                t.ActiveWorkObject = Data<RsWorkObject>(t, S(e, "workObject"));
                t.ActiveTool = Data<RsToolData>(t, S(e, "tool"));
                return t;
            }

            static T Data<T>(RsTask t, string name) where T : RsDataDeclaration =>
                name == null ? null : t.DataDeclarations.OfType<T>().FirstOrDefault(d => d.Name == name);

            // A target is declared once in the task; a later element of the same name refers to it.
            static RsTarget Target(RsTask t, XElement e)
            {
                var existing = t.Targets[S(e, "name")];
                if (existing != null) return existing;
                var x = Named(new RsTarget { WorkObject = Data<RsWorkObject>(t, S(e, "wobj")) }, e);
                x.Frame.Matrix = M(e);
                t.Targets.Add(x);
                return x;
            }

            static IOSignal Signal(XElement e)
            {
                var type = E(e, "type", IOSignalType.DigitalInput);
                var s = Named(new IOSignal(S(e, "name"), type), e);
                if (S(e, "value") != null) s.Value = IsAnalog(type) ? (object)D(e, "value") : I(e, "value");
                return s;
            }

            static void Config(XElement e, VcConfigurationData d)
            {
                d.IsPaintSystem = B(e, "paint");
                foreach (var c in e.Elements("Conveyor"))
                    d.Conveyors[S(c, "unit")] = new VcConfigurationData.CfgConveyor { Unit = S(c, "eioUnit"), MaxDist = S(c, "maxDist"), MinDist = S(c, "minDist") };
                foreach (var c in e.Elements("Eio"))
                    d.EioCommands.Add(new VcConfigurationData.EioCommand { Unit = S(c, "unit"), Type = S(c, "type"), Value = S(c, "value") });
                foreach (var c in e.Elements("Signal"))
                    d.Signals.Add(new VcConfigurationData.EioSignal { Name = S(c, "name"), Type = E(c, "type", RobIOSignalType.DigitalInput) });
                foreach (var c in e.Elements("BaseFrame"))
                    d.MechUnitBaseFrameTypes[S(c, "unit")] = E(c, "type", RobBaseFrameType.ROB_BASEFRAME_FIXED);
                if (e.Element("PaintParameters") is XElement p)
                    d.PaintParameters = new ConveyorPibFileParameters { StWndWidth = D(p, "startWindowWidth") };
            }

            GraphicComponent Graphic(XElement e)
            {
                GraphicComponent gc;
                switch (e.Name.LocalName)
                {
                    case "Part":
                        gc = new Part { Position = V(e, "pos"), Size = V(e, "size") };
                        break;
                    case "Mechanism":
                        var m = new Mechanism { MechanismType = E(e, "type", MechanismType.SerialRobot), TraceTCP = B(e, "traceTcp") };
                        m.SetJointValues(Ds(S(e, "joints")), false);
                        gc = m;
                        break;
                    case "Conveyor":
                        gc = Conveyor(e);
                        break;
                    case "SmartComponent":
                        var sc = new SmartComponent { IsProtected = B(e, "protected"), IsBaseComponent = B(e, "base"), CanBeSimulated = B(e, "simulated", true) };
                        foreach (var s in e.Elements("IOSignal")) sc.IOSignals.Add(Signal(s));
                        foreach (var p in e.Elements("Property"))
                        {
                            var type = Type.GetType(S(p, "type") ?? "System.String") ?? typeof(string);
                            sc.Properties.Add(Named(new DynamicProperty(S(p, "name"), type, ParseValue(type, S(p, "value"))), p));
                        }
                        foreach (var c in e.Elements()) { var child = Graphic(c); if (child != null) sc.GraphicComponents.Add(child); }
                        gc = sc;
                        break;
                    default:
                        // Only Part, Mechanism, Conveyor and SmartComponent elements become
                        // graphic components in this stub, and any other element name is skipped.
                        // RobotStudio's own station files keep the other kinds of station
                        // component as well.
                        return null;
                }
                gc.Visible = B(e, "visible", true);
                return Named(gc, e);
            }

            Conveyor Conveyor(XElement e)
            {
                var c = new Conveyor { TargetVelocity = D(e, "velocity"), Stop = B(e, "stop"), Transform = M(e) };
                c.ConveyorParameterization.BeltRange = D(e, "range", 10);
                c.ConveyorParameterization.ParameterizationType = E(e, "parameterization", ConveyorParameterizationType.Absolute);
                if (e.Element("ObjectSource") is XElement src)
                {
                    c.Layout.ObjectSource.Enabled = B(src, "enabled");
                    foreach (var p in src.Elements("Prototype"))
                    {
                        var proto = Named(new ConveyorObjectPrototype { Pitch = D(p, "pitch"), Offset = M(p) }, p);
                        var part = S(p, "part");
                        Later(() => proto.GraphicComponent = Ref(part) as GraphicComponent);
                        c.Layout.ObjectSource.ConveyorObjectPrototypes.Add(proto);
                    }
                }
                foreach (var x in e.Elements("Connection"))
                {
                    var cc = Named(new ConveyorConnection { MechanicalUnitName = S(x, "unit"), MaximumDistance = D(x, "max"), MinimumDistance = D(x, "min"),
                        StartWindowWidth = D(x, "startWindow"), TravelOffset = D(x, "travelOffset") }, x);
                    var ctrl = S(x, "controller");
                    Later(() => cc.Irc5Controller = Ref(ctrl) as RsIrc5Controller);
                    c.Layout.ConveyorConnections.Add(cc);
                }
                return c;
            }

            CollisionSet CollisionSet(XElement e)
            {
                var set = Named(new CollisionSet { Active = B(e, "active", true), NearMissDistance = D(e, "nearMiss") }, e);
                foreach (var a in e.Elements("A")) { var r = S(a, "ref"); Later(() => { if (Ref(r) is ProjectObject o) set.ObjectsA.Add(o); }); }
                foreach (var b in e.Elements("B")) { var r = S(b, "ref"); Later(() => { if (Ref(r) is ProjectObject o) set.ObjectsB.Add(o); }); }
                return set;
            }

            SimulationConfiguration Configuration(XElement e)
            {
                var cfg = Named(new SimulationConfiguration { VirtualTimeMode = E(e, "mode", VirtualTimeMode.TimeSlice), InitialState = S(e, "initialState") }, e);
                foreach (var s in e.Elements("Simulated")) { var r = S(s, "ref"); Later(() => { if (Ref(r) is ProjectObject o) cfg.SimulatedObjects.Add(o); }); }
                foreach (var c in e.Elements("ControllerConfiguration"))
                {
                    var x = c;
                    Later(() =>
                    {
                        if (!(Ref(S(x, "controller")) is RsIrc5Controller ctrl)) return;
                        var cc = cfg.ControllerConfigurations[ctrl];
                        cc.AutoStartProgram = B(x, "autoStart", true);
                        cc.AutoStopSimulation = B(x, "autoStop", true);
                        cc.RunMode = E(x, "runMode", RapidExecutionMode.Continuous);
                        foreach (var t in x.Elements("Task"))
                        {
                            var task = ctrl.AllTasks.FirstOrDefault(k => k.Name == S(t, "name"));
                            if (task == null) continue;
                            var tc = cc.TaskConfigurations[task];
                            tc.EntryPoint = S(t, "entryPoint") ?? "main";
                            tc.Active = B(t, "active", true);
                        }
                    });
                }
                foreach (var ev in e.Elements("Event"))
                {
                    var entry = Named(new EventTableEntry(), ev);
                    if (ev.Element("Trigger") is XElement tr)
                    {
                        var trigger = new EventTableTriggerCustom { TriggerType = S(tr, "type") };
                        Params(tr, trigger.Attributes);
                        entry.Trigger = trigger;
                    }
                    if (ev.Element("Action") is XElement ac)
                    {
                        var action = new EventTableActionCustom { ActionType = S(ac, "type") };
                        Params(ac, action.Attributes);
                        entry.Action = action;
                    }
                    if (ev.Element("Macro") is XElement mac) entry.Action = new EventTableActionVstaMacro { MacroName = S(mac, "name") };
                    cfg.EventTable.EventTableEntries.Add(entry);
                }
                foreach (var w in e.Elements("Stopwatch"))
                {
                    var sw = Named(new SimulationStopwatch { UIVisible = B(w, "visible", true) }, w);
                    var start = w.Element("Start");
                    var stop = w.Element("Stop");
                    Later(() => { sw.StartTrigger = Trigger(start); sw.StopTrigger = Trigger(stop); });
                    cfg.Stopwatches.Add(sw);
                }
                return cfg;
            }

            StopwatchTrigger Trigger(XElement e) => e == null ? new StopwatchTrigger() : new StopwatchTrigger
            { TriggerType = E(e, "type", StopwatchTriggerType.None), Source = Ref(S(e, "source")), Name = S(e, "name"), Value = S(e, "value") };

            // <Param key type value/>: type Double, Int32, Boolean, String or Ref (an object of the station by name).
            void Params(XElement e, AttributeDictionary into)
            {
                foreach (var p in e.Elements("Param"))
                {
                    string key = S(p, "key"), type = S(p, "type") ?? "String", value = S(p, "value");
                    if (type == "Ref") Later(() => into[key] = Ref(value));
                    else into[key] = ParseValue(Type.GetType("System." + type) ?? typeof(string), value);
                }
            }
        }

        // ---- writing ----

        class Writer
        {
            readonly Station st;
            public Writer(Station station) { st = station; }

            string Ref(ProjectObject o) => RefOf(st, o);
            static XAttribute A(string name, object value) =>
                value == null ? null : new XAttribute(name, value is double d ? F(d) : value is bool b ? (b ? "true" : "false") : Convert.ToString(value, Inv));

            static XElement El(string name, ProjectObject o, params object[] content) =>
                new XElement(name, A("name", o.Name), A("id", o.UniqueId), content, o.Attributes.Select(kv => new XElement("Attribute", A("key", kv.Key), A("value", kv.Value))));

            public XElement Station() => El("Station", st,
                st.Documents.Select(d => new XElement("Document", A("name", d.Name), A("comment", d.Comment), A("flags", d.Flags), A("visible", d.UIVisible),
                    Convert.ToBase64String(d.GetData() ?? new byte[0]))),
                st.Irc5Controllers.Select(Controller),
                st.GraphicComponents.Select(Graphic),
                st.Cameras.Select(c => El("Camera", c, A("pos", F(c.Position)), A("target", F(c.Target)))),
                st.CollisionSets.Select(s => El("CollisionSet", s, A("active", s.Active), A("nearMiss", s.NearMissDistance),
                    s.ObjectsA.Select(o => new XElement("A", A("ref", Ref(o)))), s.ObjectsB.Select(o => new XElement("B", A("ref", Ref(o)))))),
                st.SimulationConfigurations.Select(Configuration));

            XElement Controller(RsIrc5Controller c) => El("Controller", c, A("systemId", c.SystemId), A("state", c.SystemState),
                c.Tasks.Select(t => Task(t, true)), c.NonMotionTasks.Select(t => Task(t, false)),
                c.MechanicalUnits.Select(m => El("MechanicalUnit", m, A("type", m.MechanicalUnitType), A("task", m.TaskName), A("mechanism", Ref(m.Mechanism)), M(m.BaseFrame.Matrix))),
                c.IOSignals.Select(Signal),
                Config(VcManager.GetConfigData(c)));

            XElement Task(RsTask t, bool motion)
            {
                var moved = new HashSet<RsTarget>(t.PathProcedures.SelectMany(p => p.Instructions.OfType<RsMoveInstruction>()).Select(m => m.Target).Where(x => x != null));
                return El("Task", t, A("motion", motion), A("workObject", t.ActiveWorkObject?.Name), A("tool", t.ActiveTool?.Name),
                    t.DataDeclarations.OfType<RsWorkObject>().Select(w => El("WorkObject", w, A("module", w.ModuleName), A("storage", w.StorageType), A("robotHold", w.RobotHold),
                        A("programmed", w.UserFrameProgrammed), A("unit", w.UserFrameMechanicalUnit), M(w.UserFrame.Matrix))),
                    t.DataDeclarations.OfType<RsToolData>().Select(d => El("ToolData", d, A("module", d.ModuleName), A("storage", d.StorageType), A("robotHold", d.RobotHold), M(d.Frame.Matrix))),
                    t.Targets.Where(x => !moved.Contains(x)).Select(x => Target(x, null)),
                    t.PathProcedures.Select(p => El("Procedure", p, A("module", p.ModuleName), A("params", p.ParameterCount), A("local", p.IsLocal),
                        p.Instructions.Select(Instruction))));
            }

            XElement Target(RsTarget x, RsMoveInstruction move) =>
                El("Target", x, A("wobj", x.WorkObject?.Name), M(x.Frame.Matrix), move == null ? null : new[] { A("move", move.Name), A("tool", move.Tool?.Name) });

            XElement Instruction(RsInstruction i)
            {
                if (i is RsMoveInstruction m && m.Target != null) return Target(m.Target, m);
                if (i is RsActionInstruction a)
                    return new XElement("Action", A("name", a.Name), A("template", a.TemplateName),
                        a.InstructionArguments.Select(x => new XElement("Arg", A("name", x.Name), A("value", x.Value))));
                return null;
            }

            static XElement Signal(IOSignal s) => El("IOSignal", s, A("type", s.SignalType), A("value", s.Value));

            static XElement Config(VcConfigurationData d)
            {
                if (d == null || (!d.IsPaintSystem && d.Conveyors.Count == 0 && d.EioCommands.Count == 0 && d.Signals.Count == 0
                    && d.MechUnitBaseFrameTypes.Count == 0 && d.PaintParameters == null)) return null;
                return new XElement("Config", A("paint", d.IsPaintSystem),
                    d.Conveyors.Select(kv => new XElement("Conveyor", A("unit", kv.Key), A("eioUnit", kv.Value.Unit), A("maxDist", kv.Value.MaxDist), A("minDist", kv.Value.MinDist))),
                    d.EioCommands.Select(c => new XElement("Eio", A("unit", c.Unit), A("type", c.Type), A("value", c.Value))),
                    d.Signals.Select(s => new XElement("Signal", A("name", s.Name), A("type", s.Type))),
                    d.MechUnitBaseFrameTypes.Select(kv => new XElement("BaseFrame", A("unit", kv.Key), A("type", kv.Value))),
                    d.PaintParameters == null ? null : new XElement("PaintParameters", A("startWindowWidth", d.PaintParameters.StWndWidth)));
            }

            XElement Graphic(GraphicComponent gc)
            {
                var visible = gc.Visible ? null : A("visible", false);
                switch (gc)
                {
                    case Part p: return El("Part", p, visible, A("pos", F(p.Position)), A("size", F(p.Size)));
                    case Mechanism m:
                        return El("Mechanism", m, visible, A("type", m.MechanismType), A("joints", string.Join(" ", m.GetJointValues().Select(F))), A("traceTcp", m.TraceTCP));
                    case Conveyor c:
                        var src = c.Layout.ObjectSource;
                        return El("Conveyor", c, visible, A("range", c.ConveyorParameterization.BeltRange), A("parameterization", c.ConveyorParameterization.ParameterizationType),
                            A("velocity", c.TargetVelocity), A("stop", c.Stop), M(c.Transform),
                            new XElement("ObjectSource", A("enabled", src.Enabled),
                                src.ConveyorObjectPrototypes.Select(p => El("Prototype", p, A("part", Ref(p.GraphicComponent)), A("pitch", p.Pitch), M(p.Offset)))),
                            c.Layout.ConveyorConnections.Select(x => El("Connection", x, A("controller", Ref(x.Irc5Controller)), A("unit", x.MechanicalUnitName),
                                A("max", x.MaximumDistance), A("min", x.MinimumDistance), A("startWindow", x.StartWindowWidth), A("travelOffset", x.TravelOffset))));
                    case SmartComponent sc:
                        return El("SmartComponent", sc, visible, A("protected", sc.IsProtected), A("base", sc.IsBaseComponent), A("simulated", sc.CanBeSimulated),
                            sc.IOSignals.Select(Signal),
                            sc.Properties.Select(p => El("Property", p, A("type", p.ValueType.FullName), A("value", p.Value))),
                            sc.GraphicComponents.Select(Graphic));
                    default: return null;   // other components are not kept in the file
                }
            }

            XElement Configuration(SimulationConfiguration cfg) => El("SimulationConfiguration", cfg, A("mode", cfg.VirtualTimeMode), A("initialState", cfg.InitialState),
                cfg.SimulatedObjects.Select(o => new XElement("Simulated", A("ref", Ref(o)))),
                cfg.ControllerConfigurations.Select(cc => new XElement("ControllerConfiguration", A("controller", Ref(cc.Controller)),
                    A("autoStart", cc.AutoStartProgram), A("autoStop", cc.AutoStopSimulation), A("runMode", cc.RunMode),
                    cc.TaskConfigurations.Select(tc => new XElement("Task", A("name", tc.Task.Name), A("entryPoint", tc.EntryPoint), A("active", tc.Active))))),
                cfg.EventTable.EventTableEntries.Select(Event),
                cfg.Stopwatches.Select(sw => El("Stopwatch", sw, A("visible", sw.UIVisible), Trigger("Start", sw.StartTrigger), Trigger("Stop", sw.StopTrigger))));

            XElement Trigger(string name, StopwatchTrigger t) =>
                new XElement(name, A("type", t.TriggerType), A("source", Ref(t.Source)), A("name", t.Name), A("value", t.Value));

            XElement Event(EventTableEntry e) => El("Event", e,
                e.Trigger is EventTableTriggerCustom t ? new XElement("Trigger", A("type", t.TriggerType), Params(t.Attributes)) : null,
                e.Action is EventTableActionCustom a ? new XElement("Action", A("type", a.ActionType), Params(a.Attributes)) : null,
                e.Action is EventTableActionVstaMacro m ? new XElement("Macro", A("name", m.MacroName)) : null);

            IEnumerable<XElement> Params(AttributeDictionary d) => d.Select(kv => new XElement("Param", A("key", kv.Key),
                A("type", kv.Value is ProjectObject ? "Ref" : kv.Value?.GetType().Name ?? "String"),
                A("value", kv.Value is ProjectObject o ? Ref(o) : kv.Value)));
        }
    }
}
