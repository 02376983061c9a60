using System.IO;
using Xunit;

namespace Ixtelin.Tests.UpdateManager
{
    public class ArgumentTests
    {
        [Fact]
        public void BadOrMissingProjectNameEndsWithItsMessage()
        {
            string dir = UpdateManagerRun.TempFolder();

            Assert.Contains("Bad project name", UpdateManagerRun.Start(dir, "-project NoSuchProject"));
            // Other options do not count as a project name.
            Assert.Contains("Missing project name", UpdateManagerRun.Start(dir, "-caption Title -check-mutex"));
            // "-project" with no value after it is also missing.
            Assert.Contains("Missing project name", UpdateManagerRun.Start(dir, "-project"));
            Directory.Delete(dir, true);
        }
    }
}
