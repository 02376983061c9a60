/*
 * Contract for recording the result of a run in one call, given the module list, drivers grouped
 * by device, the items installed and uninstalled, the product list, the install location and the
 * installer configuration.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using UpdateUtility;

namespace Ixtelin.WelmeVia
{
    public interface IModuleRegistrationHelper
    {
        void RegisterInstalledModulesAndDevices(SoftwareModulesList softwareModulesList, Dictionary<Device, List<UpdateModule>> drivers, List<IInstallItem> installedItems, List<IInstallItem> uninstalledItems, Dictionary<string, List<string>> productList, string installLocation, InstallerConfiguration installerConfiguration);
    }
}
