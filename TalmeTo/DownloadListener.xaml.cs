/*
 * Edits download watchers held in the shared Global.list_dlc. The form's text boxes and forwarding
 * properties all work on dlc, which is either a fresh blank object in create mode or the very
 * instance selected in the list in modify mode. Because edits land directly on the listed object,
 * selecting an item first snapshots its fields into safeDLC so Cancel can restore them. Create,
 * Modify and Delete either drive the watcher locally or send a command through
 * Global.LaunchService, depending on the withService application property. Each of them ends in
 * ResetUX, which returns the form to create mode with a new blank dlc.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TalmeTo
{
    /// <summary>
    /// Logique d'interaction pour DownloadListener.xaml
    /// </summary>
    public partial class DownloadListener : UserControl
    {
        /// <summary>
        /// Working object behind the form: the selected list item in modify mode, otherwise a blank
        /// object created by ResetUX or the constructor.
        /// </summary>
        private FileListenerLib.DownloadListenerClass dlc;
        /// <summary>
        /// Snapshot of dlc's fields taken on each selection change; CancelButton_Click copies it
        /// back into dlc to undo in-place edits.
        /// </summary>
        private FileListenerLib.DownloadListenerClass safeDLC;

        /// <summary>
        /// These properties forward straight to dlc, so they always follow whichever object dlc
        /// currently points to.
        /// </summary>
        public String Repertoire_depart_var { get => dlc.Repertoire_depart; set => dlc.Repertoire_depart = value; }
        public String Repertoire_destination_var { get => dlc.repertoire_destination; set => dlc.repertoire_destination = value; }
        public String Nom_fichier_var { get => dlc.nom_fichier; set => dlc.nom_fichier = value; }
        public String Nom_extension_var { get => dlc.nom_extension; set => dlc.nom_extension = value; }
        public String Text_to_write_var { get => dlc.text; set => dlc.text = value; }

        /// <summary>
        /// Point d'entrée unique de la page
        /// </summary>
        public DownloadListener()
        {
            this.DataContext = this;

            // Both objects are built before InitializeComponent, since the forwarding properties
            // dereference dlc and would throw on null.
            dlc = new FileListenerLib.DownloadListenerClass();
            dlc.NonAPIset();
            safeDLC = new FileListenerLib.DownloadListenerClass();
            safeDLC.NonAPIset();

            InitializeComponent();
            repertoire_depart_txt.LostFocus += CheckPath;
            repertoire_destination_txt.LostFocus += CheckPath;
            GetList();
        }
        private void GetList()
        {
            watcherListView.ItemsSource = Global.list_dlc;
        }

        /// <summary>
        /// Sélection du dossier à surveiller
        /// </summary>
        private void Repertoire_depart_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.dlc.Repertoire_depart = dialog.SelectedPath;
                    this.repertoire_depart_txt.Text = this.dlc.Repertoire_depart;
                }
            }
        }
        /// <summary>
        /// Runs on focus loss of the folder boxes of each page; an empty box is allowed so the user
        /// can clear it, any other non-existent path is wiped.
        /// </summary>
        internal static void CheckPath(Object sender, RoutedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (tb.Text != "" && !Directory.Exists(tb.Text))
            {
                MessageBox.Show("Path does not exist", "Warning", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                tb.Text = "";
            }
        }

        /// <summary>
        /// Sélection du dossier dans lequel écrire
        /// </summary>
        private void Repertoire_destination_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.dlc.repertoire_destination = dialog.SelectedPath;
                    this.repertoire_destination_txt.Text = this.dlc.repertoire_destination;
                }
            }
        }
        /// <summary>
        /// Suppression d'un watcher de la liste
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // A row's DataContext is the watcher it displays, so the clicked button identifies the
            // entry to delete.
            FileListenerLib.DownloadListenerClass d = (sender as Button).DataContext as FileListenerLib.DownloadListenerClass;
            if ((bool)Application.Current.Properties["withService"])
            {
                Global.LaunchService(Global.BuildConfig(d, "DLCDelete"));
            }
            else
            {
                d.StopWatcher();
            }
            // The entry is removed in both modes, even when the service could not be reached,
            // since LaunchService only logs connection failures.
            Global.list_dlc.Remove(d);
            ResetUX();
        }

        private void WatcherListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView lv = (ListView)sender;

            // dlc now aliases the listed object itself, so later typing changes the list entry
            // directly. SelectedItem is null when the selection is cleared, for example when
            // ResetUX sets SelectedIndex to -1.
            this.dlc = (FileListenerLib.DownloadListenerClass)lv.SelectedItem;

            if (this.dlc == null)
            {
                ResetUX();
            }
            else
            {
                SaveButton.Visibility = Visibility.Hidden;
                ModifyStackPanel.Visibility = Visibility.Visible;
                RefreshWindowWithDLC();
            }
            // Runs after both branches: in modify mode it stores the selected item's original
            // values, and after a reset it stores the blank values of the new dlc.
            CopyDLC(safeDLC, dlc);
        }
        private void RefreshWindowWithDLC()
        {
            this.repertoire_depart_txt.Text = this.dlc.Repertoire_depart;
            this.repertoire_destination_txt.Text = this.dlc.repertoire_destination;
            this.fileNameTxtBox.Text = this.dlc.nom_fichier;
            this.fileExtTxtBox.Text = this.dlc.nom_extension;
            this.textToWriteTxt.Text = this.dlc.text;
        }
        #region CRUD
        /// <summary>
        /// Création d'un watcher et ajout à la liste
        /// </summary>
        private void CreateWatcher_Click(object sender, RoutedEventArgs e)
        {
            // Folders are checked first, then name and extension, each with its own message; null
            // and empty strings are both rejected.
            if (dlc.Repertoire_depart != null && dlc.repertoire_destination != null && dlc.Repertoire_depart != "" && dlc.repertoire_destination != "")
            {
                if (dlc.nom_fichier != null && dlc.nom_extension != null && dlc.nom_fichier != "" && dlc.nom_extension != "")
                {
                    if (!(bool)Application.Current.Properties["withService"])
                    {
                        // The log handler is subscribed before the watcher starts, so its first
                        // messages reach Global.WriteLine.
                        dlc.LoggerEvent += Global.OnLogReceived;
                        dlc.CreateWatcher();
                    }
                    else
                    {
                        Global.LaunchService(Global.BuildConfig(dlc, "DLCCreate"));
                    }
                    // The object is added in both modes, then ResetUX swaps dlc for a new one so
                    // further typing no longer touches the added entry.
                    Global.list_dlc.Add(dlc);
                    ResetUX();
                }
                else
                {
                    MessageBox.Show("Please select a valid fileName and extension!", "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            else
            {
                MessageBox.Show("Please select a Folder to listen and a folder to write!", "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // CopyDLC fills its first argument from its second, so this writes the snapshot back
            // into the listed object.
            CopyDLC(dlc, safeDLC);
            ResetUX();
        }
        private void CopyDLC(FileListenerLib.DownloadListenerClass set, FileListenerLib.DownloadListenerClass get)
        {
            set.Repertoire_depart = get.Repertoire_depart;
            set.repertoire_destination = get.repertoire_destination;
            set.nom_fichier = get.nom_fichier;
            set.nom_extension = get.nom_extension;
            set.text = get.text;
        }

        private void ModifyButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(bool)Application.Current.Properties["withService"])
            {
                // The list entry already holds the edited values, so stopping and recreating the
                // watcher makes them take effect.
                dlc.StopWatcher();
                dlc.CreateWatcher();
            }
            else
            {
                Global.LaunchService(Global.BuildConfig(dlc, "DLCModify"));
            }
            ResetUX();
        }
        private void ResetUX()
        {
            SaveButton.Visibility = Visibility.Visible;
            ModifyStackPanel.Visibility = Visibility.Hidden;
            // Assigning a different list first forces the view to rebind; reassigning
            // Global.list_dlc also picks up a collection that Global.Readfile may have replaced.
            watcherListView.ItemsSource = new List<FileListenerLib.DownloadListenerClass>();
            watcherListView.ItemsSource = Global.list_dlc;
            watcherListView.SelectedIndex = -1;
            dlc = new FileListenerLib.DownloadListenerClass();
            dlc.NonAPIset();
            RefreshWindowWithDLC();
        }
        #endregion
    }
}
