using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Ixtelin.WelmeVia;
using Ixtelin.WelmeVia.Resources;
using Xunit;

namespace Ixtelin.Tests.Installer
{
    /// <summary>
    /// The fixture serves the module files (AddModule, FileUrl) and hands out a new folder per
    /// test.
    /// </summary>
    public class DownloadTests : IClassFixture<InstallerFixture>
    {
        private readonly InstallerFixture fixture;

        public DownloadTests(InstallerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ModuleIsDownloadedAndItsHashChecked()
        {
            // 20000 bytes of i * 7 wrapped to a byte, so the content is not one repeated value.
            byte[] content = Enumerable.Range(0, 20000).Select(i => (byte)(i * 7)).ToArray();
            SoftwareModuleWeb module = Module("Download", content);
            module.IsPrimaryModule = true;
            string destination = Path.Combine(fixture.NewFolder("dl"), "module.exe");
            IDownloadItem item = new DownloadItemFactory(new Hashers(InstallerFixture.Log), InstallerFixture.Log).Create(module, destination);
            DownloadStatusEventArgs finished = null;
            bool started = false;
            item.DownloadStartedEvent += (s, e) => started = true;
            item.DownloadFinishedEvent += (s, e) => finished = e;

            Assert.True(item.Start(false));
            InstallerFixture.Wait(() => finished);

            Assert.True(finished.DownloadCompleted, finished.ErrorMessage);
            Assert.True(started);
            Assert.Equal(content, File.ReadAllBytes(destination));
            // Progress is checked as a percentage, to 3 decimal places.
            Assert.Equal(100, item.DownloadProgress, 3);
            Assert.Equal(content.Length, item.TotalBytesDownloaded);
        }

        [Fact]
        public void ResumedDownloadKeepsThePartAlreadyThere()
        {
            byte[] content = Enumerable.Range(0, 30000).Select(i => (byte)(i * 13)).ToArray();
            SoftwareModuleWeb module = Module("Resume", content);
            // With no MD5 given, the item is checked against Sha256Hash. BitConverter gives
            // "AB-CD-..."; without the dashes this is the upper-case hex that
            // HashersGiveTheKnownDigests expects.
            module.Md5Hash = null;
            using (var sha = SHA256.Create())
            {
                module.Sha256Hash = BitConverter.ToString(sha.ComputeHash(content)).Replace("-", "");
            }

            string folder = fixture.NewFolder("resume");
            string destination = Path.Combine(folder, "module.exe");
            string temp = Path.Combine(folder, "module.part");
            // 12000 of the 30000 bytes are already in the part file before Start(true).
            File.WriteAllBytes(temp, content.Take(12000).ToArray());
            var item = (DownloadItem)new DownloadItemFactory(new Hashers(InstallerFixture.Log), InstallerFixture.Log).Create(module, destination, temp);
            DownloadStatusEventArgs finished = null;
            var reported = new List<long>();
            item.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "TotalBytesDownloaded")
                {
                    reported.Add(item.TotalBytesDownloaded);
                }
            };
            item.DownloadFinishedEvent += (s, e) => finished = e;

            item.Start(true);
            InstallerFixture.Wait(() => finished);

            Assert.True(finished.DownloadCompleted, finished.ErrorMessage);
            // The resumed count starts at the 12000 bytes already there and never drops below
            // them.
            Assert.Equal(12000, reported.First());
            Assert.True(reported.All(r => r >= 12000), string.Join(",", reported));
            Assert.Equal(content, File.ReadAllBytes(destination));
        }

