/*
 * Forwards payloads to the Moonlit message bus, which uses the instance name registered by
 * CapMessageApiSetup to choose the RabbitMQ connection. The worker resolves this publisher from a
 * fresh scope on each tick and calls only the synchronous Publish.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Moonlit.DependencyInjection;
using Moonlit.Messaging;

namespace Sysato.Module.CapMessage.Api.MessagePublishers;

public class RabbitMQMessagePublisher : IMessagePublisher, IScopedDependency
{
    private readonly IMessageBus _messageBus;

    public RabbitMQMessagePublisher(IMessageBus messageBus)
    {
        _messageBus = messageBus;
    }

    public Task PublishAsync(string instance, string topicName, string messagePayload)
    {
        return _messageBus.PublishMessageAsync(instance, topicName, messagePayload);
    }

    public void Init(string instance, IConfigurationSection configurationSection)
    {
    }

    public void Publish(string instance, string topicName, string messagePayload)
    {
        _messageBus.PublishMessage(instance, topicName, messagePayload);
    }
}
