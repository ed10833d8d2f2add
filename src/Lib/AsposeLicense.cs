using System;
using System.IO;

namespace Lib
{
    public static class AsposeLicense
    {
        private const string LicenseFileName = "Aspose.Total.lic";

        /// <summary>
        /// The text of the licence file beside the program, or an empty string when there is none.
        /// </summary>
        public static string Get()
        {
            string path = Path.Combine(AppContext.BaseDirectory, LicenseFileName);
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }
    }
}
