// Stand-in for Moonlit.Messaging, which no registry serves: a message bus over named RabbitMQ
// instances that hands on to RabbitMQ.Client.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using RabbitMQ.Client;

namespace Moonlit.Messaging;

public interface IMessageBus
{
    void PublishMessage(string instance, string topicName, string payload);
    Task PublishMessageAsync(string instance, string topicName, string payload);
}

public class RabbitBuilder
{
    internal Dictionary<string, string> Instances { get; } = new();

    /// <summary>
    /// Keeps an amqp:// URI under the instance name.
    /// </summary>
    public RabbitBuilder AddInstance(string name, string connectionString)
    {
        Instances[name] = connectionString;
        return this;
    }
}

public static class RabbitServiceCollectionExtensions
{
    /// <summary>
    /// Runs configure at once, then registers one singleton IMessageBus over the instances it added.
    /// </summary>
    public static IServiceCollection AddRabbit(this IServiceCollection services, Action<RabbitBuilder> configure)
    {
        var builder = new RabbitBuilder();
        configure(builder);
        return services.AddSingleton<IMessageBus>(new RabbitMessageBus(builder.Instances));
    }
}

/// <summary>
/// Connects to each instance once and reuses the connection; publishes the payload as UTF-8 to a
/// durable fanout exchange named by the topic.
/// </summary>
public class RabbitMessageBus : IMessageBus
{
    private readonly Dictionary<string, string> _uris;
    private readonly Dictionary<string, IConnection> _connections = new();
    private readonly SemaphoreSlim _connecting = new(1, 1);

    public RabbitMessageBus(Dictionary<string, string> uris)
    {
        _uris = uris;
    }

    public void PublishMessage(string instance, string topicName, string payload)
    {
        PublishMessageAsync(instance, topicName, payload).GetAwaiter().GetResult();
    }

    public async Task PublishMessageAsync(string instance, string topicName, string payload)
    {
        var connection = await GetConnectionAsync(instance);
        await using var channel = await connection.CreateChannelAsync();
        await channel.ExchangeDeclareAsync(topicName, ExchangeType.Fanout, durable: true);
        await channel.BasicPublishAsync(topicName, "", Encoding.UTF8.GetBytes(payload));
    }

    private async Task<IConnection> GetConnectionAsync(string instance)
    {
        if (!_uris.TryGetValue(instance, out var uri))
        {
            throw new ArgumentException("rabbit instance not added: " + instance, nameof(instance));
        }

        await _connecting.WaitAsync();
        try
        {
            if (!_connections.TryGetValue(instance, out var connection))
            {
                connection = await new ConnectionFactory { Uri = new Uri(uri) }.CreateConnectionAsync();
                _connections[instance] = connection;
            }
            return connection;
        }
        finally
        {
            _connecting.Release();
        }
    }
}
