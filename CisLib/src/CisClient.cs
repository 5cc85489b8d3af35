namespace CisLib
{
    public class CisClient
    {
        ///<summary>
        /// This method gets the installation path of CIS Product. The path can
        /// be configured so it reads the registry to get the install directory path.
        ///</summary>
        public static string GetCisProductInstallPath() {
            RegistryUtils registryUtils = new RegistryUtils();
            // Gives string.Empty when the key is missing and null when only the value is missing.
            return registryUtils.readRegistryKey(CisStrings.RegistryInstallDirPath, "InstallDir");
        }

        public static string GetOverlayIconPath() {
            // Appends without a separator, so InstallDir must end in one; a null InstallDir gives
            // just "icons\".
            return GetCisProductInstallPath() + "icons\\";
        }


    }
}
