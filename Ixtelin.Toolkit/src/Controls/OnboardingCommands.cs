using System.Windows.Input;

namespace Ixtelin.Toolkit.Controls
{
    /// <summary>
    /// Commands an OnboardingSection handles for its pages. ShowIndex takes a page index (a number
    /// or its text), ShowPage an OnboardingPage.
    /// </summary>
    public static class OnboardingCommands
    {
        public static readonly RoutedCommand Show = new RoutedCommand("Show", typeof(OnboardingCommands));
        public static readonly RoutedCommand Next = new RoutedCommand("Next", typeof(OnboardingCommands));
        public static readonly RoutedCommand Previous = new RoutedCommand("Previous", typeof(OnboardingCommands));
        public static readonly RoutedCommand Close = new RoutedCommand("Close", typeof(OnboardingCommands));
        public static readonly RoutedCommand ShowIndex = new RoutedCommand("ShowIndex", typeof(OnboardingCommands));
        public static readonly RoutedCommand ShowPage = new RoutedCommand("ShowPage", typeof(OnboardingCommands));
    }
}
