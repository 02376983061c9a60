/*
 * Contract for one selectable module on the product pages. It holds installed and server versions,
 * selection state, a nested collection of optional modules and size calculations. CompareTo lets
 * the module lists be sorted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Ixtelin.WelmeVia
{
    public interface ISoftwareModuleViewModel : IViewModel, INotifyPropertyChanged, IComparable<ISoftwareModuleViewModel>
    {
        bool AllowSelect { get; }
        int CalculatedDownloadSize { get; }
        int CalculatedDownloadSizeForModify { get; }
        bool HighlightUpdateVersion { get; set; }
        string InstalledVersion { get; }
        bool IsInstalled { get; set; }
        string InstallLocation { get; set; }
        bool IsSelected { get; set; }
        string ModuleId { get; }
        /// <summary>
        /// Children are of the same interface, so modules form a tree; the pages'
        /// SoftwareModulesFlattened lists hold the same modules in flat form.
        /// </summary>
        ObservableCollection<ISoftwareModuleViewModel> OptionalSoftwareModules { get; set; }
        string Product { get; }
        HashSet<string> ProductsCombined { get; }
        string ServerVersion { get; }
        string DisplayServerVersion { get; }
        ISoftwareModule SoftwareModule { get; set; }

        /// <summary>
        /// Sizes come in download and install pairs, for hidden dependencies and for optional
        /// modules, all returned as int.
        /// </summary>
        int CalculateHiddenDependencyDownloadSize();
        int CalculateHiddenDependencyInstallSize();
        int CalculateOptionalDownloadSize();
        int CalculateOptionalInstallSize();
        void ForceSelect(bool selected);
        void RecheckPrimaryModuleAllowSelect();
        /// <summary>
        /// The new modifier hides IComparable&lt;T&gt;.CompareTo with the same signature; one
        /// public CompareTo method in a class implements both.
        /// </summary>
        new int CompareTo(ISoftwareModuleViewModel other);
    }
}
