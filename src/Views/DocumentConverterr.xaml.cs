/*
 * Code-behind for a user control with the same click handling as the converter window. Clicking a
 * file's border flips its selection, and clicking a category grid marks that category selected but
 * never clears it.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Document_Viewer.Models;
using DocumentOprations.Models;
using Microsoft.Win32;
namespace Document_Viewer.Views
{
    public partial class DocumentConverterr : UserControl
    {
        public DocumentConverterr(ObservableCollection<FileItem> files)
        {
            InitializeComponent();
            _logger = new LogGenerator("DocumentConverter");
        }
        private readonly LogGenerator _logger;
        private void FileItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border border && border.DataContext is FileItem file)
            {
                // Toggling means clicking the same file twice returns it to its earlier state.
                file.IsSelected = !file.IsSelected;
            }
        }

        private void CategoryGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Grid grid && grid.DataContext is FormatCategory category)
            {
                // Only ever sets true, so another click on a selected category changes nothing
                // here.
                category.IsSelected = true;
            }
        }
    }
}
