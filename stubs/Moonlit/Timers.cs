// Stand-in for Moonlit.Timers, which no registry serves: a timer whose ticks never overlap.
using System;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace Moonlit.Timers;

public class ConcurrentTimerElapsedEventArgs : EventArgs
{
}

/// <summary>
/// After Start, raises Elapsed every Interval ms on one background thread, so a tick starts only
/// after the one before has ended; an exception a handler lets out is logged.
/// </summary>
public class ConcurrentTimer
{
    private readonly ILogger _logger;

    public ConcurrentTimer(ILogger logger, int interval)
    {
        _logger = logger;
        Interval = interval;
    }

    public int Interval { get; set; }

    public event EventHandler<ConcurrentTimerElapsedEventArgs> Elapsed;

    public void Start()
    {
        new Thread(Run) { IsBackground = true, Name = nameof(ConcurrentTimer) }.Start();
    }

    private void Run()
    {
        while (true)
        {
            Thread.Sleep(Interval);
            try
            {
                Elapsed?.Invoke(this, new ConcurrentTimerElapsedEventArgs());
            }
            catch (Exception e)
            {
                _logger.LogError(e, "timer tick failed");
            }
        }
    }
}
