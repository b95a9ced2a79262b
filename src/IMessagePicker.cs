/*
 * Source of pending cap messages: it is set up with an instance name and picker settings, read in
 * batches, and cleared one message at a time.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;

namespace Sysato.Module.CapMessage.Api;

public interface IMessagePicker
{
    void Init(string instance, IConfigurationSection configurationSection);
    IEnumerable<Sysato.Boot.Cap.EntityFrameworkCore.CapMessaging.CapMessage> PickMessage();

    void Remove(Sysato.Boot.Cap.EntityFrameworkCore.CapMessaging.CapMessage message);
}
