using Document_Viewer.Models;

namespace Document_Viewer.ViewModels
{
    /// <summary>
    /// ImagePath starts empty, so that the generator asks for an image.
    /// </summary>
    public class ImageWaterMarkViewModel : WatermarkLayout
    {
        public string ImagePath { get; set; } = string.Empty;
    }
}
