using System.Text.Json;
using rclone_sync_ui.Models;

namespace rclone_sync_ui.Services;

/// <summary>
/// Reads and writes AppSettings in settings.json in the content root.
/// </summary>
public class SettingsService
{
    private readonly string _path;

    public SettingsService(IHostEnvironment environment)
    {
        _path = Path.Combine(environment.ContentRootPath, "settings.json");
    }

    public AppSettings Load() =>
        File.Exists(_path) ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(_path)) ?? new() : new();

    /// <summary>
    /// Writes a new file and moves it over the old one, so that the schedule, which loads the settings
    /// every second, never reads a half-written file.
    /// </summary>
    public void Save(AppSettings settings)
    {
        File.WriteAllText(_path + ".tmp", JsonSerializer.Serialize(settings));
        File.Move(_path + ".tmp", _path, true);
    }
}
