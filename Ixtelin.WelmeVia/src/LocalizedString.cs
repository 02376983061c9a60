using System;
using System.Runtime.Serialization;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// The empty namespace keeps DataContract elements free of any XML namespace.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class LocalizedString
    {
        [DataMember] public string Locale { get; set; }

        [DataMember] public string Value { get; set; }
    }
}
