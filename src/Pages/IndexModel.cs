/*
 * Backs the main page: on GET it copies the sync service's running flag, status, run times,
 * exchange folder stats and newest log text into properties for the view; on POST it starts a run
 * and redirects, so reloading the page does not resend the form.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using rclone_sync_ui.Services;

namespace rclone_sync_ui.Pages;

/// <summary>
/// Model of the main page: the sync's state, the exchange folder and the newest log.
/// </summary>
public class IndexModel : PageModel
{
    private readonly SyncService _syncService;
    private readonly AppLogService _logService;

    public bool IsRunning { get; set; }

    public string Status { get; set; } = "";

    public DateTime? LastRun { get; set; }

    public DateTime? NextRun { get; set; }

    public ExchangeFolderStats ExchangeFolderStats { get; set; } = new();

    public string LogText { get; set; } = "";

    public IndexModel(SyncService syncService, AppLogService logService)
    {
        _syncService = syncService;
        _logService = logService;
    }

    public void OnGet()
    {
        IsRunning = _syncService.IsRunning;
        Status = _syncService.Status;
        LastRun = _syncService.LastRun;
        NextRun = _syncService.NextRun;
        ExchangeFolderStats = _syncService.GetExchangeFolderStats();
        LogText = _logService.ReadLastLog();
    }

    public IActionResult OnPost(string mode)
    {
        // Start returns before rclone finishes and ignores the call if a run is already going, so
        // the redirected page shows the current status, not the outcome.
        _syncService.Start(mode);
        return RedirectToPage();
    }
}
