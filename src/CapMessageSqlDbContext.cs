/*
 * An Entity Framework context for the MySQL database named by its connection string, targeting
 * MySQL server version 8.0.21 and mapping the cap message entity to the cap_message table.
 */
using System;
using Sysato.Boot.Cap.EntityFrameworkCore.CapMessaging.Configurations;
using Microsoft.EntityFrameworkCore;

namespace Sysato.Module.CapMessage.Api;

public class CapMessageSqlDbContext : DbContext
{
    private readonly string _connectionString;

    public CapMessageSqlDbContext(string connectionString)
    {
        _connectionString = connectionString;
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.ApplyCapMessage("cap_message");
        base.OnModelCreating(modelBuilder);
    }


    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // Sensitive data logging and detailed errors add parameter values and fuller exception
        // detail to EF Core's output.
        optionsBuilder.UseMySql(_connectionString, new MySqlServerVersion(new Version(8, 0, 21)))
                      .EnableSensitiveDataLogging()
                      .EnableDetailedErrors()
            ;
        base.OnConfiguring(optionsBuilder);
    }
}
