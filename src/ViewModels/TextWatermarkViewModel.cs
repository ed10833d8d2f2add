using Document_Viewer.Models;

namespace Document_Viewer.ViewModels
{
    public class TextWatermarkViewModel : WatermarkSettings
    {
        /// <summary>
        /// A copy of the settings as they are now, so that edits made while files are written do
        /// not reach the running job.
        /// </summary>
        public WatermarkSettings GetSettings()
        {
            return (WatermarkSettings)MemberwiseClone();
        }
    }
}
