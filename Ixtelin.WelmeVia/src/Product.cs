/*
 * Groups a product's name, display version and modules, and passes both serialization hooks on to
 * each module in list order. A null ModuleList is skipped, but every entry inside a non-null list
 * must be non-null, since each one is called directly.
 */
using System.Collections.Generic;

namespace Ixtelin.WelmeVia
{
    [System.Serializable()]
    public class Product : IPrePostSerialize
    {
        public List<Module> ModuleList { get; set; }

        public string Name { get; set; }

        public string DisplayVersion { get; set; }

        public void OnPostDeserialize(IXmlSerializer xmlSerializer)
        {
            if (ModuleList != null)
            {
                foreach (var module in ModuleList)
                {
                    module.OnPostDeserialize(xmlSerializer);
                }
            }
        }

        public void OnPreSerialize(IXmlSerializer xmlSerializer)
        {
            if (ModuleList != null)
            {
                foreach (var module in ModuleList)
                {
                    module.OnPreSerialize(xmlSerializer);
                }
            }
        }
    }
}
