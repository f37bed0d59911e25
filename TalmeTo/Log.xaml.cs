using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace TalmeTo
{
    /// <summary>
    /// Logique d'interaction pour Log.xaml
    /// </summary>
    public partial class Log : UserControl
    {
        /// <summary>
        /// Main
        /// </summary>
        public Log()
        {
            //Set XAML enabled
            this.DataContext = this;
            //Init XAML
            InitializeComponent();
        }
        private delegate string GetText();

        /// <summary>
        /// Met à jour le journal affiché
        /// </summary>
        /// <param name="_log"></param>
        public void setText(StringBuilder _log)
        {
            // The builder passed in becomes Global.log, so this control and Global always share
            // one log.
            console_log = _log;
            // Invoke marshals the update to the UI thread, since log lines can come from watcher
            // threads.
            textToWriteTxt.Dispatcher.Invoke(new GetText(setTextboxText));                
        }

        /// <summary>
        /// Inner, don't use
        /// </summary>
        /// <returns></returns>
        private string setTextboxText()
        {
            return this.textToWriteTxt.Text = Global.log.ToString();
        }

        /// <summary>
        /// Getter et setter de l'attribut console_log
        /// </summary>
        public StringBuilder console_log
        {
            get { return Global.log; }
            set { Global.log = value; }
        }
    }
}
