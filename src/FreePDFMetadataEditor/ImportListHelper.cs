/*
 * Reads a text list of PDF files and folders, one entry per line, and hands each to the main form
 * with an optional display name. Each line is split into a path and a name, the path is resolved
 * against the list file's folder, and existing PDF files go to AddFile while existing folders go
 * to AddFolder. Problems are appended to SilentAddErr rather than thrown, so one bad line never
 * stops the rest. SilentAdd is true only while a list is being processed, and the working
 * directory is restored afterwards.
 */
using PDFMetadataEditor;
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Resources;

namespace FreePDFMetadataEditor
{
    public class ImportListHelper
    {
        /// <summary>
        /// Set to true for the whole run of ImportList and reset in its finally block, whether the
        /// run succeeds or fails.
        /// </summary>
        public static bool SilentAdd = false;
        /// <summary>
        /// Collects one message block per rejected or failing line, each ending in a blank line;
        /// ImportList only appends to it and never clears it.
        /// </summary>
        public static string SilentAddErr = "";
        public static void ImportList(string listfilepath)
        {
            // Kept so the finally block can restore the working directory that per-line path
            // resolution changes.
            string oldcd = Environment.CurrentDirectory;
            try
            {

                SilentAdd = true;
                // Encoding.Default is used unless a byte order mark at the start of the file names
                // another encoding.
                using (StreamReader sr = new StreamReader(listfilepath, Encoding.Default, true))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Only a '#' in the very first column marks a comment; a line with spaces
                        // before the '#' is treated as a path.
                        if (line.StartsWith("#") || line.Trim().Length == 0)
                            continue;
                        string path = line;
                        string name = "";
                        try
                        {
                            int place = 0;
                            // For "C:\a,b.pdf",Title the closing quote is at 11, so the path is
                            // C:\a,b.pdf and the comma inside it is skipped. Without a closing
                            // quote, place is -1, so the whole line, quote included, stays the
                            // path.
                            if (line.StartsWith("\""))
                            {
                                place = line.IndexOf("\"", 1);
                                if (place > 0)
                                {
                                    path = line.Substring(1, place - 1);
                                }
                            }
                            else if (line.StartsWith("'"))
                            {
                                place = line.IndexOf("'", 1);
                                if (place > 0)
                                {
                                    path = line.Substring(1, place - 1);
                                }
                            }
                            // The name is everything after the first comma, for a quoted path the
                            // first one after its closing quote. A quoted path comes only from the
                            // quotes.
                            int split = line.IndexOf(",", Math.Max(place, 0));
                            // A comma at index 0 is ignored, so the whole line is taken as the
                            // path and the name stays empty.
                            if (split > 0)
                            {
                                name = line.Substring(split + 1);
                                if (!line.StartsWith("\"") && !line.StartsWith("'"))
                                    path = line.Substring(0, split);

                                // Only a name wrapped in matching quotes loses them; "" becomes an
                                // empty name.
                                if ((name.StartsWith("\"") && name.EndsWith("\""))
                                    || (name.StartsWith("'") && name.EndsWith("'")))
                                {
                                    if (name.Length == 2)
                                        name = "";
                                    else
                                        name = name.Substring(1, name.Length - 2);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            SilentAddErr += (Resources.HLP_ErrorAnalyzing + "\n")
                                + line + "\n" + ex.Message + "\n\n";
                        }

                        line = path;
                        try
                        {
                            // Setting this before GetFullPath makes relative entries resolve
                            // against the folder holding the list file, not the program's working
                            // directory.
                            Environment.CurrentDirectory = Path.GetDirectoryName(listfilepath);
                            line = Path.GetFullPath(line);

                            // Existing files are tested before folders; a file is rejected unless
                            // its extension is .pdf in any letter case.
                            if (File.Exists(line))
                            {
                                if (Path.GetExtension(line).ToLower() == ".pdf")
                                {
                                    frmMain.Instance.AddFile(line, name);
                                }
                                else
                                {
                                    SilentAddErr += (Resources.HLP_FileNonPDF + "\n")
                                        + line + "\n\n";
                                }
                            }
                            else if (Directory.Exists(line))
                            {
                                frmMain.Instance.AddFolder(line, name);
                            }
                            else
                            {
                                SilentAddErr += (Resources.HLP_FileOnlySupportPDF + "\n")
                                    + line + "\n\n";
                            }
                        }
                        catch (Exception ex)
                        {
                            // A line that is no valid path, or a file that cannot be added, is
                            // reported and the list goes on with its next line.
                            SilentAddErr += (Resources.HLP_ErrorAnalyzing + "\n")
                                + line + "\n" + ex.Message + "\n\n";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This is reached when the list file itself cannot be opened or read, which ends
                // the import. Lines already passed on before the failure are not undone.
                SilentAddErr += (Resources.HLP_ErrorProcessing + "\n")
                    + ex.Message + "\n\n";
            }
            finally
            {
                SilentAdd = false;   
                Environment.CurrentDirectory = oldcd;
            }
        }
    }
}
