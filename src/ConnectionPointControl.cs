/*
 * Holds a WinForms control for editing one conveyor connection: the connection point on the belt,
 * the minimum and maximum work-area distances, the start-window width, and whether base frames
 * follow the station or the controller layout. UpdateContent stores the conveyor and mechanical
 * unit, then RedrawContent validates controller state and loads values from the controller
 * configuration. Later ControllerStateChanged events either reload those values or only
 * revalidate. Entering or changing a numeric box redraws temporary station graphics along the
 * belt. ApplyAsync writes the edited values into a ConveyorConnection, pushes them to the
 * controller, and restarts it when that is needed.
 */
namespace RobotStudio.UI.Simulation
{
	using ABB.Robotics.Math;
	using ABB.Robotics.RobotStudio;
	using ABB.Robotics.RobotStudio.Stations;
	using ABB.Robotics.RobotStudio.Stations.Forms;
	using API.Internal;
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Globalization;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Windows.Forms;

	internal class ConnectionPointControl : UserControl
	{
		#region Properties

		public bool AlignTaskFrame => checkBoxAlignTaskFrame.Checked;

		/// <summary>
		/// Used both as the connection's TravelOffset in ApplyAsync and as the belt position where
		/// UpdateGfx anchors its graphics.
		/// </summary>
		public double ConnectionPoint => numericConnectionPoint.Value;

		public double MaxDistance => numericMaxDist.Value;

		public double MinDistance => numericMinDist.Value;

		public double StartWindowWidth => numericStartWindowWidth.Value;

		/// <summary>
		/// Reads the same radio button that ApplyAsync tests to choose between updating the station
		/// base frame and aligning the system layout.
		/// </summary>
		public bool UseStationLayout => radioStation.Checked;

		private Conveyor Conveyor { get; set; } = null;

		private RsMechanicalUnit MechanicalUnit { get; set; } = null;

		/// <summary>
		/// Set by UpdateContent and cleared only when RedrawContent finishes loading every value.
		/// If the controller is not in a valid state at UpdateContent time, RedrawContent returns
		/// early and the flag stays true. A later state change to MotorsOff then triggers a full
		/// reload instead of a plain revalidation.
		/// </summary>
		private bool RefreshValuesFromController { get; set; } = false;

		#endregion Properties

		#region Constructors

