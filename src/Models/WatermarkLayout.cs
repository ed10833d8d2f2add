namespace Document_Viewer.Models
{
    /// <summary>
    /// Where and how a watermark goes on the pages. The strings are those the generator compares
    /// with.
    /// </summary>
    public class WatermarkLayout
    {
        public double Opacity { get; set; } = 0.5;
        public double RotationValue { get; set; } = 45;
        public string RotationSign { get; set; } = "+";
        public string Layer { get; set; } = "Over The PDF Text";
        public string AddWatermarkOn { get; set; } = "All Pages";
        public string HorizontalFrom { get; set; } = "Center";
        public double HorizontalDistance { get; set; }
        public string VerticalFrom { get; set; } = "Center";
        public double VerticalDistance { get; set; }
    }
}
