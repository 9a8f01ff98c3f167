using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using DBShell;
using WorkWithBD;

namespace Tests
{
    /// <summary>
    /// A fresh SQL Server database for tests (the stand-in on this machine, login User/Password),
    /// made from the program's creation script (WorkWithBD resource Script_create_BD) through
    /// Transaction.ConnectToNewBD as EnterForm's "Создать новую базу данных" does; Translator is
    /// then logged in to it (DBType MicrosoftSQL).
    ///   string db = SampleDb.Create();          every batch: MetaObjects, Otchety, Constants, the
    ///                                           sample configuration (AppEnter/Configuration:
    ///                                           tables and MetaObjects rows), the common dictionaries
    ///                                           KategoriiProzhivayushhix and Uslugi, then the demo rows
    ///                                           of every catalogue and document (e.g. KvitanciyaObOplate
    ///                                           with Nachisleniya, Prozhivayushhie with PasportnyeDannye)
    ///   SampleDb.Create(SampleDb.WithoutDemo)   the first 159 batches: everything but the demo rows
    ///   SampleDb.Create(SampleDb.SystemTables)  only MetaObjects, Otchety and Constants with its rows
    ///   SampleDb.Connect(db)                    logs Translator in to db again
    ///   SampleDb.LoadModel(db)                  HelpClass.allMetaObjects from MetaObjects, as the main
    ///                                           window loads it
    /// Each Create makes a new database under a new name and returns the name.
    /// </summary>
    public static class SampleDb
    {
        public const int WithoutDemo = 159;
        public const int SystemTables = 17;
        public static readonly string Server = "localhost";
        public const string User = "sa";
        public static readonly string Password = Environment.GetEnvironmentVariable("SA_PASSWORD");

        /// <summary>
        /// The creation script's batches as the program's start hands them to EnterForm.
        /// </summary>
        public static string[] Script()
        {
            string script = new ResourceManager("WorkWithBD.Properties.Resources", typeof(Transaction).Assembly).GetString("Script_create_BD");
            return script.Split(new string[] { "\r\nGO\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string Create(int batches = int.MaxValue)
        {
            string name = "sample_" + Guid.NewGuid().ToString("N").Substring(0, 10);
            string[] script = Script();
            if (batches < script.Length)
                Array.Resize(ref script, batches);
            for (int i = 0; i < script.Length; i++)
                script[i] = script[i].Replace("MyBase", name);
            bool created = false;
            List<string> seen = Dialogs.Answer(() => created = Transaction.ConnectToNewBD(Path.GetTempPath(), name,
                new string[] { Server, User, Password, "False", "0" }, script), DialogResult.OK);
            if (!created)
                throw new InvalidOperationException("База данных " + name + " не создана: " + string.Join("; ", seen));
            Connect(name);
            return name;
        }

        public static void Connect(string db)
        {
            Translator.CloseConnection();
            Translator.DBType = DBMS.MicrosoftSQL;
            Translator.SetConnectionParametres(Server, false, "", db, User, Password);
            Translator.OpenConnection();
            if (Translator.DBState != System.Data.ConnectionState.Open)
                throw new InvalidOperationException("Нет входа в базу данных " + db);
        }

        public static void LoadModel(string db)
        {
            GuidToNameDictionary.GuidToName = new Dictionary<string, string>();
            ReportGeneration.ReportFromBD.GetAllObjectsFromBD(HelpClass.allMetaObjects, db);
        }
    }
}
