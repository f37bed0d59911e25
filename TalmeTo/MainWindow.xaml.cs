using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using TalmeTo.Classes.GalbeRio;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;


namespace TalmeTo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        readonly NotifyIcon MyNotifyIcon;


        //Constructeur de notre fenêtre
        public MainWindow()
        {
            // The pipe server and listener helper are set up before the window exists, so
            // instrument settings can arrive while the UI is still loading.
            var galbeRio = new GalbeRioController();
            galbeRio.LaunchOrRelaunch();

            InitializeComponent();
            try
            {
                // The icon path is relative to the working directory; if the file is missing or
                // unreadable the generic application icon is used instead.
                this.MyNotifyIcon = new NotifyIcon { Icon = new System.Drawing.Icon("Images\\Black.ico") };
            }
            catch
            {
                this.MyNotifyIcon = new NotifyIcon { Icon = new System.Drawing.Icon(System.Drawing.SystemIcons.Application, 48, 48) };
            }

            MyNotifyIcon.MouseClick += MyNotifyIcon_MouseClick;
        }

        /// <summary>
        ///     Fonction exécutée quand la MainWindow est chargée.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //On indique à la variable statique mwd d'elliseting file maker d'etre une instance de cette classe.
            Global.mwd = this;
            // Global.logw must be set before Global.Initialize and Readfile so their output goes
            // to this window's log.
            Global.logw = log; //On passe les console sur la fenetre de l'objet créer. 

            //Le chargement des paramètres automatiquement de la configuration
            Global.Initialize();
            Global.Readfile(Global.GetTempFile());
            // Every page switch builds a new page instance, so page state is not kept between
            // views.
            main_page.Content = new DownloadListener(); //On charge la page DownloadListener.
        }


        public void ShowMinimised()
        {
            this.Show();
            this.MyNotifyIcon.Visible = true;
            // Showing the window with no taskbar entry leaves the tray icon as the only way back
            // to it.
            this.ShowInTaskbar = false;
        }

        public void ViewDownloadListener()
        {
            this.main_page.Content = new DownloadListener();
        }


        public void ViewAPIExporter()
        {
            this.main_page.Content = new APIExporter();
        }

        public void ViewSurfaceMaker()
        {
            main_page.Content = new Surfaces(Global.list_sfm);
        }


        internal void ViewParameter()
        {
            this.main_page.Content = new Parameters();
        }


        //Permet de forcer le refresh
        public void Refresh()
        {
            this.main_page.Content = new DownloadListener();
        }

        private void MyNotifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Restoring the state fires Window_StateChanged, which hides the tray icon and brings
            // back the taskbar entry.
            this.WindowState = WindowState.Normal;
            this.Activate();
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                this.ShowInTaskbar = false;
                this.MyNotifyIcon.BalloonTipTitle = "Minimize Sucessful";
                this.MyNotifyIcon.BalloonTipText = "Minimized the app ";
                this.MyNotifyIcon.ShowBalloonTip(400);
                this.MyNotifyIcon.Visible = true;
            }
            else if (WindowState == WindowState.Normal)
            {
                this.MyNotifyIcon.Visible = false;
                this.ShowInTaskbar = true;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is always cancelled, so the window can only be minimised to the tray and
            // never closed from its title bar.
            e.Cancel = true;
        }
    }
}
