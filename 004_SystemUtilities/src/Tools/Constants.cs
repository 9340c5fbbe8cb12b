using System;
using System.IO;

namespace SystemUtilities.Tools
{
    /// <summary>
    /// Names and Windows locations that the file cleanup page works with. Each location is relative
    /// to the folder that FileCleanupViewModel combines it with.
    /// </summary>
    public static class Constants
    {
        // Page
        public const string CLEANUP_VIEW = "File Cleanup";
        public const string CLEANUP = "Cleanup";

        // Cleanup source names
        public const string LOCAL_STORAGE_TEMPORARY_FILES = "Local temporary files";
        public const string RECYCLE_BIN = "Recycle Bin";
        public const string TEMPORARY_FILES = "Windows temporary files";
        public const string SYSTEM_TEMPORARY_FILES = "System temporary files";
        public const string PREFETCH_FILES = "Prefetch files";
        public const string LOG_FILES = "Log files";
        public const string APPDATA_TEMPORARY_FILES = "AppData temporary files";
        public const string CACHED_FILES = "Cached files";
        public const string THUMBNAILS = "Thumbnails";
        public const string STARTUP_CACHE = "Startup cache";
        public const string HISTORY = "History";
        public const string WEBSITES_CACHE = "Websites cache";

        // Windows folders, relative to the Windows folder
        public const string RECYCLED = @"..\$Recycle.Bin";
        public const string TEMP = "Temp";
        public const string SYSTEM_TEMP = @"System32\config\systemprofile\AppData\Local\Temp";
        public const string PREFETCH = "Prefetch";
        // Relative to the local application data folder
        public const string LOGS = @"Microsoft\Windows\WER";
        // A full path
        public static readonly string APPDATA_TEMP_TEMP = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp");
        // The folder whose shell icon every Windows folder source shows
        public static readonly string FOLDER_LOCATION = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

        // Firefox: profiles relative to the (local) application data folder, the rest to a profile
        public const string FIREFOX_PROFILES = @"Mozilla\Firefox\Profiles";
        public const string FIREFOX_CACHE_PATH = "cache2";
        public const string FIREFOX_OFFLINE_CACHE_PATH = "OfflineCache";
        public const string FIREFOX_THUMBNAILS_PATH = "thumbnails";
        public const string FIREFOX_STARTUP_CACHE_PATH = "startupCache";
        public static readonly string FIREFOX_ICON_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Mozilla Firefox\firefox.exe");

        // Chrome: the registry value holding its icon, the rest relative to the local application data folder
        public const string CHROME_REGISTRY_PATH = @"HKEY_CLASSES_ROOT\ChromeHTML\DefaultIcon";
        public const string CHROME_HISTORY_PATH = @"Google\Chrome\User Data\Default\History";
        public const string CHROME_HISTORY_PATH_2 = @"Google\Chrome\User Data\Profile 1\History";
        public const string USER_DATA_PATH = @"Google\Chrome\User Data\Default\Visited Links";
        public const string NETWORK_PATH = @"Google\Chrome\User Data\Default\Network\Network Action Predictor";
        public const string CHROME_CACHE_PATH = @"Google\Chrome\User Data\Default\Cache";
        public const string CHROME_CODE_CACHE_PATH = @"Google\Chrome\User Data\Default\Code Cache";
        public const string CHROME_DAWN_PATH = @"Google\Chrome\User Data\Default\DawnCache";
        public const string CHROME_SHADER_CACHE_PATH = @"Google\Chrome\User Data\ShaderCache";
        public const string CHROME_WEBSITES_CACHE_PATH = @"Google\Chrome\User Data\Default\Service Worker\CacheStorage";
        public const string CHROME_SITES_CACHE_PATH = @"Google\Chrome\User Data\Default\GPUCache";

        // Edge: the executable relative to Program Files (x86), the rest to the local application data folder
        public const string EDGE_EXE_PATH = @"Microsoft\Edge\Application\msedge.exe";
        public const string EDGE_HISTORY_PATH = @"Microsoft\Edge\User Data\Default\History";
        public const string EDGE_CACHE_PATH = @"Microsoft\Edge\User Data\Default\Cache";
        public const string EDGE_CODE_CACHE_PATH = @"Microsoft\Edge\User Data\Default\Code Cache";
        public const string EDGE_GPU_CACHE_PATH = @"Microsoft\Edge\User Data\Default\GPUCache";
        public const string EDGE_WEBSITES_CACHE_PATH = @"Microsoft\Edge\User Data\Default\Service Worker\CacheStorage";
        public const string EDGE_SITES_CACHE_PATH = @"Microsoft\Edge\User Data\Default\Service Worker\ScriptCache";

        // Language.Instance key of the question whether to close the open browsers; {0} lists them
        public const string BROWSERS_OPEN_CONFIRMATION = "filecleanup_browsers_open_confirmation";
        public const string STRING_SEPARATOR = ", ";
        // Processes whose names hold this belong to other programs (Edge's WebView2), not to a browser
        public const string EXCLUDED_PROCESS_NAME = "webview";
        public const string COMMA = ",";
    }
}
