using System.Windows;

namespace Ixtelin.DalveLioApp
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
