// Stand-in for the host application: controllers, tasks, mechanical units and RAPID data of a station.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations
{
    public enum SystemState { NotStarted, AutoMode, MotorsOff, RunningRMMD, SystemFailure }
    public enum RapidExecutionMode { Continuous, Single }
    public enum RapidStorageType { Persistent, Variable, Constant }
    public enum MechanicalUnitType { Robot, ExternalAxis, Conveyor, Tool }

    public class RsIrc5Controller : ProjectObject, IHasIOSignals
    {
        private string _systemId;
        private SystemState _systemState = SystemState.AutoMode;
        private global::RobotStudio.Services.RobApi.RobControllerExecutionState _executionState;
        private bool _isSysFail;

        public RsIrc5Controller()
        {
            Tasks = new ProjectObjectCollection<RsTask>(this);
            NonMotionTasks = new ProjectObjectCollection<RsTask>(this);
            MechanicalUnits = new ProjectObjectCollection<RsMechanicalUnit>(this);
            IOSignals = new IOSignalCollection(this);
        }

        // Identifies the virtual controller system (used in signal ids and controller URLs).
        public string SystemId { get => _systemId ?? Name; set => Set(ref _systemId, value); }
        public SystemState SystemState { get => _systemState; set => Set(ref _systemState, value); }
        public global::RobotStudio.Services.RobApi.RobControllerExecutionState ExecutionState { get => _executionState; set => Set(ref _executionState, value); }
        public bool IsSysFail { get => _isSysFail; set => Set(ref _isSysFail, value); }

        // Motion tasks; non-motion tasks are kept apart.
        public ProjectObjectCollection<RsTask> Tasks { get; }
        public ProjectObjectCollection<RsTask> NonMotionTasks { get; }
        public ProjectObjectCollection<RsMechanicalUnit> MechanicalUnits { get; }
        public IOSignalCollection IOSignals { get; }
        public event EventHandler<IOSignalChangedEventArgs> IOSignalChanged { add => IOSignals.DefinitionChanged += value; remove => IOSignals.DefinitionChanged -= value; }
        public event EventHandler<IOSignalChangedEventArgs> IOSignalValueChanged { add => IOSignals.ValueChanged += value; remove => IOSignals.ValueChanged -= value; }

        // GetControllerConnection() is the extension in RobApi.cs (one connection per controller).

        internal IEnumerable<RsTask> AllTasks => Tasks.Concat(NonMotionTasks);
    }

    public class RsMechanicalUnit : ProjectObject
    {
        private MechanicalUnitType _type;
        private Mechanism _mechanism;
        private string _taskName;

        public RsMechanicalUnit() { BaseFrame = new RsFrame(() => GetTask()?.TaskFrame ?? Matrix4.Identity); }

        public MechanicalUnitType MechanicalUnitType { get => _type; set => Set(ref _type, value); }
        // The mechanism (in the station's graphic components) that this unit moves; may be null.
        public Mechanism Mechanism { get => _mechanism; set => Set(ref _mechanism, value); }
        // Name of the controller task the unit belongs to.
        public string TaskName { get => _taskName; set => Set(ref _taskName, value); }
        // Base frame relative to the task frame of the unit's task (the world when it has no task).
        public RsFrame BaseFrame { get; }

        public RsTask GetTask() => (Parent as RsIrc5Controller)?.AllTasks.FirstOrDefault(t => t.Name == _taskName);
        public Matrix4 GetGlobalBaseFrameMatrix() => BaseFrame.GlobalMatrix;
        public ConveyorConnection GetConveyorConnection() =>
            (ContainingProject as Station)?.Conveyors.SelectMany(c => c.Layout.ConveyorConnections)
                .FirstOrDefault(cc => cc.Irc5Controller == Parent && string.Equals(cc.MechanicalUnitName, Name, StringComparison.OrdinalIgnoreCase));
    }

    public class RsTask : ProjectObject
    {
        private RsWorkObject _activeWobj;
        private RsToolData _activeTool;
        private string _entryPoint = "main";
        private Matrix4 _taskFrame = Matrix4.Identity;

        public RsTask()
        {
            DataDeclarations = new ProjectObjectCollection<RsDataDeclaration>(this);
            PathProcedures = new ProjectObjectCollection<RsPathProcedure>(this);
            Targets = new ProjectObjectCollection<RsTarget>(this);
        }

        public ProjectObjectCollection<RsDataDeclaration> DataDeclarations { get; }
        public ProjectObjectCollection<RsPathProcedure> PathProcedures { get; }
        public ProjectObjectCollection<RsTarget> Targets { get; }
        public RsWorkObject ActiveWorkObject { get => _activeWobj; set => Set(ref _activeWobj, value); }
        public RsToolData ActiveTool { get => _activeTool; set => Set(ref _activeTool, value); }
        // World frame the base frames of the task's units are given in.
        public Matrix4 TaskFrame { get => _taskFrame; set => Set(ref _taskFrame, value); }

        // One value with the active simulation configuration's task entry point; kept here only while no configuration is active.
        public string EntryPoint
        {
            get { var tc = TaskConfiguration(); return tc != null ? tc.EntryPoint : _entryPoint; }
            set { var tc = TaskConfiguration(); if (tc != null) tc.EntryPoint = value; else Set(ref _entryPoint, value); }
        }

        private TaskSimulationConfiguration TaskConfiguration()
        {
            var ctrl = Parent as RsIrc5Controller;
            var cfg = Simulator.ActiveConfiguration;
            if (ctrl == null || cfg == null) return null;
            return cfg.ControllerConfigurations[ctrl]?.TaskConfigurations[this];
        }

        public RsDataDeclaration FindDataDeclarationFromModuleScope(string name, string moduleName) =>
            DataDeclarations.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)
                && (string.IsNullOrEmpty(moduleName) || string.Equals(d.ModuleName, moduleName, StringComparison.OrdinalIgnoreCase)));

        // A RAPID identifier (letter first, then letters, digits or '_', at most 32) not yet used in the task.
        public bool IsValidRapidNameInTaskScope(string name) =>
            name != null && Regex.IsMatch(name, "^[A-Za-z][A-Za-z0-9_]{0,31}$")
            && !DataDeclarations.Cast<ProjectObject>().Concat(PathProcedures).Concat(Targets)
                .Any(o => string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase));

        // The robot this task moves (first serial robot among the units of the task).
        internal Mechanism Robot => (Parent as RsIrc5Controller)?.MechanicalUnits
            .Where(mu => mu.GetTask() == this && mu.Mechanism != null)
            .Select(mu => mu.Mechanism).OrderBy(m => m.MechanismType == MechanismType.SerialRobot ? 0 : 1).FirstOrDefault();
    }

    public class RsTarget : ProjectObject
    {
        private RsWorkObject _wobj;
        public RsTarget() { Frame = new RsFrame(() => _wobj?.Gfx.GlobalMatrix ?? Matrix4.Identity); }
        // The work object the target is given in; Frame is relative to it (to the world without one).
        public RsWorkObject WorkObject { get => _wobj; set => Set(ref _wobj, value); }
        public RsFrame Frame { get; }
    }

    public class RsFrame : ProjectObject
    {
        private Matrix4 _matrix = Matrix4.Identity;
        private readonly Func<Matrix4> _parentGlobal;
        public RsFrame(Func<Matrix4> parentGlobal) { _parentGlobal = parentGlobal; }
        // Relative to the frame this one hangs on.
        public Matrix4 Matrix { get => _matrix; set => Set(ref _matrix, value); }
        public Matrix4 GlobalMatrix => _parentGlobal == null ? _matrix : _parentGlobal() * _matrix;
    }

    public class GfxNode
    {
        private readonly Func<Matrix4> _global;
        public GfxNode(Func<Matrix4> global) { _global = global; }
        public Matrix4 GlobalMatrix => _global();
    }

    public interface IGfxObject { GfxNode Gfx { get; } }

    public class RsDataDeclaration : ProjectObject
    {
        private string _module;
        private RapidStorageType _storage;
        public string ModuleName { get => _module; set => Set(ref _module, value); }
        public RapidStorageType StorageType { get => _storage; set => Set(ref _storage, value); }
        // The robot of the task declaring this data.
        internal Mechanism TaskRobot => (Parent as RsTask)?.Robot;
    }

    public class RsToolData : RsDataDeclaration
    {
        private bool _robotHold = true;
        public RsToolData() { Frame = new RsFrame(() => _robotHold ? (TaskRobot?.Flange ?? Matrix4.Identity) : Matrix4.Identity); }
        public bool RobotHold { get => _robotHold; set => Set(ref _robotHold, value); }
        // The tool centre point, relative to the flange when held by the robot, else to the world.
        public RsFrame Frame { get; }
    }

    public class RsWorkObject : RsDataDeclaration, IGfxObject
    {
        private bool _robotHold, _userFrameProgrammed;
        private string _userFrameUnit = string.Empty;
        private ProjectObject _follow;

        public RsWorkObject()
        {
            UserFrame = new RsFrame(null);
            Gfx = new GfxNode(() => FollowFrame() * UserFrame.Matrix);
        }

        public bool RobotHold { get => _robotHold; set => Set(ref _robotHold, value); }
        public bool UserFrameProgrammed { get => _userFrameProgrammed; set => Set(ref _userFrameProgrammed, value); }
        // The mechanical unit that moves the user frame ("" for a fixed one).
        public string UserFrameMechanicalUnit { get => _userFrameUnit; set => Set(ref _userFrameUnit, value ?? string.Empty); }
        public RsFrame UserFrame { get; }
        public GfxNode Gfx { get; }

        // The conveyor object the user frame follows, or null.
        public ProjectObject GetUserFrameFollowObject() => _follow;
        internal void SetUserFrameFollowObject(ProjectObject obj) => Set(ref _follow, obj);

        private Matrix4 FollowFrame()
        {
            if (_follow is ConveyorObject co) return co.GlobalMatrix;
            if (_robotHold) return TaskRobot?.Flange ?? Matrix4.Identity;
            return Matrix4.Identity;
        }
    }

    public class RsPathProcedure : ProjectObject
    {
        public RsPathProcedure() { Instructions = new ProjectObjectCollection<RsInstruction>(this); }
        public RsPathProcedure(string name) : this() { Name = name; }
        public ProjectObjectCollection<RsInstruction> Instructions { get; }
        // The controller's view of the procedure: its module, parameter count and local flag.
        public string ModuleName { get; set; } = "Module1";
        public int ParameterCount { get; set; }
        public bool IsLocal { get; set; }

        // Runs the procedure on the virtual controller. The stand-in has no program interpreter, so
        // the run completes at once.
        public System.Threading.Tasks.Task MoveAlongAsync() => System.Threading.Tasks.Task.FromResult(0);
    }

    public class RsInstruction : ProjectObject { }

    // A move of the tool's TCP to a target, in a work object (the target's when none is given).
    public class RsMoveInstruction : RsInstruction
    {
        private RsTarget _target;
        private RsToolData _tool;
        private RsWorkObject _wobj;
        public RsTarget Target { get => _target; set => Set(ref _target, value); }
        public RsToolData Tool { get => _tool; set => Set(ref _tool, value); }
        public RsWorkObject WorkObject { get => _wobj; set => Set(ref _wobj, value); }
    }

    public class RsActionInstruction : RsInstruction
    {
        public RsActionInstruction(RsTask task, string instructionName, string templateName)
        {
            Task = task;
            Name = instructionName;
            TemplateName = templateName;
            InstructionArguments = new RsInstructionArgumentCollection(this);
        }
        public RsTask Task { get; }
        public string TemplateName { get; }
        public RsInstructionArgumentCollection InstructionArguments { get; }
    }

    public class RsInstructionArgument : ProjectObject
    {
        private string _value;
        public string Value { get => _value; set => Set(ref _value, value); }
    }

    public class RsInstructionArgumentCollection : ProjectObjectCollection<RsInstructionArgument>
    {
        public RsInstructionArgumentCollection(ProjectObject owner) : base(owner) { }
        // The template's argument of that name (created on first use).
        public new RsInstructionArgument this[string name]
        {
            get
            {
                var a = this.FirstOrDefault(x => x.Name == name);
                if (a == null) { a = new RsInstructionArgument { Name = name }; Add(a); }
                return a;
            }
        }
    }
}
