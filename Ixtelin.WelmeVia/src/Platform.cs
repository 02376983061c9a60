/*
 * Carries seven string fields describing the client platform for request XML, built empty, from an
 * OS name alone, or by copying every field of an UpdateUtility.Platform.
 */
using System;

namespace Ixtelin.WelmeVia
{
    [Serializable()]
    public class Platform
    {
        public Platform()
        {
        }

        public Platform(string os)
        {
            OS = os;
        }

        /// <summary>
        /// Copies all seven fields one to one; the source must not be null or the first access
        /// throws.
        /// </summary>
        public Platform(UpdateUtility.Platform platform)
        {
            Arch = platform.Arch;
            Locale = platform.Locale;
            Mfr = platform.Mfr;
            Model = platform.Model;
            OS = platform.OS;
            OSVer = platform.OSVer;
            SKU = platform.SKU;
        }

        public string Arch { get; set; }

        public string Locale { get; set; }

        public string Mfr { get; set; }

        public string Model { get; set; }

        public string OS { get; set; }

        public string OSVer { get; set; }

        public string SKU { get; set; }
    }
}
