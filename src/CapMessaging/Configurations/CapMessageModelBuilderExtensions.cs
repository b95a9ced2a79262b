using Microsoft.EntityFrameworkCore;

namespace Sysato.Boot.Cap.EntityFrameworkCore.CapMessaging.Configurations;

public static class CapMessageModelBuilderExtensions
{
    /// <summary>
    /// Maps <see cref="CapMessage"/> to the given table, keyed by Id (see cap_message.sql).
    /// </summary>
    public static void ApplyCapMessage(this ModelBuilder modelBuilder, string tableName)
    {
        modelBuilder.Entity<CapMessage>(b =>
        {
            b.ToTable(tableName);
            b.HasKey(x => x.Id);
        });
    }
}
