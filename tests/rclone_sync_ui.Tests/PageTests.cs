/*
 * Checks that the main page renders inside the shared layout with the initial status and
 * navigation links, and that saving settings redirects to a page that shows the saved values while
 * settings.json stores the interval.
 */
using System.Net;

namespace rclone_sync_ui.Tests;

public class PageTests
{
    [Fact]
    public async Task MainPageRendersWithTheLayout()
    {
        using var app = new TestApp();

        var page = await app.GetPageAsync("/");

        Assert.Contains("<h1>Главная</h1>", page);
        Assert.Contains("Ожидание", page);
        Assert.Contains("href=\"/Settings\"", page);
        Assert.Contains("href=\"/Logs\"", page);
    }

    [Fact]
    public async Task SavedSettingsAreShownAfterTheRedirectAndKeptInSettingsJson()
    {
        using var app = new TestApp();

        var response = await app.SaveSettingsAsync(app.Exchange, "remote:обмен", 15);
        // Razor HTML-encodes non-ASCII text, so the page is decoded before matching Cyrillic
        // strings.
        var page = WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync());

        Assert.Contains("Настройки сохранены", page);
        Assert.Contains($"value=\"{app.Exchange}\"", page);
        Assert.Contains("value=\"remote:обмен\"", page);
        Assert.Contains("value=\"15\"", page);
        Assert.Contains("\"SyncIntervalMinutes\":15", File.ReadAllText(Path.Combine(app.Root, "settings.json")));
    }
}
