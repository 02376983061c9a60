using System.Windows;

namespace Ixtelin.DalveLioApp
{
    /// <summary>
    /// DalveLio.exe: merges WelmeVia's style sheets, sets up the container, shows the main window and
    /// its first page.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The window's style comes from these sheets, so they are merged before it is created.
            ResourceDictionaryInitializer.Initialize();

            var container = Bootstrapper.CreateContainer();
            var window = new MainWindow();
            MainWindow = window;
            var navigator = new PageNavigator(container, window, window.PageHost);
            window.Show();
            navigator.Start();
        }
    }
}
