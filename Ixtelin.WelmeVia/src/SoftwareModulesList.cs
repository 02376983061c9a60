using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// The modules offered or installed, saved and read with the data-contract serializers.
    /// </summary>
    [CollectionDataContract(Namespace = "", ItemName = "SoftwareModule")]
    [KnownType(typeof(SoftwareModuleWeb))]
    [KnownType(typeof(SoftwareModuleLocal))]
    [KnownType(typeof(SoftwareModuleEmbeddedLocal))]
    public class SoftwareModulesList : List<ISoftwareModule>
    {
        public SoftwareModulesList()
        {
        }

        public SoftwareModulesList(IEnumerable<ISoftwareModule> collection) : base(collection)
        {
        }
    }
}
