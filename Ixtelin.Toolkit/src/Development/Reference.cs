/*
 * Base for the kinds of project references. It holds a name set at construction and requires each
 * subclass to report a fixed Category that identifies its kind.
 */
namespace Ixtelin.Toolkit.Development
{
    public abstract class Reference
    {
        string _name;

        public abstract ReferenceCategories Category { get; }

        public Reference(string name)
        {
            _name = name;
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

    }
}
