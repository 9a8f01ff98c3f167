using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Protect;

namespace AppEnter
{
    /// <summary>
    /// Запуск программы: регистрация, вход, главное окно.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Таблица защиты: каждая строка и каждый столбец - перестановка цифр 0-9.
        /// </summary>
        private static readonly string[] SecurityArray = new string[] { "0789652134", "8475930621", "7143528906", "4612307589", "1960284375",
            "6598071243", "9357846012", "5234719860", "3021465798", "2806193457" };

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Папка программы в LocalApplicationData: в ней файл регистрации и файлы новых баз данных.
            Directory.CreateDirectory(Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\") + "\\" + Application.ProductName.Replace(":", ""));
            protect.setSecurityArray(SecurityArray);
            if (new ProtectForm(null, Path.Combine(Application.StartupPath, "Руководство пользователя.doc")).ShowDialog() != DialogResult.OK)
            {
                return;
            }
            if (CreateEnterForm().ShowDialog() != DialogResult.OK)
            {
                return;
            }
            Application.Run(new MainForm(Convert.ToString(ProductKey().GetValue("DBName"))));
        }

        /// <summary>
        /// Ключ программы HKCU\Software\&lt;имя программы&gt;; создаётся, если его нет.
        /// </summary>
        public static RegistryKey ProductKey()
        {
            return Registry.CurrentUser.CreateSubKey("Software\\" + Application.ProductName);
        }

        /// <summary>
        /// Окно входа с сохранённым входом; если вход сохранён, оно входит само.
        /// </summary>
        public static EnterForm CreateEnterForm()
        {
            RegistryKey key = ProductKey();
            string server = Convert.ToString(key.GetValue("ServerName", "1"));
            string dbName = Convert.ToString(key.GetValue("DBName", "1"));
            string user = Convert.ToString(key.GetValue("UserName", ""));
            // Пароль хранится зашифрованным ключом текущего пользователя (см. EnterForm); пароль,
            // который не расшифровывается, не сохранён.
            string password = "";
            try
            {
                password = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(Convert.ToString(key.GetValue("Password", ""))), null, DataProtectionScope.CurrentUser));
            }
            catch (CryptographicException)
            {
            }
            return new EnterForm(dbName, server, password, user, CreationScript(), user != "" && password != "");
        }

        /// <summary>
        /// Скрипт создания базы данных, разбитый на пакеты по строкам GO.
        /// </summary>
        public static string[] CreationScript()
        {
            return WorkWithBD.Properties.Resources.Script_create_BD.Split(new string[] { "\r\nGO\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
