using PDFMetadataEditor;

namespace FreePDFMetadataEditor
{
    public static class MessageFormatter
    {
        /// <summary>
        /// The text stored in Resources under that key.
        /// </summary>
        public static string GetControlValue(string key)
        {
            return Resources.ResourceManager.GetString(key);
        }
    }
}
