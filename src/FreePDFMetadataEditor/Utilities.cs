using System.Text.RegularExpressions;

namespace FreePDFMetadataEditor
{
    public static class Utilities
    {
        /// <summary>
        /// Turns escape sequences such as \u007D into characters, so a replace pattern can hold a
        /// separator.
        /// </summary>
        public static string UnescapeString(string s)
        {
            return Regex.Unescape(s);
        }

        /// <summary>
        /// Shows the text under that key in the progress window; safe from a worker thread.
        /// </summary>
        public static void ManageControl(string key)
        {
            frmProgress.Instance.SetMessage(MessageFormatter.GetControlValue(key));
        }
    }
}
