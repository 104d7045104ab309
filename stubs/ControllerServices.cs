// Stand-in for the host application: the virtual controllers' configuration data (conveyors, EIO entries, signals, paint parameters), one per controller.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;

namespace RobotStudio.Services.Controller
{
    // A controller's configuration as the virtual controller holds it (distances in mm, as text).
    public class VcConfigurationData
    {
        public class CfgConveyor
        {
            public string Unit { get; set; }      // the EIO unit of the conveyor
            public string MaxDist { get; set; }   // mm
            public string MinDist { get; set; }   // mm
        }

        public class EioCommand
        {
            public string Unit { get; set; }
            public string Type { get; set; }
            public string Value { get; set; }
        }

        public class EioSignal
        {
            public string Name { get; set; }
            public RobIOSignalType Type { get; set; }
        }

        // Keyed by mechanical unit name.
        public Dictionary<string, CfgConveyor> Conveyors { get; } = new Dictionary<string, CfgConveyor>(StringComparer.OrdinalIgnoreCase);
        public List<EioCommand> EioCommands { get; } = new List<EioCommand>();
        public List<EioSignal> Signals { get; } = new List<EioSignal>();
        public bool IsPaintSystem { get; set; }
        // The paint parameter (PIB) file, null when the controller has none.
        public ConveyorPibFileParameters PaintParameters { get; set; }
        public Dictionary<string, RobBaseFrameType> MechUnitBaseFrameTypes { get; } = new Dictionary<string, RobBaseFrameType>(StringComparer.OrdinalIgnoreCase);

        public RobBaseFrameType GetMechUnitBaseFrameType(string mechUnit) =>
            mechUnit != null && MechUnitBaseFrameTypes.TryGetValue(mechUnit, out var t) ? t : RobBaseFrameType.ROB_BASEFRAME_FIXED;
    }

    public class ConveyorPibFileParameters
    {
        public double StWndWidth { get; set; }   // start window width, mm

        public static ConveyorPibFileParameters LoadFromController(RsIrc5Controller controller) =>
            VcManager.GetConfigData(controller)?.PaintParameters;
    }

    public static class VcManager
    {
        static readonly ConditionalWeakTable<ProjectObject, VcConfigurationData> data = new ConditionalWeakTable<ProjectObject, VcConfigurationData>();

        // The configuration of the controller (or of the controller owning the mechanical unit); null for anything else.
        public static VcConfigurationData GetConfigData(ProjectObject obj)
        {
            var controller = obj as RsIrc5Controller ?? (obj as RsMechanicalUnit)?.Parent as RsIrc5Controller;
            return controller == null ? null : data.GetValue(controller, c => new VcConfigurationData());
        }

        // Equal within a translation tolerance (m) and a rotation tolerance (rad, on the Euler ZYX angles).
        public static bool AreEqual(Matrix4 a, Matrix4 b, bool orientationOnly, double translationTolerance, double rotationTolerance) =>
            (orientationOnly || a.Translation.AlmostEquals(b.Translation, translationTolerance))
            && a.EulerZYX.AlmostEquals(b.EulerZYX, rotationTolerance);
    }
}
