/*
 * Left menu: each button switches the main window, reached through Global.mwd, to one page.
 * Global.mwd must be set before the first click, or the handlers throw.
 */
using System.Windows;
using System.Windows.Controls;

namespace TalmeTo
{
    /// <summary>
    /// Logique d'interaction pour MenuGauche.xaml
    /// </summary>
    public partial class MenuGauche : UserControl
    {
        public MenuGauche()
        {
            InitializeComponent();
        }

        private void DownloadListener_Click(object sender, RoutedEventArgs e)
        {
            Global.mwd.ViewDownloadListener();
        }

        private void APIExporter_Click(object sender, RoutedEventArgs e)
        {
            Global.mwd.ViewAPIExporter();
        }

        private void Surfaces_Click(object sender, RoutedEventArgs e)
        {
            Global.mwd.ViewSurfaceMaker();
        }

        private void Parameters_Click(object sender, RoutedEventArgs e)
        {
            Global.mwd.ViewParameter();
        }
    }
}
