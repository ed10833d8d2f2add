using System.Collections.ObjectModel;
using System.Windows.Controls;
using Document_Viewer.ViewModels;
using DocumentOprations.Models;

namespace Document_Viewer.Views
{
    public partial class WaterMarkEditor : UserControl
    {
        public WaterMarkEditor(ObservableCollection<FileItem> selectedFiles, string outputFolder)
        {
            InitializeComponent();
            var viewModel = new WaterMarkEditorViewModel(selectedFiles, outputFolder);
            // The image settings the generator reads are those the ImageWatermarkView on this page
            // edits.
            viewModel.ImageWaterMarkViewModel = (ImageWaterMarkViewModel)ImageSettings.DataContext;
            DataContext = viewModel;
        }
    }
}
