/*
 * Shared static strings: an icon file name, install and icon folders, and a registry key path.
 */
namespace CisLib
{
    public class CisStrings
    {
        public static string FileOfflineStatusIcon = "CloudStatusIcon.ico";
        public static string InstallPath = "C:\\Program Files\\Contoso Vendor\\CIS\\";
        /// <summary>
        /// Computed once at type initialization, so later changes to InstallPath leave it
        /// unchanged.
        /// </summary>
        public static string IconPath = InstallPath + "icons\\";
        public static string  RegistryInstallDirPath = "SOFTWARE\\OES\\CISClient";

        public CisStrings()
        {
        }
    }
}
