using Microsoft.Extensions.DependencyInjection;
using Talneto.ControlX.UIClient.Service.Interfaces;

namespace Talneto.ControlX.UIClient.Service.Extensions;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers one MqttClientService, reachable as itself and as IClientService. It needs
    /// ILoggerFactory and ILogger&lt;T&gt; (AddLogging).
    /// </summary>
    public static IServiceCollection AddMqttControlXClientService(this IServiceCollection services)
    {
        services.AddSingleton<MqttClientService>();
        services.AddSingleton<IClientService>(provider => provider.GetRequiredService<MqttClientService>());
        return services;
    }
}
