/*
 * Holds the settings for event reporting as plain data with no logic. EventConfig carries
 * identifier, server address, module, app, source and version strings, and owns one ParameterNames
 * and one EventNames object. ParameterNames and EventData declare the same fourteen string
 * properties under identical names. Every string property here starts as null until a caller sets
 * it.
 */
using System;

namespace SystemUtilities.Tools
{
    public class EventConfig
    {
        public string InstallerId { get; set; }

        public string SoftwareId { get; set; }

        public string ServerUrl { get; set; }

        public string ServerUrlWithResponse { get; set; }

        public string FallbackServerUrlWithResponse { get; set; }

        public string Module { get; set; }

        public string App { get; set; }

        public string FingerPrint { get; set; }

        public string Source { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// The constructor sets this to a new ParameterNames, so it is non-null after construction
        /// unless a caller later assigns null.
        /// </summary>
        public ParameterNames Parameters { get; set; }

        public EventNames Events { get; set; }

        /// <summary>
        /// Creating both nested objects here lets callers write config.Parameters.OS or
        /// config.Events.AppOpened on a new instance without a null check.
        /// </summary>
        public EventConfig()
        {
            this.Parameters = new ParameterNames();
            this.Events = new EventNames();
        }
    }

    /// <summary>
    /// The constructor is empty, so each of the fourteen properties stays null until set.
    /// </summary>
    public class ParameterNames
    {
        public string InstallerId { get; set; }

        public string SoftwareId { get; set; }

        public string Source { get; set; }

        public string EventName { get; set; }

        public string ErrorMessage { get; set; }

        public string FatalError { get; set; }

        public string CurrentVersion { get; set; }

        public string NewVersion { get; set; }

        public string FingerPrint { get; set; }

        public string OS { get; set; }

        public string OSBits { get; set; }

        public string SystemLanguage { get; set; }

        public string DefaultBrowser { get; set; }

        public string CampaignId { get; set; }

        public ParameterNames()
        {
        }
    }

    /// <summary>
    /// Twelve string properties, one for each lifecycle step such as first open, update checks,
    /// close and installer runs; the empty constructor leaves all of them null.
    /// </summary>
    public class EventNames
    {
        public string AppFirstOpened { get; set; }

        public string AppOpened { get; set; }

        public string AppUpdateChecked { get; set; }

        public string AppUpdateFound { get; set; }

        public string AppUpdateNotFound { get; set; }

        public string AppUpdateDownloaded { get; set; }

        public string AppUpdateSuccessfullyInstalled { get; set; }

        public string AppUpdateErrorRegistered { get; set; }

        public string AppClosed { get; set; }

        public string AppGenericErrorOccured { get; set; }

        public string InstallerSuccesfullyPassed { get; set; }

        public string InstallerDeinstallationSuccessfullyPassed { get; set; }

        public EventNames()
        {
        }
    }

    /// <summary>
    /// Has the same property names as ParameterNames, one for one.
    /// </summary>
    public class EventData
    {
        public string InstallerId { get; set; }

        public string SoftwareId { get; set; }

        public string Source { get; set; }

        public string EventName { get; set; }

        public string ErrorMessage { get; set; }

        public string FatalError { get; set; }

        public string CurrentVersion { get; set; }

        public string NewVersion { get; set; }

        public string FingerPrint { get; set; }

        public string OS { get; set; }

        public string OSBits { get; set; }

        public string SystemLanguage { get; set; }

        public string DefaultBrowser { get; set; }

        public string CampaignId { get; set; }

        public EventData()
        {
        }
    }
}
