namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// The placeholder page's view model: the page shows nothing.
    /// </summary>
    public class DummyViewModel : IDummyViewModel
    {
    }
}
