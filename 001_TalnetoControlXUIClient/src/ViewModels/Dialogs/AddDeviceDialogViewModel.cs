using System.Globalization;
using System.Net;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ReactiveUI.Validation.Extensions;

namespace Talneto.ControlX.UIClient.ViewModels.Dialogs;

/// <summary>
/// The add/edit device dialog: name, IP address, number of ports and the universe of each port.
/// Save is enabled while the address is a valid IPv4 address that no other device has and every
/// universe is a number or empty (no universe).
/// </summary>
public partial class AddDeviceDialogViewModel : ViewModelBase
{
    private readonly string[] _existingIpAddresses;

    [Reactive] public partial string Name { get; set; } = string.Empty;
    [Reactive] public partial string IpAddress { get; set; } = string.Empty;
    [Reactive] public partial int SelectedPortCount { get; set; }
    [Reactive] public partial PortViewModel[] Universes { get; set; } = [];

    public int[] PortCounts { get; } = [1, 2, 3, 4, 5, 6, 7, 8];

    /// <summary>
    /// With a device the dialog edits it: its fields are filled in and its own address does not
    /// count as already listed.
    /// </summary>
    public AddDeviceDialogViewModel(IEnumerable<string> existingIpAddresses, DeviceViewModel? device)
    {
        _existingIpAddresses = existingIpAddresses.Where(ip => ip != device?.IpAddress).ToArray();
        if (device is not null)
        {
            Name = device.Name;
            IpAddress = device.IpAddress;
            Universes = device.Universes
                .Select(p => new PortViewModel { Index = p.Index, Uid = p.Uid, EditUid = p.Uid?.ToString() ?? string.Empty })
                .ToArray();
        }
        SelectedPortCount = Universes.Length > 0 ? Universes.Length : 1;

        // Changing the count keeps the ports that stay and adds empty ones after them.
        this.WhenAnyValue(viewModel => viewModel.SelectedPortCount)
            .Subscribe(count => Universes = Enumerable.Range(1, count)
                .Select(i => i <= Universes.Length ? Universes[i - 1] : new PortViewModel { Index = i })
                .ToArray());

        this.ValidationRule(viewModel => viewModel.IpAddress,
            this.WhenAnyValue(viewModel => viewModel.IpAddress).Select(IsValidIp), "Incorrect IP address");
        this.ValidationRule(viewModel => viewModel.IpAddress,
            this.WhenAnyValue(viewModel => viewModel.IpAddress).Select(ip => !_existingIpAddresses.Contains(ip)),
            "The address is already on the list");
        // Re-checked whenever the port list or any port's text changes.
        this.ValidationRule(viewModel => viewModel.Universes,
            Observable.Switch(this.WhenAnyValue(viewModel => viewModel.Universes)
                .Select(ports => ports.Select(p => p.WhenAnyValue(x => x.EditUid)).Merge().Select(_ => AreUniversesValid(ports))
                    .StartWith(AreUniversesValid(ports)))),
            "A universe must be a number or empty");
    }

    /// <summary>Same rule as the inline edit: a parsable address of four dot-separated parts.</summary>
    private static bool IsValidIp(string ip) =>
        IPAddress.TryParse(ip, out _) && ip.Split('.', StringSplitOptions.RemoveEmptyEntries).Length == 4;

    private static bool AreUniversesValid(PortViewModel[] ports) =>
        ports.All(p => string.IsNullOrEmpty(p.EditUid) || int.TryParse(p.EditUid, NumberStyles.None, CultureInfo.InvariantCulture, out _));
}
