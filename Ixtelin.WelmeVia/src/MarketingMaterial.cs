using System;
using System.Runtime.Serialization;

namespace Ixtelin.WelmeVia
{
    [Serializable]
    [DataContract(Namespace = "")]
    public class MarketingMaterial
    {
        [DataMember] public string Description { get; set; }

        [DataMember] public string Header { get; set; }

        /// <summary>
        /// A web address until the image cacher replaces it by the cached file's path.
        /// </summary>
        [DataMember] public string Image { get; set; }
    }
}
