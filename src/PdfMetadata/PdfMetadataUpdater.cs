/*
 * Rewrites the document-information metadata of a batch of PDF files, driven by the rows of a file
 * table and by the field values and output-folder choice read from the main form. UpdateFiles
 * works out a target path for each row and hands it to UpdatePdfMetadata. That method opens the
 * PDF with iTextSharp, asking for a password when needed, builds a key/value set from the checked
 * fields, stamps it into an in-memory copy and writes that copy to disk. Each text field value
 * passes through ApplyCodeFunctions, which expands placeholder tokens and regex-replace
 * expressions against the file and its existing metadata, with ReplaceMatches doing the regex
 * splicing. Static fields carry state across files and calls: CancelRequested stops a batch
 * between files, and RememberedPassword reuses a password the user chose to keep.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;
using System.Text;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using FreePDFMetadataEditor;



namespace PdfMetadata
{
    /// <summary>
    /// Holds only static members, so its flags and remembered password are shared by every caller
    /// for the life of the process.
    /// </summary>
    class PdfMetadataUpdater
    {
        public static string LastSourceFolder = "";
        public static string LastTargetFolder = "";
        public static string LastFileName = "";
        public static string LastError = "";
        public static DateTime StartTime = System.DateTime.Now;
        public static DateTime EndTime = System.DateTime.Now;
        public static string LastMessage = "";
        public static bool IsBusy = false;
        /// <summary>
        /// Cleared at the start of each UpdateFiles call and read only before a file starts, so a
        /// file already being processed finishes before the batch stops.
        /// </summary>
        public static bool CancelRequested = false;
        /// <summary>
        /// Set when the user ticks the keep box in the password dialog. It is tried automatically
        /// only when a file's row gives no password of its own.
        /// </summary>
        public static string RememberedPassword = "";

        /// <summary>
        /// Processes the rows in order and returns the concatenated messages of all files, which is
        /// empty when every file succeeds. Columns 1, 2 and 3 of each row are read as the input
        /// path, its password and the source folder it came from. The text of cmbOutputDir picks
        /// the target path, and the XMP flag is passed through unchanged.
        /// </summary>
        public static string UpdateFiles(DataTable dtInputFiles, bool XMPMode)
        {
            string responseMessages = "";
            CancelRequested = false;

            for (int i = 0; i < dtInputFiles.Rows.Count; i++)
            {
                // Returning here keeps the messages of files already processed and skips the
                // remaining rows.
                if (CancelRequested)
                {
                    return responseMessages;
                }

                string TargetFile = "";
                string InputFile = dtInputFiles.Rows[i][GeneralConstants.DataTableFileListColumn1Name].ToString();
                string Password = dtInputFiles.Rows[i][GeneralConstants.DataTableFileListColumn2Name].ToString();
                string InputFolder = dtInputFiles.Rows[i][GeneralConstants.DataTableFileListColumn3Name].ToString();

                // Same-folder mode writes next to the input under a new name. The extension is
                // dropped and the temp-file suffix appended, so the original stays untouched.
                if (frmMain.Instance.cmbOutputDir.Text.Trim() == MessageFormatter.GetControlValue(GeneralConstants.RadiobuttonSameFolderTextValue))
                {
                    string TargetFolder = Path.GetDirectoryName(InputFile);
                    TargetFile = Path.Combine(TargetFolder, Path.GetFileNameWithoutExtension(InputFile) + GeneralConstants.DefaultTempFileSuffix);
                }
                else if (frmMain.Instance.cmbOutputDir.Text.StartsWith(MessageFormatter.GetControlValue(GeneralConstants.RadiobuttonFolderHierarchyTextValue) + "->"))
                {
                    // The combo text is the hierarchy label, then "->", then a relative folder,
                    // and stripping the prefix leaves that folder. For example, text ending in
                    // "->sub\out" with input C:\docs\a.pdf gives C:\docs\sub\out\a.pdf.
                    int removeLength = (MessageFormatter.GetControlValue(GeneralConstants.RadiobuttonFolderHierarchyTextValue) + "->").Length;
                    string folderHierarchy = frmMain.Instance.cmbOutputDir.Text.Substring(removeLength);

                    TargetFile = Path.Combine(Path.GetDirectoryName(InputFile) + @"\" + folderHierarchy, Path.GetFileName(InputFile));
                }
                else if (frmMain.Instance.cmbOutputDir.Text.Trim() == MessageFormatter.GetControlValue(GeneralConstants.RadiobuttonSameFolderNewBatchTextValue))
                {
                    // Target File Name is Input File Name

                    TargetFile = InputFile;
                }
                else
                {
                    // Keeping the structure needs the folder the row was added from. A row with an
                    // empty source folder has no base to strip, so it falls to the flat copy
                    // below.
                    if (InputFolder != string.Empty && FreePDFMetadataEditor.Properties.Settings.Default.KeepFolderStructure)
                    {
                        // Target File Name with Keep Source/Input Folder Structure

                        string FileWithoutSourceFolder = Path.GetDirectoryName(InputFile).Substring(InputFolder.Length);
                        // Plain concatenation relies on the remainder starting with a separator.
                        // Example: source folder C:\in, input C:\in\a\b.pdf and output D:\out give
                        // remainder \a, folder D:\out\a and target D:\out\a\b.pdf. A file directly
                        // in C:\in gives an empty remainder and D:\out\b.pdf.
                        string NewTargetFolder = frmMain.Instance.cmbOutputDir.Text + FileWithoutSourceFolder;
                        TargetFile = Path.Combine(NewTargetFolder, Path.GetFileName(InputFile));

                        // Create new folder path
                        if (!Directory.Exists(Path.GetDirectoryName(TargetFile)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(TargetFile));
                        }
                    }
                    else
                    {
                        // Target File Name with Existing Folder

                        TargetFile = Path.Combine(frmMain.Instance.cmbOutputDir.Text, Path.GetFileName(InputFile));
                    }
                }

                // Only the per-file update is guarded. An exception from it becomes one message
                // line and the batch moves on, while an exception raised while building the target
                // path above leaves UpdateFiles.
                try
                {
                    // Process a single file
                    responseMessages = responseMessages + UpdatePdfMetadata(InputFile, TargetFile, Password, XMPMode);
                }
                catch (Exception ex)
                {
                    responseMessages = responseMessages + ex.Message + "\r\n";
                }
            }

            return responseMessages;
        }

        /// <summary>
        /// Updates one file and returns its messages, which are empty on success. The order is:
        /// make sure the target folder exists, open the reader and resolve the password, and
        /// collect the new values while the original Info is readable. Then it stamps into memory,
        /// closes the reader, writes the bytes and, in overwrite mode, swaps the result into place.
        /// Because it reads form controls, frmMain and frmProgress must exist when it is called.
        /// </summary>
        public static string UpdatePdfMetadata(string InputFile, string TargetFile, string Password, bool XMPMode)
        {
            string responses = "";
            // Declared outside the loop and the try so that the catch and finally blocks can close
            // whichever reader was opened.
            PdfReader reader = null;

            try
            {
                // Create the target folder first
                if (!Directory.Exists(Path.GetDirectoryName(TargetFile)))
                {
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(TargetFile));
                    }
                    catch (Exception ex)
                    {
                        // A folder that cannot be created ends this file early with the folder
                        // message, before the PDF is opened.
                        responses = responses + MessageFormatter.GetControlValue(GeneralConstants.MessageCannotCreateTargetFolder) + "->" + InputFile + "\r\n" + ex.Message + "\r\n";

                        return responses;
                    }
                }

                try
                {
                    // Open the file to see if it is password protected or not
                    while (true)
                    {
                        // Each attempt reopens the file with read sharing, so every PdfReader
                        // attempt gets a fresh stream. The loop exits by break on success, by
                        // return when the dialog is cancelled, or by any exception other than
                        // BadPasswordException.
                        using (Stream inputStream = new FileStream(InputFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            try
                            {
                                if (!string.IsNullOrEmpty(Password))
                                {
                                    reader = new PdfReader(inputStream, System.Text.Encoding.Default.GetBytes(Password));
                                }
                                else
                                {
                                    reader = new PdfReader(inputStream);
                                }

                                break;
                            }
                            catch (BadPasswordException)
                            {
                                if (reader != null)
                                {
                                    reader.Close();
                                }

                                inputStream.Close();

                                // Retry order for a protected file: a row without a password first
                                // tries the remembered one, and once Password is set a further
                                // failure prompts. Example: an empty row password and a wrong
                                // remembered one give one silent retry, then the dialog.
                                if (string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(RememberedPassword))
                                {
                                    Password = RememberedPassword;
                                }
                                else
                                {
                                    // The progress window is hidden while the modal password
                                    // dialog is shown and restored after it closes, whichever
                                    // button was pressed.
                                    frmProgress.Instance.HideForm();

                                    Utilities.ManageControl(GeneralConstants.ProgressMessageUserInputOfPassword);

                                    frmPassword Password_Form = new frmPassword(InputFile);
                                    DialogResult dlgResult = Password_Form.ShowDialog();

                                    frmProgress.Instance.ShowForm();

                                    // An entered password loops back for another attempt. A wrong
                                    // one raises BadPasswordException again and prompts again.
                                    if (dlgResult == DialogResult.OK)
                                    {
                                        Password = Password_Form.txtPassword.Text;

                                        if (Password_Form.chkPassword.Checked)
                                        {
                                            RememberedPassword = Password;
                                        }
                                    }
                                    else
                                    {
                                        // Cancelling the dialog gives up on this file only, and
                                        // the finally block still runs.
                                        responses = responses + MessageFormatter.GetControlValue(GeneralConstants.MessagePasswordNotProvided) + "->" + InputFile;

                                        return responses;
                                    }
                                }
                            }
                        }
                    }

                    // Keys are added with Dictionary.Add, so a custom name that repeats another
                    // custom name or a checked standard key throws ArgumentException. The catch
                    // below reports that as a read failure for this file.
                    Dictionary<string, string> info = new Dictionary<string, string>();

                    if (frmMain.Instance.chkAuthor.Checked)
                    {
                        // Text fields are expanded against the file's current Info, so
                        // placeholders can refer to the value being replaced.
                        info.Add(GeneralConstants.PDFMetadataEditorObjectAuthor, ApplyCodeFunctions(GeneralConstants.PDFMetadataEditorObjectAuthor, reader.Info, InputFile, frmMain.Instance.txtAuthor.Text));
                    }
                    if (frmMain.Instance.chkCreator.Checked)
                    {
                        info.Add(GeneralConstants.PDFMetadataEditorObjectCreator, ApplyCodeFunctions(GeneralConstants.PDFMetadataEditorObjectCreator, reader.Info, InputFile, frmMain.Instance.txtCreator.Text));
                    }
                    if (frmMain.Instance.chkKeywords.Checked)
                    {
                        info.Add(GeneralConstants.PDFMetadataEditorObjectKeywords, ApplyCodeFunctions(GeneralConstants.PDFMetadataEditorObjectKeywords, reader.Info, InputFile, frmMain.Instance.txtKeywords.Text));
                    }
                    if (frmMain.Instance.chkModificationDate.Checked)
                    {
                        // Dates come straight from the pickers as PDF date strings via PdfDate,
                        // with no placeholder expansion.
                        info.Add(GeneralConstants.PDFMetadataEditorObjectModificationDate, new PdfDate(frmMain.Instance.dpModificationDate.Value).ToString());
                    }
                    if (frmMain.Instance.chkCreationDate.Checked)
                    {
                        info.Add(GeneralConstants.PDFMetadataEditorObjectCreationDate, new PdfDate(frmMain.Instance.dpCreationDate.Value).ToString());
                    }
                    if (frmMain.Instance.chkTitle.Checked)
                    {
                        info.Add(GeneralConstants.PDFMetadataEditorObjectTitle, ApplyCodeFunctions(GeneralConstants.PDFMetadataEditorObjectTitle, reader.Info, InputFile, frmMain.Instance.txtTitle.Text));
                    }
                    if (frmMain.Instance.chkSubject.Checked)
                    {
                        info.Add(GeneralConstants.PDFMetadataEditorObjectSubject, ApplyCodeFunctions(GeneralConstants.PDFMetadataEditorObjectSubject, reader.Info, InputFile, frmMain.Instance.txtSubject.Text));
                    }

                    // Add Custom Fields
                    for (int iRow = 0; iRow < frmMain.Instance.dtcustom.Rows.Count; iRow++)
                    {
                        // Rows whose name is blank or only whitespace are skipped. The untrimmed
                        // name is used both as the Info lookup and as the key.
                        if (frmMain.Instance.dtcustom.Rows[iRow][GeneralConstants.CustomAttributeName].ToString().Trim() != string.Empty)
                        {
                            string sValue = ApplyCodeFunctions(frmMain.Instance.dtcustom.Rows[iRow][GeneralConstants.CustomAttributeName].ToString(), reader.Info, InputFile, frmMain.Instance.dtcustom.Rows[iRow][GeneralConstants.CustomAttributeValue].ToString());
                            info.Add(frmMain.Instance.dtcustom.Rows[iRow][GeneralConstants.CustomAttributeName].ToString(), sValue);
                        }
                    }

                    // Confirm if the original files will be over-written
                    string sFinalFile = "";
                    // Overwrite mode: sFinalFile keeps the original path, and the result goes to a
                    // temp file first, so the original is replaced only after the new content is
                    // fully written.
                    if (frmMain.Instance.cmbOutputDir.Text == MessageFormatter.GetControlValue(GeneralConstants.RadiobuttonSameFolderNewBatchTextValue))
                    {
                        sFinalFile = TargetFile;
                        // Path.GetTempFileName creates an empty file. WriteAllBytes overwrites it,
                        // and the final Move carries it to the original name.
                        TargetFile = Path.GetTempFileName();
                    }

                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The stamper writes into memory rather than to TargetFile, so nothing
                        // reaches disk until the reader is closed and the whole result exists.
                        PdfStamper stamper = new PdfStamper(reader, ms);

                        if (XMPMode)
                        {
                            // XMP mode discards the values collected above. Every existing Info
                            // key is mapped to null, which the stamper treats as removal of that
                            // entry, and an XMP packet written with no properties added replaces
                            // the document's XMP.
                            info = new Dictionary<string, string>();
                            foreach (KeyValuePair<string, string> entry in reader.Info)
                            {
                                info.Add(entry.Key, null);
                            }

                            // An empty map is not assigned, so a document with no Info entries
                            // gets no Info change.
                            if (info.Count > 0)
                            {
                                stamper.MoreInfo = info;
                            }

                            using (MemoryStream msXMP = new MemoryStream())
                            {
                                iTextSharp.text.xml.xmp.XmpWriter xmpWriter = new iTextSharp.text.xml.xmp.XmpWriter(msXMP);
                                xmpWriter.Close();
                                stamper.XmpMetadata = msXMP.ToArray();
                            }
                        }
                        else
                        {
                            if (info.Count > 0)
                            {
                                stamper.MoreInfo = info;
                            }
                        }

                        // Close the stamper BEFORE you close the reader or it will NOT work
                        stamper.Close();
                        reader.Close();

                        // Actually generate the file
                        File.WriteAllBytes(TargetFile, ms.ToArray());
                    }

                    // Confirm if the original files will be over-written
                    if (sFinalFile != string.Empty)
                    {
                        if (frmMain.Instance.chkKeepBackup.Checked)
                        {
                            string BackupFile = Path.Combine(Path.GetDirectoryName(sFinalFile), Path.GetFileNameWithoutExtension(sFinalFile) + GeneralConstants.DefaultBackupFileSuffix);
                            // The original is moved to the backup name, or deleted, before the
                            // temp file takes its name, since File.Move does not overwrite an
                            // existing file. A backup from an earlier run gives way to it.
                            File.Delete(BackupFile);
                            File.Move(sFinalFile, BackupFile);
                        }
                        else
                        {
                            File.Delete(sFinalFile);
                        }

                        // The temp file takes the original name. In the other modes sFinalFile is
                        // empty and TargetFile is already the final path.
                        File.Move(TargetFile, sFinalFile);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while opening, collecting, stamping or writing is reported as
                    // the read-file message, the input path and the exception text, each on its
                    // own line.
                    responses = responses + MessageFormatter.GetControlValue(GeneralConstants.MessageCannotReadFile) + "->" + InputFile + "\r\n" + ex.Message + "\r\n";
                }
                finally
                {
                    // Runs on every path, including the early return after a cancelled dialog, so
                    // the reader is closed even when an exception was caught.
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for exceptions outside the inner handler, such as one from checking the
                // target folder path or from the Close in the finally block.
                responses = responses + MessageFormatter.GetControlValue(GeneralConstants.MessageCannotReadFile) + "->" + InputFile + "\r\n" + ex.Message + "\r\n";
            }

            return responses;
        }

        /// <summary>
        /// Expands a user-entered field template for one file in four stages: fixed tokens, three
        /// forms of regex-replace expression, then date-format expressions. sKey selects the
        /// existing Info value, which feeds the previous-value token and is the input to every
        /// regex replace. Each stage works on the output of the one before, so text inserted
        /// earlier, such as a folder path or the previous value, is scanned by later stages.
        /// </summary>
        private static string ApplyCodeFunctions(string sKey, Dictionary<string, string> info, string InputFile, string ParsingValue)
        {
            // Setup variables
            string CurrentValue = "";
            // A key missing from Info leaves the previous value empty, so any regex replace then
            // runs on an empty string.
            if (info.ContainsKey(sKey))
            {
                CurrentValue = info[sKey];
            }

            // Taken once per call, so every time token within one field shows the same instant.
            DateTime dtNow = System.DateTime.Now;
            string FileNameWithExtension = Path.GetFileName(InputFile);
            string FileNameOnly = Path.GetFileNameWithoutExtension(InputFile);
            string FolderName = Path.GetFileName(Path.GetDirectoryName(InputFile));
            string FolderPath = Path.GetDirectoryName(InputFile);
            FileInfo fileInformation = new FileInfo(InputFile);
            string ParsedValueForOutput = ParsingValue;

            // Preliminary Fixed Attribute Replacement
            ParsedValueForOutput = ParsedValueForOutput.Replace(GeneralConstants.CustomAttributeCurrentSecond, dtNow.Second.ToString(GeneralConstants.NumberFormatTwoPlacesWithZeroes))
                                                       .Replace(GeneralConstants.CustomAttributeCurrentMinute, dtNow.Minute.ToString(GeneralConstants.NumberFormatTwoPlacesWithZeroes))
                                                       .Replace(GeneralConstants.CustomAttributeCurrentHour, dtNow.Hour.ToString(GeneralConstants.NumberFormatTwoPlacesWithZeroes))
                                                       .Replace(GeneralConstants.CustomAttributeCurrentYear, dtNow.Year.ToString(GeneralConstants.NumberFormatNatural))
                                                       .Replace(GeneralConstants.CustomAttributeCurrentMonth, dtNow.Month.ToString(GeneralConstants.NumberFormatTwoPlacesWithZeroes))
                                                       .Replace(GeneralConstants.CustomAttributeCurrentDay, dtNow.Day.ToString(GeneralConstants.NumberFormatTwoPlacesWithZeroes))
                                                       .Replace(GeneralConstants.CustomAttributeCurrentDateTime, dtNow.ToString())
                                                       .Replace(GeneralConstants.CustomAttributeCurrentTime, dtNow.ToShortTimeString())
                                                       .Replace(GeneralConstants.CustomAttributeCurrentDate, dtNow.ToShortDateString())
                                                       .Replace(GeneralConstants.CustomAttributeFileLastAccessDate, fileInformation.LastAccessTime.ToString())
                                                       .Replace(GeneralConstants.CustomAttributeFileCreationDate, fileInformation.CreationTime.ToString())
                                                       .Replace(GeneralConstants.CustomAttributeFileLastModifiedDate, fileInformation.LastWriteTime.ToString())
                                                       .Replace(GeneralConstants.CustomAttributeFilePathWithoutFileName, FolderPath)
                                                       .Replace(GeneralConstants.CustomAttributeFolderName, FolderName)
                                                       .Replace(GeneralConstants.CustomAttributeFileName, InputFile)
                                                       .Replace(GeneralConstants.CustomAttributeFileNameNoExtension, FileNameOnly)
                                                       .Replace(GeneralConstants.CustomAttributeFileNameWithExtension, FileNameWithExtension)
                                                       .Replace(GeneralConstants.CustomAttributePdfObjectPrevious, CurrentValue);

            // Parsing of variable patterns

            // Replace
            int pos = 0;
            // Expression syntax: trigger, pattern, summary separator, value separator,
            // replacement, summary separator. The closing search starts one character past the
            // trigger, so the pattern is at least one character long. The whole span is replaced
            // by the result of applying the pattern to the previous value, not to the template
            // text.
            while (true)
            {
                // Trigger Parameter
                pos = ParsedValueForOutput.IndexOf(GeneralConstants.CustomAttributeReplace, pos);

                if (pos >= 0)
                {
                    // Substring of Index
                    int posOpen = pos;
                    pos += GeneralConstants.CustomAttributeReplace.Length;
                    int posClose = ParsedValueForOutput.IndexOf(GeneralConstants.CustomAttributeSummarySeparator, pos + 1);
                    // PatternText is the regex between the trigger and the next summary
                    // separator. It is unescaped before use, while its replacement text is used as
                    // typed.
                    string PatternText = ParsedValueForOutput.Substring(pos, posClose - pos);

                    // Substring of Index
                    int posOpenRegex = ParsedValueForOutput.IndexOf(GeneralConstants.CustomAttributeValueSeparator, posClose);
                    int posCloseRegex = ParsedValueForOutput.IndexOf(GeneralConstants.CustomAttributeSummarySeparator, posOpenRegex + 1);

                    // If no value separator follows, the trigger stays as text and the scan
                    // resumes after it, because pos was already advanced past it.
                    if (posOpenRegex >= 0)
                    {
                        posOpenRegex += GeneralConstants.CustomAttributeValueSeparator.Length;
                        string ReplacementText = ParsedValueForOutput.Substring(posOpenRegex, posCloseRegex - posOpenRegex);
                        string Pattern = Utilities.UnescapeString(PatternText);
                        string ReplacementV = ReplaceMatches(CurrentValue, Pattern, ReplacementText);
                        // Moving past the closing separator marks the end of the span to cut out.
                        // The scan then resumes after the inserted result, so a replacement that
                        // contains the trigger is not expanded again.
                        posCloseRegex += GeneralConstants.CustomAttributeSummarySeparator.Length;

                        // Any text after the closing separator is kept after the replacement.
                        if (posCloseRegex < ParsedValueForOutput.Length)
                        {
                            ParsedValueForOutput = ParsedValueForOutput.Substring(0, posOpen) + ReplacementV + ParsedValueForOutput.Substring(posCloseRegex);
                        }
                        else
                        {
                            ParsedValueForOutput = ParsedValueForOutput.Substring(0, posOpen) + ReplacementV;
                        }

                        // Control next loop executions
                        pos = posOpen + ReplacementV.Length;
                    }
                }
                else
                {
                    break;
                }
            }

            // Replace (unescaped pattern with further escape replacements)
            pos = 0;
            // Uses the same syntax and splicing as the first loop with its own trigger. After
            // unescaping, the pattern gets two more fixed substitutions before use.
            while (true)
            {
                // Trigger Parameter
                pos = ParsedValueForOutput.IndexOf(GeneralConstants.CustomAttributeReplaceNoUnesc, pos);

                if (pos >= 0)
                {
                    // Substring of Index
                    int posOpen = pos;
                    pos += GeneralConstants.CustomAttributeReplaceNoUnesc.Length;
                    int posClose = ParsedValueForOutput.IndexOf(GeneralConstants.CustomAttributeSummarySeparator, pos + 1);
                    string PatternText = ParsedValueForOutput.Substring(pos, posClose - pos);

                    // Substring of Index
                    int posOpenRegex = ParsedValueForOutput.IndexOf(GeneralConstants.CustomAttributeValueSeparator, posClose);
                    int posCloseRegex = ParsedValueForOutput.IndexOf(GeneralConstants.CustomAttributeSummarySeparator, posOpenRegex + 1);

                    if (posOpenRegex >= 0)
                    {
                        posOpenRegex += GeneralConstants.CustomAttributeValueSeparator.Length;
                        string ReplacementText = ParsedValueForOutput.Substring(posOpenRegex, posCloseRegex - posOpenRegex);
                        string Pattern = Utilities.UnescapeString(PatternText);
                        // The double-backslash substitution runs first, so its output is seen by
                        // the second substitution.
                        Pattern = Pattern.Replace(GeneralConstants.CustomDoubleBackslashOldValue, GeneralConstants.CustomDoubleBackslashNewValue).Replace(GeneralConstants.CustomSecondEscapeOldValue, GeneralConstants.CustomSecondEscapeNewValue);
                        string ReplacementV = ReplaceMatches(CurrentValue, Pattern, ReplacementText);
                        posCloseRegex += GeneralConstants.CustomAttributeSummarySeparator.Length;

                        if (posCloseRegex < ParsedValueForOutput.Length)
                        {
                            ParsedValueForOutput = ParsedValueForOutput.Substring(0, posOpen) + ReplacementV + ParsedValueForOutput.Substring(posCloseRegex);
                        }
                        else
                        {
                            ParsedValueForOutput = ParsedValueForOutput.Substring(0, posOpen) + ReplacementV;
                        }

                        // Control next loop executions
                        pos = posOpen + ReplacementV.Length;
                    }
                }
                else
                {
                    break;
                }
            }

            // Replace (pattern used as written)
            pos = 0;
            // Third form: same syntax, but the pattern text goes to Regex exactly as typed, with
            // no unescaping.
            while (true)
            {
                // Trigger Parameter
                pos = ParsedValueForOutput.IndexOf(GeneralConstants.CustomAttributeReplaceNoUnescNoRep, pos);

                if (pos >= 0)
                {
                    // Substring of Index
                    int posOpen = pos;
                    pos += GeneralConstants.CustomAttributeReplaceNoUnescNoRep.Length;
                    int posClose = ParsedValueForOutput.IndexOf(GeneralConstants.CustomAttributeSummarySeparator, pos + 1);
                    string PatternText = ParsedValueForOutput.Substring(pos, posClose - pos);

                    // Substring of Index
                    int posOpenRegex = ParsedValueForOutput.IndexOf(GeneralConstants.CustomAttributeValueSeparator, posClose);
                    int posCloseRegex = ParsedValueForOutput.IndexOf(GeneralConstants.CustomAttributeSummarySeparator, posOpenRegex + 1);

                    if (posOpenRegex >= 0)
                    {
                        posOpenRegex += GeneralConstants.CustomAttributeValueSeparator.Length;
                        string ReplacementText = ParsedValueForOutput.Substring(posOpenRegex, posCloseRegex - posOpenRegex);
                        // An invalid pattern throws from the Regex constructor. The exception
                        // leaves this method, and UpdatePdfMetadata reports it as a failure of the
                        // whole file.
                        string ReplacementV = ReplaceMatches(CurrentValue, PatternText, ReplacementText);
                        posCloseRegex += GeneralConstants.CustomAttributeSummarySeparator.Length;

                        if (posCloseRegex < ParsedValueForOutput.Length)
                        {
                            ParsedValueForOutput = ParsedValueForOutput.Substring(0, posOpen) + ReplacementV + ParsedValueForOutput.Substring(posCloseRegex);
                        }
                        else
                        {
                            ParsedValueForOutput = ParsedValueForOutput.Substring(0, posOpen) + ReplacementV;
                        }

                        // Control next loop executions
                        pos = posOpen + ReplacementV.Length;
                    }
                }
                else
                {
                    break;
                }
            }

            // Formatted current date
            while (true)
            {
                // Substring of Index
                int posOpen = ParsedValueForOutput.IndexOf(GeneralConstants.CustomAttributeDateFormat);

                // Syntax: trigger, .NET date format string, closing separator. Each pass searches
                // from the start and removes one trigger, so the loop ends when none is left.
                // Example: the trigger, yyyy and the separator become the four-digit year of
                // dtNow.
                if (posOpen >= 0)
                {
                    int posFormatStart = posOpen + GeneralConstants.CustomAttributeDateFormat.Length;
                    int posClose = ParsedValueForOutput.IndexOf(GeneralConstants.CustomAttributeDateFormatSeparator, posFormatStart);
                    string DateFormat = ParsedValueForOutput.Substring(posFormatStart, posClose - posFormatStart);
                    string sTextAfter = "";

                    if (posClose < ParsedValueForOutput.Length - 1)
                    {
                        // Text after the closing separator is kept after the formatted date. Any
                        // text in front of the trigger is kept by the substring up to posOpen.
                        sTextAfter = ParsedValueForOutput.Substring(posClose + GeneralConstants.CustomAttributeDateFormatSeparator.Length);
                    }

                    // The format string goes straight to DateTime.ToString, so an invalid one can
                    // throw FormatException and fail the file.
                    ParsedValueForOutput = ParsedValueForOutput.Substring(0, posOpen) + dtNow.ToString(DateFormat) + sTextAfter;
                }
                else
                {
                    break;
                }
            }

            return ParsedValueForOutput;
        }

        /// <summary>
        /// Replaces every match of pattern in original. Each replacement is built from the template
        /// by swapping group references (the find-replace trigger, a group name, its separator) for
        /// that match's group value. All matches are found on the unchanged original, so
        /// iCumulative tracks how far earlier splices have shifted later positions. Example:
        /// original a1b22, pattern \d+, replacement &lt;&gt; matches at 1 and 3. The first splice
        /// gives a&lt;&gt;b22 with offset 1, and the second cuts at 3+1 to give a&lt;&gt;b&lt;&gt;.
        /// </summary>
        private static string ReplaceMatches(string original, string pattern, string replacement)
        {
            Regex oRegEx = new Regex(pattern);
            MatchCollection matchCol = oRegEx.Matches(original);
            string sNewValue = original;

            int iCumulative = 0;
            for (int i = 0; i < matchCol.Count; i++)
            {
                // Each match starts from a fresh copy of the template, because group values differ
                // from match to match.
                string local_replacement = replacement;

                // Perform find and replace of the regex stored
                int pos = 0;
                while (true)
                {
                    // Trigger Parameter
                    pos = local_replacement.IndexOf(GeneralConstants.CustomAttributeFindReplaceRegex, pos);

                    if (pos >= 0)
                    {
                        // Substring of Index
                        int posOpenValueEnd = local_replacement.IndexOf(GeneralConstants.CustomAttributeFindReplaceRegexSeparator, pos + 1);
                        // A name absent from the pattern gives an unsuccessful group whose value
                        // is empty, so the reference is simply removed.
                        string GroupName = local_replacement.Substring(pos + GeneralConstants.CustomAttributeFindReplaceRegex.Length, posOpenValueEnd - pos - GeneralConstants.CustomAttributeFindReplaceRegex.Length);
                        if (posOpenValueEnd + 1 < local_replacement.Length)
                        {
                            local_replacement = local_replacement.Substring(0, pos) + matchCol[i].Groups[GroupName].Value + local_replacement.Substring(posOpenValueEnd + GeneralConstants.CustomAttributeFindReplaceRegexSeparator.Length);
                        }
                        else
                        {
                            local_replacement = local_replacement.Substring(0, pos) + matchCol[i].Groups[GroupName].Value;
                        }

                        // The scan resumes after the inserted value, so group text that looks like
                        // a reference is not expanded.
                        pos = pos + matchCol[i].Groups[GroupName].Value.Length;
                    }
                    else
                    {
                        break;
                    }
                }

                sNewValue = sNewValue.Substring(0, matchCol[i].Index + iCumulative) + local_replacement + sNewValue.Substring(matchCol[i].Index + matchCol[i].Value.Length + iCumulative);

                // Setup cumulative
                iCumulative = iCumulative + local_replacement.Length - matchCol[i].Value.Length;
            }

            // With no matches, the original comes back unchanged.
            return sNewValue;
        }
    }
}
