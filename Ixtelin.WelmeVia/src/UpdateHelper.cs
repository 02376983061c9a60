/*
 * Data holders for one update entry: UpdateItem gathers names, versions, icon paths, the modules
 * involved and restart entries, and ThemedIconPath pairs an icon path with a theme name. Modules
 * holds Module objects as read from the manifest, so their parsed fields depend on
 * OnPostDeserialize having run.
 */
using System.Collections.Generic;
using Ionic.Zip;

namespace Ixtelin.WelmeVia
{
    public class ThemedIconPath
    {
        public string Path { get; set; }

        public string Theme { get; set; }
    }

    public class UpdateItem
    {
        public string CurrentEndPointName { get; set; }

        public string EndPointName { get; set; }

        public string IconPath { get; set; }

        public bool IsNewProduct { get; set; }

        public List<Module> Modules { get; set; }

        public string Name { get; set; }

        public string NewVersion { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "RestartApp")]
        public List<RestartAppInfo> RestartAppInfos { get; set; }

        /// <summary>
        ///     List of theme dependent icon paths.  Typically used for tray icons.
        /// </summary>
        public List<ThemedIconPath> ThemedIconPaths { get; set; }
        
        public string Version { get; set; }

        public string DisplayVersion { get; set; }
    }
}
