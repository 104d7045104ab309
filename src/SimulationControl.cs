/*
 * Connects the simulation ribbon commands to handlers that decide when each command is enabled,
 * run the matching Simulator call, and act once a run stops. These commands are Play, Stop, Step
 * and Options, plus recording and Stopwatch at the Education feature level. Register must run
 * first: it attaches update, execute and track handlers to each command, and subscribes to
 * Simulator.StateChanged and UIEnvironment.ExecutedCommand. The update and track handlers both
 * call GetCommandState, so a command's enabled state and its disabled-reason text come from one
 * rule set. ExecuteCommand stores the recording mode and, for viewer recording, the camera views;
 * Simulator_StateChanged reads both after a stop and then clears the views.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABBInternal.Controller;
using ABBInternal.GUISupport;
using RobotStudio.API.Internal;
using RobotStudio.Services.GraphicConverters.Collada;
using RobotStudio.UI.Simulation.Stopwatch;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RobotStudio.UI.Simulation
{
  /// <summary>
  /// Class providing Simulation Control functionality
  /// </summary>
  public static class SimulationControl
  {
    /// <summary>
    /// The recording mode.
    /// </summary>
    private static RecordingMode _recordingMode = RecordingMode.None;

    /// <summary>
    /// View settings of the graphic controls, stored when a recording is started
    /// </summary>
    private static Dictionary<GraphicControl, Tuple<Vector3, Vector3>> _viewSettings = new Dictionary<GraphicControl, Tuple<Vector3, Vector3>>();



    /// <summary>
    /// Registers command callbacks
    /// </summary>
    public static void Register()
    {
      // Register commands for Simulation
      RegisterCommand("SimulationPlay", true, true);
      // Stop is not tracked and passes false for disableCmds, so its task is not handed to
      // UIEnvironment.DisableCommands.
      RegisterCommand("SimulationStop", false, false);
      RegisterCommand("SimulationStep", true, true);
      RegisterCommand("SimulationOptions");

      // The recording and Stopwatch commands get handlers only at the Education feature level; at
      // other levels this class leaves them without handlers.
      if (ABBInternal.GUISupport.AppConfiguration.FeatureLevel == FeatureLevel.Education)
      {
        RegisterCommand("SimulationRecord", true, true);
        RegisterCommand("SimulationRecordCollada", true, true);
        RegisterCommand("SimulationStopwatch");
      }

      // Register event for handling playback/pause states
      Simulator.StateChanged += Simulator_StateChanged;

      UIEnvironment.ExecutedCommand += UIEnvironment_ExecutedCommand;
    }

    private static void UIEnvironment_ExecutedCommand(object sender, ExecutedCommandEventArgs e)
    {
      // Any executed command whose id starts with "Simulation" triggers a UI refresh, so enabled
      // states and captions follow the new simulator state; the null check keeps StartsWith from
      // being called on a missing id.
      if (e.Control.Id != null && e.Control.Id.StartsWith("Simulation"))
      {
        UIEnvironment.UpdateUI();
      }
    }

    /// <summary>
    /// Registers and initializes commands
    /// </summary>
    /// <param name="id">Command id</param>
    /// <param name="track">Flag indicating whether the command should be tracked or not</param>
    private static void RegisterCommand(string id, bool track = false, bool disableCmds = true)
    {
      CommandBarButton cmd = CommandBarButton.FromID(id);
      // When FromID yields null for an id, that command gets no handlers and registration
      // continues silently.
      if (cmd != null)
      {
        cmd.UpdateCommandUI += cmd_UpdateCommandUI;
        // The execute handler returns the ExecuteCommand task as CompletionTask. When disableCmds
        // is set, it also passes that same task to UIEnvironment.DisableCommands.
        cmd.ExecuteCommand += (s, e) => { e.CompletionTask = ExecuteCommand(e.Id); if (disableCmds) UIEnvironment.DisableCommands(e.CompletionTask); };
        if (track)
        {
          cmd.TrackCommandBarControl += cmd_TrackCommandBarControl;
        }
      }
    }

    private static void cmd_TrackCommandBarControl(object sender, TrackCommandBarControlEventArgs e)
    {
      string reason;
      // Tracking calls GetCommandState only for its reason text and ignores the returned flag. An
      // empty reason leaves DisabledReason untouched.
      GetCommandState(e.Id, out reason);
      if (!string.IsNullOrEmpty(reason))
      {
        e.DisabledReason = reason;
      }
    }



    /// <summary>
    /// Callback for updating commands
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event parameters</param>
    private static void cmd_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
    {
      Station station = Station.ActiveStation;
      // Without an active station, no command's Enabled value is set by this handler.
      if (station == null)
      {
        return;
      }

      switch (e.Id)
      {
        case "SimulationPlay":
        case "SimulationRecord":
        case "SimulationRecordCollada":
        case "SimulationStep":
          {
            string reason;
            e.Enabled = GetCommandState(e.Id, out reason);
          }
          break;

        case "SimulationStop":
          // Stop is enabled only while the simulator is Running or Resumed.
          e.Enabled = Simulator.State == SimulationState.Running || Simulator.State == SimulationState.Resumed;
          break;
        case "SimulationOptions":
          e.Enabled = true;
          break;

        case "SimulationStopwatch":
          e.Enabled = true;
          break;
      }
    }

    /// <summary>
    /// Returns whether a command should be enabled or not
    /// </summary>
    /// <param name="commandId">Command id</param>
    /// <returns>True if command should be enabled, false if not</returns>
    private static bool GetCommandState(string commandId, out string disabledReason)
    {
      // The reason starts empty, so the early false returns for a missing station or configuration
      // give no reason text.
      disabledReason = string.Empty;

      // Only allow these commands if we have an open station
      if (!(Project.ActiveProject is Station))
      {
        return false;
      }

      // Also require an active simulation configuration
      if (Simulator.ActiveConfiguration == null)
      {
        return false;
      }

      if (commandId == "SimulationStep")
      {
        // Step is enabled only in Running or Resumed. In Running it is always enabled, and
        // ExecuteCommand treats it as a pause.
        if (Simulator.State != SimulationState.Running && Simulator.State != SimulationState.Resumed)
        {
          return false;
        }

        // Single stepping a paused run needs a fixed time slice, so free-run mode disables Step
        // then and reports the reason; a running simulation can always be paused.
        if (Simulator.State == SimulationState.Resumed && Simulator.ActiveConfiguration.VirtualTimeMode != VirtualTimeMode.TimeSlice)
        {
          disabledReason = SimulationResource.FreeRunError;
          return false;
        }

        return true;
      }

      // Check we have any virtual objects to simulate
      bool hasObjectsToSimulate = ApiServices.Physics != null && ApiServices.Physics.CanSimulate();
      // Starting needs either physics that can simulate or at least one configured simulated
      // object. For example, with Physics null and zero simulated objects, the command is disabled
      // with DISABLED_NO_CONTROLLER.
      if (!hasObjectsToSimulate && Simulator.ActiveConfiguration.SimulatedObjects.Count == 0)
      {
        disabledReason = SimulationResource.DISABLED_NO_CONTROLLER;
        return false;
      }

      // enableStart begins as the physics result. The object loop below can only raise it to true,
      // but the controller checks can still return false early.
      bool enableStart = hasObjectsToSimulate;
      switch (Simulator.State)
      {
        case SimulationState.Resumed:
          // In Resumed, Play stays enabled while both recording commands are disabled;
          // ExecuteCommand resumes rather than starts a run in this state.
          return commandId != "SimulationRecord" && commandId != "SimulationRecordCollada";

        case SimulationState.Paused:
        case SimulationState.Running:
          // While Paused or Running, Play and both recording commands are disabled.
          return false;

        default:
          {
            // Smart components and conveyors enable start directly. Controllers are checked one by
            // one, and the first controller that fails a check disables the command with its own
            // reason.
            foreach (var obj in Simulator.ActiveConfiguration.SimulatedObjects)
            {
              if (obj is SmartComponent)
              {
                enableStart = true;
              }
              else if (obj is Conveyor)
              {
                enableStart = true;
              }
              else if (obj is RsIrc5Controller controller)
              {
                // The indexer lookup expects every simulated controller to have an entry in
                // ControllerConfigurations.
                ControllerSimulationConfiguration controllerSimConfig = Simulator.ActiveConfiguration.ControllerConfigurations[controller];

                // controller does not have to have program loaded to be selected for a simulation
                if (!controllerSimConfig.AutoStartProgram)
                {
                  // A controller that does not auto-start its program enables start and skips the
                  // execution, mode and system-failure checks.
                  enableStart = true;
                  continue;
                }

                Services.RobApi.RobControllerExecutionState execStateSr = ABBInternal.Controller.VcUtils.GetExecutionState(controller);
                // An auto-starting controller blocks the command if it is already executing, is
                // not in auto mode, or is in system failure. Each message is formatted with the
                // controller's display name.
                if (execStateSr == Services.RobApi.RobControllerExecutionState.Running)
                {
                  disabledReason = string.Format(SimulationResource.DISABLED_EXECUTING, controller.DisplayName);
                  return false;
                }

                if (controller.SystemState != SystemState.AutoMode)
                {
                  disabledReason = string.Format(SimulationResource.DISABLED_NOT_STARTED, controller.DisplayName);
                  return false;
                }
                else if (ABBInternal.Controller.VcUtils.IsControllerInSysFail(controller))
                {
                  disabledReason = string.Format(SimulationResource.DISABLED_SYSFAIL, controller.DisplayName);
                  return false;
                }

                if (!enableStart)
                {
                  // If nothing has enabled start yet, an auto-starting controller enables it when
                  // at least one motion or non-motion task is marked active in its task
                  // configuration.
                  if (controller.Tasks.Any(t => controllerSimConfig.TaskConfigurations[t].Active) ||
                      controller.NonMotionTasks.Any(t => controllerSimConfig.TaskConfigurations[t].Active))
                  {
                    enableStart = true;
                  }
                }
              }
            }

            // The no-entry-point reason is set only when the station has IRC5 controllers; the
            // method then returns false through enableStart.
            if (!enableStart && Station.ActiveStation.Irc5Controllers.Any())
            {
              disabledReason = SimulationResource.DISABLED_NO_ENTRYPOINT;
            }

            if (enableStart)
            {
              if (commandId == "SimulationRecord" || commandId == "SimulationRecordCollada")
              {
                // Recording, viewer or COLLADA, is refused in free-run time mode and reports
                // FreeRunError.
                if (Simulator.ActiveConfiguration.VirtualTimeMode == VirtualTimeMode.FreeRun)
                {
                  disabledReason = SimulationResource.FreeRunError;
                  return false;
                }
              }
            }
          }
          break;
      }

      return enableStart;
    }

    /// <summary>
    /// Callback for executing commands
    /// </summary>
    /// <param name="id">Command id</param>
    private static async Task ExecuteCommand(string id)
    {
      switch (id)
      {
        case "SimulationPlay":
        case "SimulationRecord":
        case "SimulationRecordCollada":
          // In Resumed, Play and both recording commands resume the run without changing the
          // recording flag or mode.
          if (Simulator.State == SimulationState.Resumed)
          {
            await Simulator.ResumeAsync();
          }
          else
          {
            // The progress bar is shown while the run starts and is removed in finally, even if
            // StartAsync throws.
            ProgressPane.SetupProgressBar("");
            try
            {
              switch (id)
              {
                case "SimulationRecord":
                  // Store viewer view settings prior to starting recording
                  _viewSettings.Clear();
                  // The LookFrom and LookAt of every graphic control are saved so they can be
                  // written back once the recording stops.
                  foreach (GraphicControl c in GraphicControl.GetAllGraphicControls())
                  {
                    _viewSettings.Add(c, new Tuple<Vector3, Vector3>(c.LookFrom, c.LookAt));
                  }

                  Simulator.RecordingEnabled = true;
                  _recordingMode = RecordingMode.Viewer;
                  break;

                case "SimulationRecordCollada":
                  Simulator.RecordingEnabled = true;
                  _recordingMode = RecordingMode.Collada;
                  break;
                default:
                  // Plain Play clears the recording flag and mode, so an earlier recording choice
                  // does not carry into this run.
                  Simulator.RecordingEnabled = false;
                  _recordingMode = RecordingMode.None;
                  break;
              }

              await Simulator.StartAsync();
            }
            finally
            {
              ProgressPane.RemoveProgressBar();
            }
          }
          break;

        case "SimulationStop":
          await Simulator.StopAsync();
          break;

        case "SimulationStep":
          if (Simulator.State == SimulationState.Running)
          {
            await Simulator.PauseAsync();
          }
          else
          {
            SimulationState simStateBeforeStep = Simulator.State;

            // The state handler is detached while StepAsync runs, so state changes raised by the
            // step do not reach it. Afterwards it is called once with null arguments if the state
            // changed; the handler does not read its arguments. The finally block reattaches it
            // even when the step throws.
            Simulator.StateChanged -= Simulator_StateChanged;
            try
            {
              await Simulator.StepAsync();

              if (simStateBeforeStep != Simulator.State)
              {
                Simulator_StateChanged(null, null);
              }
            }
            finally
            {
              Simulator.StateChanged += Simulator_StateChanged;
            }
          }
          break;

        case "SimulationOptions":
          UIEnvironment.ApplicationMenu.LaunchOptionsPage("SimulationAccuracy");
          break;

        case "SimulationStopwatch":
          ShowStopwatchWindow();
          break;                               
      }
    }

    // Mono cannot compile a method that names the WPF-backed StopwatchWindow, so it is shown here.
    static void ShowStopwatchWindow() => StopwatchWindow.Show();

    /// <summary>
    /// Callback for state update events
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event parameters</param>
    private static async void Simulator_StateChanged(object sender, EventArgs e)
    {
      // In Resumed, Play shows the resume caption and Step shows the step caption. In any other
      // state, Play shows the play caption and Step shows the pause caption.
      if (Simulator.State == SimulationState.Resumed)
      {
        CommandBarButton.FromID("SimulationPlay").Caption = SimulationResource.SimulationResume;
        CommandBarGalleryPopup.FromID("GallerySimulationPlay").Caption = SimulationResource.SimulationResume;
        CommandBarButton.FromID("SimulationStep").Caption = SimulationResource.SimulationStep;
      }
      else
      {
        CommandBarButton.FromID("SimulationPlay").Caption = SimulationResource.SimulationPlay;
        CommandBarGalleryPopup.FromID("GallerySimulationPlay").Caption = SimulationResource.SimulationPlay;
        CommandBarButton.FromID("SimulationStep").Caption = SimulationResource.SimulationPause;
      }

      if (Simulator.State == SimulationState.Stopped)
      {
        try
        {
          // This joins the stop into the current undo step, and the EndUndoStep in the outer
          // finally closes it even if export or restore throws.
          Project.UndoContext.AppendToUndoStep(null);
          bool origRecording = Simulator.RecordingEnabled;
          // The flag is read, then cleared before any export, so the next run does not record
          // unless a recording command starts it.
          Simulator.RecordingEnabled = false;

          if (origRecording)
          {
            if (_recordingMode == RecordingMode.Collada)
            {
              ShellSaveFileDialog dialog = new ShellSaveFileDialog();
              dialog.DefaultExt = ".dae";
              dialog.SetFilter("COLLADA File (*.dae)|*.dae");

              var result = dialog.ShowDialog(UIEnvironment.MainWindow);

              // If the save dialog is cancelled, no file is written, but the recording flag has
              // already been cleared.
              if (result == DialogResult.OK)
              {
                // The export runs in its own undo step. On an exception it is logged and the step
                // is rolled back, and the cursor is reset in either case.
                Project.UndoContext.BeginUndoStep("Save COLLADA");
                try
                {
                  Cursor.Current = Cursors.WaitCursor;
                  var colladaExport = new ColladaExport();

                  colladaExport.Export(dialog.FileName, Station.ActiveStation, SimRecorder.GetRecording(), true);
                }
                catch (Exception ex)
                {
                  ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex);
                  Project.UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
                }
                finally
                {
                  Cursor.Current = Cursors.Default;
                  Project.UndoContext.EndUndoStep();
                }
              }
            }
            else
            {
              // Viewer recording writes the camera views stored at start back to their controls,
              // then runs the FileSaveAsViewer command if that command exists.
              foreach (var kvp in _viewSettings)
              {
                kvp.Key.LookFrom = kvp.Value.Item1;
                kvp.Key.LookAt = kvp.Value.Item2;
              }

              var saveToViewer = CommandBarButton.FromID("FileSaveAsViewer");
              if (saveToViewer != null)
              {
                await saveToViewer.ExecuteAsync(ExecuteCommandReason.Program);
              }
            }
          }

          // Revert back any state changes done during the simulation
          Services.Modeling.BuiltIn.TransientChange.AfterSimulationStopped();
        }
        catch (Exception ex)
        {
          // Any exception from the stop handling is logged here instead of leaving this async void
          // handler.
          ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex);
        }
        finally
        {
          // View settings no longer needed
          _viewSettings.Clear();

          // Wrap up recording undo step
          Project.UndoContext.EndUndoStep();
        }

      }
    }
  }
}
