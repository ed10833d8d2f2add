/*
 * Collects PDF files for watermark removal and then either runs the removal itself or hands the
 * files to another page that does. Files come in through AddFiles or AddFolder. Both rebuild the
 * set of chosen extensions from FileTypes, then pass each path through ProcessSingleFileAsync,
 * which filters by extension, rejects locked files, asks for a password when one is needed and
 * opens the PDF to confirm it has pages. Accepted files land in SelectedFiles, whose
 * CollectionChanged handler keeps HasFiles current. The license tier read in the constructor, and
 * read again on LicenseStateNotifier, caps how many files are loaded and processed and whether
 * demo output is requested. IsRootEnabled, a loading window and a progress window keep the UI
 * blocked while long work runs.
 */
using Aspose.Pdf;
using Document_Viewer.Commands;
using Document_Viewer.Models;
using Document_Viewer.Services;
using Document_Viewer.Views;
using DocumentOprations.Models;
using LicenseApi;
using Lib;
using Microsoft.Win32;
using Solrevo_PDF_Removal;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using WpfMessageBox = System.Windows.MessageBox;
using WinFormsDialogResult = System.Windows.Forms.DialogResult;

namespace Document_Viewer.ViewModels
{
    /// <summary>
    /// Every settable bindable property raises PropertyChanged through OnPropertyChanged. Computed
    /// properties such as HasFiles and IsShowEnabled have no setter, so they reach the UI only
    /// through explicit notifications raised elsewhere in the class.
    /// </summary>
    public class HomePageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so it is shared by every instance. It turns true only after all four Aspose
        /// SetLicense calls return. The constructor subscribes to LicenseChanged only while it is
        /// still false.
        /// </summary>
        private static bool m_isLicSet = false;
        private readonly LogGenerator _logger;
        private string _toolversion;
        public string ToolVersion;
        CategoryItem _selectedCategory;
        public ICommand ToggleFilesCommand { get; }
        /// <summary>
        /// License tier read from the license controller. RemoveWatermarkBtn, AddFolder and
        /// OpenWaterMarkRemoverPage compare it with Professional, Demo and Expired to set file caps
        /// and demo output. It stays as read until RefreshLicenseStatus reads it again.
        /// </summary>
        LicenseApi.ToolVersion m_ToolVersion;
        /// <summary>
        /// String form of m_ToolVersion for binding. The setter notifies on every write, even when
        /// the value is unchanged.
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
        /// Read from ApplicationConfig on each access and never cached; the same call supplies the
        /// caption of most message boxes below.
        /// </summary>
        public string ToolName => ApplicationConfig.GetObject.GetToolObject().GetToolName();
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<CategoryItem> Categories { get; set; }
        public ObservableCollection<FileTypeItem> FileTypes { get; set; }
        /// <summary>
        /// Created once and never replaced, so the CollectionChanged handler attached in the
        /// constructor stays in force for the life of the view model.
        /// </summary>
        public ObservableCollection<FileItem> SelectedFiles { get; } = new ObservableCollection<FileItem>();
        /// <summary>
        /// Has no setter of its own; bindings learn of changes only through the notification raised
        /// in SelectedFiles_CollectionChanged.
        /// </summary>
        public bool HasFiles => SelectedFiles.Count > 0;
        /// <summary>
        /// Holds lower-case extensions without a leading dot, such as "pdf". IsSupportedFile and
        /// BuildFilter read it. SyncSelectedExtensions rebuilds it before every add, and
        /// ToggleExtension changes it one entry at a time.
        /// </summary>
        private readonly HashSet<string> _selectedExtensions = new HashSet<string>();
        public CategoryItem SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                _selectedCategory = value;
                OnPropertyChanged(nameof(SelectedCategory));
            }
        }
        public ICommand AddFilesCommand { get; }
        public ICommand RemoveWaterMarkCommand { get; }
        public ICommand AddFolderCommand { get; }
        public ICommand ToggleFileTypeCommand { get; }
        public ICommand CategoryClickCommand { get; }
        public ICommand ViewFolderCommand { get; }
        public ICommand BrowseFolderCommand { get; }
        public ICommand WithPreviewCommand { get; }
        public ICommand WithoutPreviewCommand { get; }
        public ICommand RemoveCommand { get; }
        public ICommand RemoveAllCommand { get; }
        LicenseController m_licenseController = null;
        private bool _isRootEnabled = true;
        /// <summary>
        /// Turns the license text into UTF-8 bytes once and gives each of the four Aspose products
        /// its own MemoryStream over those bytes. Any exception is swallowed and nothing reaches
        /// the caller. Licenses set before a failing call stay set, but m_isLicSet stays false.
        /// </summary>
        private void setAsposeLic()
        {

            try
            {
                string base64lic = AsposeLicense.Get();
                byte[] licBytes = Encoding.UTF8.GetBytes(base64lic);

                // A fresh stream per product is needed because SetLicense reads the stream
                // forward; a shared stream would already be at its end for the next product.
                using (MemoryStream lic = new MemoryStream(licBytes))
                {
                    Aspose.Pdf.License licence = new Aspose.Pdf.License();
                    licence.SetLicense(lic);

                }

                using (MemoryStream lic = new MemoryStream(licBytes))
                {
                    Aspose.Slides.License licence = new Aspose.Slides.License();
                    licence.SetLicense(lic);

                }
                using (MemoryStream lic = new MemoryStream(licBytes))
                {
                    Aspose.Page.License licence = new Aspose.Page.License();
                    licence.SetLicense(lic);

                }

                using (MemoryStream lic = new MemoryStream(licBytes))
                {
                    Aspose.Imaging.License licence = new Aspose.Imaging.License();
                    licence.SetLicense(lic);

                }

                // Reached only when all four SetLicense calls have returned without throwing.
                m_isLicSet = true;
            }
            catch
            {

            }
        }
        /// <summary>
        /// True only when the tool index equals 35. RefreshLicenseStatus raises it again so
        /// bindings re-read it.
        /// </summary>
        public bool IsShowEnabled => ApplicationConfig.GetObject.GetToolObject().GetToolIndex() == 35;

        /// <summary>
        /// Order matters here. Collections and the CollectionChanged hook come first, then
        /// commands, the license tier and the Aspose licenses. After that, categories are loaded
        /// and a default category is picked, which fills FileTypes. Any exception is logged and
        /// leaves the remaining steps undone.
        /// </summary>
        public HomePageViewModel()
        {
            try
            {
                Categories = new ObservableCollection<CategoryItem>();
                FileTypes = new ObservableCollection<FileTypeItem>();
                SelectedFiles.CollectionChanged += SelectedFiles_CollectionChanged;
                _logger = new LogGenerator("Homevmlog");
                AddFilesCommand = new RelayCommand(AddFiles);
                // Both preview commands go through OpenWaterMarkRemoverPage and differ only in the
                // factory: RemoverPage or WaterMarkEditor, each built from the chosen files and
                // the output folder.
                WithoutPreviewCommand = new RelayCommand(o => OpenWaterMarkRemoverPage((files, folder) => new RemoverPage(files, folder)));
                WithPreviewCommand = new RelayCommand(o => OpenWaterMarkRemoverPage((files, folder) => new WaterMarkEditor(files, folder)));
                RemoveCommand = new RelayCommand(o => RemoveSelected());
                RemoveWaterMarkCommand = new RelayCommand(o => RemoveWatermarkBtn());
                RemoveAllCommand = new RelayCommand(o => RemoveAllFiles());
                ViewFolderCommand = new RelayCommandGeneric<string>(OpenFolder);
                BrowseFolderCommand = new RelayCommand(BrowseFolder);
                AddFolderCommand = new RelayCommand(AddFolder);
                m_licenseController = new LicenseController(ApplicationConfig.GetObject.GetToolObject().GetToolIndex(), ApplicationConfig.GetObject.GetToolObject().GetToolName());
                // The tier stored here is what every later limit check compares against, and
                // toolversion shows it in the UI.
                m_ToolVersion = m_licenseController.GetLicenceStatus(15);
                toolversion = m_ToolVersion.ToString();

                ToggleFileTypeCommand = new RelayCommand(ToggleFileType);
                // Subscribes only while no instance has yet set the Aspose licenses, so a later
                // instance created after a successful setAsposeLic does not receive license change
                // refreshes.
                if (!m_isLicSet)
                    LicenseStateNotifier.LicenseChanged += RefreshLicenseStatus;
                setAsposeLic();
                // Clears IsSelected on every category so that only the clicked one stays marked,
                // then reloads FileTypes. Parameters that are not CategoryItem are ignored.
                // LoadCategory rebuilds FileTypes with the single PDF entry whatever category it
                // is given.
                CategoryClickCommand = new RelayCommand(parameter =>
                {
                    if (parameter is CategoryItem category)
                    {
                        foreach (var item in Categories)
                        {
                            item.IsSelected = false;
                        }

                        category.IsSelected = true;
                        LoadCategory(category);
                        LoadCategory(category);
                    }
                });

                // Fills Categories; only one tool index adds an entry, so for other tools the list
                // stays empty.
                LoadCategories();

                // With exactly one category, that one is taken. Otherwise the entry named "All
                // Files Types" is taken, falling back to the first. With an empty list the result
                // is null, the blocks below are skipped, and FileTypes stays empty until
                // LoadCategory runs some other way.
                var selectedCategory =
                    (Categories.Count != 1)?
                    Categories.FirstOrDefault(x => x.Name == "All Files Types")
                    ?? Categories.FirstOrDefault():Categories.FirstOrDefault();
                if (selectedCategory != null)
                {
                    selectedCategory.IsSelected = true;
                    SelectedCategory = selectedCategory;
                    LoadCategory(selectedCategory);
                }
                if (selectedCategory != null)
                {
                    selectedCategory.IsSelected = true;
                    SelectedCategory = selectedCategory;
                    LoadCategory(selectedCategory);
                }
           
                // Syncs IsAllSelected with FileTypes. Every type was just selected, so it becomes
                // true when FileTypes has items; with FileTypes empty it returns without change.
                UpdateSelectAllState();
            }
            catch (Exception ex)
            {
                _logger.WriteLog($"Error in HomePageViewModel constructor: {ex.Message}");
            }

        }
        /// <summary>
        /// HasFiles is raised for every kind of change, Clear included. Only new items get a
        /// PropertyChanged subscription. e.NewItems is null for Remove and Reset, hence the empty
        /// fallback.
        /// </summary>
        private void SelectedFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(HasFiles));
            foreach (FileItem item in e.NewItems ?? Array.Empty<FileItem>())
            {
                item.PropertyChanged += SelectedFile_PropertyChanged;
            }
        }


        /// <summary>
        /// Does nothing when no binding has subscribed.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Notifies only on a real change. AddFiles, AddFolder and RemoveWatermarkBtn set it false
        /// to disable the root UI while they work and set it true again when they finish.
        /// </summary>
        public bool IsRootEnabled
        {
            get => _isRootEnabled;
            set
            {
                if (_isRootEnabled != value)
                {
                    _isRootEnabled = value;
                    OnPropertyChanged(nameof(IsRootEnabled));
                }
            }
        }

        /// <summary>
        /// Invoke runs the body on the UI thread whatever thread raises LicenseChanged, so the
        /// binding notifications reach WPF on the thread that owns the bindings. Failures are
        /// logged, and the old tier stays in use.
        /// </summary>
        public void RefreshLicenseStatus()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    m_ToolVersion = m_licenseController.GetLicenceStatus(15);
                    toolversion = m_ToolVersion.ToString();

                    OnPropertyChanged(nameof(toolversion));
                    OnPropertyChanged(nameof(IsShowEnabled));
                });
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in RefreshLicenseStatus: " + ex.Message);
            }
        }

        /// <summary>
        /// Read fresh from ApplicationConfig on each access.
        /// </summary>
        private int ToolId => ApplicationConfig.GetObject.GetToolObject().GetToolIndex();
        /// <summary>
        /// Wires each FileTypeItem so that a change of its selection recomputes IsAllSelected and,
        /// through the lambda, adds its extension to or removes it from _selectedExtensions.
        /// </summary>
        void AttachFileEvents()
        {
            try
            {
                foreach (var item in FileTypes)
                {
                    // Removing before adding keeps UpdateSelectAllState attached once per item,
                    // even though both LoadCategories and LoadCategory call this method.
                    item.SelectionChanged -= UpdateSelectAllState;
                    item.SelectionChanged += UpdateSelectAllState;

                    item.SelectionChanged += () =>
                            ToggleExtension(item.Extension, item.IsSelected);
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in AttachFileEvents: " + ex.Message);
            }
        }

        private string _outputFolder;
        /// <summary>
        /// Set by BrowseFolder. RemoveWatermarkBtn and OpenWaterMarkRemoverPage refuse to run while
        /// it is null or whitespace.
        /// </summary>
        public string OutputFolder
        {
            get => _outputFolder;
            set
            {
                _outputFolder = value;
                OnPropertyChanged(nameof(OutputFolder));
            }
        }

        /// <summary>
        /// UpdateSelectAllState and LoadCategories write this field directly, so recomputing the
        /// aggregate never triggers the setter's push to every file type.
        /// </summary>
        private bool _isAllSelected;
        /// <summary>
        /// Setting it from the UI pushes the value to every FileTypeItem through
        /// ApplySelectionToFiles. An equal value returns early, so no push happens.
        /// </summary>
        public bool IsAllSelected
        {
            get => _isAllSelected;
            set
            {
                if (_isAllSelected == value) return;

                _isAllSelected = value;
                OnPropertyChanged(nameof(IsAllSelected));

                ApplySelectionToFiles();
            }
        }
        /// <summary>
        /// True only while ApplySelectionToFiles writes every item. UpdateSelectAllState returns
        /// early during that time, so the SelectionChanged raised by each write does not recompute
        /// the aggregate midway through the loop.
        /// </summary>
        private bool _isUpdatingSelection;

        /// <summary>
        /// The flag must be raised before the loop and cleared after it. Otherwise each item's
        /// SelectionChanged would call UpdateSelectAllState against a half-updated list.
        /// </summary>
        private void ApplySelectionToFiles()
        {
            try
            {
                _isUpdatingSelection = true;

                foreach (var f in FileTypes)
                {
                    f.IsSelected = _isAllSelected;
                }
                _isUpdatingSelection = false;
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in ApplySelectionToFiles: " + ex.Message);
            }
        }


        /// <summary>
        /// The query is copied to a list first, because removing from SelectedFiles while
        /// enumerating a query over it would throw. With nothing checked, a warning is shown and
        /// the list is left untouched.
        /// </summary>
        private void RemoveSelected()
        {
            try
            {
                var selected = SelectedFiles.Where(f => f.IsSelected).ToList();

                if (!selected.Any())
                {
                    WpfMessageBox.Show("Please select at least one file.",
                        ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                // Each Remove raises CollectionChanged, so HasFiles is raised once per removed
                // file.
                foreach (var item in selected)
                    SelectedFiles.Remove(item);
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in RemoveSelected: " + ex);
            }
        }
        /// <summary>
        /// Clear raises a Reset change. SelectedFiles_CollectionChanged then raises HasFiles and
        /// finds no new items to hook.
        /// </summary>
        private void RemoveAllFiles()
        {
            try
            {
                SelectedFiles.Clear();
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in RemoveAllFiles: " + ex);
            }
        }
        /// <summary>
        /// Flips the clicked type, then mirrors the new state into _selectedExtensions and
        /// recomputes IsAllSelected. Parameters that are not FileTypeItem are ignored.
        /// </summary>
        private void ToggleFileType(object item)
        {
            try
            {
                if (item is FileTypeItem fileType)
                {
                    fileType.IsSelected = !fileType.IsSelected;
                    ToggleExtension(fileType.Extension, fileType.IsSelected);
                    UpdateSelectAllState();
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in ToggleFileType: " + ex.Message);
            }
        }
        /// <summary>
        /// Uses the Windows Forms folder dialog. OutputFolder changes only on OK; Cancel keeps the
        /// earlier value.
        /// </summary>
        private void BrowseFolder()
        {
            try
            {
                using var dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.Description = "Select Output Folder";
                dialog.UseDescriptionForTitle = true;

                if (dialog.ShowDialog() == WinFormsDialogResult.OK)
                {
                    OutputFolder = dialog.SelectedPath;
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in BrowseFolder: " + ex.Message);
            }
        }

        /// <summary>
        /// Uses 1024-based units with one decimal place. For example, 1023 gives "1023 B", 1536
        /// gives "1.5 KB" and 5242880 gives "5.0 MB". Blank, missing or unreadable paths give "0
        /// KB". The F1 format uses the current culture's decimal separator.
        /// </summary>
        private static string GetFileSize(string filePath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                {
                    return "0 KB";
                }

                long size = new FileInfo(filePath).Length;
                if (size < 1024) return $"{size} B";
                if (size < 1024L * 1024) return $"{size / 1024.0:F1} KB";
                if (size < 1024L * 1024 * 1024) return $"{size / (1024.0 * 1024):F1} MB";
                return $"{size / (1024.0 * 1024 * 1024):F1} GB";
            }
            catch (Exception)
            {
                return "0 KB";
            }
        }
        /// <summary>
        /// Recomputes IsAllSelected from the items and raises the notification only when the value
        /// actually changes, writing the field so the setter's push is not triggered.
        /// </summary>
        private void UpdateSelectAllState()
        {
            try
            {
                if (_isUpdatingSelection) return;
                // All() over an empty list returns true, so without this return IsAllSelected
                // would turn on while no types are listed.
                if (FileTypes.Count == 0) return;

                bool allSelected = FileTypes.All(x => x.IsSelected);

                if (_isAllSelected != allSelected)
                {
                    _isAllSelected = allSelected;
                    OnPropertyChanged(nameof(IsAllSelected));
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in UpdateSelectAllState: " + ex.Message);
            }
        }
        private bool _display;
        /// <summary>
        /// Set true only in LoadCategories for one tool index; nothing in this class sets it back
        /// to false.
        /// </summary>
        public bool Display
        {
            get => _display;
            set
            {
                _display = value;
                OnPropertyChanged(nameof(Display));
            }
        }
        /// <summary>
        /// Rebuilds Categories; only tool index 61 adds an entry. FileTypes is still empty when the
        /// constructor calls this, so UpdateSelectAllState returns early. IsAllSelected is then
        /// forced to false and raised. Errors here are shown in a message box with the full
        /// exception text instead of being logged.
        /// </summary>
        private void LoadCategories()
        {
            try
            {
                Categories.Clear();
                int toolId = ToolId;
                if (toolId == 61)
                {
                    Display = true;
                    Categories.Add(new CategoryItem { Name = "PDF", Description = "PDF Files", Icon = "/Assets/LatestIcon/document.png" });
                }
                AttachFileEvents();
                UpdateSelectAllState();
                _isAllSelected = false;
                OnPropertyChanged(nameof(IsAllSelected));
            }
            catch (Exception ex)
            {
                WpfMessageBox.Show("Something Wrong : " + ex);
            }
        }
        private bool _allowOtherDocumentTypes;
        /// <summary>
        /// A change reloads FileTypes through LoadCategory. Because LoadCategory always adds just
        /// the PDF entry, the list comes back as that one entry, selected.
        /// </summary>
        public bool AllowOtherDocumentTypes
        {
            get => _allowOtherDocumentTypes;
            set
            {
                if (_allowOtherDocumentTypes == value) return;

                _allowOtherDocumentTypes = value;
                OnPropertyChanged(nameof(AllowOtherDocumentTypes));
                LoadCategory(SelectedCategory);
            }
        }
        /// <summary>
        /// Clears FileTypes, adds the PDF entry, wires its events and then selects every item.
        /// Selecting after AttachFileEvents means any SelectionChanged raised by these writes
        /// reaches the handlers just attached. A final UpdateSelectAllState sets IsAllSelected to
        /// true.
        /// </summary>
        private void LoadCategory(CategoryItem category)
        {
            try
            {

                FileTypes.Clear();
                AddPDFOnly();
                AttachFileEvents();
                foreach (var item in FileTypes)
                {
                    item.IsSelected = true;
                }
                UpdateSelectAllState();
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in LoadCategory: " + ex.Message);
            }
        }
        /// <summary>
        /// Extension is stored as upper-case "PDF" with no dot; ToggleExtension and
        /// SyncSelectedExtensions lower-case it to "pdf" before it enters _selectedExtensions.
        /// </summary>
        private void AddPDFOnly()
        {
            try
            {
                FileTypes.Add(new FileTypeItem
                {
                    Extension = "PDF",
                    Description = "PDF File",
                    Icon = "/Assets/LatestIcon/PDF.png"
                });
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in AddPDFOnly: " + ex.Message);
            }
        }

        /// <summary>
        /// Normalises before using the set, so ".PDF" and "PDF" both become "pdf". The HashSet
        /// makes a repeated add or a removal of an absent entry a no-op. A null extension throws
        /// inside the try and is only logged.
        /// </summary>
        public void ToggleExtension(string ext, bool isSelected)
        {
            try
            {

                ext = ext.TrimStart('.').ToLowerInvariant();
                if (isSelected)
                    _selectedExtensions.Add(ext);
                else
                    _selectedExtensions.Remove(ext);
            }
            catch
            {
                _logger.WriteLog("Error in ToggleExtension");
            }
        }
        /// <summary>
        /// Path.GetExtension returns ".pdf" for "report.PDF", which becomes "pdf" and matches. A
        /// file with no extension yields "", which is never in the set, so it is rejected.
        /// </summary>
        private bool IsSupportedFile(string path)
        {
            var ext = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
            return _selectedExtensions.Contains(ext);
        }
        /// <summary>
        /// A PDF counts as valid when it opens, with the password if one is given, and has at least
        /// one page. Any exception while opening gives false. Every other extension passes without
        /// a check.
        /// </summary>
        private bool IsValidFile(string filePath, string password = null)
        {
            try
            {
                var extension = Path.GetExtension(filePath).ToLowerInvariant();

                switch (extension)
                {
                    case ".pdf":
                        {
                            Aspose.Pdf.Document pdfDoc =
                                string.IsNullOrEmpty(password)
                                ? new Aspose.Pdf.Document(filePath)
                                : new Aspose.Pdf.Document(filePath, password);

                            // The document is built before the using, so the using only disposes
                            // it once the pages have been counted.
                            using (pdfDoc)
                            {
                                return pdfDoc.Pages.Count > 0;
                            }
                        }
                    default:
                        {
                            return true;
                        }
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Opens the file for reading with no sharing, so a read-only file passes. An IOException
        /// means another process holds it. Other exceptions, such as UnauthorizedAccessException
        /// for a file the user may not read, are not caught here; they reach the catch in
        /// ProcessSingleFileAsync and the file is dropped.
        /// </summary>
        private bool IsFileLocked(string filePath)
        {
            try
            {
                _logger.WriteLog("is in looked file   ");
                // Try to open file with exclusive access
                using (FileStream stream = File.Open(
                           filePath,
                           FileMode.Open,
                           FileAccess.Read,
                           FileShare.None))
                {
                    stream.Close();
                }

                return false; // File is accessible
            }
            catch (IOException)
            {
                return true; // File is locked
            }
        }
        /// <summary>
        /// Non-null while a loader is on screen. ShowLoader returns early when it is set, and
        /// HideLoader clears it so the next ShowLoader can create a new window.
        /// </summary>
        private LoadingWindow _loadingWindow;
        /// <summary>
        /// The owner is whichever window is active. If no window is active, no loader appears, and
        /// the later HideLoader finds nothing to close.
        /// </summary>
        private void ShowLoader(string message)
        {
            try
            {
                if (_loadingWindow != null)
                    return;

                var owner = Application.Current.Windows
                                .OfType<Window>()
                                .FirstOrDefault(w => w.IsActive);

                if (owner == null)
                {
                    _logger.WriteLog("Loading window owner not found.");
                    return;
                }

                _loadingWindow = new LoadingWindow
                {
                    Owner = owner
                };

                _loadingWindow.SetMessage(message);

                _loadingWindow.Show();
            }
            catch (Exception ex)
            {
                _logger.WriteLog("ShowLoader Error : " + ex);
            }
        }
        /// <summary>
        /// Safe to call when no loader was shown, which is why both add methods can call it from
        /// finally even after an early return.
        /// </summary>
        private void HideLoader()
        {
            try
            {
                if (_loadingWindow == null)
                    return;

                _loadingWindow.Close();
                _loadingWindow = null;
            }
            catch (Exception ex)
            {
                _logger.WriteLog("HideLoader Error : " + ex);
            }
        }
        /// <summary>
        /// Runs the cheapest check first: extension, then lock, then password, then a full open.
        /// Returns null to drop the file at any failed step. Blocking checks run on the thread pool
        /// through Task.Run. Message boxes and the password dialog go through the dispatcher. Any
        /// exception is logged and the file is skipped without a message.
        /// </summary>
        private async Task<FileItem?> ProcessSingleFileAsync(string file)
        {
            try
            {
                bool supported = await Task.Run(() => IsSupportedFile(file));
                if (!supported)
                    return null;

                bool isAlreadyOpen = await Task.Run(() => IsFileLocked(file));
                if (isAlreadyOpen)
                {
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        WpfMessageBox.Show(
                            "The file is currently open in another application:\n" +
                            Path.GetFileName(file),
                            ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    });

                    return null;
                }
                string password = null;
                bool isPasswordProtected = false;

                bool protectedFile = false;
                // For tool indexes 53, 51, 57 and 44, password detection is skipped. A protected
                // PDF then reaches IsValidFile with no password, and if opening it throws, it is
                // reported as invalid.
                if (ApplicationConfig.GetObject.GetToolObject().GetToolIndex() != 53 &&
                    ApplicationConfig.GetObject.GetToolObject().GetToolIndex() != 51 &&
                    ApplicationConfig.GetObject.GetToolObject().GetToolIndex() != 57 &&
                    ApplicationConfig.GetObject.GetToolObject().GetToolIndex() != 44)
                {
                    protectedFile = await Task.Run(() => IsPasswordProtected(file));
                }
                // Loops until a password opens the file or the user cancels; a cancel returns null
                // and the file is not added.
                if (protectedFile)
                {
                    bool passwordAccepted = false;
                    while (!passwordAccepted)
                    {
                        PasswordProtect passwordWindow = null;

                        // The dialog has to be created and shown on the UI thread. passwordWindow
                        // is captured outside the lambda so its Password can be read after the
                        // dialog closes.
                        bool? dialogResult =
                            await Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                passwordWindow =
                                    new PasswordProtect(Path.GetFileName(file));

                                return passwordWindow.ShowDialog();
                            });

                        // ShowDialog returns bool?, so both false and null count as a cancel.
                        if (dialogResult != true)
                        {
                            return null;
                        }

                        password = passwordWindow.Password;

                        bool validPassword =
                            await Task.Run(() => ValidatePassword(file, password));

                        if (validPassword)
                        {
                            passwordAccepted = true;
                            isPasswordProtected = true;
                        }
                        else
                        {
                            await Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                WpfMessageBox.Show(
                                    "Incorrect password. Please try again.",
                                    "Invalid Password",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning
                                );
                            });
                        }
                    }
                }
                // Passing the accepted password lets protected files open. For unprotected files
                // it is null, and IsValidFile opens them plainly.
                bool validFile =
                    await Task.Run(() => IsValidFile(file, password));

                if (!validFile)
                {
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        WpfMessageBox.Show(
                            "Invalid or corrupted file:\n" + Path.GetFileName(file),
                            ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    });

                    return null;
                }

                // Size is measured once, at load time. IsSelected starts true, so a newly added
                // file is checked by default.
                return new FileItem
                {
                    FilePath = file,
                    Password = password,
                    IsPasswordProtected = isPasswordProtected,
                    Size = GetFileSize(file),
                    IsSelected = true
                };
            }
            catch (Exception ex)
            {
                // Exceptions not handled by the steps above end here, for example
                // UnauthorizedAccessException from IsFileLocked. The file is dropped with only a
                // log entry.
                _logger.WriteLog($"File processing error {file}: {ex}");
                return null;
            }
        }
        /// <summary>
        /// Accepts either a file or a folder path; a file path is reduced to its directory.
        /// UseShellExecute must be true to open a folder through the shell, because the .NET
        /// default on current runtimes is false.
        /// </summary>
        private void OpenFolder(string? path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path))
                    return;

                if (File.Exists(path))
                {
                    path = Path.GetDirectoryName(path);
                }

                if (Directory.Exists(path))
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = path,
                        UseShellExecute = true
                    });
                }
                else
                {
                    WpfMessageBox.Show($"Folder not found: {path}");
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in OpenFolder: " + ex.Message);
            }
        }
        /// <summary>
        /// Command handler declared async void, so every exception has to be caught inside. The
        /// finally block runs on every exit, early returns included, re-enabling the UI and hiding
        /// the loader; both are no-ops when nothing was changed.
        /// </summary>
        private async void AddFiles()
        {
            try
            {
                // Rebuilds the extension set from the current checkbox state, so the dialog filter
                // and IsSupportedFile agree with what the UI shows.
                SyncSelectedExtensions();

                if (_selectedExtensions == null || _selectedExtensions.Count == 0)
                {
                    WpfMessageBox.Show(
                        "Please select at least one file extension.",
                        ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);

                    return;
                }

                // BuildFilter gives, for the set {"pdf"}, "Supported Files (*.pdf)|*.pdf|All Files
                // (*.*)|*.*". The user can still switch to All Files, but IsSupportedFile drops
                // anything outside the set.
                OpenFileDialog dialog = new()
                {
                    Multiselect = true,
                    Filter = BuildFilter()
                };

                if (dialog.ShowDialog() != true)
                    return;

                var selectedFiles = dialog.FileNames.ToList();

                // The UI is disabled and the loader shown only after the dialog returns OK, so
                // cancelling the dialog changes nothing.
                IsRootEnabled = false;
                ShowLoader("Loading Files...");

                // Yielding lets the dispatcher render the loader before the file loop starts.
                await Task.Yield();

                var results = new List<FileItem>();

                // Files are processed one at a time, in the order the dialog returned them, so
                // password prompts and warnings appear one after another.
                foreach (var file in selectedFiles)
                {
                    var item = await ProcessSingleFileAsync(file);

                    if (item == null)
                        continue;

                    // Paths are compared ignoring case, so "C:\A.pdf" and "c:\a.pdf" count as the
                    // same file already in the list.
                    bool alreadyExists =
                        SelectedFiles.Any(x =>
                            string.Equals(
                                x.FilePath,
                                item.FilePath,
                                StringComparison.OrdinalIgnoreCase));

                    if (alreadyExists)
                    {
                        continue;
                    }

                    results.Add(item);
                }

                // Files are added only after the whole loop, so the list updates in one pass once
                // processing ends. Each Add hooks the item's PropertyChanged through
                // CollectionChanged.
                foreach (var item in results)
                {
                    SelectedFiles.Add(item);

                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in AddFiles: " + ex);
            }
            finally
            {
                IsRootEnabled = true;
                HideLoader();
            }
        }
        /// <summary>
        /// Only IsSelected changes of files are handled, and they are only written to the log.
        /// </summary>
        private void SelectedFile_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(FileItem.IsSelected))
                return;

            var file = sender as FileItem;

            if (file == null)
                return;

            _logger.WriteLog(
                $"File selection changed: {file.FilePath}, IsSelected: {file.IsSelected}");
        }
        /// <summary>
        /// Non-Professional tiers must confirm a demo notice first; Cancel stops before any other
        /// check. The method then checks files and the output folder, processes each file on the
        /// thread pool with the progress window's cancellation token, and reports success and
        /// failure counts. Parent window and root UI are disabled during the run and enabled again
        /// on both the normal and the error path.
        /// </summary>
        private async void RemoveWatermarkBtn()
        {
            ProgressWindow progressWindow = null;
            if (m_ToolVersion != LicenseApi.ToolVersion.Professional)
            {
                var result = WpfMessageBox.Show("Demo version: Up to 5 files per bulk conversion with a watermark. Upgrade to Professional for more features.", ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OKCancel, MessageBoxImage.Information);

                if (result != MessageBoxResult.OK)
                    return;
            }
            try
            {
                // Prefers an open ProgramMainWindow and falls back to MainWindow. The result may
                // be null, which is why each use below is guarded.
                Window parentWindow =
                    Application.Current.Windows
                        .OfType<ProgramMainWindow>()
                        .FirstOrDefault()
                    ?? Application.Current.MainWindow;

                // The whole list is checked before the checked subset, so an empty list and a list
                // with nothing checked get separate messages.
                if (SelectedFiles == null ||
                    SelectedFiles.Count == 0)
                {
                    WpfMessageBox.Show(
                        "Please select at least one PDF file.",
                        ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);

                    return;
                }

                var filesToProcess =
                    SelectedFiles
                        .Where(x => x != null && x.IsSelected)
                        .ToList();
                if (m_ToolVersion != LicenseApi.ToolVersion.Professional)
                {
                    // Take keeps list order. For example, with 8 checked files on a
                    // non-Professional tier, the first 5 are processed and the other 3 are skipped
                    // without a message.
                    filesToProcess = filesToProcess.Take(5).ToList();

                }
                if (filesToProcess.Count == 0)
                {
                    WpfMessageBox.Show(
                        "Please select at least one PDF file to process.",
                        ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);

                    return;
                }

                if (string.IsNullOrWhiteSpace(OutputFolder))
                {
                    WpfMessageBox.Show(
                        "Please select destination path.",
                        ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);

                    return;
                }

                // Creates any missing folders along the path and does nothing when the folder
                // already exists. An invalid path throws into the outer catch.
                Directory.CreateDirectory(OutputFolder);

                IsRootEnabled = false;

                // Shown modeless while the parent is disabled. This blocks input like a modal
                // window but still lets the loop below continue through its awaits.
                progressWindow = new ProgressWindow(OutputFolder)
                {
                    Owner = parentWindow,
                    ShowInTaskbar = false,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                if (parentWindow != null)
                {
                    parentWindow.IsEnabled = false;
                }

                progressWindow.Show();
                progressWindow.Activate();

                // Yielding lets the progress window render before the first file starts.
                await Task.Yield();

                int successCount = 0;
                int failedCount = 0;

                foreach (var file in filesToProcess)
                {
                    if (file == null ||
                        string.IsNullOrWhiteSpace(file.FilePath))
                        continue;

                    string inputPath = file.FilePath;

                    // A file that has vanished since it was loaded counts as a failure and is
                    // logged. Entries with a null or blank path are skipped and counted as neither
                    // success nor failure.
                    if (!File.Exists(inputPath))
                    {
                        failedCount++;

                        _logger.WriteLog(
                            $"Input PDF not found: {inputPath}");

                        continue;
                    }

                    try
                    {
                        string originalName =
                            Path.GetFileNameWithoutExtension(inputPath);

                        // The output is named after the input. For example, "report.pdf" becomes
                        // "report_watermark_removed.pdf" inside OutputFolder.
                        string outputPath =
                            Path.Combine(
                                OutputFolder,
                                originalName +
                                "_watermark_removed.pdf");

                        // If the built output path is the input itself, for example an input
                        // already named report_watermark_removed.pdf inside OutputFolder, a GUID
                        // in N format (32 hex digits) is appended so the file being read is not
                        // also the target.
                        if (string.Equals(
                                Path.GetFullPath(inputPath),
                                Path.GetFullPath(outputPath),
                                StringComparison.OrdinalIgnoreCase))
                        {
                            outputPath =
                                Path.Combine(
                                    OutputFolder,
                                    $"{originalName}_watermark_removed_{Guid.NewGuid():N}.pdf");
                        }

                        // Runs on the thread pool to keep the UI responsive. Whatever Remove
                        // throws for a file, including any cancellation exception, is caught
                        // below, counted as a failure, and the loop moves on to the next file.
                        await Task.Run(() =>
                        {
                            var remover =
                                new PdfWatermarkRemover(
                                    inputPath,
                                    outputPath,
                                    file.Password);
                            // Only the exact Demo tier requests demo output; every other tier
                            // passes false here.
                            bool isDemo = m_ToolVersion == LicenseApi.ToolVersion.Demo;
                            remover.Remove(isDemo,
                                progressWindow.CancellationToken);
                        });

                        successCount++;

                        _logger.WriteLog(
                            $"Watermark removal successful: {outputPath}");
                    }
                    catch (Exception ex)
                    {
                        failedCount++;

                        _logger.WriteLog(
                            $"Watermark removal failed: {inputPath}\n{ex}");
                    }
                }

                if (progressWindow != null)
                {
                    progressWindow.ShowOutputFolder();
                }

                // MessageBox.Show blocks until dismissed, so the root UI and the parent window are
                // enabled again only after the user closes the summary.
                WpfMessageBox.Show(
                    $"Watermark removal completed.\n\n" +
                    $"Successful: {successCount}\n" +
                    $"Failed: {failedCount}",
                    ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                IsRootEnabled = true;

                if (parentWindow != null)
                {
                    parentWindow.IsEnabled = true;
                    parentWindow.Activate();
                }
            }
            catch (Exception ex)
            {
                // Reached on failures outside the per-file try, such as CreateDirectory throwing.
                // The progress window is closed, and the root UI and MainWindow are enabled again
                // before the error is shown.
                if (progressWindow != null)
                {
                    progressWindow.Close();
                }

                IsRootEnabled = true;

                if (Application.Current.MainWindow != null)
                {
                    Application.Current.MainWindow.IsEnabled = true;
                }

                _logger.WriteLog(
                    "RemoveWatermarkBtn Error: " + ex);

                WpfMessageBox.Show(
                    "Error while removing watermarks:\n\n" +
                    ex.Message,
                    ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// A password counts as correct when the PDF opens with it and has at least one page; a
        /// wrong password makes the open throw, which gives false. Non-PDF extensions always give
        /// false. IsPasswordProtected never flags them, so they never reach the password loop.
        /// </summary>
        private bool ValidatePassword(string filePath, string password)
        {
            try
            {
                _logger.WriteLog("File in valid password  ");
                var extension = Path.GetExtension(filePath).ToLowerInvariant();

                switch (extension)
                {
                    case ".pdf":
                        // Document here is Aspose.Pdf.Document, brought in by the Aspose.Pdf using
                        // directive.
                        using (var pdfDoc = new Document(filePath, password))
                        {
                            return pdfDoc.Pages.Count > 0;
                        }

                    default:
                        return false;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Tries to open the PDF without a password and decides from the exception text. A message
        /// containing "password" or "encrypted", in any case, means protected. Any other open
        /// failure gives false, and the later IsValidFile open reports the file as invalid. Non-PDF
        /// files are never protected.
        /// </summary>
        private bool IsPasswordProtected(string filePath)
        {
            try
            {
                _logger.WriteLog("File in ispassword protective file  ");
                var extension = Path.GetExtension(filePath).ToLowerInvariant();

                switch (extension)
                {
                    case ".pdf":
                        try
                        {
                            // A successful open means no password is needed; the document is
                            // disposed straight away.
                            using var pdf = new Aspose.Pdf.Document(filePath);
                            return false;
                        }
                        catch (Exception ex)
                        {
                            if (
                                ex.Message.Contains("password", StringComparison.OrdinalIgnoreCase) ||
                                ex.Message.Contains("encrypted", StringComparison.OrdinalIgnoreCase) ||
                                ex.Message.Contains("invalid password", StringComparison.OrdinalIgnoreCase))
                            {
                                return true;
                            }

                            _logger.WriteLog(
                                "PDF password check failed: " + filePath + " : " + ex.Message);

                            return false;
                        }
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog($"Password detection error: {filePath} : {ex}");
                return false;
            }
        }
        /// <summary>
        /// Clears the set and adds every checked type's extension in lower case. FileTypeItem
        /// extensions carry no leading dot ("PDF"), so this gives the same "pdf" form that
        /// ToggleExtension stores.
        /// </summary>
        private void SyncSelectedExtensions()
        {
            try
            {
                _selectedExtensions.Clear();

                foreach (var f in FileTypes)
                {
                    if (f.IsSelected)
                    {
                        _selectedExtensions.Add(f.Extension.ToLowerInvariant());
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in SyncSelectedExtensions: " + ex.Message);
            }
        }
        /// <summary>
        /// Enumerates the chosen folder and all its subfolders, caps the file count by tier, then
        /// runs each file through ProcessSingleFileAsync. The cap counts every file found, before
        /// extension filtering. For example, a Demo folder with 25 text files followed by 5 PDFs
        /// keeps the first 20 in enumeration order and may load no PDF at all.
        /// </summary>
        private async void AddFolder()
        {
            try
            {
                SyncSelectedExtensions();

                if (_selectedExtensions == null || _selectedExtensions.Count == 0)
                {
                    WpfMessageBox.Show(
                        "Please select at least one file extension.",
                        ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);

                    return;
                }

                using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    // Cancel returns here. The finally block still runs, but HideLoader and
                    // IsRootEnabled have nothing to undo.
                    if (dialog.ShowDialog() != WinFormsDialogResult.OK)
                        return;

                    // ToList forces the full recursive walk now. A subfolder the user cannot read
                    // throws UnauthorizedAccessException before anything is loaded, and that
                    // exception is caught below with its own warning.
                    var files =
                        Directory.EnumerateFiles(
                            dialog.SelectedPath,
                            "*.*",
                            SearchOption.AllDirectories)
                        .ToList();

                    if (files.Count == 0)
                    {
                        WpfMessageBox.Show(
                            "No files found in selected folder.",
                            ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);

                        return;
                    }
                    // Professional allows 50 files per folder and every other tier 20; the warning
                    // states the total found and how many will be loaded.
                    int maxFiles =
                        m_ToolVersion == LicenseApi.ToolVersion.Professional
                        ? 50
                        : 20;

                    if (files.Count > maxFiles)
                    {
                        WpfMessageBox.Show(
                            $"Selected folder contains {files.Count} files. Only the first {maxFiles} files will be loaded.",
                            ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);

                        files = files.Take(maxFiles).ToList();
                    }
                    IsRootEnabled = false;
                    ShowLoader("Loading Folder Files...");

                    await Task.Yield();

                    foreach (var file in files)
                    {
                        FileItem? item = null;

                        // This per-file catch keeps the loop going if one file throws, so the
                        // remaining files are still processed.
                        try
                        {
                            item = await ProcessSingleFileAsync(file);
                        }
                        catch (Exception ex)
                        {
                            _logger.WriteLog(
                                $"Error processing file '{file}': {ex}");

                            continue;
                        }

                        if (item == null)
                            continue;

                        bool alreadyExists =
                            SelectedFiles.Any(x =>
                                string.Equals(
                                    x.FilePath,
                                    item.FilePath,
                                    StringComparison.OrdinalIgnoreCase));

                        if (alreadyExists)
                        {
                            continue;
                        }

                        // Unlike AddFiles, each file is added as soon as it passes, so the list
                        // grows while the folder is still loading.
                        SelectedFiles.Add(item);

                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                _logger.WriteLog(
                    "Access denied in AddFolder: " + ex);

                WpfMessageBox.Show(
                    "Some folders could not be accessed because of permission restrictions.",
                    ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                _logger.WriteLog(
                    "Error in AddFolder: " + ex);
            }
            finally
            {
                HideLoader();
                IsRootEnabled = true;
            }
        }

        /// <summary>
        /// Optional callbacks set by the view. OpenWaterMarkRemoverPage calls them through the
        /// null-conditional operator, so leaving them unset is allowed.
        /// </summary>
        public Action ShowOverlay { get; set; }
        public Action HideOverlay { get; set; }

        /// <summary>
        /// Opens the page that createPage makes for the chosen files and the output folder: the
        /// remover page or the watermark editor.
        /// </summary>
        private async void OpenWaterMarkRemoverPage(Func<ObservableCollection<FileItem>, string, System.Windows.Controls.UserControl> createPage)
        {
            if (SelectedFiles == null || SelectedFiles.Count == 0)
            {
                WpfMessageBox.Show("Please select at least one file to continue.", ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The query is lazy. Take(5) for non-Professional tiers applies to the checked files
            // in list order, before ToList copies them.
            var selectedFiles = SelectedFiles.Where(x => x != null && x.IsSelected);
            if (m_ToolVersion != LicenseApi.ToolVersion.Professional)
            {
                selectedFiles = selectedFiles.Take(5);

            }
            // The page gets its own collection holding the same FileItem objects, so later
            // removals from SelectedFiles do not change the page's list.
            var filesToOpen = new ObservableCollection<FileItem>(selectedFiles.ToList());
            if (filesToOpen.Count == 0)
            {
                WpfMessageBox.Show("Please select at least one file to continue.", ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (string.IsNullOrWhiteSpace(OutputFolder))
            {
                WpfMessageBox.Show("Please select destination path to continue.", ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Demo shows a notice and continues. Expired shows a notice and stops. Professional
            // and any other tier go straight on.
            if (m_ToolVersion == LicenseApi.ToolVersion.Demo)
            {
                WpfMessageBox.Show("The Demo version allows you to process up to 5 files. Exported files will include watermark.\n\nUpgrade to the Professional version to unlock full access.", "Solrevo PDF Watermark Remover", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (m_ToolVersion == LicenseApi.ToolVersion.Expired)
            {
                WpfMessageBox.Show("Your Solrevo Demo version has expired.\n\nUpgrade to the Professional version to continue using all features without limitations.", "Solrevo PDF Watermark Remover", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            ShowOverlay?.Invoke();
            try
            {
                // Awaiting InvokeAsync returns after the lambda has run, and an exception thrown
                // inside the lambda comes back through the await into the catch below.
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {

                    var main =
                        Application.Current.Windows
                            .OfType<ProgramMainWindow>()
                            .FirstOrDefault();

                    // Reuses an open ProgramMainWindow, restoring and showing it if needed.
                    // Otherwise it creates one and hooks WindowCloseHelper.Window_Closing to its
                    // Closing event.
                    if (main == null)
                    {
                        main = new ProgramMainWindow();
                        main.Closing += WindowCloseHelper.Window_Closing;
                        main.Show();
                    }
                    else
                    {
                        if (main.WindowState == WindowState.Minimized)
                        {
                            main.WindowState = WindowState.Normal;
                        }

                        if (!main.IsVisible)
                        {
                            main.Show();
                        }
                    }
                    main.OpenPage(createPage(filesToOpen, OutputFolder));

                    main.Activate();
                    // Setting Topmost on and then off brings the window in front of others without
                    // leaving it pinned on top.
                    main.Topmost = true;
                    main.Topmost = false;

                    main.Focus();
                });
                // Returning inside the try still runs the finally, so HideOverlay is called on
                // success, on error and on this path alike.
                return;
            }
            catch (Exception ex)
            {
                WpfMessageBox.Show("Error opening Watermark Editor: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                _logger.WriteLog("Error in OpenWaterMarkPage: " + ex);
            }
            finally
            {
                HideOverlay?.Invoke();
            }
        }

        /// <summary>
        /// Yes starts application shutdown and returns true. Any other answer returns false, so the
        /// caller can keep the window open.
        /// </summary>
        public bool CloseWarning()
        {
            var result = WpfMessageBox.Show("Are you sure you want to exit?", ApplicationConfig.GetObject.GetToolObject().GetToolName(), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Information);
            if (result == System.Windows.MessageBoxResult.Yes)
            {
                Application.Current.Shutdown();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds an OpenFileDialog filter from _selectedExtensions. For example, {"pdf"} gives
        /// "Supported Files (*.pdf)|*.pdf|All Files (*.*)|*.*". With several extensions, the
        /// patterns are joined with semicolons in the HashSet's enumeration order. An empty set
        /// gives All Files only, though AddFiles returns before calling this when the set is empty.
        /// </summary>
        private string BuildFilter()
        {
            if (_selectedExtensions.Count == 0)
                return "All Files (*.*)|*.*";

            var patterns = _selectedExtensions.Select(e => "*." + e).ToArray();

            var joined = string.Join(";", patterns);

            return $"Supported Files ({joined})|{joined}|All Files (*.*)|*.*";
        }
    }
}
