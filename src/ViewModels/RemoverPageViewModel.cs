/*
 * Backs a WPF page that removes watermarks from a set of chosen PDFs with Aspose.Pdf.
 * LoadImagesAsync adds one text entry per readable file and streams each distinct embedded image
 * into Images as a preview, after writing it to a temporary folder. Ticking a preview keeps
 * SelectedImages in step through each item's change event. RemoveAsync turns the ticked previews
 * into per-PDF content keys, then opens each PDF again. Depending on the mode, it clears watermark
 * artifacts and rotated text, hides every image placement with a chosen key, adds a demo stamp
 * unless the licence is activated, and saves into a new timestamped folder.
 */
using Aspose.Pdf;
using Aspose.Pdf.Text;
using CommunityToolkit.Mvvm.Input;
using DocumentOprations.Models;
using Document_Viewer.Models;
using Document_Viewer.Services;
using Document_Viewer.Views;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using LicenseApi;
using System.Windows.Input;


namespace Document_Viewer.ViewModels
{
    /// <summary>
    /// Every public collection is an ObservableCollection bound by the page. The count properties
    /// are plain getters that raise nothing, so each method that changes a collection raises the
    /// matching count name by hand.
    /// </summary>
    public sealed class RemoverPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Keeps the caller's collection instance rather than a copy, so files added to it later
        /// are seen by loading and removal. A null argument becomes an empty collection.
        /// </summary>
        private readonly ObservableCollection<FileItem> _selectedFiles;
        private readonly string _outputFolder;
        /// <summary>
        /// Maps each preview to the path of the PDF it came from. Loading fills it, and
        /// FindPdfPathForSelectedImage reads it before trying its name fallback, so removing a
        /// preview must also drop its entry here.
        /// </summary>
        private readonly Dictionary<PdfImageItem, string> _imageSourceMap = new();
        private PdfImageItem _selectedImage;
        /// <summary>
        /// Keys are full PDF paths, compared ignoring case, and each set holds the
        /// CreateImageUniqueKey values of the images chosen in that PDF. RemoveAsync replaces it at
        /// the start of each run and BuildSelectedImageMetadataMapAsync fills it.
        /// </summary>
        private Dictionary<string, HashSet<string>> _selectedImageMetadataMap = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The per-load folder that preview files are written to. Its parent is the shared base
        /// temp folder, which DeleteImageExtractionFolder removes whole.
        /// </summary>
        private string _imageExtractionFolder;
        /// <summary>
        /// Set to true only after a load finishes. While it is true, LoadImagesAsync returns at
        /// once.
        /// </summary>
        private bool _imagesLoaded;
        private bool _isLoading;
        private bool _isRemoving;
        private readonly LogGenerator logger;
        /// <summary>
        /// A new source is created for each RemoveAsync run, and a cancel from the progress window
        /// triggers it.
        /// </summary>
        private CancellationTokenSource _removeCancellationTokenSource;
        private LicenseController m_licenseController = null;
        /// <summary>
        /// Licence state, read in the constructor and again by RefreshLicenseStatus. RemoveAsync
        /// stops on ProfessionalExpired and adds the demo stamp for any state other than
        /// ProfessionalActivated.
        /// </summary>
        private ToolVersion m_ToolVersion;
        string _toolversion;
        public ICommand BackToHomeCommand { get; }
        public ICommand RemoveImageAndTextWaterMarkCommand { get; }
        public ObservableCollection<PdfImageItem> Images { get; } = new ObservableCollection<PdfImageItem>();

        public ObservableCollection<PdfImageItem> SelectedImages { get; } =
            new ObservableCollection<PdfImageItem>();
        public ObservableCollection<PdfTextItem> TextItems { get; } = new ObservableCollection<PdfTextItem>();
        public ObservableCollection<PdfTextItem> SelectedTextItems { get; } = new ObservableCollection<PdfTextItem>();

        /// <summary>
        /// Both is the starting mode, so by default a run needs at least one selected image.
        /// </summary>
        private RemovalMode _selectedRemovalMode = RemovalMode.Both;

