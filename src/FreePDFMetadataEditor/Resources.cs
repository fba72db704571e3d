using System.Resources;

namespace PDFMetadataEditor
{
    /// <summary>
    /// The program's texts, stored in Resources.resx.
    /// </summary>
    public static class Resources
    {
        public static readonly ResourceManager ResourceManager = new ResourceManager("PDFMetadataEditor.Resources", typeof(Resources).Assembly);

        public static string HLP_ErrorAnalyzing { get { return ResourceManager.GetString("HLP_ErrorAnalyzing"); } }
        public static string HLP_FileNonPDF { get { return ResourceManager.GetString("HLP_FileNonPDF"); } }
        public static string HLP_FileOnlySupportPDF { get { return ResourceManager.GetString("HLP_FileOnlySupportPDF"); } }
        public static string HLP_ErrorProcessing { get { return ResourceManager.GetString("HLP_ErrorProcessing"); } }
    }
}
