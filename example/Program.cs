/*
 * Stands in for regasm and Windows Explorer so the overlay handler can be driven from a command
 * line. "register <folder>" stores the folder as InstallDir in HKLM and then runs the COM
 * registration methods of the extension assembly, and "unregister" runs its unregistration
 * methods. Any other non-empty argument list is taken as paths: the overlay identifiers that
 * registration left in HKLM are read back, and each is resolved to a class in the same assembly.
 * That class is then asked for its icon file, its priority and, for each path, whether it draws an
 * overlay.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using CisLib;
using Microsoft.Win32;

namespace CisShellExtension
{
    // Plays the overlay handler's hosts, which Windows alone has: regasm, which registers it,
    // and Windows Explorer, which loads it and asks it about the files that it shows.
    public class Program
    {
        /// <summary>
        /// Each handler gets its own subkey here, and that subkey's default value holds the
        /// handler's CLSID in braces; Explore reads this layout back.
        /// </summary>
        private const string OverlayIdentifiersPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ShellIconOverlayIdentifiers";
        /// <summary>
        /// The icon buffer holds this many UTF-16 characters, so it is allocated as MAX_PATH * 2
        /// bytes.
        /// </summary>
        private const int MAX_PATH = 260;

        public static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "register")
            {
                // What the CIS installer does before regasm.
                Registry.LocalMachine.CreateSubKey(CisStrings.RegistryInstallDirPath).Close();
                // The subkey is created first so that writing InstallDir has a key to land in.
                new RegistryUtils().writeRegistryKey(CisStrings.RegistryInstallDirPath, "InstallDir", args[1]);
                // Each marked method is passed its declaring type, the same argument regasm gives.
                CallComFunctions(typeof(ComRegisterFunctionAttribute));
            }
            else if (args.Length == 1 && args[0] == "unregister")
            {
                CallComFunctions(typeof(ComUnregisterFunctionAttribute));
            }
            else if (args.Length > 0)
            {
                // This branch takes any argument list that matched neither command; for example a
                // bare "register" with no folder is checked as the path "register".
                Explore(args);
            }
            else
            {
                Console.Error.WriteLine("usage: register <InstallDir> | unregister | <path>...");
                // A non-zero exit code is returned only when there are no arguments at all.
                return 1;
            }
            return 0;
        }

        // As regasm (/u) does: calls each type's methods that carry the attribute with the type.
        private static void CallComFunctions(Type attribute)
        {
            // Only the extension's assembly is scanned, not this program's, so only its
            // registration methods run.
            foreach (Type type in typeof(CisOfflineFileOverlayExt).Assembly.GetTypes())
            {
                // Non-public methods are included so that private registration methods are found;
                // instance methods are left out because Invoke is given no target.
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                {
                    if (method.IsDefined(attribute, false))
                    {
                        method.Invoke(null, new object[] { type });
                    }
                }
            }
        }

        // As Explorer does: loads each registered overlay handler and asks it about the paths.
        private static void Explore(string[] paths)
        {
            // OpenSubKey gives null when nothing has been registered yet, and the null check turns
            // that into an empty list.
            RegistryKey identifiers = Registry.LocalMachine.OpenSubKey(OverlayIdentifiersPath);
            string[] names = identifiers == null ? new string[0] : identifiers.GetSubKeyNames();
            if (names.Length == 0)
            {
                Console.WriteLine("No icon overlay handler is registered.");
                return;
            }
            foreach (string name in names)
            {
                // The key's default value is the CLSID string, which Guid parses in its braced
                // form.
                Guid clsid = new Guid((string)identifiers.OpenSubKey(name).GetValue(""));
                // Type.GUID comes from the class's GuidAttribute, so this lookup stands in for
                // COM's resolution of the CLSID.
                Type type = Array.Find(typeof(CisOfflineFileOverlayExt).Assembly.GetTypes(), t => t.IsClass && t.GUID == clsid);
                IShellIconOverlayHandler handler = (IShellIconOverlayHandler)Activator.CreateInstance(type);
                Console.WriteLine("Overlay handler '" + name + "': " + type.FullName);

                IntPtr buffer = Marshal.AllocHGlobal(MAX_PATH * 2);
                // Writing a terminator first makes the buffer read as an empty string if the
                // handler writes nothing into it.
                Marshal.WriteInt16(buffer, 0);
                int iconIndex;
                uint flags;
                // The capacity is passed in characters (260), not in bytes.
                handler.GetOverlayInfo(buffer, MAX_PATH, out iconIndex, out flags);
                string iconFile = Marshal.PtrToStringUni(buffer);
                Marshal.FreeHGlobal(buffer);
                // Backslashes become '/' so the existence check works on Unix; for example
                // "/opt/cis/icons\\CloudStatusIcon.ico" becomes
                // "/opt/cis/icons/CloudStatusIcon.ico".
                bool found = File.Exists(iconFile.Replace('\\', '/'));
                Console.WriteLine("  icon file: " + iconFile + (found ? " (found)" : " (not found)") + ", index " + iconIndex + ", flags " + flags);

                int priority;
                handler.GetPriority(out priority);
                Console.WriteLine("  priority: " + priority);

                foreach (string path in paths)
                {
                    // A return of 0 (S_OK) means the overlay applies, and any other result counts
                    // as no overlay.
                    bool member = handler.IsMemberOf(path, 0) == 0;
                    Console.WriteLine("  " + path + ": " + (member ? "overlay" : "no overlay"));
                }
            }
        }
    }
}