        [Fact]
        public void CorruptDownloadIsReportedAndNotKept()
        {
            byte[] content = Encoding.ASCII.GetBytes("the real installer");
            SoftwareModuleWeb module = Module("Corrupt", content);
            // Any hash other than the content's makes the check fail.
            module.Md5Hash = "00000000000000000000000000000000";
            string destination = Path.Combine(fixture.NewFolder("corrupt"), "module.exe");
            IDownloadItem item = new DownloadItemFactory(new Hashers(InstallerFixture.Log), InstallerFixture.Log).Create(module, destination);
            DownloadStatusEventArgs finished = null;
            item.DownloadFinishedEvent += (s, e) => finished = e;

            item.Start(false);
            InstallerFixture.Wait(() => finished);

            Assert.False(finished.DownloadCompleted);
            Assert.Equal(Strings.DownloadCorruptedMessage, finished.ErrorMessage);
            // A file that fails its check is not left at the destination.
            Assert.False(File.Exists(destination));
        }

        [Fact]
        public void SecondStartOfTheSameItemDownloadsAgainOnce()
        {
            byte[] content = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
            SoftwareModuleWeb module = Module("Twice", content);
            string destination = Path.Combine(fixture.NewFolder("twice"), "module.exe");
            // The wrapper counts the item's ReadEvent handlers. 0 after the second run means each
            // run removes the handler it added.
            var downloader = new CountingDownloader(new Downloader(InstallerFixture.Log, new IxtelinStopWatch()));
            var item = new DownloadItem(destination, new Md5Hasher(InstallerFixture.Log), module.Md5Hash, module, downloader, InstallerFixture.Log);
            DownloadStatusEventArgs finished = null;
            item.DownloadFinishedEvent += (s, e) => finished = e;

            item.Start(false);
            InstallerFixture.Wait(() => finished);
            File.Delete(destination);
            finished = null;
            item.Start(false);
            InstallerFixture.Wait(() => finished);

            Assert.True(finished.DownloadCompleted, finished.ErrorMessage);
            // 5000, not 10000: the count starts over for the second run.
            Assert.Equal(content.Length, item.TotalBytesDownloaded);
            Assert.Equal(0, downloader.Subscribers);
        }

        [Fact]
        public void BrokenDownloadIsRetriedFromWhereItStopped()
        {
            byte[] content = Enumerable.Range(0, 40000).Select(i => (byte)(i * 3)).ToArray();
            SoftwareModuleWeb module = Module("Retry", content);
            string destination = Path.Combine(fixture.NewFolder("retry"), "module.exe");
            // The first connection is stopped once 10000 of the 40000 bytes are in, and then
            // throws.
            var downloader = new BreakingDownloader(new Downloader(InstallerFixture.Log, new IxtelinStopWatch()), 10000);
            var item = new DownloadItem(destination, new Md5Hasher(InstallerFixture.Log), module.Md5Hash, module, downloader, InstallerFixture.Log);
            DownloadStatusEventArgs finished = null;
            item.DownloadFinishedEvent += (s, e) => finished = e;

            item.Start(false);
            InstallerFixture.Wait(() => finished);

            Assert.True(finished.DownloadCompleted, finished.ErrorMessage);
            // There are exactly two connections: one from 0, and one resumed at or after byte
            // 10000. A restart from 0 would fail the next check.
            Assert.Equal(2, downloader.Offsets.Count);
            Assert.Equal(0, downloader.Offsets[0]);
            Assert.True(downloader.Offsets[1] >= 10000);
            Assert.Equal(content, File.ReadAllBytes(destination));
        }

