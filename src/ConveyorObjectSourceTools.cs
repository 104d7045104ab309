/*
 * Sets up the object-browser commands for conveyor object sources. It registers two tool commands,
 * then attaches UpdateCommandUI and ExecuteCommand handlers to buttons it looks up by ID. Update
 * handlers enable a command based on the current selection, and Execute handlers act on that same
 * selection. Some Execute handlers cast the selection directly, so they rely on their command
 * being enabled only for a matching selection. Editing pitch, offset and new parts is left to the
 * SetPitchTool and CreateConveyorObjectPrototypeTool forms; everything else runs here through the
 * static selection helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio.Environment;

using RobotStudio.API.Internal;
using ABB.Robotics.Math;
using ABBInternal.StationLogic;

namespace RobotStudio.UI.Simulation {
    public class ConveyorObjectSourceTools {

        /// <summary>
        /// Call this before the buttons are used; it only hooks handlers and runs none of the
        /// commands itself.
        /// </summary>
        public static void Register() {
            ToolControlManager.RegisterToolCommand("SetPitchAndOffset", ToolControlManager.FindToolHost("ObjectBrowser"));
            ToolControlManager.RegisterToolCommand("AddToConveyorObjectSource", ToolControlManager.FindToolHost("ObjectBrowser"));

            var cbbPartToPrototype = CommandBarButton.FromID("AddToConveyorObjectSource");
            cbbPartToPrototype.UpdateCommandUI += (sender, args) => {
                var selectedObject = Selection.SelectedObjects.SingleSelectedObject;
                // A selected conveyor is accepted as well as a source, because the create tool
                // resolves a conveyor to its layout's object source.
                args.Enabled = selectedObject is ABB.Robotics.RobotStudio.Stations.Conveyor
                    || selectedObject is ConveyorObjectSource;
            };

            cbbPartToPrototype.ExecuteCommand += (sender, args) => {
                ToolControlManager.ShowTool(typeof(CreateConveyorObjectPrototypeTool), "AddToConveyorObjectSource");
                // no changes need to be done, it all happens inside the tool
            };

            var cbbRemovePrototype = CommandBarButton.FromID("RemoveConveyorObjectPrototype");
            cbbRemovePrototype.UpdateCommandUI += (sender, args) => {
                // Every selected object must be a prototype; All is true when there are no items,
                // so an empty selection also gives an empty, non-null list and enables the button.
                if (GetConveyorObjectsFromSelection() != null)
                    args.Enabled = true;
            };

            cbbRemovePrototype.ExecuteCommand += (sender, args) => {
                // The helper returns a copied list, so removing prototypes below does not walk the
                // live selection.
                var coPrototypes = GetConveyorObjectsFromSelection();
                foreach (var prototype in coPrototypes) {
                    var source = prototype.Parent as ConveyorObjectSource;
                    if (source != null) {
                        // A placed prototype's object is taken off the conveyor before the
                        // prototype leaves the source's collection; if the source does not sit
                        // under a conveyor, the prototype is only removed from the collection.
                        if (prototype.ConveyorObject != null && source.Parent is ABB.Robotics.RobotStudio.Stations.Conveyor)
                            (source.Parent as ABB.Robotics.RobotStudio.Stations.Conveyor).RemoveObject(prototype.ConveyorObject);
                        source.ConveyorObjectPrototypes.Remove(prototype);
                    }
                }
            };

            var cbbSetPitch = CommandBarButton.FromID("SetPitchAndOffset");
            cbbSetPitch.UpdateCommandUI += (sender, args) => {
                if (Selection.SelectedObjects.SingleSelectedObject is ConveyorObjectPrototype) {
                    args.Enabled = true;
                }
            };
            //the tool itself has everything to actually do the work
            cbbSetPitch.ExecuteCommand += (sender, args) => {
                ToolControlManager.ShowTool(typeof(SetPitchTool), "SetPitchAndOffset");
            };

            var PlaceRemoveObject = CommandBarButton.FromID("PlaceConveyorObject");
            PlaceRemoveObject.UpdateCommandUI += (sender, args) => {
                // Checked mirrors Placed, so this one button both places and removes.
                var prototype = Selection.SelectedObjects.SingleSelectedObject as ConveyorObjectPrototype;
                if (prototype != null) {
                    args.Enabled = true;
                    args.Checked = prototype.Placed;
                }
            };
            PlaceRemoveObject.ExecuteCommand += (sender, args) => {
                // These direct casts assume the shape checked in UpdateCommandUI: a prototype
                // whose parent is a source whose parent is a conveyor; any other shape throws
                // InvalidCastException.
                var prototype = (ConveyorObjectPrototype)Selection.SelectedObjects.SingleSelectedObject;
                var source = (ConveyorObjectSource)prototype.Parent;
                var conveyor = (ABB.Robotics.RobotStudio.Stations.Conveyor)source.Parent;
                if (!prototype.Placed) {
                    var gc = source.GetGraphicComponent(prototype);
                    gc.Visible = true;
                    // The component is made visible and then placed at position 0 along the
                    // conveyor, using the prototype's offset matrix.
                    conveyor.PlaceObject(gc, 0, prototype.Offset);
                } else {
                    //the event will remove it from graphiccomponents and clear prototype.ConveyorObject
                    conveyor.RemoveObject(prototype.ConveyorObject);
                }
            };

            var cbgAttachWobj = CommandBarButtonGroup.FromID("AttachWorkobjectToConveyorObjectGroup");
            cbgAttachWobj.DisplayCommandGroup += (sender, args) => {
                var objectOnConveyor = GetConveyorObjectFromSelection();
                if (objectOnConveyor == null)
                    return;

                var conveyor = (ABB.Robotics.RobotStudio.Stations.Conveyor)objectOnConveyor.Parent;
                // Only work objects whose user-frame mechanical unit belongs to one of this
                // conveyor's connections, and which are declared in a task of a connected
                // controller, are offered; Distinct scans a controller shared by several
                // connections only once.
                var mechunitNames = conveyor.Layout.ConveyorConnections.Select(conn => conn.MechanicalUnitName).ToHashSet();
                var irc5s = conveyor.Layout.ConveyorConnections.Select(cc => cc.Irc5Controller).Distinct();
                var allWobjs = irc5s.SelectMany(c => c.Tasks)
                                    .SelectMany(t => t.DataDeclarations)
                                    .OfType<RsWorkObject>()
                                    .ToHashSet();
                // An entry shows as checked when its work object already follows this conveyor
                // object.
                WorkObjectServices.DisplayWorkObjectCommandGroup(args,
                    wobj => mechunitNames.Contains(wobj.UserFrameMechanicalUnit) && allWobjs.Contains(wobj),
                    wobj => wobj.GetUserFrameFollowObject() == objectOnConveyor);
            };
            cbgAttachWobj.ExecuteCommand += (sender, args) => {
                var objectOnConveyor = GetConveyorObjectFromSelection();

                // The menu entry's Tag holds the chosen work object; choosing it toggles whether
                // it follows the selected conveyor object.
                var wobj = (RsWorkObject)args.Tag;
                ToggleWobjAttached(objectOnConveyor, wobj);                
            };

            var cbbSourceEnabled = CommandBarButton.FromID("ConveyorObjectSourceEnabled");
            cbbSourceEnabled.UpdateCommandUI += (sender, args) => {
                // Enabled and checked state follow the source resolved from a selected conveyor or
                // source; any other selection leaves the button untouched.
                var cos = GetSourceFromSelection(Selection.SelectedObjects.SingleSelectedObject);
                if (cos == null) return;

                args.Enabled = true;
                args.Checked = cos.Enabled;
            };
            cbbSourceEnabled.ExecuteCommand += (sender, args) => {
                var cos = GetSourceFromSelection(Selection.SelectedObjects.SingleSelectedObject);
                if (cos == null) return;

                cos.Enabled = !cos.Enabled;
            };
        }

        /// <summary>
        /// A conveyor resolves to its layout's object source and a source is returned as is;
        /// anything else, including null, gives null.
        /// </summary>
        static ConveyorObjectSource GetSourceFromSelection(object selectedObject) {
            var conveyor = selectedObject as ABB.Robotics.RobotStudio.Stations.Conveyor;
            if (conveyor != null) return conveyor.Layout.ObjectSource;

            return selectedObject as ConveyorObjectSource;
        }

        /// <summary>
        /// A work object follows a single object, so attaching first detaches it from any other
        /// conveyor object it follows; choosing the object it already follows detaches it instead.
        /// </summary>
        static void ToggleWobjAttached(ConveyorObject conveyorObject, RsWorkObject wobj) {
            if (wobj.GetUserFrameFollowObject() != conveyorObject) {
                var otherCo = wobj.GetUserFrameFollowObject() as ConveyorObject;
                if (otherCo != null) otherCo.DetachWorkObject(wobj);
                conveyorObject.AttachWorkObject(wobj);
            } else {
                conveyorObject.DetachWorkObject(wobj);
            }
        }

        /// <summary>
        /// An unplaced prototype has no object on the conveyor, so it yields null like any
        /// unrelated selection; a placed prototype stands for its ConveyorObject.
        /// </summary>
        static ConveyorObject GetConveyorObjectFromSelection() {
            if (Selection.SelectedObjects.SingleSelectedObject is ConveyorObjectPrototype) {
                var prototype = Selection.SelectedObjects.SingleSelectedObject as ConveyorObjectPrototype;
                if (!prototype.Placed)
                    return null;
                else
                    return prototype.ConveyorObject;
            } else if (Selection.SelectedObjects.SingleSelectedObject is ConveyorObject) {
                return Selection.SelectedObjects.SingleSelectedObject as ConveyorObject;
            }
            return null;
        }

        /// <summary>
        /// Returns null as soon as any selected item is not a prototype, so the remove button is
        /// not enabled by its handler for mixed selections.
        /// </summary>
        static IEnumerable<ConveyorObjectPrototype> GetConveyorObjectsFromSelection() {
            if (Selection.SelectedObjects.All(obj => obj is ConveyorObjectPrototype))
                return Selection.SelectedObjects.Cast<ConveyorObjectPrototype>().ToList();
            else
                return null;
        }
    }
}
