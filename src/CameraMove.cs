// Moves a graphic control's view to a camera's view over a transition in simulation time.
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.UI.Simulation
{
    /// <summary>
    /// Interpolates the view linearly from where it was at construction to the camera's view;
    /// start and duration are in simulation milliseconds.
    /// </summary>
    internal class CameraMove
    {
        private readonly GraphicControl _control;
        private readonly Vector3 _fromLookFrom, _fromLookAt, _toLookFrom, _toLookAt;
        private readonly double _startTime;
        private readonly double _duration;

        public CameraMove(GraphicControl control, Camera camera, double startTime, double duration)
        {
            _control = control;
            _fromLookFrom = control.LookFrom;
            _fromLookAt = control.LookAt;
            _toLookFrom = camera.Position;
            _toLookAt = camera.Target;
            _startTime = startTime;
            _duration = duration;
        }

        /// <summary>
        /// Moves the view to its place at the given time. At or past the end (or with no duration)
        /// the camera's view is set and false is returned.
        /// </summary>
        public bool Tick(double time)
        {
            double f = _duration > 0 ? (time - _startTime) / _duration : 1;
            if (f >= 1)
            {
                _control.LookFrom = _toLookFrom;
                _control.LookAt = _toLookAt;
                return false;
            }
            if (f < 0)
                f = 0;
            _control.LookFrom = Lerp(_fromLookFrom, _toLookFrom, f);
            _control.LookAt = Lerp(_fromLookAt, _toLookAt, f);
            return true;
        }

        private static Vector3 Lerp(Vector3 a, Vector3 b, double f)
        {
            return new Vector3(a.x + (b.x - a.x) * f, a.y + (b.y - a.y) * f, a.z + (b.z - a.z) * f);
        }
    }
}
