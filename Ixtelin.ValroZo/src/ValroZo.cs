/*
 * Turns product manifest XML files into software module records and saves them as one
 * installed-modules file. It also puts the installer executable, its config and its runtime
 * libraries, all stored as embedded resources, into an application folder, together with a
 * configuration file. It keeps the chosen installation folder in a small XML file and caches it in
 * a static field. The extraction and install-location methods catch their failures and log them.
 * They report the outcome only through the log, a returned flag or a null result.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Ixtelin.WelmeVia;
using log4net;
using Microsoft.Win32;
using Module = Ixtelin.WelmeVia.Module;

namespace Ixtelin.ValroZo
{
	public static class ValroZo
	{
		/// <summary>
		/// Same as the main overload, but saves the result under DefaultAppFolder.
		/// </summary>
		public static List<ISoftwareModule> ConvertInstalledModules(ILog logger, string product, IEnumerable<string> manifestFiles)
		{
			return ConvertInstalledModules(logger, product, DefaultAppFolder, manifestFiles);
		}


		/// <summary>
		/// Converts every manifest file, grouping and saving the modules only if every file
		/// converted without an exception. The list returned still holds the modules from the files
		/// that did succeed, so a partial failure returns a partial list that is never saved.
		/// </summary>
		public static List<ISoftwareModule> ConvertInstalledModules(ILog logger, string product, string appFolder, IEnumerable<string> manifestFiles)
		{
			// Any file whose read or conversion throws sets this to false, which skips both the
			// primary and dependency fix-up and the save below.
			bool isAllSuccess = true;

			List<ISoftwareModule> installedModules = new List<ISoftwareModule>();

			foreach (string manifestFile in manifestFiles)
			{
				try
				{
					if (logger != null)
					{
						logger.Debug(string.Format("Converting {0}", manifestFile));
					}

					// Exceptions from reading or parsing the manifest reach the catch below, so
					// one bad file does not stop the loop.
					List<ISoftwareModule> convertedModules = ReadManifestFile(logger, manifestFile, product);
					if (convertedModules != null)
					{
						installedModules.AddRange(convertedModules);
						foreach (ISoftwareModule module in convertedModules)
						{
							if (logger != null)
							{
								logger.Debug(string.Format("Conversion successful: Module Name = {0}", module.ModuleId));
							}
						}
					}
				}
				catch (Exception ex)
				{
					if (logger != null)
					{
						logger.Error(string.Format("Error converting file ({0}): {1}", manifestFile, ex.Message), ex);
					}
					isAllSuccess = false;
				}
			}

			if (isAllSuccess)
			{
				Dictionary<string, List<ISoftwareModule>> moduleListByProduct = new Dictionary<string, List<ISoftwareModule>>();
				foreach (ISoftwareModule module in installedModules)
				{
					// Modules with a null or empty Product are left out of the grouping, so they
					// get no primary flag and no dependency rewrite.
					if (!string.IsNullOrEmpty(module.Product))
					{
						List<ISoftwareModule> modules;
						if (!moduleListByProduct.TryGetValue(module.Product, out modules))
						{
							modules = new List<ISoftwareModule>();
							moduleListByProduct.Add(module.Product, modules);
						}

						modules.Add(module);
					}
				}

				foreach (KeyValuePair<string, List<ISoftwareModule>> moduleList in moduleListByProduct)
				{
					List<ISoftwareModule> modules = moduleList.Value;
					// A product with a single module that is not yet primary has that module made
					// primary, so every single-module product ends up with one primary.
					if ((modules.Count == 1) && (!modules[0].IsPrimaryModule))
					{
						moduleList.Value[0].IsPrimaryModule = true;
					}
					else
					{
						// Sorting by priority first means that among several primaries the one
						// with the lowest InstallationPriority wins. For example, primaries with
						// priorities 5 and 2 pick the one with 2.
						ISoftwareModule primaryModule = modules.OrderBy(m => m.InstallationPriority).FirstOrDefault(m => m.IsPrimaryModule);
						// Removing the primary from the per-product list only affects that list,
						// not installedModules. It keeps the primary from being made to depend on
						// itself.
						if ((primaryModule != null) && modules.Remove(primaryModule))
						{
							foreach (ISoftwareModule module in modules)
							{
								// Each other module of the product has its dependencies replaced,
								// not added to, with a list holding only the primary's ModuleId.
								module.ModuleDependencies = new ModuleDependenciesList() { primaryModule.ModuleId };
							}
						}
					}
				}

				SoftwareModulesList installedSoftware = new SoftwareModulesList(installedModules);
				string installedModulesManifest = Path.Combine(appFolder, "InstalledSoftwareModules.xml");
				// A failed save is only logged, and the converted modules are still returned.
				try
				{
					CryptoDataContractXmlSerializer serializer = new CryptoDataContractXmlSerializer(logger);
					serializer.Serialize(installedSoftware, installedModulesManifest);
				}
				catch (Exception ex)
				{
					if (logger != null)
					{
						logger.Error(string.Format("Failed to save installed modules ({0}): {1}", installedModulesManifest, ex.Message), ex);
					}
				}
			}
			
			return installedModules;
		}

		/// <summary>
		/// The Installer\Ixtelin\Installer\App folder under the Windows directory, used when no app
		/// folder is given.
		/// </summary>
		public static readonly string DefaultAppFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Installer", "Ixtelin", "Installer", "App");
		private const string DefaultDiscoveryServer = "discovery.service.example";
		private const string DefaultEndpointName = "prod";
		private const string DefaultServer = "manifest.service.example";
		private const string InstallerConfigFileName = "InstallerConfiguration.xml";
		private const string InstallerExeFileName = "DalveLio.exe";
		private const string InstallFolderFileName = "InstallationFolder.xml";
		/// <summary>
		/// Caches the result of GetInstallLocation and SetInstallLocation for the life of the
		/// process. A null or empty value makes the next GetInstallLocation read the file again.
		/// </summary>
		private static string currentInstallFolder;

		public static void ExtractDalveLio(ILog logger)
		{
			// Each shorter overload fills in defaults and passes on to the six-argument overload.
			ExtractDalveLio(logger, DefaultAppFolder);
		}

		public static void ExtractDalveLio(ILog logger, string appFolder)
		{
			ExtractDalveLio(logger, appFolder, DefaultServer, DefaultDiscoveryServer, DefaultEndpointName);
		}

		public static void ExtractDalveLio(ILog logger, string appFolder, string server, string discoveryServer, string endpointName)
		{
			ExtractDalveLio(logger, appFolder, server, discoveryServer, endpointName, null);
		}

		public static void ExtractDalveLio(ILog logger, string appFolder, string server, string explicitEndpointHash)
		{
			// Passes null for both the discovery server and the endpoint name, so the
			// configuration holds the server and the explicit endpoint only.
			ExtractDalveLio(logger, appFolder, server, null, null, explicitEndpointHash);
		}

		/// <summary>
		/// An existing folder with an installer exe is refreshed only when this assembly's file
		/// version is newer than the exe's. An existing folder without the exe is filled in, and a
		/// missing folder is created first. If the version check or the folder creation fails,
		/// nothing is copied.
		/// </summary>
		public static void ExtractDalveLio(ILog logger, string appFolder, string server, string discoveryServer, string endpointName, string explicitEndpointHash)
		{
			if (Directory.Exists(appFolder))
			{
				if (logger != null)
				{
					logger.Debug(string.Format("Ixtelin Installer folder already exists: {0}", appFolder));
				}

				try
				{
					string installerExeFilePath = Path.Combine(appFolder, InstallerExeFileName);
					if (!string.IsNullOrEmpty(installerExeFilePath) && File.Exists(installerExeFilePath))
					{
						if (logger != null)
						{
							logger.Debug(string.Format("Ixtelin Installer already exists: {0}", installerExeFilePath));
						}

						FileVersionInfo installerInfo = FileVersionInfo.GetVersionInfo(installerExeFilePath);
						// The running assembly's own file version is what the extracted exe is
						// compared against.
						FileVersionInfo currentInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
						if (logger != null)
						{
							logger.Debug(string.Format("Ixtelin Installer version: {0}", installerInfo));
						}

						if (logger != null)
						{
							logger.Debug(string.Format("Current version: {0}", currentInfo));
						}

						if (!IsVersionNewer(currentInfo.FileVersion, installerInfo.FileVersion))
						{
							if (logger != null)
							{
								logger.Debug("Not replacing Ixtelin Installer since it's newer");
							}

							return;
						}

						if (logger != null)
						{
							logger.Debug("Replacing Ixtelin Installer since it's older");
						}
					}
				}
				catch (Exception ex)
				{
					if (logger != null)
					{
						logger.Error(string.Format("Error checking if DalveLio path exists. AppFolder = {0}, Exe = {1}.  Error: {2}", appFolder, InstallerExeFileName, ex.Message), ex);
					}

					return;
				}
			}
			else
			{
				try
				{
					Directory.CreateDirectory(appFolder);
				}
				catch (Exception ex)
				{
					if (logger != null)
					{
						logger.Error(string.Format("Error creating DalveLio folder. AppFolder = {0}.  Error: {1}", appFolder, ex.Message), ex);
					}

					return;
				}
			}

			try
			{
				// The exe and its libraries are copied before the configuration is written. A
				// failure in either step is caught below, which can leave the folder partly
				// written.
				CopyApplicationExe(appFolder);
				CreateInstallerConfiguration(logger, appFolder, server, discoveryServer, endpointName, explicitEndpointHash);
			}
			catch (Exception ex)
			{
				if (logger != null)
				{
					logger.Error(string.Format("Error copying DalveLio. AppFolder = {0}.  Error: {1}", appFolder, ex.Message), ex);
				}
			}
		}

		/// <summary>
		/// Returns the cached folder if one is set. Otherwise it reads InstallationFolder.xml from
		/// DefaultAppFolder, using the Program Files default when the file is missing or empty. A
		/// default chosen this way is written back to the file so later reads find it. Any
		/// exception yields null.
		/// </summary>
		public static string GetInstallLocation(ILog logger)
		{
			if (!string.IsNullOrEmpty(currentInstallFolder))
			{
				return currentInstallFolder;
			}

			string installFolder;
			try
			{
				if (logger != null)
				{
					logger.Debug("Getting Install Location");
				}

				var serializer = new DataContractXmlSerializer(logger);
				string installFolderFilePath = Path.Combine(DefaultAppFolder, InstallFolderFileName);

				bool defaultFolder = false;

				if (File.Exists(installFolderFilePath))
				{
					installFolder = serializer.DeserializePath<string>(installFolderFilePath);
					if (logger != null)
					{
						logger.Debug(string.Format("Read Install Location: {0}", installFolder));
					}

					// A file that exists but holds an empty value is treated like a missing file.
					if (string.IsNullOrEmpty(installFolder))
					{
						installFolder = GetDefaultInstallationFolder();
						defaultFolder = true;
					}
				}
				else
				{
					installFolder = GetDefaultInstallationFolder();
					defaultFolder = true;
					if (logger != null)
					{
						logger.Debug("Install Location file des not exist");
					}
				}

				if (defaultFolder)
				{
					// If creating the folder fails, the error is only logged and the Serialize
					// call below is still attempted.
					if (!Directory.Exists(DefaultAppFolder))
					{
						try
						{
							Directory.CreateDirectory(DefaultAppFolder);
						}
						catch (Exception ex)
						{
							if (logger != null)
							{
								logger.Error(string.Format("Error creating DalveLio folder. AppFolder = {0}.  Error: {1}", DefaultAppFolder, ex.Message), ex);
							}
						}
					}

					serializer.Serialize(installFolder, installFolderFilePath);
					if (logger != null)
					{
						logger.Debug(string.Format("Saving Install Location: {0}", installFolder));
					}
				}
			}
			catch (Exception)
			{
				// Null is also cached below, but since the cache check tests for empty, the next
				// call tries the file again.
				installFolder = null;
			}
			currentInstallFolder = installFolder;

			return installFolder;
		}

		public static bool SetInstallLocation(ILog logger)
		{
			// With no folder given, the Program Files default is recorded.
			return SetInstallLocation(logger, GetDefaultInstallationFolder());
		}

		public static bool SetInstallLocation(ILog logger, string installFolder)
		{
			return SetInstallLocation(logger, DefaultAppFolder, installFolder);
		}

		/// <summary>
		/// Writes installFolder to InstallationFolder.xml in the given app folder and updates the
		/// cache. If writing fails, the cache is cleared and false is returned.
		/// </summary>
		public static bool SetInstallLocation(ILog logger, string lwiAppFolder, string installFolder)
		{
			bool success;
			try
			{
				if (logger != null)
				{
					logger.Debug(string.Format("Setting Install Location to ({0})", installFolder));
				}

				string installFolderFile = Path.Combine(lwiAppFolder, InstallFolderFileName);

				DataContractXmlSerializer serializer = new DataContractXmlSerializer(logger);
				serializer.Serialize(installFolder, installFolderFile);
				success = true;
			}
			catch (Exception)
			{
				// Clearing the value here means a failed write leaves no cached folder, so
				// GetInstallLocation goes back to the file.
				installFolder = null;
				success = false;
			}
			currentInstallFolder = installFolder;

			return success;
		}

		/// <summary>
		/// Builds a SoftwareModuleWeb from one manifest Module. Missing collections become empty
		/// ones and unparsable numbers fall back to defaults. As a side effect it sets Mandatory on
		/// the passed-in Module before serializing it.
		/// </summary>
		private static ISoftwareModule Convert(string product, Module module, IXmlSerializer xmlSerializer)
		{
			SoftwareModuleWeb softwareModule = new SoftwareModuleWeb();

			softwareModule.AdditionalDescription = module.AdditionalDescription;
			softwareModule.AdditionalDescriptionLocalized = (module.LocalizedAdditionalDescriptionData == null
				? new ObservableCollection<LocalizedString>()
				: new ObservableCollection<LocalizedString>(module.LocalizedAdditionalDescriptionData));
			softwareModule.AdditionalMarketingMaterial = module.AdditionalMarketingMaterialData ?? new List<MarketingMaterial>();
			softwareModule.CurrentVersionRegistryKey = module.CurrentVersionRegistryKey;
			softwareModule.CurrentVersionRegistryValue = module.CurrentVersionRegistryValue;
			softwareModule.Description = module.Description;
			softwareModule.DescriptionLocalized = module.LocalizedDescriptionData == null
				? new ObservableCollection<LocalizedString>()
				: new ObservableCollection<LocalizedString>(module.LocalizedDescriptionData);
			// Falls back to Name when no DisplayName is given.
			softwareModule.DisplayName = module.DisplayName ?? module.Name;
			softwareModule.DisplayNameLocalized = (module.LocalizedDisplayNameData == null
				? new ObservableCollection<LocalizedString>()
				: new ObservableCollection<LocalizedString>(module.LocalizedDisplayNameData));
			softwareModule.DownloadDeviceDrivers = module.DownloadDeviceDrivers;
			softwareModule.IconUrl = module.IconUrl ?? string.Empty;

			// A size that is empty or does not parse as an int leaves InstalledSizeBytes at its
			// default.
			if (!string.IsNullOrEmpty(module.InstalledFileSize))
			{
				int installedSize;
				if (int.TryParse(module.InstalledFileSize, out installedSize))
				{
					softwareModule.InstalledSizeBytes = installedSize;
				}
			}

			softwareModule.InstallLocationParameter = module.InstallLocationParameter;
			softwareModule.InstallParameters = module.InstallerArguments;
			// A module that is neither primary nor optional is hidden. For example,
			// IsProductPrimaryModule false and IsOptionalModule false give hidden, even when
			// IsHiddenModule is false.
			softwareModule.IsHiddenModule = module.IsHiddenModule || (!module.IsProductPrimaryModule && !module.IsOptionalModule);
			softwareModule.IsPrimaryModule = module.IsProductPrimaryModule;
			// A module whose Name matches this literal, ignoring case, is always required. Name
			// must not be null here.
			softwareModule.IsRequired = module.IsRequired || (module.Name.Equals("Natasha", StringComparison.CurrentCultureIgnoreCase));
			softwareModule.LaunchFilePath = module.LaunchFilePath;
			softwareModule.MarketingImage = module.MarketingImage;
			softwareModule.MarketingUrl = module.MarketingUrl;
			softwareModule.Md5Hash = module.Checksum;
			softwareModule.ModuleId = module.Name;
			softwareModule.Product = product;
			softwareModule.SizeBytes = module.FileSize;
			softwareModule.SourceUrl = module.DownloadURL;
			softwareModule.UninstallFilePath = module.UninstallFilePath;
			softwareModule.UninstallFilePathRegistryKey = module.UninstallFilePathRegistryKey;
			softwareModule.UninstallFilePathRegistryValue = module.UninstallFilePathRegistryValue;
			softwareModule.UninstallParameters = module.UninstallParameters;
			softwareModule.UninstallParametersRegistryKey = module.UninstallParametersRegistryKey;
			softwareModule.UninstallParametersRegistryValue = module.UninstallParametersRegistryValue;
			softwareModule.Version = module.Version;
			softwareModule.IconSources = module.IconSourcesData ?? new List<IconSource>();

			long priority;
			bool hasPriority = long.TryParse(module.InstallationPriority, out priority);
			// A missing or unparsable priority becomes 32767, which puts such modules after any
			// that have a parsed priority when primaries are ordered.
			softwareModule.InstallationPriority = hasPriority ? priority : 32767;

			softwareModule.ErrorMappings = new ErrorMappings();
			if (module.ErrorMappingData != null)
			{
				foreach (ErrorMappingPair error in module.ErrorMappingData)
				{
					// When an error code appears more than once, only its first mapping is kept.
					if (!softwareModule.ErrorMappings.ContainsKey(error.ErrorCode))
					{
						softwareModule.ErrorMappings.Add(error.ErrorCode, error.ErrorTypeEnum);
					}
				}
			}

			// Mandatory is set on the source Module so that it is part of the XML stored below.
			module.Mandatory = (softwareModule.IsHiddenModule || softwareModule.IsPrimaryModule || softwareModule.IsRequired);

			Product root = new Product();
			root.ModuleList = new List<Module>();
			root.ModuleList.Add(module);

			// The module is wrapped alone in a new Product, and that XML is kept on the record,
			// written as UTF-8 without a byte-order mark.
			softwareModule.ModuleResponseString = xmlSerializer.Serialize(root, new XmlWriterSettings() { Encoding = new UTF8Encoding(false) });

			return softwareModule;
		}

		/// <summary>
		/// Writes the embedded installer files into destinationFolder, overwriting any files
		/// already there. Resources that are missing are skipped without error.
		/// </summary>
		private static void CopyApplicationExe(string destinationFolder)
		{
			Assembly assembly = Assembly.GetAssembly(typeof(ValroZo));

			string sourceName = "Ixtelin.ValroZo.InstallerApp.DalveLio.exe";
			// Destination paths are built with a literal backslash, so destinationFolder is
			// expected without a trailing separator.
			string destName = destinationFolder + "\\DalveLio.exe";
			CopyAssemblyResource(sourceName, destName);

			string sourceConfigName = "Ixtelin.ValroZo.InstallerApp.DalveLio.exe.config";
			string destConfigName = destinationFolder + "\\DalveLio.exe.config";
			CopyAssemblyResource(sourceConfigName, destConfigName);

			string sourceCommonDllName = "Ixtelin.ValroZo.InstallerApp.Ixtelin.WelmeVia.dll";
			string destCommonDllName = destinationFolder + "\\Ixtelin.WelmeVia.dll";
			CopyAssemblyResource(sourceCommonDllName, destCommonDllName);

			// Each culture's satellite resource goes into its own subfolder. For example, the
			// resource
			// "Ixtelin.ValroZo.InstallerApp.de_DE.Ixtelin.WelmeVia.resources.dll" is
			// written to "de-DE\Ixtelin.WelmeVia.resources.dll". Underscores in the
			// culture part are turned back into hyphens.
			IEnumerable<string> commonResourceDlls = assembly.GetManifestResourceNames().Where(n => n.EndsWith("Ixtelin.WelmeVia.resources.dll"));
			foreach (string commonResourceDll in commonResourceDlls)
			{
				string tempname = commonResourceDll.Replace("Ixtelin.ValroZo.InstallerApp.", string.Empty);

				// Everything before the first dot is taken as the culture folder, so the culture
				// part of a resource name must not contain a dot.
				int start = tempname.IndexOf('.');
				string folder = tempname.Substring(0, start).Replace("_", "-");
				string filename = tempname.Substring(start + 1, tempname.Length - start - 1);
				string folderPath = Path.Combine(destinationFolder, folder);
				string resourcefile = Path.Combine(folderPath, filename);

				if (!Directory.Exists(folderPath))
				{
					Directory.CreateDirectory(folderPath);
				}

				CopyAssemblyResource(commonResourceDll, resourcefile);
			}

			// SECTION: detect manager runtime dependencies.
			string s3detmgrDLLSourceName = "Ixtelin.ValroZo.InstallerApp.rzS3detmgr.dll";
			string s3detmgrDLLDestName = destinationFolder + "\\rzS3detmgr.dll";
			CopyAssemblyResource(s3detmgrDLLSourceName, s3detmgrDLLDestName);

			string s3detWrapperDLLSourceName = "Ixtelin.ValroZo.InstallerApp.rzS3detgmr_CWrapper.dll";
			string s3detWrapperDLLDestName = destinationFolder + "\\rzS3detgmr_CWrapper.dll";
			CopyAssemblyResource(s3detWrapperDLLSourceName, s3detWrapperDLLDestName);

			string ixtelinDetectWrapperManagerDLLSourceName = "Ixtelin.ValroZo.InstallerApp.Ixtelin.DetectManagerWrapper.dll";
			string ixtelinDetectWrapperManagerDLLDestName = destinationFolder + "\\Ixtelin.DetectManagerWrapper.dll";
			CopyAssemblyResource(ixtelinDetectWrapperManagerDLLSourceName, ixtelinDetectWrapperManagerDLLDestName);
			// END SECTION

			// SECTION: visual studio redist
			string concrt140DllSource = "Ixtelin.ValroZo.InstallerApp.Microsoft.concrt140.dll";
			string concrt140DllDest = destinationFolder + "\\concrt140.dll";
			CopyAssemblyResource(concrt140DllSource, concrt140DllDest);

			string msvcp140DllSource = "Ixtelin.ValroZo.InstallerApp.Microsoft.msvcp140.dll";
			string msvcp140DllDest = destinationFolder + "\\msvcp140.dll";
			CopyAssemblyResource(msvcp140DllSource, msvcp140DllDest);

			string vccorlib140DllSource = "Ixtelin.ValroZo.InstallerApp.Microsoft.vccorlib140.dll";
			string vccorlib140DllDest = destinationFolder + "\\vccorlib140.dll";
			CopyAssemblyResource(vccorlib140DllSource, vccorlib140DllDest);

			string vcruntime140DllSource = "Ixtelin.ValroZo.InstallerApp.Microsoft.vcruntime140.dll";
			string vcruntime140DllDest = destinationFolder + "\\vcruntime140.dll";
			CopyAssemblyResource(vcruntime140DllSource, vcruntime140DllDest);

			string ucrtbaseDllSource = "Ixtelin.ValroZo.InstallerApp.Microsoft.ucrtbase.dll";
			string ucrtbaseDllDest = destinationFolder + "\\ucrtbase.dll";
			CopyAssemblyResource(ucrtbaseDllSource, ucrtbaseDllDest);
			// END SECTION

			// SECTION: windows sdk redist
			IEnumerable<string> apiDlls = assembly.GetManifestResourceNames().Where(n => n.Contains("Ixtelin.ValroZo.InstallerApp.Microsoft.api"));
			foreach (string apiDll in apiDlls)
			{
				// Each file is named after its resource name with the prefix removed. Unlike the
				// satellite loop, this one matches with Contains rather than EndsWith.
				string tempname = apiDll.Replace("Ixtelin.ValroZo.InstallerApp.Microsoft.", string.Empty);
				string dllPath = Path.Combine(destinationFolder, tempname);

				CopyAssemblyResource(apiDll, dllPath);
			}
			// END SECTION
		}

		/// <summary>
		/// Copies one embedded resource of the executing assembly to a file. Reading uses a buffer
		/// sized to the stream's Length.
		/// </summary>
		private static void CopyAssemblyResource(string source, string destination)
		{
			using (Stream input = Assembly.GetExecutingAssembly().GetManifestResourceStream(source))
			{
				// A resource name that is not found gives a null stream, so nothing is written for
				// it.
				if (input != Stream.Null && input != null)
				{
					byte[] data = new byte[input.Length];
					input.Read(data, 0, data.Length);
					// FileMode.Create replaces any existing file at the destination.
					using (Stream destinationStream = new FileStream(destination, FileMode.Create))
					{
						using (BinaryWriter output = new BinaryWriter(destinationStream))
						{
							output.Write(data);
							output.Flush();
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes InstallerConfiguration.xml into appFolder from the given settings, storing null
		/// values as they are. Exceptions are not caught here, so they reach the caller's handler.
		/// </summary>
		private static void CreateInstallerConfiguration(ILog logger, string appFolder, string server, string discoveryServer, string endpointName, string explicitEndpointHash)
		{
			if (logger != null)
			{
				logger.Debug(string.Format("Creating configuration file with the following settings:\r\nServer = {0}\r\nDiscovery Server = {1}\r\nDiscovery Endpoint Name = {2}\r\nExplicit Endpoint = {3}", server, discoveryServer, endpointName, explicitEndpointHash));
			}

			var serializer = new DataContractXmlSerializer(logger);
			InstallerConfiguration config = new InstallerConfiguration() { ServerRoot = server, DiscoveryServerRoot = discoveryServer, DiscoveryEndpointName = endpointName, Endpoint = explicitEndpointHash };
			string configPath = Path.Combine(appFolder, InstallerConfigFileName);
			serializer.Serialize(config, configPath);
		}

		private static string GetDefaultInstallationFolder()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Ixtelin");
		}

		/// <summary>
		/// Returns true when lhs is a later dotted version than rhs, comparing parts pairwise up to
		/// the shorter length. For example, "1.2.5" against "1.2.3" gives true. "1.2" against
		/// "1.2.7" gives false, because only the first two parts are compared and they are equal.
		/// </summary>
		private static bool IsVersionNewer(string lhs, string rhs)
		{
			bool isNew = true;

			try
			{
				// An empty lhs is never newer, and an empty rhs with a non-empty lhs always is.
				if (string.IsNullOrEmpty(lhs))
				{
					isNew = false;
				}
				else if (string.IsNullOrEmpty(rhs))
				{
					isNew = true;
				}
				else
				{
					string[] rhsComponents = rhs.Split('.');
					string[] lhsComponents = lhs.Split('.');

					int size = Math.Min(rhsComponents.Length, lhsComponents.Length);
					for (int i = 0; i < size; ++i)
					{
						int rhsInt;
						int lhsInt;
						// When either part of a pair is not a number, the result is set to true
						// and the loop goes on, so a later numeric pair can still change it.
						if (int.TryParse(rhsComponents[i], out rhsInt) && int.TryParse(lhsComponents[i], out lhsInt))
						{
							// Equal parts set the result to false and the loop moves on, so fully
							// equal versions return false. The first unequal pair decides the
							// result.
							isNew = lhsInt > rhsInt;
							if (lhsInt != rhsInt)
							{
								break;
							}
						}
						else
						{
							isNew = true;
						}
					}
				}
			}
			catch (Exception)
			{
			}

			return isNew;
		}

		/// <summary>
		/// Deserializes one manifest file into a Product and converts each of its modules with the
		/// same serializer. A file that yields no Product gives an empty list, and deserialization
		/// exceptions reach the caller.
		/// </summary>
		private static List<ISoftwareModule> ReadManifestFile(ILog logger, string manifestFile, string product)
		{
			IXmlSerializer xmlSerializer = new DefaultXmlSerializer(logger);

			Product moduleRoot = xmlSerializer.DeserializePath<Product>(manifestFile);
			List<ISoftwareModule> softwareModules = new List<ISoftwareModule>();

			if (moduleRoot != null)
			{
				foreach (Module module in moduleRoot.ModuleList)
				{
					ISoftwareModule softwareModule = Convert(product, module, xmlSerializer);
					if (softwareModule != null)
					{
						softwareModules.Add(softwareModule);
					}
				}
			}

			return softwareModules;
		}
	}
}
