using Talneto.ControlX.UIClient.Service;

namespace Talneto.ControlX.UIClient.ViewModels.Sections.ServiceMode;

/// <summary>
/// The output of the service mode: the target universes and the task that is shown. Update sends
/// that task's frame to every target universe (ControlXService.SetServiceModeData); the
/// controller's echo (ServiceDataReceived) goes into the task's buffer. Without a task (the
/// section is closed) nothing is sent.
/// </summary>
public class ServiceModeUniverse : IDisposable
{
    private readonly ControlXService _service;
    private readonly IDisposable _dataSubscription;

    public ServiceModeUniverse(ControlXService service)
    {
        _service = service;
        // The echo arrives on an MQTT thread; the buffers it fills are bound by the views.
        _dataSubscription = UiEvents.OnUi<byte[]>(
            handler => service.ServiceDataReceived += handler,
            handler => service.ServiceDataReceived -= handler,
            data => Task?.SetBuffer(data));
    }

    /// <summary>The universes the frame goes to.</summary>
    public List<ushort> Universes { get; } = [];

    public ServiceTaskViewModel? Task { get; set; }

    /// <summary>Sends a dark frame.</summary>
    public void Clear()
    {
        if (Task != null)
        {
            Send(new byte[ServiceTaskViewModel.FrameSize]);
        }
    }

    public void Update()
    {
        if (Task != null)
        {
            Send(Task.GetBuffer());
        }
    }

    // The frame is serialized before the call returns, so the task may change it right after.
    private void Send(byte[] data) => _ = _service.SetServiceModeData([.. Universes], data);

    public void Dispose() => _dataSubscription.Dispose();
}
