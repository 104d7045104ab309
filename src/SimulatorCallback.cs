/*
 * Connects the static Simulator events to the station UI. A start request goes to each open
 * TextEditorWindow in turn, and any of them may cancel it. State changes switch dynamic rendering
 * and the flash on the Simulation ribbon tab. Custom Timer triggers are checked against simulation
 * time, and custom Camera actions move the active view. A camera move tied to simulation time is
 * kept in the shared field _currentCameraMove. It starts from an action and advances on each Tick
 * until it reports that it has finished, or until a stop or a non-breakpoint pause clears it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Internal;
using RobotStudio.UI.Rapid;

namespace RobotStudio.UI.Simulation
{
    
    internal class SimulatorCallback
    {
        /// <summary>
        /// Only one timed camera move runs at a time, and a newer Camera action replaces it. It is
        /// null when no move is in progress.
        /// </summary>
        private static CameraMove _currentCameraMove;

        //registers the simulator events
        public static void Register()
        {
            // Each call adds another subscription to these static events, so calling Register
            // twice would run every handler twice.
            Simulator.EvaluateTrigger += Simulator_EvaluateTrigger;
            Simulator.ExecuteAction += Simulator_ExecuteAction;
            Simulator.StateChanged += Simulator_StateChanged;
            Simulator.Tick += Simulator_Tick;
            Simulator.Starting += Simulator_Starting;
        }
        static void Simulator_Starting(object sender, CancelEventArgs e)
        {
            // Editors are asked one after another, and the first one that sets Cancel ends the
            // loop, so later editors are not asked.
            foreach (var textEditor in UIEnvironment.Windows.OfType<TextEditorWindow>())
            {
                textEditor.OnSimulatorStarting(e);
                if (e.Cancel)
                    return;
            }
        }
        static void Simulator_StateChanged(object sender, EventArgs e)
        {
            switch (Simulator.State)
            {
                // Running renders continuously and flashes the tab. A RAPID breakpoint pause keeps
                // the flash but stops continuous rendering, and it keeps any camera move so the
                // move can continue on resume.
                case SimulationState.Running:
                    GraphicControl.RenderDynamic = true;      
                    UIEnvironment.RibbonTabs[@"Simulation"].Flash = true;
                    break;
                case SimulationState.PausedRapidBreakpoint:
                    GraphicControl.RenderDynamic = false;
                    UIEnvironment.RibbonTabs[@"Simulation"].Flash = true;
                    break;
                case SimulationState.PausedTimeBreakpoint:
                case SimulationState.PausedByUser:
                case SimulationState.Stopped:
                default:
                    // Every other state, including any state not listed, drops the pending camera
                    // move so it does not resume on the next run.
                    _currentCameraMove = null;
                    GraphicControl.RenderDynamic = false;
                    UIEnvironment.RibbonTabs[@"Simulation"].Flash = false;
                    break;
            }
        }       
        static void Simulator_EvaluateTrigger(object sender, EvaluateTriggerEventArgs e)
        {
            var trigger = e.Trigger as EventTableTriggerCustom;
            if (trigger == null)
                return; //only look at custom triggers - default triggers are handled by the simulator
            
            var triggerType = trigger.TriggerType;
            if (triggerType == "Timer")
            {
                // Attributes["Time"] must hold a boxed double, and e.Time is compared in
                // milliseconds. For example, Time 2.5 fires once e.Time reaches 2500.
                e.Execute = e.Time >= (double)trigger.Attributes["Time"] * 1000; //Time is in seconds
            }
        }

        static void Simulator_ExecuteAction(object sender, ExecuteActionEventArgs e)
        {
            var eventTableAction = e.Action as EventTableActionVstaMacro;
            if (eventTableAction != null)
            {
                // VSTA macro actions are only logged and then skipped.
                Logger.AddMessage($"Event Manager: Macro '{eventTableAction.MacroName}' not executed; VSTA is no longer supported");
                return;
            }
            
            //execute event action
            var action = e.Action as EventTableActionCustom;
            if (action == null)
                return;

            var actionType = action.ActionType;

            if (actionType == "Camera")
            {
                var camera = action.Attributes["Camera"] as Camera;
                // TransitionTime must be a boxed double in seconds, or this unboxing cast throws.
                var transitionTime = (double)action.Attributes["TransitionTime"];

                var graphicControl = GraphicControl.ActiveGraphicControl;
                if (graphicControl != null && camera != null)
                {
                    // Only these two states tie the move to simulation time. The move starts at
                    // e.Time and lasts transitionTime*1000 ms, so 1.5 s becomes 1500.
                    if (Simulator.State == SimulationState.Running || Simulator.State == SimulationState.PausedRapidBreakpoint)
                    {
                        //time based
                        var move = new CameraMove(graphicControl, camera, e.Time, transitionTime * 1000);
                        // The first Tick is applied at once. The move is kept for later ticks only
                        // when Tick returns true, meaning it has not yet finished.
                        if (move.Tick(e.Time))
                        {
                            _currentCameraMove = move;
                        }
                    }
                    else  //move camera without sync with time (during jogging or stopped)
                        graphicControl.SyncCamera(camera, true, (float)transitionTime);
                }
            }
        }
        
        // moves the camera while the simulation is running
        static void Simulator_Tick(object sender, EventArgs e)
        {
            // The Tick event's arguments must be a TickEventArgs, or this cast throws.
            var eArgs = (TickEventArgs)e;

            if (_currentCameraMove != null)
            {
                // When Tick returns false the move has ended and is released.
                if (!_currentCameraMove.Tick(eArgs.Time))
                    _currentCameraMove = null;
            }
        }
    }
}
