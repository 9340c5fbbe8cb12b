/*
 * Sends usage events as JSON over HTTP POST and turns every failure into a null result instead of
 * an exception. The constructor builds one EventConfig up front. It loads a fingerprint and an
 * installer id from files in an ids folder, creates them when they are missing and writes them
 * back so later runs reuse them. It also fills the tables of JSON key names and event names.
 * FireEvent picks an endpoint by event type, serialises the EventData through CreateEventJson
 * using those tables, and returns the response body. The remaining helpers report the OS name,
 * bitness, UI language and default browser as strings, with fixed fallback labels on error.
 */
using Installer.Tools;
using Microsoft.Win32;
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace SystemUtilities.Tools
{
    /// <summary>
    /// KPI: An instance of this class should be created for each app to log usage statistics related to various user actions. Each event creation fails silently at any error. Therefore the client developer won't have to worry about any possiblely occuring unexpected exception thrown by this class.
    /// Simple and lightweight kpi client to be used by external .net applications.
    /// </summary>
    public class EventManager
    {
        /// <summary>
        /// Set once by the constructors through Config. FireEvent and CreateEventJson read it on
        /// every call, so assigning a new Config changes all later events.
        /// </summary>
        EventConfig _config;
        /// <summary>
        /// A single client is reused for every event. Its 3-second timeout makes a slow server
        /// raise an exception, which FireEvent catches and reports as a null result.
        /// </summary>
        HttpClient _httpClient;

        public EventConfig Config { get => _config; set => _config = value; }

        public EventManager(string source, string version, string idsFolder, string fingerPrintFileName, string installerIdFileName)
        {
            // The config is built before the client exists. It may read and write the id files on
            // disk, and a failure there is swallowed inside ReadAnyId and WriteAnyId rather than
            // aborting construction.
            Config = CreateConfig(source, version, idsFolder, fingerPrintFileName, installerIdFileName);
            _httpClient = new HttpClient();
            _httpClient.Timeout = TimeSpan.FromSeconds(3);
        }
        
        public EventManager(string source, string version, string idsFolder, string fingerPrintFileName, string installerIdFileName, HttpMessageHandler handler)
        {
            // note: this constructor is meant for unit tests, for simulating exceptions or returned messages.
            Config = CreateConfig(source, version, idsFolder, fingerPrintFileName, installerIdFileName);
            // Same config steps as the other constructor, but requests go through the supplied
            // handler, so its responses or exceptions replace real network traffic.
            _httpClient = new HttpClient(handler);
            _httpClient.Timeout = TimeSpan.FromSeconds(3);
        }

        /// <summary>
        /// Returns the response body for any HTTP status, because the status code is never checked.
        /// Returns null when parsing the URL, building the JSON, sending, or reading the body
        /// throws.
        /// </summary>
        public string FireEvent(EventType type, EventData data)
        {
            string returnedMessage = null;
            try
            {
                Uri serverUrl = new Uri(Config.ServerUrl);
                // Only the first-open event goes to the endpoint that sends a reply; every other
                // type posts to ServerUrl.
                if (type == EventType.AppFirstOpened)
                {
                    serverUrl = new Uri(Config.ServerUrlWithResponse);
                }
                StringContent stringContent = new StringContent(CreateEventJson(Config, type, data), Encoding.UTF8, "application/json");
                // Blocking on .Result wraps failures such as timeouts in an AggregateException,
                // which the bare catch below absorbs.
                HttpResponseMessage response = _httpClient.PostAsync(serverUrl, stringContent).Result;
                returnedMessage = response.Content.ReadAsStringAsync().Result;
            }
            catch
            {
                // Fail silently
            }
            return returnedMessage;
        }

        /// <summary>
        /// Builds the JSON by string concatenation. Keys come from config.Parameters, the event
        /// name value from config.Events and the other values from data. For example, AppClosed
        /// with SoftwareId "abc" gives {"EventName":"KPI_App.Closed","SoftwareId":"abc"}. A type
        /// with no case gives "{}". A null data argument throws on the first line, before the
        /// switch.
        /// </summary>
        public string CreateEventJson(EventConfig config, EventType type, EventData data)
        {
            // Only ErrorMessage is URL-encoded before being embedded. A null or whitespace message
            // becomes an empty string, and an encoding failure becomes the literal
            // "UrlEncodeError". The caller's EventData object is left as it is.
            string errorMessage = UrlEncodeString(data.ErrorMessage);
            // Every case leaves its last pair without a trailing comma, so the closing brace
            // appended after the switch completes a valid object. Any pair added as the new last
            // one must follow the same rule.
            string content = "{";
            switch (type)
            {
                case EventType.AppFirstOpened:
                    {
                        // The first-open event identifies the install by installer id, source and
                        // fingerprint instead of a software id.
                        content += $"\"{config.Parameters.EventName}\":\"{config.Events.AppFirstOpened}\",";
                        content += $"\"{config.Parameters.InstallerId}\":\"{data.InstallerId}\",";
                        content += $"\"{config.Parameters.Source}\":\"{data.Source}\",";
                        content += $"\"{config.Parameters.FingerPrint}\":\"{data.FingerPrint}\",";
                        content += $"\"{config.Parameters.CurrentVersion}\":\"{data.CurrentVersion}\"";
                        break;
                    }
                case EventType.AppOpened:
                    {
                        content += $"\"{config.Parameters.EventName}\":\"{config.Events.AppOpened}\",";
                        content += $"\"{config.Parameters.SoftwareId}\":\"{data.SoftwareId}\",";
                        content += $"\"{config.Parameters.CurrentVersion}\":\"{data.CurrentVersion}\"";
                        break;
                    }
                case EventType.AppUpdateChecked:
                    {
                        content += $"\"{config.Parameters.EventName}\":\"{config.Events.AppUpdateChecked}\",";
                        content += $"\"{config.Parameters.SoftwareId}\":\"{data.SoftwareId}\",";
                        content += $"\"{config.Parameters.CurrentVersion}\":\"{data.CurrentVersion}\"";
                        break;
                    }
                case EventType.AppUpdateFound:
                    {
                        content += $"\"{config.Parameters.EventName}\":\"{config.Events.AppUpdateFound}\",";
                        content += $"\"{config.Parameters.SoftwareId}\":\"{data.SoftwareId}\",";
                        content += $"\"{config.Parameters.CurrentVersion}\":\"{data.CurrentVersion}\",";
                        // NewVersion is appended only for the update-related cases that list it.
                        content += $"\"{config.Parameters.NewVersion}\":\"{data.NewVersion}\"";
                        break;
                    }
                case EventType.AppUpdateNotFound:
                    {
                        content += $"\"{config.Parameters.EventName}\":\"{config.Events.AppUpdateNotFound}\",";
                        content += $"\"{config.Parameters.SoftwareId}\":\"{data.SoftwareId}\",";
                        content += $"\"{config.Parameters.CurrentVersion}\":\"{data.CurrentVersion}\"";
                        break;
                    }
                case EventType.AppUpdateDownloaded:
                    {
                        content += $"\"{config.Parameters.EventName}\":\"{config.Events.AppUpdateDownloaded}\",";
                        content += $"\"{config.Parameters.SoftwareId}\":\"{data.SoftwareId}\",";
                        content += $"\"{config.Parameters.NewVersion}\":\"{data.NewVersion}\",";
                        content += $"\"{config.Parameters.CurrentVersion}\":\"{data.CurrentVersion}\"";
                        break;
                    }
                case EventType.AppUpdateSuccessfullyInstalled:
                    {
                        content += $"\"{config.Parameters.EventName}\":\"{config.Events.AppUpdateSuccessfullyInstalled}\",";
                        content += $"\"{config.Parameters.SoftwareId}\":\"{data.SoftwareId}\",";
                        content += $"\"{config.Parameters.NewVersion}\":\"{data.NewVersion}\",";
                        content += $"\"{config.Parameters.CurrentVersion}\":\"{data.CurrentVersion}\"";
                        break;
                    }
                case EventType.AppUpdateErrorRegistered:
                    {
                        content += $"\"{config.Parameters.EventName}\":\"{config.Events.AppUpdateErrorRegistered}\",";
                        content += $"\"{config.Parameters.SoftwareId}\":\"{data.SoftwareId}\",";
                        content += $"\"{config.Parameters.NewVersion}\":\"{data.NewVersion}\",";
                        // The encoded form is sent, so "disk full" arrives as "disk+full" because
                        // HttpUtility.UrlEncode turns spaces into plus signs.
                        content += $"\"{config.Parameters.ErrorMessage}\":\"{errorMessage}\",";
                        content += $"\"{config.Parameters.CurrentVersion}\":\"{data.CurrentVersion}\"";
                        break;
                    }
                case EventType.AppClosed:
                    {
                        content += $"\"{config.Parameters.EventName}\":\"{config.Events.AppClosed}\",";
                        content += $"\"{config.Parameters.SoftwareId}\":\"{data.SoftwareId}\"";
                        break;
                    }
                case EventType.AppGenericErrorOccured:
                    {
                        content += $"\"{config.Parameters.EventName}\":\"{config.Events.AppGenericErrorOccured}\",";
                        content += $"\"{config.Parameters.SoftwareId}\":\"{data.SoftwareId}\",";
                        content += $"\"{config.Parameters.ErrorMessage}\":\"{errorMessage}\",";
                        // FatalError is written inside quotes using whatever its string conversion
                        // produces, not as a JSON literal.
                        content += $"\"{config.Parameters.FatalError}\":\"{data.FatalError}\"";
                        break;
                    }

                // Installer
                case EventType.InstallerSuccesfullyPassed:
                    {
                        // OS, OSBits, SystemLanguage and CampaignId are taken from data as given.
                        // GetOS, GetOSBits and GetSystemLanguage are not called here, so the
                        // caller must fill those fields.
                        content += $"\"{config.Parameters.EventName}\":\"{config.Events.InstallerSuccesfullyPassed}\",";
                        content += $"\"{config.Parameters.InstallerId}\":\"{data.InstallerId}\",";
                        content += $"\"{config.Parameters.Source}\":\"{data.Source}\",";
                        content += $"\"{config.Parameters.FingerPrint}\":\"{data.FingerPrint}\",";
                        content += $"\"{config.Parameters.OS}\":\"{data.OS}\",";
                        content += $"\"{config.Parameters.OSBits}\":\"{data.OSBits}\",";
                        content += $"\"{config.Parameters.SystemLanguage}\":\"{data.SystemLanguage}\",";
                        content += $"\"{config.Parameters.CampaignId}\":\"{data.CampaignId}\"";
                        break;
                    }
                case EventType.InstallerDeinstallationSuccessfullyPassed:
                    {
                        content += $"\"{config.Parameters.EventName}\":\"{config.Events.InstallerDeinstallationSuccessfullyPassed}\",";
                        // Uninstall reports only the installer id.
                        content += $"\"{config.Parameters.InstallerId}\":\"{data.InstallerId}\"";
                        break;
                    }
            }
            content += "}";
            return content;
        }

        /// <summary>
        /// The fingerprint must be resolved before the installer id, because the hashed id includes
        /// it. Module and App are fixed constants that also feed that hash, so changing either
        /// yields a different id for the same machine.
        /// </summary>
        public EventConfig CreateConfig(string source, string version, string idsFolder, string fingerPrintFileName, string installerIdFileName)
        {
            EventConfig config = new EventConfig();
            config.ServerUrl = "https://kpi.example/api/event/";
            config.ServerUrlWithResponse = "https://kpi.example/api/responseevent/";
            config.FallbackServerUrlWithResponse = "https://kpi-recovery.example/api/responseevent/";
            config.Module = "Outlook";
            config.App = "Signature";
            config.FingerPrint = GetFingerPrint(idsFolder, fingerPrintFileName);
            config.Source = source;
            config.Version = version;

            // The installer id file is read only when both the folder and the file name are
            // non-blank. Otherwise the id is always regenerated below.
            if (!string.IsNullOrWhiteSpace(idsFolder) && !string.IsNullOrWhiteSpace(installerIdFileName))
            {
                config.InstallerId = ReadAnyId(idsFolder, installerIdFileName);
            }
            // A missing, unreadable or empty file all lead here. When source is blank, the hash
            // helper returns null and InstallerId stays null.
            if (string.IsNullOrWhiteSpace(config.InstallerId))
            {
                // The id is deterministic: the same module, app, fingerprint and source always
                // produce the same hash. Losing the file therefore gives back the same id as long
                // as the fingerprint is unchanged.
                config.InstallerId = GetInstallerIdHashed(config.Module, config.App, config.FingerPrint, config.Source);
                WriteAnyId(config.InstallerId, idsFolder, installerIdFileName);
            }

            // These tables must be set before CreateEventJson runs, since every key and event name
            // in the JSON is read from them.
            config.Parameters = GetParameterNames();
            config.Events = GetEventNames();
            return config;
        }

        private ParameterNames GetParameterNames()
        {
            // Each key string equals its property name, and these strings become the JSON keys the
            // server receives.
            return new ParameterNames() { InstallerId = "InstallerId", SoftwareId = "SoftwareId", Source = "Source", EventName = "EventName", ErrorMessage = "ErrorMessage", FatalError = "FatalError", CurrentVersion = "CurrentVersion", NewVersion = "NewVersion", FingerPrint = "FingerPrint", OS = "OS", OSBits = "OSBits", SystemLanguage = "SystemLanguage", DefaultBrowser = "DefaultBrowser", CampaignId = "CampaignId" };
        }

        private EventNames GetEventNames()
        {
            // Maps each EventType member to the event name string placed in the EventName field.
            return new EventNames() { AppFirstOpened = "KPI_App.FirstOpened", AppOpened = "KPI_App.Opened", AppUpdateChecked = "KPI_App.CheckForUpdates", AppUpdateFound = "KPI_App.UpdateFound", AppUpdateNotFound = "KPI_App.UpToDate", AppUpdateDownloaded = "KPI_App.UpdateDownloaded", AppUpdateSuccessfullyInstalled = "KPI_App.UpdateSuccessfulAfterRestart", AppUpdateErrorRegistered = "KPI_App.UpdateError", AppClosed = "KPI_App.Closed", AppGenericErrorOccured = "KPI_App.RuntimeError", InstallerSuccesfullyPassed = "KPI_Installer.Installed", InstallerDeinstallationSuccessfullyPassed = "KPI_Installer.Uninstalled" };
        }

        /// <summary>
        /// Returns the stored fingerprint file content, or generates one and tries to persist it.
        /// The file text is used exactly as read, so any trailing newline in the file stays part of
        /// the value.
        /// </summary>
        public string GetFingerPrint(string idsFolder, string fingerPrintFileName)
        {
            string fingerPrint = null;
            if (!string.IsNullOrWhiteSpace(idsFolder) && !string.IsNullOrWhiteSpace(fingerPrintFileName))
            {
                fingerPrint = ReadAnyId(idsFolder, fingerPrintFileName);                
            }
            if (string.IsNullOrWhiteSpace(fingerPrint))
            {
                fingerPrint = FingerPrint.Value();
                // The write is attempted even when the folder or file name is blank. A failure
                // there only makes WriteAnyId return false, which is ignored, and the generated
                // value is still returned.
                WriteAnyId(fingerPrint, idsFolder, fingerPrintFileName);               
            }
            return fingerPrint;
        }

        public string GetInstallerIdUnhashed(string module, string app, string fingerPrint, string source)
        {
            // Any blank part makes the whole id null, so no partial id is ever built.
            if (string.IsNullOrWhiteSpace(module) || string.IsNullOrWhiteSpace(app) || string.IsNullOrWhiteSpace(fingerPrint) || string.IsNullOrWhiteSpace(source))
            {
                return null;
            }
            // For example, module "M", app "A", fingerprint "F1" and source "web" give
            // "M-A-F1-web".
            return module + "-" + app + "-" + fingerPrint + "-" + source;
        }

        public string GetInstallerIdHashed(string module, string app, string fingerPrint, string source)
        {
            // The null check above matters because HashString would throw on a null input.
            string installerId = GetInstallerIdUnhashed(module, app, fingerPrint, source);
            if (string.IsNullOrWhiteSpace(installerId))
            {
                return null;
            }
            // Yields a 64-character lowercase hex SHA-256 digest of the joined string.
            return HashString(installerId);
        }

        /// <summary>
        /// Returns the whole file text, or null on a missing file, a bad path or an access error.
        /// An empty file returns an empty string, which the callers treat the same as missing.
        /// </summary>
        public string ReadAnyId(string folderPath, string fileName)
        {
            string anyId = null;
            try
            {
                using (StreamReader reader = new StreamReader(Path.Combine(folderPath, fileName)))
                {
                    anyId = reader.ReadToEnd();
                }
            }
            catch
            {
                // Fail silently
                return null;
            }
            return anyId;
        }

        public bool WriteAnyId(string id, string folderPath, string fileName)
        {
            try
            {
                // Creates the folder on first use so that the first run can persist its ids.
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                // StreamWriter with a path replaces any existing content, so the file always holds
                // only the latest id.
                using (StreamWriter writer = new StreamWriter(Path.Combine(folderPath, fileName)))
                {
                    writer.Write(id);
                }
            }
            catch
            {
                // Fail silently
                return false;
            }
            return true;
        }

        internal string HashString(string stringToHash)
        {
            // Hashes the UTF-8 bytes of the input. The 32-byte digest becomes 64 characters.
            SHA256Managed hashstring = new SHA256Managed();

            StringBuilder strBuilder = new StringBuilder();

            byte[] hashValue = hashstring.ComputeHash(Encoding.UTF8.GetBytes(stringToHash));

            foreach (byte x in hashValue)
            {
                // "x2" writes each byte as two lowercase hex digits, for example 10 becomes "0a".
                strBuilder.Append(x.ToString("x2"));
            }
            return strBuilder.ToString();
        }

        internal string UrlEncodeString(string stringToEncode)
        {
            string data = "";
            try
            {
                // Null or whitespace input returns the empty string set above rather than being
                // encoded.
                if (!string.IsNullOrWhiteSpace(stringToEncode))
                {
                    data = HttpUtility.UrlEncode(stringToEncode);
                }
            }
            catch
            {
                return "UrlEncodeError";
            }
            return data;
        }

        public string GetOS()
        {
            try
            {
                // Registry.GetValue returns null when the key is absent, and the ToString call
                // then throws and yields "OSUndefined". A missing value name returns the ""
                // default instead.
                return Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductName", "").ToString();
            }
            catch
            {
                return "OSUndefined";
            }
        }

        public string GetOSBits()
        {
            try
            {
                // Reports the bitness of the operating system, not of the current process.
                if (Environment.Is64BitOperatingSystem)
                {
                    return "64bit";
                }
                else
                {
                    return "32bit";
                }
            }
            catch
            {
                return "BitsUndefined";
            }
        }

        public string GetSystemLanguage()
        {
            try
            {
                // Returns a culture name such as "en-US". The invariant culture has an empty name.
                return CultureInfo.InstalledUICulture.Name;
            }
            catch
            {
                return "LanguageUndefined";
            }
        }

        /// <summary>
        /// Reads the ProgId the current user chose for http links and maps it to a browser label. A
        /// missing key, a missing value, an unknown ProgId or any exception all give
        /// "BrowserUndefined".
        /// </summary>
        public string GetDefaultBrowser()
        {
            string browserName;
            try
            {
                using (RegistryKey userChoiceKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
                {
                    if (userChoiceKey == null)
                    {
                        browserName = "BrowserUndefined";
                        return browserName;
                    }
                    var progIdValue = userChoiceKey.GetValue("Progid");
                    if (progIdValue == null)
                    {
                        browserName = "BrowserUndefined";
                        return browserName;
                    }
                    // Only the text before the first hyphen is compared, so a ProgId such as
                    // "FirefoxURL-xyz" matches the "FirefoxURL" case.
                    switch (progIdValue.ToString().Split('-')[0])
                    {
                        case "IE.HTTP":
                            browserName = "InternetExplorer";
                            break;
                        case "FirefoxURL":
                            browserName = "Firefox";
                            break;
                        case "ChromeHTML":
                            browserName = "Chrome";
                            break;
                        case "MSEdgeHTM":
                            browserName = "Edge";
                            break;
                        case "AppXq0fevzme2pys62n3e0fbqa7peapykr8v":
                            browserName = "Edge";
                            break;
                        case "SafariHTML":
                            browserName = "Safari";
                            break;
                        default:
                            browserName = "BrowserUndefined";
                            break;
                    }
                }
            }
            catch
            {
                browserName = "BrowserUndefined";
            }
            return browserName;
        }
    }
}
