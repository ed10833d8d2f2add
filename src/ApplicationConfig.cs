/*
 * Holds the tool's fixed settings behind one shared instance: GetObject is created once, and
 * GetToolObject always returns the same ToolConfig it owns. ToolConfig answers with constant
 * strings and a one-entry module list. For the version, it asks the licence library using the
 * tool's index and name.
 */
using System.Collections.Generic;
using LicenseApi;

namespace Document_Viewer
{
    /// <summary>
    /// The program's settings; GetToolObject gives those of this tool.
    /// </summary>
    public class ApplicationConfig
    {
        private readonly ToolConfig m_toolConfig = new ToolConfig();

        public static ApplicationConfig GetObject { get; } = new ApplicationConfig();

        public ToolConfig GetToolObject()
        {
            return m_toolConfig;
        }
    }

    public class ToolConfig
    {
        public string GetToolName()
        {
            return "PDF Watermark Remover";
        }

        public string MainHeading()
        {
            return "PDF Watermark Remover";
        }

        public string GetSubTitle()
        {
            return "Remove image and text watermarks from PDF files";
        }

        /// <summary>
        /// HomePageViewModel offers the PDF category for this index only.
        /// </summary>
        public int GetToolIndex()
        {
            return 61;
        }

        /// <summary>
        /// Builds a new list on each call, holding one module with id 1 named by GetToolName, so a
        /// caller that changes it does not affect later calls.
        /// </summary>
        public List<ModuleItem> GetModuleList()
        {
            return new List<ModuleItem> { new ModuleItem { ModuleId = 1, ModuleName = GetToolName() } };
        }

        public string GetBuyLink()
        {
            return "https://www.toolvendor.example/buy";
        }

        public string GetContactLinks()
        {
            return "https://www.toolvendor.example/contact-us";
        }

        public ToolVersion GetToolVersion()
        {
            // Creates a new LicenseController from the tool's index and name on each call and
            // returns the status it gives.
            return new LicenseController(GetToolIndex(), GetToolName()).GetLicenceStatus(15);
        }
    }

    public class ModuleItem
    {
        public int ModuleId { get; set; }
        public string ModuleName { get; set; }
    }
}
