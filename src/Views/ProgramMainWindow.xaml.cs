/*
 * Main shell window: it takes its title from the configured tool name and shows one page at a time
 * in MainContent, starting with the home page. Closing asks the user to confirm first.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Document_Viewer.Views
{
    public partial class ProgramMainWindow : Window
    {
        public ProgramMainWindow()
        {
            try
            {
                InitializeComponent();
                Title = ApplicationConfig.GetObject.GetToolObject().GetToolName();
                // The home page is created only once and kept in GetHomeObject.HomeViewObject, so
                // later windows reuse the same instance and its state.
                if (GetHomeObject.HomeViewObject == null)
                {
                    GetHomeObject.HomeViewObject = new HomePagee();
                }
                OpenPage(GetHomeObject.HomeViewObject);
            }
            catch (Exception)
            {
            }
        }

        public void OpenPage(UserControl page)
        {
            MainContent.Content = page;
        }

        private void ProgramMainWindow_Closing(object sender, CancelEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Are you sure you want to close the application?", ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.YesNo, MessageBoxImage.Question);
            // Answering No cancels the close; Yes lets it go ahead.
            if (result == MessageBoxResult.No)
            {
                e.Cancel = true;
            }
        }
    }
}
