namespace CisLib
{
    public class CisStrings
    {
        public static string FileOfflineStatusIcon = "CloudStatusIcon.ico";
        public static string IconPath = "C:\\Program Files\\Contoso Vendor\\CIS\\";
        public static string InstallPath = IconPath + "icons\\";
        public static string  RegistryInstallDirPath = "SOFTWARE\\OES\\CISClient";

        public CisStrings()
        {
        }
    }
}
