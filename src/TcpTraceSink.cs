/*
 * Turns recorded controller signals for one robot into trace graphics. OnData receives recorded
 * values: it tracks the active work object and tool from their name signals, the value of the
 * colouring signal, and labels for selected events. OnTick, called from TcpTrace each simulation
 * tick, computes the TCP in the chosen work object's frame, draws pending event labels, and
 * extends or starts a trace line attached to that work object. _discontinue starts a new segment
 * after tool or work object changes or while tracing is off. ClearTrace deletes all graphics.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Internal;

namespace RobotStudio.UI.Simulation {
    internal class TcpTraceSink : DataRecorderSinkBase {
        private Mechanism _mech;
        private TcpTraceData _data;
        private Vector3 _lastTcp;
        /// <summary>
        /// One trace graphic per work object, each attached to its object.
        /// </summary>
        private Dictionary<RsWorkObject, TemporaryGraphic> _traceGfx = new Dictionary<RsWorkObject, TemporaryGraphic>();
        private RsWorkObject _curWobj;             // Workobject currently in use in the trace
        private RsWorkObject _wobj0;               // Pointer to wobj0
        private RsToolData _curTool;               // Tool currently in use in the trace
        private bool _discontinue;                 // Whether the current trace line should be discontinued or not
        /// <summary>
        /// Stays null until a value of the colouring signal arrives, and is reset to null when a
        /// value cannot be converted to double.
        /// </summary>
        private double? _signalValue = null;       // Value of selected signal, if any
        /// <summary>
        /// Event labels collected in OnData and drawn at the TCP position of the next tick.
        /// </summary>
        private List<string> _pendingEvents = new List<string>();
        private List<TemporaryGraphic> _eventGfx = new List<TemporaryGraphic>();

        /// <summary>
        /// The robot's UniqueId makes the sink name distinct per robot.
        /// </summary>
        internal TcpTraceSink(Mechanism mech, TcpTraceData data) : base("TcpTraceSink" + mech.UniqueId) {
            _mech = mech;
            _data = data;
        }

        protected override void OnStart() {
            // OnStop forgets the last run's values, so each run starts from the task's.
            if (_curWobj == null) {
                _curWobj = _mech.Task?.ActiveWorkObject;
            }
            if (_curTool == null) {
                _curTool = _mech.Task?.ActiveTool;
            }
            // wobj0 is looked up again on every start; OnTick uses it for a robot-held tool when
            // FollowWorkobject is off.
            _wobj0 = _mech.Task?.FindDataDeclarationFromModuleScope("wobj0", "") as RsWorkObject;

            base.OnStart();
        }

        protected override void OnStop(double duration) {
            _curWobj = null;
            _curTool = null;
            base.OnStop(duration);
        }

        protected override void OnData(double time, DataRecorderSignal signal, object value) {
            int motAttr = 0;
            if (signal.Info.Tag == BuiltInControllerSourceSignals.MotionSignalTag) {
                var pars = DataRecorderSignal.GetParametersFromPath(signal.Id);
                // For motion signals, the last path segment is parsed as the motion attribute
                // number; other signals and unparsable segments leave 0.
                int.TryParse(pars[pars.Length - 1], out motAttr);
            }
            if (signal.Id == _data.SignalID) {
                try {
                    // A value that cannot be converted clears _signalValue, so GetCurrentColor
                    // falls back to the primary colour.
                    _signalValue = (double)System.Convert.ChangeType(value, typeof(double));
                } catch {
                    _signalValue = null;
                }
            }
            if (_data.ShowEvents && _data.SelectedEvents != null && _data.SelectedEvents.Contains(signal.Id)) {
                var evtName = signal.DisplayName;
                if (string.IsNullOrEmpty(evtName)) {
                    evtName = DataRecorderSignal.GetParametersFromPath(signal.DisplayPath).Last();
                }
                var val = System.Convert.ToString(value);
                // Error values are split on '|' and only the third field is kept, e.g. "a|b|
                // text\n" becomes "text".
                if (motAttr == (int)BuiltInDataRecorderMotionSignal.ErrorNumber) {
                    var toks = val.Split('|');
                    if (toks.Length > 2) {
                        val = toks[2].Trim(' ', '\n');
                    }
                } else if (signal.Info.Tag == BuiltInControllerSourceSignals.EventLogSignalTag) {
                    // Only the first '|' becomes a space, e.g. "x|y|z" gives "x y|z"; OnTick later
                    // shows only the text before the remaining '|'.
                    var toks = val.Split(new char[]{'|'}, 2);
                    val = string.Join(" ", toks);
                }
                // For example, time 1.5 gives "(1.500) name: value".
                evtName = string.Format("({0:F3}) {1}: {2}", time, evtName, val);
                _pendingEvents.Add(evtName);
            }
            if (motAttr == (int)BuiltInDataRecorderMotionSignal.TCP_WobjName || motAttr == (int)BuiltInDataRecorderMotionSignal.TCP_ToolName) {
                // Dashes and spaces are trimmed from the name; an empty result is ignored.
                var name = (value as string)?.Trim('-', ' ');
                if (!string.IsNullOrEmpty(name)) {
                    if (motAttr == (int)BuiltInDataRecorderMotionSignal.TCP_WobjName) {
                        var wobj = _mech.Task?.FindDataDeclarationFromModuleScope(name, "") as RsWorkObject;
                        if (wobj != _curWobj) {
                            _curWobj = wobj;
                            // Only when following work objects does a change break the line;
                            // otherwise the new object is just stored for OnTick.
                            if (_data.FollowWorkobject) {
                                _discontinue = true;
                                return;
                            }
                        }
                    } else if (motAttr == (int)BuiltInDataRecorderMotionSignal.TCP_ToolName) {
                        var tool = _mech.Task?.FindDataDeclarationFromModuleScope(name, "") as RsToolData;
                        if (tool != _curTool) {
                            _curTool = tool;
                            // A tool change always breaks the line, whatever FollowWorkobject
                            // says.
                            _discontinue = true;
                        }
                    }
                }
            }
        }

        internal void OnTick(double time) {
            // While the robot's TraceTCP is off, nothing is drawn and the next drawn point starts
            // a new segment.
            if (!_mech.TraceTCP) {
                _discontinue = true;
                return;
            }
            if (_curTool == null || _curWobj == null) {
                // No trace without program
                return;
            }

            // Following work objects, or a tool that is not robot-held, draws in the current work
            // object; a robot-held tool with following off draws in wobj0.
            var wobj = (_data.FollowWorkobject || !_curTool.RobotHold) ? _curWobj : _wobj0;
            // The inverse of the work object's global matrix times the tool frame's global matrix
            // gives the TCP relative to that work object.
            var m = ((IGfxObject)wobj).Gfx.GlobalMatrix.InverseRigid();
            var tcp = (m * _curTool.Frame.GlobalMatrix).Translation;

            TemporaryGraphic gfx;
            // Draw any events while at the same position
            var pos = new Vector2(0, 20);
            var first = true;
            foreach (var ev in _pendingEvents) {
                // Labels are stacked 20 apart from offset 20, only the first gets the last
                // argument true, and each is attached to the work object.
                gfx = Station.ActiveStation.TemporaryGraphics.DrawText(tcp, ev.Split('|')[0], 16, Color.FromArgb(255, 255, 192), Color.Black, pos, first);
                pos.v += 20;
                first = false;
                gfx.Attach(wobj);
                _eventGfx.Add(gfx);
            }
            _pendingEvents.Clear();

            // Points within 1E-4 of the last one are skipped unless a break is pending.
            if (!_discontinue && tcp.AlmostEquals(_lastTcp, 1E-4)) {
                // Too close to last position
                // Use _discontinue to handle when T1->T2 while stationary and the trace follows T2
                return;
            }
            if (_traceGfx.TryGetValue(wobj, out gfx)) {
                // _discontinue makes the existing trace start a new segment at this point instead
                // of joining the last one.
                gfx.ContinueTrace(tcp, GetCurrentColor(), _discontinue);
            } else {
                // Do not use station.DrawTrace which saves a DataRecorderSignal upon every update
                gfx = Station.ActiveStation.TemporaryGraphics.DrawTrace(tcp, 2.0, 1000.0);
                gfx.Attach(wobj);
                _traceGfx.Add(wobj, gfx);
            }
            _lastTcp = tcp;
            _discontinue = false;
        }

        private Color GetCurrentColor() {
            // The robot's own TraceColor wins over every setting here; otherwise the primary
            // colour is used unless signal colouring applies.
            if (_mech.TraceColor != null)
                return _mech.TraceColor.Value;
            var c = Color.FromArgb(_data.PrimaryColor);
            if (_data.ColorBySignal && _signalValue != null) {
                if (_data.UseSecondaryColor) {
                    bool signalMatch = false;
                    switch (_data.ConditionType) {
                    // High and Low compare against 0.5, so a 0/1 signal matches High at 1 and Low
                    // at 0.
                    case TraceConditionType.High:
                        signalMatch = (_signalValue > 0.5);
                        break;
                    case TraceConditionType.Low:
                        signalMatch = (_signalValue < 0.5);
                        break;
                    case TraceConditionType.Above:
                        signalMatch = (_signalValue > _data.ConditionValue1);
                        break;
                    case TraceConditionType.Below:
                        signalMatch = (_signalValue < _data.ConditionValue1);
                        break;
                    case TraceConditionType.Between: {
                        // Limit order does not matter and both ends are excluded: limits 5 and 2
                        // match 3 but not 2.
                        var lim1 = System.Math.Min(_data.ConditionValue1, _data.ConditionValue2);
                        var lim2 = System.Math.Max(_data.ConditionValue1, _data.ConditionValue2);
                        signalMatch = lim1 < _signalValue && _signalValue < lim2;
                        break;
                    }
                    }
                    if (signalMatch) {
                        c = Color.FromArgb(_data.SecondaryColor);
                    }
                } else if (_data.UseColorScale) {
                    // Example: min 0, max 10, value 2.5 gives t 0.25, red ColorRamp(0.25) = 180
                    // and green ColorRamp(0.75) = 255. t is clamped to 0..1, and a zero width
                    // gives t 0.
                    var width = (_data.ColorMax - _data.ColorMin);
                    var t = width == 0 ? 0.0 : (_signalValue - _data.ColorMin) / width;
                    if (t < 0)
                        t = 0;
                    if (t > 1)
                        t = 1;
                    var r = ColorRamp((double)t);
                    var g = ColorRamp(1.0 - (double)t);
                    c = Color.FromArgb(r, g, 0);
                }
            }
            return c;
        }

        private int ColorRamp(double p) {
            // The ramp rises along a sine from 0 at p 0 to 255 at p 0.5 and stays at 255 above, so
            // at t 0.5 both red and green are 255.
            if (p < 0.5)
                return (int)(255 * System.Math.Sin(p * System.Math.PI));
            return 255;
        }

        internal void ClearTrace() {
            foreach (var gfx in _traceGfx.Values) {
                gfx.Delete();
            }
            // With the dictionary empty, the next drawn point starts a fresh trace graphic.
            _traceGfx.Clear();

            foreach (var gfx in _eventGfx) {
                gfx.Delete();
            }
            _eventGfx.Clear();
        }
    }
}
