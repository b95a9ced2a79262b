/*
 * Hosts the sender workers, with CapMessageApiSetup calling the static Add once for each cap
 * instance section. When the host runs this service, it turns each stored section into a worker
 * and starts that worker's timer. Stopping the host stops the workers one after another.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Sysato.Module.CapMessage.Api;

public class SendCapMessageHostedService : BackgroundService
{
    /// <summary>
    /// Static, so sections can be stored before the service is constructed, and shared by every
    /// instance of this class.
    /// </summary>
    private static List<IConfigurationSection> _configurationSections = new();
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger _logger;
    private List<CapMessageSenderWorker> _workers = new();

    public SendCapMessageHostedService(IServiceProvider serviceProvider, ILogger<SendCapMessageHostedService> logger)
    {
        _serviceProvider = serviceProvider;
        _logger = logger;
    }

    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        foreach (var config in _configurationSections)
        {
            var instance = config["name"];
            var type = config.GetSection("picker").GetValue<string>("type","");
            var inputCfg = config.GetSection("picker");
            var outputType = config.GetSection("publisher").GetValue<string>("type","");
            var outputConfig = config.GetSection("publisher");
            var worker = new CapMessageSenderWorker(instance, type, inputCfg, outputType, outputConfig, _serviceProvider, _logger);
            _workers.Add(worker);
            _logger.LogInformation($"添加配置 {instance} picker = {type}, output = {outputType}");
        }

        foreach (var sender in _workers)
        {
            sender.Start();
        }

        // Returns at once, and the workers' timers carry on the polling after this method exits.
        return Task.CompletedTask;
    }

    public override Task StopAsync(CancellationToken cancellationToken)
    {
        // Each Stop blocks for about 200 ms, so shutdown takes roughly that long multiplied by the
        // number of workers.
        foreach (var sender in _workers)
        {
            sender.Stop();
        }

        return Task.CompletedTask;
    }

    public static void Add(IConfigurationSection configurationSection)
    {
        _configurationSections.Add(configurationSection);
    }
}
