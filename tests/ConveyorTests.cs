// Reset conveyor, conveyor speed tool, conveyor object source commands.
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.UI.Simulation;
using Xunit;
using Sel = ABB.Robotics.RobotStudio.Selection.SelectedObjects;

namespace Simulation.Tests
{
    public class ConveyorTests
    {
        /// <summary>
        /// Shared state for the helpers, rebuilt by Open at the start of each test. form holds the
        /// window of the most recently shown tool so Close can dispose it.
        /// </summary>
        Station st; Conveyor cnv; Part box, cyl; RsWorkObject wobj; Form form;
        ConveyorObjectSource Src => cnv.Layout.ObjectSource;

        // A station with a conveyor, two parts, a library part, a mechanism, and a controller whose
        // unit CNV1 is connected to the conveyor; wobj1 follows CNV1, wobj2 is fixed, wobj3 is on another controller.
        void Open()
        {
            // The tool manager is static, so a tool left open by an earlier test is closed before
            // the new station is built.
            ToolControlManager.CloseActiveTool();
            st = new Station { Name = "S" };
            st.SimulationConfigurations.Add(new SimulationConfiguration { Name = "C" });
            cnv = new Conveyor { Name = "Cnv", TargetVelocity = 0.5 };
            box = new Part { Name = "Box" }; cyl = new Part { Name = "Cyl" };
            foreach (var gc in new GraphicComponent[] { cnv, box, cyl, new Part { Name = "Lib", Library = "lib" }, new Mechanism { Name = "Robot" } })
                st.GraphicComponents.Add(gc);
            // Both controllers have a unit named CNV1, but only ctrl is connected to the conveyor.
            // This lets tests check that work objects from the other controller are not offered.
            RsIrc5Controller ctrl = Ctrl("Ctrl", "wobj1", "CNV1"), other = Ctrl("Other", "wobj3", "CNV1");
            ctrl.Tasks[0].DataDeclarations.Add(new RsWorkObject { Name = "wobj2" });
            // Index 0 is the wobj1 that Ctrl added, which follows CNV1. wobj2 was added after it
            // and has no user-frame unit.
            wobj = (RsWorkObject)ctrl.Tasks[0].DataDeclarations[0];
            cnv.Layout.ConveyorConnections.Add(new ConveyorConnection { Irc5Controller = ctrl, MechanicalUnitName = "CNV1" });
            // Calling Select with no arguments clears the selection before the station is opened.
            Select();
            Host.Open(st);
        }

        /// <summary>
        /// Adds the controller to st, so it must be called after Open has assigned st.
        /// </summary>
        RsIrc5Controller Ctrl(string name, string wobjName, string unit)
        {
            var c = new RsIrc5Controller { Name = name };
            c.MechanicalUnits.Add(new RsMechanicalUnit { Name = unit, MechanicalUnitType = MechanicalUnitType.Conveyor, TaskName = "T" });
            c.Tasks.Add(new RsTask { Name = "T" });
            c.Tasks[0].DataDeclarations.Add(new RsWorkObject { Name = wobjName, UserFrameMechanicalUnit = unit });
            st.Irc5Controllers.Add(c);
            return c;
        }

        /// <summary>
        /// Updating the selection and the tool manager together keeps command states and open tools
        /// in step with the same objects.
        /// </summary>
        static void Select(params object[] objs) { Sel.Select(objs); ToolControlManager.UpdateSelection(objs); }

        // Runs a command that opens a tool and shows the tool in a window, as the host does.
        ToolControlBase Tool(string id)
        {
            Host.Click(id);
            // Each call replaces form, so the previous tool should be closed with Close before
            // another one is opened.
            form = new Form();
            form.Controls.Add(ToolControlManager.ActiveTool);
            form.Show();
            Application.DoEvents();
            return ToolControlManager.ActiveTool;
        }

        /// <summary>
        /// The search includes nested controls. Single throws if the name is missing or used more
        /// than once.
        /// </summary>
        static T C<T>(string name) where T : Control => (T)ToolControlManager.ActiveTool.Controls.Find(name, true).Single();

