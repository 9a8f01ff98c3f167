/*
 * Runs MigrationForm, which copies a Firebird database into the SQL Server sample database.
 * MakeFdb writes a throwaway Firebird file whose keys differ from those SQL Server will assign.
 * The tests press the form's start button, answer its open-file dialog and messages, and then
 * check row counts, progress texts and joined rows. Joined rows that show the right names prove
 * that each reference column was rewritten to the new keys. A culture with a decimal comma is in
 * force during the full run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DBShell;
using FirebirdSql.Data.FirebirdClient;
using fromFBtoMSSQL;
using Tests;
using Xunit;

public class MigrationTests {
    // Types the file name into the open-file dialog and presses its Open button.
    static Func<Form, DialogResult> OpenFile(string file) {
        return f => {
            f.ActiveControl.Text = file;
            ((Button)f.AcceptButton).PerformClick();
            return f.DialogResult == DialogResult.OK ? DialogResult.OK : DialogResult.Cancel;
        };
    }

    // A dormitory database in a Firebird file, columns as in the sample configuration. Its keys
    // are far from the ones SQL Server gives, so a reference left as it was points at no row.
    static readonly string[] Fdb = {
        "CREATE TABLE Komendanty (ID int PRIMARY KEY, FIO varchar(100), Telefon varchar(20))",
        "CREATE TABLE Obshhezhitiya (ID int PRIMARY KEY, Naimenovanie varchar(100), Adres varchar(200), \"IdKomendanta\" int)",
        "CREATE TABLE Prozhivayushhie (ID int PRIMARY KEY, FIO varchar(100), DataRozhdeniya date)",
        "CREATE TABLE PasportnyeDannye (ID int PRIMARY KEY, FORKEY int, Seriya varchar(4), Nomer varchar(6), DataVydachi date)",
        "CREATE TABLE Uslugi (ID int PRIMARY KEY, Naimenovanie varchar(100), Stoimost numeric(10,2))",
        "CREATE TABLE KvitanciyaObOplate (ID int PRIMARY KEY, Provodka char(1), Nomer varchar(10), Data timestamp, \"IdProzhivayushhego\" int, Summa numeric(10,2))",
        "CREATE TABLE Nachisleniya (ID int PRIMARY KEY, FORKEY int, \"IdUslugi\" int, Summa numeric(10,2))",
        "INSERT INTO Komendanty VALUES (705, 'Орлова Анна Петровна', '21-00-05')",
        "INSERT INTO Komendanty VALUES (703, 'Ким Олег Ильич', '21-00-03')",
        "INSERT INTO Obshhezhitiya VALUES (612, 'Общежитие М-2', 'ул. Лесная, 2', 703)",
        "INSERT INTO Obshhezhitiya VALUES (611, 'Общежитие М-1', 'ул. Лесная, 1', 705)",
        "INSERT INTO Prozhivayushhie VALUES (440, 'Иванов Иван', '1999-11-23')",
        "INSERT INTO Prozhivayushhie VALUES (430, 'О''Нил Мария', '2000-02-05')",
        "INSERT INTO PasportnyeDannye VALUES (350, 430, '4512', '345678', '2016-03-14')",
        "INSERT INTO PasportnyeDannye VALUES (360, 440, '4513', '111222', '2015-12-01')",
        "INSERT INTO Uslugi VALUES (270, 'Проживание-М', 1250.50)",
        "INSERT INTO Uslugi VALUES (260, 'Стирка-М', 99.99)",
        "INSERT INTO KvitanciyaObOplate VALUES (180, '1', 'К-1', '2021-09-30 14:05:00', 440, 1350.49)",
        "INSERT INTO KvitanciyaObOplate VALUES (170, '0', 'К-2', '2021-10-31 09:00:00', 430, 99.98)",
        "INSERT INTO KvitanciyaObOplate VALUES (190, '0', 'К-3', NULL, NULL, NULL)",
        "INSERT INTO Nachisleniya VALUES (95, 180, 270, 1250.50)",
        "INSERT INTO Nachisleniya VALUES (96, 180, 260, 99.99)",
        "INSERT INTO Nachisleniya VALUES (97, 170, 260, 99.98)" };

    static string MakeFdb() {
        // A new GUID-based name per call, so runs never share a file.
        string file = Path.Combine(Path.GetTempPath(), "dorm" + Guid.NewGuid().ToString("N") + ".FDB");
        // Pooling is off, so disposing the connection really closes it and the file is not held
        // open afterwards.
        string cs = new FbConnectionStringBuilder { DataSource = "localhost", Database = file, UserID = "SYSDBA",
            Password = Environment.GetEnvironmentVariable("FB_PASSWORD"), Charset = "UTF8", Pooling = false }.ConnectionString;
        // Creates the database file through the Firebird server on localhost before the statements
        // run.
        FbConnection.CreateDatabase(cs);
        using (var c = new FbConnection(cs)) {
            c.Open();
            foreach (string sql in Fdb)
                using (var cmd = new FbCommand(sql, c))
                    cmd.ExecuteNonQuery();
        }
        return file;
    }

    static int Count(string table) {
        // COUNT(ID) counts the rows whose ID is not null.
        return Convert.ToInt32(Translator.SelectScalar(table, "COUNT(ID)"));
    }

    // Rows of a table joined with the row that its reference column points at.
    static List<string> Rows(string table, string reference, string refTable, params string[] columns) {
        // The aliases c and r name the table and its referenced table, and the condition ties r.ID
        // to the reference column.
        DataTable t = Translator.SelectTable(new[] { table + " c" }, columns, new List<string> { refTable + " r" },
            new List<Translator.Condition> { new Translator.Condition("r.ID = c." + reference) });
        // InvariantCulture keeps decimals with a point and dates in one fixed pattern, whatever
        // culture the thread uses.
        return t.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)))).ToList();
    }

    // Presses the start button and lets the migration run to its closing message.
    static void Run(Button start) {
        // Pumps messages until the start button is enabled again or one minute has passed.
        start.PerformClick();
        for (DateTime end = DateTime.Now.AddMinutes(1); !start.Enabled && DateTime.Now < end; )
            Application.DoEvents();
    }

    [Fact]
    public void CancelStopsAndAFullRunCopiesEveryRowWithReferencesToTheNewKeys() {
        SampleDb.Create(SampleDb.WithoutDemo);
        string file = MakeFdb();
        // Rows each table should gain, counted from the inserts in Fdb.
        var rows = new Dictionary<string, int> { { "Komendanty", 2 }, { "Obshhezhitiya", 2 }, { "Prozhivayushhie", 2 },
            { "PasportnyeDannye", 2 }, { "Uslugi", 2 }, { "KvitanciyaObOplate", 3 }, { "Nachisleniya", 3 } };
        // Counts taken beforehand, because the sample tables may already hold rows.
        var before = rows.Keys.ToDictionary(t => t, Count);
        // As on the program's users' machines: a decimal comma.
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("ru-RU");
        var form = new MigrationForm(null);
        var start = (Button)form.Controls["btOpenAndBegin"];
        Control label = form.Controls["distinctProgressLabel"];
        var labels = new List<string>();
        // While this is true, the first progress-label change presses Cancel, so the first run
        // stops at its first progress update.
        bool cancel = true;
        label.TextChanged += (s, e) => {
            labels.Add(label.Text);
            if (cancel)
                ((Button)form.Controls["btCancel"]).PerformClick();
        };
        form.Show();
        var seen = Dialogs.Answer(() => Run(start), OpenFile(file), f => DialogResult.OK);
        // seen[1] is the cancellation message. Translator must be back on SQL Server, and no table
        // may have gained a row.
        Assert.Equal("Процедура миграции с FireBird на Microsoft SQL Server 2008 отменена.", seen[1]);
        Assert.Equal(DBMS.SQLServer, Translator.DBType);
        Assert.Equal(before, rows.Keys.ToDictionary(t => t, Count));

        cancel = false;
        labels.Clear();
        // Second run without cancelling: every progress text "i / n" is recorded for every row of
        // each table.
        seen = Dialogs.Answer(() => Run(start), OpenFile(file), f => DialogResult.OK);
        form.Close();
        CultureInfo.DefaultThreadCurrentCulture = null;
        Assert.Equal("Миграция завершилась успешно.", seen[1]);
        foreach (var t in rows) {
            // Each table gains exactly its Fdb row count, and the label has shown each step from 1
            // to n.
            Assert.Equal(before[t.Key] + t.Value, Count(t.Key));
            for (int i = 1; i <= t.Value; i++)
                Assert.Contains("Выполняется импорт данных таблицы «" + t.Key + "». " + i + " / " + t.Value + " строк", labels);
        }
        // Assert.Subset requires every expected string to appear among the joined rows; other rows
        // already in the database may appear alongside them.
        Assert.Subset(new HashSet<string>(Rows("Obshhezhitiya", "IdKomendanta", "Komendanty", "c.Naimenovanie", "r.FIO", "r.Telefon")),
            new HashSet<string> { "Общежитие М-1 Орлова Анна Петровна 21-00-05", "Общежитие М-2 Ким Олег Ильич 21-00-03" });
        Assert.Subset(new HashSet<string>(Rows("PasportnyeDannye", "FORKEY", "Prozhivayushhie", "c.Nomer", "c.DataVydachi", "r.FIO", "r.DataRozhdeniya")),
            new HashSet<string> { "345678 03/14/2016 00:00:00 О'Нил Мария 02/05/2000 00:00:00", "111222 12/01/2015 00:00:00 Иванов Иван 11/23/1999 00:00:00" });
        // Provodka '1' and '0' come back as True and False. The sums keep their cents under the
        // decimal-comma culture. Receipt К-3, with a null reference, matches no resident and is
        // not expected.
        Assert.Subset(new HashSet<string>(Rows("KvitanciyaObOplate", "IdProzhivayushhego", "Prozhivayushhie", "c.Nomer", "c.Provodka", "c.Data", "c.Summa", "r.FIO")),
            new HashSet<string> { "К-1 True 09/30/2021 14:05:00 1350.49 Иванов Иван", "К-2 False 10/31/2021 09:00:00 99.98 О'Нил Мария" });
        Assert.Subset(new HashSet<string>(Rows("Nachisleniya", "FORKEY", "KvitanciyaObOplate", "c.Summa", "r.Nomer")),
            new HashSet<string> { "1250.50 К-1", "99.99 К-1", "99.98 К-2" });
        // Each charge joins to its service by the new keys; 99.98 К-2 pairs with the service whose
        // price is 99.99.
        Assert.Subset(new HashSet<string>(Rows("Nachisleniya", "IdUslugi", "Uslugi", "c.Summa", "r.Naimenovanie", "r.Stoimost")),
            new HashSet<string> { "1250.50 Проживание-М 1250.50", "99.99 Стирка-М 99.99", "99.98 Стирка-М 99.99" });
        File.Delete(file);
    }

    [Fact]
    public void FileThatDoesNotExistOrIsNoDatabaseIsRefused() {
        string file = Path.Combine(Path.GetTempPath(), "nothing.FDB");
        // Set explicitly, since another test may have left Translator on another DBMS.
        Translator.DBType = DBMS.SQLServer;
        var form = new MigrationForm(null);
        form.Show();
        var seen = Dialogs.Answer(() => ((Button)form.Controls["btOpenAndBegin"]).PerformClick(), OpenFile(file), f => DialogResult.OK);
        // Two dialog texts: the open-file dialog and a message naming the missing file.
        Assert.Equal(2, seen.Count);
        Assert.Contains("nothing.FDB", seen[1]);
        Assert.Equal(DBMS.SQLServer, Translator.DBType);

        // Now the file exists but is not a database; it must be refused too, leaving the DBMS
        // unchanged.
        File.WriteAllText(file, "nothing");
        Dialogs.Answer(() => ((Button)form.Controls["btOpenAndBegin"]).PerformClick(), OpenFile(file));
        form.Close();
        File.Delete(file);
        Assert.Equal(DBMS.SQLServer, Translator.DBType);
    }
}
