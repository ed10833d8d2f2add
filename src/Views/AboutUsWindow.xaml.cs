/*
 * Fills the about window's name, subtitle and version text from the shared tool settings, and
 * closes when its button is clicked.
 */
using System.Windows;

namespace Document_Viewer.Views
{
    public partial class AboutUsWindow : Window
    {
        public AboutUsWindow()
        {
            InitializeComponent();
            txtToolName.Text = ApplicationConfig.GetObject.GetToolObject().GetToolName();
            txtToolSubtitle.Text = ApplicationConfig.GetObject.GetToolObject().GetSubTitle();
            // Each opening queries the licence status anew through GetToolVersion.
            txtToolVersion.Text = "Version: " + ApplicationConfig.GetObject.GetToolObject().GetToolVersion();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
