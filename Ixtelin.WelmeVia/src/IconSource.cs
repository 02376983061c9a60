using System;
using System.Runtime.Serialization;

namespace Ixtelin.WelmeVia
{
    [Serializable]
    [DataContract(Namespace = "")]
    public class IconSource
    {
        /// <summary>
        /// Local copy of the icon, set by the image cacher.
        /// </summary>
        [DataMember] public string Cache { get; set; }

        [DataMember] public string Url { get; set; }
    }
}
