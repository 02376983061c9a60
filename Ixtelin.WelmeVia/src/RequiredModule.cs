namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Ixtelin Natasha module
    /// </summary>
    public class RequiredModule
    {
        /// <summary>
        /// Name of a module
        /// </summary>
        public string Name { get; set; }
    }
}
