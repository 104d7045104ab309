/*
 * Connects a work object to a conveyor in simulation, or drops it, by building a temporary RAPID
 * procedure in the active task and running it. ConnectWobj adds an ActUnit/WaitWobj procedure and
 * starts it only when no object is connected yet. It then has a queue manager clear the queue,
 * enqueue the object and force the connection before it awaits the run. DropWobj adds a
 * DropWobj/DeactUnit procedure and awaits it. Both remove their procedure from its task in a
 * finally block, so it is removed whether the run succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;

namespace RobotStudio.UI.Simulation {
	internal class ConveyorWobjConnector {
		public static async Task ConnectWobj(ConveyorConnection connection, ConveyorObject cnvObj, RsWorkObject workobject) {
           RsPathProcedure path = ConveyorWobjConnector.GetWaitWobjProc(workobject, connection.MechanicalUnitName);
            try {
                Task movingTask = null;
				var manager = new ConveyorConnectionQueueManager(connection);
                // Create a MoveAlong asynchronous task if the conveyor is not moving the object currently
                if (!connection.ObjectConnected) {
					// Started but not awaited, so that WaitWobj is already running while the queue
					// is being changed below.
					movingTask = path.MoveAlongAsync();
					await manager.WaitForWaitWobj(1000);
				}

				await manager.ClearQueue();
				await manager.AddObjectToQueue(cnvObj);
				await manager.ForceConnection();
				// If the MoveAlong asynchronous task was executed - wait until the execution is finished
				if (movingTask != null) {
					// Awaited last, so the procedure has finished before the finally block removes
					// it from the task.
					await movingTask;
				}
			}
			finally {
				// Remove the temporary procedure from the task.
                var tempTask = path.Parent as RsTask;
                tempTask.PathProcedures.Remove(path);
			}
		}

		public static async Task DropWobj(ConveyorConnection connection, RsWorkObject workobject) {
			RsPathProcedure path = ConveyorWobjConnector.GetDropWobjProc(workobject, connection.MechanicalUnitName);
			try {
				await path.MoveAlongAsync();
			}
			finally {
				// Remove the temporary procedure from the task.
				var tempTask = path.Parent as RsTask;
				tempTask.PathProcedures.Remove(path);
			}
		}

		/// <summary>
		/// Builds ActUnit for the unit followed by WaitWobj for the object and registers the
		/// procedure in the active task. The caller must remove it afterwards. Throws
		/// InvalidOperationException when no task is active.
		/// </summary>
		private static RsPathProcedure GetWaitWobjProc(RsWorkObject wobj, string mechanicalUnitName) {
			RsTask rapidTask = Station.ActiveStation.ActiveTask;
			if (rapidTask == null) {
				throw new InvalidOperationException();
			}

			var path = new RsPathProcedure("tmpProc");

			var instruction = new RsActionInstruction(rapidTask, "ActUnit", "Default");
			instruction.InstructionArguments["MechUnit"].Value = mechanicalUnitName;

			var inst2 = new RsActionInstruction(rapidTask, "WaitWobj", "Default");
			inst2.InstructionArguments["Wobj"].Value = wobj.Name;

			path.Instructions.Add(instruction);
			path.Instructions.Add(inst2);

			rapidTask.PathProcedures.Add(path);

			return path;
		}

		/// <summary>
		/// Mirrors GetWaitWobjProc in reverse order: DropWobj runs first, then DeactUnit, so the
		/// object is released before the unit is deactivated.
		/// </summary>
		private static RsPathProcedure GetDropWobjProc(RsWorkObject wobj, string mechanicalUnitName) {
			RsTask rapidTask = Station.ActiveStation.ActiveTask;
			if (rapidTask == null) {
				throw new InvalidOperationException();
			}

			var path = new RsPathProcedure("tmpProc");

			var instruction = new RsActionInstruction(rapidTask, "DropWobj", "Default");
			instruction.InstructionArguments["Wobj"].Value = wobj.Name;

			var inst2 = new RsActionInstruction(rapidTask, "DeactUnit", "Default");
			inst2.InstructionArguments["MechUnit"].Value = mechanicalUnitName;

			path.Instructions.Add(instruction);
			path.Instructions.Add(inst2);

			rapidTask.PathProcedures.Add(path);

			return path;
		}
	}
}
