/*
 * Reads stored CAP message rows in batches through an EF Core context and deletes them one at a
 * time. Init must run before PickMessage or Remove, because it builds the context from the
 * "connectionString" setting; that context is then held until Dispose.
 */
using Sysato.Boot.Cap.EntityFrameworkCore.CapMessaging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Moonlit.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sysato.Module.CapMessage.Api.MessagePickers;

public class MysqlMessagePicker : IMessagePicker, ITransientDependency, IDisposable
{
    private string _connectionString;
    private readonly ILogger _logger;
    private CapMessageSqlDbContext _db;

    public MysqlMessagePicker(ILogger<MysqlMessagePicker> logger)
    {
        _logger = logger;
    }

    public IEnumerable<Boot.Cap.EntityFrameworkCore.CapMessaging.CapMessage> PickMessage()
    {
        // Ordering by Id before Take returns the 100 lowest-Id rows, and ToList materializes them
        // so Remove can run while callers iterate.
        return _db.Set<Boot.Cap.EntityFrameworkCore.CapMessaging.CapMessage>().OrderBy(x => x.Id).Take(100).ToList();
    }

    public void Remove(Boot.Cap.EntityFrameworkCore.CapMessaging.CapMessage message)
    {
        _db.Set<Boot.Cap.EntityFrameworkCore.CapMessaging.CapMessage>().Remove(message);
        // Saving here makes each removal its own database round trip.
        _db.SaveChanges();
    }

    public void Init(string instance, IConfigurationSection configurationSection)
    {
        _connectionString = configurationSection.GetValue<string>("connectionString") ?? throw new ArgumentException($"cap output type=mysql 中参数 connectionString 不能为空");
        // A repeated Init keeps the first context, so a changed connection string is stored but
        // not used.
        if (_db is null)
        {
            _db = new CapMessageSqlDbContext(_connectionString);
        }
    }

    /// <summary>
    /// Called by the scope the picker was resolved from, when that scope ends.
    /// </summary>
    public void Dispose()
    {
        _db?.Dispose();
    }
}
