/*
 * Wires the ResetConveyor button so that it resets the layout of one conveyor in the active
 * station. The enable check and the click handler both choose that conveyor through GetConveyor,
 * so the button is enabled only while no simulation runs and a target exists.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Selection;
using ABB.Robotics.RobotStudio.Stations;
using System;
using System.Linq;

namespace RobotStudio.UI.Simulation
{
    public class ClearConveyor
    {
        public static void Register()
        {
            CommandBarButton cmd = CommandBarButton.FromID("ResetConveyor");
            cmd.UpdateCommandUI += cmd_UpdateCommandUI;
            cmd.ExecuteCommand += cmd_ExecuteCommand;
        }

        private static void cmd_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = Simulator.State != SimulationState.Running && GetConveyor() != null;
        }
        /// <summary>
        /// Exceptions from the awaited reset are caught and logged here, because an async void
        /// handler gives no task a caller could observe.
        /// </summary>
        private async static void cmd_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            try
            {
                var cnv = GetConveyor();
                await cnv.Layout.Reset();
            }
            catch (Exception exc)
            {
                ApplicationLogger.LogException(exc);
            }
        }

        /// <summary>
        /// A single selected conveyor takes priority; otherwise the station's only conveyor is
        /// used. With zero or several conveyors and none selected, the result is null, which
        /// disables the button.
        /// </summary>
        static Conveyor GetConveyor()
        {
            var station = Station.ActiveStation;
            if (station == null)
                return null;
            if (SelectedObjects.SingleSelectedObject != null)
            {
                var cnv = SelectedObjects.SingleSelectedObject as Conveyor;
                if (cnv != null)
                    return cnv;
            }
            var cnvs = station.GraphicComponents.OfType<Conveyor>().ToArray();
            if (cnvs.Length != 1)
                return null;
            return cnvs[0];
        }

    }
}
