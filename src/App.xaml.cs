using System.Windows;
using Document_Viewer.Services;
using Document_Viewer.Views;

namespace Solrevo_PDF_Removal
{
    public partial class App : Application
    {
        /// <summary>
        /// Opens the main window as the view models do when they create one.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            var main = new ProgramMainWindow();
            main.Closing += WindowCloseHelper.Window_Closing;
            MainWindow = main;
            main.Show();
        }
    }
}
