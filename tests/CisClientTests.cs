/*
 * Checks that both the install path and the overlay icon folder come from the HKLM InstallDir
 * value, here "/opt/cis/".
 */
using Microsoft.Win32;
using Xunit;

namespace CisLib
{
    public class CisClientTests : RegistryTest
    {
        [Fact]
        public void InstallPathAndOverlayIconPathComeFromInstallDir()
        {
            Registry.LocalMachine.CreateSubKey(CisStrings.RegistryInstallDirPath).SetValue("InstallDir", "/opt/cis/");

            Assert.Equal("/opt/cis/", CisClient.GetCisProductInstallPath());
            Assert.Equal("/opt/cis/icons\\", CisClient.GetOverlayIconPath());
        }
    }
}
