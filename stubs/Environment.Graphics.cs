// Stand-in for the host application: the graphic (3D view) control's camera and the selection as seen from the environment.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;

namespace ABB.Robotics.RobotStudio.Environment
{
    // A view of the station: keeps where the eye is (LookFrom) and what it looks at (LookAt).
    public class GraphicControl : Control
    {
        static readonly List<GraphicControl> all = new List<GraphicControl>();
        public static GraphicControl ActiveGraphicControl { get; set; }
        public static IEnumerable<GraphicControl> GetAllGraphicControls() => all.ToList();
        // True while the view is redrawn continuously (during a run).
        public static bool RenderDynamic { get; set; }

        public GraphicControl()
        {
            all.Add(this);
            if (ActiveGraphicControl == null) ActiveGraphicControl = this;
        }

        protected override void Dispose(bool disposing)
        {
            all.Remove(this);
            if (ActiveGraphicControl == this) ActiveGraphicControl = all.FirstOrDefault();
            base.Dispose(disposing);
        }

        Vector3 lookFrom = new Vector3(3, 3, 2), lookAt;
        public Vector3 LookFrom { get => lookFrom; set { lookFrom = value; OnViewChanged(); } }
        public Vector3 LookAt { get => lookAt; set { lookAt = value; OnViewChanged(); } }
        public event EventHandler ViewChanged;

        // The stand-in moves the view at once; the transition time is not animated.
        public void SyncCamera(Camera camera, bool animate, float transitionTime)
        {
            lookFrom = camera.Position;
            LookAt = camera.Target;
        }

        void OnViewChanged()
        {
            ViewChanged?.Invoke(this, EventArgs.Empty);
            if (IsHandleCreated) Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, $"View from {LookFrom} to {LookAt}", Font, ClientRectangle, ForeColor);
        }
    }

    // The selection reached through the type name Selection (it reads the host's one selection).
    public static class Selection
    {
        public static SelectionObjects SelectedObjects { get; } = new SelectionObjects();
    }

    public class SelectionObjects : IEnumerable<object>
    {
        public object SingleSelectedObject => global::ABB.Robotics.RobotStudio.Selection.SelectedObjects.SingleSelectedObject;
        public IEnumerator<object> GetEnumerator() => global::ABB.Robotics.RobotStudio.Selection.SelectedObjects.All.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
