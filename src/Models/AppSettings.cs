namespace rclone_sync_ui.Models;

/// <summary>
/// The values that the sync needs, kept in settings.json.
/// </summary>
public class AppSettings
{
    public string ExchangeFolderPath { get; set; } = "";

    /// <summary>
    /// What rclone syncs the exchange folder with: remote:folder, or any path rclone accepts.
    /// </summary>
    public string RemotePath { get; set; } = "";

    /// <summary>
    /// Minutes between scheduled syncs; 0 means none.
    /// </summary>
    public int SyncIntervalMinutes { get; set; }
}
