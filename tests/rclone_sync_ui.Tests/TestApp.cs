using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace rclone_sync_ui.Tests;

/// <summary>
/// The real Program on a temporary content root of its own, with an exchange folder and a remote folder in it.
/// </summary>
public sealed class TestApp : IDisposable
{
    private readonly WebApplicationFactory<Program> _factory;

    public string Root { get; } = Directory.CreateTempSubdirectory("rclone_sync_ui-").FullName;

    public string Exchange => Path.Combine(Root, "exchange");

    public string Remote => Path.Combine(Root, "remote");

    public HttpClient Client { get; }

    public TestApp()
    {
        Directory.CreateDirectory(Exchange);
        Directory.CreateDirectory(Remote);
        _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder.UseContentRoot(Root));
        Client = _factory.CreateClient();
    }

    public async Task<string> GetPageAsync(string url) => WebUtility.HtmlDecode(await Client.GetStringAsync(url));

    /// <summary>
    /// Posts a form with the antiforgery token of the page that holds it, as a browser does.
    /// </summary>
    public async Task<HttpResponseMessage> PostFormAsync(string pageUrl, string postUrl, Dictionary<string, string> fields)
    {
        var page = await Client.GetStringAsync(pageUrl);
        fields["__RequestVerificationToken"] =
            Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        return await Client.PostAsync(postUrl, new FormUrlEncodedContent(fields));
    }

    public Task<HttpResponseMessage> SaveSettingsAsync(string exchange, string remote, int interval) =>
        PostFormAsync("/Settings", "/Settings", new()
        {
            ["Settings.ExchangeFolderPath"] = exchange,
            ["Settings.RemotePath"] = remote,
            ["Settings.SyncIntervalMinutes"] = interval.ToString(),
        });

    public async Task<JsonElement> GetStatusAsync() => await Client.GetFromJsonAsync<JsonElement>("/api/status");

    /// <summary>
    /// Presses a sync button on the main page and waits for the run to end.
    /// </summary>
    public async Task<JsonElement> SyncAsync(string mode)
    {
        await PostFormAsync("/", "/", new() { ["mode"] = mode });
        var status = await GetStatusAsync();
        for (var i = 0; i < 300 && status.GetProperty("running").GetBoolean(); i++)
        {
            await Task.Delay(100);
            status = await GetStatusAsync();
        }

        return status;
    }

    public void Dispose()
    {
        _factory.Dispose();
        Directory.Delete(Root, true);
    }
}
