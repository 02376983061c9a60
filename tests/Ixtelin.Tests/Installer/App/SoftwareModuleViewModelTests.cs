using System.Collections.ObjectModel;
using Ixtelin.WelmeVia;
using Xunit;

namespace Ixtelin.Tests.Installer.App
{
    public class SoftwareModuleViewModelTests
    {
        private static SoftwareModuleViewModel Row(ObservableCollection<ISoftwareModuleViewModel> page, string id, long size, bool hidden = false, params string[] dependencies)
        {
            var module = new SoftwareModuleWeb { ModuleId = id, SizeBytes = size, IsHiddenModule = hidden, ModuleDependencies = new ModuleDependenciesList(dependencies) };
            var row = new SoftwareModuleViewModel(module, page);
            page.Add(row);
            return row;
        }

        [Fact]
        public void ChoosingAModuleChoosesItsDependenciesCountsThemAndLocksThem()
        {
            var page = new ObservableCollection<ISoftwareModuleViewModel>();
            var service = Row(page, "service", 100, hidden: true);
            var app = Row(page, "app", 1000, false, "service");

            app.IsSelected = true;

            Assert.True(service.IsSelected);
            // 1100 = 1000 for app + 100 for service, the dependency chosen with it.
            Assert.Equal(1100, app.CalculatedDownloadSize);
            Assert.False(service.AllowSelect);
            // While a chosen module depends on it, service cannot be unchosen: AllowSelect is
            // false and setting IsSelected to false is undone.
            service.IsSelected = false;
            Assert.True(service.IsSelected);

            app.IsSelected = false;
            // Once nothing is chosen, the size falls to 0 and service can be unchosen again.
            Assert.Equal(0, app.CalculatedDownloadSize);
            Assert.True(service.AllowSelect);
        }
    }
}
