/*
 * Holds the event id that the sender worker uses when it logs a failed tick.
 */
namespace Sysato.Module.CapMessage.Api;

public class Constants
{
    public const int LogEventCheckCapConfig = 100;
}
