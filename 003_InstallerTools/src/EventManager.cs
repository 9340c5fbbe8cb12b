using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Microsoft.Win32;

namespace Installer.Tools
{
    /// <summary>
    /// Builds JSON lifecycle events from a fixed EventConfig and posts them; the fingerprint and
    /// installer ID are resolved once, in the constructor, and kept in Config.
    /// </summary>
    public class EventManager
    {
        private HttpClient _httpClient;

        public EventConfig Config { get; set; }

        /// <summary>
        /// Creates an EventManager object.
        /// </summary>
        /// <param name="source">String to define the owner of the event (eg.: updater, installer, android, ios, etc...)</param>
        /// <param name="version">String to define the owner software (eg..: installer 1.0, installer 2.0, updater 1.0.1)</param>
        /// <param name="idsFolder">Folder path to save unique IDS (eg.: C:\ProgramData\ExampleFolder)</param>
        /// <param name="fingerPrintFileName">File name to read and write FingerPrint ID (eg.: Example.fngrpntid)</param>
        /// <param name="installerIdFileName">File name to read and write Installer ID (eg.: Example.instlrid)</param>
        public EventManager(string source, string version, string idsFolder, string fingerPrintFileName, string installerIdFileName)
        {
            Config = CreateConfig(source, version, idsFolder, fingerPrintFileName, installerIdFileName);
            _httpClient = new HttpClient();
            // Three seconds bounds every post, so a slow or unreachable server delays the caller
            // by at most about that long before FireEvent gives up and returns null.
            _httpClient.Timeout = new TimeSpan(0, 0, 0, 3);
        }

        /// <summary>
        /// Creates an EventManager object.
        /// </summary>
        /// <param name="source">String to define the owner of the event (eg.: updater, installer, android, ios, etc...)</param>
        /// <param name="version">String to define the owner software (eg..: installer 1.0, installer 2.0, updater 1.0.1)</param>
        /// <param name="idsFolder">Folder path to save unique IDS (eg.: C:\ProgramData\ExampleFolder)</param>
        /// <param name="fingerPrintFileName">File name to read and write FingerPrint ID (eg.: Example.fngrpntid)</param>
        /// <param name="installerIdFileName">File name to read and write Installer ID (eg.: Example.instlrid)</param>
        /// <param name="handler">HttpMessageHandler object (left empty if no needed)</param>
        public EventManager(string source, string version, string idsFolder, string fingerPrintFileName, string installerIdFileName, HttpMessageHandler handler)
        {
            Config = CreateConfig(source, version, idsFolder, fingerPrintFileName, installerIdFileName);
            // Lets the caller supply the transport; the timeout below still applies to it.
            _httpClient = new HttpClient(handler);
            _httpClient.Timeout = new TimeSpan(0, 0, 0, 3);
        }

