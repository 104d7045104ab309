/*
 * Hosts the WPF stopwatch control in a dockable tool window whose data context is a new
 * VmStopwatch. The static Show reuses any existing StopwatchWindow, making it visible and active,
 * and otherwise creates one docked on the right. Closing the window disposes the view model so it
 * stops handling project and simulator events.
 */
using System;
using System.Linq;
using System.Windows.Forms.Integration;
using ABB.Robotics.RobotStudio.Environment;

namespace RobotStudio.UI.Simulation.Stopwatch
{
    class StopwatchWindow : ToolWindow
    {
        private ElementHost _elemHost;
        private StopwatchControl _control;
        private VmStopwatch _viewModel;

        public StopwatchWindow()
            : base("Stopwatch")
        {
            CloseButtonBehavior = CloseButtonBehavior.Hide;
            _control = new StopwatchControl();
            _viewModel = new VmStopwatch();
            _control.DataContext = _viewModel;
            _elemHost = new ElementHost()
            {
                BackColor = UIEnvironment.VisualStyle.GetThemeColor(
                    ThemeColor.ControlBackgroundColor),
                Child = _control
            };
            Caption = SimulationResource.StopwatchWindowCaption;
            Control = _elemHost;
            Closed += StopwatchWindow_Closed;
            // Not shown on tabs by default; only the "Simulation" tab shows it.
            DefaultTabVisibility = false;
            SetTabVisibility("Simulation", true);
        }

        /// <summary>
        /// Dispose removes the view model's event handlers; the field is then set to null.
        /// </summary>
        void StopwatchWindow_Closed(object sender, EventArgs e)
        {
            _viewModel.Dispose();
            _viewModel = null;
        }

        public static void Show()
        {
            // At most one stopwatch window is created this way; an existing one is brought forward
            // instead.
            var wnd = (from w in UIEnvironment.Windows.OfType<StopwatchWindow>()
                       select w).FirstOrDefault();

            if (wnd != null)
            {
                wnd.Visible = true;
                Window.ActiveWindow = wnd;
            }
            else
            {
                wnd = new StopwatchWindow();
                wnd.PreferredSize = new System.Drawing.Size(200, 600);
                UIEnvironment.Windows.AddDockedOrTabbed(wnd,
                    System.Windows.Forms.DockStyle.Right);
            }
        }
    }
}
