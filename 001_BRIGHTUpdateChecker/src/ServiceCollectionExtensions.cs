using BRIGHT.UpdateChecker.Services;
using BRIGHT.UpdateChecker.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace BRIGHT.UpdateChecker;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the update checker: one IUpdateService for the host, and a new UpdateWindow with
    /// its view model each time ShowUpdateInfoWindow asks.
    /// </summary>
    public static IServiceCollection AddUpdateChecker(this IServiceCollection services)
    {
        services.AddSingleton<ITimerService, TimerService>();
        services.AddSingleton<IUpdateService, UpdateService>();
        services.AddTransient<UpdateViewModel>();
        services.AddTransient<UpdateWindow>();
        return services;
    }
}
