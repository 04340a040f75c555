using System;
using Microsoft.Win32;

namespace DALTETEC.GARSALIX.Infrastructure.Windows.Registry
{
    /// <summary>
    /// Reads and writes registry values. The product's own values live under HKEY_CURRENT_USER\Software\DALTETEC\GARSALIX.
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// The product key, relative to HKEY_CURRENT_USER.
        /// </summary>
        public const string ProductKeyPath = @"Software\DALTETEC\GARSALIX";

        /// <summary>
        /// Reads a value of a sub key of the product key as a string.
        /// </summary>
        /// <param name="keyName">The sub key of the product key (e.g. <c>Window\Placements</c>).</param>
        /// <param name="valueName">The name of the value.</param>
        /// <param name="defaultValue">Returned when the key or the value does not exist.</param>
        public static string GetStringValue(string keyName, string valueName, string defaultValue)
        {
            using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(GetProductSubKeyPath(keyName), false))
            {
                if (key == null)
                {
                    return defaultValue;
                }

                object value = key.GetValue(valueName);
                return value != null ? value.ToString() : defaultValue;
            }
        }

        /// <summary>
        /// Writes a string value into a sub key of the product key, creating the key if needed.
        /// </summary>
        public static void SetStringValue(string keyName, string valueName, string value)
        {
            EnsureRegistryKeyAndSetValue(Microsoft.Win32.Registry.CurrentUser, GetProductSubKeyPath(keyName), valueName, value, RegistryValueKind.String);
        }

        /// <summary>
        /// Creates (or opens) <paramref name="keyPath"/> under <paramref name="rootKey"/> and writes a value of the given kind.
        /// </summary>
        public static void EnsureRegistryKeyAndSetValue(RegistryKey rootKey, string keyPath, string valueName, object value, RegistryValueKind valueKind)
        {
            if (rootKey == null)
            {
                throw new ArgumentNullException("rootKey");
            }

            // a DWORD is stored from an Int32: keep the bits of unsigned values above Int32.MaxValue
            if (valueKind == RegistryValueKind.DWord && value is uint)
            {
                value = unchecked((int)(uint)value);
            }

            using (RegistryKey key = rootKey.CreateSubKey(keyPath))
            {
                key.SetValue(valueName, value, valueKind);
            }
        }

        private static string GetProductSubKeyPath(string keyName)
        {
            return string.IsNullOrEmpty(keyName) ? ProductKeyPath : ProductKeyPath + @"\" + keyName;
        }
    }
}