        /// <summary>
        /// The null check covers tests that never showed a tool.
        /// </summary>
        void Close() { ToolControlManager.CloseActiveTool(); form?.Dispose(); }

        /// <summary>
        /// Returns the last prototype, which assumes AddPart appends the new one to the list.
        /// </summary>
        ConveyorObjectPrototype Proto(Part p, double pitch) { Src.AddPart(p, pitch, Matrix4.Identity); return Src.ConveyorObjectPrototypes.Last(); }

        [Fact]
        public void ResetConveyorEmptiesTheBeltAndRestartsTheSource()
        {
            Open();
            // Two prototypes with pitch 0.1 each, so the source keeps emitting objects while the
            // belt moves.
            var a = Proto(box, 0.1); Proto(cyl, 0.1);
            Src.Enabled = true;
            Host.Click("SimulationPlay");
            // Twelve steps are expected to put more than one object on the belt.
            for (int i = 0; i < 12; i++) Simulator.AdvanceStep();
            Assert.True(cnv.Layout.Objects.Count > 1);
            Host.Click("SimulationStop");
            Host.Click("ResetConveyor");
            Assert.Empty(cnv.Layout.Objects);
            Host.Click("SimulationPlay");
            Simulator.AdvanceStep();
            // After the reset, the source starts again from its first prototype, so the next step
            // places a single object from prototype a.
            Assert.Equal(a, cnv.Layout.Objects.Single().Prototype);
        }

        [Fact]
        public void ConveyorSpeedToolSetsSpeedAndStopsTheBeltDuringARun()
        {
            Open();
            Select(cnv);
            Tool("ConveyorSpeed");
            var speed = C<NumericTextBox>("numericTextBox1");
            Button stop = C<Button>("buttonStop"), start = C<Button>("buttonStart");
            // The tool opens showing the conveyor's TargetVelocity. Changing the value writes it
            // at once, with no Apply.
            Assert.Equal(0.5, speed.Value);
            speed.Value = 1;
            Assert.Equal(1, cnv.TargetVelocity);
            // Outside a run, both the stop and start buttons are disabled.
            Assert.False(stop.Enabled || start.Enabled);
            cnv.PlaceObject(box, 0, Matrix4.Identity);
            var co = cnv.Layout.Objects[0];
            Host.Click("SimulationPlay");
            // During a run the belt is moving, so only stop is enabled.
            Assert.True(stop.Enabled && !start.Enabled);
            stop.PerformClick();
            Simulator.AdvanceStep();
            // After stop, a step leaves the placed object at position 0 and enables start.
            Assert.True(cnv.Stop && co.Position == 0 && start.Enabled);
            // The stopped belt stays stopped across single steps and across pausing and resuming
            // the run.
            Host.Click("SimulationStep");
            Assert.True(cnv.Stop && start.Enabled);
            Host.Click("SimulationPlay");
            Simulator.AdvanceStep();
            Assert.True(cnv.Stop && co.Position == 0);
            start.PerformClick();
            Simulator.AdvanceStep();
            // After start, one step at the speed of 1 set above moves the object to 0.02.
            Assert.Equal(0.02, co.Position, 6);
            stop.PerformClick();
            Host.Click("SimulationStop");
            // Ending the simulation clears the stop flag and disables both buttons.
            Assert.False(cnv.Stop || stop.Enabled || start.Enabled);
            Host.Click("SimulationPlay");
            // Stopping the belt during a run and then closing the tool is expected to clear the
            // stop flag too.
            stop.PerformClick();
            Close();
            Assert.False(cnv.Stop);
        }

        [Fact]
        public void AddToConveyorObjectSourceCreatesAPrototype()
        {
            Open();
            Select(cnv);
            Tool("AddToConveyorObjectSource");
            // Picks the part, sets pitch 0.3 and a y offset of 0.1. The test then checks that
            // Apply turns these into one prototype.
            C<ObjectSelectionControl>("objectSelectionControl1").Pick(box);
            C<NumericTextBox>("numericTextBox1").Value = 0.3;
            C<PositionControl>("positionControl1").Value = new Vector3(0, 0.1, 0);
            Assert.True(ToolControlManager.ApplyActiveTool());
            Close();
            var p = Src.ConveyorObjectPrototypes.Single();
            Assert.True(p.GraphicComponent == box && p.Pitch == 0.3 && p.Offset.Translation.y == 0.1);
        }

