/*
 * Main window that queries the licence status, sets its title to the tool name and binds to a new
 * HomePageViewModel. The view model's overlay callbacks are pointed at the window's overlay so it
 * can show a busy message and hide it. Any constructor failure is logged instead of thrown.
 */
using DocumentOprations.Models;
using Document_Viewer.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Document_Viewer.Views
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage : Window
    {
      
        /// <summary>
        /// Initialised by its field initializer before the constructor body runs, so the catch
        /// block can log even if the failure happened before the other logger was assigned.
        /// </summary>
        LogGenerator logGenerator = new LogGenerator("Homepage");
        private readonly LogGenerator _logger;
        /// <summary>
        /// Set just before Close, so it is already true while the window's closing events run.
        /// </summary>
        private bool _skipWarning = false;
        public HomePage(ObservableCollection<FileItem> selectedFiles)
        {
            try
            {
                var _licenseController = new LicenseApi.LicenseController(ApplicationConfig.GetObject.GetToolObject().GetToolIndex(), ApplicationConfig.GetObject.GetToolObject().GetToolName());
                var toolVersion = _licenseController.GetLicenceStatus(15);
                this.Title = ApplicationConfig.GetObject.GetToolObject().GetToolName();
                InitializeComponent();

                _logger = new LogGenerator("HomePage");
                var vm = new HomePageViewModel();
                this.DataContext = vm;
                // The view model calls these delegates; they forward to the overlay element
                // defined in the XAML.
                vm.ShowOverlay = () => Overlay.Show("Opening, please wait...");
                vm.HideOverlay = () => Overlay.Hide();
            }
            catch (Exception ex)
            {
                logGenerator.WriteLog("Error in HomePage constructor: " + ex.Message,45,".ctor");
            }
        }
        public void SkipWarningAndClose()
        {
            _skipWarning = true;
            this.Close();
        }

        
    }
}
