/*
 * A string list that data contract serialization writes as ModuleDependency elements with no XML
 * namespace.
 */
using System.Runtime.Serialization;

namespace Ixtelin.WelmeVia
{
    [CollectionDataContractAttribute(ItemName = "ModuleDependency", Namespace = "")]
    public class ModuleDependenciesList : System.Collections.Generic.List<string>
    {
        public ModuleDependenciesList() : base() { }
        /// <summary>
        /// Starts with the items of the given sequence, in their order.
        /// </summary>
        public ModuleDependenciesList(System.Collections.Generic.IEnumerable<string> collection) : base(collection) { }
    }
}
