/*
 * Page for removing content from selected PDF files. All state and logic live in
 * RemoverPageViewModel, which is built from the chosen files and the output folder. The handlers
 * here only pull the clicked item out of the sender's DataContext and forward it to the view
 * model, and they skip silently if any cast fails. Images load once the page is loaded.
 */
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Document_Viewer.Models;
using Document_Viewer.ViewModels;

namespace Document_Viewer.Views
{
    public partial class RemoverPage : UserControl
    {
        public RemoverPage(ObservableCollection<DocumentOprations.Models.FileItem> selectedFiles, string outputFolder)
        {
            InitializeComponent();
            // The view model is the DataContext that every handler below casts back to.
            DataContext = new RemoverPageViewModel(selectedFiles, outputFolder);
        }

        private async void RemoverPage_Loaded(object sender, RoutedEventArgs e)
        {
            RemoverPageViewModel viewModel = DataContext as RemoverPageViewModel;
            if (viewModel == null) return;
            // Passing the default token means this image load cannot be cancelled.
            await viewModel.LoadImagesAsync(default(CancellationToken));
        }

        private void ImageItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem item = sender as ListBoxItem;
            if (item == null) return;
            PdfImageItem image = item.DataContext as PdfImageItem;
            if (image == null) return;
            RemoverPageViewModel viewModel = DataContext as RemoverPageViewModel;
            if (viewModel == null) return;
            // Selection is decided by the view model's SelectImage, not by the list box.
            viewModel.SelectImage(image);
            // Marks the event as handled so ancestor elements do not receive this click.
            e.Handled = true;
        }

        private void RemoveSelectedPreview_Click(object sender, RoutedEventArgs e)
        {
            RemoverPageViewModel viewModel = DataContext as RemoverPageViewModel;
            if (viewModel == null) return;
            viewModel.RemoveSelectedPreview();
        }

        private void ClearImages_Click(object sender, RoutedEventArgs e)
        {
            RemoverPageViewModel viewModel = DataContext as RemoverPageViewModel;
            if (viewModel == null) return;
            viewModel.ClearImages();
        }

        private void TextItem_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox == null) return;
            PdfTextItem textItem = checkBox.DataContext as PdfTextItem;
            if (textItem == null) return;
            RemoverPageViewModel viewModel = DataContext as RemoverPageViewModel;
            if (viewModel == null) return;
            // A null (indeterminate) check state is passed as false, so only a true check selects
            // the text item.
            viewModel.ToggleTextSelection(textItem, checkBox.IsChecked == true);
        }
    }
}
