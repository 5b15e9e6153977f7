/*
 * Tests the Logs page against an app whose logs folder holds two files in per-day subfolders. It
 * covers the listing's totals and newest-first order, the Open handler serving a file as plain
 * text and answering 404 otherwise, the Archive handler zipping every file with its day folder,
 * and the Clear handler emptying the folder.
 */
using System.IO.Compression;
using System.Net;

namespace rclone_sync_ui.Tests;

public class LogsTests
{
    private static TestApp CreateAppWithLogs()
    {
        var app = new TestApp();
        foreach (var (day, name, text) in new[] { ("2026-01-01", "sync-100000.log", "первый"), ("2026-01-02", "sync-110000.log", "второй") })
        {
            Directory.CreateDirectory(Path.Combine(app.Root, "logs", day));
            File.WriteAllText(Path.Combine(app.Root, "logs", day, name), text);
        }

        return app;
    }

    [Fact]
    public async Task ListShowsStatsAndFilesNewestFirst()
    {
        using var app = CreateAppWithLogs();

        var page = await app.GetPageAsync("/Logs");

        // 24 bytes is the two six-letter Cyrillic texts, two bytes per letter in UTF-8: 12 + 12.
        Assert.Contains("Файлов: 2, общий размер: 24 байт", page);
        // Singleline mode lets the pattern span lines, so this checks only that the newer file
        // appears first.
        Assert.Matches("(?s)sync-110000\\.log.*sync-100000\\.log", page);
        Assert.Contains("href=\"/Logs?date=2026-01-01&log=sync-100000.log&handler=Open\"", page);
    }

    [Fact]
    public async Task OpenGivesTheFileAsTextAndNotFoundForAnythingElse()
    {
        using var app = CreateAppWithLogs();

        var response = await app.Client.GetAsync("/Logs?handler=Open&date=2026-01-02&log=sync-110000.log");

        Assert.Equal("text/plain", response.Content.Headers.ContentType?.MediaType);
        Assert.Equal("второй", await response.Content.ReadAsStringAsync());
        // Covers a path escape in log, a path escape in date, an absent day folder, an absent file
        // and a missing log parameter.
        foreach (var query in new[] { "date=2026-01-02&log=../x", "date=..&log=2026-01-02", "date=2026-01-03&log=sync-110000.log", "date=2026-01-02&log=x.log", "date=2026-01-02" })
        {
            Assert.Equal(HttpStatusCode.NotFound, (await app.Client.GetAsync("/Logs?handler=Open&" + query)).StatusCode);
        }
    }

    [Fact]
    public async Task ArchiveHoldsEveryFile()
    {
        using var app = CreateAppWithLogs();

        var response = await app.PostFormAsync("/Logs", "/Logs?handler=Archive", new());

        Assert.StartsWith("logs-", response.Content.Headers.ContentDisposition?.FileName);
        using var zip = new ZipArchive(await response.Content.ReadAsStreamAsync());
        // Entry names keep the day folder with forward slashes; Order makes the check independent
        // of entry order in the zip.
        Assert.Equal(
            new[] { "2026-01-01/sync-100000.log", "2026-01-02/sync-110000.log" },
            zip.Entries.Select(e => e.FullName).Order());
    }

    [Fact]
    public async Task ClearEmptiesTheFolder()
    {
        using var app = CreateAppWithLogs();

        var response = await app.PostFormAsync("/Logs", "/Logs?handler=Clear", new());
        var page = WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync());

        Assert.Contains("Папка логов очищена", page);
        Assert.Empty(Directory.EnumerateFileSystemEntries(Path.Combine(app.Root, "logs")));
    }
}
