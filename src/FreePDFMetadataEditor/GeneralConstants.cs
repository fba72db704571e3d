namespace FreePDFMetadataEditor
{
    public static class GeneralConstants
    {
        // Columns of the file list and of the custom field table
        public const string DataTableFileListColumn1Name = "File";
        public const string DataTableFileListColumn2Name = "Password";
        public const string DataTableFileListColumn3Name = "SourceFolder";
        public const string CustomAttributeName = "Name";
        public const string CustomAttributeValue = "Value";

        // Info keys of the standard fields
        public const string PDFMetadataEditorObjectAuthor = "Author";
        public const string PDFMetadataEditorObjectCreator = "Creator";
        public const string PDFMetadataEditorObjectKeywords = "Keywords";
        public const string PDFMetadataEditorObjectCreationDate = "CreationDate";
        public const string PDFMetadataEditorObjectModificationDate = "ModDate";
        public const string PDFMetadataEditorObjectTitle = "Title";
        public const string PDFMetadataEditorObjectSubject = "Subject";

        // These replace the input file's extension
        public const string DefaultTempFileSuffix = "_updated.pdf";
        public const string DefaultBackupFileSuffix = "_backup.pdf";

        public const string NumberFormatTwoPlacesWithZeroes = "00";
        public const string NumberFormatNatural = "0";

        // Keys of texts in Resources
        public const string RadiobuttonSameFolderTextValue = "RB_SameFolder";
        public const string RadiobuttonFolderHierarchyTextValue = "RB_FolderHierarchy";
        public const string RadiobuttonSameFolderNewBatchTextValue = "RB_SameFolderNewBatch";
        public const string MessageCannotCreateTargetFolder = "MSG_CannotCreateTargetFolder";
        public const string MessageCannotReadFile = "MSG_CannotReadFile";
        public const string MessagePasswordNotProvided = "MSG_PasswordNotProvided";
        public const string MessageDone = "MSG_Done";
        public const string ProgressMessageUserInputOfPassword = "PRG_UserInputOfPassword";
        public const string ProgressMessageUpdating = "PRG_Updating";

        // Placeholders in a field value
        public const string CustomAttributeCurrentSecond = "[Second]";
        public const string CustomAttributeCurrentMinute = "[Minute]";
        public const string CustomAttributeCurrentHour = "[Hour]";
        public const string CustomAttributeCurrentYear = "[Year]";
        public const string CustomAttributeCurrentMonth = "[Month]";
        public const string CustomAttributeCurrentDay = "[Day]";
        public const string CustomAttributeCurrentDateTime = "[DateTime]";
        public const string CustomAttributeCurrentTime = "[Time]";
        public const string CustomAttributeCurrentDate = "[Date]";
        public const string CustomAttributeFileLastAccessDate = "[FileAccessed]";
        public const string CustomAttributeFileCreationDate = "[FileCreated]";
        public const string CustomAttributeFileLastModifiedDate = "[FileModified]";
        public const string CustomAttributeFilePathWithoutFileName = "[FolderPath]";
        public const string CustomAttributeFolderName = "[FolderName]";
        public const string CustomAttributeFileName = "[FilePath]";
        public const string CustomAttributeFileNameNoExtension = "[FileNameNoExt]";
        public const string CustomAttributeFileNameWithExtension = "[FileName]";
        public const string CustomAttributePdfObjectPrevious = "[Previous]";

        // {Replace:PATTERN}{REPLACEMENT}, with [Group:NAME] inside REPLACEMENT
        public const string CustomAttributeReplace = "{Replace:";
        public const string CustomAttributeReplaceNoUnesc = "{ReplaceLiteral:";
        public const string CustomAttributeReplaceNoUnescNoRep = "{ReplaceRaw:";
        public const string CustomAttributeSummarySeparator = "}";
        public const string CustomAttributeValueSeparator = "}{";
        public const string CustomAttributeFindReplaceRegex = "[Group:";
        public const string CustomAttributeFindReplaceRegexSeparator = "]";

        // After unescaping, {ReplaceLiteral:} makes backslashes and dots match themselves
        public const string CustomDoubleBackslashOldValue = @"\";
        public const string CustomDoubleBackslashNewValue = @"\\";
        public const string CustomSecondEscapeOldValue = ".";
        public const string CustomSecondEscapeNewValue = @"\.";

        // [DateFormat:FORMAT]
        public const string CustomAttributeDateFormat = "[DateFormat:";
        public const string CustomAttributeDateFormatSeparator = "]";
    }
}
