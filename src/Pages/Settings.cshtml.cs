/*
 * Edits application settings: GET loads them through SettingsService into the bound Settings, and
 * POST saves the form-bound object, then redirects.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using rclone_sync_ui.Models;
using rclone_sync_ui.Services;

namespace rclone_sync_ui.Pages;

public class SettingsModel : PageModel
{
    private readonly SettingsService _settingsService;

    [BindProperty]
    public AppSettings Settings { get; set; } = new();

    public string Message { get; set; } = "";

    public SettingsModel(SettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    public void OnGet()
    {
        Settings = _settingsService.Load();
    }

    public IActionResult OnPost()
    {
        _settingsService.Save(Settings);
        // TempData survives the redirect, so the following GET can show this confirmation.
        TempData["Success"] = "Настройки сохранены";
        return RedirectToPage();
    }
}
