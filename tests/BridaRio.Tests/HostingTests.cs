/*
 * Checks the hosting base classes and the library's PeriodicTimer. BackgroundService runs
 * ExecuteAsync after StartAsync and cancels its token on StopAsync. TimerBackgroundService calls
 * DoWorkAsync on each tick of its period. The nested services signal progress through
 * TaskCompletionSource objects that the tests await with timeouts. RunContinuationsAsynchronously
 * keeps the awaiting test from running inline on the service's thread.
 */
using BridaRio.DependencyInjection;
using BridaRio.Hosting;
using PeriodicTimer = BridaRio.Hosting.PeriodicTimer;

namespace BridaRio.Tests;

public sealed class HostingTests
{
    public sealed class Worker : BackgroundService
    {
        public TaskCompletionSource Started { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public bool SawCancellation { get; private set; }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            Started.SetResult();
            // Waits until StopAsync cancels the token. Catching the cancellation lets ExecuteAsync
            // end successfully, which the first test checks.
            try { await Task.Delay(Timeout.Infinite, stoppingToken); }
            catch (OperationCanceledException) { SawCancellation = true; }
        }
    }

    public sealed class Ticker() : TimerBackgroundService(TimeSpan.FromMilliseconds(20))
    {
        private int _ticks;
        public int Ticks => Volatile.Read(ref _ticks);
        public TaskCompletionSource ThreeTicks { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        protected override Task DoWorkAsync(CancellationToken stoppingToken)
        {
            // Ticks may run on pool threads, so the count is kept with Interlocked and read with
            // Volatile. The third tick releases the waiting test.
            if (Interlocked.Increment(ref _ticks) == 3)
                ThreeTicks.SetResult();
            return Task.CompletedTask;
        }
    }

    public sealed class Failing : BackgroundService
    {
        /// <summary>
        /// Throws before any task is returned, so StartAsync is expected to surface this exception
        /// to its caller.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken stoppingToken) => throw new InvalidOperationException("no start");
    }

    public sealed class Flaky() : TimerBackgroundService(TimeSpan.FromMilliseconds(20), executeImmediately: true)
    {
        private int _runs;
        public List<string> Errors { get; } = new();
        public TaskCompletionSource FourthRun { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        protected override Task DoWorkAsync(CancellationToken stoppingToken)
        {
            var run = Interlocked.Increment(ref _runs);
            if (run == 4)
                FourthRun.SetResult();
            // Run 2 is matched before the < 4 arm. So runs 1 and 3 throw TaskCanceledException,
            // run 2 throws InvalidOperationException, and run 4 onward succeed.
            return run switch
            {
                2 => throw new InvalidOperationException("run 2"),
                < 4 => throw new TaskCanceledException("run " + run), // a request timing out, not a stop
                _ => Task.CompletedTask
            };
        }

        /// <summary>
        /// Records each failure's message, so the test can check that all three were reported in
        /// order while the timer kept going.
        /// </summary>
        protected override void OnUnhandledException(Exception exception) => Errors.Add(exception.Message);
    }

    [Fact]
    public async Task Background_service_runs_after_start_and_ends_on_stop()
    {
        var services = new ServiceCollection();
        services.AddHostedService<Worker>();
        var worker = (Worker)services.BuildServiceProvider().GetRequiredService<IHostedService>();

        await worker.StartAsync(CancellationToken.None);
        await worker.Started.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.False(worker.ExecutingTask.IsCompleted);
        await worker.StopAsync(CancellationToken.None);

        Assert.True(worker.ExecutingTask.IsCompletedSuccessfully);
        Assert.True(worker.SawCancellation);
    }

    [Fact]
    public async Task Timer_service_works_on_each_tick_until_stopped()
    {
        using var ticker = new Ticker();

        await ticker.StartAsync(CancellationToken.None);
        await ticker.ThreeTicks.Task.WaitAsync(TimeSpan.FromSeconds(5));
        await ticker.StopAsync(CancellationToken.None);
        var ticks = ticker.Ticks;
        // After StopAsync the count must stay put. 100 ms spans five 20 ms periods, so a timer
        // that was still running would show up.
        await Task.Delay(100);

        Assert.True(ticker.ExecutingTask.IsCompletedSuccessfully);
        Assert.Equal(ticks, ticker.Ticks);
    }

    [Fact]
    public async Task Start_surfaces_a_synchronous_failure_and_failing_or_timed_out_timer_runs_are_reported_without_stopping()
    {
        using var flaky = new Flaky();

        await Assert.ThrowsAsync<InvalidOperationException>(() => new Failing().StartAsync(CancellationToken.None));
        await flaky.StartAsync(CancellationToken.None);
        await flaky.FourthRun.Task.WaitAsync(TimeSpan.FromSeconds(5));
        await flaky.StopAsync(CancellationToken.None);

        // The timed-out runs appear beside the failing one, so a TaskCanceledException not caused
        // by stopping is reported rather than ending the service.
        Assert.Equal(new[] { "run 1", "run 2", "run 3" }, flaky.Errors);
    }

    [Fact]
    public async Task Periodic_timer_wait_gives_false_when_cancelled_or_disposed_while_waiting()
    {
        var timer = new PeriodicTimer(TimeSpan.FromMinutes(1));
        using var cts = new CancellationTokenSource();

        // A one-minute period cannot tick during the test, so each wait ends only by cancellation
        // or disposal.
        var cancelled = timer.WaitForNextTickAsync(cts.Token);
        cts.Cancel();
        Assert.False(await cancelled);
        var pending = timer.WaitForNextTickAsync();
        timer.Dispose();

        Assert.False(await pending.WaitAsync(TimeSpan.FromSeconds(5)));
        // After disposal a new wait is expected to throw rather than return false.
        await Assert.ThrowsAsync<ObjectDisposedException>(() => timer.WaitForNextTickAsync());
    }
}
