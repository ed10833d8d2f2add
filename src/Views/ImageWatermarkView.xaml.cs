/*
 * Hosts the image watermark UI and binds it to a fresh ImageWaterMarkViewModel.
 */
using Document_Viewer.ViewModels;
using System.Windows.Controls;

namespace Document_Viewer.Views
{
    public partial class ImageWatermarkView : UserControl
    {
        public ImageWatermarkView()
        {
            InitializeComponent();
            DataContext = new ImageWaterMarkViewModel();
        }
    }
}
