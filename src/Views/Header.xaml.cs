/*
 * Header bar showing the tool's heading and subtitle, taken from the application configuration,
 * plus menu actions for licensing and support. The constructor builds a license controller and
 * reads the licence status once. Both values then decide the purchase wording and whether the buy
 * and activate buttons show. Menu handlers open the About window, blocking clicks on its parent
 * until it closes. Others open the buy or contact link through the shell, write a licence request
 * file, or show the licence dialog modally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Document_Viewer.Views
{
    public partial class Header : UserControl
    {
        /// <summary>
        /// Licence status snapshot taken once in the constructor; the visibility check reads this
        /// stored value rather than querying again.
        /// </summary>
        LicenseApi.ToolVersion m_ToolVersion;
        LicenseApi.LicenseController m_licenseController = null;
        public Header()
        {
            InitializeComponent();

            txtToolName.Text = ApplicationConfig.GetObject.GetToolObject().MainHeading();
            txtToolSubtitle.Text = ApplicationConfig.GetObject.GetToolObject().GetSubTitle();
            m_licenseController = new LicenseApi.LicenseController(ApplicationConfig.GetObject.GetToolObject().GetToolIndex(), ApplicationConfig.GetObject.GetToolObject().GetToolName());
            m_ToolVersion = m_licenseController.GetLicenceStatus(15);
            // A tool index of 31 gets the Upgrade wording on both the menu item and the text
            // block; every other index gets Buy Now.
            if (ApplicationConfig.GetObject.GetToolObject().GetToolIndex() == 31)
            {
                this.BuyNowBtnMenu.Header = "Upgrade";
                UpgradeText.Text = "Upgrade Now";
            }
            else
            {
                this.BuyNowBtnMenu.Header = "Buy Now";
                UpgradeText.Text = "Buy Now";
            }
            // Must run after the controller is assigned above, because the visibility check calls
            // into it.
            UpdateBuyNowVisibility();
        }
        private void UpdateBuyNowVisibility()
        {
            try
            {
                int toolIndex = ApplicationConfig.GetObject.GetToolObject().GetToolIndex();

                string key = "";
                // Takes the first module from the list, so an empty list throws and lands in the
                // catch, which shows both buttons.
                LicenseApi.ItemStatus m_editingIteamStatus = m_licenseController.GetItemStatusOnAddItem(ApplicationConfig.GetObject.GetToolObject().GetModuleList()[0].ModuleId, ApplicationConfig.GetObject.GetToolObject().GetToolName(), "", ref key);
                // hide the option.
                if (m_ToolVersion == LicenseApi.ToolVersion.Full && m_editingIteamStatus != LicenseApi.ItemStatus.Demo)
                {
                    BuyNowBtn.Visibility = Visibility.Collapsed;
                    activateBtn.Visibility = Visibility.Collapsed;
                }
                else
                {
                    BuyNowBtn.Visibility = Visibility.Visible;
                    activateBtn.Visibility = Visibility.Visible;
                }
            }
            catch
            {

                // Any failure while checking the licence leaves both buttons visible.
                BuyNowBtn.Visibility = Visibility.Visible;
                activateBtn.Visibility = Visibility.Visible;

            }
        }
        /// <summary>
        /// Attached to the parent's tunneling PreviewMouseDown while About is open. Marking the
        /// event handled keeps clicks from reaching controls in the parent window.
        /// </summary>
        private void BlockBackgroundClick(object sender, MouseButtonEventArgs e)
        {
            MessageBox.Show("Please close the About Us window first.", ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Warning);
            e.Handled = true; // stop any further action
        }
        private void AboutUs_Click(object sender, RoutedEventArgs e)
        {
            var parentWindow = Window.GetWindow(sender as DependencyObject); // the window hosting the menu

            var aboutUs = new AboutUsWindow();
            aboutUs.Owner = parentWindow;

            // Handler for mouse clicks outside the About window
            parentWindow.PreviewMouseDown += BlockBackgroundClick;
            // About is shown modelessly with Show, so the parent would otherwise stay clickable;
            // unhooking on Closed restores normal clicks.
            aboutUs.Closed += (s, args) =>
            {
                // Remove handler when About is closed
                parentWindow.PreviewMouseDown -= BlockBackgroundClick;
            };

            aboutUs.Show();
        }
        /// <summary>
        /// Two overloads let the same purchase action be wired to both a mouse-button event and a
        /// routed click event.
        /// </summary>
        private void BuyNow_Click(object sender, MouseButtonEventArgs e)
        {
            OpenBuyNowLink();
        }
        private void BuyNow_Click(object sender, RoutedEventArgs e)
        {
            OpenBuyNowLink();
        }
        private void OpenBuyNowLink()
        {
            try
            {
                // UseShellExecute lets the operating system open the link with its default
                // handler; any failure to launch is swallowed.
                Process.Start(new ProcessStartInfo
                {
                    FileName = ApplicationConfig.GetObject.GetToolObject().GetBuyLink(),
                    UseShellExecute = true
                });
            }
            catch
            {
                // Silently ignore if it doesn't open
            }
        }
        private void ContactUs_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                Process.Start(new ProcessStartInfo
                {
                    FileName = ApplicationConfig.GetObject.GetToolObject().GetContactLinks(),
                    UseShellExecute = true
                });
            }
            catch
            {
                // Silently ignore if it doesn't open
            }
        }
        /// <summary>
        /// Builds a one-entry request for the first module and has the license API write it to a
        /// file. Then shows the saved path and asks the user to email the file to support.
        /// </summary>
        private void GenrateLicence_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var m_subModuleRequest = new List<LicenseApi.SubscriptionRequestModel>();
                var objItemV = new LicenseApi.SubscriptionRequestModel();

                objItemV.ModuleIndex = ApplicationConfig.GetObject.GetToolObject().GetModuleList()[0].ModuleId;
                objItemV.ModelName = ApplicationConfig.GetObject.GetToolObject().GetToolName();
                m_subModuleRequest.Add(objItemV);

                // A local controller named after the first module's name, separate from the field
                // created with the tool name.
                LicenseApi.LicenseController m_licenseController = new LicenseApi.LicenseController(ApplicationConfig.GetObject.GetToolObject().GetToolIndex(), ApplicationConfig.GetObject.GetToolObject().GetModuleList()[0].ModuleName);
                string m_filePath = m_licenseController.GenerateCustomLicenceRequest(m_subModuleRequest);


                MessageBox.Show("Your file has been saved successfully.\n" + "Saved to:" + m_filePath + "\nPlease email this file to support@toolvendor.example to receive your license file", ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch
            {
                // Silently ignore errors
            }
        }
        /// <summary>
        /// Opens the licence window modally, centred over the application's main window; any
        /// exception is shown in a message box.
        /// </summary>
        private void Activate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                License lincense = new License();
                // Set the owner to the main window before showing
                lincense.Owner = Application.Current.MainWindow;
                lincense.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                lincense.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
