using System.Configuration;

namespace FreePDFMetadataEditor.Properties
{
    public sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool KeepFolderStructure
        {
            get { return (bool)this["KeepFolderStructure"]; }
            set { this["KeepFolderStructure"] = value; }
        }
    }
}