        [Fact]
        public void DownloadWithoutLoggerFinishesAndAFailedHashReadEndsTheRun()
        {
            byte[] content = Enumerable.Range(0, 3000).Select(i => (byte)(i * 5)).ToArray();
            SoftwareModuleWeb module = Module("NoLogger", content);
            string folder = fixture.NewFolder("nologger");
            // Hasher, downloader and item all get a null logger.
            var quiet = new DownloadItem(Path.Combine(folder, "quiet.exe"), new Md5Hasher(null), module.Md5Hash, module, new Downloader(null, new IxtelinStopWatch()), null);
            var failing = new DownloadItem(Path.Combine(folder, "failing.exe"), new FailingHasher(), module.Md5Hash, module, new Downloader(InstallerFixture.Log, new IxtelinStopWatch()), InstallerFixture.Log);
            DownloadStatusEventArgs quietDone = null, failingDone = null;
            quiet.DownloadFinishedEvent += (s, e) => quietDone = e;
            failing.DownloadFinishedEvent += (s, e) => failingDone = e;

            quiet.Start(false);
            failing.Start(false);
            InstallerFixture.Wait(() => quietDone, 10000);
            InstallerFixture.Wait(() => failingDone, 10000);

            Assert.True(quietDone.DownloadCompleted, quietDone.ErrorMessage);
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(folder, "quiet.exe")));
            Assert.False(failingDone.DownloadCompleted);
            // The hasher's exception message becomes the ErrorMessage.
            Assert.Equal("hash read failed", failingDone.ErrorMessage);
            // After a failed run, the item accepts a new Start.
            Assert.True(failing.Start(false));
        }

        [Fact]
        public void LocalModulesAreCopiedFromTheInstallerItself()
        {
            string folder = fixture.NewFolder("local");
            var factory = new DownloadItemFactory(new Hashers(InstallerFixture.Log), InstallerFixture.Log);
            var embedded = new SoftwareModuleEmbeddedLocal { ModuleId = "Cleaner", SourceUrl = "DalveLioCleaner.exe", Md5Hash = null };
            string fromFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModuleInstaller.exe");
            // The hash is taken from the source file in the application folder, so the copy passes
            // its check.
            var local = new SoftwareModuleLocal { ModuleId = "Setup", SourceUrl = "ModuleInstaller.exe", Md5Hash = new Md5Hasher(InstallerFixture.Log).GetHashStringFromFile(fromFolder).HashString };
            IDownloadItem embeddedItem = factory.Create(embedded, Path.Combine(folder, "cleaner.exe"));
            IDownloadItem localItem = factory.Create(local, Path.Combine(folder, "setup.exe"));
            DownloadStatusEventArgs embeddedDone = null, localDone = null;
            embeddedItem.DownloadFinishedEvent += (s, e) => embeddedDone = e;
            localItem.DownloadFinishedEvent += (s, e) => localDone = e;

            embeddedItem.Start(false);
            localItem.Start(false);
            InstallerFixture.Wait(() => embeddedDone);
            InstallerFixture.Wait(() => localDone);

            Assert.IsType<EmbeddedResourceDownloadItem>(embeddedItem);
            Assert.True(embeddedDone.DownloadCompleted, embeddedDone.ErrorMessage);
            // The embedded copy is checked by size only, against the item's FileSizeBytes.
            Assert.Equal(embeddedItem.FileSizeBytes, new FileInfo(Path.Combine(folder, "cleaner.exe")).Length);
            Assert.IsType<ApplicationFolderDownloadItem>(localItem);
            Assert.True(localDone.DownloadCompleted, localDone.ErrorMessage);
            Assert.Equal(File.ReadAllBytes(fromFolder), File.ReadAllBytes(Path.Combine(folder, "setup.exe")));
        }

        [Fact]
        public void HashersGiveTheKnownDigests()
        {
            string file = Path.Combine(fixture.NewFolder("hash"), "abc.txt");
            File.WriteAllText(file, "abc");
            var hashers = new Hashers(InstallerFixture.Log);

            // These are the MD5 and SHA-256 digests of "abc", in upper-case hex without dashes.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", hashers.Md5Hasher.GetHashStringFromFile(file).HashString);
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", hashers.Sha256Hasher.GetHashStringFromFile(file).HashString);
            // A missing file gives an empty hash string rather than an exception.
            Assert.Equal(string.Empty, hashers.Md5Hasher.GetHashStringFromFile(file + ".missing").HashString);
            var md5 = new Md5Hasher(InstallerFixture.Log);
            var value = new Dictionary<string, string> { { "a", "b" } };
            // Hashing an object gives the same string as hashing the bytes ConvertObjectToBytes
            // makes of it.
            Assert.Equal(md5.GetHashString(md5.ConvertObjectToBytes(value)), md5.GetHashString(value));
        }

        /// <summary>
        /// This registers the content with the fixture as Dl/name/1.0/module.exe and describes it
        /// as a web module, with its URL, upper-case MD5 and size.
        /// </summary>
        private SoftwareModuleWeb Module(string name, byte[] content)
        {
            fixture.AddModule("Dl", name, "1.0", "module.exe", content);
            using (var md5 = MD5.Create())
            {
                return new SoftwareModuleWeb
                {
                    ModuleId = name,
                    SourceUrl = fixture.FileUrl("Dl", name, "1.0", "module.exe"),
                    Md5Hash = BitConverter.ToString(md5.ComputeHash(content)).Replace("-", ""),
                    SizeBytes = content.Length
                };
            }
        }

        /// <summary>The real downloader, whose first connection breaks after some bytes.</summary>
        private sealed class BreakingDownloader : IDownloader
        {
            private readonly IDownloader inner;
            private readonly int breakAt;
            private bool broken;

            public BreakingDownloader(IDownloader inner, int breakAt)
            {
                this.inner = inner;
                this.breakAt = breakAt;
                // Each read is passed on first. Then, on the first connection only, the inner
                // downloader is told to stop once breakAt bytes are in.
                inner.ReadEvent += (s, e) =>
                {
                    ReadEvent?.Invoke(this, e);
                    if (!broken && e.TotalDownloadedBytes >= breakAt)
                    {
                        inner.StopDownload = true;
                    }
                };
            }

            public event EventHandler<DownloadReadEventArgs> ReadEvent;

            public bool IsPaused { get => inner.IsPaused; set => inner.IsPaused = value; }

            public List<int> Offsets { get; } = new List<int>();

            public bool StopDownload { get => inner.StopDownload; set => inner.StopDownload = value; }

            public void DownloadTo(string url, string file, int chunkSize, long contentLength, int offset, int timeoutMs)
            {
                // The offset of each connection is recorded, so the test can see where the retry
                // resumed.
                Offsets.Add(offset);
                inner.DownloadTo(url, file, chunkSize, contentLength, offset, timeoutMs);
                if (!broken)
                {
                    // StopDownload is cleared, or the retry would stop at once. The IOException
                    // makes the stopped first connection look like a dropped one.
                    broken = true;
                    inner.StopDownload = false;
                    throw new IOException("connection reset");
                }
            }
        }

        private sealed class FailingHasher : IHasher
        {
            /// <summary>
            /// This always throws, standing for a hash read that fails.
            /// </summary>
            public HashData GetHashStringFromFile(string filepath) => throw new IOException("hash read failed");
        }

        /// <summary>Counts the handlers attached to the real downloader's ReadEvent.</summary>
        private sealed class CountingDownloader : IDownloader
        {
            private readonly IDownloader inner;
            private EventHandler<DownloadReadEventArgs> handlers;

            public CountingDownloader(IDownloader inner)
            {
                this.inner = inner;
                // The inner downloader gets one handler for the wrapper's lifetime. The item's
                // handlers are kept in handlers, so Subscribers counts only those.
                inner.ReadEvent += (s, e) => handlers?.Invoke(this, e);
            }

            public event EventHandler<DownloadReadEventArgs> ReadEvent
            {
                add { handlers += value; }
                remove { handlers -= value; }
            }

            public bool IsPaused { get => inner.IsPaused; set => inner.IsPaused = value; }

            public bool StopDownload { get => inner.StopDownload; set => inner.StopDownload = value; }

            public int Subscribers => handlers?.GetInvocationList().Length ?? 0;

            public void DownloadTo(string url, string file, int chunkSize, long contentLength, int offset, int timeoutMs)
            {
                inner.DownloadTo(url, file, chunkSize, contentLength, offset, timeoutMs);
            }
        }
    }
}
