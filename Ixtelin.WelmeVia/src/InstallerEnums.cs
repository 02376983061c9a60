/*
 * Enumerations for installer outcomes, navigation direction and how a prompt was reached.
 */
namespace Ixtelin.WelmeVia
{
    public enum InstallerErrorCodes
    {
        None = 0,
        RestartRequired = 1,
        UserCanceled = 2,
        /// <summary>
        /// Every error code is negative: install errors run from -100 to -106 and uninstall errors
        /// from -200 to -206, while None, RestartRequired and UserCanceled are 0 to 2.
        /// </summary>
        InstallErrorUnknownError = -100,
        InstallErrorAccessDenied = -101,
        InstallErrorInsufficientDiskSpace = -102,
        InstallErrorFileNotFound = -103,
        InstallErrorInvalidInstallParameters = -104,
        InstallErrorSystemRequirements = -105,
        InstallErrorInvalildSignature = -106,
        UninstallErrorUnknownError = -200,
        UninstallErrorUninstallExeFileNotFound = -201,
        UninstallErrorInvalidUninstallParameters = -202,
        UninstallErrorInvalildSignature = -206,
    }

    public enum NavigationDirection
    {
        Forward = 0,
        Backward = 1,
    }

    public enum PromType
    {
        Uninstall = 0,
        Applist = 1,
        PromPage = 2,
        Direct = 3,
    }
}
