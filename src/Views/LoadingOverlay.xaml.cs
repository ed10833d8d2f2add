/*
 * Overlay that shows a message while work runs; Show sets the text and makes the overlay visible,
 * and Hide collapses it so it takes no layout space.
 */
using System.Windows;
using System.Windows.Controls;

namespace Document_Viewer.Views
{
    public partial class LoadingOverlay : UserControl
    {
        public LoadingOverlay()
        {
            InitializeComponent();
        }

        public void Show(string message = "Please wait...")
        {
            try
            {
                // The text is set before the overlay becomes visible; any failure is swallowed,
                // leaving the overlay hidden.
                LoadingText.Text = message;
                Visibility = Visibility.Visible;
            }
            catch
            {
            }
        }

        public void Hide()
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
