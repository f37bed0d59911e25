using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using FileListenerLib;
using FileListenerLib.Objects;
using Microsoft.Win32;

namespace TalmeTo
{
    /// <summary>
    /// Logique d'interaction pour Surfaces.xaml
    /// </summary>
    public partial class Surfaces : UserControl
    {
        /// <summary>
        /// The page edits the first surface maker of the list, through the bindings.
        /// </summary>
        private SurfaceFileMakerClass sfm;

        public Surfaces(ObservableCollection<SurfaceFileMakerClass> list_sfm)
        {
            if (list_sfm.Count == 0)
            {
                list_sfm.Add(new SurfaceFileMakerClass());
            }
            sfm = list_sfm[0];
            this.DataContext = sfm;

            InitializeComponent();
            repertoire_depart_txt.LostFocus += DownloadListener.CheckPath;
            repertoire_destination_txt.LostFocus += DownloadListener.CheckPath;
        }

        /// <summary>
        /// Sélection du dossier à surveiller; le surface maker écoute dès qu'il le reçoit
        /// </summary>
        private void Repertoire_depart_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.sfm.Repertoire_depart = dialog.SelectedPath;
                    this.repertoire_depart_txt.Text = this.sfm.Repertoire_depart;
                }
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
                    this.sfm.repertoire_destination = dialog.SelectedPath;
                    this.repertoire_destination_txt.Text = this.sfm.repertoire_destination;
                }
            }
        }

        /// <summary>
        /// Ajout d'un fichier exemple, sans la partie à supprimer de son nom
        /// </summary>
        private void AddFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog open_file = new OpenFileDialog();
            if (open_file.ShowDialog() == true)
            {
                string name_init = Path.GetFileNameWithoutExtension(open_file.FileName);
                string removePart = sfm.nom_supprimer ?? "";
                string name = removePart == "" ? name_init : name_init.Replace(removePart, "");
                sfm.List.Add(new SurfaceFileString(open_file.FileName, name, name_init, Path.GetExtension(open_file.FileName), removePart));
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            sfm.List.Remove((sender as Button).DataContext as SurfaceFileString);
        }
    }
}
