/*
 * Hosts a loading indicator defined in markup; the constructor only loads the markup.
 */
using System.Windows.Controls;

namespace Document_Viewer.Views
{
    public partial class Loader : UserControl
    {
        public Loader()
        {
            InitializeComponent();
        }
    }
}
