/*
 * Holds one robot's trace settings as public fields for XmlSerializer; the field initializers are
 * the defaults used when no stored settings exist.
 */
using System.Drawing;

namespace RobotStudio.UI.Simulation {
    public class TcpTraceData {
        public bool ColorBySignal = false;
        public string SignalID;

        public bool UseColorScale = false;
        public double ColorMin;
        public double ColorMax = 1.0;
        
        public bool UseSecondaryColor = false;
        public TraceConditionType ConditionType;
        public double ConditionValue1;
        public double ConditionValue2;

        public bool FollowWorkobject = true;
        public bool ClearTraceAtStart = true;
        /// <summary>
        /// Colours are kept as ARGB integers and turned back into Color with Color.FromArgb when
        /// drawing.
        /// </summary>
        public int PrimaryColor = Color.White.ToArgb();
        public int SecondaryColor = Color.Red.ToArgb();
        public bool ShowEvents = false;
        public string[] SelectedEvents;

        // The following fields are only used for serialization of the UI
        public string SignalDisplayName = string.Empty;
    }
}
