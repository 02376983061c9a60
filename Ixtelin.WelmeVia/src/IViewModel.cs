namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Marks the objects the installer's pages bind to.
    /// </summary>
    public interface IViewModel
    {
    }
}