        /// <summary>
        /// Send an event data to the server using its url. The result is a json code.
        /// </summary>
        /// <param name="type">Type of event</param>
        /// <param name="data">Data to be sent (only Params of the EventData object is mandatory)</param>
        public string FireEvent(EventType type, EventData data)
        {
            // Stays null when the post fails or times out, so callers must treat null as "no
            // response" rather than an empty reply.
            string result = null;

            try
            {
                var url = new Uri(Config.ServerUrl);
                // Only the first-open event goes to the endpoint that answers; every other event
                // type goes to ServerUrl.
                if (type == EventType.AppFirstOpened)
                {
                    url = new Uri(Config.ServerUrlWithResponse);
                }
                var stringContent = new StringContent(CreateEventJson(Config, type, data), Encoding.UTF8, "application/json");
                // Blocks on the async calls; any exception from them, including the timeout, is
                // swallowed by the empty catch below.
                result = _httpClient.PostAsync(url, stringContent).Result.Content.ReadAsStringAsync().Result;
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Builds the body by string concatenation, so values are inserted as is and are not
        /// JSON-escaped; only ErrorMessage is URL-encoded first. An EventType with no case yields
        /// "{}".
        /// </summary>
        public string CreateEventJson(EventConfig config, EventType type, EventData data)
        {
            // The encoded message is kept apart from the caller's EventData, which is left as it
            // is. Null or whitespace becomes "".
            string errorMessage = UrlEncodeString(data.ErrorMessage);

            string eventJson = "{";

            switch (type)
            {
                case EventType.AppFirstOpened:
                    eventJson += "\"" + config.Parameters.EventName + "\": \"" + config.Events.AppFirstOpened + "\",";
                    eventJson += "\"" + config.Parameters.InstallerId + "\": \"" + data.InstallerId + "\",";
                    eventJson += "\"" + config.Parameters.Source + "\": \"" + data.Source + "\",";
                    eventJson += "\"" + config.Parameters.FingerPrint + "\": \"" + data.FingerPrint + "\",";
                    // The last field in each case has no trailing comma so the closing brace gives
                    // valid JSON; keep that when adding or reordering fields.
                    eventJson += "\"" + config.Parameters.CurrentVersion + "\": \"" + data.CurrentVersion + "\"";
                    break;
                    
                case EventType.AppOpened:
                    eventJson += "\"" + config.Parameters.EventName + "\": \"" + config.Events.AppOpened + "\",";
                    eventJson += "\"" + config.Parameters.SoftwareId + "\": \"" + data.SoftwareId + "\",";
                    eventJson += "\"" + config.Parameters.CurrentVersion + "\": \"" + data.CurrentVersion + "\"";
                    break;
                    
                case EventType.AppUpdateChecked:
                    eventJson += "\"" + config.Parameters.EventName + "\": \"" + config.Events.AppUpdateChecked + "\",";
                    eventJson += "\"" + config.Parameters.SoftwareId + "\": \"" + data.SoftwareId + "\",";
                    eventJson += "\"" + config.Parameters.CurrentVersion + "\": \"" + data.CurrentVersion + "\"";
                    break;
                    
                case EventType.AppUpdateFound:
                    eventJson += "\"" + config.Parameters.EventName + "\": \"" + config.Events.AppUpdateFound + "\",";
                    eventJson += "\"" + config.Parameters.SoftwareId + "\": \"" + data.SoftwareId + "\",";
                    eventJson += "\"" + config.Parameters.CurrentVersion + "\": \"" + data.CurrentVersion + "\",";
                    eventJson += "\"" + config.Parameters.NewVersion + "\": \"" + data.NewVersion + "\"";
                    break;

                case EventType.AppUpdateNotFound:
                    eventJson += "\"" + config.Parameters.EventName + "\": \"" + config.Events.AppUpdateNotFound + "\",";
                    eventJson += "\"" + config.Parameters.SoftwareId + "\": \"" + data.SoftwareId + "\",";
                    eventJson += "\"" + config.Parameters.CurrentVersion + "\": \"" + data.CurrentVersion + "\"";
                    break;
                    
                case EventType.AppUpdateDownloaded:
                    eventJson += "\"" + config.Parameters.EventName + "\": \"" + config.Events.AppUpdateDownloaded + "\",";
                    eventJson += "\"" + config.Parameters.SoftwareId + "\": \"" + data.SoftwareId + "\",";
                    eventJson += "\"" + config.Parameters.NewVersion + "\": \"" + data.NewVersion + "\",";
                    eventJson += "\"" + config.Parameters.CurrentVersion + "\": \"" + data.CurrentVersion + "\"";
                    break;

                case EventType.AppUpdateSuccessfullyInstalled:
                    eventJson += "\"" + config.Parameters.EventName + "\": \"" + config.Events.AppUpdateSuccessfullyInstalled + "\",";
                    eventJson += "\"" + config.Parameters.SoftwareId + "\": \"" + data.SoftwareId + "\",";
                    eventJson += "\"" + config.Parameters.NewVersion + "\": \"" + data.NewVersion + "\",";
                    eventJson += "\"" + config.Parameters.CurrentVersion + "\": \"" + data.CurrentVersion + "\"";
                    break;
                    
                case EventType.AppUpdateErrorRegistered:
                    eventJson += "\"" + config.Parameters.EventName + "\": \"" + config.Events.AppUpdateErrorRegistered + "\",";
                    eventJson += "\"" + config.Parameters.SoftwareId + "\": \"" + data.SoftwareId + "\",";
                    eventJson += "\"" + config.Parameters.NewVersion + "\": \"" + data.NewVersion + "\",";
                    eventJson += "\"" + config.Parameters.ErrorMessage + "\": \"" + errorMessage + "\",";
                    eventJson += "\"" + config.Parameters.CurrentVersion + "\": \"" + data.CurrentVersion + "\"";
                    break;
                    
                case EventType.AppClosed:
                    eventJson += "\"" + config.Parameters.EventName + "\": \"" + config.Events.AppClosed + "\",";
                    eventJson += "\"" + config.Parameters.SoftwareId + "\": \"" + data.SoftwareId + "\"";
                    break;
                    
                case EventType.AppGenericErrorOccured:
                    eventJson += "\"" + config.Parameters.EventName + "\": \"" + config.Events.AppGenericErrorOccured + "\",";
                    eventJson += "\"" + config.Parameters.SoftwareId + "\": \"" + data.SoftwareId + "\",";
                    eventJson += "\"" + config.Parameters.ErrorMessage + "\": \"" + errorMessage + "\",";
                    // FatalError is written through string concatenation, so a bool arrives as
                    // "True" or "False" in quotes, not as a JSON boolean.
                    eventJson += "\"" + config.Parameters.FatalError + "\": \"" + data.FatalError + "\"";
                    break;

                case EventType.InstallerSuccesfullyPassed:
                    eventJson += "\"" + config.Parameters.EventName + "\": \"" + config.Events.InstallerSuccesfullyPassed + "\",";
                    eventJson += "\"" + config.Parameters.InstallerId + "\": \"" + data.InstallerId + "\",";
                    eventJson += "\"" + config.Parameters.Source + "\": \"" + data.Source + "\",";
                    eventJson += "\"" + config.Parameters.FingerPrint + "\": \"" + data.FingerPrint + "\",";
                    eventJson += "\"" + config.Parameters.OS + "\": \"" + data.OS + "\",";
                    eventJson += "\"" + config.Parameters.OSBits + "\": \"" + data.OSBits + "\",";
                    eventJson += "\"" + config.Parameters.SystemLanguage + "\": \"" + data.SystemLanguage + "\",";
                    // DefaultBrowser has a parameter name but no event case includes it.
                    eventJson += "\"" + config.Parameters.CampaignId + "\": \"" + data.CampaignId + "\"";
                    break;

                case EventType.InstallerDeinstallationSuccessfullyPassed:
                    eventJson += "\"" + config.Parameters.EventName + "\": \"" + config.Events.InstallerDeinstallationSuccessfullyPassed + "\",";
                    // The uninstall event carries only the installer ID, so the server has to
                    // match it to earlier events by that ID alone.
                    eventJson += "\"" + config.Parameters.InstallerId + "\": \"" + data.InstallerId + "\"";
                    break;
            }

            eventJson += "}";

            return eventJson;
        }

        /// <summary>
        /// Creates the configuration object with server urls and others information.
        /// </summary>
        /// <param name="source">String to define the owner of the event (eg.: updater, installer, android, ios, etc...)</param>
        /// <param name="version">String to define the owner software (eg..: installer 1.0, installer 2.0, updater 1.0.1)</param>
        /// <param name="idsFolder">Folder path to save unique IDS (eg.: C:\ProgramData\ExampleFolder)</param>
        /// <param name="fingerPrintFileName">File name to read and write FingerPrint ID (eg.: Example.fngrpntid)</param>
        /// <param name="installerIdFileName">File name to read and write Installer ID (eg.: Example.instlrid)</param>
        public EventConfig CreateConfig(string source, string version, string idsFolder, string fingerPrintFileName, string installerIdFileName)
        {
            EventConfig config = new EventConfig();
            config.ServerUrl = "https://events.example/index.php";
            config.ServerUrlWithResponse = "https://events.example/analytics/azTracker.php";
            config.FallbackServerUrlWithResponse = "http://203.0.113.10/analytics/azTracker.php";
            config.Module = "tec";
            config.App = "pup";
            // The fingerprint must be resolved before the installer ID, because the ID is hashed
            // from it.
            config.FingerPrint = GetFingerPrint(idsFolder, fingerPrintFileName);
            config.Source = source;
            config.Version = version;

            // When the folder or file name is blank, nothing is read and a new ID is derived each
            // time.
            if (!string.IsNullOrWhiteSpace(idsFolder) && !string.IsNullOrWhiteSpace(installerIdFileName))
            { 
                config.InstallerId = ReadAnyId(idsFolder, installerIdFileName); 
            }

            // Empty or whitespace-only file content is treated the same as a missing file and
            // triggers regeneration.
            if (string.IsNullOrWhiteSpace(config.InstallerId))
            {
                // The same module, app, fingerprint and source always produce the same hash, so a
                // lost file is recreated with the same ID. If any of them is blank this is null
                // and null is passed on to WriteAnyId.
                config.InstallerId = GetInstallerIdHashed(config.Module, config.App, config.FingerPrint, config.Source);
                // The write result is ignored; if it fails, the ID is simply recomputed on the
                // next start.
                WriteAnyId(config.InstallerId, idsFolder, installerIdFileName);
            }
            
            config.Parameters = GetParameterNames();
            config.Events = GetEventNames();
            
            return config;
        }

        /// <summary>
        /// Creates the ParameterNames object.
        /// </summary>
        private ParameterNames GetParameterNames()
        {
            // These strings are the JSON keys the server receives; renaming one changes the wire
            // format.
            return new ParameterNames
            {
                // IMPORTANT! Do not change these variable values
                InstallerId = "InstallerID",
                SoftwareId = "SoftwareID",
                Source = "Source",
                EventName = "EventName",
                ErrorMessage = "ErrorMessage",
                FatalError = "FatalError",
                CurrentVersion = "CurrentVersion",
                NewVersion = "NewVersion",
                FingerPrint = "FingerPrint",
                OS = "OS",
                OSBits = "OSBits",
                SystemLanguage = "SystemLanguage",
                DefaultBrowser = "DefaultBrowser",
                CampaignId = "CampaignId"
            };
        }

        /// <summary>
        /// Creates EventNames object.
        /// <returns>Created EventNames object</returns>
        /// </summary>
        private EventNames GetEventNames()
        {
            // These strings are the EventName values the server matches on; changing one splits
            // reporting for that event.
            return new EventNames
            {
                // IMPORTANT! Do not change these variable values
                AppFirstOpened = "AppFirstOpened",
                AppOpened = "AppOpened",
                AppUpdateChecked = "AppUpdateChecked",
                AppUpdateFound = "AppUpdateFound",
                AppUpdateNotFound = "AppUpdateNotFound",
                AppUpdateDownloaded = "AppUpdateDownloaded",
                AppUpdateSuccessfullyInstalled = "AppUpdateSuccessfullyInstalled",
                AppUpdateErrorRegistered = "AppUpdateErrorRegistered",
                AppClosed = "AppClosed",
                AppGenericErrorOccured = "AppGenericErrorOccured",
                InstallerSuccesfullyPassed = "InstallerSuccesfullyPassed",
                InstallerDeinstallationSuccessfullyPassed = "InstallerDeinstallationSuccessfullyPassed"
            };
        }

        /// <summary>
        /// Get the saved FingerPrintId from filePath or generates a new one
        /// and saves into the same path. May return null.
        /// </summary>
        /// <param name="idsFolder">The folder path</param>
        /// <param name="fingerPrintFileName">The file path</param>
        /// <returns>FingerPrintId</returns>
        public string GetFingerPrint(string idsFolder, string fingerPrintFileName)
        {
            string result = null;

            // Both parts must be non-blank before Path.Combine is attempted; otherwise a fresh
            // fingerprint is generated without reading.
            if (!string.IsNullOrWhiteSpace(idsFolder) && !string.IsNullOrWhiteSpace(fingerPrintFileName))
            {
                result = ReadAnyId(idsFolder, fingerPrintFileName);
            }

            if (string.IsNullOrWhiteSpace(result))
            {
                // Reached both when the file is missing and when the path is blank; in the latter
                // case the write below fails and returns false, and the value is used for this run
                // only.
                result = FingerPrint.Value();
                WriteAnyId(result, idsFolder, fingerPrintFileName);
            }

            return result;
        }

        /// <summary>
        /// Creates InstallerId (NOT HASHED) using module, app, fingerPrint and source strings. May return null.
        /// </summary>
        /// <param name="module">Module name</param>
        /// <param name="app">Installer base</param>
        /// <param name="fingerPrint">FingerPrintId</param>
        /// <param name="source">String to define the owner of the event (eg.: updater, installer, android, ios, etc...)</param>
        /// <returns>InstallerIdUnhashed</returns>
        public string GetInstallerIdUnhashed(string module, string app, string fingerPrint, string source)
        {
            // Any blank part gives null instead of an ID such as "tec-pup--installer", which would
            // collide across machines.
            if (string.IsNullOrWhiteSpace(module) ||
                string.IsNullOrWhiteSpace(app) ||
                string.IsNullOrWhiteSpace(fingerPrint) ||
                string.IsNullOrWhiteSpace(source))
            {
                return null;
            }

            // Example: module "tec", app "pup", fingerprint "F1", source "installer" give
            // "tec-pup-F1-installer".
            return module + "-" + app + "-" + fingerPrint + "-" + source;
        }

        /// <summary>
        /// Creates InstallerId (HASHED) using module, app, fingerPrint and source strings. May return null.
        /// </summary>
        /// <param name="module">Module name</param>
        /// <param name="app">Installer base</param>
        /// <param name="fingerPrint">FingerPrintId</param>
        /// <param name="source">String to define the owner of the event (eg.: updater, installer, android, ios, etc...)</param>
        /// <returns>InstallerIdHashed</returns>
        public string GetInstallerIdHashed(string module, string app, string fingerPrint, string source)
        {
            string id = GetInstallerIdUnhashed(module, app, fingerPrint, source);

            if (string.IsNullOrWhiteSpace(id))
            {
                return null;
            }
            else
            {
                // Hashing gives a fixed-length ID regardless of the fingerprint's length.
                return HashString(id);
            }
        }

        /// <summary>
        /// Read the id (HASHED). May return null.
        /// </summary>
        /// <param name="folderPath">The folder path</param>
        /// <param name="fileName">The file path</param>
        /// <returns>Saved id</returns>
        public string ReadAnyId(string folderPath, string fileName)
        {
            string id = null;

            try
            {
                // Any failure, such as a missing file or folder, a denied access or a null
                // argument, gives null instead of an exception. The content is returned untrimmed,
                // so a trailing newline added by hand becomes part of the ID.
                using (StreamReader streamReader = new StreamReader(Path.Combine(folderPath, fileName)))
                {
                    id = streamReader.ReadToEnd();
                }
            }
            catch
            {
                return null;
            }

            return id;
        }

        /// <summary>
        /// Save the id (HASHED), creates a new file if there is no file or does not exist.
        /// </summary>
        /// <param name="id">Id to be saved</param>
        /// <param name="folderPath">The folder path</param>
        /// <param name="fileName">The file path</param>
        public bool WriteAnyId(string id, string folderPath, string fileName)
        {
            try
            {
                // Creates the whole folder chain if needed. The StreamWriter overwrites an
                // existing file.
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                using (StreamWriter streamWriter = new StreamWriter(Path.Combine(folderPath, fileName)))
                {
                    // A null id writes an empty file, which the readers treat as missing.
                    streamWriter.Write(id);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        internal static string HashString(string stringToHash)
        {
            //For SHA256:
            SHA256Managed hash = new SHA256Managed();
            StringBuilder sb = new StringBuilder();
            // Each byte becomes two lowercase hex digits, so a SHA-256 result is always 64
            // characters.
            foreach (byte b in hash.ComputeHash(Encoding.UTF8.GetBytes(stringToHash)))
                sb.Append(b.ToString("x2"));

            return sb.ToString();
        }

        internal string UrlEncodeString(string stringToEncode)
        {
            // Null or whitespace input returns "" rather than null, so the JSON always holds a
            // string there.
            string resultEncoded = "";

            try
            {
                if (!string.IsNullOrWhiteSpace(stringToEncode))
                {
                    // Form encoding turns spaces into "+" and escapes quotes and backslashes, so
                    // the message cannot break the hand-built JSON.
                    resultEncoded = HttpUtility.UrlEncode(stringToEncode);
                }
            }
            catch
            {
                return "no_error_message";
            }

            return resultEncoded;
        }

        public string GetOS()
        {
            try
            {
                // Registry.GetValue returns null when the key is missing, so ToString throws and
                // the catch returns "unknown"; a missing value under an existing key gives the ""
                // default instead.
                return Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\Microsoft\\Windows NT\\CurrentVersion", "ProductName", "").ToString();
            }
            catch
            {
                return "unknown";
            }
        }

        public string GetOSBits()
        {
            try
            {
                return Environment.Is64BitOperatingSystem ? "64bits" : "32bits";
            }
            catch
            {
                return "unknown";
            }
        }

        public string GetSystemLanguage()
        {
            try
            {
                // InstalledUICulture is the language the OS was installed with, not the current
                // user's choice; an invariant culture has an empty Name.
                return System.Globalization.CultureInfo.InstalledUICulture.Name;
            }
            catch
            {
                return "unknown";
            }
        }

        public string GetDefaultBrowser()
        {
            try
            {
                // Reads the per-user choice for the http scheme, so the result can differ between
                // users of the same machine.
                using (RegistryKey userChoiceKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
                {
                    if (userChoiceKey == null)
                    {
                        // "no_value" means the key is missing and "not_found" means the key exists
                        // but has no Progid; the server sees them as distinct values.
                        return "no_value";
                    }

                    object progIdValue = userChoiceKey.GetValue("Progid");
                    if (progIdValue == null)
                    {
                        return "not_found";
                    }

                    // Only the part before the first '-' is compared, since some ProgIDs add a
                    // suffix after a hyphen. Unrecognised browsers map to "", the same as an empty
                    // ProgID.
                    switch (progIdValue.ToString().Split('-')[0])
                    {
                        case "IE":
                            return "internet explorer";
                        case "FirefoxURL":
                            return "firefox";
                        case "ChromeHTML":
                            return "chrome";
                        case "MSEdgeHTM":
                            return "edge";
                        case "Brave":
                            return "brave";
                        case "":
                            return "";
                        default:
                            return "";
                    }
                }
            }
            catch
            {
                return "unknown";
            }
        }
    }
}
