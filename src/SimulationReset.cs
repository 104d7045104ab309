using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABBInternal.Controller;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RobotStudio.UI.Simulation
{
  public class SimulationReset
  {
    #region Embedded Types

    /// <summary>
    /// Holds the joint values of each mechanism, keyed once per mechanism even when several
    /// mechanical units share it.
    /// </summary>
    private class SimulationResetDataCache
    {
      private Dictionary<Mechanism, double[]> m_cacheData = new Dictionary<Mechanism, double[]>();

      public SimulationResetDataCache()
      {

      }

      internal void EmptyCache()
      {
        m_cacheData.Clear();
      }

      internal void InitializeCache(Station station)
      {
        EmptyCache();

        if (station == null)
          return;
        
        List<Mechanism> mechs = new List<Mechanism>();
        foreach (RsIrc5Controller controller in station.Irc5Controllers)
        {
          foreach (RsMechanicalUnit mu in controller.MechanicalUnits)
          {
            // Skips units without a mechanism and duplicates, since Dictionary.Add would throw on
            // a repeated key.
            if ((mu.Mechanism != null) && (!mechs.Contains(mu.Mechanism)))
            {
              double[] currentJointValues = mu.Mechanism.GetJointValues();
              m_cacheData.Add(mu.Mechanism, currentJointValues);
              mechs.Add(mu.Mechanism);
            }
          }
        }
      }

      internal void ResetData()
      {
        foreach (var pair in m_cacheData)
        {
          // Writes back the joint values captured when the cache was last initialized; an empty
          // cache does nothing.
          pair.Key.SetJointValues(pair.Value, true);
        }
      }
    }
    #endregion Embedded Types

    #region Private Members
    // is reset possible
    private static Boolean m_bEnabled = false;

    private static SimulationResetDataCache m_cacheObject = new SimulationResetDataCache();

    #endregion

    #region Static Methods

    public static void Register()
    {
      // get command
      CommandBarButton cmdSimulationReset = CommandBarButton.FromID("SimulationReset");

      // add updating hook
      cmdSimulationReset.UpdateCommandUI += new UpdateCommandUIEventHandler(cmd_UpdateCommandUI);

      // add execution hook
      cmdSimulationReset.ExecuteCommand += new ExecuteCommandEventHandler(cmd_ExecuteCommand);
      Simulator.StateChanged += OnStateChanged;
    }

    #endregion Static Methods

    #region Static Event Hooks

    /// <summary>
    /// Callback for updating commands
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event parameters</param>
    private static void cmd_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
    {
      // only allow to reset change if Stop after a Play-back

      // Only allow if we have an open station
      if (!(Project.ActiveProject is Station))
      {
        m_bEnabled = false;
      }

      // Also require an active simulation configuration
      else if (Simulator.ActiveConfiguration == null)
      {
        m_bEnabled = false;
      }
      // Check we have any virtual controllers to simulate
      else if (Simulator.ActiveConfiguration.SimulatedObjects.Count == 0)
      {
        m_bEnabled = false;
      }

      if (m_bEnabled)
      {
        IEnumerable<string> allowedCommands =
          new CommandBarButton[] {CommandBarButton.FromID("SimulationPlay"),
                                  CommandBarButton.FromID("SimulationRecord"),
                                  CommandBarButton.FromID("SimulationRecordCollada")}
          .Where(b => b != null)
          .Select(b => b.Caption.Replace("&", "").Replace("...", ""));


        string[] undoNames = Project.UndoContext.GetUndoNames();
        if (undoNames.Length > 0)
        {
          //First note that the FlexP move is displayed first in undoable list if all conditions of visibility are fulfilled. 
          //This flexp change should not be reset.
          m_bEnabled = (undoNames[0] == SimulationResource.FLEXP_MOVE) || allowedCommands.Contains(undoNames[0]);
        }
      }

      e.Enabled = m_bEnabled;
    }

    /// <summary>
    /// Callback for executing commands
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event parameters</param>
    private static void cmd_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
    {
      // Reset is single-use: it disables itself and empties the cache so a second reset cannot
      // restore stale values.
      m_bEnabled = false;

      m_cacheObject.ResetData();      
      m_cacheObject.EmptyCache();
     
      CommandBarButton cmdSimulationPlay = CommandBarButton.FromID("SimulationPlay");
      if (cmdSimulationPlay == null)
        return;

      string playString = cmdSimulationPlay.Caption.Replace("&", "").Replace("...", "");
      bool bFound = false;
      string[] undoNames = Project.UndoContext.GetUndoNames();
      // Undoes steps from newest to oldest up to and including the one named after Play's caption;
      // if none matches, every undo step is undone.
      for (int i = 0; (i < undoNames.Length) && (!bFound); i++)
      {
        bFound = (undoNames[i] == playString);
        Project.UndoContext.Undo();
      }
    }
    
    /// <summary>
    /// Updates button enabled state when a simulation state changes
    /// </summary>
    public static void OnStateChanged(object sender, EventArgs e)
    {
      switch (Simulator.State)
      {
        case SimulationState.NoSimulationConfiguration:
          // Leaving Stopped for NoSimulationConfiguration also refills the cache, capturing joint
          // values as the new baseline.
          if (m_State == SimulationState.Stopped)
          {
            // a simulation was run and a new simulation configuration was added
            // therefore we must reset button states and changed to disable command
            m_bEnabled = false;
            m_cacheObject.InitializeCache(Station.ActiveStation);
          }
          break;

        case SimulationState.Stopped:
          // Reset becomes possible only after a run ends, not when stopping from paused or another
          // state.
          if ((m_State == SimulationState.Running) || (m_State == SimulationState.Resumed))
          {
            m_bEnabled = true;
          }
          break;

        case SimulationState.Running:
          // A run started from Stopped captures the joint values that Reset writes back.
          if (m_State == SimulationState.Stopped)
            m_cacheObject.InitializeCache(Station.ActiveStation);
          break;
      }
      // The previous state is stored before the gallery update so the next change can compare
      // against it.
      m_State = Simulator.State;

      switch (m_State)
      {
        case SimulationState.Resumed:
        case SimulationState.Running:
          //block any changes to simulation configuration
          // The configuration gallery is locked while a simulation runs so the active
          // configuration cannot change mid-run.
          CommandBarPopup.FromID("SimulationStateGallery").Enabled = CommandBarPopupEnableMode.Never;
          break;

        default:
          //allow changes to simulation configuration
          CommandBarPopup.FromID("SimulationStateGallery").Enabled = CommandBarPopupEnableMode.Always;
          break;
      }
    }

    static SimulationState m_State;
		#endregion
  }
}
