/*
 * Wires the TCP trace tool into the application and keeps one TcpTraceSink per simulated serial
 * robot in the data recorder. Per-robot settings are loaded lazily from the robot's attributes as
 * XML and written back when the station saves. On simulation start, sinks are created or reused,
 * given the work object and tool name signals plus any colouring or event signals, enabled, and
 * the tick handler is attached. On stop they are disabled, their signals are cleared and the tick
 * handler is detached. A project change drops all cached settings and sinks and moves the Saving
 * subscription to the new station.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using ABB.Robotics.Math;
using System.Linq;
using System.Xml.Serialization;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Internal;

namespace RobotStudio.UI.Simulation {
    internal static class TcpTrace {

        /// <summary>
        /// Hooks the button, the tool host registration and the project and simulator events; none
        /// of the handlers below run until this is called.
        /// </summary>
        public static void Initialize() {
            var btn = CommandBarButton.FromID("TcpTraceTool");
            btn.UpdateCommandUI += Btn_UpdateCommandUI;
            btn.ExecuteCommand += Btn_ExecuteCommand;

            ToolControlManager.RegisterToolCommand("TcpTraceTool", ToolControlManager.FindToolHost("ObjectBrowser"));

            MechanismHelper.ClearTrace += MechanismHelper_ClearTrace;
            ABB.Robotics.RobotStudio.Project.ActiveProjectChanged += Project_ActiveProjectChanged;
            Simulator.StateChanged += Simulator_StateChanged;
            Simulator.Starting += Simulator_Starting;
        }

        private static void Btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e) {
            ToolControlManager.ShowTool(typeof(TcpTraceTool), "TcpTraceTool");
        }

        private static void Btn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e) {
            // The button stays disabled while no station is open, because the sinks and settings
            // belong to the active station.
            e.Enabled = Station.ActiveStation != null;
        }

        private static void MechanismHelper_ClearTrace(object sender, EventArgs e) {
            // The sender is cast to Mechanism, so this throws for any other sender; a robot that
            // never got a sink has nothing to clear.
            var mech = (Mechanism)sender;
            if (_sinks.TryGetValue(mech, out TcpTraceSink sink)) {
                sink.ClearTrace();
            }
        }

        /// <summary>
        /// _stn is the station whose Saving event is subscribed, _data caches settings per robot,
        /// and _sinks holds one sink per robot that lives across runs until the project changes or
        /// the robot stops being simulated.
        /// </summary>
        private static Station _stn = null;
        private static Dictionary<Mechanism, TcpTraceData> _data = new Dictionary<Mechanism, TcpTraceData>();
        private static Dictionary<Mechanism, TcpTraceSink> _sinks = new Dictionary<Mechanism, TcpTraceSink>();

        private static void Project_ActiveProjectChanged(object sender, EventArgs e) {
            // The old station is unsubscribed first, and each sink is taken out of the recorder
            // before the dictionaries are emptied, so no sink stays registered after its entry is
            // gone.
            if (_stn != null) {
                _stn.Saving -= Station_Saving;
            }
            _data.Clear();
            foreach (var s in _sinks.Values) {
                if (Simulator.DataRecorder.Sinks.Contains(s)) {
                    Simulator.DataRecorder.Sinks.Remove(s);
                }
                s.Signals.Clear();
                s.ClearTrace();
            }
            _sinks.Clear();
            _stn = Station.ActiveStation;
            if (_stn != null) {
                _stn.Saving += Station_Saving;
            }
        }

        private static void Station_Saving(object sender, SavingProjectEventArgs e) {
            // Only robots whose settings were cached by GetData and that belong to the station
            // being saved are written; other robots keep whatever attribute they already had.
            foreach (var kv in _data) {
                if (kv.Key.ContainingProject == _stn) {
                    var xs = new XmlSerializer(typeof(TcpTraceData));
                    using (var sw = new StringWriter()) {
                        xs.Serialize(sw, kv.Value);
                        kv.Key.Attributes.Add("TcpTraceData", sw.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Sinks are reused across runs. Every sink still enabled after the setup loop belongs to a
        /// robot in this run. Sinks left disabled by the last Stopped state belong to robots no
        /// longer simulated and are dropped below.
        /// </summary>
        private static void Simulator_Starting(object sender, CancelEventArgs e) {
            // Create sinks as the simulation starts
            foreach (var ctrl in _stn.Irc5Controllers) {
                // Controllers outside the active simulation configuration are skipped, so their
                // robots' sinks are not re-enabled.
                if (Simulator.ActiveConfiguration.SimulatedObjects.Contains(ctrl)) {
                    foreach (var mech in ctrl.MechanicalUnits) {
                        var rbt = mech.Mechanism;
                        // Only serial robots are traced; other mechanism types on the controller
                        // are ignored.
                        if (rbt != null && rbt.MechanismType == MechanismType.SerialRobot) {
                            var td = GetData(rbt);
                            // A sink is created and added to the recorder once per robot; a reused
                            // sink is already in DataRecorder.Sinks.
                            if (!_sinks.TryGetValue(rbt, out TcpTraceSink sink)) {
                                sink = new TcpTraceSink(rbt, td);
                                _sinks[rbt] = sink;
                                Simulator.DataRecorder.Sinks.Add(sink);
                            }

                            // If followWobj is true, record these 2 signals
                            var signal = _stn.BuiltInDataRecorderSignals.ControllerSignals.GetMotionSignal(ctrl.SystemId, mech.Name, BuiltInDataRecorderMotionSignal.TCP_WobjName);
                            TryAddSignal(sink, signal);
                            // The tool name signal lets the sink start a new line segment whenever
                            // the active tool changes.
                            signal = _stn.BuiltInDataRecorderSignals.ControllerSignals.GetMotionSignal(ctrl.SystemId, mech.Name, BuiltInDataRecorderMotionSignal.TCP_ToolName);
                            TryAddSignal(sink, signal);

                            // The colouring signal is looked up by its stored ID; a null result is
                            // skipped by TryAddSignal.
                            if (td.ColorBySignal && !string.IsNullOrEmpty(td.SignalID)) {
                                signal = Simulator.DataRecorder.FindSignal(td.SignalID);
                                TryAddSignal(sink, signal);
                            }
                            if (td.ShowEvents && td.SelectedEvents != null) {
                                foreach (var sid in td.SelectedEvents) {
                                    signal = Simulator.DataRecorder.FindSignal(sid);
                                    TryAddSignal(sink, signal);
                                }
                            }
                            // Enabled is what the cleanup loop below uses to tell sinks of this
                            // run from stale ones.
                            sink.Enabled = true;
                        }
                    }
                }
            }

            // Remove sinks that are no longer in use
            foreach (var m in _sinks.Keys.ToArray()) {
                var sink = _sinks[m];
                if (!sink.Enabled) {
                    Simulator.DataRecorder.Sinks.Remove(sink);
                    sink.Signals.Clear();
                    sink.ClearTrace();
                    _sinks.Remove(m);
                } else if (GetData(m).ClearTraceAtStart) {
                    sink.ClearTrace();
                }
            }
            // Subscribed on every start and removed on Stopped, so exactly one tick handler is
            // attached per run.
            Simulator.Tick += Simulator_Tick;
        }

        /// <summary>
        /// Skips null signals and ones already listed, so a signal that is both the colouring
        /// signal and a selected event is added once.
        /// </summary>
        private static void TryAddSignal(DataRecorderSinkBase sink, DataRecorderSignal signal) {
            if (signal != null && !sink.Signals.Contains(signal)) {
                sink.Signals.Add(signal);
            }
        }

        /// <summary>
        /// Sinks only collect values in OnData and draw here; the cast throws if the arguments are
        /// not TickEventArgs.
        /// </summary>
        private static void Simulator_Tick(object sender, EventArgs e) {
            foreach (var s in _sinks.Values) {
                s.OnTick(((TickEventArgs)e).Time);
            }
        }

        private static void Simulator_StateChanged(object sender, EventArgs e) {
            // Disable the sinks when the simulation ends
            if (Simulator.State == SimulationState.Stopped) {
                foreach (var s in _sinks.Values) {
                    s.Enabled = false;
                    s.Signals.Clear();
                }
                Simulator.Tick -= Simulator_Tick;
            }
        }

        /// <summary>
        /// Loads settings lazily and caches them per robot. A missing or unreadable attribute falls
        /// back to defaults. With no active station or no robot, a fresh object is returned and
        /// nothing is cached.
        /// </summary>
        internal static TcpTraceData GetData(Mechanism robot) {
            if (Station.ActiveStation == null || robot == null) {
                // The station has been closed
                return new TcpTraceData();
            }

            TcpTraceData data = null;
            if (!_data.TryGetValue(robot, out data)) {
                string xml = null;
                // Settings live as XML text under the TcpTraceData attribute, the same key
                // Station_Saving writes.
                if (robot.Attributes.TryGetValue("TcpTraceData", out xml)) {
                    var xs = new XmlSerializer(typeof(TcpTraceData));
                    try {
                        using (var sr = new StringReader(xml)) {
                            data = (TcpTraceData)xs.Deserialize(sr);
                        }
                    } catch {
                        // Ignore spurious errors when deserializing
                    }
                }
                if (data == null) {
                    data = new TcpTraceData();
                }
                // The loaded or default object is cached, so edits made through the returned
                // reference are what Station_Saving later saves.
                _data[robot] = data;
            }
            return data;
        }

        /// <summary>
        /// Deletes the trace and event graphics of every sink but keeps the sinks, their signals
        /// and the settings.
        /// </summary>
        internal static void ClearAll() {
            foreach (var sink in _sinks.Values) {
                sink.ClearTrace();                
            }
        }
    }
}
