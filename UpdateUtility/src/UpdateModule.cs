using System;
using System.Linq;

namespace UpdateUtility
{
    /// <summary>
    /// A module (an app's part or a device driver) as the update service knows it.
    /// </summary>
    public class UpdateModule
    {
        public string Checksum { get; set; }

        public string CompressedExtractPath { get; set; }

        public string CompressedLaunchApp { get; set; }

        public string CompressedLaunchAppArguments { get; set; }

        public string DownloadUrl { get; set; }

        public string FileName { get; set; }

        public long FileSize { get; set; }

        public bool IsCompressed { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Installer exit codes that mean "done, restart needed", separated by commas.
        /// </summary>
        public string RebootExitCodes { get; set; }

        public Version Version { get; set; }

        public bool IsRebootRequired(int exitCode)
        {
            return !string.IsNullOrEmpty(RebootExitCodes)
                   && RebootExitCodes.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                                     .Any(code => int.TryParse(code, out int value) && value == exitCode);
        }
    }

    /// <summary>
    /// A device the update service keeps drivers up to date for.
    /// </summary>
    public class Device
    {
        public string DeviceName { get; set; }

        public uint Edition { get; set; }

        public uint Pid { get; set; }

        public uint Vid { get; set; }
    }
}