        [Fact]
        public void SetPitchAndOffsetEditsThePrototype()
        {
            Open();
            var p = Proto(box, 0.2);
            Select(p);
            Tool("SetPitchAndOffset");
            Assert.Equal(0.2, C<NumericTextBox>("numericTextBox1").Value);
            C<ObjectSelectionControl>("objectSelectionControl1").Pick(cyl);
            C<NumericTextBox>("numericTextBox1").Value = 0.4;
            // The orientation value is expected to end up as EulerZYX.x of the prototype offset,
            // checked to six places.
            C<OrientationControl>("orientationControl1").Value = new Vector3(0.5, 0, 0);
            Assert.True(ToolControlManager.ApplyActiveTool());
            Close();
            Assert.True(p.GraphicComponent == cyl && p.Pitch == 0.4);
            Assert.Equal(0.5, p.Offset.EulerZYX.x, 6);
        }

        [Fact]
        public void PlaceConveyorObjectPlacesAndRemovesThePart()
        {
            Open();
            var p = Proto(box, 0.2);
            p.Offset = new Matrix4(new Vector3(0, 0, 0.1));
            Select(p);
            Host.Click("PlaceConveyorObject");
            var co = cnv.Layout.Objects.Single();
            Assert.True(Host.Button("PlaceConveyorObject").Checked && p.ConveyorObject == co);
            // The placed object starts at position 0 with the prototype's z offset, and uses a
            // visible component that is not the source part itself.
            Assert.True(co.Position == 0 && co.Offset.Translation.z == 0.1 && co.GraphicComponent.Visible && co.GraphicComponent != box);
            // The command toggles: a second click removes the placed object and unchecks the
            // button.
            Host.Click("PlaceConveyorObject");
            Assert.Empty(cnv.Layout.Objects);
            Assert.False(Host.Button("PlaceConveyorObject").Checked);
        }

        [Fact]
        public void RemoveConveyorObjectPrototypeRemovesPlacedObjectsFirst()
        {
            Open();
            ConveyorObjectPrototype a = Proto(box, 0.2), b = Proto(cyl, 0.2);
            Select(a);
            Host.Click("PlaceConveyorObject");
            Select(a, b);
            Assert.True(Host.Button("RemoveConveyorObjectPrototype").Enabled);
            // Removing prototypes is expected to remove their placed objects as well, leaving both
            // lists empty.
            Host.Click("RemoveConveyorObjectPrototype");
            Assert.Empty(Src.ConveyorObjectPrototypes);
            Assert.Empty(cnv.Layout.Objects);
        }

        [Fact]
        public void AttachWorkobjectTogglesAndFollowsOneObject()
        {
            Open();
            ConveyorObjectPrototype a = Proto(box, 0.2), b = Proto(cyl, 0.2);
            Select(a); Host.Click("PlaceConveyorObject");
            Select(b); Host.Click("PlaceConveyorObject");
            var group = CommandBarButtonGroup.FromID("AttachWorkobjectToConveyorObjectGroup");
            Select(a);
            // Only the work object whose user frame follows the connected unit is offered. The
            // fixed wobj2 and wobj3 on the other controller are not.
            var entry = group.Display().Single();
            Assert.True(entry.Tag == wobj && !entry.Checked);
            group.Execute(entry);
            Assert.True(wobj.GetUserFrameFollowObject() == a.ConveyorObject && group.Display().Single().Checked);
            Select(b.ConveyorObject);
            // With b's object selected, executing the entry moves the attachment from a's object
            // to b's.
            group.Execute(group.Display().Single());
            Assert.Equal(b.ConveyorObject, wobj.GetUserFrameFollowObject());
            group.Execute(group.Display().Single());
            // Executing the entry while it is attached detaches the work object, leaving it
            // following nothing.
            Assert.Null(wobj.GetUserFrameFollowObject());
            Select(cnv);
            // A conveyor selection offers no entries, since it has no conveyor object to follow.
            Assert.Empty(group.Display());
        }

