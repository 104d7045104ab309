using System;
using ABB.Robotics.RobotStudio;

namespace RobotStudio.UI.Simulation
{
   /// <summary>
   /// Enumeration describing the condition type used to enable traces.
   /// </summary>
   public enum TraceConditionType
   {
      /// <summary>
      /// No condition set.
      /// </summary>
      None,
      /// <summary>
      /// Boolean high (1) condition type.
      /// </summary>
      High,
      /// <summary>
      /// Boolean low (0) condition type.
      /// </summary>
      Low,
      /// <summary>
      /// Continuous above value condition type.
      /// </summary>
      Above,
      /// <summary>
      /// Continuous below value condition type.
      /// </summary>
      Below,
      /// <summary>
      /// Continuous between values condition type.
      /// </summary>
      Between,
   }
}
