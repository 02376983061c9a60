/*
 * Holds an observable list of software module ID strings, which data contract serialization writes
 * as SoftwareModuleId items with an empty namespace.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Ixtelin.WelmeVia
{
    [CollectionDataContract(Namespace = "", ItemName = "SoftwareModuleId")]
    public class SoftwareModuleIdList : ObservableCollection<string>
    {
        public SoftwareModuleIdList()
        {
        }

        public SoftwareModuleIdList(IEnumerable<string> collection) : base(collection)
        {
        }
    }
}
