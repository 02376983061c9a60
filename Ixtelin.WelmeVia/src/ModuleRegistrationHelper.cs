/*
 * Records what an install run left on the machine with the update utility, but only when the
 * Natasha service is installed. Installed items are flattened into module ids and modules, leaving
 * out web-driver modules. Visible primary modules become products, each with an icon from
 * Products.xml or its launch folder, an optional discovery endpoint and launch details. Modules
 * are then registered under those products together with their primary required dependencies,
 * leftover hidden modules are registered, and devices and their driver modules follow. Finally,
 * optional modules of uninstalled items are removed.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UpdateUtility;
using Ixtelin.WelmeVia.Resources;
using Unity;
using IO = System.IO;

namespace Ixtelin.WelmeVia;

public class ModuleRegistrationHelper : IModuleRegistrationHelper
{
    private readonly ILog logger;
    private readonly IServicesHelper servicesHelper;
    private readonly IUpdateUtil updateUtil;
    private readonly IXmlSerializer xmlSerializer;

    /// <summary>
    /// The serializer is the Unity registration named "ServerXmlSerializer"; here it only reads
    /// Products.xml.
    /// </summary>
    public ModuleRegistrationHelper(log4net.ILog logger, IServicesHelper servicesHelper, UpdateUtility.IUpdateUtil updateUtil, [Dependency("ServerXmlSerializer")] IXmlSerializer xmlSerializer)
    {
        this.logger = logger;
        this.servicesHelper = servicesHelper;
        this.updateUtil = updateUtil;
        this.xmlSerializer = xmlSerializer;
    }

    /// <summary>
    /// productList is changed in place: missing products gain an empty list, and ids of modules
    /// registered here are removed from the lists. Failures for a single product, module or device
    /// are logged and skipped rather than thrown.
    /// </summary>
    public void RegisterInstalledModulesAndDevices(SoftwareModulesList softwareModulesList, Dictionary<UpdateUtility.Device, List<UpdateUtility.UpdateModule>> drivers, List<IInstallItem> installedItems,
                                                   List<IInstallItem> uninstalledItems, Dictionary<string, List<string>> productList, string installLocation, InstallerConfiguration installerConfiguration)
    {

        // The dump of every input runs only with a logger; later steps use null-conditional
        // logging instead.
        if (logger != null)
        {
            logger.Debug("Registering Installed Devices and modules.");

            logger.Debug("Software Modules List:");

            foreach (ISoftwareModule softwareModule in softwareModulesList)
            {
                logger.Debug($"Product = {softwareModule.Product}, Name = {softwareModule.ModuleId}, Version = {softwareModule.Version}");

                foreach (string productsCombined in softwareModule.ProductsCombined)
                {
                    logger.Debug($"ProductsCombined = {productsCombined}");
                }
            }

            logger.Debug("Drivers List:");

            foreach (KeyValuePair<Device, List<UpdateModule>> kv in drivers)
            {
                // The device line is skipped for a null key or device name, but that key's module
                // list is still logged.
                if (kv.Key != null && kv.Key.DeviceName != null)
                {
                    logger.Debug($"Device VID = {kv.Key?.Vid}, Device PID = {kv.Key?.Pid}, Device EID = {kv.Key?.Edition}, Device Name = {kv.Key?.DeviceName}");
                }

                foreach (UpdateModule updateModule in kv.Value)
                {
                    logger.Debug($"Name = {updateModule.Name}, Version = {updateModule.Version}");
                }
            }

            logger.Debug("Installed Items List:");

            foreach (IInstallItem installItem in installedItems)
            {
                logger.Debug($"Name = {installItem.ModuleId}");
            }

            logger.Debug("Product List:");

            foreach (KeyValuePair<string, List<string>> keyValue in productList)
            {
                logger.Debug($"Product = {keyValue.Key}");

                foreach (string str in keyValue.Value)
                {
                    logger.Debug($"Item in Product = {str}");
                }
            }

            logger.Debug($"Install Location: {installLocation}");
        }


        // installSet holds every module id from the installed items and later decides which driver
        // modules are registered; installedModules holds their module objects, excluding
        // SoftwareModuleWebDrivers.
        HashSet<string> installSet = new HashSet<string>();
        List<ISoftwareModule> installedModules = new List<ISoftwareModule>();

        // Maps each product registered in this run to its module-id list from productList; ids
        // still in a list after module registration were not registered in this run.
        Dictionary<string, List<string>> installedProducts = new Dictionary<string, List<string>>();

        foreach (IInstallItem installItem in installedItems)
        {
            foreach (string moduleId in installItem.GetAllModuleIds())
            {
                installSet.Add(moduleId);
            }

            List<ISoftwareModule> items = installItem.GetAllModules().Where(m => m is not SoftwareModuleWebDrivers).ToList();

            if (items.Any())
            {
                installedModules.AddRange(items);
            }
        }

        // Without the service nothing is registered or removed; only the debug dump above runs.
        if (servicesHelper.IsServiceInstalled(VarNames.NatashaServiceName))
        {
            // Visible optional primary modules are the products to register, while primary modules
            // that are required or hidden are registered only as dependencies of other modules
            // below.
            List<ISoftwareModule> primaryModules = installedModules.Where(s => s.IsPrimaryModule && !s.IsRequired && !s.IsHiddenModule).ToList();
            List<ISoftwareModule> primaryRequiredModules = installedModules.Where(s => s.IsPrimaryModule && (s.IsRequired || s.IsHiddenModule)).ToList();
            HashSet<string> natashaProducts = new HashSet<string>();
            // Primary modules already on the machine, even when not part of this run, so their
            // products still accept module registrations.
            List<ISoftwareModule> installedPrimaryModules = softwareModulesList.Where(s => s.IsPrimaryModule && !s.IsRequired && !s.IsHiddenModule && s.IsModuleInstalled()).ToList();

            List<NatashaProductInfo> localProducts;
            // Any failure to read the product file falls back to an empty list, so the icon lookup
            // simply finds nothing.
            try
            {
                string path = IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ixtelin", "Ixtelin Central", "Update", "Products.xml");

                if (IO.File.Exists(path))
                {
                    // DeserializePath logs and returns null on unreadable XML, hence the null
                    // check.
                    localProducts = xmlSerializer.DeserializePath<List<NatashaProductInfo>>(path);

                    if (localProducts == null)
                    {
                        localProducts = new List<NatashaProductInfo>();
                    }
                }
                else
                {
                    localProducts = new List<NatashaProductInfo>();
                }
            }
            catch (Exception ex)
            {
                localProducts = new List<NatashaProductInfo>();
                logger?.Error($"Error trying to read products: {ex.Message}", ex);
            }

            foreach (ISoftwareModule installedModule in primaryModules)
            {
                // Modules flagged DoNotRegisterForNatasha are skipped here entirely and get no
                // product registration, no natashaProducts entry and no installedProducts entry.
                if (!installedModule.DoNotRegisterForNatasha)
                {
                    //Product
                    logger?.Debug($"Registering Product: Product = {installedModule.Product}, Version = {installedModule.Version}");

                    try
                    {
                        string absoluteLaunchPath = null;
                        string iconLocation = null;

                        if (!string.IsNullOrEmpty(installedModule.LaunchFilePath))
                        {
                            absoluteLaunchPath = installedModule.GetAbsoluteLaunchPath(installLocation);
                        }

                        // Names are matched ignoring case under the current culture, and an icon
                        // path stored earlier wins over any search below.
                        NatashaProductInfo localProduct = localProducts != null ? localProducts.FirstOrDefault(p => p.Name.Equals(installedModule.Product, StringComparison.CurrentCultureIgnoreCase)) : null;

                        if (localProduct != null)
                        {
                            iconLocation = localProduct.IconPath;
                            logger?.Debug($"Using icon path that was previously registered ({installedModule.Product}): {iconLocation}");
                        }

                        // The fallback icon search runs only when there is no stored icon and
                        // there is a launch path to search beside.
                        if (string.IsNullOrEmpty(iconLocation) && !string.IsNullOrEmpty(absoluteLaunchPath))
                        {
                            try
                            {
                                string directory = IO.Path.GetDirectoryName(absoluteLaunchPath);

                                var theme = ConfigurationManager.AppSettings["Theme"];

                                var themeIcos = IO.Directory.EnumerateFiles(directory, "*.ico", SearchOption.TopDirectoryOnly);
                                // The default pick is the first .ico file in the launch folder's
                                // top level.
                                iconLocation = IO.Directory.EnumerateFiles(directory, "*.ico", SearchOption.TopDirectoryOnly).FirstOrDefault();

                                // With Theme set to dark in any letter case, the first .ico whose
                                // path lacks "light" replaces it; for example, app_light.ico and
                                // app_dark.ico yield app_dark.ico, and if every .ico contains
                                // "light" the result is null.
                                if (themeIcos != null && theme.ToLower().Equals("dark"))
                                {
                                    iconLocation = themeIcos.FirstOrDefault(d => !d.ToLower().Contains("light"));
                                }


                                logger?.Debug($"Found ico file for ({installedModule.Product}): {iconLocation}");
                            }
                            catch (Exception ex)
                            {
                                logger?.Error($"Failed to get fallback icon for ({installedModule.Product}): {ex.Message}", ex);
                            }
                        }

                        if (!installedModule.DoNotRegisterForNatasha)
                        {
                            // new Version throws on a version string it cannot parse; the outer
                            // catch then skips this product, so it is added to neither
                            // natashaProducts nor installedProducts here.
                            updateUtil.RegisterProductWithDisplayVersion(installedModule.Product, new Version(installedModule.Version), installedModule.DisplayVersion, iconLocation);

                            // Endpoint setup happens only when the installer configuration names a
                            // discovery endpoint.
                            if (!string.IsNullOrEmpty(installerConfiguration.DiscoveryEndpointName))
                            {
                                var productsPath = IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ixtelin", "Ixtelin Central", "Update", "Products.xml");
                                try
                                {
                                    var isWritable = false;
                                    var attempts = 0;
                                    // Polls up to 30 times, one second apart, until the product
                                    // file opens writable. The sleep also runs after a successful
                                    // open, so this waits at least one second, and SetEndpoint is
                                    // called even after 30 failed attempts.
                                    do
                                    {
                                        // FileMode.Open throws when the file is absent, so
                                        // SetEndpoint is skipped and the failure is logged below.
                                        // While another process holds it open, it is tried again.
                                        try
                                        {
                                            // FileMode.Open without a FileAccess argument requests
                                            // read and write access, so a successful open leaves
                                            // CanWrite true and ends the loop.
                                            using (var productsStream = new FileStream(productsPath, FileMode.Open))
                                            {
                                                var canRead = productsStream.CanRead;
                                                isWritable = productsStream.CanWrite;
                                                logger?.Error("Products.xml CanRead:" + canRead.ToString());
                                                logger?.Error("Products.xml isLock:" + isWritable.ToString());
                                            }
                                        }
                                        catch (IOException) when (IO.File.Exists(productsPath))
                                        {
                                        }
                                        Thread.Sleep(TimeSpan.FromSeconds(1));
                                        attempts++;
                                    }
                                    while (isWritable == false && (attempts < 30));
                                    updateUtil.SetEndpoint(installedModule.Product, installerConfiguration.DiscoveryEndpointName);
                                }
                                catch (Exception ex)
                                {
                                    logger?.Error($"Failed to SetEndpoint ({installedModule.Product}): {ex.Message}", ex);

                                    // On failure, lists the processes holding the product file to
                                    // help trace a lock.
                                    foreach (Process lockingProcess in FileUtil.WhoIsLocking(productsPath))
                                    {
                                        logger?.Error(lockingProcess.ProcessName + "is locking prodcuts.xml");
                                    }
                                }
                            }
                        }

                        // natashaProducts gates module registration below; products reach it only
                        // here or through installedPrimaryModules.
                        natashaProducts.Add(installedModule.Product);

                        // Launch details need a launch path that resolves to an existing file, and
                        // a failure here is logged without skipping the product bookkeeping below.
                        if (!installedModule.DoNotRegisterForNatasha && !string.IsNullOrEmpty(installedModule.LaunchFilePath) && !string.IsNullOrEmpty(absoluteLaunchPath) && IO.File.Exists(absoluteLaunchPath))
                        {
                             logger?.Debug($"Setting launch details: Product = {installedModule.Product}, Path = {absoluteLaunchPath}");

                            try
                            {
                                updateUtil.SetLaunchDetails(installedModule.Product, absoluteLaunchPath, string.Empty);
                            }
                            catch (Exception ex)
                            {
                                logger?.Error($"Failed to SetLaunchDetails ({installedModule.Product}): {ex.Message}", ex);
                            }
                        }

                        // Each product gets one entry. The list is taken from productList, or a
                        // new empty list is added there, so the same list object is shared by both
                        // dictionaries.
                        if (!installedProducts.ContainsKey(installedModule.Product))
                        {
                            logger?.Debug($"installedProducts does not contain: Product = {installedModule.Product}");

                            if (!productList.TryGetValue(installedModule.Product, out List<string> modules))
                            {
                                logger?.Debug($"productList does not contain: Product = {installedModule.Product}");
                                modules = new List<string>();
                                productList.Add(installedModule.Product, modules);
                            }

                            installedProducts.Add(installedModule.Product, modules);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger?.Error($"Error registering product: Product = {installedModule.Product}, Version = {installedModule.Version}", ex);
                    }
                }
            }

            // Adds products of primary modules already on the machine, so their modules are
            // registered even when the product itself was not registered in this run.
            foreach (ISoftwareModule softwareModule in installedPrimaryModules)
            {
                if (!natashaProducts.Contains(softwareModule.Product))
                {
                    natashaProducts.Add(softwareModule.Product);
                }
            }

            // Registers each installed module under its product, skipping modules that have no
            // product or whose product is not in natashaProducts.
            foreach (ISoftwareModule softwareModulesItem in installedModules)
            {
                if (string.IsNullOrEmpty(softwareModulesItem.Product))
                {
                    continue;
                }

                if (!natashaProducts.Contains(softwareModulesItem.Product))
                {
                    logger?.Debug($"Incorrect Module set as product: Product = {softwareModulesItem.Product}, Name = {softwareModulesItem.ModuleId}, Version = {softwareModulesItem.Version}");
                    continue;
                }

                logger?.Debug($"Registering Module: Product = {softwareModulesItem.Product}, Name = {softwareModulesItem.ModuleId}, Version = {softwareModulesItem.Version}");

                try
                {
                    // A product found only through installedPrimaryModules has no entry, so
                    // removals for it go to a local list that is discarded.
                    if (!installedProducts.TryGetValue(softwareModulesItem.Product, out List<string> productModuleIds))
                    {
                        logger?.Debug($"installedProducts does not contain: Product = {softwareModulesItem.Product}");
                        productModuleIds = new List<string>();
                    }

                    if (!softwareModulesItem.DoNotRegisterForNatasha)
                    {
                        updateUtil.RegisterModule(softwareModulesItem.Product, softwareModulesItem.ModuleId, new Version(softwareModulesItem.Version), softwareModulesItem.ConvertToUpdateModule());
                        // Removing the id here also removes it from the caller's productList,
                        // because the list is shared.
                        productModuleIds.Remove(softwareModulesItem.ModuleId);
                    }

                    // Dependencies are matched by exact, case-sensitive module id against this
                    // run's primary required or hidden modules and are registered under the
                    // dependent module's product, once for each dependent that names them.
                    foreach (string moduleDependency in softwareModulesItem.ModuleDependencies)
                    {
                        ISoftwareModule primaryRequiredModule = primaryRequiredModules.FirstOrDefault(m => m.ModuleId.Equals(moduleDependency));

                        if (primaryRequiredModule != null)
                        {
                            logger?.Debug($"Registering Module: Product = {softwareModulesItem.Product}, Name = {primaryRequiredModule.ModuleId}, Version = {primaryRequiredModule.Version}");

                            if (!softwareModulesItem.DoNotRegisterForNatasha)
                            {
                                updateUtil.RegisterModule(softwareModulesItem.Product, primaryRequiredModule.ModuleId, new Version(primaryRequiredModule.Version), primaryRequiredModule.ConvertToUpdateModule());
                                productModuleIds.Remove(primaryRequiredModule.ModuleId);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger?.Error($"Error registering module: Product = {softwareModulesItem.Product}, Name = {softwareModulesItem.ModuleId}, Version = {softwareModulesItem.Version}", ex);
                }
            }

            // Ids still listed were not registered above; each is looked up in the full module
            // list and registered only if it is hidden, while other leftovers are left alone.
            foreach (KeyValuePair<string, List<string>> keyValuePair in installedProducts)
            {
                if (keyValuePair.Value.Any<string>())
                {
                    logger?.Debug($"\"{keyValuePair.Key}\" has modules not installed because it already installed:");

                    foreach (string alreadyInstalled in keyValuePair.Value)
                    {
                        // The lookup uses the exact module id; an id absent from
                        // softwareModulesList gives null, which the pattern below skips.
                        ISoftwareModule module = softwareModulesList.FirstOrDefault(m => m.ModuleId.Equals(alreadyInstalled));

                        if (module is { IsHiddenModule: true })
                        {
                            logger?.Debug($"Registering Installed Module: Product = {keyValuePair.Key}, Name = {module.ModuleId}, Version = {module.Version}");
                            updateUtil.RegisterModule(keyValuePair.Key, module.ModuleId, new Version(module.Version), module.ConvertToUpdateModule());
                        }
                    }
                }
            }

            // The first module that downloads device drivers and whose product was registered in
            // this run owns every driver module registered below; when there is none, devices are
            // still registered but their modules are not.
            ISoftwareModule moduleRequiredDrivers = softwareModulesList.FirstOrDefault(s => s.DownloadDeviceDrivers && installedProducts.ContainsKey(s.Product));

            // Diagnostic dumps only; they change no state.
            foreach (var softwareModule in softwareModulesList)
            {
                logger?.Debug(softwareModule.DisplayName + ":" + softwareModule.Product + ":" + softwareModule.DownloadDeviceDrivers);
            }

            foreach (var softwareModule in softwareModulesList.Where(s => s.DownloadDeviceDrivers && installedProducts.ContainsKey(s.Product)))
            {
                logger?.Debug(softwareModule.DisplayName + ":" + softwareModule.Product + ":" + softwareModule.DownloadDeviceDrivers);
            }

            foreach (KeyValuePair<string, List<string>> keyValuePair in installedProducts)
            {
                logger?.Debug($"installedProducts" + keyValuePair.Key);
            }

            logger?.Debug($"moduleRequiredDrivers == null:" + (moduleRequiredDrivers == null));

            if (moduleRequiredDrivers != null || drivers.Count > 0)
            {
                foreach (KeyValuePair<Device, List<UpdateModule>> keyValuePair in drivers)
                {
                    logger?.Debug($"Registering Device: VID = {keyValuePair.Key.Vid}, PID = {keyValuePair.Key.Pid}, EID = {keyValuePair.Key.Edition}, Name = {keyValuePair.Key.DeviceName}");

                    try
                    {
                        // A failed device registration is logged, and that device's driver modules
                        // are still considered.
                        updateUtil.RegisterDevice(keyValuePair.Key);
                    }
                    catch (Exception ex)
                    {
                        logger?.Error($"Error registering device: Product = VID = {keyValuePair.Key.Vid}, PID = {keyValuePair.Key.Pid}, EID = {keyValuePair.Key.Edition}, Name = {keyValuePair.Key.DeviceName}", ex);
                    }

                    foreach (UpdateModule updateModule in keyValuePair.Value)
                    {
                        // Only driver modules that were part of the installed items are
                        // registered. updateModule.Version is already a Version, so no parsing
                        // happens here.
                        if (installSet.Contains(updateModule.Name))
                        {
                            logger?.Debug($"Registering Module: Product = {moduleRequiredDrivers?.Product}, Name = {updateModule.Name}, Version = {updateModule.Version}");

                            try
                            {
                                if (moduleRequiredDrivers != null)
                                {
                                    updateUtil.RegisterModule(moduleRequiredDrivers?.Product, updateModule.Name, updateModule.Version, updateModule);
                                }
                            }
                            catch (Exception ex)
                            {
                                logger?.Error($"Error registering module - Product = {moduleRequiredDrivers?.Product}, Name = {updateModule.Name}, Version = {updateModule.Version}: {ex.Message}", ex);
                            }
                        }
                    }
                }
            }

            // Removal runs only for a non-null uninstalled list and gathers modules the same way
            // as for installed items, again excluding web-driver modules.
            if (uninstalledItems != null)
            {
                HashSet<string> uninstalledModuleIds = new HashSet<string>();
                List<ISoftwareModule> uninstallModules = new List<ISoftwareModule>();

                foreach (IInstallItem installItem in uninstalledItems)
                {
                    foreach (string moduleId in installItem.GetAllModuleIds())
                    {
                        uninstalledModuleIds.Add(moduleId);
                    }

                    List<ISoftwareModule> items = installItem.GetAllModules().Where(m => m is not SoftwareModuleWebDrivers).ToList();

                    if (items.Any())
                    {
                        uninstallModules.AddRange(items);
                    }
                }

                foreach (ISoftwareModule softwareModulesItem in uninstallModules)
                {
                    // Only optional modules are removed; primary, hidden and required modules, and
                    // modules without a product, stay registered.
                    if (!string.IsNullOrEmpty(softwareModulesItem.Product) && !softwareModulesItem.IsPrimaryModule && !softwareModulesItem.IsHiddenModule && !softwareModulesItem.IsRequired)
                    {
                        try
                        {
                            logger?.Debug($"Removing Module: Product = {softwareModulesItem.Product}, Name = {softwareModulesItem.ModuleId}");
                            updateUtil.RemoveModule(softwareModulesItem.Product, softwareModulesItem.ModuleId);
                        }
                        catch (Exception ex)
                        {
                            logger?.Error($"Error removing module - Product = {softwareModulesItem.Product}, Name = {softwareModulesItem.ModuleId}: {ex.Message}", ex);
                        }
                    }
                }
            }
        }
    }
}
