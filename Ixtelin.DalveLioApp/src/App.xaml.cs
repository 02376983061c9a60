using System.Windows;
using Ixtelin.WelmeVia;
using Unity;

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
            container.Resolve<InstallerSession>().ExitRequested += (sender, args) => Dispatcher.BeginInvoke(new System.Action(Shutdown));
            var window = new MainWindow();
            MainWindow = window;
            var navigator = new PageNavigator(container, window, window.PageHost);
            window.Show();
            navigator.Start();
        }
    }
}
