using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using CisLib;
using System.IO;

namespace CisShellExtension
{
    /// <summary>
    /// Shell icon overlay handler: Explorer asks it, item by item, whether to draw the offline
    /// status icon.
    /// </summary>
    [ComVisible(true)]
    [Guid("ACBB1B1B-41E6-4DD1-A2A9-981CE9A6DA12")]
    public class CisOfflineFileOverlayExt : IShellIconOverlayHandler
    {
        private const uint ISIOI_ICONFILE = 0x1;
        private const int SHCNE_ASSOCCHANGED = 0x08000000;
        private const uint FILE_ATTRIBUTE_OFFLINE = 0x1000;

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr SecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.U4)]
        static extern uint GetFileAttributes(
            string lpFileName);

        /// <summary>
        /// Returns 0 (S_OK) to draw the overlay and 1 (S_FALSE) otherwise; any exception counts as
        /// no overlay.
        /// </summary>
        public int IsMemberOf(string path, uint attributes)
        {
            System.Diagnostics.Debug.WriteLine("IsMemberOf");
            int result = 1;
            try
            {

                if (isTierFile(path))
                {
                    result = 0;
                }

            }
            catch (Exception) { }
            return result;
        }

        public int GetOverlayInfo(IntPtr iconFileBuffer, int iconFileBufferSize, out int iconIndex, out uint flags)
        {
            System.Diagnostics.Debug.WriteLine("GetOverlayInfo");
            string iconLocation = Path.Combine(CisClient.GetOverlayIconPath(), CisStrings.FileOfflineStatusIcon);

            byte[] unicodeBytes = Encoding.Unicode.GetBytes(iconLocation);

            // Writes only when the path bytes plus a two-byte terminator stay below
            // iconFileBufferSize, counted in bytes. For example, a 40-character path is 80 bytes
            // and needs a size above 82. Otherwise the buffer is left as it was, yet 0 is still
            // returned.
            if (unicodeBytes.Length + 2 < iconFileBufferSize)
            {
                for (int i = 0; i < unicodeBytes.Length; i++)
                {
                    Marshal.WriteByte(iconFileBuffer, i, unicodeBytes[i]);
                }
                Marshal.WriteByte(iconFileBuffer, unicodeBytes.Length, 0);
                Marshal.WriteByte(iconFileBuffer, unicodeBytes.Length + 1, 0);
            }

            iconIndex = 0;
            // Tells the shell the buffer holds an icon file; index 0 is the first icon in it.
            flags = ISIOI_ICONFILE;

            return 0;

        }

        public int GetPriority(out int priority)
        {
            System.Diagnostics.Debug.WriteLine("GetPriority");
            // 0 is the highest overlay priority.
            priority = 0;
            return 0;
        }

        // This function is called when your COM object is registered.
        [ComRegisterFunction]
        public static void Register(Type t)
        {
            // Create a subkey under ShellIconOverlayIdentifiers. The Windows shell
            // reads this location to find the icon overlay handlers to load.
            RegistryKey keyOverlayHandler =
                Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ShellIconOverlayIdentifiers\\   1" + t.Name);
            // Explorer takes overlay identifiers in name order and uses only a limited number of
            // them, so the leading spaces sort this name early. The default value holds the CLSID
            // in braces and upper case.
            keyOverlayHandler.SetValue("", t.GUID.ToString("B").ToUpper());
            keyOverlayHandler.Close();

            // To make Windows Explorer reload its extension registry info, 
            // send a SHCNE_ASSOCCHANGED notification.
            ShellInterop.SHChangeNotify(SHCNE_ASSOCCHANGED, 0, IntPtr.Zero, IntPtr.Zero);
        }

        // This function is called when your COM object is unregistered.
        [ComUnregisterFunction]
        public static void Unregister(Type t)
        {
            // Remove the subkey created above.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ShellIconOverlayIdentifiers\\   1" + t.Name);

            // Notify the shell about the update.
            ShellInterop.SHChangeNotify(SHCNE_ASSOCCHANGED, 0, IntPtr.Zero, IntPtr.Zero);
        }

        public static bool isTierFile(string path)
        {
            System.Diagnostics.Debug.WriteLine("isTierFile: " + path);
            bool isTierFile = false;

            string target;

            // A UNC path \\server\share\f loses one backslash and becomes \\?\UNC\server\share\f.
            // A local path just gets \\?\ in front, which lifts the MAX_PATH limit.
            if (path.StartsWith("\\"))
            {
                path = path.Remove(0, 1);
                target = "\\\\?\\UNC";
            }
            else
            {
                target = "\\\\?\\";
            }
            target += path;
            System.Diagnostics.Debug.WriteLine(target);
            try
            {
                // 0x80 is FILE_READ_ATTRIBUTES and 3 is OPEN_EXISTING, so a missing file gives an
                // invalid handle and the result stays false.
                SafeFileHandle fileHandle = CreateFile(target, 0x80, 0, System.IntPtr.Zero, 3, 0, System.IntPtr.Zero);

                if (!fileHandle.IsInvalid)
                {
                    // Attributes are read by path; the handle only proves that the file opens.
                    uint attributes = GetFileAttributes(target);

                    if ((attributes & FILE_ATTRIBUTE_OFFLINE) == FILE_ATTRIBUTE_OFFLINE)
                    {
                        isTierFile = true;
                    }

                    fileHandle.Close();
                }
            }
            catch (Exception) { }

            return isTierFile;
        }
    }

    // Provides access to a function we have to call
    // when we're done.
    public sealed class ShellInterop
    {
        [DllImport("shell32.dll")]
        public extern static void SHChangeNotify(
            int eventID,
            uint flags, // Actually a combination of multiple SHCNF_XxXx flags.
            IntPtr item1, // This normally contains a pointer to an ITEMIDLIST.
            IntPtr item2);

        // You should never create an instance of this class.
        private ShellInterop() { }
    }

    [ComImport]
    [ComVisible(true)]
    [Guid("0C6C4200-C589-11D0-999A-00C04FD655E1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellIconOverlayHandler
    {
        // Returns: 
        //		S_OK 		    if this item should have the overlay
        //		S_FALSE		    if it should not
        //      E_FAIL (or error)   if the extension is not loaded (will not unload)

        [PreserveSig]
        int IsMemberOf(
         [MarshalAs(UnmanagedType.LPWStr)] string path,
         UInt32 attributes);

        // Returns:
        //      S_OK                    if the file to load exists and is returned in the out variables
        //      S_FALSE                 not handled, but don't unload
        //      E_FAIL (or error)       not handled, hence will unload

        [PreserveSig]
        int GetOverlayInfo(
           IntPtr iconFileBuffer,
           int iconFileBufferSize,
           out int iconIndex,
           out UInt32 flags);

        // Returns:
        //      S_OK		            100% confidence in the icon
        //      S_FALSE                 no opinion so far
        //      E_FAIL (or error)       no confidence in the icon, hence will unload

        [PreserveSig]
        int GetPriority(out int priority);
    }
}
