/*
 * Page for the GlobalLib settings. The constructor copies their current values into the controls.
 * Apply writes all three back only when the seconds box holds an integer, and in service mode also
 * sends them to the service. In-process watchers read GlobalLib at each file event, so new values
 * apply to the next file without restarting them.
 */
using System.Windows;
using System.Windows.Controls;
using FileListenerLib;

namespace TalmeTo
{
    /// <summary>
    /// Logique d'interaction pour Parameters.xaml
    /// </summary>
    public partial class Parameters : UserControl
    {
        public Parameters()
        {
            InitializeComponent();
            suppressFiles_chk.IsChecked = GlobalLib.suppressFiles;
            suppressAfter_txt.Text = GlobalLib.suppressAfter.ToString();
            delayFirstRead_chk.IsChecked = GlobalLib.delayFirstRead;
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            int suppressAfter;
            // A value such as "abc" stops here, and none of the three settings changes.
            if (!int.TryParse(suppressAfter_txt.Text, out suppressAfter))
            {
                MessageBox.Show("Please give a whole number of seconds!", "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            GlobalLib.suppressFiles = suppressFiles_chk.IsChecked == true;
            GlobalLib.suppressAfter = suppressAfter;
            GlobalLib.delayFirstRead = delayFirstRead_chk.IsChecked == true;

            if ((bool)Application.Current.Properties["withService"])
            {
                // The order here is delay, suppress, seconds, not the order assigned above.
                // bool.ToString gives "True" or "False", so a line reads like
                // "Options;False;True;30".
                Global.LaunchService("Options;" + GlobalLib.delayFirstRead + ";" + GlobalLib.suppressFiles + ";" + GlobalLib.suppressAfter);
            }
        }
    }
}
