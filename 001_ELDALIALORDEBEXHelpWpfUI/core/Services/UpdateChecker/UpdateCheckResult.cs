namespace ELDALIA.LORDEBEX.Help.Core.Services.UpdateChecker
{
    /// <summary>
    /// The outcome of an update check, as the update dialog shows it. The caller fills it.
    /// </summary>
    public class UpdateCheckResult
    {
        public bool Success { get; set; }
        public bool UpdateAvailable { get; set; }
        public string Title { get; set; } = string.Empty;
        public string ProductName { get; set; } = string.Empty;
        public string LocalVersion { get; set; } = string.Empty;
        public string RemoteVersion { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
    }
}
