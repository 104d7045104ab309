using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.UI.Simulation;
using Xunit;

namespace Simulation.Tests
{
    public class SimulationControlTests
    {
        [Fact]
        public void PlayStepAndStopDriveTheSimulator()
        {
            Host.Open();
            Assert.True(Host.Button("SimulationPlay").Enabled);
            Host.Click("SimulationPlay");
            Assert.Equal(SimulationState.Running, Simulator.State);
            Host.Click("SimulationStep");
            Assert.Equal(SimulationState.Resumed, Simulator.State);
            Assert.Equal(SimulationResource.SimulationResume, Host.Button("SimulationPlay").Caption);
            Host.Click("SimulationPlay");
            Assert.Equal(SimulationState.Running, Simulator.State);
            Host.Click("SimulationStop");
            Assert.Equal(SimulationState.Stopped, Simulator.State);
        }
    }
}
