// Stand-in for the ControlX controller service and its MQTT broker, used for running and testing the client.
// One area of the simulated controller (state, history, project, groups, ...). ControllerHost starts each one after
// the shared connection is up; StartAsync subscribes the area's command topics and publishes its retained state.
// An area with a background loop also implements IAsyncDisposable; the host disposes it after ControllerLink.Stop().
namespace ControlXController;

public interface IControllerComponent
{
    Task StartAsync();
}
