using System;
using System.Windows;

namespace Document_Viewer.Views
{
    public partial class LoadingWindow : Window
    {
        public LoadingWindow()
        {
            InitializeComponent();
        }

        public void SetMessage(string message)
        {
            txtMessage.Text = message;
        }

        /// <summary>
        /// The owner is only known once the window handle exists, so the owner's state event is
        /// hooked here rather than in the constructor, and unhooked when this window closes.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            try
            {
                base.OnSourceInitialized(e);
                if (Owner != null)
                {
                    Owner.StateChanged += Owner_StateChanged;
                    Window owner = Owner;
                    Closed += (s, args) => owner.StateChanged -= Owner_StateChanged;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error initializing LoadingWindow: " + ex.Message);
            }
        }

        /// <summary>
        /// Hides the window while the owner is minimised and shows it again on restore, so it never
        /// floats alone on the desktop.
        /// </summary>
        private void Owner_StateChanged(object sender, EventArgs e)
        {
            try
            {
                if (Owner.WindowState == WindowState.Minimized)
                {
                    Hide();
                }
                else
                {
                    Show();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error handling owner state change: " + ex.Message);
            }
        }
    }
}
