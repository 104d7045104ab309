// Stand-in for the host application: transient simulation changes, the COLLADA export, the RAPID text editor window and the virtual pendant.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.Services.Modeling.BuiltIn
{
    // Changes made only for the duration of a simulation, reverted when it stops.
    public static class TransientChange
    {
        static readonly List<Action> reverts = new List<Action>();

        // Whoever makes a transient change during a run registers how to undo it.
        public static void Add(Action revert) => reverts.Add(revert);

        public static void AfterSimulationStopped()
        {
            var list = reverts.ToList();
            reverts.Clear();
            for (int i = list.Count - 1; i >= 0; i--) list[i]();
        }
    }
}

namespace RobotStudio.Services.GraphicConverters.Collada
{
    // Writes a minimal COLLADA 1.4.1 scene: one node per graphic component of the station (nested as in the station),
    // and with the animation the recorded frames: their time (s) and the joint values of each recorded mechanism's node.
    public class ColladaExport
    {
        static readonly XNamespace ns = "http://www.collada.org/2005/11/COLLADASchema";

        public void Export(string fileName, Station station, object recording, bool includeAnimation)
        {
            var ids = new Dictionary<GraphicComponent, string>();
            XElement Node(GraphicComponent gc) =>
                new XElement(ns + "node", new XAttribute("id", ids[gc] = "node" + (ids.Count + 1)), new XAttribute("name", gc.DisplayName ?? ""),
                    (gc as IHasGraphicComponents)?.GraphicComponents.Select(Node));
            string Num(double v) => v.ToString("R", System.Globalization.CultureInfo.InvariantCulture);

            string now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            var scene = new XElement(ns + "visual_scene", new XAttribute("id", "Scene"), new XAttribute("name", station?.DisplayName ?? "Scene"),
                station?.GraphicComponents.Select(Node).ToList());
            if (includeAnimation && recording is SimRecorder.Recording rec)
                scene.Add(new XElement(ns + "extra", new XElement(ns + "technique", new XAttribute("profile", "recording"),
                    rec.FrameTimes.Select((t, i) => new XElement(ns + "frame", new XAttribute("time", Num(t / 1000)),
                        i < rec.FrameJoints.Count ? rec.FrameJoints[i].Where(kv => ids.ContainsKey(kv.Key)).Select(kv =>
                            new XElement(ns + "joints", new XAttribute("target", "#" + ids[kv.Key]), string.Join(" ", kv.Value.Select(Num)))) : null)))));

            new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XElement(ns + "COLLADA", new XAttribute("version", "1.4.1"),
                    new XElement(ns + "asset",
                        new XElement(ns + "created", now), new XElement(ns + "modified", now),
                        new XElement(ns + "unit", new XAttribute("name", "meter"), new XAttribute("meter", "1")),
                        new XElement(ns + "up_axis", "Z_UP")),
                    new XElement(ns + "library_visual_scenes", scene),
                    new XElement(ns + "scene", new XElement(ns + "instance_visual_scene", new XAttribute("url", "#Scene")))))
                .Save(fileName);
        }
    }
}

namespace RobotStudio.UI.Rapid
{
    // A RAPID editor document; edits not yet applied to the controller block a simulation start.
    public class TextEditorWindow : Window
    {
        public TextEditorWindow(string id) : base(id) { }

        public bool HasUnappliedChanges { get; set; }

        public void OnSimulatorStarting(CancelEventArgs e)
        {
            if (HasUnappliedChanges) e.Cancel = true;
        }
    }
}

// Reached from the module's UI Simulation namespace by the relative name Controller.Commands.VirtualFlexPendant.
namespace RobotStudio.UI.Controller.Commands
{
    public static class VirtualFlexPendant
    {
        // System ids whose pendant window is open.
        public static HashSet<string> OpenPendants { get; } = new HashSet<string>();

        public static Task CloseVFP(string systemId, bool force)
        {
            OpenPendants.Remove(systemId);
            return Task.CompletedTask;
        }
    }
}
