using System;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Moonlit.Boot;
using Moonlit.DependencyInjection;

namespace Sysato.Module.CapMessage.Api.Example;

/// <summary>
/// The start: does a boot host's part for the module, then relays until the host is stopped.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // appsettings.json is copied beside the program, so it is found from any working directory.
        var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { Args = args, ContentRootPath = AppContext.BaseDirectory });
        AddModule(builder.Services, builder.Configuration);
        builder.Build().Run();
    }

    /// <summary>
    /// Registers the module's classes by their own type with the lifetime their marker names, then
    /// runs the module's setup.
    /// </summary>
    public static void AddModule(IServiceCollection services, IConfiguration configuration)
    {
        foreach (var type in typeof(CapMessageApiSetup).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract))
        {
            if (typeof(ITransientDependency).IsAssignableFrom(type))
            {
                services.AddTransient(type);
            }
            else if (typeof(IScopedDependency).IsAssignableFrom(type))
            {
                services.AddScoped(type);
            }
        }

        new CapMessageApiSetup().Setup(new BootSetupContext(services, configuration));
    }
}

public record BootSetupContext(IServiceCollection Services, IConfiguration Configuration) : IBootSetupContext;
