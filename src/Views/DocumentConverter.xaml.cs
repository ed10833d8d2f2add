/*
 * Code-behind for a window where the user picks files and format categories by clicking. A click
 * on a file's border flips that file's selection, while a click on a category grid can only set
 * the category selected.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DocumentOprations.Models;
using Document_Viewer.Models;

namespace Document_Viewer.Views
{
    public partial class DocumentConverter : Window
    {
        public DocumentConverter(ObservableCollection<FileItem> files)
        {
            InitializeComponent();
            _logger = new LogGenerator("DocumentConverter");
        }
        private readonly LogGenerator _logger;
        private void FileItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border border && border.DataContext is FileItem file)
            {
                // Toggling means a second click on the same file deselects it.
                file.IsSelected = !file.IsSelected;
            }
        }

        private void CategoryGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Grid grid && grid.DataContext is FormatCategory category)
            {
                // Unlike files, this handler only sets true, so clicking an already selected
                // category leaves it selected.
                category.IsSelected = true;
            }
        }
    }
}