		public ConnectionPointControl()
		{
			this.InitializeComponent();
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Order matters here. The connection is first refreshed from the controller, then the four
		/// edited fields overwrite it, and only then is it compared with the controller setup.
		/// </summary>
		public async Task ApplyAsync(ConveyorConnection cnvConnection)
		{
			ApiServices.Conveyor.UpdateConnectionFromController(cnvConnection);

			cnvConnection.MaximumDistance = this.MaxDistance;
			cnvConnection.MinimumDistance = this.MinDistance;
			cnvConnection.StartWindowWidth = this.StartWindowWidth;
			cnvConnection.TravelOffset = this.ConnectionPoint;

			// True when the controller setup no longer matches the edited connection, so the
			// controller configuration must be rewritten.
			var setupDiff = !ApiServices.Conveyor.IsSetupUpdated(cnvConnection);
			if (setupDiff)
			{
				await ApiServices.Conveyor.UpdateControllerFromConnection(cnvConnection);
			}

			// In station mode the base frame is updated, and aligned to the task frame if the
			// checkbox is set. Otherwise the system layout is aligned to the connection. Either
			// call reports whether it changed something.
			bool doAddTf =
				radioStation.Checked
				? await ABBInternal.Controller.TaskFrameServices.UpdateConveyorConnectionBaseFrameAsync(cnvConnection, false, this.AlignTaskFrame)
				: await ABBInternal.Controller.TaskFrameServices.AlignSystemLayoutToConveyorConnection(cnvConnection, false, false);

			// One restart covers both a configuration write and a base-frame change.
			bool controllerNeedsRsRestart = doAddTf || setupDiff;
			if (controllerNeedsRsRestart)
			{
				// Close the VFP before the controller is restarted
				await Controller.Commands.VirtualFlexPendant.CloseVFP(cnvConnection.Irc5Controller.SystemId, true);

				await ABBInternal.Controller.StationVirtualControllerManager.RestartController(cnvConnection.Irc5Controller);
			}
		}

		/// <summary>
		/// Both arguments may be null. ValidateInput then fails and the control is disabled.
		/// </summary>
		public void UpdateContent(Conveyor conveyor = null, RsMechanicalUnit mechUnit = null)
		{
			this.RefreshValuesFromController = true;
			this.Conveyor = conveyor;
			this.MechanicalUnit = mechUnit;

			// A unit with no task cannot be set up, so the connection point and base-frame group
			// are disabled and an error is shown. The else branch clears every error on
			// errorProvider2.
			if (this.MechanicalUnit != null && MechanicalUnit.GetTask() == null)
			{
				this.numericConnectionPoint.Enabled = this.groupBoxBaseFrames.Enabled = false;
				this.errorProvider2.SetIconAlignment(this.groupBoxBaseFrames, ErrorIconAlignment.TopRight);
				this.errorProvider2.SetIconPadding(this.groupBoxBaseFrames, -20);
				this.errorProvider2.SetError(this.groupBoxBaseFrames, string.Format(SimulationResource.ErrorMechUnitNoTaskNoSetup, this.MechanicalUnit.Name));
			}
			else
			{
				this.numericConnectionPoint.Enabled = this.groupBoxBaseFrames.Enabled = true;
				this.errorProvider2.Clear();
			}

			this.UpdateAlignToTaskFrameState();
			this.RedrawContent();
		}

		/// <summary>
		/// Enabled always mirrors ValidateInput. A null config returns with the control enabled but
		/// the values not loaded, and RefreshValuesFromController still set.
		/// </summary>
		private void RedrawContent()
		{
			this.Enabled = this.ValidateInput();
			if (this.Enabled == false)
			{
				return;
			}

			// Access stored parameters from the controller
			var cfg = Services.Controller.VcManager.GetConfigData(this.MechanicalUnit);
			if (cfg == null)
			{
				return;
			}

			Services.Controller.VcConfigurationData.CfgConveyor cfgCnvObj;
			if (!cfg.Conveyors.TryGetValue(this.MechanicalUnit.Name, out cfgCnvObj))
			{
				// Something is wrong!! No conveyor config data for Conveyor selected.
				this.Enabled = false;
				return;
			}

			// Calculate absolute belt position & connection point.
			Matrix4 mfGlobalTransformWRTWorld = this.MechanicalUnit.GetGlobalBaseFrameMatrix();
			// The initial connection point is the travel distance of the unit's base-frame origin
			// along the conveyor.
			double initConnPointPos = this.Conveyor.GetTravelDistance(mfGlobalTransformWRTWorld.Translation);
			// For absolute parameterization the point is clamped to [0, BeltRange]. For example,
			// with BeltRange 2, a travel distance of 2.5 becomes 2 and -0.3 becomes 0. Other types
			// keep the designer bounds of ±1e9.
			if (this.Conveyor.ConveyorParameterization.ParameterizationType == ConveyorParameterizationType.Absolute)
			{
				this.numericConnectionPoint.MinValue = 0;
				this.numericConnectionPoint.MaxValue = this.Conveyor.ConveyorParameterization.BeltRange;

				initConnPointPos = Math.Max(initConnPointPos, this.numericConnectionPoint.MinValue);
				initConnPointPos = Math.Min(initConnPointPos, this.numericConnectionPoint.MaxValue);
			}
			this.numericConnectionPoint.Value = initConnPointPos;

			// The config stores millimetres, so 1500 becomes 1.5 m.
			double maxDist = Convert.ToDouble(cfgCnvObj.MaxDist) / 1000;
			double minDist = Convert.ToDouble(cfgCnvObj.MinDist) / 1000;
			this.numericMaxDist.Value = maxDist;
			this.numericMinDist.Value = minDist;

			double startWinWidth = 0;
			// The found/not-found result is ignored here. The default 0.010 m is shown if nothing
			// is found.
			this.GetStartWinWidth(ref startWinWidth);

			this.numericStartWindowWidth.Value = startWinWidth;

			this.RefreshValuesFromController = false;
			this.UpdateGfx();
		}

		/// <summary>
		/// Returns true only when the parameter is located on the controller. The output starts at
		/// 0.010 m. If a matching EIO entry is found but its value is empty, the method returns
		/// true and keeps 0.010. In paint systems, falling back to the stored connection yields a
		/// width but still returns false, so ValidateInput shows its warning.
		/// </summary>
		private bool GetStartWinWidth(ref double startWinWidth)
		{
			startWinWidth = 0.010;
			bool parameterFound = false;
			var cfg = this.MechanicalUnit == null ? null : Services.Controller.VcManager.GetConfigData(this.MechanicalUnit);

			if (cfg != null)
			{
				var irc5 = (RsIrc5Controller)this.MechanicalUnit.Parent;

				if (!cfg.IsPaintSystem)
				{
					// ##############################
					// ##### Handle para via EIO ####
					// ##############################
					Services.Controller.VcConfigurationData.CfgConveyor cfgCnvObj; // config param of current Conveyor
					if (!cfg.Conveyors.TryGetValue(this.MechanicalUnit.Name, out cfgCnvObj))
					{
						// Something is wrong!! No conveyor config data for Conveyor selected.
						this.Enabled = false;
						return false;
					}

					// Picks EIO commands whose unit matches the conveyor's unit, ignoring case,
					// and takes the first whose type starts with "StartWinWidth". Its value is
					// parsed with invariant culture, so "25" becomes 0.025 m.
					var query = cfg.EioCommands.Where(e => e.Unit.Equals(cfgCnvObj.Unit, StringComparison.OrdinalIgnoreCase));
					var paramStartWinWidth = query.FirstOrDefault(c => c.Type.StartsWith("StartWinWidth"));

					parameterFound = paramStartWinWidth != null;
					if (parameterFound && !String.IsNullOrEmpty(paramStartWinWidth.Value))
					{
						startWinWidth = Convert.ToDouble(paramStartWinWidth.Value, CultureInfo.InvariantCulture) / 1000;
					}
				}
				else
				{
					// ##############################
					// ####  Handle paint para PIB ##
					// ##############################
					// try to load pib param file from controller
					var para = Services.Controller.ConveyorPibFileParameters.LoadFromController(irc5);
					if (para != null)
					{
						startWinWidth = para.StWndWidth / 1000; // convert from mm to meter
						parameterFound = true;
					}
					else
					{
						// fallback to the stored conveyor connection
						var tmpCnvConn = ApiServices.Conveyor.GetConnection(irc5, this.MechanicalUnit.Name);
						if (tmpCnvConn != null)
						{
							startWinWidth = tmpCnvConn.StartWindowWidth; // this is already in meter
						}
					}
				}
			}

			return parameterFound;
		}

		/// <summary>
		/// Clears the warning first so that an early false return does not leave a stale warning. A
		/// missing start-window parameter only adds a warning; validation still returns true.
		/// </summary>
		private bool ValidateInput()
		{
			this.errorProvider1.SetError(this.groupBoxConnectionWindow, string.Empty);

			if (Project.ActiveProject == null)
			{
				return false;
			}

			if (this.MechanicalUnit == null)
			{
				return false;
			}

			if (this.Conveyor == null)
			{
				return false;
			}

			var irc5 = (RsIrc5Controller)this.MechanicalUnit.Parent;
			// Only RunningRMMD and MotorsOff count as valid controller states.
			if (irc5.SystemState != SystemState.RunningRMMD && irc5.SystemState != SystemState.MotorsOff)
			{
				return false;
			}

			// ###################################################################
			// ######## Validation of StartWinWidth Paint parameter   ############
			// ###################################################################
			double startWinWidth = 0;
			bool missingParameters = !this.GetStartWinWidth(ref startWinWidth);
			string paintWarning = missingParameters ? SimulationResource.CnvPaintParamsWarning : String.Empty;
			this.errorProvider1.SetError(this.groupBoxConnectionWindow, paintWarning);

			// ###################################################################
			return true;
		}

		/// <summary>
		/// A padding of -20 pulls each warning icon inside the group box's top-right corner. The
		/// static event subscribed here is removed in Dispose.
		/// </summary>
		private void ConnectionPointControl_Load(object sender, EventArgs e)
		{
			this.errorProvider1.Icon = System.Drawing.Icon.FromHandle(ABBInternal.GUISupport.Images.Warning.GetHicon());
			this.errorProvider1.SetIconAlignment(this.groupBoxConnectionWindow, ErrorIconAlignment.TopRight);
			this.errorProvider1.SetIconPadding(this.groupBoxConnectionWindow, -20);
			this.errorProvider2.Icon = System.Drawing.Icon.FromHandle(ABBInternal.GUISupport.Images.Warning.GetHicon());

			this.RedirectTooltip(this.numericConnectionPoint);
			this.RedirectTooltip(this.numericMaxDist);
			this.RedirectTooltip(this.numericMinDist);
			this.RedirectTooltip(this.numericStartWindowWidth);

			// Controller state changes either reload or revalidate the control, depending on
			// RefreshValuesFromController.
			ControllerHelper.ControllerStateChanged += this.ControllerHelper_ControllerStateChanged;
		}

		private void ControllerHelper_ControllerStateChanged(object sender, EventArgs e)
		{
			if (this.RefreshValuesFromController)
			{
				this.RedrawContent();
				return;
			}

			this.Enabled = this.ValidateInput();
		}

		/// <summary>
		/// If the sender is not a NumericTextBox, _focus becomes null and no measurement graphics
		/// are drawn.
		/// </summary>
		private void numericBox_Enter(object sender, EventArgs e)
		{
			this._focus = sender as NumericTextBox;
			this.UpdateGfx();
		}

		/// <summary>
		/// Leaving a box does nothing, so _focus keeps the last entered box and its graphics remain
		/// until the next redraw.
		/// </summary>
		private void numericBox_Leave(object sender, EventArgs e)
		{
		}

		private void numericBox_ValueChanged(object sender, EventArgs e)
		{
			this.UpdateGfx();
		}

		private void radioStation_CheckedChanged(object sender, EventArgs e)
		{
			this.checkBoxAlignTaskFrame.Enabled = this.radioStation.Checked;
		}

		/// <summary>
		/// Copies the tooltip to the inner text box so the same text shows over the editable area.
		/// </summary>
		private void RedirectTooltip(NumericTextBox numControl)
		{
			string tooltip = this.toolTip.GetToolTip(numControl);
			this.toolTip.SetToolTip(numControl.InnerTextBox, tooltip);
		}

		/// <summary>
		/// The checkbox is set when the unit's base frame equals identity within the tolerances
		/// passed.
		/// </summary>
		private void UpdateAlignToTaskFrameState()
		{
			// Update togglebutton with base frame
			if (this.MechanicalUnit != null)
			{
				this.checkBoxAlignTaskFrame.Checked = Services.Controller.VcManager.AreEqual(this.MechanicalUnit.BaseFrame.Matrix, Matrix4.Identity, false, 0.001, 1e-05);
			}
		}

		/// <summary>
		/// When the connection-point box has focus, text and a plane sit at the connection point,
		/// with an arrow from belt position 0. For the other boxes the graphics are offset along
		/// the belt frame's local X by the box value. For example, a connection point of 1.0 and
		/// MinDist -0.2 put the plane 0.2 before the point.
		/// </summary>
		private void UpdateGfx()
		{
			// Remove old temp graphics...
			this.RemoveGfx();

			// Draw projection points on belt.
			if (this.Conveyor != null)
			{
				Matrix4 frame = this.Conveyor.GetGlobalBeltFrame(this.ConnectionPoint);

				if (this._focus != null)
				{
					double distance = this._focus.Value;

					// Get projection frame to draw Max/MinDist gfx.
					Matrix4 gfxFrame;
					if (this._focus == this.numericConnectionPoint)
					{
						gfxFrame = frame;
						frame = this.Conveyor.GetGlobalBeltFrame(0);
					}
					else
					{
						gfxFrame = frame * new Matrix4(new Vector3(distance, 0, 0));
					}

					// Draw dist text.
					var graphic = Station.ActiveStation.TemporaryGraphics.DrawText(gfxFrame.Translation, this._focus.LabelText);
					graphic.Topmost = true;
					this._tmpGfx.Add(graphic);

					// Draw dist arrow.
					if (distance != 0)
					{
						// The arrow head is 40% of the distance, capped at 0.06. A distance of 0.1
						// gives 0.04, and 0.5 gives 0.06.
						double arrowLength = Math.Min(0.06, (Math.Abs(distance) * 0.4));
						var pfGraphic = Station.ActiveStation.TemporaryGraphics.DrawArrow(gfxFrame.Translation, frame.Translation, arrowLength, 3, Color.Cyan);
						pfGraphic.Topmost = true;
						this._tmpGfx.Add(pfGraphic);
					}

					// Draw plane at the distance.
					double planeSize = 0.5;
					// A 0.5 square in the frame's local Y-Z plane, centred in Y and drawn
					// semi-transparent with alpha 92.
					var planeGraphic = Station.ActiveStation.TemporaryGraphics.DrawSurfaceRectangle(
						gfxFrame.MultiplyPoint(new Vector3(0, planeSize * -0.5, 0)),
						gfxFrame.MultiplyVector(new Vector3(0, planeSize, 0)),
						gfxFrame.MultiplyVector(new Vector3(0, 0, planeSize)),
						Color.FromArgb(92, Color.Cyan));
					this._tmpGfx.Add(planeGraphic);
				}
			}
		}

		/// <summary>
		/// Deletes every graphic this control drew and empties the list, so redraws never stack.
		/// </summary>
		private void RemoveGfx()
		{
			foreach (var item in this._tmpGfx)
			{
				item.Delete();
			}

			this._tmpGfx.Clear();
		}

		#endregion Methods

		#region Disposable members

		/// <summary>
		/// Unsubscribing from the static event stops it from keeping this control alive and from
		/// calling into it after disposal. The temporary graphics are also removed from the
		/// station.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			ControllerHelper.ControllerStateChanged -= this.ControllerHelper_ControllerStateChanged;
			this.RemoveGfx();

			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion Disposable members

		#region Designer

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionPointControl));
			System.Windows.Forms.Panel panelBottom;
			System.Windows.Forms.GroupBox groupBoxWorkArea;
			System.Windows.Forms.RadioButton radioController;
			this.groupBoxBaseFrames = new System.Windows.Forms.GroupBox();
			this.checkBoxAlignTaskFrame = new System.Windows.Forms.CheckBox();
			this.radioStation = new System.Windows.Forms.RadioButton();
			this.groupBoxConnectionWindow = new System.Windows.Forms.GroupBox();
			this.numericStartWindowWidth = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
			this.numericMaxDist = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
			this.numericMinDist = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			this.numericConnectionPoint = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.errorProvider2 = new System.Windows.Forms.ErrorProvider(this.components);
			panelBottom = new System.Windows.Forms.Panel();
			radioController = new System.Windows.Forms.RadioButton();
			groupBoxWorkArea = new System.Windows.Forms.GroupBox();
			panelBottom.SuspendLayout();
			this.groupBoxBaseFrames.SuspendLayout();
			this.groupBoxConnectionWindow.SuspendLayout();
			groupBoxWorkArea.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider2)).BeginInit();
			this.SuspendLayout();
			// 
			// panelBottom
			// 
			panelBottom.Controls.Add(this.groupBoxBaseFrames);
			panelBottom.Controls.Add(this.groupBoxConnectionWindow);
			panelBottom.Controls.Add(groupBoxWorkArea);
			resources.ApplyResources(panelBottom, "panelBottom");
			panelBottom.Name = "panelBottom";
			// 
			// groupBoxBaseFrames
			// 
			resources.ApplyResources(this.groupBoxBaseFrames, "groupBoxBaseFrames");
			this.groupBoxBaseFrames.Controls.Add(this.checkBoxAlignTaskFrame);
			this.groupBoxBaseFrames.Controls.Add(radioController);
			this.groupBoxBaseFrames.Controls.Add(this.radioStation);
			this.groupBoxBaseFrames.Name = "groupBoxBaseFrames";
			this.groupBoxBaseFrames.TabStop = false;
			// 
			// checkBoxAlignTaskFrame
			// 
			resources.ApplyResources(this.checkBoxAlignTaskFrame, "checkBoxAlignTaskFrame");
			this.checkBoxAlignTaskFrame.Name = "checkBoxAlignTaskFrame";
			this.toolTip.SetToolTip(this.checkBoxAlignTaskFrame, resources.GetString("checkBoxAlignTaskFrame.ToolTip"));
			this.checkBoxAlignTaskFrame.UseVisualStyleBackColor = true;
			// 
			// radioController
			// 
			resources.ApplyResources(radioController, "radioController");
			radioController.Name = "radioController";
			this.toolTip.SetToolTip(radioController, resources.GetString("radioController.ToolTip"));
			radioController.UseVisualStyleBackColor = true;
			// 
			// radioStation
			// 
			resources.ApplyResources(this.radioStation, "radioStation");
			this.radioStation.Checked = true;
			this.radioStation.Name = "radioStation";
			this.radioStation.TabStop = true;
			this.toolTip.SetToolTip(this.radioStation, resources.GetString("radioStation.ToolTip"));
			this.radioStation.UseVisualStyleBackColor = true;
			this.radioStation.CheckedChanged += new System.EventHandler(this.radioStation_CheckedChanged);
			// 
			// groupBoxConnectionWindow
			// 
			resources.ApplyResources(this.groupBoxConnectionWindow, "groupBoxConnectionWindow");
			this.groupBoxConnectionWindow.Controls.Add(this.numericStartWindowWidth);
			this.groupBoxConnectionWindow.Name = "groupBoxConnectionWindow";
			this.groupBoxConnectionWindow.TabStop = false;
			// 
			// numericStartWindowWidth
			// 
			resources.ApplyResources(this.numericStartWindowWidth, "numericStartWindowWidth");
			this.numericStartWindowWidth.ErrorProviderControl = null;
			this.numericStartWindowWidth.MaxValue = 1000000000D;
			this.numericStartWindowWidth.MinValue = 0D;
			this.numericStartWindowWidth.Name = "numericStartWindowWidth";
			this.numericStartWindowWidth.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
			this.numericStartWindowWidth.ReadOnly = false;
			this.numericStartWindowWidth.ShowLabel = true;
			this.numericStartWindowWidth.StepSize = 1D;
			this.toolTip.SetToolTip(this.numericStartWindowWidth, resources.GetString("numericStartWindowWidth.ToolTip"));
			this.numericStartWindowWidth.UserEdited = false;
			this.numericStartWindowWidth.Value = 0D;
			this.numericStartWindowWidth.ValueChanged += new System.EventHandler(this.numericBox_ValueChanged);
			this.numericStartWindowWidth.Enter += new System.EventHandler(this.numericBox_Enter);
			this.numericStartWindowWidth.Leave += new System.EventHandler(this.numericBox_Leave);
			// 
			// groupBoxWorkArea
			// 
			resources.ApplyResources(groupBoxWorkArea, "groupBoxWorkArea");
			groupBoxWorkArea.Controls.Add(this.numericMaxDist);
			groupBoxWorkArea.Controls.Add(this.numericMinDist);
			groupBoxWorkArea.Name = "groupBoxWorkArea";
			groupBoxWorkArea.TabStop = false;
			// 
			// numericMaxDist
			// 
			resources.ApplyResources(this.numericMaxDist, "numericMaxDist");
			this.numericMaxDist.ErrorProviderControl = null;
			this.numericMaxDist.MaxValue = 1000000000D;
			this.numericMaxDist.MinValue = -1000000000D;
			this.numericMaxDist.Name = "numericMaxDist";
			this.numericMaxDist.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
			this.numericMaxDist.ReadOnly = false;
			this.numericMaxDist.ShowLabel = true;
			this.numericMaxDist.StepSize = 1D;
			this.toolTip.SetToolTip(this.numericMaxDist, resources.GetString("numericMaxDist.ToolTip"));
			this.numericMaxDist.UserEdited = false;
			this.numericMaxDist.Value = 0D;
			this.numericMaxDist.ValueChanged += new System.EventHandler(this.numericBox_ValueChanged);
			this.numericMaxDist.Enter += new System.EventHandler(this.numericBox_Enter);
			this.numericMaxDist.Leave += new System.EventHandler(this.numericBox_Leave);
			// 
			// numericMinDist
			// 
			resources.ApplyResources(this.numericMinDist, "numericMinDist");
			this.numericMinDist.ErrorProviderControl = null;
			this.numericMinDist.MaxValue = 1000000000D;
			this.numericMinDist.MinValue = -1000000000D;
			this.numericMinDist.Name = "numericMinDist";
			this.numericMinDist.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
			this.numericMinDist.ReadOnly = false;
			this.numericMinDist.ShowLabel = true;
			this.numericMinDist.StepSize = 1D;
			this.toolTip.SetToolTip(this.numericMinDist, resources.GetString("numericMinDist.ToolTip"));
			this.numericMinDist.UserEdited = false;
			this.numericMinDist.Value = 0D;
			this.numericMinDist.ValueChanged += new System.EventHandler(this.numericBox_ValueChanged);
			this.numericMinDist.Enter += new System.EventHandler(this.numericBox_Enter);
			this.numericMinDist.Leave += new System.EventHandler(this.numericBox_Leave);
			// 
			// errorProvider1
			// 
			this.errorProvider1.ContainerControl = this;
			// 
			// numericConnectionPoint
			// 
			resources.ApplyResources(this.numericConnectionPoint, "numericConnectionPoint");
			this.numericConnectionPoint.ErrorProviderControl = null;
			this.numericConnectionPoint.MaxValue = 1000000000D;
			this.numericConnectionPoint.MinValue = -1000000000D;
			this.numericConnectionPoint.Name = "numericConnectionPoint";
			this.numericConnectionPoint.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
			this.numericConnectionPoint.ReadOnly = false;
			this.numericConnectionPoint.ShowLabel = true;
			this.numericConnectionPoint.StepSize = 1D;
			this.toolTip.SetToolTip(this.numericConnectionPoint, resources.GetString("numericConnectionPoint.ToolTip"));
			this.numericConnectionPoint.UserEdited = false;
			this.numericConnectionPoint.Value = 0D;
			this.numericConnectionPoint.ValueChanged += new System.EventHandler(this.numericBox_ValueChanged);
			this.numericConnectionPoint.Enter += new System.EventHandler(this.numericBox_Enter);
			this.numericConnectionPoint.Leave += new System.EventHandler(this.numericBox_Leave);
			// 
			// errorProvider2
			// 
			this.errorProvider2.ContainerControl = this;
			// 
			// ConnectionPointControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(panelBottom);
			this.Controls.Add(this.numericConnectionPoint);
			this.Name = "ConnectionPointControl";
			this.Load += new System.EventHandler(this.ConnectionPointControl_Load);
			panelBottom.ResumeLayout(false);
			this.groupBoxBaseFrames.ResumeLayout(false);
			this.groupBoxConnectionWindow.ResumeLayout(false);
			groupBoxWorkArea.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider2)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion Designer

		#region Fields

		/// <summary>
		/// The numeric box last entered. UpdateGfx draws measurement graphics only for this box.
		/// </summary>
		private NumericTextBox _focus = null;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Temporary graphics owned by this control, deleted by RemoveGfx.
		/// </summary>
		private List<TemporaryGraphic> _tmpGfx = new List<TemporaryGraphic>();
		private NumericTextBox numericConnectionPoint;
		private ErrorProvider errorProvider1;
		private NumericTextBox numericStartWindowWidth;
		private NumericTextBox numericMaxDist;
		private NumericTextBox numericMinDist;
		private ToolTip toolTip;
		private CheckBox checkBoxAlignTaskFrame;
		private RadioButton radioStation;
		private GroupBox groupBoxConnectionWindow;
		private ErrorProvider errorProvider2;
		private GroupBox groupBoxBaseFrames;

		#endregion Fields
	}
}
