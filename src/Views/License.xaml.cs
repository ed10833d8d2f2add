/*
 * Lets the user activate a license in one of two ways: online, by typing a key, or offline, by
 * picking a license file. The two radio buttons decide which input can be edited. To activate, the
 * window builds a LicenseApi.LicenseController from the tool index and name held in
 * ApplicationConfig, calls the key method or the file method, and shows the message string that
 * the controller fills by ref. On success it calls LicenseStateNotifier.NotifyLicenseChanged, sets
 * DialogResult to true and closes, so a caller using ShowDialog gets true only after activation
 * succeeds. Exceptions in the handlers are shown in message boxes, except in the online toggle,
 * where they are ignored.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using Document_Viewer.Services;

namespace Document_Viewer.Views
{
    public partial class License : Window
    {
        public License()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes without setting DialogResult, so a ShowDialog call returns false to the caller.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BrowseLicenseFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog
                {
                    Filter = "License Files (*.lic)|*.lic|All Files (*.*)|*.*",
                    Title = "Select License File"
                };
                // A null dialog result, meaning the dialog was dismissed, counts as false, so the
                // path box changes only when the user confirms a file.
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    LicenseFilePathTextBox.Text = dialog.FileName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Something Wrong " + ex);
            }
        }

        private void BtnActivate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null IsChecked is treated as unchecked, so anything other than a checked
                // online button goes to the file branch.
                if (radiobuttonOnline.IsChecked.GetValueOrDefault())
                {
                    string licenseKey = tbLicenseKey.Text.Trim();
                    // The key is trimmed first, so a key made only of spaces is rejected here.
                    if (string.IsNullOrEmpty(licenseKey))
                    {
                        MessageBox.Show("Please enter valid license key.", ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    LicenseApi.LicenseController controller = new LicenseApi.LicenseController(ApplicationConfig.GetObject.GetToolObject().GetToolIndex(), ApplicationConfig.GetObject.GetToolObject().GetToolName());
                    string message = "";
                    // Takes the ModuleId of the first module in the tool's list; an empty list
                    // throws, and the outer catch shows that exception.
                    int moduleId = ApplicationConfig.GetObject.GetToolObject().GetModuleList()[0].ModuleId;
                    bool activated = controller.ActivateLicenseByKey(licenseKey, moduleId, ref message);
                    if (!activated)
                    {
                        // A blank or whitespace message from the controller is replaced with a
                        // generic failure text.
                        MessageBox.Show(string.IsNullOrWhiteSpace(message) ? "License activation failed." : message, ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        MessageBox.Show("License activated successfully.", ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Information);
                        LicenseStateNotifier.NotifyLicenseChanged();
                        DialogResult = true;
                        Close();
                    }
                }
                else
                {
                    string licenseFilePath = LicenseFilePathTextBox.Text.Trim();
                    // Requires the file to exist, not just non-empty text; the path box is
                    // read-only, so the path normally comes from Browse.
                    if (string.IsNullOrEmpty(licenseFilePath) || !File.Exists(licenseFilePath))
                    {
                        MessageBox.Show("Please select the valid file path", ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    LicenseApi.LicenseController controller = new LicenseApi.LicenseController(ApplicationConfig.GetObject.GetToolObject().GetToolIndex(), ApplicationConfig.GetObject.GetToolObject().GetToolName());
                    string message = "";
                    bool activated = controller.ActivateLicense(licenseFilePath, ref message);
                    if (!activated)
                    {
                        MessageBox.Show(message, ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    MessageBox.Show("License activated successfully.", ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Information);
                    LicenseStateNotifier.NotifyLicenseChanged();
                    DialogResult = true;
                    Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void radiobuttonOffline_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (radiobuttonOffline.IsChecked.GetValueOrDefault())
                {
                    // In offline mode the key is cleared and locked, and the path box takes
                    // neither typing nor focus, which leaves Browse as the only way to set the
                    // path.
                    tbLicenseKey.IsReadOnly = true;
                    tbLicenseKey.Clear();
                    LicenseFilePathTextBox.IsReadOnly = true;
                    LicenseFilePathTextBox.Focusable = false;
                    btnBrowseLicenseFile.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void radiobuttonOnline_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (radiobuttonOnline.IsChecked.GetValueOrDefault())
                {
                    // Each control is null-checked, so the handler does not throw if it runs
                    // before these fields are assigned; any other exception is swallowed.
                    if (tbLicenseKey != null)
                    {
                        tbLicenseKey.IsReadOnly = false;
                    }
                    if (LicenseFilePathTextBox != null)
                    {
                        LicenseFilePathTextBox.IsReadOnly = true;
                    }
                    if (btnBrowseLicenseFile != null)
                    {
                        btnBrowseLicenseFile.IsEnabled = false;
                    }
                }
            }
            catch
            {
            }
        }
    }
}
