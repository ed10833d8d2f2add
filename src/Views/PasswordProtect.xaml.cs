/*
 * Modal prompt for a file's password, owned by the main window; OK copies the password box into
 * Password and returns true, and Cancel returns false.
 */
using System.Windows;

namespace Document_Viewer.Views
{
    public partial class PasswordProtect : Window
    {
        /// <summary>
        /// Stays empty unless the user confirms with OK.
        /// </summary>
        public string Password { get; private set; } = string.Empty;

        public PasswordProtect(string fileName)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            FileNameText.Text = fileName;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Password = PstPasswordBox.Password;
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
