/*
 * Three recording modes: none, the Viewer, or Collada output.
 */
using ABB.Robotics.RobotStudio;

namespace RobotStudio.UI.Simulation
{
   internal enum RecordingMode
   {
      None,
      Viewer,
      Collada
   }
}
