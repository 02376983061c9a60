/*
 * Holds one module entry from a server manifest as an XML-serializable record, mostly plain
 * strings and flags read straight from elements of the same name. Seven string properties carry
 * embedded XML, and OnPostDeserialize parses them into matching [XmlIgnore] objects once the
 * record has been read; Product.OnPostDeserialize calls it for each module in its list. Only the
 * string forms travel through XML, because the serializer ignores the parsed objects and
 * OnPreSerialize writes nothing back. Each parse is isolated, so one malformed fragment leaves an
 * empty result for that property alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;

namespace Ixtelin.WelmeVia
{
    [Serializable()]
    public class Module : IPrePostSerialize
    {
        public string AdditionalDescription { get; set; }

        /// <summary>
        /// Raw XML holding MarketingMaterial elements with no enclosing root; OnPostDeserialize
        /// wraps it and parses it into AdditionalMarketingMaterialData.
        /// </summary>
        public string AdditionalMarketingMaterial { get; set; }

        /// <summary>
        /// Never read or written by the XML serializer; filled only by OnPostDeserialize, and left
        /// null when AdditionalMarketingMaterial is null or empty.
        /// </summary>
        [XmlIgnore]
        public List<MarketingMaterial> AdditionalMarketingMaterialData { get; set; }

        public bool AdminPrivilegeRequired { get; set; }

        public bool AlwaysExecute { get; set; }

        public string Checksum { get; set; }

        public string ChecksumSHA256 { get; set; }

        public string ChecksumAlgorithm { get; set; }

        public string CompressedExtractPath { get; set; }

        public string CompressedLaunchApp { get; set; }

        public string CompressedLaunchAppArguments { get; set; }

        public string CompressedType { get; set; }

        /// <summary>
        /// Unlike the list fragments, this string is parsed as one complete Promotion document,
        /// with no root element added around it.
        /// </summary>
        public string CrossPromotionMaterial { get; set; }

        /// <summary>
        /// Set only by OnPostDeserialize; a failed or null parse gives a new, empty Promotion
        /// rather than null.
        /// </summary>
        [XmlIgnore]
        public Promotion CrossPromotionData { get; set; }

        public string CurrentVersionRegistryKey { get; set; }

        public string CurrentVersionRegistryValue { get; set; }

        public string DeploymentAgent { get; set; }

        public string Description { get; set; }

        public string DisplayName { get; set; }

        public bool DownloadDeviceDrivers { get; set; }

        public string DownloadURL { get; set; }

        public bool DoNotRegisterForNatasha { get; set; }

        public bool ForceToUseFixedLocation { get; set; }

        /// <summary>
        /// XML fragment of error mapping elements, wrapped in an ArrayOfErrorMapping root before it
        /// is parsed into ErrorMappingData.
        /// </summary>
        public string ErrorCodeMappings { get; set; }

        [XmlIgnore]
        public List<ErrorMappingPair> ErrorMappingData { get; set; }

        public string FileName { get; set; }

        public int FileSize { get; set; }

        public bool HiddenFromUI { get; set; }

        public bool HideUpdateManager { get; set; }

        /// <summary>
        /// XML fragment of IconSource elements with no root, parsed into IconSourcesData after
        /// deserialization.
        /// </summary>
        public string IconSources { get; set; }

        [XmlIgnore]
        public List<IconSource> IconSourcesData { get; set; }

        public string IconUrl { get; set; }

        public string InstallationFlag { get; set; }

        /// <summary>
        /// Overwritten by InstallationPriorityString at the end of OnPostDeserialize whenever that
        /// string is non-empty.
        /// </summary>
        public string InstallationPriority { get; set; }

        /// <summary>
        /// Takes precedence when present: if a manifest carries both values, InstallationPriority
        /// ends up holding this one after OnPostDeserialize.
        /// </summary>
        public string InstallationPriorityString { get; set; }

        public string InstalledFileSize { get; set; }

        public string InstallerArguments { get; set; }

        public string InstallerRebootExitCode { get; set; }

        public string InstallerType { get; set; }

        public string InstallLocationParameter { get; set; }

        public bool IsHiddenModule { get; set; }

        public bool IsOptionalModule { get; set; }

        public bool IsProductPrimaryModule { get; set; }

        public bool IsRequired { get; set; }

        public string LaunchFilePath { get; set; }

        public string LaunchFileParameters { get; set; }

        public string Locale { get; set; }

        /// <summary>
        /// XML fragment of LocalizedString elements, wrapped and parsed the same way as
        /// LocalizedDisplayName into LocalizedAdditionalDescriptionData.
        /// </summary>
        public string LocalizedAdditionalDescription { get; set; }

        [XmlIgnore]
        public List<LocalizedString> LocalizedAdditionalDescriptionData { get; set; }

        /// <summary>
        /// XML fragment of LocalizedString elements, parsed into LocalizedDescriptionData.
        /// </summary>
        public string LocalizedDescription { get; set; }

        [XmlIgnore]
        public List<LocalizedString> LocalizedDescriptionData { get; set; }

        /// <summary>
        /// XML fragment of LocalizedString elements with no root, parsed into
        /// LocalizedDisplayNameData.
        /// </summary>
        public string LocalizedDisplayName { get; set; }

        [XmlIgnore]
        public List<LocalizedString> LocalizedDisplayNameData { get; set; }

        public string LocalizedPreCondition { get; set; }

        public string LocalizedReleaseNotes { get; set; }

        public bool Mandatory { get; set; }

        public string MarketingImage { get; set; }

        public string MarketingUrl { get; set; }

        public string ModuleCategory { get; set; }

        /// <summary>
        /// Serialized as one ModuleDependency element per string inside the ModuleDependencies
        /// element.
        /// </summary>
        [XmlArrayItem("ModuleDependency")]
        public List<string> ModuleDependencies { get; set; }

        public string ModuleID { get; set; }

        public string ModuleReleaseState { get; set; }

        public string ModuleType { get; set; }

        public string Name { get; set; }

        public string OriginalFileName { get; set; }

        public string OSName { get; set; }

        public string PackageVersion { get; set; }

        public bool PostProcessRequired { get; set; }

        public bool RebootRequired { get; set; }

        /// <summary>
        /// The release notes for this version
        /// </summary>
        public string ReleaseNotes { get; set; }

        /// <summary>
        /// Read and written as a RequiredCapabilities element with one RequiredCapability child per
        /// entry.
        /// </summary>
        [XmlArray(ElementName = "RequiredCapabilities")]
        [XmlArrayItem(ElementName = "RequiredCapability")]
        public List<string> RequiredCapabilities { get; set; }

        /// <summary>
        /// Same layout as RequiredCapabilities, with RequiredModule children holding RequiredModule
        /// objects.
        /// </summary>
        [XmlArray(ElementName = "RequiredModules")]
        [XmlArrayItem(ElementName = "RequiredModule")]
        public List<RequiredModule> RequiredModules { get; set; }

        public string SKU { get; set; }

        public string Timestamp { get; set; }

        public string UninstallFilePath { get; set; }

        public string UninstallFilePathRegistryKey { get; set; }

        public string UninstallFilePathRegistryValue { get; set; }

        public string UninstallParameters { get; set; }

        public string UninstallParametersRegistryKey { get; set; }

        public string UninstallParametersRegistryValue { get; set; }

        /// <summary>
        /// The number representation of the module version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The string representation of the module version
        /// </summary>
        public string DisplayVersion { get; set; }

        /// <summary>
        /// The integer representation of the module version
        /// </summary>
        public long VersionValue { get; set; }

        public string VID_PID_List { get; set; }

        /// <summary>
        /// Must run after the XML has been read, since it works only from the string properties
        /// already filled. Afterwards every parsed property whose source string was non-empty is
        /// non-null; a property whose source was null or empty keeps whatever value it had before.
        /// </summary>
        public void OnPostDeserialize(IXmlSerializer xmlSerializer)
        {
            // Each fragment has its own try block, so an exception in one parse resets only that
            // property to empty and the remaining parses still run.
            try
            {
                if (!string.IsNullOrEmpty(AdditionalMarketingMaterial))
                {
                    // A run of sibling elements is not a single XML document; enclosing it in a
                    // root makes it one, so two MarketingMaterial elements become children of
                    // ArrayOfMarketingMaterial and deserialize into a two-item list.
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("<ArrayOfMarketingMaterial>");
                    sb.AppendLine(AdditionalMarketingMaterial);
                    sb.AppendLine("</ArrayOfMarketingMaterial>");

                    string xml = sb.ToString();

                    AdditionalMarketingMaterialData = xmlSerializer.DeserializeString<List<MarketingMaterial>>(xml);
                    // A null result becomes an empty list, so after a non-empty source this
                    // property is never null.
                    if (AdditionalMarketingMaterialData == null)
                    {
                        AdditionalMarketingMaterialData = new List<MarketingMaterial>();
                    }
                }
            }
            catch (Exception)
            {
                // Any parse failure gives an empty list rather than keeping the value the property
                // held before.
                AdditionalMarketingMaterialData = new List<MarketingMaterial>();
            }

            try
            {
                // Display-name variants are wrapped in ArrayOfLocalizedString, the same root used
                // for both description fragments below.
                if (!string.IsNullOrEmpty(LocalizedDisplayName))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("<ArrayOfLocalizedString>");
                    sb.AppendLine(LocalizedDisplayName);
                    sb.AppendLine("</ArrayOfLocalizedString>");

                    string xml = sb.ToString();

                    LocalizedDisplayNameData = xmlSerializer.DeserializeString<List<LocalizedString>>(xml);
                    if (LocalizedDisplayNameData == null)
                    {
                        LocalizedDisplayNameData = new List<LocalizedString>();
                    }
                }
            }
            catch (Exception)
            {
                LocalizedDisplayNameData = new List<LocalizedString>();
            }

            try
            {
                if (!string.IsNullOrEmpty(LocalizedDescription))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("<ArrayOfLocalizedString>");
                    sb.AppendLine(LocalizedDescription);
                    sb.AppendLine("</ArrayOfLocalizedString>");

                    string xml = sb.ToString();

                    LocalizedDescriptionData = xmlSerializer.DeserializeString<List<LocalizedString>>(xml);
                    if (LocalizedDescriptionData == null)
                    {
                        LocalizedDescriptionData = new List<LocalizedString>();
                    }
                }
            }
            catch (Exception)
            {
                LocalizedDescriptionData = new List<LocalizedString>();
            }

            try
            {
                // Wrapped in ArrayOfErrorMapping and parsed as a list of ErrorMappingPair; an
                // exception from the parse leaves an empty list.
                if (!string.IsNullOrEmpty(ErrorCodeMappings))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("<ArrayOfErrorMapping>");
                    sb.AppendLine(ErrorCodeMappings);
                    sb.AppendLine("</ArrayOfErrorMapping>");

                    string xml = sb.ToString();

                    ErrorMappingData = xmlSerializer.DeserializeString<List<ErrorMappingPair>>(xml);
                    if (ErrorMappingData == null)
                    {
                        ErrorMappingData = new List<ErrorMappingPair>();
                    }
                }
            }
            catch (Exception)
            {
                ErrorMappingData = new List<ErrorMappingPair>();
            }

            try
            {
                if (!string.IsNullOrEmpty(LocalizedAdditionalDescription))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("<ArrayOfLocalizedString>");
                    sb.AppendLine(LocalizedAdditionalDescription);
                    sb.AppendLine("</ArrayOfLocalizedString>");

                    string xml = sb.ToString();

                    LocalizedAdditionalDescriptionData = xmlSerializer.DeserializeString<List<LocalizedString>>(xml);
                    if (LocalizedAdditionalDescriptionData == null)
                    {
                        LocalizedAdditionalDescriptionData = new List<LocalizedString>();
                    }
                }
            }
            catch (Exception)
            {
                LocalizedAdditionalDescriptionData = new List<LocalizedString>();
            }

            try
            {
                // Icon sources follow the same wrap-and-parse steps with an ArrayOfIconSource
                // root.
                if (!string.IsNullOrEmpty(IconSources))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("<ArrayOfIconSource>");
                    sb.AppendLine(IconSources);
                    sb.AppendLine("</ArrayOfIconSource>");

                    string xml = sb.ToString();

                    IconSourcesData = xmlSerializer.DeserializeString<List<IconSource>>(xml);
                    if (IconSourcesData == null)
                    {
                        IconSourcesData = new List<IconSource>();
                    }
                }
            }
            catch (Exception)
            {
                IconSourcesData = new List<IconSource>();
            }

            try
            {
                if (!string.IsNullOrEmpty(CrossPromotionMaterial))
                {
                    // Parsed directly, so the string must already be a whole Promotion document.
                    CrossPromotionData = xmlSerializer.DeserializeString<Promotion>(CrossPromotionMaterial);
                    if (CrossPromotionData == null)
                    {
                        CrossPromotionData = new Promotion();
                    }
                }
            }
            catch (Exception)
            {
                CrossPromotionData = new Promotion();
            }

            // Runs last and outside the try blocks; an empty or null string leaves the XML value
            // of InstallationPriority in place.
            if (!string.IsNullOrEmpty(InstallationPriorityString))
            {
                InstallationPriority = InstallationPriorityString;
            }
        }

        /// <summary>
        /// Does nothing, so edits to the parsed lists or CrossPromotionData are not turned back
        /// into their string properties and never reach serialized XML.
        /// </summary>
        public void OnPreSerialize(IXmlSerializer xmlSerializer)
        {
        }
    }
}
