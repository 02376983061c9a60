/*
 * Builds install items for software modules. Create picks InstallItemDrivers when the module is a
 * SoftwareModuleWebDrivers and a plain InstallItem otherwise, handing each the shared logger and
 * process starter. Required or primary modules are then wrapped in a CombinedInstallItem, and the
 * list overload wraps the given items directly.
 */
using System.Collections.Generic;
using log4net;

namespace Ixtelin.WelmeVia
{
    public class InstallItemFactory : IInstallItemFactory
    {
        private readonly ILog logger;
        private readonly IProcessStarter processStarter;

        public InstallItemFactory(ILog logger, IProcessStarter processStarter)
        {
            this.logger = logger;
            this.processStarter = processStarter;
        }

        public IInstallItem Create(string filePath, string installLocation, ISoftwareModule softwareModule)
        {
            IInstallItem result;
            SoftwareModuleWebDrivers drivers = softwareModule as SoftwareModuleWebDrivers;
            if (drivers != null)
            {
                result = new InstallItemDrivers(filePath, installLocation, drivers, logger, processStarter);
            }
            else
            {
                result = new InstallItem(filePath, installLocation, softwareModule, logger, processStarter);
            }

            // For example, a driver module with IsRequired set comes back as a CombinedInstallItem
            // that holds one InstallItemDrivers.
            if (softwareModule.IsRequired || softwareModule.IsPrimaryModule)
            {
                IInstallItem primaryInstall = result;
                result = new CombinedInstallItem(new List<IInstallItem>() { primaryInstall }, logger);
            }

            return result;
        }

        public IInstallItem Create(List<IInstallItem> installItems)
        {
            return new CombinedInstallItem(installItems, logger);
        }
    }
}
