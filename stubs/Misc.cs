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
    // Writes a minimal COLLADA 1.4.1 scene: one node per graphic component of the station (nested as in the station).
    public class ColladaExport
    {
        static readonly XNamespace ns = "http://www.collada.org/2005/11/COLLADASchema";

        public void Export(string fileName, Station station, object recording, bool includeAnimation)
        {
            int ids = 0;
            XElement Node(GraphicComponent gc) =>
                new XElement(ns + "node", new XAttribute("id", "node" + ++ids), new XAttribute("name", gc.DisplayName ?? ""),
                    (gc as IHasGraphicComponents)?.GraphicComponents.Select(Node));

            int frames = recording is ICollection c ? c.Count : recording is IEnumerable e ? e.Cast<object>().Count() : 0;
            string now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            var scene = new XElement(ns + "visual_scene", new XAttribute("id", "Scene"), new XAttribute("name", station?.DisplayName ?? "Scene"),
                station?.GraphicComponents.Select(Node));
            if (includeAnimation)
                scene.Add(new XElement(ns + "extra", new XElement(ns + "technique", new XAttribute("profile", "recording"),
                    new XElement(ns + "frames", frames))));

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
