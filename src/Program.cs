using Microsoft.AspNetCore.Razor.Hosting;
using rclone_sync_ui.Pages;
using rclone_sync_ui.Services;

// The main page is compiled already and has no .cshtml, so MVC learns of it only through this item.
[assembly: RazorCompiledItem(typeof(Pages_Index), "mvc.1.0.razor-page", "/Pages/Index.cshtml")]

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorPages();
builder.Services.AddSingleton<SettingsService>();
builder.Services.AddSingleton<AppLogService>();
builder.Services.AddSingleton<SyncService>();
builder.Services.AddHostedService(services => services.GetRequiredService<SyncService>());

var app = builder.Build();

app.MapRazorPages();

app.MapGet("/api/status", (SyncService sync) =>
    new { status = sync.Status, running = sync.IsRunning, lastRun = sync.LastRun, nextRun = sync.NextRun });
app.MapGet("/api/exchange-folder/stats", (SyncService sync) => sync.GetExchangeFolderStats());
app.MapGet("/api/log", (AppLogService logService) => logService.ReadLastLog());

app.Run();