        [Fact]
        public void ConveyorObjectSourceEnabledToggles()
        {
            Open();
            Select(cnv);
            Host.Click("ConveyorObjectSourceEnabled");
            // The command works with either the conveyor or its source selected, and its checked
            // state mirrors Enabled.
            Assert.True(Src.Enabled && Host.Button("ConveyorObjectSourceEnabled").Checked);
            Select(Src);
            Host.Click("ConveyorObjectSourceEnabled");
            Assert.False(Src.Enabled || Host.Button("ConveyorObjectSourceEnabled").Checked);
        }

        [Fact]
        public void PitchMustBePositiveAndOnlyStationPartsArePicked()
        {
            Open();
            Select(cnv);
            Tool("AddToConveyorObjectSource");
            var pick = C<ObjectSelectionControl>("objectSelectionControl1");
            // Only the plain station parts are offered. The library part, the conveyor and the
            // mechanism are left out.
            Assert.Equal(new[] { "Box", "Cyl" }, pick.OfferedObjects.Select(o => o.Name).ToArray());
            // Pick returns false for objects it rejects, so none of these becomes the choice.
            Assert.False(pick.Pick(st.GraphicComponents["Lib"]) || pick.Pick(cnv) || pick.Pick(st.GraphicComponents["Robot"]));
            C<NumericTextBox>("numericTextBox1").Value = 0.3;
            Assert.False(ToolControlManager.ApplyActiveTool());   // no part chosen
            pick.Pick(box);
            // Picking null clears the choice and returns true.
            Assert.True(pick.Pick(null));   // the choice can be cleared again
            pick.Pick(box);
            C<NumericTextBox>("numericTextBox1").Value = 0;
            Assert.False(ToolControlManager.ApplyActiveTool());
            Close();
            var p = Proto(box, 0.2);
            Select(p);
            Tool("SetPitchAndOffset");
            C<NumericTextBox>("numericTextBox1").Value = -1;
            Assert.False(ToolControlManager.ApplyActiveTool());
            Close();
            // The rejected Apply leaves the pitch as it was and adds no prototype.
            Assert.Equal(0.2, p.Pitch);
            Assert.Single(Src.ConveyorObjectPrototypes);
        }

        [Fact]
        public void CommandsAreEnabledOnlyForWhatTheyActOn()
        {
            Open();
            string[] all = { "AddToConveyorObjectSource", "RemoveConveyorObjectPrototype", "SetPitchAndOffset", "PlaceConveyorObject", "ConveyorObjectSourceEnabled", "ConveyorSpeed", "ResetConveyor" };
            string On() => string.Join(",", all.Where(id => Host.Button(id).Enabled));
            Assert.Equal("RemoveConveyorObjectPrototype,ResetConveyor", On());   // nothing selected: Reset takes the only conveyor; Remove acts on all (no) selected prototypes
            Select(box);
            // With a part selected, Reset still finds the station's only conveyor.
            Assert.Equal("ResetConveyor", On());
            Select(cnv);
            Assert.Equal("AddToConveyorObjectSource,ConveyorObjectSourceEnabled,ConveyorSpeed,ResetConveyor", On());
            Select(Proto(box, 0.2));
            Assert.Equal("RemoveConveyorObjectPrototype,SetPitchAndOffset,PlaceConveyorObject,ResetConveyor", On());
            Host.Click("SimulationPlay");
            // Resetting is not allowed while the simulation runs.
            Assert.False(Host.Button("ResetConveyor").Enabled);
            Host.Click("SimulationStop");
            // With two conveyors, Reset needs one of them selected.
            st.GraphicComponents.Add(new Conveyor { Name = "Cnv2" });
            Select();
            Assert.False(Host.Button("ResetConveyor").Enabled);
            Select(cnv);
            Assert.True(Host.Button("ResetConveyor").Enabled);
        }
    }
}
