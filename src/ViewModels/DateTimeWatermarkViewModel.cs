using Document_Viewer.Models;

namespace Document_Viewer.ViewModels
{
    /// <summary>
    /// Stamps the date and time of writing, in DateFormat.
    /// </summary>
    public class DateTimeWatermarkViewModel : WatermarkLayout
    {
        public string DateFormat { get; set; } = "dd-MM-yyyy HH:mm";
        public string FontFamily { get; set; } = "Arial";
        public double FontSize { get; set; } = 36;
        public string FontStyle { get; set; } = "Regular";
        public string FontColor { get; set; } = "Gray";
    }
}
