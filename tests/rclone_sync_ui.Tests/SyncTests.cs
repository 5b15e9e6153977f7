/*
 * Runs a real rclone bisync between the test app's exchange and remote folders through the app's
 * endpoints. Each app starts with one file and an interval of 0, so the scheduler stays idle and
 * only the test's own request starts a run. The tests cover a normal run before the first resync,
 * resync copying files and setting LastRun, later normal and force runs with their logged command,
 * the schedule following the saved interval, and a start with no remote.
 */
using System.Text.Json;

namespace rclone_sync_ui.Tests;

public class SyncTests
{
    private static async Task<TestApp> CreateAppAsync()
    {
        var app = new TestApp();
        File.WriteAllText(Path.Combine(app.Exchange, "a.txt"), "a");
        // Interval 0 keeps ExecuteAsync from starting runs that would compete with the test's own.
        await app.SaveSettingsAsync(app.Exchange, app.Remote, 0);
        return app;
    }

    [Fact]
    public async Task NormalBeforeAnyResyncEndsInError()
    {
        using var app = await CreateAppAsync();

        var status = await app.SyncAsync("normal");

        // With no prior resync, bisync ends with exit code 2 and its log asks for --resync.
        Assert.Contains("код выхода 2", status.GetProperty("status").GetString());
        Assert.Contains("Must run --resync", await app.Client.GetStringAsync("/api/log"));
    }

    [Fact]
    public async Task ResyncCopiesTheFilesAndSetsTheLastRun()
    {
        using var app = await CreateAppAsync();

        var status = await app.SyncAsync("resync");

        Assert.True(File.Exists(Path.Combine(app.Remote, "a.txt")));
        Assert.NotNull(status.GetProperty("lastRun").GetString());
        Assert.Contains("Синхронизация выполнена", await app.GetPageAsync("/"));
    }

    [Fact]
    public async Task NormalAfterResyncCarriesANewFile()
    {
        using var app = await CreateAppAsync();
        await app.SyncAsync("resync");
        File.WriteAllText(Path.Combine(app.Exchange, "b.txt"), "b");

        await app.SyncAsync("normal");

        Assert.True(File.Exists(Path.Combine(app.Remote, "b.txt")));
        // The normal run is the latest, so its command line carries no extra flag.
        Assert.StartsWith($"rclone bisync {app.Exchange} {app.Remote} -v\n", await app.Client.GetStringAsync("/api/log"));
    }

    [Fact]
    public async Task ForceRunsWithTheForceFlag()
    {
        using var app = await CreateAppAsync();
        await app.SyncAsync("resync");

        var status = await app.SyncAsync("force");

        Assert.Equal("✅ Синхронизация выполнена", status.GetProperty("status").GetString());
        Assert.StartsWith($"rclone bisync {app.Exchange} {app.Remote} -v --force\n", await app.Client.GetStringAsync("/api/log"));
    }

    [Fact]
    public async Task ScheduleKeepsNextRunFromTheSavedInterval()
    {
        using var app = await CreateAppAsync();

        await app.SaveSettingsAsync(app.Exchange, app.Remote, 1);
        var status = await app.GetStatusAsync();
        // Polls up to 30 times at 100 ms, about 3 seconds, for the one-second tick to set NextRun.
        for (var i = 0; i < 30 && status.GetProperty("nextRun").ValueKind == JsonValueKind.Null; i++)
        {
            await Task.Delay(100);
            status = await app.GetStatusAsync();
        }

        var nextRun = status.GetProperty("nextRun").GetDateTime();
        // The tick set NextRun to its own time plus one minute, which is slightly less than a
        // minute ahead by now.
        Assert.InRange(nextRun, DateTime.Now.AddSeconds(50), DateTime.Now.AddMinutes(1));

        await app.SaveSettingsAsync(app.Exchange, app.Remote, 0);
        // 1.5 seconds covers at least one tick, which sees interval 0 and clears NextRun.
        await Task.Delay(1500);
        Assert.Equal(JsonValueKind.Null, (await app.GetStatusAsync()).GetProperty("nextRun").ValueKind);
    }

    [Fact]
    public async Task EndpointsShowStatusFolderAndLogOfAFailedStart()
    {
        using var app = new TestApp();
        File.WriteAllText(Path.Combine(app.Exchange, "a.txt"), "a");
        // Before any settings are saved the stats report that no exchange folder is set.
        Assert.Contains("не задана", await app.Client.GetStringAsync("/api/exchange-folder/stats"));

        await app.SaveSettingsAsync(app.Exchange, "", 0);
        // An empty remote makes RunAsync throw before rclone starts, so the status holds the error
        // and lastRun stays null.
        var status = await app.SyncAsync("normal");
        var stats = JsonDocument.Parse(await app.Client.GetStringAsync("/api/exchange-folder/stats")).RootElement;

        Assert.StartsWith("❌ Ошибка", status.GetProperty("status").GetString());
        Assert.Equal(JsonValueKind.Null, status.GetProperty("lastRun").ValueKind);
        Assert.Equal(app.Exchange, stats.GetProperty("folderPathText").GetString());
        Assert.Equal("1", stats.GetProperty("displayText").GetString());
        Assert.Contains("не задана папка обмена или удалённый путь", await app.Client.GetStringAsync("/api/log"));
    }
}
