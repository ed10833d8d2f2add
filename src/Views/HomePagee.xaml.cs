/*
 * User-control version of the home page. It queries the licence status, binds to a new
 * HomePageViewModel and wires its overlay callbacks to the control's overlay. It also toggles a
 * file's selection when its list row is clicked. Clicks on a checkbox inside the row are left for
 * the checkbox to handle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Document_Viewer.ViewModels;
using DocumentOprations.Models;

namespace Document_Viewer.Views
{
    /// <summary>
    /// Interaction logic for HomePagee.xaml
    /// </summary>
    public partial class HomePagee : UserControl
    {
        /// <summary>
        /// Created by field initialisation ahead of the constructor body, so it is usable in the
        /// catch even when construction fails early.
        /// </summary>
        LogGenerator logGenerator = new LogGenerator("Homepage");
        private readonly LogGenerator _logger;
        private bool _skipWarning = false;
        public HomePagee()
        {
            try
            {
                var _licenseController = new LicenseApi.LicenseController(ApplicationConfig.GetObject.GetToolObject().GetToolIndex(), ApplicationConfig.GetObject.GetToolObject().GetToolName());
                var toolVersion = _licenseController.GetLicenceStatus(15);
                
                InitializeComponent();
                
                _logger = new LogGenerator("HomePage");
                var vm = new HomePageViewModel();
                this.DataContext = vm;

                // The view model invokes these to show or hide the busy overlay declared in the
                // XAML.
                vm.ShowOverlay = () => Overlay.Show("Opening, please wait...");
                vm.HideOverlay = () => Overlay.Hide();
             
            }
            catch (Exception ex)
            {
                logGenerator.WriteLog("Error in HomePage constructor: " + ex.Message,48,".ctor");
            }
        }

         
        /// <summary>
        /// Runs on the tunneling preview event, before the row's own handlers. A click inside a
        /// checkbox returns early so the checkbox's own toggle is not doubled.
        /// </summary>
        private void FilesListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var checkbox = FindParent<CheckBox>(e.OriginalSource as DependencyObject);
                if (checkbox != null) return;

                // Walks up from the clicked element to the first ListViewItem and flips that row's
                // FileItem. Clicking row one selects it; clicking it again clears it.
                for (var d = e.OriginalSource as DependencyObject; d != null; d = System.Windows.Media.VisualTreeHelper.GetParent(d))
                {
                    if (d is ListViewItem item)
                    {
                        if (item.DataContext is FileItem file)
                        {
                            file.IsSelected = !file.IsSelected;
                        }
                        // Stops at the nearest row even when its data context is not a FileItem,
                        // so outer rows are never touched.
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Swallow to avoid impacting UI
            }
        }

        /// <summary>
        /// The nearest T at or above the element in the visual tree, or null.
        /// </summary>
        private static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            // Starts at the element itself, so a click directly on a T returns that element.
            for (var d = child; d != null; d = VisualTreeHelper.GetParent(d))
            {
                if (d is T parent)
                {
                    return parent;
                }
            }
            return null;
        }

       
    }
}