        /// <summary>
        /// Everything after the logger sits in one try. If a step throws, the assignments after it
        /// are skipped, so the commands and _selectedFiles can stay null. LoadImagesAsync and
        /// RemoveAsync both check _selectedFiles for null.
        /// </summary>
        public RemoverPageViewModel(ObservableCollection<FileItem> selectedFiles, string outputFolder)
        {
            // The logger comes first, so the catch below can log a failing licence lookup.
            logger = new LogGenerator("WaterMarkRemover");
            try
            {
                m_licenseController = new LicenseController(ApplicationConfig.GetObject.GetToolObject().GetToolIndex(), ApplicationConfig.GetObject.GetToolObject().GetToolName());
                // The handler is attached before the first status read, so any licence change
                // raised afterwards re-reads m_ToolVersion through RefreshLicenseStatus.
                LicenseStateNotifier.LicenseChanged += RefreshLicenseStatus;
                m_ToolVersion = m_licenseController.GetLicenceStatus(15);
                _selectedFiles = selectedFiles ?? new ObservableCollection<FileItem>();
                _outputFolder = outputFolder ?? string.Empty;
                RemoveImageAndTextWaterMarkCommand = new RelayCommand(RemoveAsync);
                BackToHomeCommand = new RelayCommand(BackToHome);
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.ToString(), 110, ".ctor");
            }
        }
        /// <summary>
        /// Version text bound by the page; RefreshLicenseStatus fills it.
        /// </summary>
        public string toolversion
        {
            get { return _toolversion; }
            set
            {
                _toolversion = value;
                OnPropertyChanged("toolversion");
            }
        }

        public PdfImageItem SelectedImage
        {
            get => _selectedImage;
            set
            {
                // Assigning the same instance again raises no notification, so the preview isn't
                // refreshed needlessly.
                if (ReferenceEquals(_selectedImage, value)) return;
                _selectedImage = value;
                OnPropertyChanged(nameof(SelectedImage));
            }
        }

        /// <summary>
        /// The three Is...Mode flags are derived from this single value, so every change must
        /// notify all three to keep the radio buttons in step.
        /// </summary>
        public RemovalMode SelectedRemovalMode
        {
            get => _selectedRemovalMode;
            set
            {
                _selectedRemovalMode = value;
                OnPropertyChanged(nameof(SelectedRemovalMode));
                OnPropertyChanged(nameof(IsImageWatermarkMode));
                OnPropertyChanged(nameof(IsTextWatermarkMode));
                OnPropertyChanged(nameof(IsBothWatermarkMode));
            }
        }
        public bool IsImageWatermarkMode
        {
            get => SelectedRemovalMode == RemovalMode.Image;
            // Setting false is ignored, so a radio button being unchecked never changes the mode;
            // only the button being checked does.
            set { if (value) SelectedRemovalMode = RemovalMode.Image; }
        }
        public bool IsTextWatermarkMode
        {
            get => SelectedRemovalMode == RemovalMode.Text;
            set { if (value) SelectedRemovalMode = RemovalMode.Text; }
        }
        public bool IsBothWatermarkMode
        {
            get => SelectedRemovalMode == RemovalMode.Both;
            set { if (value) SelectedRemovalMode = RemovalMode.Both; }
        }

        /// <summary>
        /// Each count is computed on read and raises no change of its own. Code that changes
        /// Images, SelectedImages, TextItems or SelectedTextItems raises these names explicitly.
        /// </summary>
        public int ImageCount => Images.Count;

        public int SelectedImageCount => SelectedImages.Count;

        public int TextCount => TextItems.Count;

        public int SelectedTextCount => SelectedTextItems.Count;

        /// <summary>
        /// Private setter with an equality guard, so the bound busy state only changes when the
        /// value actually changes.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            private set
            {
                if (_isLoading == value)
                    return;
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Bound busy flag for removal. RemoveAsync sets it once a run begins, and its outermost
        /// finally clears it.
        /// </summary>
        public bool IsRemoving
        {
            get => _isRemoving;
            private set
            {
                if (_isRemoving == value)
                    return;
                _isRemoving = value;
                OnPropertyChanged(nameof(IsRemoving));
            }
        }

        /// <summary>
        /// The getter is false for an empty list, so the select-all box is not shown ticked when
        /// there is nothing to select. The setter does nothing on an empty list. Otherwise it gives
        /// every image the new IsSelected value and updates SelectedImages directly. The Contains
        /// check keeps an image in the list at most once, even if Image_PropertyChanged has already
        /// added it.
        /// </summary>
        public bool AreAllImagesSelected
        {
            get => Images.Count > 0 && Images.All(x => x.IsSelected);
            set
            {
                if (Images.Count == 0) return;
                foreach (var image in Images)
                {
                    image.IsSelected = value;
                    if (value)
                    {
                        if (!SelectedImages.Contains(image))
                            SelectedImages.Add(image);
                    }
                    else
                    {
                        SelectedImages.Remove(image);
                    }
                }
                OnPropertyChanged(nameof(AreAllImagesSelected));
                OnPropertyChanged(nameof(SelectedImageCount));
            }
        }


        /// <summary>
        /// Attached to each preview during loading, so ticking an item from any view keeps
        /// SelectedImages in step with its IsSelected value. Changes to other properties are
        /// ignored.
        /// </summary>
        private void Image_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(PdfImageItem.IsSelected)) return;
            if (sender is not PdfImageItem image) return;
            if (image.IsSelected)
            {
                if (!SelectedImages.Contains(image))
                    SelectedImages.Add(image);
            }
            else
            {
                SelectedImages.Remove(image);
            }
            OnPropertyChanged(nameof(SelectedImageCount));
            OnPropertyChanged(nameof(AreAllImagesSelected));
        }

        /// <summary>
        /// Fills TextItems first, then streams previews into Images one page at a time, so they
        /// appear while reading goes on. Returns at once if a load has finished or is running, or
        /// if no files were given. Cancellation is logged and rethrown, and _imagesLoaded stays
        /// false so a later call can load again. Any other error is logged and swallowed, and the
        /// previews added so far stay.
        /// </summary>
        public async Task LoadImagesAsync(CancellationToken cancellationToken = default)
        {
            if (_imagesLoaded || IsLoading) return;
            if (_selectedFiles == null || _selectedFiles.Count == 0)
            {
                return;
            }
            try
            {
                IsLoading = true;
                // Everything is cleared first, so counts and maps never mix the results of two
                // loads.
                Images.Clear();
                SelectedImages.Clear();
                SelectedImage = null;
                TextItems.Clear();
                SelectedTextItems.Clear();
                _imageSourceMap.Clear();
                _selectedImageMetadataMap.Clear();
                OnPropertyChanged(nameof(ImageCount));
                OnPropertyChanged(nameof(SelectedImageCount));
                OnPropertyChanged(nameof(TextCount));
                OnPropertyChanged(nameof(SelectedTextCount));
                // Adds one text entry, with an empty ContentToRemove, per file that exists on
                // disk. Null entries and blank or missing paths are skipped, the same way
                // extraction skips them.
                foreach (var file in _selectedFiles)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (file == null)
                        continue;
                    if (string.IsNullOrWhiteSpace(file.FilePath))
                    {
                        continue;
                    }
                    if (!File.Exists(file.FilePath))
                    {
                        continue;
                    }
                    TextItems.Add(new PdfTextItem
                    {
                        PdfPath = file.FilePath,
                        FileName = Path.GetFileName(file.FilePath),
                        ContentToRemove = string.Empty,
                        IsSelected = false
                    });
                }
                OnPropertyChanged(nameof(TextCount));
                // The folder must exist before streaming starts, because each preview is written
                // into it. A failure here is rethrown, so the general catch below ends the load
                // with _imagesLoaded false.
                CreateImageExtractionFolder();
                await foreach (var image in ExtractImagesStreamAsync(_selectedFiles, cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (image == null)
                        continue;
                    Images.Add(image);
                    // Detaching before attaching leaves exactly one handler on an item, even if
                    // the same item arrives twice.
                    image.PropertyChanged -= Image_PropertyChanged;
                    image.PropertyChanged += Image_PropertyChanged;
                    // The map lets FindPdfPathForSelectedImage find a preview's PDF without
                    // relying on a name prefix. A preview whose name matches no chosen file gets
                    // no entry.
                    string pdfPath = GetPdfPathFromImageFileName(image);
                    if (!string.IsNullOrWhiteSpace(pdfPath))
                    {
                        _imageSourceMap[image] = pdfPath;
                    }
                    OnPropertyChanged(nameof(ImageCount));
                    // The first preview to arrive becomes the one shown.
                    if (Images.Count == 1)
                    {
                        SelectedImage = image;
                    }
                }
                _imagesLoaded = true;
            }
            catch (OperationCanceledException ex)
            {
                logger.WriteLog(ex.ToString(), 424, nameof(LoadImagesAsync));
                throw;
            }
            catch (Exception ex)
            {
                _imagesLoaded = false;
                logger.WriteLog(ex.ToString(), 430, nameof(LoadImagesAsync));
            }
            finally
            {
                IsLoading = false;
            }
        }



        /// <summary>
        /// Deletes the parent of the extraction folder, which is the shared base temp folder. Every
        /// Images_ folder under it goes too, not only this instance's. The field is cleared only
        /// when the delete succeeds; errors are logged.
        /// </summary>
        private void DeleteImageExtractionFolder()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_imageExtractionFolder))
                    return;
                string parentFolder = Path.GetDirectoryName(_imageExtractionFolder);
                if (!string.IsNullOrWhiteSpace(parentFolder) &&
                    Directory.Exists(parentFolder))
                {
                    Directory.Delete(parentFolder, recursive: true);
                }
                _imageExtractionFolder = null;
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    "Error deleting image extraction folder: " + ex,
                    469, nameof(DeleteImageExtractionFolder));
            }
        }

        /// <summary>
        /// A preview's FileName is "&lt;pdf name&gt;_P&lt;page&gt;_Img&lt;n&gt;.jpg". Returns the chosen file
        /// whose name without extension is exactly "&lt;pdf name&gt;", or string.Empty.
        /// </summary>
        private string GetPdfPathFromImageFileName(PdfImageItem image)
        {
            if (string.IsNullOrWhiteSpace(image?.FileName))
                return string.Empty;
            // The greedy capture takes everything before the last _P<digits>_Img<digits>. For
            // example, "My_P1_Img1_P3_Img2" gives "My_P1_Img1".
            Match match = Regex.Match(
                Path.GetFileNameWithoutExtension(image.FileName), @"^(.*)_P\d+_Img\d+$");
            if (!match.Success)
                return string.Empty;
            // This comparison is ordinal and case-sensitive, unlike the case-insensitive prefix
            // fallback in FindPdfPathForSelectedImage.
            return _selectedFiles.FirstOrDefault(x => x != null &&
                    !string.IsNullOrWhiteSpace(x.FilePath) &&
                    string.Equals(Path.GetFileNameWithoutExtension(x.FilePath), match.Groups[1].Value, StringComparison.Ordinal))
                ?.FilePath ?? string.Empty;
        }

        /// <summary>
        /// Opens a chosen PDF with the password the home page collected for it, as
        /// PdfWatermarkRemover does; a blank password counts as none.
        /// </summary>
        private Document OpenDocument(string pdfPath)
        {
            // Files are matched by full path, ignoring case, so a relative path and an absolute
            // path to the same file find the same password.
            string password = _selectedFiles
                .FirstOrDefault(x => x != null &&
                    !string.IsNullOrWhiteSpace(x.FilePath) &&
                    string.Equals(Path.GetFullPath(x.FilePath), Path.GetFullPath(pdfPath), StringComparison.OrdinalIgnoreCase))
                ?.Password;
            return string.IsNullOrWhiteSpace(password) ? new Document(pdfPath) : new Document(pdfPath, password);
        }


        /// <summary>
        /// Opens each PDF on a worker thread and reads each page's image placements in read-only
        /// mode. Each distinct image is written to the extraction folder before its preview is
        /// yielded. Distinctness is judged per PDF by content key, so an image whose bytes repeat
        /// on several pages is shown once. Removal later hides every placement with those bytes.
        /// </summary>
        private async IAsyncEnumerable<PdfImageItem> ExtractImagesStreamAsync(
                                IEnumerable<FileItem> fileItems,
                                [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // Counts accepted previews across all files and is stored as ImageNumber. It is not
            // reset between files.
            int globalImageNumber = 0;
            foreach (var file in fileItems)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (file == null)
                    continue;
                if (string.IsNullOrWhiteSpace(file.FilePath))
                {
                    continue;
                }
                if (!File.Exists(file.FilePath))
                {
                    continue;
                }
                string pdfPath = file.FilePath;
                string pdfFileNameWithoutExt = Path.GetFileNameWithoutExtension(pdfPath);
                // The content keys already shown for this PDF. A new set is made for each file, so
                // the same image in two PDFs gives two previews.
                var uniqueImageHashes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                Document openedDocument;
                try
                {
                    // The filter keeps cancellation out of the skip, so a cancel still ends the
                    // whole enumeration.
                    openedDocument = await Task.Run(
                            () => OpenDocument(pdfPath),
                            cancellationToken);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    // A PDF that can't be opened is logged and skipped; the later files are still
                    // read.
                    logger.WriteLog(ex.ToString(), 532, nameof(ExtractImagesStreamAsync));
                    continue;
                }
                // The document is disposed when this file's iteration ends, including when the
                // consumer stops the enumeration early.
                using var document = openedDocument;
                int pageCount = document.Pages.Count;
                for (int pageNumber = 1;
                     pageNumber <= pageCount;
                     pageNumber++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Page reading runs on a worker thread. Each page's task is awaited before the
                    // next begins, so uniqueImageHashes and globalImageNumber are never touched by
                    // two tasks at once.
                    var items = await Task.Run(async () =>
                    {
                        var local = new List<PdfImageItem>();
                        var page = document.Pages[pageNumber];
                        if (page == null)
                            return local;
                        var absorber = new ImagePlacementAbsorber
                        {
                            IsReadOnlyMode = true
                        };
                        page.Accept(absorber);
                        var placements = absorber.ImagePlacements.Where(x => x != null).ToArray();
                        int pageImageNumber = 0;
                        foreach (var placement in placements)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            if (placement?.Image == null)
                                continue;
                            // The count goes up before the key and duplicate checks, so a skipped
                            // repeat still uses up its number. For example, if the first placement
                            // repeats an earlier image, the second placement is still named _Img2.
                            pageImageNumber++;
                            string imageHash = CreateImageUniqueKey(pdfPath, placement.Image);
                            if (string.IsNullOrWhiteSpace(imageHash))
                                continue;
                            // HashSet.Add returns false for a key already seen in this PDF, so
                            // repeats get no preview.
                            if (!uniqueImageHashes.Add(imageHash))
                                continue;
                            globalImageNumber++;
                            // Example: page 3, second placement of "Report.pdf" gives
                            // "Report_P3_Img2.jpg". GetImageIndexFromFileName,
                            // GetPdfPathFromImageFileName and FindPdfPathForSelectedImage parse
                            // this pattern, so they must change together with it.
                            string fileName = $"{pdfFileNameWithoutExt}_P{pageNumber}_Img{pageImageNumber}.jpg";
                            string imagePath = Path.Combine(this._imageExtractionFolder, fileName);
                            try
                            {
                                // The image is saved to memory first and then written to disk
                                // asynchronously. FileMode.Create overwrites any file with the
                                // same name.
                                using (var ms = new MemoryStream())
                                {
                                    placement.Image.Save(ms);
                                    ms.Position = 0;
                                    using var fs = new FileStream(
                                        imagePath,
                                        FileMode.Create,
                                        FileAccess.Write,
                                        FileShare.None,
                                        4096,
                                        useAsync: true);
                                    await ms.CopyToAsync(fs, cancellationToken);
                                    await fs.FlushAsync(cancellationToken);
                                }
                                System.Windows.Media.Imaging.BitmapImage bitmap;
                                using (var stream = File.OpenRead(imagePath))
                                {
                                    bitmap = new System.Windows.Media.Imaging.BitmapImage();
                                    bitmap.BeginInit();
                                    // OnLoad reads the whole image during EndInit, so the stream
                                    // can close and the file can be deleted later while the
                                    // preview keeps showing. Freeze lets the bitmap be used on the
                                    // UI thread even though it was built inside Task.Run.
                                    bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                                    bitmap.StreamSource = stream;
                                    bitmap.EndInit();
                                    bitmap.Freeze();
                                }
                                local.Add(new PdfImageItem
                                {
                                    ImagePath = imagePath,
                                    ImageSource = bitmap,
                                    FileName = fileName,
                                    PageNumber = pageNumber,
                                    ImageNumber = globalImageNumber,
                                    IsSelected = false
                                });
                            }
                            catch
                            {
                                // On any failure the half-written file is removed and the key is
                                // forgotten, so the same image can still become a preview if it
                                // appears again later in this PDF.
                                if (File.Exists(imagePath))
                                {
                                    try { File.Delete(imagePath); } catch { }
                                }
                                uniqueImageHashes.Remove(imageHash);
                            }
                        }
                        // Releases the page's cached resources once its placements are done.
                        page.FreeMemory();
                        return local;
                    }, cancellationToken);

                    // A page's previews are yielded only after its task completes, so Images grows
                    // one page's batch at a time.
                    foreach (var item in items)
                    {
                        yield return item;
                    }
                    // Yielding every second page lets queued UI work run between pages during long
                    // files.
                    if (pageNumber % 2 == 0)
                        await Task.Yield();
                }
                // Releases the document's cached resources before the using disposes it.
                document.FreeMemory();
            }
        }


        /// <summary>
        /// Only sets IsSelected; SelectedImages follows through Image_PropertyChanged. Ticking
        /// makes the item the shown preview. Unticking the shown one moves the preview to the last
        /// other selected item, else to the first other image, else to null. For example, with A
        /// and B selected and B shown, unticking B shows A. Items not in Images are ignored.
        /// </summary>
        public void ToggleImageSelection(PdfImageItem image, bool isSelected)
        {
            try
            {
                if (image == null || !Images.Contains(image))
                    return;
                image.IsSelected = isSelected;
                if (isSelected)
                {
                    SelectedImage = image;
                }
                else if (SelectedImage == image)
                {
                    SelectedImage = SelectedImages.LastOrDefault(x => x != image) ?? Images.FirstOrDefault(x => x != image);
                }
                OnPropertyChanged(nameof(SelectedImageCount));
                OnPropertyChanged(nameof(AreAllImagesSelected));
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.ToString(), 777, nameof(ToggleImageSelection));
            }
        }

        /// <summary>
        /// Flips the item's current state, so each click toggles it.
        /// </summary>
        public void SelectImage(PdfImageItem image)
        {
            try
            {
                if (image == null)
                    return;
                if (!Images.Contains(image))
                    return;
                bool newValue = !image.IsSelected;
                ToggleImageSelection(image, newValue);
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.ToString(), 803, nameof(SelectImage));
            }
        }

        /// <summary>
        /// Unlike images, text items have no change handler, so this method keeps SelectedTextItems
        /// in step itself. The Contains check prevents duplicates.
        /// </summary>
        public void ToggleTextSelection(PdfTextItem item, bool isSelected)
        {
            try
            {
                if (item == null)
                    return;
                if (!TextItems.Contains(item))
                    return;
                if (isSelected)
                {
                    if (!SelectedTextItems.Contains(item))
                    {
                        SelectedTextItems.Add(item);
                    }
                    item.IsSelected = true;
                }
                else
                {
                    SelectedTextItems.Remove(item);
                    item.IsSelected = false;
                }
                OnPropertyChanged(nameof(SelectedTextCount));
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.ToString(), 845, nameof(ToggleTextSelection));
            }
        }


        /// <summary>
        /// Runs as an async void command handler, so every exception has to be caught inside; one
        /// that escaped would go to the dispatcher.
        /// </summary>
        public async void RemoveAsync()
        {
            // Repeated clicks during a run are ignored. IsRemoving is set before the checks, so a
            // click while the selected images are still being mapped starts no second run; the
            // outer finally clears it on every path.
            if (IsRemoving) return;
            ProgressWindow progressWindow = null;
            // The previous run's source is disposed before a new one replaces it.
            _removeCancellationTokenSource?.Dispose();
            _removeCancellationTokenSource = new CancellationTokenSource();
            var token = _removeCancellationTokenSource.Token;
            // The progress window is owned by the program main window if one is open, and by the
            // application's main window otherwise.
            var parentWindow = Application.Current.Windows
                                .OfType<ProgramMainWindow>()
                                .FirstOrDefault()
                                ?? Application.Current.MainWindow;
            IsRemoving = true;
            try
            {
                // The checks below return before the inner try, so a blocked run leaves the
                // extraction folder in place. It is deleted only once processing has started.
                if (m_ToolVersion == ToolVersion.ProfessionalExpired)
                {
                    MessageBox.Show(
                        "Your Solrevo Demo version has expired.\n\nUpgrade to the Professional version to continue using all features without limitations.",
                        "Solrevo PDF Watermark Remover",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                        );
                    return;
                }
                if (string.IsNullOrWhiteSpace(_outputFolder))
                {
                    MessageBox.Show("Output folder is not configured.", "Remove Watermark",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                if (_selectedFiles == null || _selectedFiles.Count == 0)
                {
                    MessageBox.Show("No PDF files selected to process.", "Remove Watermark",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // A new map for each run, so keys from an earlier run never carry over.
                _selectedImageMetadataMap =
                    new Dictionary<string, HashSet<string>>(
                        StringComparer.OrdinalIgnoreCase);
                if (SelectedImages != null && SelectedImages.Count > 0)
                {
                    token.ThrowIfCancellationRequested();
                    await BuildSelectedImageMetadataMapAsync(token);
                }
                // Both counts as image removal, so Text is the only mode that can run with no
                // image selected.
                bool requiresImageRemoval =
                    SelectedRemovalMode == RemovalMode.Image || SelectedRemovalMode == RemovalMode.Both;
                if (requiresImageRemoval &&
                    (_selectedImageMetadataMap == null ||
                     _selectedImageMetadataMap.Count == 0))
                {
                    MessageBox.Show("Please select at least one image watermark to proceed.", ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                string outputFolder = this._outputFolder;
                progressWindow = new ProgressWindow(outputFolder)
                {
                    Owner = parentWindow,
                    ShowInTaskbar = false,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                // The main window is disabled and its system menu items greyed for the whole run.
                // The Closed handler below undoes both, so the main window stays locked until the
                // progress window closes.
                if (parentWindow != null)
                {
                    parentWindow.IsEnabled = false;
                    DisableWindowButtons(parentWindow);
                }
                progressWindow.Closed += (s, e) =>
                {
                    if (parentWindow != null)
                    {
                        EnableWindowButtons(parentWindow);
                        parentWindow.IsEnabled = true;
                        parentWindow.Activate();
                    }
                };
                // A cancel in the progress window triggers this run's token, which every loop and
                // worker task checks.
                progressWindow.CancellationToken.Register(_removeCancellationTokenSource.Cancel);
                progressWindow.Show();
                progressWindow.Activate();
                try
                {
                    // Each run writes into a new folder named from the local time to the second,
                    // in the pattern RemovedWatermarks_yyyyMMdd_HHmmss.
                    string removeOutputFolder =
                        Path.Combine(this._outputFolder,
                        $"RemovedWatermarks_{DateTime.Now:yyyyMMdd_HHmmss}");
                    Directory.CreateDirectory(removeOutputFolder);
                    int processedCount = 0;
                    foreach (var file in _selectedFiles)
                    {
                        token.ThrowIfCancellationRequested();
                        if (file == null ||
                             string.IsNullOrWhiteSpace(file.FilePath) ||
                             !File.Exists(file.FilePath))
                        {
                            continue;
                        }
                        // The full path is used because the key map was built with
                        // Path.GetFullPath. A PDF with no selected images simply gets no image
                        // removal.
                        string inputPdf = Path.GetFullPath(file.FilePath);
                        bool hasImages =
                            _selectedImageMetadataMap.TryGetValue(
                            inputPdf,
                            out var selectedImageKeys);
                        string originalName =
                            Path.GetFileNameWithoutExtension(inputPdf);
                        // For example, C:\in\Report.pdf becomes Report_Removed.pdf inside the run
                        // folder.
                        string outputPdf =
                            Path.Combine(
                                removeOutputFolder,
                                originalName + "_Removed.pdf");
                        // Opening, editing and saving run off the UI thread on a freshly opened
                        // document, so nothing from extraction is reused. Text removal runs before
                        // image removal on the same document.
                        Task removal = Task.Run(() =>
                        {
                            using var document = OpenDocument(inputPdf);
                            if (SelectedRemovalMode == RemovalMode.Text || SelectedRemovalMode == RemovalMode.Both)
                            {
                                // Passing null selects the automatic path, which clears watermark
                                // artifacts and rotated text fragments.
                                RemoveTextFromDocument(document,null,token);
                            }

                            if (SelectedRemovalMode == RemovalMode.Image || SelectedRemovalMode == RemovalMode.Both)
                            {
                                if (hasImages &&
                                    selectedImageKeys != null &&
                                    selectedImageKeys.Count > 0)
                                {
                                    RemoveSelectedImagesFromDocument(
                                        document,
                                        inputPdf,
                                        selectedImageKeys,
                                        token);
                                }
                            }
                            // RemoveTextFromDocument swallows its own exceptions, cancellation
                            // included, so this check is what stops a cancelled file from being
                            // stamped and saved.
                            token.ThrowIfCancellationRequested();
                            if (m_ToolVersion != ToolVersion.ProfessionalActivated)
                            {
                                ApplyDemoWatermark(document, token);
                            }
                            document.Save(outputPdf);
                        }, token);
                        // One failing PDF is logged and reported, and the batch goes on with the
                        // next file.
                        try
                        {
                            // Only files that were saved are counted.
                            await removal;
                            processedCount++;
                        }
                        catch (Exception ex) when (ex is not OperationCanceledException)
                        {
                            logger.WriteLog(ex.ToString(), 1047, nameof(RemoveAsync));
                            MessageBox.Show("Could not remove watermarks from " + Path.GetFileName(inputPdf) + ":\n\n" + ex.Message,
                                ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    progressWindow.ShowOutputFolder();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    // The progress window is closed, which enables the main window again.
                    progressWindow.Close();
                    logger.WriteLog(ex.ToString(), 1047, nameof(RemoveAsync));
                    MessageBox.Show("Error while removing watermarks:\n\n" + ex.Message,
                        ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    // Once the progress window is up, this runs after success, failure and
                    // cancellation alike. After a run the preview files are gone, but their
                    // bitmaps were loaded into memory and still show.
                    DeleteImageExtractionFolder();
                }
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation from any step lands here, and closing the progress window
                // re-enables the main window.
                progressWindow?.Close();
                logger.WriteLog(ex.ToString(), 1059, nameof(RemoveAsync));
            }
            catch (Exception ex)
            {
                progressWindow?.Close();
                logger.WriteLog(ex.ToString(), 1064, nameof(RemoveAsync));
            }
            finally
            {
                IsRemoving = false;
            }
        }

        /// <summary>
        /// Turns the selected previews into content keys. It groups them by full PDF path, reopens
        /// each PDF, and counts image placements per page the same way extraction did. It then
        /// matches a preview by page number and _Img index and hashes that placement's image.
        /// Failures, cancellation included, are logged and not rethrown, so the map keeps whatever
        /// keys were added before the failure.
        /// </summary>
        private async Task BuildSelectedImageMetadataMapAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                if (SelectedImages == null || SelectedImages.Count == 0)
                    return;
                var selectedByPdf =
                    new Dictionary<string, List<PdfImageItem>>(
                        StringComparer.OrdinalIgnoreCase);
                foreach (var selectedImage in SelectedImages)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (selectedImage == null)
                        continue;

                    string pdfPath = FindPdfPathForSelectedImage(selectedImage);
                    if (string.IsNullOrWhiteSpace(pdfPath))
                        continue;

                    pdfPath = Path.GetFullPath(pdfPath);

                    // Previews are grouped by PDF, so each PDF is opened once however many of its
                    // previews are selected.
                    if (!selectedByPdf.ContainsKey(pdfPath))
                        selectedByPdf[pdfPath] = new List<PdfImageItem>();

                    selectedByPdf[pdfPath].Add(selectedImage);
                }
                foreach (var pair in selectedByPdf)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    string pdfPath = pair.Key;
                    var selectedImages = pair.Value;
                    // A PDF moved or deleted since loading is skipped and gets no keys.
                    if (!File.Exists(pdfPath))
                        continue;

                    Document openedDocument;
                    try
                    {
                        openedDocument =
                            await Task.Run(
                                () => OpenDocument(pdfPath));
                    }
                    catch (Exception ex)
                    {
                        // A PDF that can't be opened gets no keys; the other PDFs still do.
                        logger.WriteLog(ex.ToString(), 1190, nameof(BuildSelectedImageMetadataMapAsync));
                        continue;
                    }
                    using Document document = openedDocument;
                    for (int pageNumber = 1;
                         pageNumber <= document.Pages.Count;
                         pageNumber++)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var page = document.Pages[pageNumber];
                        if (page == null)
                            continue;
                        var absorber =
                            new ImagePlacementAbsorber
                            {
                                IsReadOnlyMode = true
                            };
                        cancellationToken.ThrowIfCancellationRequested();
                        page.Accept(absorber);
                        var placements =
                            absorber.ImagePlacements
                                    .Where(x => x != null)
                                    .ToArray();
                        cancellationToken.ThrowIfCancellationRequested();
                        int pageImageNumber = 0;
                        for (int index = 0; index < placements.Length; index++)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            var placement = placements[index];
                            if (placement?.Image == null)
                                continue;
                            // This is a 1-based position among the placements with an image, the
                            // same count ExtractImagesStreamAsync wrote into the file name as _Img.
                            int imageIndexOnPage = ++pageImageNumber;
                            cancellationToken.ThrowIfCancellationRequested();
                            // For example, preview "Report_P3_Img2.jpg" on page 3 matches the
                            // second placement with an image on page 3. A name with no parsable
                            // _Img number gives -1 and matches nothing.
                            var selectedImage =selectedImages.FirstOrDefault(x =>
                             x != null &&
                             x.PageNumber == pageNumber &&
                             GetImageIndexFromFileName(
                                 x.FileName) == imageIndexOnPage);
                            cancellationToken.ThrowIfCancellationRequested();
                            if (selectedImage == null)
                                continue;
                            // The key comes from the placement's actual image, so it matches every
                            // placement in this PDF with the same bytes, not only this one.
                            string imageKey =
                                CreateImageUniqueKey(
                                    pdfPath,
                                    placement.Image);
                            cancellationToken.ThrowIfCancellationRequested();
                            if (!_selectedImageMetadataMap.TryGetValue(
                                    pdfPath,
                                    out var selectedKeys))
                            {
                                selectedKeys =
                                    new HashSet<string>(
                                        StringComparer.OrdinalIgnoreCase);
                                _selectedImageMetadataMap[pdfPath] =
                                    selectedKeys;
                                cancellationToken.ThrowIfCancellationRequested();
                            }
                            // Being a set, it stores one key when two selected previews have equal
                            // bytes.
                            selectedKeys.Add(imageKey);
                        }
                        page.FreeMemory();
                    }
                    document.FreeMemory();
                }
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.ToString(), 1255, nameof(BuildSelectedImageMetadataMapAsync));
            }
        }

        /// <summary>
        /// Re-enables the minimize, maximize and close items of the window's system menu. Errors
        /// are ignored.
        /// </summary>
        private void EnableWindowButtons(Window window)
        {
            try
            {
                var helper = new WindowInteropHelper(window);
                IntPtr hMenu = GetSystemMenu(helper.Handle, false);
                EnableMenuItem(hMenu, SC_MINIMIZE, MF_ENABLED);
                EnableMenuItem(hMenu, SC_MAXIMIZE, MF_ENABLED);
                EnableMenuItem(hMenu, SC_CLOSE, MF_ENABLED);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Greys out the same three items while a run is in progress. Errors are logged.
        /// </summary>
        private void DisableWindowButtons(Window window)
        {
            try
            {
                var helper = new WindowInteropHelper(window);
                IntPtr hMenu = GetSystemMenu(helper.Handle, false);
                EnableMenuItem(hMenu, SC_MINIMIZE, MF_GRAYED);
                EnableMenuItem(hMenu, SC_MAXIMIZE, MF_GRAYED);
                EnableMenuItem(hMenu, SC_CLOSE, MF_GRAYED);
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.ToString(), 1333, nameof(DisableWindowButtons));
            }
        }

        /// <summary>
        /// With bRevert false, returns a handle to the window's current system menu for changing,
        /// instead of resetting the menu.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        /// <summary>
        /// These are the system command IDs of the three title-bar actions. MF_BYCOMMAND is zero,
        /// so EnableMenuItem reads them as command IDs and not as positions.
        /// </summary>
        private const uint SC_MINIMIZE = 0xF020;
        private const uint SC_MAXIMIZE = 0xF030;
        private const uint SC_CLOSE = 0xF060;
        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_GRAYED = 0x00000002;
        /// <summary>
        /// MF_ENABLED is zero, so passing it alone re-enables an item.
        /// </summary>
        private const uint MF_ENABLED = 0x00000000;


        /// <summary>
        /// Returns null when nothing matches. An item found in _imageSourceMap resolves to its own
        /// PDF. The fallback, for items with no entry, picks the first file whose name without
        /// extension plus "_P" starts the image name.
        /// </summary>
        private string FindPdfPathForSelectedImage(
                                PdfImageItem selectedImage)
        {
            try
            {
                if (selectedImage == null)
                    return null;
                if (_imageSourceMap.TryGetValue(selectedImage, out string pdfPath))
                {
                    return pdfPath;
                }
                string imageFileName = selectedImage.FileName;
                if (string.IsNullOrWhiteSpace(imageFileName))
                    return null;
                foreach (var fileItem in _selectedFiles)
                {
                    if (fileItem == null)
                        continue;
                    if (string.IsNullOrWhiteSpace(fileItem.FilePath))
                        continue;
                    string pdfFileNameWithoutExt =
                        Path.GetFileNameWithoutExtension(fileItem.FilePath);
                    // For example, "Report_P3_Img2.jpg" matches Report.pdf because it starts with
                    // "Report_P". The first matching file in _selectedFiles order wins.
                    if (imageFileName.StartsWith(
                            pdfFileNameWithoutExt + "_P",
                            StringComparison.OrdinalIgnoreCase))
                    {
                        return fileItem.FilePath;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                // On error the method returns null, so the caller skips that preview.
                logger.WriteLog(ex.ToString(), 1382, nameof(FindPdfPathForSelectedImage));
                return null;
            }
        }

        /// <summary>
        /// The key is the lowercased full path, a "|", then the 64 hex characters of the SHA-256 of
        /// the saved image bytes. Equal images within one PDF share a key, while equal images in
        /// different PDFs don't. Returns an empty string when the image is null or can't be saved;
        /// extraction skips such images.
        /// </summary>
        private static string CreateImageUniqueKey(
                    string pdfPath,
                    XImage image)
        {

            if (image == null)
                return string.Empty;
            try
            {
                using var ms = new MemoryStream();
                image.Save(ms);
                byte[] bytes = ms.ToArray();

                using var sha = SHA256.Create();

                byte[] hash = sha.ComputeHash(bytes);
                return string.Format(CultureInfo.InvariantCulture,"{0}|{1}",Path.GetFullPath(pdfPath).ToLowerInvariant(),Convert.ToHexString(hash));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }



        /// <summary>
        /// Reads the number after the last "_Img". For example, "Report_P3_Img2.jpg" gives
        /// "Report_P3_Img2"; "_Img" starts at index 9, the text from index 13 is "2", and the
        /// result is 2. Returns -1 for a blank name, a missing marker or a non-numeric tail.
        /// </summary>
        private static int GetImageIndexFromFileName(string fileName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    return -1;
                }

                string fileNameWithoutExt =
                    Path.GetFileNameWithoutExtension(fileName);

                int imgIndex =
                    fileNameWithoutExt.LastIndexOf(
                        "_Img",
                        StringComparison.OrdinalIgnoreCase);

                if (imgIndex < 0)
                    return -1;

                // Adding 4 skips the four characters of "_Img".
                string value =
                    fileNameWithoutExt.Substring(imgIndex + 4);

                if (int.TryParse(
                        value,
                        out int imageIndex))
                {
                    return imageIndex;
                }

                return -1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Placements whose content key is selected are hidden on every page. They are collected
        /// first and hidden afterwards, so the placement list is not changed while it is being
        /// scanned. Errors reach the caller, which then does not save the file.
        /// </summary>
        private static void RemoveSelectedImagesFromDocument(
            Document document,
            string pdfPath,
            HashSet<string> selectedImageKeys,CancellationToken cancellationToken = default)
        {
            if (document == null ||
                selectedImageKeys == null ||
                selectedImageKeys.Count == 0)
                return;
            int pageCount = document.Pages.Count;
            try
            {
                for (int pageNumber = 1; pageNumber <= pageCount; pageNumber++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var page = document.Pages[pageNumber];
                    if (page == null)
                        continue;
                    // Write mode is needed so Hide can change the page; the other absorbers in
                    // this class only read.
                    var absorber = new ImagePlacementAbsorber
                    {
                        IsReadOnlyMode = false
                    };
                    page.Accept(absorber);
                    var placements = absorber.ImagePlacements
                        .Where(x => x != null)
                        .ToArray();
                    cancellationToken.ThrowIfCancellationRequested();
                    List<ImagePlacement> placementsToRemove =new List<ImagePlacement>();
                    for (int i = 0; i < placements.Length; i++)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var placement = placements[i];
                        if (placement?.Image == null)
                            continue;

                        // Keys are recomputed from this document's own placements. A placement
                        // matches only when both its bytes and this file's full path agree with
                        // the values used when the selection was built.
                        string imageKey =
                            CreateImageUniqueKey(
                                pdfPath,
                                placement.Image);
                        if (selectedImageKeys.Contains(imageKey))
                        {
                            placementsToRemove.Add(placement);
                        }
                    }
                 
                    foreach (var placement in placementsToRemove)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        placement.Hide();
                    }
                    page.FreeMemory();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// With text given, every match of that text across the document is blanked. With none,
        /// which is how RemoveAsync calls it, each page loses its artifacts of subtype Watermark
        /// and every non-blank text fragment whose rotation is not zero. Errors, cancellation
        /// included, are logged and not rethrown.
        /// </summary>
        private void RemoveTextFromDocument(
           Document document,
           string textToRemove = null,CancellationToken cancellationToken = default)
        {
            try
            {
                if (document == null)
                    return;
                if (!string.IsNullOrWhiteSpace(textToRemove))
                {
                    // The text is trimmed and escaped, so characters such as "." or "(" match
                    // literally even though the search runs in regular-expression mode.
                    string escapedText =
                        Regex.Escape(textToRemove.Trim());
                    var absorber =
                        new TextFragmentAbsorber(
                            escapedText,
                            new TextSearchOptions(true));
                    document.Pages.Accept(absorber);
                    foreach (TextFragment fragment in absorber.TextFragments)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        fragment.Text = string.Empty;
                    }
                    return;
                }
                foreach (Page page in document.Pages)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Artifacts are collected first and deleted afterwards, so the collection
                    // isn't changed while it is being enumerated.
                    var artifactsToDelete = new List<Artifact>();
                    foreach (Artifact artifact in page.Artifacts)
                    {
                        if (artifact.Subtype ==
                            Artifact.ArtifactSubtype.Watermark)
                        {
                            artifactsToDelete.Add(artifact);
                        }
                    }
                    foreach (Artifact artifact in artifactsToDelete)
                    {
                        page.Artifacts.Delete(artifact);
                    }
                    var absorber =
                        new TextFragmentAbsorber();
                    page.Accept(absorber);
                    if (absorber.TextFragments == null ||
                        absorber.TextFragments.Count == 0)
                        continue;
                    var watermarkFragments =
                        new List<TextFragment>();
                    foreach (TextFragment fragment in absorber.TextFragments)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        if (string.IsNullOrWhiteSpace(fragment.Text))
                            continue;

                        // Rotation is the only test, so any rotated text on the page is blanked,
                        // whether it is a watermark or not.
                        bool isRotated =
                            fragment.TextState.Rotation != 0;

                        if (isRotated)
                        {
                            watermarkFragments.Add(fragment);
                        }
                    }
                    foreach (TextFragment fragment in watermarkFragments)
                    {
                        fragment.Text = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.ToString(), 1618, nameof(RemoveTextFromDocument));
            }
        }

        /// <summary>
        /// Removes the ticked previews, or the shown one when none is ticked, along with their
        /// source-map entries and temp files; file errors are ignored. Keys already in
        /// _selectedImageMetadataMap are left alone, since RemoveAsync rebuilds that map anyway.
        /// </summary>
        public void RemoveSelectedPreview()
        {
            try
            {
                List<PdfImageItem> imagesToRemove = SelectedImages.Where(x => x != null).ToList();
                if (imagesToRemove.Count == 0 && SelectedImage != null)
                {
                    imagesToRemove.Add(SelectedImage);
                }

                foreach (PdfImageItem image in imagesToRemove)
                {
                    Images.Remove(image);
                    SelectedImages.Remove(image);
                    _imageSourceMap.Remove(image);
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(image.ImagePath) && File.Exists(image.ImagePath))
                        {
                            File.Delete(image.ImagePath);
                        }
                    }
                    catch { }
                }
                // Any remaining image not in SelectedImages is marked unticked, so the check boxes
                // agree with the list.
                foreach (PdfImageItem image in Images)
                {
                    if (image != null && !SelectedImages.Contains(image))
                    {
                        image.IsSelected = false;
                    }
                }
                // The first remaining preview becomes the shown one, or null when none remain.
                SelectedImage = Images.FirstOrDefault();
                OnPropertyChanged(nameof(ImageCount));
                OnPropertyChanged(nameof(SelectedImageCount));
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.ToString(), 1693, nameof(RemoveSelectedPreview));
            }
        }

        /// <summary>
        /// Deletes each preview's file, logging failures one by one, then clears the image lists
        /// and both maps. TextItems and _imagesLoaded are not reset here.
        /// </summary>
        public void ClearImages()
        {
            try
            {
                foreach (PdfImageItem image in Images)
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(image.ImagePath) && File.Exists(image.ImagePath))
                        {
                            File.Delete(image.ImagePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.WriteLog(ex.ToString(), 1721, nameof(ClearImages));
                    }
                }
                Images.Clear();
                SelectedImages.Clear();
                _imageSourceMap.Clear();
                _selectedImageMetadataMap.Clear();
                SelectedImage = null;
                OnPropertyChanged(nameof(ImageCount));
                OnPropertyChanged(nameof(SelectedImageCount));
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.ToString(), 1744, nameof(ClearImages));
            }
        }
        /// <summary>
        /// Asks for confirmation, then works on the UI thread. It reuses the open program main
        /// window, or creates one if none is open, restores it if minimized, and opens the home
        /// page in it.
        /// </summary>
        private void BackToHome()
        {
            try
            {
                var result = MessageBox.Show(
                    "Are you sure you want to go back to the Home page?",
                    ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question
                );
                if (result != MessageBoxResult.Yes)
                    return;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Reuse the existing main window if there is one.
                    var mainWindow = Application.Current.Windows
                        .OfType<ProgramMainWindow>()
                        .FirstOrDefault();

                    if (mainWindow == null)
                    {
                        mainWindow = new ProgramMainWindow();
                        // A newly created window gets the shared closing handler.
                        mainWindow.Closing += Document_Viewer.Services.WindowCloseHelper.Window_Closing;
                        mainWindow.Show();
                    }
                    else
                    {
                        if (mainWindow.WindowState == WindowState.Minimized)
                        {
                            mainWindow.WindowState = WindowState.Normal;
                        }
                        if (!mainWindow.IsVisible)
                        {
                            mainWindow.Show();
                        }
                    }
                    mainWindow.OpenPage(GetHomeObject.HomeViewObject);
                    mainWindow.Activate();
                    // Turning Topmost on and then off brings the window in front of others without
                    // leaving it pinned on top.
                    mainWindow.Topmost = true;
                    mainWindow.Topmost = false;
                    mainWindow.Focus();
                });
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.Message, 1822, nameof(BackToHome));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name when no name is passed.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Stamps the tool name at the top, middle and bottom of every page,
        /// centered horizontally, in bold dark red at 40% opacity.
        /// </summary>
        private void ApplyDemoWatermark(Document document, CancellationToken cancellationToken)
        {
            // Errors, cancellation included, are logged and not rethrown, so the caller still
            // saves the document.
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                int pageCount = document.Pages.Count;
                cancellationToken.ThrowIfCancellationRequested();
                if (pageCount == 0)
                    return;
                string demoText = ApplicationConfig.GetObject.GetToolObject().GetToolName();
                Font watermarkFont;
                try
                {
                    watermarkFont = FontRepository.FindFont("Helvetica");
                    cancellationToken.ThrowIfCancellationRequested();
                }
                catch
                {
                    // If the Arial lookup also throws, the outer catch ends stamping with nothing
                    // added.
                    watermarkFont = FontRepository.FindFont("Arial");
                    cancellationToken.ThrowIfCancellationRequested();
                }
                // One text state is shared by all three stamps, and the same three stamp objects
                // are added to every page.
                var watermarkTextState = new TextState
                {
                    Font = watermarkFont,
                    FontSize = 30,
                    FontStyle = Aspose.Pdf.Text.FontStyles.Bold,
                    ForegroundColor = Color.DarkRed
                };
                // ── Top ───────────────────────────────────────────────
                cancellationToken.ThrowIfCancellationRequested();
                var watermarkStampTop = new TextStamp(demoText, watermarkTextState)
                {
                    Opacity = 0.4,
                    Background = false,
                    HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Center,
                    VerticalAlignment = Aspose.Pdf.VerticalAlignment.Top,
                    TopMargin = 20
                };
                // ── Middle ────────────────────────────────────────────
                cancellationToken.ThrowIfCancellationRequested();
                var watermarkStampMiddle = new TextStamp(demoText, watermarkTextState)
                {
                    Opacity = 0.4,
                    Background = false,
                    HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Center,
                    VerticalAlignment = Aspose.Pdf.VerticalAlignment.Center
                };
                // ── Bottom ────────────────────────────────────────────
                cancellationToken.ThrowIfCancellationRequested();
                var watermarkStampBottom = new TextStamp(demoText, watermarkTextState)
                {
                    Opacity = 0.4,
                    Background = false,
                    HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Center,
                    VerticalAlignment = Aspose.Pdf.VerticalAlignment.Bottom,
                    BottomMargin = 20
                };
                cancellationToken.ThrowIfCancellationRequested();
                for (int i = 1; i <= pageCount; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    Page page = document.Pages[i];
                    page.AddStamp(watermarkStampTop);
                    page.AddStamp(watermarkStampMiddle);
                    page.AddStamp(watermarkStampBottom);
                }
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.ToString(), 1921, nameof(ApplyDemoWatermark));
            }
        }
        /// <summary>
        /// Runs on LicenseStateNotifier.LicenseChanged. The work is done on the UI thread through
        /// the dispatcher: it re-reads the status that RemoveAsync checks and updates the bound
        /// version text. Errors are logged by message only.
        /// </summary>
        public void RefreshLicenseStatus()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    m_ToolVersion =
                        m_licenseController.GetLicenceStatus(15);
                    toolversion = ApplicationConfig.GetObject.GetToolObject().GetToolVersion().ToString();
                    OnPropertyChanged("toolversion");
                });
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    "Error in RefreshLicenseStatus: " + ex.Message, 1940, nameof(RefreshLicenseStatus));
            }
        }
        /// <summary>
        /// Removes any earlier folder, and with it the whole base folder. It then creates
        /// base\Images_ followed by the 32 hex digits of a new GUID, so each load starts with an
        /// empty, uniquely named folder. Failures are logged and rethrown.
        /// </summary>
        private void CreateImageExtractionFolder()
        {
            try
            {
                DeleteImageExtractionFolder();
                string baseTempFolder =
                    Path.Combine(
                        Path.GetTempPath(),
                        "PDFRemoveWatermark");
                Directory.CreateDirectory(
                    baseTempFolder);
                _imageExtractionFolder =
                    Path.Combine(
                        baseTempFolder,
                        $"Images_{Guid.NewGuid():N}");
                Directory.CreateDirectory(
                    _imageExtractionFolder);
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    "Error creating image extraction folder: " + ex,
                    1966, nameof(CreateImageExtractionFolder));
                throw;
            }
        }
        /// <summary>
        /// The values are set explicitly; Both is the starting value of SelectedRemovalMode.
        /// </summary>
        public enum RemovalMode
        {
            Image=0,
            Text=1,
            Both=2,
        }
    }
}
