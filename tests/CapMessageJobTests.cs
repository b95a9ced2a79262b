using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using RabbitMQ.Client;
using Sysato.Module.CapMessage.Api.Example;
using Sysato.Module.CapMessage.Api.MessagePublishers;
using Xunit;
namespace Sysato.Module.CapMessage.Api.Tests;

using CapMessage = Sysato.Boot.Cap.EntityFrameworkCore.CapMessaging.CapMessage;

/// <summary>
/// One test a job, against the database and broker that .ci/services starts, with the start's own
/// appsettings.json. The tests of one class run one after another, so they never share the table.
/// </summary>
public class CapMessageJobTests
{
    private static readonly IConfiguration StartConfiguration = new ConfigurationBuilder()
        .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json")).Build();

    private static readonly IConfigurationSection Instance = StartConfiguration.GetSection("cap:0");

    [Fact]
    public async Task Relay_PublishesRowsInIdOrderToTheirExchangesThenDeletesThem()
    {
        await using var connection = await ConnectAsync();
        await using var channel = await connection.CreateChannelAsync();
        var queueA = await BindQueueAsync(channel, "cap-test-a");
        var queueB = await BindQueueAsync(channel, "cap-test-b");
        using var db = new CapMessageSqlDbContext(Instance["picker:connectionString"]);
        foreach (var (exchange, payload) in new[] { ("cap-test-a", "a1"), ("cap-test-b", "b1"), ("cap-test-a", "a2"), ("cap-test-b", "b2") })
        {
            db.Add(new CapMessage { ExchangeName = exchange, MessagePayload = payload });
            db.SaveChanges();
        }

        using var start = Process.Start(Path.Combine(AppContext.BaseDirectory, "Sysato.Module.CapMessage.Api.Example"));
        try
        {
            Assert.Equal(new[] { "a1", "a2" }, await ReceiveAsync(channel, queueA, 2));
            Assert.Equal(new[] { "b1", "b2" }, await ReceiveAsync(channel, queueB, 2));
            for (var i = 0; i < 50 && db.Set<CapMessage>().Any(); i++)
            {
                await Task.Delay(100);
            }
            Assert.False(db.Set<CapMessage>().Any());
        }
        finally
        {
            start.Kill();
            start.WaitForExit();
        }
    }

    [Fact]
    public void Setup_RejectsPublisherTypeOtherThanRabbitmq()
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["cap:0:name"] = "default",
            ["cap:0:publisher:type"] = "kafka",
        }).Build();

        var e = Assert.Throws<NotImplementedException>(() => Program.AddModule(new ServiceCollection(), configuration));
        Assert.Equal("not support kafka", e.Message);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Worker_KeepsRowWhenBrokerIsUnreachableOrWorkerIsStopped(bool stop)
    {
        var configuration = new ConfigurationBuilder().AddConfiguration(StartConfiguration).AddInMemoryCollection(new Dictionary<string, string>
        {
            ["cap:0:publisher:connectionString"] = "amqp://guest:guest@127.0.0.1:1/",
        }).Build();
        var services = new ServiceCollection().AddLogging();
        Program.AddModule(services, configuration);
        var instance = configuration.GetSection("cap:0");
        var worker = new CapMessageSenderWorker(instance["name"], "mysql", instance.GetSection("picker"), "rabbitmq", instance.GetSection("publisher"), services.BuildServiceProvider(), NullLogger.Instance);
        using var db = new CapMessageSqlDbContext(instance["picker:connectionString"]);
        var row = new CapMessage { ExchangeName = "cap-test-down", MessagePayload = "kept" };
        db.Add(row);
        db.SaveChanges();

        worker.Start();
        if (stop)
        {
            worker.Stop();
        }
        await Task.Delay(3500);

        Assert.True(db.Set<CapMessage>().Any(x => x.Id == row.Id));
        db.Remove(row);
        db.SaveChanges();
    }

    [Fact]
    public async Task PublishAsync_DeliversPayloadToExchange()
    {
        var services = new ServiceCollection().AddLogging();
        Program.AddModule(services, StartConfiguration);
        using var scope = services.BuildServiceProvider().CreateScope();
        await using var connection = await ConnectAsync();
        await using var channel = await connection.CreateChannelAsync();
        var queue = await BindQueueAsync(channel, "cap-test-async");

        await scope.ServiceProvider.GetRequiredService<RabbitMQMessagePublisher>().PublishAsync(Instance["name"], "cap-test-async", "hello");

        Assert.Equal(new[] { "hello" }, await ReceiveAsync(channel, queue, 1));
    }

    private static Task<IConnection> ConnectAsync()
    {
        return new ConnectionFactory { Uri = new Uri(Instance["publisher:connectionString"]) }.CreateConnectionAsync();
    }

    private static async Task<string> BindQueueAsync(IChannel channel, string exchange)
    {
        await channel.ExchangeDeclareAsync(exchange, ExchangeType.Fanout, durable: true);
        var queue = (await channel.QueueDeclareAsync()).QueueName;
        await channel.QueueBindAsync(queue, exchange, "");
        return queue;
    }

    private static async Task<List<string>> ReceiveAsync(IChannel channel, string queue, int count)
    {
        var payloads = new List<string>();
        for (var i = 0; i < 200 && payloads.Count < count; i++)
        {
            var message = await channel.BasicGetAsync(queue, true);
            if (message is null)
            {
                await Task.Delay(100);
            }
            else
            {
                payloads.Add(Encoding.UTF8.GetString(message.Body.Span));
            }
        }
        return payloads;
    }
}
