using Ixtelin.DalveLioApp;
using Xunit;

namespace Ixtelin.Tests.Installer.App
{
    public class PageFlowTests
    {
        [Fact]
        public void NewInstallGoesFromSplashThroughTheProductPagesToFinished()
        {
            var state = new FlowState { ManifestLoaded = true };
            var page = PageFlow.FirstPage;
            var seen = new System.Collections.Generic.List<InstallerPage> { page };
            // Five steps from FirstPage. The fifth step starts at FinishedInstallation and stays
            // there, which is why it appears twice below.
            for (int i = 0; i < 5; i++)
            {
                page = PageFlow.Forward(page, state);
                seen.Add(page);
            }

            Assert.Equal(new[]
            {
                InstallerPage.Initialization, InstallerPage.ProductInfo, InstallerPage.ProductPage,
                InstallerPage.Installation, InstallerPage.FinishedInstallation, InstallerPage.FinishedInstallation,
            }, seen.ToArray());
        }

        /// <summary>
        /// Arguments: start page, then ManifestLoaded, AnyModuleInstalled, AnyUpdateAvailable,
        /// InstallationFailed, then the page expected. Without a manifest, Initialization leads to
        /// NetworkError. An installed module sends it to UninstallSelection, and an offered update
        /// then leads to ProductUpdatePage instead of ProductUninstallPage.
        /// </summary>
        [Theory]
        [InlineData(InstallerPage.Initialization, false, false, false, false, InstallerPage.NetworkError)]
        [InlineData(InstallerPage.Initialization, true, true, false, false, InstallerPage.UninstallSelection)]
        [InlineData(InstallerPage.UninstallSelection, true, true, true, false, InstallerPage.ProductUpdatePage)]
        [InlineData(InstallerPage.UninstallSelection, true, true, false, false, InstallerPage.ProductUninstallPage)]
        [InlineData(InstallerPage.Installation, true, false, false, true, InstallerPage.FailedInstallation)]
        public void ForwardBranchesOnWhatIsInstalledOfferedAndFailed(InstallerPage from, bool manifest, bool installed, bool update, bool failed, InstallerPage expected)
        {
            var state = new FlowState { ManifestLoaded = manifest, AnyModuleInstalled = installed, AnyUpdateAvailable = update, InstallationFailed = failed };

            Assert.Equal(expected, PageFlow.Forward(from, state));
        }
    }
}
