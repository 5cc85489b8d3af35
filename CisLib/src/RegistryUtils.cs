/*
 * Reads, writes, creates, copies and deletes keys and values under HKEY_LOCAL_MACHINE in the
 * 64-bit registry view. Each method opens the base key itself and closes it in a finally block, so
 * calls share no state and every path is relative to that hive. CopyRegistryKeyTree first calls
 * createRegistrySubKey to make the destination, then reopens it and hands both keys to
 * RecurseCopyKey, which copies values and then subkeys depth first. When a parent key is missing,
 * the create, write and copy methods do nothing instead of throwing.
 */
using System;
using Microsoft.Win32;

namespace CisLib
{
    public class RegistryUtils
    {
        /// <summary>
        /// Copies the tree at srcKeyPath into a child named dstKeyName under dstKeyPath; for
        /// example, src "A\B", dst "C" and name "D" fill "C\D". If dstKeyPath is missing, no child
        /// is created, the reopen returns null and the copy is skipped.
        /// </summary>
        public void CopyRegistryKeyTree(string srcKeyPath, string dstKeyPath, string dstKeyName)
        {
            // Registry64 selects the 64-bit view even from a 32-bit process, matching every other
            // method here.
            RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            try
            {
                RegistryKey srcKey = root.OpenSubKey(srcKeyPath,
                    RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (srcKey != null)
                {
                    try
                    {
                        // The child must exist before it can be opened for writing; if it already
                        // exists, same-named values are overwritten and its other values are kept.
                        createRegistrySubKey(dstKeyPath, dstKeyName);
                        RegistryKey dstKey = root.OpenSubKey(dstKeyPath + "\\" + dstKeyName,
                            RegistryKeyPermissionCheck.ReadWriteSubTree);
                        try
                        {
                            if (dstKey != null)
                            {
                                RecurseCopyKey(srcKey, dstKey);
                            }
                        }
                        finally
                        {
                            if (dstKey != null)
                                dstKey.Close();
                        }
                    }                
                    finally
                    {
                        srcKey.Close();
                    }
                }
            }
            finally
            {
                root.Close();
            }
        }

        /// <summary>
        /// Removes keyPath with all its subkeys; DeleteSubKeyTree throws if the key is absent, and
        /// the finally still closes the root.
        /// </summary>
        public void deleteRegistryKeyTree(string keyPath)
        {
            RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            try
            {
                root.DeleteSubKeyTree(keyPath);
            }
            finally
            {
                root.Close();
            }
        }

        /// <summary>
        /// Copies every value with its original kind, then recreates each subkey under
        /// destinationKey and recurses into it.
        /// </summary>
        public void RecurseCopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
        {
            foreach (string valueName in sourceKey.GetValueNames())
            {
                object objValue = sourceKey.GetValue(valueName);
                RegistryValueKind valKind = sourceKey.GetValueKind(valueName);
                destinationKey.SetValue(valueName, objValue, valKind);
            }

            //For Each subKey 
            //Create a new subKey in destinationKey 
            //Call myself 
            foreach (string sourceSubKeyName in sourceKey.GetSubKeyNames())
            {
                // Opened read-only, which is enough because this side is only read.
                RegistryKey sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName);
                // CreateSubKey opens the key if it already exists, so repeated copies merge rather
                // than fail.
                RegistryKey destSubKey = destinationKey.CreateSubKey(sourceSubKeyName);
                RecurseCopyKey(sourceSubKey, destSubKey);
            }
        }

        /// <summary>
        /// Creates newKey under keyPath; if keyPath is missing, nothing is created and no error is
        /// raised.
        /// </summary>
        public void createRegistrySubKey(string keyPath, string newKey)
        {
               RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
               try
               {
                   RegistryKey subKey = root.OpenSubKey(keyPath,
                       RegistryKeyPermissionCheck.ReadWriteSubTree);
                   if (subKey != null)
                   {
                       try
                       {
                           subKey.CreateSubKey(newKey);
                       }
                       finally
                       {
                           subKey.Close();
                       }
                   }
               }
               finally
               {
                   root.Close();
               }
        }
        /// <summary>
        /// Stores value as REG_SZ, creating or replacing it; a missing keyPath makes the call a
        /// no-op.
        /// </summary>
        public void writeRegistryKey(string keyPath, string key, string value)
        {
            RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            try
            {
                RegistryKey subKey = root.OpenSubKey(keyPath,
                    RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (subKey != null)
                {
                    try
                    {
                        subKey.SetValue(key, value, RegistryValueKind.String);
                    }
                    finally
                    {
                        subKey.Close();
                    }
                }
            }
            finally
            {
                root.Close();
            }

        }

        /// <summary>
        /// Same as the string overload, but the value is stored as a 32-bit REG_DWORD.
        /// </summary>
        public void writeRegistryKey(string keyPath, string key, int value)
        {
            RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            try
            {
                RegistryKey subKey = root.OpenSubKey(keyPath,
                    RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (subKey != null)
                {
                    try
                    {
                        subKey.SetValue(key, value, RegistryValueKind.DWord);
                    }
                    finally
                    {
                        subKey.Close();
                    }
                }
            }
            finally
            {
                root.Close();
            }

        }

        /// <summary>
        /// Returns string.Empty when keyPath is missing and null when the key exists without that
        /// value; the cast throws if the value is not a string, such as a DWORD.
        /// </summary>
        public string readRegistryKey(string keyPath, string key)
        {
            string val = string.Empty;
            RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            try
            {
                RegistryKey subKey = root.OpenSubKey(keyPath);
                if (subKey != null)
                {
                    try
                    {
                        val = (string)subKey.GetValue(key);
                    }
                    finally
                    {
                        subKey.Close();
                    }
                }
            }
            finally
            {
                root.Close();
            }
            return val;
        }

        //check if keypath is present
        public bool isSubkeyPresent(string keyPath)
        {
            // Presence is tested by opening the key read-only; a key the caller may not read
            // throws rather than returning false.
            bool retVal = false;
            RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            try
            {
                RegistryKey subKey = root.OpenSubKey(keyPath, RegistryKeyPermissionCheck.ReadSubTree);
                if (subKey != null)
                {
                    retVal = true;
                    subKey.Close();
                }
            }
            finally
            {
                root.Close();
            }
            return retVal;
        }
     }
}
