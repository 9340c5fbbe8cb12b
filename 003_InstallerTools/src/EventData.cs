/*
 * Carries the values of one event as fourteen string properties that match, one for one, the names
 * in ParameterNames from EventConfig.cs. Every property starts null, and nothing here validates
 * it.
 */
namespace Installer.Tools
{
  /// <summary>
  /// Event data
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
  }

}
