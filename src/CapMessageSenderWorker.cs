/*
 * Runs one polling loop per configured instance, driven by a concurrent timer that fires every
 * 1000 ms. Each tick opens a fresh dependency-injection scope, resolves the picker and publisher
 * for the configured types, and initializes both with the instance name and their own
 * configuration sections. It then publishes each picked message and removes it from its source.
 * Any error is caught for that tick, so the next tick retries from the start.
 */
using System;
using System.Linq;
using System.Threading;
using Sysato.Module.CapMessage.Api.MessagePickers;
using Sysato.Module.CapMessage.Api.MessagePublishers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Moonlit.Timers;

namespace Sysato.Module.CapMessage.Api;

public class CapMessageSenderWorker
{
    private readonly string _instance;
    private readonly string _inputType;
    private readonly IConfigurationSection _inputConfig;
    private readonly string _outputType;
    private readonly IConfigurationSection _outputConfig;
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger _logger;
    private ConcurrentTimer _timer;
    /// <summary>
    /// Start sets this flag and Stop clears it, and it is checked before each message, so Stop
    /// takes effect in the middle of a batch.
    /// </summary>
    private bool _isEnabled;

    public CapMessageSenderWorker(string instance, string inputType, IConfigurationSection inputConfig, string outputType, IConfigurationSection outputConfig, IServiceProvider serviceProvider, ILogger logger)
    {
        _instance = instance;
        _inputType = inputType;
        _inputConfig = inputConfig;
        _outputType = outputType;
        _outputConfig = outputConfig;
        _serviceProvider = serviceProvider;
        _logger = logger;
    }

    public void Start()
    {
        _timer = new ConcurrentTimer(_logger, 1000);
        _timer.Interval = 1000;
        _timer.Elapsed += OnTimerElapsed;
        _timer.Start();
        _isEnabled = true;
    }

    private void OnWork()
    {
        // A new scope per tick gives the picker and publisher fresh scoped instances, which are
        // disposed when the tick ends.
        using var scope = _serviceProvider.CreateScope();
        var picker = GetMessagePicker(scope);
        picker.Init(_instance, _inputConfig);
        var publisher = GetPublisher(scope);
        publisher.Init(_instance, _outputConfig);

        var capMessages = picker.PickMessage().ToList();
        _logger.LogInformation($"retrive {capMessages.Count} message");

        if (!capMessages.Any())
        {
            return;
        }

        foreach (var capMessage in capMessages)
        {
            // After Stop, messages are neither published nor removed, so they stay in the table.
            if (_isEnabled)
            {
                // Publishing comes before removal, so if Publish throws, this message stays in
                // place and the rest of the batch waits for the next tick.
                publisher.Publish(_instance, capMessage.ExchangeName, capMessage.MessagePayload);

                picker.Remove(capMessage);
            }
        }
    }

    private IMessagePublisher GetPublisher(IServiceScope scope)
    {
        if (_outputType == "rabbitmq")
        {
            return scope.ServiceProvider.GetRequiredService<RabbitMQMessagePublisher>();
        }

        throw new NotImplementedException("不支持的 sender: " + _outputType);
    }

    private IMessagePicker GetMessagePicker(IServiceScope scope)
    {
        if (_inputType == "mysql")
        {
            return scope.ServiceProvider.GetRequiredService<MysqlMessagePicker>();
        }
        throw new NotImplementedException("不支持的 inputType: " + _inputType);
    }

    private void OnTimerElapsed(object sender, ConcurrentTimerElapsedEventArgs e)
    {
        try
        {
            OnWork();
        }
        catch (Exception ex)
        {
            // An unsupported type or a failing picker or publisher ends up here on every tick, so
            // the same error is logged repeatedly until the cause is corrected.
            Thread.Sleep(500);
            _logger.LogError(Constants.LogEventCheckCapConfig, ex, "发生错误");
        }
    }

    public void Stop()
    {
        _isEnabled = false;
        Thread.Sleep(200);
    }
}
