/*
 * Top menu whose buttons hand new, open, save and save-as straight to Global, and open the
 * connection dialog. After opening a file it also refreshes the main window, so the shown page
 * picks up the loaded lists.
 */
using System.Windows;
using System.Windows.Controls;
using TalmeTo.Windows;

namespace TalmeTo
{
    /// <summary>
    /// Logique d'interaction pour MenuHaut.xaml
    /// </summary>
    public partial class MenuHaut : UserControl
    {
        public MenuHaut()
        {
            InitializeComponent();
        }

        private void Nouveau_Click(object sender, RoutedEventArgs e)
        {
            Global.Nouveau();
        }

        private void Ouvrir_Click(object sender, RoutedEventArgs e)
        {
            Global.Ouvrir();
            // Readfile replaces the lists that the shown page holds.
            Global.mwd.Refresh();
        }

        private void Sauver_Click(object sender, RoutedEventArgs e)
        {
            Global.Sauver();
        }

        private void Sauver_sous_Click(object sender, RoutedEventArgs e)
        {
            Global.Sauver_sous();
        }

        private void Connection_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks this menu until the popup closes.
            new ConnectionPopUp().ShowDialog();
        }
    }
}
