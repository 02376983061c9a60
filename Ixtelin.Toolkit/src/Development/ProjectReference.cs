/*
 * A reference to another project in a build, holding its name and the full path of the folder that
 * contains its project file, as Project.Load builds it. Its Category is always Project.
 */
namespace Ixtelin.Toolkit.Development
{
    public class ProjectReference : Reference
    {
        string _projectDirectoryPath;

        public ProjectReference(string name, string projectDirectory)
            : base(name)
        {
            _projectDirectoryPath = projectDirectory;
        }

        public string ProjectDirectoryPath
        {
            get
            {
                return _projectDirectoryPath;
            }
            set
            {
                _projectDirectoryPath = value;
            }
        }

        public override ReferenceCategories Category
        {
            get
            {
                return ReferenceCategories.Project;
            }
        }
    }
}
