/*
 * Reads each child of the cap configuration section and registers a RabbitMQ bus instance under
 * that child's name, using its publisher connection string. It then hands the whole child section
 * to SendCapMessageHostedService, which later builds one sender worker from it.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Moonlit.Boot;
using Moonlit.Messaging;

namespace Sysato.Module.CapMessage.Api;

public class CapMessageApiSetup : IApplicationSetup
{
    public void Setup(IBootSetupContext builder)
    {
        var services = builder.Services;
        var configuration = builder.Configuration;

        services.AddRabbit(b =>
        {
            var instances = configuration.GetSection("cap").GetChildren();
            foreach (var instance in instances)
            {
                var instanceName = instance.GetValue<string>("name", "");

                var publisherCfg = instance.GetSection("publisher");
                var publisherType = publisherCfg.GetValue<string>("type", "");
                // Only the rabbitmq type is accepted, and a missing type defaults to empty and
                // throws like any other unsupported value.
                if (publisherType == "rabbitmq")
                {
                    b.AddInstance(instanceName, publisherCfg.GetValue<string>("connectionString", null));
                }
                else
                {
                    throw new NotImplementedException("not support " + publisherType);
                }

                SendCapMessageHostedService.Add(instance);
            }
        });

        services.AddHostedService<SendCapMessageHostedService>();
    }
}
