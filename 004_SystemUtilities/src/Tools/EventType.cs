/*
 * Enumerates app events: opening, update checks and installs, errors, closing and installer runs.
 */
namespace SystemUtilities.Tools
{
    public enum EventType
    {
        /// <summary>
        /// Values count from zero in declaration order, so inserting a member renumbers every later
        /// one.
        /// </summary>
        AppFirstOpened,
        AppOpened,
        AppUpdateChecked,
        AppUpdateFound,
        AppUpdateNotFound,
        AppUpdateDownloaded,
        AppUpdateSuccessfullyInstalled,
        AppUpdateErrorRegistered,
        AppClosed,
        AppGenericErrorOccured,
        InstallerSuccesfullyPassed,
        InstallerDeinstallationSuccessfullyPassed
    }
}
