/*
 * Tests RegistryUtils against the per-run test registry, all under SOFTWARE\CisTests, which each
 * test's constructor ensures exists. They cover values read back with their kinds, writes under a
 * missing parent that create nothing, tree copies that keep value kinds, a copy from a missing
 * source, and a tree delete that leaves the parent in place. The registry folder is cleared only
 * once per run, so each test uses its own subkey names.
 */
using Microsoft.Win32;
using Xunit;

namespace CisLib
{
    public class RegistryUtilsTests : RegistryTest
    {
        private const string Root = "SOFTWARE\\CisTests";
        private readonly RegistryUtils utils = new RegistryUtils();

        public RegistryUtilsTests()
        {
            // CreateSubKey opens the key if it already exists, so building the class for each test
            // is harmless, and Close releases the handle.
            Registry.LocalMachine.CreateSubKey(Root).Close();
        }

        [Fact]
        public void WrittenValuesReadBackWithTheirKinds()
        {
            string path = Root + "\\Values";
            // The arguments are parent path then child name, so this creates Root\Values.
            utils.createRegistrySubKey(Root, "Values");
            utils.writeRegistryKey(path, "Name", "cis");
            // An int is expected to be stored as a DWord and a string as a String, which the kind
            // checks below confirm.
            utils.writeRegistryKey(path, "Count", 7);

            Assert.True(utils.isSubkeyPresent(path));
            Assert.Equal("cis", utils.readRegistryKey(path, "Name"));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                Assert.Equal(RegistryValueKind.String, key.GetValueKind("Name"));
                Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("Count"));
                // A DWord comes back as a boxed int, so it compares equal to 7.
                Assert.Equal(7, key.GetValue("Count"));
            }
        }

        [Fact]
        public void MissingParentKeyChangesNothing()
        {
            string missing = Root + "\\Missing";
            // Writes under a parent that doesn't exist are expected to create nothing and throw
            // nothing.
            utils.createRegistrySubKey(missing, "Child");
            utils.writeRegistryKey(missing, "Name", "cis");
            utils.writeRegistryKey(missing, "Count", 7);

            Assert.False(utils.isSubkeyPresent(missing));
            // Reading a value from an absent key is expected to give an empty string rather than
            // null.
            Assert.Equal(string.Empty, utils.readRegistryKey(missing, "Name"));
        }

        [Fact]
        public void CopyRegistryKeyTreeCopiesValuesWithTheirKinds()
        {
            using (RegistryKey src = Registry.LocalMachine.CreateSubKey(Root + "\\Src"))
            using (RegistryKey sub = src.CreateSubKey("Sub"))
            {
                src.SetValue("Name", "top", RegistryValueKind.String);
                // The source gets a String value at its top and a DWord value one level down.
                sub.SetValue("Count", 3, RegistryValueKind.DWord);
            }

            // The arguments are source path, destination parent and new name, so Src is copied to
            // Root\Dst along with Sub.
            utils.CopyRegistryKeyTree(Root + "\\Src", Root, "Dst");

            using (RegistryKey dst = Registry.LocalMachine.OpenSubKey(Root + "\\Dst"))
            using (RegistryKey sub = dst.OpenSubKey("Sub"))
            {
                Assert.Equal("top", dst.GetValue("Name"));
                Assert.Equal(RegistryValueKind.String, dst.GetValueKind("Name"));
                Assert.Equal(3, sub.GetValue("Count"));
                Assert.Equal(RegistryValueKind.DWord, sub.GetValueKind("Count"));
            }
        }

        [Fact]
        public void CopyRegistryKeyTreeOfMissingSourceCopiesNothing()
        {
            // A missing source must not leave an empty destination key behind.
            utils.CopyRegistryKeyTree(Root + "\\NoSource", Root, "NoCopy");

            Assert.False(utils.isSubkeyPresent(Root + "\\NoCopy"));
        }

        [Fact]
        public void DeleteRegistryKeyTreeRemovesTheWholeTree()
        {
            // CreateSubKey also creates the intermediate Tree key, so the deleted tree has a child
            // and a value.
            Registry.LocalMachine.CreateSubKey(Root + "\\Tree\\Sub").SetValue("Name", "cis");

            utils.deleteRegistryKeyTree(Root + "\\Tree");

            Assert.False(utils.isSubkeyPresent(Root + "\\Tree"));
            // Only the named tree is removed, and its parent stays.
            Assert.True(utils.isSubkeyPresent(Root));
        }
    }
}
