// The start: the stand-in host window opens a station and the simulation module is loaded into it.
using System;
using System.IO;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using RobotStudio.UI.Simulation;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        var window = new HostWindow();
        InitSimulationCommands.InitializeFree();
        InitSimulationCommands.InitializeFull();
        window.OpenStation(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "station.xml"));
        Application.Run(window);
    }
}
