using System.Reactive.Linq;
using Avalonia.Media;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Talneto.ControlX.UIClient.ViewModels.Sections.ServiceMode;

/// <summary>
/// Settings of the by-channel task: a fixture profile (its channels, one slider each) and a colour
/// that sets the profile's R, G and B channels. Any change calls <see cref="OnSettingsChanged"/>.
/// </summary>
public abstract partial class ByChannelTaskSettingsViewModel : ServiceTaskViewModel
{
    /// <summary>The fixture profiles: a name and the names of its channels in DMX order.</summary>
    public IReadOnlyList<FixtureProfile> Items { get; } =
    [
        new("RGB", ["R", "G", "B"]),
        new("RGBW", ["R", "G", "B", "W"]),
        new("RGBA", ["R", "G", "B", "A"]),
        new("RGBWAUV", ["R", "G", "B", "W", "A", "UV"]),
        new("Dimmer RGB", ["Dimmer", "R", "G", "B"]),
        new("Dimmer", ["Dimmer"]),
    ];

    [Reactive] private FixtureProfile _current;
    [Reactive] private IReadOnlyList<ChannelItem> _channels = [];
    [Reactive] private Color _color = Colors.Black;

    protected ByChannelTaskSettingsViewModel(ServiceModeUniverse serviceModeUniverse)
        : base(serviceModeUniverse)
    {
        _current = Items[0];

        this.WhenAnyValue(viewModel => viewModel.Current)
            .Subscribe(profile => Channels = profile.Channels.Select(name => new ChannelItem { Name = name }).ToArray());

        this.WhenAnyValue(viewModel => viewModel.Color)
            .Subscribe(color =>
            {
                foreach (var channel in Channels)
                {
                    channel.Value = channel.Name switch
                    {
                        "R" => color.R,
                        "G" => color.G,
                        "B" => color.B,
                        _ => channel.Value
                    };
                }
            });

        // A new profile, a slider or the range: the frame is rebuilt and sent.
        Observable.Switch(this.WhenAnyValue(viewModel => viewModel.Channels)
                .Select(channels => channels.Select(channel => channel.WhenAnyValue(item => item.Value)).Merge()))
            .Select(_ => 0)
            .Merge(this.WhenAnyValue(viewModel => viewModel.RangeStart, viewModel => viewModel.RangeLenght).Select(_ => 0))
            .Subscribe(_ => OnSettingsChanged());
    }

    protected abstract void OnSettingsChanged();
}

public record FixtureProfile(string Name, IReadOnlyList<string> Channels)
{
    public override string ToString() => Name;
}

public partial class ChannelItem : ViewModelBase
{
    [Reactive] private string _name = string.Empty;
    [Reactive] private int _value;
    [Reactive] private bool _isEnabled = true;
}
