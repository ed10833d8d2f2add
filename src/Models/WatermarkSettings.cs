namespace Document_Viewer.Models
{
    /// <summary>
    /// A text watermark. WatermarkText starts empty, so that the generator asks for it.
    /// </summary>
    public class WatermarkSettings : WatermarkLayout
    {
        public string WatermarkText { get; set; } = string.Empty;
        public string FontFamily { get; set; } = "Arial";
        public double FontSize { get; set; } = 36;
        public string FontStyle { get; set; } = "Regular";
        public string FontColor { get; set; } = "Gray";
    }
}
