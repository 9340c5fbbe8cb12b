/*
 * Holds settings as plain string properties: identifiers, server addresses and descriptive
 * metadata, plus two nested groups. One group has a name for each EventData property and the other
 * has names for app and installer events. The types only store values; nothing here reads, checks
 * or sends them.
 */
namespace Installer.Tools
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

    public ParameterNames Parameters { get; set; }

    public EventNames Events { get; set; }

    /// <summary>
    /// The constructor creates both nested groups, so Parameters and Events are non-null right
    /// after construction. Their string properties stay null until assigned, and a setter can still
    /// replace either group with null.
    /// </summary>
    public EventConfig() {
      Parameters = new ParameterNames();
      Events = new EventNames();
    }
  }

  /// <summary>
  /// Has one string property for each of the fourteen EventData properties, under the same names.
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
  }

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

  }
}
