using System.Windows.Media;

namespace Document_Viewer.Models
{
    /// <summary>
    /// One image of a PDF, saved to ImagePath for the preview.
    /// </summary>
    public class PdfImageItem : SelectableItem
    {
        public string ImagePath { get; set; }
        public ImageSource ImageSource { get; set; }
        public string FileName { get; set; }
        public int PageNumber { get; set; }
        public int ImageNumber { get; set; }
    }
}
