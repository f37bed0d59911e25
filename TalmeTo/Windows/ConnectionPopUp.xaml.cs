/*
 * Shows the stored login, API address, API key and remember flag for editing. On the button click,
 * the values are written back to Global and APICaller, a connection check is started and the
 * window closes.
 */
using System.Windows;
using TalmeTo.Properties;
using FileListenerLib;

namespace TalmeTo.Windows
{
    /// <summary>
    /// Logique d'interaction pour PopUpConnection.xaml
    /// </summary>
    public partial class ConnectionPopUp
    {
        public ConnectionPopUp()
        {
            InitializeComponent();
            LoginTextBox.Text = Global.login;
            AdressTextBox.Text = Global.apiAdress;
            ApiKeyTextBox.Password = Global.apiKey;
            RemindCheckBox.IsChecked = Global.remindMe;
            
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, so an indeterminate box counts as false.
            Global.remindMe = RemindCheckBox.IsChecked == true;
            Global.login = LoginTextBox.Text;
            Global.apiKey = ApiKeyTextBox.Password;
            Global.apiAdress = AdressTextBox.Text;
            APICaller.apiAddress = AdressTextBox.Text;
            APICaller.login = LoginTextBox.Text;
            APICaller.apiKey = ApiKeyTextBox.Password;


            // The result of this call is not awaited before Close.
            APICaller.CheckConnectionAsync();
       

        Close();
        }
    }
}
