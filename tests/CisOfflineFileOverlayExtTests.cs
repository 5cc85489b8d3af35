/*
 * Drives CisOfflineFileOverlayExt through its shell interface, using the test registry and a fresh
 * temporary folder for each test. Registration is checked through the identifier subkey it writes
 * and removes. Membership is checked on a file that was only extended, a file with written data
 * and a missing file. GetOverlayInfo is checked for the icon path built from InstallDir and for
 * leaving a too-short buffer alone.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using CisLib;
using Microsoft.Win32;
using Xunit;

namespace CisShellExtension
{
    public class CisOfflineFileOverlayExtTests : RegistryTest, IDisposable
    {
        /// <summary>
        /// This is the exact subkey name that registration is expected to use, leading spaces
        /// included.
        /// </summary>
        private const string OverlayKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ShellIconOverlayIdentifiers\\   1CisOfflineFileOverlayExt";
        private readonly IShellIconOverlayHandler handler = new CisOfflineFileOverlayExt();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own randomly named
        /// folder, which Dispose deletes recursively.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public CisOfflineFileOverlayExtTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void RegisterAddsTheOverlayIdentifierAndUnregisterRemovesIt()
        {
            CisOfflineFileOverlayExt.Register(typeof(CisOfflineFileOverlayExt));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(OverlayKey))
            {
                Assert.Equal("{ACBB1B1B-41E6-4DD1-A2A9-981CE9A6DA12}", key.GetValue(""));
            }

            CisOfflineFileOverlayExt.Unregister(typeof(CisOfflineFileOverlayExt));
            Assert.Null(Registry.LocalMachine.OpenSubKey(OverlayKey));
        }

        [Fact]
        public void IsMemberOfOnlyForOfflinePlaceholders()
        {
            string placeholder = Path.Combine(dir, "placeholder");
            using (FileStream stream = File.Create(placeholder))
            {
                // The file is extended to 4096 bytes with no data written, which is the shape this
                // test expects to get an overlay.
                stream.SetLength(4096);
            }
            string withData = Path.Combine(dir, "data");
            File.WriteAllText(withData, "data");

            Assert.Equal(0, handler.IsMemberOf(placeholder, 0));
            // The same file is given in Windows form, with backslashes and a leading backslash,
            // and must still match.
            Assert.Equal(0, handler.IsMemberOf("\\" + placeholder.Replace('/', '\\'), 0));
            // A file with content and a missing file must both give 1 (S_FALSE) rather than an
            // error.
            Assert.Equal(1, handler.IsMemberOf(withData, 0));
            Assert.Equal(1, handler.IsMemberOf(Path.Combine(dir, "missing"), 0));
        }

        [Fact]
        public void GetOverlayInfoGivesTheIconFileUnderInstallDir()
        {
            Registry.LocalMachine.CreateSubKey(CisStrings.RegistryInstallDirPath).SetValue("InstallDir", "/opt/cis/");
            // The expected path is built with Path.Combine, so its separator follows the
            // platform's joining rule for a base that ends in a backslash.
            string expected = Path.Combine("/opt/cis/icons\\", "CloudStatusIcon.ico");
            // 520 bytes hold MAX_PATH (260) UTF-16 characters.
            IntPtr buffer = Marshal.AllocHGlobal(520);
            try
            {
                int iconIndex;
                uint flags;
                Assert.Equal(0, handler.GetOverlayInfo(buffer, 520, out iconIndex, out flags));
                Assert.Equal(expected, Marshal.PtrToStringUni(buffer));
                Assert.Equal(0, iconIndex);
                // Flags 1 is the shell's ISIOI_ICONFILE bit, which says the icon file field was
                // filled.
                Assert.Equal(1u, flags);

                // Zeroed bytes the size of the path without its terminator are passed as the size,
                // and the buffer must come back byte for byte unchanged.
                byte[] untouched = new byte[expected.Length * 2];
                Marshal.Copy(untouched, 0, buffer, untouched.Length);
                handler.GetOverlayInfo(buffer, untouched.Length, out iconIndex, out flags);
                byte[] after = new byte[untouched.Length];
                Marshal.Copy(buffer, after, 0, after.Length);
                Assert.Equal(untouched, after);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            int priority;
            Assert.Equal(0, handler.GetPriority(out priority));
            // The handler is expected to report priority 0 with S_OK.
            Assert.Equal(0, priority);
        }
    }
}
