/*
 * Progress dialog for a long operation that writes into an output folder. A caller reads
 * CancellationToken and passes it to the work; the Cancel button signals that token once. When the
 * caller calls ShowOutputFolder, the spinner panel is replaced by the output panel, and the folder
 * can then be opened in the shell. The token source is disposed when the window closes. Nearly
 * every handler swallows its exceptions, so UI errors here never reach the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Document_Viewer.Views
{
    public partial class ProgressWindow : Window
    {
        /// <summary>
        /// One source per window; it is created in the constructor and disposed in OnClosed.
        /// </summary>
        private readonly CancellationTokenSource _cts;
        private readonly string _outputFolder;

        /// <summary>
        /// Read this before the window closes, because the source is disposed in OnClosed.
        /// </summary>
        public CancellationToken CancellationToken => _cts.Token;

        public ProgressWindow(string outputFolder)
        {
            try
            {
                InitializeComponent();
                _cts = new CancellationTokenSource();
                _outputFolder = outputFolder;
                OutputPathText.Text = outputFolder;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                ShowInTaskbar = false;
            }
            catch
            {
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the first click signals cancellation; the button is then disabled and the
                // text switches to a cancelling message until the work stops.
                if (!_cts.IsCancellationRequested)
                {
                    _cts.Cancel();
                    ((Button)sender).IsEnabled = false;
                    if (ProcessingText != null)
                    {
                        ProcessingText.Text = "Cancelling...";
                    }
                }
            }
            catch
            {
            }
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // Lets the user drag the window from its title bar while the left button is
                    // held.
                    DragMove();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens whatever folder text is currently displayed, trimmed; blank text does nothing, and
        /// a path that is not an existing folder gives a warning.
        /// </summary>
        private void OutputPathText_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string folder = OutputPathText.Text?.Trim() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(folder)) return;
            try
            {
                if (Directory.Exists(folder))
                {
                    // UseShellExecute is needed to open a folder path with the shell's default
                    // handler instead of trying to run it as a program.
                    Process.Start(new ProcessStartInfo { FileName = folder, UseShellExecute = true });
                    e.Handled = true;
                }
                else
                {
                    MessageBox.Show("The output folder does not exist.", "Folder Not Found", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to open the output folder.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OpenOutputFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the folder passed to the constructor rather than the displayed text.
                if (!string.IsNullOrWhiteSpace(_outputFolder) && Directory.Exists(_outputFolder))
                {
                    Process.Start(new ProcessStartInfo { FileName = _outputFolder, UseShellExecute = true });
                }
                else
                {
                    MessageBox.Show("Output folder does not exist.", "Output Folder", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch
            {
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Re-enables and activates the owner before closing, so the owner gets input back
                // if it was disabled while this window was open.
                if (Owner != null)
                {
                    Owner.IsEnabled = true;
                    Owner.Activate();
                }
                Close();
            }
            catch
            {
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            try
            {
                base.OnContentRendered(e);
                // Once the content has rendered, brings the window to the front and gives it
                // keyboard focus.
                Activate();
                Focus();
            }
            catch
            {
            }
        }

        public void ShowOutputFolder()
        {
            try
            {
                // Swaps the spinner for the output panel; this is the only switch between the two.
                LoaderPanel.Visibility = Visibility.Collapsed;
                OutputPanel.Visibility = Visibility.Visible;
            }
            catch
            {
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            try
            {
                // Disposes the token source before the base close logic runs.
                _cts.Dispose();
                base.OnClosed(e);
            }
            catch
            {
            }
        }
    }
}
