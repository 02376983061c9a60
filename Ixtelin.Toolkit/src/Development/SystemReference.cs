/*
 * A reference that has only a name, created for Reference items without a HintPath. Its Category
 * is System.
 */
namespace Ixtelin.Toolkit.Development
{
    public class SystemReference : Reference
    {
        public SystemReference(string name) : base(name)
        {

        }

        public override ReferenceCategories Category
        {
            get
            {
                return ReferenceCategories.System;
            }
        }
    }
}
