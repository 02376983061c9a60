using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ixtelin.WelmeVia;
using Xunit;

namespace Ixtelin.Tests.Installer
{
    /// <summary>
    /// Modules added here stay in the shared server data folder for the whole class, so each test
    /// uses its own product names.
    /// </summary>
    public class ManifestTests : IClassFixture<InstallerFixture>
    {
        private readonly InstallerFixture fixture;

        public ManifestTests(InstallerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ManifestIsDownloadedParsedAndConverted()
        {
            // ErrorCodeMappings and LocalizedDisplayName hold escaped XML as text, nested
            // documents that the converter has to parse again.
            fixture.AddModule("Emily", "EmilyCore", "1.2.0", "EmilyCoreSetup.exe", Encoding.ASCII.GetBytes("core"),
                "<Module><IsProductPrimaryModule>true</IsProductPrimaryModule><ChecksumSHA256>AB12</ChecksumSHA256>"
                + "<ErrorCodeMappings>&lt;ErrorMapping&gt;&lt;ErrorCode&gt;1602&lt;/ErrorCode&gt;&lt;ErrorTypeEnum&gt;UserCanceled&lt;/ErrorTypeEnum&gt;&lt;/ErrorMapping&gt;</ErrorCodeMappings>"
                + "<LocalizedDisplayName>&lt;LocalizedString&gt;&lt;Locale&gt;de-DE&lt;/Locale&gt;&lt;Value&gt;Kern&lt;/Value&gt;&lt;/LocalizedString&gt;</LocalizedDisplayName>"
                + "<InstallationPriority>5</InstallationPriority></Module>");
            // The same module id under two products. It must come out as one module.
            fixture.AddModule("Emily", "Shared", "2.0", "Shared.exe", Encoding.ASCII.GetBytes("shared"));
            fixture.AddModule("Wolf", "Shared", "2.0", "Shared.exe", Encoding.ASCII.GetBytes("shared"));
            string folder = fixture.NewFolder("manifest");
            var serializer = new DefaultXmlSerializer(InstallerFixture.Log);

            bool downloaded = new ServerManifestDownloader(InstallerFixture.Log, serializer)
                .DownloadFile(fixture.Server.BaseUrl + "update", folder, "manifest.xml", out string error, out Exception exception, true, 1);
            // Read back from the file just downloaded, not from memory.
            ServerManifestRoot manifest = serializer.DeserializePath<ServerManifestRoot>(Path.Combine(folder, "manifest.xml"));
            var converter = new ManifestConverter();
            SoftwareModulesList modules = converter.Convert(manifest);

            // The error and the exception go into the message, so a failed download shows its
            // cause.
            Assert.True(downloaded, error + exception);
            Assert.False(string.IsNullOrEmpty(manifest.Platform.OS));
            ISoftwareModule core = modules.Single(m => m.ModuleId == "EmilyCore");
            Assert.Equal("Emily", core.Product);
            Assert.Equal("1.2.0", core.Version);
            Assert.True(core.IsPrimaryModule);
            Assert.Equal("AB12", core.Sha256Hash);
            Assert.Equal(5L, core.InstallationPriority);
            // Only the product/module/version prefix of the source URL is checked.
            Assert.StartsWith(fixture.Server.BaseUrl + "files/Emily/EmilyCore/1.2.0/", core.SourceUrl);
            Assert.Equal("Kern", core.DisplayNameLocalized.Single().Value);
            // 1602 maps to UserCanceled through the escaped mapping above.
            Assert.Equal(InstallerErrorCodes.UserCanceled, core.ConvertInstallErrorCode(1602));
            ISoftwareModule shared = modules.Single(m => m.ModuleId == "Shared");
            // The merged module lists only Wolf here, not the product the module itself keeps.
            Assert.Equal(new[] { "Wolf" }, shared.ProductsCombined);
            // Module ids per product, in this order.
            Assert.Equal(new[] { "EmilyCore", "Shared" }, converter.GetProductList(manifest)["Emily"]);
        }

        [Fact]
        public void DeviceInfoGivesProductInfoAndCapabilities()
        {
            // "1532:0084" is four hex digits each without 0x, matching DeviceData(0x1532, 0x0084)
            // below.
            fixture.AddModule("Devices", "MouseDriver", "3.1", "driver.zip", new byte[] { 1, 2, 3 },
                "<Module><VID_PID_List>1532:0084</VID_PID_List><Capabilities><Capability>Lighting</Capability><Capability>Macros</Capability></Capabilities>"
                + "<ProductInfo><DisplayName>Mouse</DisplayName><Description>A mouse</Description><BulletPoints><BulletPoint><Value>Fast</Value></BulletPoint></BulletPoints></ProductInfo></Module>");
            var downloader = new ServerDeviceInfoDownloader(new DefaultXmlSerializer(InstallerFixture.Log), InstallerFixture.Log);
            string url = fixture.Server.BaseUrl + "deviceinfo";

            ProductInfo info = downloader.DownloadProductInfo(url, new DeviceData(0x1532, 0x0084), out string error, out Exception exception);
            List<string> capabilities = downloader.DownloadDeviceCapabilities(url, new List<DeviceData> { new DeviceData(0x1532, 0x0084) }, out _, out _, 0);
            // A PID that is not listed gives null, not an exception.
            ProductInfo unknown = downloader.DownloadProductInfo(url, new DeviceData(0x1532, 0x0999), out _, out _);
            // An unserved path: the error text and WebException come back through the out
            // parameters instead of being thrown.
            downloader.DownloadDeviceCapabilities(fixture.Server.BaseUrl + "nothing", new List<DeviceData> { new DeviceData(0x1532, 0x0084) }, out string capabilitiesError, out Exception capabilitiesException, 0);

            Assert.NotNull(info);
            Assert.Equal("Mouse", info.DisplayName);
            Assert.Equal("Fast", info.BulletPoints.Single().Value);
            Assert.Equal(new[] { "Lighting", "Macros" }, capabilities.OrderBy(c => c));
            Assert.Null(unknown);
            Assert.StartsWith("Error downloading file", capabilitiesError);
            Assert.IsType<System.Net.WebException>(capabilitiesException);
        }

        [Fact]
        public void ImagesAreCachedBesideTheInstaller()
        {
            // 3000 bytes cycling through 0–255, so a byte-for-byte compare catches truncation or
            // reordering.
            byte[] image = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            fixture.AddModule("Pictures", "Banner", "1.0", "banner.png", image);
            string appFolder = fixture.NewFolder("app");
            var cacher = new ImageCacher(new InstallFilePathFactory(appFolder, fixture.NewFolder("downloads")), InstallerFixture.Log, new SimpleDownloader(InstallerFixture.Log));
            var productInfo = new ProductInfo { ImageSource = fixture.FileUrl("Pictures", "Banner", "1.0", "banner.png") };
            // The marketing image and the icon use the same URL, so both should end up on the same
            // cached file.
            var modules = new SoftwareModulesList { new SoftwareModuleWeb { MarketingImage = productInfo.ImageSource, IconSources = new List<IconSource> { new IconSource { Url = productInfo.ImageSource } } } };

            // A server giving a weak ETag (W/"...") for the same image.
            fixture.Server.AddRoute("/weak/", context =>
            {
                // A weak validator. The cacher must still store the image.
                context.Response.AddHeader("ETag", "W/\"bb8-1\"");
                context.Response.ContentLength64 = image.Length;
                // HEAD gets the headers and length only.
                if (context.Request.HttpMethod != "HEAD")
                {
                    context.Response.OutputStream.Write(image, 0, image.Length);
                }

                context.Response.Close();
            });
            var weak = new ProductInfo { ImageSource = fixture.Server.BaseUrl + "weak/banner.png" };

            // Each call finishes before the next, so later calls find what earlier ones cached.
            cacher.CacheInternetImages(productInfo).Wait();
            cacher.CacheInternetImages(modules).Wait();
            cacher.CacheInternetImages(weak).Wait();

            // ImageSource is rewritten in place to the local cached path.
            Assert.StartsWith(Path.Combine(appFolder, "ImageCache"), productInfo.ImageSource);
            Assert.Equal(image, File.ReadAllBytes(productInfo.ImageSource));
            Assert.Equal(productInfo.ImageSource, modules[0].MarketingImage);
            Assert.Equal(productInfo.ImageSource, modules[0].IconSources[0].Cache);
            // The weak-ETag image also lands directly in ImageCache.
            Assert.Equal(Path.Combine(appFolder, "ImageCache"), Path.GetDirectoryName(weak.ImageSource));
            Assert.Equal(image, File.ReadAllBytes(weak.ImageSource));
        }
    }
}
