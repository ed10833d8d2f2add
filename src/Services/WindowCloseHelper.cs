using System.ComponentModel;
using System.Windows;

namespace Document_Viewer.Services
{
    public static class WindowCloseHelper
    {
        /// <summary>
        /// ProgramMainWindow asks first; once the close goes ahead, the whole program ends.
        /// </summary>
        public static void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!e.Cancel)
            {
                Application.Current.Shutdown();
            }
        }
    }
}
