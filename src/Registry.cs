/*
 * Reads and writes string values in the current-user and local-machine registry hives. Reads
 * return a caller-given default when the key or value is missing or access throws, and writes
 * discard exceptions. Both current-user methods create the path when it is absent, so even a read
 * can leave an empty key behind.
 */
using System;
using Microsoft.Win32;

namespace ACTFMFunctions
{
    public class Registry
    {
        public static String GetRegistry(string regPath, string defString, string defValue)
        {
            RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regPath, true);

            if (key == null)
            {
                // The fallback creates the same path that the first open looked for, so
                // SetRegistry finds it afterwards.
                key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regPath);
            }

            using (key)
            try
            {
                // GetValue gives null for a missing name, so ToString throws and the catch returns
                // defValue; any value that is present comes back as its string form.
                return key.GetValue(defString).ToString();
            }
            catch (Exception)
            {
                return defValue;
            }
        }

        public static String GetRegistryHKLM(string keyRoot, string keyName, string defaultValue)
        {
            // Opened read-only, and a missing key returns defaultValue without creating anything,
            // unlike GetRegistry.
            RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyRoot, false);

            if (key == null)
                return defaultValue;

            using (key)
            try
            {
                object value = key.GetValue(keyName);

                if (value == null)
                    return defaultValue;

                return value.ToString();
            }
            catch
            { return defaultValue; }
        }


        /// <summary>
        /// Creates the key when missing. Failures are silently ignored, so nothing is written.
        /// </summary>
        public static void SetRegistry(string regPath, string defString, string defValue)
        {
            RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regPath);

            using (key)
            try
            {
                key.SetValue(defString, defValue.ToString());
            }
            catch (Exception)
            {
            }
        }

        internal static void SetRegistryHKLM(string regPath, string defString, string defValue)
        {
            // This only opens an existing key; if it is missing, SetValue throws on the null key
            // and the catch leaves nothing written.
            RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath, true);

            using (key)
            try
            {
                key.SetValue(defString, defValue.ToString());
            }
            catch
            {
            }
        }

        public static string[] GetSubKeysHKLM(string keyRoot)
        {
            RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyRoot, false);
            // A missing key yields null rather than an empty array, so callers must check before
            // iterating.
            if (key == null)
                return null;

            using (key)
                return key.GetSubKeyNames();
        }
    }
}
