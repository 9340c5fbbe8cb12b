/*
 * Names the events an application and its installer can report: opening, update checks and their
 * outcomes, errors, closing and installer completion.
 */
namespace Installer.Tools
{
    public enum EventType
    {
        /// <summary>
        /// Members take implicit values from 0 in declaration order, so inserting or reordering
        /// members changes the numbers of later ones.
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
