namespace rclone_sync_ui.Services;

/// <summary>
/// What the main page shows of the exchange folder.
/// </summary>
public class ExchangeFolderStats
{
    public string FolderPathText { get; set; } = "не настроена";

    public string DisplayText { get; set; } = "не известно";

    /// <summary>
    /// Set only when the folder is not set or does not exist.
    /// </summary>
    public string? Message { get; set; }
}
