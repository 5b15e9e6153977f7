/*
 * Serves the log folder page through AppLogService: GET loads folder stats and the file list, Open
 * streams one log as UTF-8 text, Archive returns a zip download, and Clear empties the folder and
 * redirects.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using rclone_sync_ui.Services;

namespace rclone_sync_ui.Pages;

public class LogsModel : PageModel
{
    private readonly AppLogService _logService;

    /// <summary>
    /// TempData carries the Clear confirmation across the redirect, so the next GET shows it once.
    /// </summary>
    [TempData]
    public string? Message { get; set; }

    public IReadOnlyList<LogFileEntry> LogFiles { get; set; } = Array.Empty<LogFileEntry>();

    public LogFolderStats FolderStats { get; set; } = new();

    public LogsModel(AppLogService logService)
    {
        _logService = logService;
    }

    public void OnGet()
    {
        FolderStats = _logService.GetLogFolderStats();
        LogFiles = _logService.GetLogFiles();
    }

    public IActionResult OnGetOpen(string date, string log)
    {
        var path = _logService.TryGetLogFilePath(date, log);
        // A null path from the service becomes a 404 instead of a file.
        if (path is null)
        {
            return NotFound();
        }

        return PhysicalFile(path, "text/plain; charset=utf-8");
    }

    public IActionResult OnPostArchive()
    {
        var archive = _logService.CreateLogsArchive();
        return File(archive.Content, "application/zip", archive.FileName);
    }

    public IActionResult OnPostClear()
    {
        _logService.ClearLogFolder();
        Message = "Папка логов очищена";
        return RedirectToPage();
    }
}
