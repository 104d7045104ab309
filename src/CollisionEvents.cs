/*
 * Reacts to collision, options and simulator-state events through static handlers and caches the
 * collision options in static fields. Mode 1 checks for collisions all the time, and mode 0 checks
 * only while the simulation runs. On a collision start or near-miss start it can pause or stop the
 * simulation, then it writes a message to the output log, the log file, or both. The log file
 * stays open between events and is closed by a one-shot timer 2 seconds after the last write, with
 * logLock keeping writes and the close apart. Initialize must run once before any of this takes
 * effect.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Stations;
using System;
using System.IO;
using System.Threading;

namespace RobotStudio.UI.Simulation
{
	public class CollisionEvents
	{
		private static int nCollisionMode;
		private static bool bStopAtCollision;
		private static bool bLogToOutput;
		private static bool bLogToFile;
		private static string logFile;
		private static StreamWriter swLog;
		// Guards swLog: the timer closes it on a thread-pool thread while events write to it.
		private static readonly object logLock = new object();
		private static Timer logCloseTimer;

		public static void Initialize()
		{
			// Register the event handlers.
			CollisionDetector.Collision += new CollisionEventHandler(CollisionDetector_Collision);
			Options.SectionChanged += new SectionChangedEventHandler(Options_SectionChanged);
			Simulator.StateChanged += new EventHandler(Simulator_StateChanged);
			// The timer is created disarmed and is armed only after a write to the log file.
			logCloseTimer = new Timer(new TimerCallback(LogCloseTimer_Callback), null, Timeout.Infinite, Timeout.Infinite); // disable timer for now

			InitFromOptions();
		}

		private static void InitFromOptions()
		{
			// Called at start-up and again whenever the "RobotStudio.Collision" options section
			// changes, so the cached fields follow the user's settings.
			nCollisionMode = (int)Options.GetValue("RobotStudio", "Collision.Mode");
			bStopAtCollision = (bool)Options.GetValue("RobotStudio", "Collision.StopSimulation");
			bLogToOutput = (bool)Options.GetValue("RobotStudio", "Collision.LogToOutput");
			bLogToFile = (bool)Options.GetValue("RobotStudio", "Collision.LogToFile");
			logFile = (string)Options.GetValue("RobotStudio", "Collision.LogFile");
			CollisionDetector.FastCheck = (bool)Options.GetValue("RobotStudio", "Collision.FastCheck");

			// Check for collisions if requested to always check, or if in simulation.
			if (nCollisionMode == 1 || Simulator.State == SimulationState.Running)
				CollisionDetector.AutoCheck = true;
			else
				CollisionDetector.AutoCheck = false;
		}
		
		private static void Options_SectionChanged(object sender, SectionChangedEventArgs e)
		{
			if (e.Section == "RobotStudio.Collision")
				InitFromOptions();
		}

		private static void Simulator_StateChanged(object sender, EventArgs e)
		{
			// Check for collisions while in simulation.
			if (nCollisionMode == 0)
			{
				// In mode 0 each start of a run resets the collision state before checking
				// resumes; mode 1 is left alone here because it is never switched off.
				if (Simulator.State == SimulationState.Running)
				{
					CollisionDetector.ResetCollisions();
					CollisionDetector.AutoCheck = true;
				}
				else
					CollisionDetector.AutoCheck = false;
			}
		}

		public static void LogCloseTimer_Callback(Object state)
        {
			lock (logLock)
			{
				if (swLog != null)
				{
					// The field is cleared before closing, so the next collision event opens the
					// file again in append mode.
					var sw = swLog;
					swLog = null;
					sw.Close();
				}
			}
		}

		/// <summary>
		/// An async void handler cannot pass exceptions to the event's caller, so everything inside
		/// is caught and logged.
		/// </summary>
		private static async void CollisionDetector_Collision(object sender, CollisionEventArgs e)
		{
			try
			{
				if (bStopAtCollision)
				{
					// Only start events can halt the simulation; end events are logged only.
					if (e.CollisionEvent == CollisionEvent.NearMissStart ||
						e.CollisionEvent == CollisionEvent.CollisionStart)
					{
						if (Simulator.State == SimulationState.Running)
						{
							// In time-slice mode the simulation is paused, in any other mode it is
							// stopped.
							if (Simulator.ActiveConfiguration.VirtualTimeMode == VirtualTimeMode.TimeSlice)
								await Simulator.PauseAsync();
							else
								await Simulator.StopAsync();
						}
					}
				}

				if (bLogToOutput || bLogToFile)
				{
					string str = "";
					switch (e.CollisionEvent)
					{
						case CollisionEvent.NearMissStart:
							str = SimulationResource.COLLISION_NEAR_MISS;
							break;
						case CollisionEvent.NearMissEnd:
							str = SimulationResource.COLLISION_NEAR_MISS_ENDED;
							break;
						case CollisionEvent.CollisionStart:
							str = SimulationResource.COLLISION_COLLISION;
							break;
						case CollisionEvent.CollisionEnd:
							str = SimulationResource.COLLISION_COLLISION_ENDED;
							break;
					}
					if (e.CollisionSet != null)
						str += " " + string.Format(SimulationResource.COLLISION_IN, e.CollisionSet.Name);
					if (e.FirstPart != null && e.SecondPart != null)
						str += " " + string.Format(SimulationResource.COLLISION_BETWEEN, e.FirstPart.Name, e.SecondPart.Name);

					if (bLogToOutput)
					{
						// Start events are logged as warnings and end events as information.
						Logger.AddMessage(new LogMessage(str, "Simulation", (e.CollisionEvent == CollisionEvent.NearMissStart || e.CollisionEvent == CollisionEvent.CollisionStart) ? LogMessageSeverity.Warning : LogMessageSeverity.Information));
					}
					if (bLogToFile)
					{
						lock (logLock)
						{
							if (swLog == null)
							{
								try
								{
									// A failure to open the file is swallowed, so that message is
									// not written to the file and the next event tries again.
									swLog = new StreamWriter(logFile, true);
								}
								catch (Exception) { }
							}
							if (swLog != null)
							{
								swLog.WriteLine(DateTime.Now.ToString() + ": " + str);
								// Each write pushes the close back to 2000 ms, so a burst of
								// events keeps the file open until 2 seconds after the last one.
								logCloseTimer.Change(2000, Timeout.Infinite);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogException(ex);
			}
		}
	}
}
