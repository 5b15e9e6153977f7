/*
 * Runs the rclone command line as a bisync between the configured exchange folder and remote path,
 * with at most one process at a time. Start claims the run under a lock and hands the work to
 * RunAsync on the thread pool. RunAsync writes a fresh log file, sets Status and LastRun from the
 * exit code and always clears IsRunning. ExecuteAsync ticks once a second, rereads the interval
 * and fires a normal run when NextRun is reached. The page and the endpoints only read the public
 * properties.
 */
using System.Diagnostics;

namespace rclone_sync_ui.Services;

/// <summary>
/// Runs rclone bisync between the exchange folder and the remote, one run at a time,
/// on demand and every SyncIntervalMinutes.
/// </summary>
public class SyncService : BackgroundService
{
    private readonly SettingsService _settingsService;
    private readonly AppLogService _logService;
    /// <summary>
    /// Guards only the check-and-set of IsRunning in Start, so two concurrent callers cannot both
    /// launch a run; RunAsync clears the flag without taking it.
    /// </summary>
    private readonly object _startLock = new();

    public bool IsRunning { get; private set; }

    public string Status { get; private set; } = "Ожидание";

    public DateTime? LastRun { get; private set; }

    public DateTime? NextRun { get; private set; }

    public SyncService(SettingsService settingsService, AppLogService logService)
    {
        _settingsService = settingsService;
        _logService = logService;
    }

    /// <summary>
    /// Starts one run in the background: mode force adds --force, resync adds --resync.
    /// </summary>
    public void Start(string mode)
    {
        lock (_startLock)
        {
            if (IsRunning)
            {
                // A call made while a run is in progress is dropped, scheduled ticks included.
                return;
            }

            IsRunning = true;
            Status = "⌛ Синхронизация...";
        }

        // The task is discarded because RunAsync catches its own failures and reports them through
        // Status and the log.
        _ = Task.Run(() => RunAsync(mode));
    }

    /// <summary>
    /// Counts files recursively, subfolders included, and has three outcomes: no path set gives
    /// only a message, a missing folder gives the path and a message, otherwise the path and the
    /// count as text, e.g. one file a.txt gives DisplayText "1".
    /// </summary>
    public ExchangeFolderStats GetExchangeFolderStats()
    {
        var path = _settingsService.Load().ExchangeFolderPath;
        if (string.IsNullOrWhiteSpace(path))
        {
            return new ExchangeFolderStats { Message = "Папка обмена не задана в настройках" };
        }

        if (!Directory.Exists(path))
        {
            return new ExchangeFolderStats { FolderPathText = path, Message = "Папка обмена не существует" };
        }

        return new ExchangeFolderStats
        {
            FolderPathText = path,
            DisplayText = Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories).Count().ToString(),
        };
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // The settings are read on each tick, so a saved interval takes effect without a restart.
            var interval = _settingsService.Load().SyncIntervalMinutes;
            var now = DateTime.Now;
            // A zero or negative interval turns the schedule off and clears NextRun.
            if (interval <= 0)
            {
                NextRun = null;
            }
            else if (NextRun is null || NextRun > now.AddMinutes(interval))
            {
                // Reached when nothing is scheduled, or the interval was shortened so the old
                // NextRun lies beyond a full new interval: NextRun 30 minutes ahead with the
                // interval cut to 5 resets it to 5 minutes from now. Lengthening the interval
                // keeps the earlier NextRun.
                NextRun = now.AddMinutes(interval);
            }
            else if (now >= NextRun)
            {
                Start("normal");
                // The next run is counted a full interval from this tick, not from the end of the
                // run, and it moves on even when Start dropped the call.
                NextRun = now.AddMinutes(interval);
            }

            // The delay throws when the host stops, which ends the loop; the one-second tick
            // bounds how late a scheduled run starts.
            await Task.Delay(TimeSpan.FromSeconds(1), stoppingToken);
        }
    }

    private async Task RunAsync(string mode)
    {
        // Each run gets its own log file; FileShare.ReadWrite lets the log be read while rclone is
        // still writing, and AutoFlush makes each line visible at once.
        using var log = new StreamWriter(new FileStream(
            _logService.CreateLogFilePath(), FileMode.CreateNew, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
        try
        {
            var settings = _settingsService.Load();
            if (string.IsNullOrWhiteSpace(settings.ExchangeFolderPath) || string.IsNullOrWhiteSpace(settings.RemotePath))
            {
                // Thrown so that missing settings go through the catch below and reach both the
                // log and Status.
                throw new InvalidOperationException("в настройках не задана папка обмена или удалённый путь");
            }

            // ArgumentList passes each path as one argument, so spaces need no quoting.
            var startInfo = new ProcessStartInfo("rclone", ["bisync", settings.ExchangeFolderPath, settings.RemotePath, "-v"])
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Any other mode, such as normal, runs plain bisync.
            if (mode == "force")
            {
                startInfo.ArgumentList.Add("--force");
            }
            else if (mode == "resync")
            {
                startInfo.ArgumentList.Add("--resync");
            }

            // The first log line echoes the command, e.g. rclone bisync /x remote:y -v --force.
            log.WriteLine("rclone " + string.Join(" ", startInfo.ArgumentList));
            using var process = Process.Start(startInfo)!;
            DataReceivedEventHandler write = (_, e) =>
            {
                if (e.Data is not null)
                {
                    // Output and error events can arrive on different threads, so writes to the
                    // shared writer are serialised on it.
                    lock (log)
                    {
                        log.WriteLine(e.Data);
                    }
                }
            };
            process.OutputDataReceived += write;
            process.ErrorDataReceived += write;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            await process.WaitForExitAsync();

            log.WriteLine($"Код выхода: {process.ExitCode}");
            // Only exit code 0 updates LastRun, so a failed run leaves the previous time in place.
            if (process.ExitCode == 0)
            {
                LastRun = DateTime.Now;
                Status = "✅ Синхронизация выполнена";
            }
            else
            {
                Status = $"❌ Ошибка синхронизации, код выхода {process.ExitCode}";
            }
        }
        catch (Exception ex)
        {
            log.WriteLine(ex.Message);
            Status = $"❌ Ошибка: {ex.Message}";
        }
        finally
        {
            // Runs after success, a non-zero exit or an exception alike, so a later Start is
            // accepted again.
            IsRunning = false;
        }
    }
}
