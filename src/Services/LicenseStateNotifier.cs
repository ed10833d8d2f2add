using System;

namespace Document_Viewer.Services
{
    /// <summary>
    /// Tells the open view models that the licence was activated.
    /// </summary>
    public static class LicenseStateNotifier
    {
        public static event Action LicenseChanged;

        public static void NotifyLicenseChanged()
        {
            LicenseChanged?.Invoke();
        }
    }
}
