/*
 * Sends a message payload to a named topic on a named bus instance, and the worker calls Init on
 * every tick before publishing.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace Sysato.Module.CapMessage.Api;

public interface IMessagePublisher
{
    Task PublishAsync(string instance, string topicName, string messagePayload);
    void Publish(string instance, string topicName, string messagePayload);
    void Init(string instance, IConfigurationSection configurationSection);
}
