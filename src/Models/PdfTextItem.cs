/*
 * A selectable pairing of a PDF's path and name with text to remove.
 */
namespace Document_Viewer.Models
{
    public class PdfTextItem : SelectableItem
    {
        public string PdfPath { get; set; }
        public string FileName { get; set; }
        public string ContentToRemove { get; set; }
    }
}
