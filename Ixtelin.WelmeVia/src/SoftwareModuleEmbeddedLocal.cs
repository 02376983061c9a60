/*
 * A SoftwareModuleBase subtype that always reports IsLocal as true and clones itself for preview
 * by copying base data into a new instance of the same type.
 */
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace Ixtelin.WelmeVia
{
    [DataContract(Name = "SoftwareModuleEmbeddedLocal", Namespace = "")]
    public class SoftwareModuleEmbeddedLocal : SoftwareModuleBase
    {
        public override bool IsLocal
        {
            get { return true; }
        }

        public override ISoftwareModule CloneForPreview(string assetsFolder)
        {
            var dest = new SoftwareModuleEmbeddedLocal();
            CopyDataToCloneForPreview(dest, assetsFolder);

            return dest;
        }
    }
}
