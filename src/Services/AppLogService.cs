using System.IO.Compression;

namespace rclone_sync_ui.Services;

/// <summary>
/// The log folder logs/ in the content root: one subfolder per day, one file per sync run.
/// </summary>
public class AppLogService
{
    private readonly string _logFolder;

    public AppLogService(IHostEnvironment environment)
    {
        _logFolder = Path.Combine(environment.ContentRootPath, "logs");
        Directory.CreateDirectory(_logFolder);
    }

    public string CreateLogFilePath()
    {
        var now = DateTime.Now;
        var dayFolder = Directory.CreateDirectory(Path.Combine(_logFolder, now.ToString("yyyy-MM-dd")));
        // Milliseconds keep two runs within one second from sharing a file.
        return Path.Combine(dayFolder.FullName, $"sync-{now:HHmmss-fff}.log");
    }

    public string ReadLastLog()
    {
        var last = GetLogFiles().FirstOrDefault();
        if (last is null)
        {
            return "";
        }

        // A running sync may still be writing the file.
        using var reader = new StreamReader(new FileStream(
            Path.Combine(_logFolder, last.Date, last.Name), FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        return reader.ReadToEnd();
    }

    public LogFolderStats GetLogFolderStats()
    {
        var files = GetLogFiles();
        return new LogFolderStats { Path = _logFolder, FileCount = files.Count, TotalSize = files.Sum(f => f.Size) };
    }

    public IReadOnlyList<LogFileEntry> GetLogFiles() =>
        new DirectoryInfo(_logFolder).EnumerateDirectories()
            .SelectMany(day => day.EnumerateFiles().Select(file => new LogFileEntry
            {
                Date = day.Name,
                Name = file.Name,
                Size = file.Length,
                LastWriteTime = file.LastWriteTime,
            }))
            .OrderByDescending(f => f.Date)
            .ThenByDescending(f => f.Name)
            .ToList();

    public string? TryGetLogFilePath(string date, string log)
    {
        if (!IsPlainName(date) || !IsPlainName(log))
        {
            return null;
        }

        var path = Path.Combine(_logFolder, date, log);
        return File.Exists(path) ? path : null;
    }

    public LogsArchive CreateLogsArchive()
    {
        var stream = new MemoryStream();
        ZipFile.CreateFromDirectory(_logFolder, stream);
        return new LogsArchive(stream.ToArray(), $"logs-{DateTime.Now:yyyyMMdd-HHmmss}.zip");
    }

    public void ClearLogFolder()
    {
        Directory.Delete(_logFolder, true);
        Directory.CreateDirectory(_logFolder);
    }

    private static bool IsPlainName(string name) =>
        !string.IsNullOrEmpty(name) && Path.GetFileName(name) == name && !name.Contains("..");
}

/// <summary>
/// The log folder's path, its file count and their total size.
/// </summary>
public class LogFolderStats
{
    public string Path { get; set; } = "";

    public int FileCount { get; set; }

    public long TotalSize { get; set; }
}

/// <summary>
/// One log file: its day folder, name, size and last write time.
/// </summary>
public class LogFileEntry
{
    public string Date { get; set; } = "";

    public string Name { get; set; } = "";

    public long Size { get; set; }

    public DateTime LastWriteTime { get; set; }
}

/// <summary>
/// A zip of the log folder, entries named date/name.
/// </summary>
public record LogsArchive(byte[] Content, string FileName);
