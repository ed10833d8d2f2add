using Document_Viewer.Models;

namespace DocumentOprations.Models
{
    public class FileItem : SelectableItem
    {
        public string FilePath { get; set; }

        /// <summary>
        /// The password that opened the file; null when it has none.
        /// </summary>
        public string Password { get; set; }

        public bool IsPasswordProtected { get; set; }

        public string Size { get; set; }
    }
}
