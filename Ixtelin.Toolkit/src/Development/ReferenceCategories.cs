/*
 * Categories of reference: System, Project and File.
 */
namespace Ixtelin.Toolkit.Development
{
    public enum ReferenceCategories
    {
        System,
        Project,
        File
    }
}
