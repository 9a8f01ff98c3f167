/*
 * Reads and writes values under HKEY_CURRENT_USER\Software\<product>, where the product name is
 * the entry assembly's AssemblyProduct attribute, fetched by GetProductName on every call.
 * ReadRegistryValue only opens the key, while WriteRegistryValue creates it if needed. Both close
 * the key and report through their bool result whether the key could be opened.
 */
using System;
using Microsoft.Win32;
using ExportImport.Properties;

using System.Reflection;

namespace ExportImport
{
    /// <summary>
    /// The class name hides Microsoft.Win32.Registry inside this namespace, which is why the
    /// methods spell out the full Microsoft.Win32 name.
    /// </summary>
    public class Registry
    {
        /// <summary>
        /// Чтение ключа
        /// </summary>
        /// <param name="ParamName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ReadRegistryValue(string ParamName, ref object value)
        {
            RegistryKey Key = null;
            string AppName = string.Empty;
            
            if ((Key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\" + GetProductName(ref AppName))) != null)
            {
                // A missing value name yields null in value, but true is still returned, because
                // true means only that the key exists.
                value = Key.GetValue(ParamName);
                Key.Close();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Запись в ключ
        /// </summary>
        /// <param name="ParamName"></param>
        /// <param name="value"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool WriteRegistryValue(string ParamName, object value, int type)
        {
            RegistryKey Key = null;
            string AppName = string.Empty;

            if ((Key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\" + GetProductName(ref AppName))) != null)
            {
                // Only RegistryValueKind.String is written. Any other type code skips SetValue but
                // still returns true.
                switch (type)
                {
                    case (int)RegistryValueKind.String:
                        {
                            Key.SetValue(ParamName, value, RegistryValueKind.String);
                            break;
                        }
                }
                Key.Close();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Метод получает название программы
        /// </summary>
        /// <param name="ProductName"></param>
        /// <returns></returns>
        public static string GetProductName(ref string ProductName)
        {
            object[] Attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            // Without the attribute, ProductName keeps whatever the caller passed in, and that
            // value is returned.
            if (Attributes.Length > 0) { ProductName = ((AssemblyProductAttribute)(Attributes[0])).Product; }
            return ProductName;
        }
    }
}
