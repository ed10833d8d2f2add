/*
 * Runs the watermark page of a WPF PDF tool. The generate command checks the licence and inputs,
 * opens a progress window and runs the batch for the first selected mode (text, image or
 * date-time) on a worker thread. For each existing input, the worker opens the PDF with Aspose.Pdf
 * and adds demo stamps unless the licence is Professional. It then builds a stamp from the
 * settings, adds it to the chosen pages and saves under an unused name. m_ToolVersion is written
 * on the UI thread and read by the worker for each file. The progress window's token cancels the
 * batch, while other per-file errors are logged and the batch goes on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using DocumentOprations.Models;
using LicenseApi;
using Document_Viewer.Commands;
using Document_Viewer.Models;
using Document_Viewer.Services;
using Document_Viewer.Views;
using Aspose.Pdf;
using Aspose.Pdf.Text;

namespace Document_Viewer.ViewModels
{
    public class WaterMarkEditorViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Licence level compared with Professional by Genrate, for the notice, and by each worker,
        /// for the demo stamps. It is written on the UI thread and read on the worker thread for
        /// every file, so a licence change during a batch affects only files opened after it.
        /// </summary>
        private ToolVersion m_ToolVersion;
        /// <summary>
        /// A null argument is replaced by an empty collection, so Genrate can filter it without a
        /// null check; filtering and de-duplication happen only when generating.
        /// </summary>
        private readonly ObservableCollection<FileItem> _selectedFiles;
        /// <summary>
        /// Destination for every output file, created on demand in Genrate; a null or invalid value
        /// makes that creation throw, which the general catch in Genrate logs before any progress
        /// window appears.
        /// </summary>
        private readonly string _outputFolder;
        readonly LogGenerator logger;
        LicenseController? m_licenseController = null;
        private bool IsDemoVersion = false;

        /// <summary>
        /// The three mode flags are independent, and no setter clears the others. Genrate tests
        /// them in the order text, image, date-time, so if more than one is true the earlier one
        /// wins, and text is the default.
        /// </summary>
        private bool _isTextWatermarkSelected = true;
        private bool _isDateTimeWatermarkSelected = false;
        private bool _isImageWatermarkSelected = false;
        #region WINDOW
        /// <summary>
        /// Win32 system command IDs for the window menu entries that DisableWindowButtons and
        /// EnableWindowButtons gray and restore.
        /// </summary>
        const uint SC_MINIMIZE = 0xF020;
        const uint SC_MAXIMIZE = 0xF030;
        const uint SC_CLOSE = 0xF060;
        /// <summary>
        /// MF_BYCOMMAND and MF_ENABLED are both zero, so passing MF_GRAYED alone grays an item
        /// chosen by command ID, and passing MF_ENABLED alone re-enables it the same way.
        /// </summary>
        const uint MF_BYCOMMAND = 0x00000000;
        const uint MF_GRAYED = 0x00000002;
        const uint MF_ENABLED = 0x00000000;

        /// <summary>
        /// With bRevert false, GetSystemMenu returns the window's own copy of the system menu, so
        /// the graying affects only that window.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
        #endregion

        public ICommand HomeCommand { get; }
        public ICommand GenrateCommand { get; }
        /// <summary>
        /// These three child view models and both commands are assigned only inside the
        /// constructor's try block.
        /// </summary>
        public TextWatermarkViewModel TextWatermarkViewModel { get; }

        public DateTimeWatermarkViewModel DateTimeWatermarkViewModel { get; }
        /// <summary>
        /// Unlike the other two, this property has a setter; Genrate reads it at generate time, so
        /// a replacement takes effect on the next run.
        /// </summary>
        public ImageWaterMarkViewModel ImageWaterMarkViewModel { get; set; }

        public bool IsTextWatermarkSelected
        {
            get => _isTextWatermarkSelected;
            set
            {
                // Returning on an unchanged value means bindings are notified only on real
                // changes; the other two mode flags follow the same rule.
                if (_isTextWatermarkSelected == value)
                    return;

                _isTextWatermarkSelected = value;
                OnPropertyChanged(nameof(IsTextWatermarkSelected));
            }
        }

        public bool IsDateTimeWatermarkSelected
        {
            get => _isDateTimeWatermarkSelected;
            set
            {
                if (_isDateTimeWatermarkSelected == value)
                    return;

                _isDateTimeWatermarkSelected = value;
                OnPropertyChanged(nameof(IsDateTimeWatermarkSelected));
            }
        }

        public bool IsImageWatermarkSelected
        {
            get => _isImageWatermarkSelected;
            set
            {
                if (_isImageWatermarkSelected == value)
                    return;

                _isImageWatermarkSelected = value;
                OnPropertyChanged(nameof(IsImageWatermarkSelected));
            }
        }


        private string _toolversion;
        /// <summary>
        /// Bound version text, set by RefreshLicenseStatus; unlike the mode flags, its setter
        /// notifies even when the value is unchanged.
        /// </summary>
        public string toolversion
        {
            get => _toolversion;
            set
            {
                _toolversion = value;
                OnPropertyChanged(nameof(toolversion));
            }
        }
        /// <summary>
        /// Creates the licence controller, subscribes to licence changes, reads the first licence
        /// level, stores the inputs and builds the child view models and commands, in that order.
        /// An exception at any step skips every later one, so the file list and output folder can
        /// also stay unassigned; the exception is only logged.
        /// </summary>
        public WaterMarkEditorViewModel(ObservableCollection<FileItem> selectedFiles, string outputFolder)
        {
            // The logger comes first, so the catch below can log a failing licence lookup.
            logger = new LogGenerator("WaterMarkEditor");
            try
            {
                m_licenseController = new LicenseController(ApplicationConfig.GetObject.GetToolObject().GetToolIndex(), ApplicationConfig.GetObject.GetToolObject().GetToolName());
                // RefreshLicenseStatus moves its work onto the UI dispatcher, so this event may be
                // raised from another thread. Subscribing to a static event keeps this instance
                // reachable for as long as the subscription lasts.
                LicenseStateNotifier.LicenseChanged += RefreshLicenseStatus;

                // First licence level; RefreshLicenseStatus passes the same argument when the
                // licence changes.
                m_ToolVersion = m_licenseController.GetLicenceStatus(15);

                _selectedFiles = selectedFiles ?? new ObservableCollection<FileItem>();
                _outputFolder = outputFolder;

                // Initialize watermark view models
                TextWatermarkViewModel = new TextWatermarkViewModel();
                ImageWaterMarkViewModel = new ImageWaterMarkViewModel();
                DateTimeWatermarkViewModel = new DateTimeWatermarkViewModel();

                // Both commands ignore their parameter and have no can-execute condition of their
                // own.
                HomeCommand = new RelayCommand(o => BackToHome());
                GenrateCommand = new RelayCommand(o => Genrate());
            }
            catch (Exception ex)
            {
                // If anything above throws, commands and child view models may stay null.
                logger.WriteLog(ex.ToString());
            }

        }
        /// <summary>
        /// Handler for LicenseChanged. Dispatcher.Invoke runs the body on the UI thread and blocks
        /// the raising thread until it ends, so m_ToolVersion and the bound version text are both
        /// updated before the event returns. Errors are logged by message only.
        /// </summary>
        public void RefreshLicenseStatus()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    m_ToolVersion = m_licenseController.GetLicenceStatus(15);
                    // The version text comes from the application config, not from the licence
                    // controller.
                    toolversion = ApplicationConfig.GetObject.GetToolObject().GetToolVersion().ToString();
                    OnPropertyChanged(nameof(toolversion));
                });
            }
            catch (Exception ex)
            {
                logger.WriteLog("Error in RefreshLicenseStatus: " + ex.Message);
            }
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raised on the calling thread; RefreshLicenseStatus goes through the dispatcher so bound
        /// views are notified on the UI thread.
        /// </summary>
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Asks for confirmation, then shows the home page in the main program window, creating
        /// that window only when none is open. Failures are logged by message only.
        /// </summary>
        private void BackToHome()
        {
            try
            {
                MessageBoxResult res = MessageBox.Show(
            "Are you sure you want to go back to the Home page?",
            ApplicationConfig.GetObject.GetToolObject().GetToolName(),
            MessageBoxButton.YesNo,
            MessageBoxImage.Question
            );

                // Declining leaves every window as it is.
                if (res != MessageBoxResult.Yes)
                    return;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Only the first open ProgramMainWindow is reused, so going home does not
                    // create a second one while one exists.
                    var existing = Application.Current.Windows
                                        .OfType<ProgramMainWindow>()
                                        .FirstOrDefault();

                    if (existing == null)
                    {
                        existing = new ProgramMainWindow();
                        existing.Closing += WindowCloseHelper.Window_Closing;
                        existing.Show();
                    }
                    else
                    {
                        // A minimized or hidden window is restored first, so the home page opens
                        // in a window the user can see.
                        if (existing.WindowState == WindowState.Minimized)
                        {
                            existing.WindowState = WindowState.Normal;
                        }
                        if (!existing.IsVisible)
                        {
                            existing.Show();
                        }
                    }

                    existing.OpenPage(GetHomeObject.HomeViewObject);
                    existing.Activate();
                    // Setting Topmost on and then off raises the window above others without
                    // leaving it pinned on top.
                    existing.Topmost = true;
                    existing.Topmost = false;
                    existing.Focus();
                });
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.Message);
            }
        }

        /// <summary>
        /// Handler of GenrateCommand, declared async void so the command can call it. Every
        /// exception is caught here, because one escaping an async void method cannot be observed
        /// by the command. The steps run in order: licence notice, input filtering, mode checks,
        /// folder creation, progress window and owner lock, then the batch on a worker thread. On
        /// success the progress window stays open and shows the output folder; on cancellation or
        /// error it is closed.
        /// </summary>
        private async void Genrate()
        {
            ProgressWindow? progressWindow = null;
            // The owner is the first ProgramMainWindow, else the application's main window; it can
            // still be null, and each use below checks for that.
            var parentWindow = Application.Current.Windows
                 .OfType<ProgramMainWindow>()
                 .FirstOrDefault()
                 ?? Application.Current.MainWindow;
            try
            {

                // Any level other than Professional counts as demo: the notice appears on every
                // generate, and the workers add demo stamps to each file.
                if (m_ToolVersion != ToolVersion.Professional)
                {
                    IsDemoVersion = true;
                    MessageBoxResult rs = MessageBox.Show(
                    "Demo version: Up to 20 files per bulk conversion with a watermark. Upgrade to Professional for more features.",
                    ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                    if (rs != MessageBoxResult.OK) return;
                }

                // Copied into a local so the worker lambdas capture this value.
                var outputFolder = _outputFolder;
                // Keep existing files, without duplicates
                var filesToProcess = _selectedFiles
                                    .Where(x =>
                                        x != null &&
                                        !string.IsNullOrWhiteSpace(x.FilePath) &&
                                        File.Exists(x.FilePath))
                                    .GroupBy(x => x.FilePath, StringComparer.OrdinalIgnoreCase)
                                    .Select(g => g.First())
                                    .ToList();

                // Duplicate paths are matched ignoring case, and the first entry of each group is
                // kept with its password; for example C:\Docs\a.pdf and c:\docs\A.PDF become one
                // entry. Only existence is checked, not the file type, so this warning appears
                // only when no listed path exists.
                if (filesToProcess.Count == 0)
                {
                    MessageBox.Show(
                        "No valid PDF files were found.",
                         ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning
                    );
                    return;
                }

                // Only the text and image modes are checked here; the date-time mode goes straight
                // to processing. The text settings are fetched here for the check and fetched
                // again before the run.
                if (IsTextWatermarkSelected)
                {
                    var settings = TextWatermarkViewModel.GetSettings();
                    if (string.IsNullOrWhiteSpace(settings.WatermarkText))
                    {
                        MessageBox.Show(
                            "Please enter watermark text.",
                             ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning
                        );
                        return;
                    }
                }
                else if (IsImageWatermarkSelected)
                {
                    // The image must exist now. The stamp is built from this path again for each
                    // file, so if the image goes missing later, stamp creation fails and those
                    // files are skipped.
                    if (string.IsNullOrWhiteSpace(ImageWaterMarkViewModel.ImagePath) || !File.Exists(ImageWaterMarkViewModel.ImagePath))
                    {
                        MessageBox.Show(
                           "Please select a valid watermark image path.",
                            ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                           MessageBoxButton.OK,
                           MessageBoxImage.Warning
                        );
                        return;
                    }
                }

                // No-op if the folder already exists, as on the home page and the remover page.
                Directory.CreateDirectory(outputFolder);

                // Create and show progress window
                 progressWindow = new ProgressWindow(outputFolder)
                {
                    Owner = parentWindow,
                    ShowInTaskbar = false,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                // While disabled, the owner takes no input and its system menu entries are grayed;
                // only the progress window's Closed handler undoes both.
                if (parentWindow != null)
                {
                    parentWindow.IsEnabled = false;
                    DisableWindowButtons(parentWindow);
                }

                // This handler is the only place that restores the owner. The catch blocks below
                // close the progress window, while on success it stays open until it is closed
                // elsewhere.
                progressWindow.Closed += (s, e) =>
                {
                    if (parentWindow != null)
                    {
                        EnableWindowButtons(parentWindow);
                        parentWindow.IsEnabled = true;
                        parentWindow.Activate();

                    }
                };
                // Show, rather than ShowDialog, keeps this method running, so the batch starts
                // while the progress window is displayed.
                progressWindow.Show();
                progressWindow.Activate();

                // The token goes both to Task.Run and to the worker. If cancellation comes before
                // the task starts, the task never runs and the await throws
                // OperationCanceledException; once it is running, the worker's own checks throw
                // it.
                if (IsTextWatermarkSelected)
                {
                    // Text settings are fetched on the UI thread through GetSettings. The image
                    // and date-time branches pass the view models themselves, which the worker
                    // then reads from its own thread.
                    var settings = TextWatermarkViewModel.GetSettings();
                    await Task.Run(() => GenerateWatermarkFiles(filesToProcess, settings, outputFolder, progressWindow.CancellationToken), progressWindow.CancellationToken);
                }
                else if (IsImageWatermarkSelected)
                {
                    await Task.Run(() => GenerateImageWatermarkFiles(filesToProcess, ImageWaterMarkViewModel, outputFolder, progressWindow.CancellationToken), progressWindow.CancellationToken);
                }
                else if (IsDateTimeWatermarkSelected)
                {
                    await Task.Run(() => GenerateDateTimeWatermarkFiles(filesToProcess, DateTimeWatermarkViewModel, outputFolder, progressWindow.CancellationToken), progressWindow.CancellationToken);
                }

                // Reached whenever the batch returns normally, even when some files failed,
                // because the workers log per-file errors and move on.
                progressWindow.ShowOutputFolder();


                MessageBox.Show(
                    "Watermark added successfully.",
                     ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );
            }
            catch (OperationCanceledException ocex)
            {
                // Cancellation lands here, whether Task.Run threw it before starting or a worker
                // check threw it. Closing the progress window fires its Closed handler, which
                // re-enables the owner; files already saved stay in the output folder.
                progressWindow?.Close();
                logger.WriteLog(ocex.ToString());
            }
            catch (Exception ex)
            {
                // Exceptions reaching here come from the UI-side steps, such as creating the
                // output folder or the progress window, because the workers rethrow only
                // cancellation.
                progressWindow?.Close();
                logger.WriteLog(ex.ToString());

            }
        }

        /// <summary>
        /// Image-mode worker. It takes the files in order and, for each, opens it, adds demo stamps
        /// when not Professional, builds a stamp, places it on the selected pages and saves a new
        /// PDF. Cancellation is rethrown and ends the batch; any other exception is logged, and the
        /// loop moves to the next file without saving this one.
        /// </summary>
        private void GenerateImageWatermarkFiles(IEnumerable<DocumentOprations.Models.FileItem> files, ImageWaterMarkViewModel settings, string outputPath, CancellationToken cancellationToken)
        {
            foreach (var item in files)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Checked again because a file can vanish between the filtering in Genrate and its
                // turn here; a missing file is skipped without a log entry.
                if (item == null || string.IsNullOrWhiteSpace(item.FilePath) || !File.Exists(item.FilePath))
                    continue;

                string filePath = item.FilePath;
                string? password = item.Password;

                try
                {
                    Aspose.Pdf.Document document;

                    // Any non-empty password is passed on, even one made only of spaces.
                    if (!string.IsNullOrEmpty(password))
                    {
                        document = new Aspose.Pdf.Document(filePath, password);
                    }
                    else
                    {
                        document = new Aspose.Pdf.Document(filePath);
                    }

                    // The document is disposed whether saving succeeds or an earlier step throws.
                    using (document)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // The licence level is read again for every file, and the demo stamps go
                        // on before the chosen watermark.
                        if (m_ToolVersion != ToolVersion.Professional)
                        {
                            ApplyDemoWatermark(document, cancellationToken);
                        }
                        // A new stamp is built for every document from the view model's current
                        // values.
                        var imageStamp = CreateImageWatermark(settings);
                        cancellationToken.ThrowIfCancellationRequested();

                        ApplyImageWatermark(document, imageStamp, settings, cancellationToken);
                        cancellationToken.ThrowIfCancellationRequested();

                        string fileName = Path.GetFileNameWithoutExtension(filePath);
                        // Because the input file exists, GetUniqueOutputPath never returns its
                        // path, even when the output folder is the input's own folder, so the
                        // input is not overwritten.
                        string outputFile = GetUniqueOutputPath(outputPath, fileName, "pdf");

                        document.Save(outputFile);
                    }

                    cancellationToken.ThrowIfCancellationRequested();

                }
                catch (OperationCanceledException oce)
                {
                    logger.WriteLog("Operation cancelled: " + oce.Message);
                    throw;
                }
                catch (Exception ex)
                {
                    logger.WriteLog(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Builds one ImageStamp from the image file and sets its opacity, signed rotation and
        /// layer. Failures are logged and rethrown, wrapped with the image path, so the worker
        /// skips the file and its log shows which image failed.
        /// </summary>
        private Aspose.Pdf.ImageStamp CreateImageWatermark(ImageWaterMarkViewModel settings)
        {
            try
            {
                // Create image stamp
                string selectedImagePath = settings.ImagePath;

                var imageStamp = new Aspose.Pdf.ImageStamp(selectedImagePath);

                // Apply settings
                imageStamp.Opacity = Math.Clamp(settings.Opacity, 0.0, 1.0);

                // Rotation
                double rotation = Math.Abs(settings.RotationValue);
                // The sign comes only from RotationSign, because the value's own sign is dropped
                // first: RotationValue -30 with sign "+" gives 30, and 30 with "-" gives -30.
                if (settings.RotationSign == "-")
                {
                    rotation = -rotation;
                }
                imageStamp.RotateAngle = rotation;

                // Layer
                imageStamp.Background = (settings.Layer == "Under The PDF Text");


                // Background is true only for the exact text "Under The PDF Text"; any other layer
                // value draws the stamp over the page content.
                return imageStamp;
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.ToString());
                throw new Exception($"Error creating image watermark from '{settings?.ImagePath}'.", ex);
            }
        }

        /// <summary>
        /// Sizes and positions one stamp, then adds that same stamp object to each selected page,
        /// using Aspose's page numbers, which start at 1.
        /// </summary>
        private void ApplyImageWatermark(Aspose.Pdf.Document document, Aspose.Pdf.ImageStamp stamp, ImageWaterMarkViewModel settings, CancellationToken cancellationToken)
        {
            try
            {
                int pageCount = document.Pages.Count;
                // Returning on zero pages avoids reading page 1 below. Page 1's size alone sets
                // the stamp size for every page, so pages of other sizes get a stamp scaled for
                // page 1.
                if (pageCount == 0) return;

                // Configure stamp size based on page dimensions
                ConfigureImageSize(stamp, document.Pages[1]);

                // Configure position
                ConfigureImagePosition(stamp, settings);

                // Apply to selected pages
                switch (settings.AddWatermarkOn)
                {
                    // For a 5-page file, First Page stamps page 1, Last Page page 5, Odd Pages 1,
                    // 3 and 5, and Even Pages 2 and 4. A 1-page file gets nothing under Even
                    // Pages, and any unlisted value stamps all pages.
                    case "First Page":
                        cancellationToken.ThrowIfCancellationRequested();
                        document.Pages[1].AddStamp(stamp);
                        break;

                    case "Last Page":
                        cancellationToken.ThrowIfCancellationRequested();
                        document.Pages[pageCount].AddStamp(stamp);
                        break;

                    case "Odd Pages":
                        for (int i = 1; i <= pageCount; i += 2)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            document.Pages[i].AddStamp(stamp);
                        }
                        break;

                    case "Even Pages":
                        for (int i = 2; i <= pageCount; i += 2)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            document.Pages[i].AddStamp(stamp);
                        }
                        break;

                    case "All Pages":
                    default:
                        for (int i = 1; i <= pageCount; i++)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            document.Pages[i].AddStamp(stamp);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown, as on the text path: the caller skips saving this file.
                logger.WriteLog(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Fits the stamp within 30% of the page's width and height, keeping the image's aspect
        /// ratio and never enlarging it. Errors are only logged, so the stamp keeps the size it
        /// had.
        /// </summary>
        private void ConfigureImageSize(Aspose.Pdf.ImageStamp stamp, Aspose.Pdf.Page page)
        {
            try
            {
                // Set max size to 30% of page dimensions
                double maxWidth = page.Rect.Width * 0.3;
                double maxHeight = page.Rect.Height * 0.3;

                // Get original image dimensions
                double imageWidth = stamp.Width;
                double imageHeight = stamp.Height;

                if (imageWidth <= 0 || imageHeight <= 0)
                    return; // Can't determine size, use original

                // Calculate scale factor to fit within max size while preserving aspect ratio
                double scaleWidth = maxWidth / imageWidth;
                double scaleHeight = maxHeight / imageHeight;
                // On a 612 by 792 page the limits are 183.6 by 237.6. A 1000 by 500 image gives
                // scales of 0.1836 and 0.4752; the smaller wins, so the stamp becomes 183.6 by
                // 91.8 and fits both limits.
                double scaleFactor = Math.Min(scaleWidth, scaleHeight);

                // Don't upscale small images (keep original size if it's smaller)
                scaleFactor = Math.Min(scaleFactor, 1.0);

                // Apply scaled dimensions
                stamp.Width = imageWidth * scaleFactor;
                stamp.Height = imageHeight * scaleFactor;
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Maps the horizontal and vertical anchor names to alignments, with a margin from the
        /// chosen edge. Negative distances become zero, Center ignores the distance, and unknown
        /// names fall back to Center. Exceptions are logged and not rethrown, so the stamp keeps
        /// whatever alignment it already had.
        /// </summary>
        private void ConfigureImagePosition(Aspose.Pdf.ImageStamp stamp, ImageWaterMarkViewModel settings)
        {
            try
            {
                // Horizontal position
                switch (settings.HorizontalFrom)
                {
                    case "Left":
                        stamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Left;
                        // For example, a HorizontalDistance of -10 gives a left margin of 0, and
                        // 25 gives 25.
                        stamp.LeftMargin = Math.Max(0, settings.HorizontalDistance);
                        break;

                    case "Right":
                        stamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Right;
                        stamp.RightMargin = Math.Max(0, settings.HorizontalDistance);
                        break;

                    case "Center":
                    default:
                        stamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Center;
                        break;
                }

                // Vertical position
                switch (settings.VerticalFrom)
                {
                    case "Top":
                        stamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Top;
                        stamp.TopMargin = Math.Max(0, settings.VerticalDistance);
                        break;

                    case "Bottom":
                        stamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Bottom;
                        stamp.BottomMargin = Math.Max(0, settings.VerticalDistance);
                        break;

                    case "Center":
                    default:
                        stamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Center;
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Grays the minimize, maximize and close entries of the window's system menu through
        /// Win32; graying the close entry also disables the title-bar close button. Errors are only
        /// logged.
        /// </summary>
        private void DisableWindowButtons(Window window)
        {
            try
            {
                // WindowInteropHelper.Handle is zero until the window's native window exists.
                var hwnd = new WindowInteropHelper(window).Handle;
                var hMenu = GetSystemMenu(hwnd, false);
                EnableMenuItem(hMenu, SC_MINIMIZE, MF_GRAYED);
                EnableMenuItem(hMenu, SC_MAXIMIZE, MF_GRAYED);
                EnableMenuItem(hMenu, SC_CLOSE, MF_GRAYED);
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Reverses DisableWindowButtons for the same three entries. It runs from the progress
        /// window's Closed handler, so the entries stay gray until the progress window closes.
        /// </summary>
        private void EnableWindowButtons(Window window)
        {
            try
            {
                var hwnd = new WindowInteropHelper(window).Handle;
                var hMenu = GetSystemMenu(hwnd, false);
                EnableMenuItem(hMenu, SC_MINIMIZE, MF_ENABLED);
                EnableMenuItem(hMenu, SC_MAXIMIZE, MF_ENABLED);
                EnableMenuItem(hMenu, SC_CLOSE, MF_ENABLED);
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Text-mode worker with the same per-file flow, cancellation rule and error handling as
        /// the image worker; the settings arrive as the WatermarkSettings fetched on the UI thread.
        /// </summary>
        private void GenerateWatermarkFiles(IEnumerable<FileItem> files, WatermarkSettings settings, string outputPath, CancellationToken cancellationToken)
        {
            foreach (var item in files)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (item == null || string.IsNullOrWhiteSpace(item.FilePath) || !File.Exists(item.FilePath))
                    continue;

                string filePath = item.FilePath;
                string? password = item.Password;

                try
                {
                    Aspose.Pdf.Document document;

                    // Open PDF with or without password
                    if (!string.IsNullOrWhiteSpace(password))
                    {
                        document = new Aspose.Pdf.Document(filePath, password);
                    }
                    else
                    {
                        // Also reached when the password is null, empty or only whitespace, so
                        // such a file is opened without one.
                        document = new Aspose.Pdf.Document(filePath);
                    }

                    using (document)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        if (m_ToolVersion != ToolVersion.Professional)
                        {
                            ApplyDemoWatermark(document, cancellationToken);
                        }
                        // Create text stamp based on settings
                        var stamp = CreateTextWatermark(settings);
                        cancellationToken.ThrowIfCancellationRequested();

                        // Apply watermark based on page selection
                        ApplyWatermark(document, stamp, settings, cancellationToken);
                        cancellationToken.ThrowIfCancellationRequested();

                        string fileName = Path.GetFileNameWithoutExtension(filePath);
                        // If report.pdf already exists in the output folder, this gives report
                        // (1).pdf, and report (2).pdf at the next clash.
                        string outputFile = GetUniqueOutputPath(outputPath, fileName, "pdf");

                        // Save the file
                        document.Save(outputFile);
                    }

                    cancellationToken.ThrowIfCancellationRequested();

                }
                catch (OperationCanceledException oce)
                {
                    logger.WriteLog("Operation cancelled: " + oce.Message);
                    throw; 
                }
                catch (Exception ex)
                {
                    logger.WriteLog(ex.ToString());
                }
            }

        }

        /// <summary>
        /// Builds a TextStamp from the settings: the font is found by name, the size is at least 1,
        /// the style comes from its name and the colour from a colour name. Opacity, signed
        /// rotation and layer follow the image stamp's rules. Failures are logged and rethrown as
        /// they are, so the worker skips the file.
        /// </summary>
        private TextStamp CreateTextWatermark(WatermarkSettings settings)
        {
            try
            {
                // Create font
                Aspose.Pdf.Text.Font font;
                // If finding the named font throws, Helvetica is used; if that lookup throws as
                // well, the outer catch logs and rethrows.
                try
                {
                    font = FontRepository.FindFont(settings.FontFamily);
                }
                catch
                {
                    // Fallback to default font
                    font = FontRepository.FindFont("Helvetica");
                }

                // Create text state
                var textState = new Aspose.Pdf.Text.TextState
                {
                    Font = font,
                    FontSize = (float)Math.Max(1, settings.FontSize),
                    FontStyle = settings.FontStyle switch
                    {
                        "Bold" => Aspose.Pdf.Text.FontStyles.Bold,
                        "Italic" => Aspose.Pdf.Text.FontStyles.Italic,
                        "Bold Italic" => Aspose.Pdf.Text.FontStyles.Bold | Aspose.Pdf.Text.FontStyles.Italic,
                        _ => Aspose.Pdf.Text.FontStyles.Regular
                    },
                    ForegroundColor = ConvertToAsposeColor(settings.FontColor)
                };

                // Create text stamp
                var stamp = new TextStamp(settings.WatermarkText, textState);
                // In the text state above, a font size of 0 or below becomes 1. The style must
                // match exactly: "Bold Italic" with a space combines both, while "BoldItalic"
                // falls to Regular here, unlike on the date-time path.
                stamp.Opacity = Math.Clamp(settings.Opacity, 0.0, 1.0);

                // Rotation
                double rotation = Math.Abs(settings.RotationValue);
                // The sign comes from RotationSign alone, the same rule as for the image stamp.
                if (settings.RotationSign == "-")
                {
                    rotation = -rotation;
                }
                stamp.RotateAngle = rotation;

                // Layer
                stamp.Background = (settings.Layer == "Under The PDF Text");

                // The stamp goes under the page content only when Layer is exactly "Under The PDF
                // Text".
                return stamp;
            }
            catch (Exception ex)
            {
                logger.WriteLog($"Error creating text watermark: {ex}");
                throw;
            }
        }

        /// <summary>
        /// Positions the text stamp, then adds it to the selected pages by the same page rules as
        /// the image path. Zero pages returns early, and exceptions from positioning or stamping
        /// are logged and rethrown.
        /// </summary>
        private void ApplyWatermark(Aspose.Pdf.Document document, TextStamp stamp, WatermarkSettings settings, CancellationToken cancellationToken)
        {
            try
            {
                int pageCount = document.Pages.Count;
                if (pageCount == 0) return;

                // Configure stamp position
                ConfigurePosition(stamp, settings);

                // Apply to selected pages
                switch (settings.AddWatermarkOn)
                {
                    case "First Page":
                        cancellationToken.ThrowIfCancellationRequested();
                        document.Pages[1].AddStamp(stamp);
                        break;

                    case "Last Page":
                        cancellationToken.ThrowIfCancellationRequested();
                        document.Pages[pageCount].AddStamp(stamp);
                        break;

                    // "All Pages" and any unlisted value run the same loop over every page.
                    case "All Pages":
                        cancellationToken.ThrowIfCancellationRequested();
                        for (int i = 1; i <= pageCount; i++)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            document.Pages[i].AddStamp(stamp);
                        }
                        break;

                    case "Odd Pages":
                        cancellationToken.ThrowIfCancellationRequested();
                        for (int i = 1; i <= pageCount; i += 2)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            document.Pages[i].AddStamp(stamp);
                        }
                        break;

                    case "Even Pages":
                        cancellationToken.ThrowIfCancellationRequested();
                        for (int i = 2; i <= pageCount; i += 2)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            document.Pages[i].AddStamp(stamp);
                        }
                        break;

                    default:
                        for (int i = 1; i <= pageCount; i++)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            document.Pages[i].AddStamp(stamp);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.WriteLog($"Error creating watermark: {ex}");
                throw;
            }
        }

        /// <summary>
        /// Unlike the image and date-time versions, an unknown HorizontalFrom falls back to Left
        /// with no margin and an unknown VerticalFrom to Top. Exceptions are rethrown, not
        /// swallowed.
        /// </summary>
        private void ConfigurePosition(TextStamp stamp, WatermarkSettings settings)
        {
            try
            {
                // Horizontal position
                switch (settings.HorizontalFrom)
                {
                    case "Left":
                        stamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Left;
                        stamp.LeftMargin = Math.Max(0, settings.HorizontalDistance);
                        break;

                    case "Right":
                        stamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Right;
                        stamp.RightMargin = Math.Max(0, settings.HorizontalDistance);
                        break;

                    case "Center":
                        stamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Center;
                        break;

                    default:
                        stamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Left;
                        break;
                }

                // Vertical position
                switch (settings.VerticalFrom)
                {
                    case "Top":
                        stamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Top;
                        stamp.TopMargin = Math.Max(0, settings.VerticalDistance);
                        break;

                    case "Bottom":
                        stamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Bottom;
                        stamp.BottomMargin = Math.Max(0, settings.VerticalDistance);
                        break;

                    case "Center":
                        stamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Center;
                        break;

                    default:
                        stamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Top;
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.WriteLog($"{ex}");
                throw;
            }
        }

        /// <summary>
        /// Maps a .NET colour name to an Aspose RGB colour by scaling each 0–255 channel into 0–1.
        /// For example, "Red" has R 255, G 0 and B 0, and becomes FromRgb(1.0, 0.0, 0.0). Blank,
        /// unknown or failing names give black.
        /// </summary>
        private Aspose.Pdf.Color ConvertToAsposeColor(string colorName)
        {
            // Handle null or empty color names
            if (string.IsNullOrWhiteSpace(colorName))
            {
                return Aspose.Pdf.Color.Black;
            }

            try
            {
                // Convert .NET color to Aspose color
                var dotNetColor = System.Drawing.Color.FromName(colorName);

                // Check if the color name was valid (not just a default)
                if (dotNetColor.IsKnownColor == false)
                {
                    // Unknown color names fall back to black
                    return Aspose.Pdf.Color.Black;
                }

                // Only the red, green and blue channels are passed and alpha is dropped, so
                // Transparent, whose RGB is 255, 255, 255, becomes white.
                return Aspose.Pdf.Color.FromRgb(
                    dotNetColor.R / 255.0,
                    dotNetColor.G / 255.0,
                    dotNetColor.B / 255.0
                );
            }
            catch
            {
                // Fallback to black if color parsing fails
                return Aspose.Pdf.Color.Black;
            }
        }

        /// <summary>
        /// Date-time worker with the same flow and error handling as the other two. The stamp is
        /// built for each file, so the time text is taken as each file is processed, and files in
        /// one batch can show different times.
        /// </summary>
        private void GenerateDateTimeWatermarkFiles(IEnumerable<DocumentOprations.Models.FileItem> files, DateTimeWatermarkViewModel settings, string outputPath, CancellationToken cancellationToken)
        {
            foreach (var item in files)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (item == null || string.IsNullOrWhiteSpace(item.FilePath) || !File.Exists(item.FilePath))
                    continue;

                string filePath = item.FilePath;
                string? password = item.Password;

                try
                {
                    Aspose.Pdf.Document document;

                    if (!string.IsNullOrEmpty(password))
                    {
                        document = new Aspose.Pdf.Document(filePath, password);
                    }
                    else
                    {
                        document = new Aspose.Pdf.Document(filePath);
                    }

                    using (document)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        if (m_ToolVersion != ToolVersion.Professional)
                        {
                            ApplyDemoWatermark(document, cancellationToken);
                        }
                        // The current time is read inside this call, once for each file.
                        var stamp = CreateDateTimeWatermark(settings);

                        cancellationToken.ThrowIfCancellationRequested();

                        ApplyDateTimeWatermark(document, stamp, settings, cancellationToken);
                        cancellationToken.ThrowIfCancellationRequested();


                        string fileName = Path.GetFileNameWithoutExtension(filePath);
                        string outputFile = GetUniqueOutputPath(outputPath, fileName, "pdf");

                        document.Save(outputFile);
                    }


                }
                catch (OperationCanceledException oce)
                {
                    logger.WriteLog(oce.ToString());
                    throw;
                }
                catch (Exception ex)
                {
                    logger.WriteLog(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Formats the current local time with DateFormat, or with "dd-MM-yyyy" if formatting
        /// throws. Then it builds a TextStamp with that text, the font, size, colour and style, and
        /// the same opacity, rotation and layer rules as the other stamps. Failures are logged and
        /// rethrown.
        /// </summary>
        private Aspose.Pdf.TextStamp CreateDateTimeWatermark(DateTimeWatermarkViewModel settings)
        {
            try
            {
                // Format current date/time
                string formattedDateTime;
                try
                {
                    // DateTime.Now is local time, and ToString uses the current culture, so month
                    // and day names follow the machine's settings; an invalid pattern throws
                    // FormatException, which is caught below.
                    formattedDateTime = DateTime.Now.ToString(settings.DateFormat);
                }
                catch
                {
                    // Fallback to simple format if format is invalid
                    formattedDateTime = DateTime.Now.ToString("dd-MM-yyyy");
                }

                // Create font
                Aspose.Pdf.Text.Font font;
                try
                {
                    font = FontRepository.FindFont(settings.FontFamily);
                }
                catch
                {
                    // Helvetica is tried only when the named font lookup throws; if it throws too,
                    // the outer catch logs and rethrows.
                    font = FontRepository.FindFont("Helvetica"); // Fallback
                }

                // Create text state
                var textState = new Aspose.Pdf.Text.TextState
                {
                    Font = font,
                    FontSize = (float)Math.Max(1, settings.FontSize),
                    ForegroundColor = ConvertToAsposeColor(settings.FontColor)
                };

                // Apply font style
                switch (settings.FontStyle)
                {
                    // Both "BoldItalic" and "Bold Italic" are accepted here; "Regular", "Normal"
                    // and any other value give Regular.
                    case "Bold":
                        textState.FontStyle = Aspose.Pdf.Text.FontStyles.Bold;
                        break;
                    case "Italic":
                        textState.FontStyle = Aspose.Pdf.Text.FontStyles.Italic;
                        break;
                    case "BoldItalic":
                    case "Bold Italic":
                        textState.FontStyle = Aspose.Pdf.Text.FontStyles.Bold | Aspose.Pdf.Text.FontStyles.Italic;
                        break;
                    case "Regular":
                    case "Normal":
                    default:
                        textState.FontStyle = Aspose.Pdf.Text.FontStyles.Regular;
                        break;
                }

                // Create text stamp using Aspose.Pdf.TextStamp
                var stamp = new Aspose.Pdf.TextStamp(formattedDateTime, textState);
                // Opacity is clamped into 0 to 1, as for the other stamps.
                stamp.Opacity = Math.Clamp(settings.Opacity, 0.0, 1.0);

                // Rotation
                double rotation = Math.Abs(settings.RotationValue);
                if (settings.RotationSign == "-")
                {
                    rotation = -rotation;
                }
                stamp.RotateAngle = rotation;

                // Layer
                stamp.Background = (settings.Layer == "Under The PDF Text");


                return stamp;
            }
            catch (Exception ex)
            {
                logger.WriteLog($"Error creating date/time watermark: {ex}");
                throw;
            }
        }

        /// <summary>
        /// Same page rules as the other apply methods; zero pages returns before positioning.
        /// Errors from stamping are logged and rethrown, while positioning errors are swallowed
        /// inside ConfigureDateTimePosition.
        /// </summary>
        private void ApplyDateTimeWatermark(Aspose.Pdf.Document document, Aspose.Pdf.TextStamp stamp, DateTimeWatermarkViewModel settings, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                int pageCount = document.Pages.Count;
                if (pageCount == 0) return;

                // A cancellation thrown inside this call is caught and logged there; the next
                // check in the switch below then throws it again.
                ConfigureDateTimePosition(stamp, settings, cancellationToken);

                switch (settings.AddWatermarkOn)
                {
                    case "First Page":
                        cancellationToken.ThrowIfCancellationRequested();
                        document.Pages[1].AddStamp(stamp);
                        break;

                    case "Last Page":
                        cancellationToken.ThrowIfCancellationRequested();
                        document.Pages[pageCount].AddStamp(stamp);
                        break;

                    case "Odd Pages":
                        cancellationToken.ThrowIfCancellationRequested();
                        for (int i = 1; i <= pageCount; i += 2)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            document.Pages[i].AddStamp(stamp);
                        }
                        break;

                    case "Even Pages":
                        cancellationToken.ThrowIfCancellationRequested();
                        for (int i = 2; i <= pageCount; i += 2)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            document.Pages[i].AddStamp(stamp);
                        }
                        break;

                    case "All Pages":
                    default:
                        for (int i = 1; i <= pageCount; i++)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            document.Pages[i].AddStamp(stamp);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Same mapping as the image version: Left, Right, Top and Bottom set a margin of zero or
        /// more, while Center and unknown values centre the stamp. Exceptions, cancellation
        /// included, are logged and not rethrown.
        /// </summary>
        private void ConfigureDateTimePosition(Aspose.Pdf.TextStamp stamp, DateTimeWatermarkViewModel settings, CancellationToken cancellationToken)
        {
            try
            {
                switch (settings.HorizontalFrom)
                {
                    case "Left":
                        cancellationToken.ThrowIfCancellationRequested();
                        stamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Left;
                        stamp.LeftMargin = Math.Max(0, settings.HorizontalDistance);
                        break;

                    case "Right":
                        cancellationToken.ThrowIfCancellationRequested();
                        stamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Right;
                        stamp.RightMargin = Math.Max(0, settings.HorizontalDistance);
                        break;

                    case "Center":
                    default:
                        stamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Center;
                        break;
                }

                // Vertical
                switch (settings.VerticalFrom)
                {
                    case "Top":
                        cancellationToken.ThrowIfCancellationRequested();
                        stamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Top;
                        stamp.TopMargin = Math.Max(0, settings.VerticalDistance);
                        break;

                    case "Bottom":
                        cancellationToken.ThrowIfCancellationRequested();
                        stamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Bottom;
                        stamp.BottomMargin = Math.Max(0, settings.VerticalDistance);
                        break;

                    case "Center":
                    default:
                        stamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Center;
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Adds three copies of the tool name in bold, size 45, dark red, at 40% opacity over the
        /// content, centred horizontally at the top, middle and bottom of every page. Any
        /// exception, cancellation included, is logged and not rethrown; the caller's next token
        /// check stops a cancelled run.
        /// </summary>
        private void ApplyDemoWatermark(Aspose.Pdf.Document document, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                int pageCount = document.Pages.Count;
                cancellationToken.ThrowIfCancellationRequested();

                // Pages are counted before any font lookup, so an empty document returns here
                // without further work.
                if (pageCount == 0) return;

                // The demo text is the tool name from the application config.
                string text = ApplicationConfig.GetObject.GetToolObject().GetToolName();

                // Create font
                Aspose.Pdf.Text.Font font;
                try
                {
                    // Arial is tried only if finding Helvetica throws; if Arial throws as well,
                    // the outer catch logs it.
                    font = FontRepository.FindFont("Helvetica");
                    cancellationToken.ThrowIfCancellationRequested();
                }
                catch
                {
                    font = FontRepository.FindFont("Arial");
                    cancellationToken.ThrowIfCancellationRequested();
                }

                var textState = new Aspose.Pdf.Text.TextState
                {
                    Font = font,
                    FontSize = 45f,
                    FontStyle = Aspose.Pdf.Text.FontStyles.Bold,
                    ForegroundColor = Aspose.Pdf.Color.DarkRed
                };

                cancellationToken.ThrowIfCancellationRequested();
                // Create stamps for top, center, and bottom
                var topStamp = new Aspose.Pdf.TextStamp(text, textState)
                {
                    Opacity = 0.4,
                    Background = false,
                    HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Center,
                    VerticalAlignment = Aspose.Pdf.VerticalAlignment.Top,
                    TopMargin = 20
                };
                // The top copy sits 20 units below the top edge and the bottom copy 20 units above
                // the bottom edge; the middle copy has no margin.
                cancellationToken.ThrowIfCancellationRequested();
                var centerStamp = new Aspose.Pdf.TextStamp(text, textState)
                {
                    Opacity = 0.4,
                    Background = false,
                    HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Center,
                    VerticalAlignment = Aspose.Pdf.VerticalAlignment.Center
                };
                cancellationToken.ThrowIfCancellationRequested();
                var bottomStamp = new Aspose.Pdf.TextStamp(text, textState)
                {
                    Opacity = 0.4,
                    Background = false,
                    HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Center,
                    VerticalAlignment = Aspose.Pdf.VerticalAlignment.Bottom,
                    BottomMargin = 20
                };

                cancellationToken.ThrowIfCancellationRequested();
                // Apply to all pages
                for (int i = 1; i <= pageCount; i++)
                {
                    // Every page receives all three stamps, and the same three stamp objects are
                    // reused for each page.
                    cancellationToken.ThrowIfCancellationRequested();
                    var page = document.Pages[i];
                    page.AddStamp(topStamp);
                    page.AddStamp(centerStamp);
                    page.AddStamp(bottomStamp);
                }
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.ToString());
            }
        }


        /// <summary>
        /// Returns a path in outputFolder that did not exist when checked: name.ext first, then
        /// name (1).ext, name (2).ext and so on, taking the first free number.
        /// </summary>
        private static string GetUniqueOutputPath(string outputFolder, string fileName, string extension)
        {
            // The extension is passed without a dot, and the dot is added here, as in the numbered
            // names below.
            string outputPath = Path.Combine(outputFolder, fileName + "." + extension);

            if (!File.Exists(outputPath))
                return outputPath;

            int counter = 1;

            // There is no upper bound; the loop ends at the first counter whose file does not
            // exist.
            while (true)
            {
                string newFileName = $"{fileName} ({counter}).{extension}";
                outputPath = Path.Combine(outputFolder, newFileName);

                if (!File.Exists(outputPath))
                    return outputPath;

                counter++;
            }
        }

    }

}
