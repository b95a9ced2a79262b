namespace Sysato.Boot.Cap.EntityFrameworkCore.CapMessaging;

/// <summary>
/// One outbox row: the payload to publish and the exchange to publish it to.
/// </summary>
public class CapMessage
{
    public long Id { get; set; }
    public string ExchangeName { get; set; }
    public string MessagePayload { get; set; }
}
