/*
 * Page that creates and removes file listeners sending files to the API. Create_Click checks the
 * boxes and builds a FileListener with a new GUID as id. It then either sends the service a config
 * line built from it, or starts its watcher in this process with logs going to
 * Global.OnLogReceived. In both cases it joins Global.list_fileListener, which the list view
 * shows, and Delete_Click makes the same choice in reverse. The choice comes from
 * Application.Current.Properties["withService"], which must be set before any click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FileListenerLib;
using FileListenerLib.Objects;

namespace TalmeTo
{
    /// <summary>
    /// Logique d'interaction pour APIExporter.xaml
    /// </summary>
    public partial class APIExporter : UserControl
    {
        public APIExporter()
        {
            InitializeComponent();
            pathOfFile_txt.LostFocus += DownloadListener.CheckPath;
            // Bound to the shared list, so listeners added elsewhere, for example by opening a
            // saved file, show here too.
            fileListenerListView.ItemsSource = Global.list_fileListener;
        }

        /// <summary>
        /// Sélection du dossier à surveiller
        /// </summary>
        private void PathOfFile_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.pathOfFile_txt.Text = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Création d'un file listener et ajout à la liste
        /// </summary>
        private void Create_Click(object sender, RoutedEventArgs e)
        {
            // Stays 0 when the box is empty; FileListener takes the Lot from a line only above 0.
            int lotPos = 0;
            if (pathOfFile_txt.Text == "" || patternOfFile_txt.Text == "" || importId_txt.Text == "")
            {
                MessageBox.Show("Please select a folder to listen, a file pattern and an import id!", "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else if (lotPos_txt.Text != "" && !int.TryParse(lotPos_txt.Text, out lotPos))
            {
                // Reached when the box holds text that is not an integer. A negative number passes
                // and, like 0, takes no Lot from the line.
                MessageBox.Show("The lot position in line must be a number!", "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // The piece id may be empty, since only the folder, pattern and import id are
                // required.
                FileListener f = new FileListener(
                    Guid.NewGuid().ToString(),
                    new Piece(pieceId_txt.Text, ""),
                    new Import(importId_txt.Text, "", pieceId_txt.Text),
                    pathOfFile_txt.Text,
                    patternOfFile_txt.Text,
                    readSameFile_chk.IsChecked == true,
                    lotPos,
                    readOnlyLastLine_chk.IsChecked == true,
                    sendWhenEmpty_chk.IsChecked == true);
                // The cast throws if the property was never set.
                if ((bool)Application.Current.Properties["withService"])
                {
                    // In service mode this object's own watcher is never started; it only stands
                    // in the list.
                    Global.LaunchService(Global.BuildConfig(f, "FLCreate"));
                }
                else
                {
                    f.LoggerEvent += Global.OnLogReceived;
                    f.CreateWatcher();
                }
                // Added in both modes so that Delete_Click can find it through its row.
                Global.list_fileListener.Add(f);
            }
        }

        /// <summary>
        /// Suppression d'un file listener de la liste
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button has that row's listener as DataContext.
            FileListener f = (sender as Button).DataContext as FileListener;
            if ((bool)Application.Current.Properties["withService"])
            {
                // The service is told with a line built from this same listener.
                Global.LaunchService(Global.BuildConfig(f, "FLDelete"));
            }
            else
            {
                f.StopWatcher();
            }
            Global.list_fileListener.Remove(f);
        }
    }
}
