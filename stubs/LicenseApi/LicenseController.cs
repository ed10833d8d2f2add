// Stand-in for the vendor's licence client (LicenseApi), written from how the program calls it.
// There is no licence server here, so it always refuses: every status is Demo and every
// activation fails. Only the licence request file is real: it is written for the user to send in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LicenseApi
{
    public enum ToolVersion
    {
        Demo,
        Expired,
        Full,
        Professional,
        ProfessionalActivated,
        ProfessionalExpired
    }

    public enum ItemStatus
    {
        Demo,
        Full
    }

    public class SubscriptionRequestModel
    {
        public int ModuleIndex { get; set; }
        public string ModelName { get; set; }
    }

    public class LicenseController
    {
        private const string NotVerifiedMessage = "The licence could not be verified: no licence server is reachable.";
        private readonly int m_toolIndex;
        private readonly string m_name;

        public LicenseController(int toolIndex, string name)
        {
            m_toolIndex = toolIndex;
            m_name = name;
        }

        public ToolVersion GetLicenceStatus(int days)
        {
            return ToolVersion.Demo;
        }

        public ItemStatus GetItemStatusOnAddItem(int moduleId, string name, string item, ref string key)
        {
            return ItemStatus.Demo;
        }

        public bool ActivateLicenseByKey(string licenseKey, int moduleId, ref string message)
        {
            message = NotVerifiedMessage;
            return false;
        }

        public bool ActivateLicense(string licenseFilePath, ref string message)
        {
            message = NotVerifiedMessage;
            return false;
        }

        /// <summary>
        /// Writes the request that the user emails to support: the tool index, each module's index
        /// and name, the machine name and the date. Returns the file's path.
        /// </summary>
        public string GenerateCustomLicenceRequest(List<SubscriptionRequestModel> modules)
        {
            var request = new StringBuilder();
            request.AppendLine("Tool: " + m_toolIndex + " " + m_name);
            foreach (var module in modules)
            {
                request.AppendLine("Module: " + module.ModuleIndex + " " + module.ModelName);
            }
            request.AppendLine("Machine: " + Environment.MachineName);
            request.AppendLine("Date: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "LicenseRequest_" + m_toolIndex + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt");
            File.WriteAllText(path, request.ToString());
            return path;
        }
    }
}
