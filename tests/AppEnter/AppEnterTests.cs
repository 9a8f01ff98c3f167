/*
 * Drives the program's login dialog and main window through their private controls against sample
 * databases, answering the modal dialogs with Dialogs.Answer and checking the texts it reports for
 * them. FirstEnterForm closes the static Translator connection and wipes the program's registry
 * key, so each login test starts like a first run. Tests that log in then read back what the
 * dialog saved under that key. Rows and direct Translator queries check the data the forms show
 * against the database itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using AppEnter;
using DBShell;
using Microsoft.Win32;
using Tests;
using WorkWithBD;
using Xunit;

public class AppEnterTests {
    /// <summary>
    /// Reads a private instance field by reflection. A misspelled name makes GetField return null
    /// and the call fail with NullReferenceException; a wrong T fails with InvalidCastException.
    /// </summary>
    static T Field<T>(object o, string name) {
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    /// <summary>
    /// The start's login dialog with nothing saved, as on the first start.
    /// </summary>
    static EnterForm FirstEnterForm() {
        // Closing first leaves nothing connected from an earlier test, so the new form must make
        // its own connection.
        Translator.CloseConnection();
        // The false argument lets the delete pass when no key exists yet. Removing the key drops
        // every saved login value, so the form opens with empty fields.
        Registry.CurrentUser.DeleteSubKeyTree("Software\\" + Application.ProductName, false);
        return Program.CreateEnterForm();
    }

    static void Type(EnterForm f, string login, string password, string server, string db) {
        Field<TextBox>(f, "LOGIN_INPUT").Text = login;
        // WinForms applies MaxLength only to keyboard input, not to Text set in code, so the
        // password is cut here by hand.
        TextBox pass = Field<TextBox>(f, "PASS_INPUT");
        pass.Text = password.Substring(0, Math.Min(password.Length, pass.MaxLength)); // typed, as far as the field takes it
        f.connectOnEnter1.SERVER_SELECT.Text = server;
        f.connectOnEnter1.DB_SELECT.Text = db;
    }

    static int Rows(string table) {
        // Counts rows by selecting only the ID column, so the table must have one.
        return Translator.SelectTable(table, new string[] { "ID" }).Rows.Count;
    }

    [Fact]
    public void StartEndsWhenTheLicenceIsNotGiven() {
        // Cancelling the registration window must end Main with no further dialog: the seen list
        // holds only that window's caption.
        var seen = Dialogs.Answer(() => Program.Main(), DialogResult.Cancel);
        Assert.Equal(new[] { Application.ProductName + " - Регистрация" }, seen);
    }

    /// <summary>
    /// This machine's SQL Server as its tools register it, so that the login's server list offers it.
    /// </summary>
    static void RegisterLocalServer() {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Microsoft SQL Server\100\Tools\Shell"))
            key.SetValue("AutoRegisteredLocalServers", "1");
    }

    [Fact]
    public void LoginPickedFromTheListsIsSavedWholeAndTheNextStartLogsInByItself() {
        string db = SampleDb.Create(SampleDb.SystemTables);
        RegisterLocalServer();
        EnterForm f = FirstEnterForm();
        DialogResult r = DialogResult.None;
        // The single handler answers the login form itself. It fills login and password, opens the
        // Extra part, picks server and database from the lists, presses button1 and returns
        // whatever result that click set.
        var seen = Dialogs.Answer(() => r = f.ShowDialog(), form => {
            Type(f, SampleDb.User, SampleDb.Password, "", "");
            Field<Button>(f, "Extra").PerformClick();
            f.connectOnEnter1.SERVER_SELECT.SelectedItem = Environment.MachineName;
            f.connectOnEnter1.DB_SELECT.SelectedItem = db;
            Field<Button>(f, "button1").PerformClick();
            return f.DialogResult;
        });
        // OK with one seen dialog means the login went through without any message box.
        Assert.Equal(DialogResult.OK, r);
        Assert.Single(seen);
        // Server, database and user name must all be stored under the product's key, in that order
        // of values.
        using (RegistryKey saved = Registry.CurrentUser.OpenSubKey("Software\\" + Application.ProductName + "\\"))
            Assert.Equal(new object[] { Environment.MachineName, db, SampleDb.User }, new[] { "ServerName", "DBName", "UserName" }.Select(n => saved.GetValue(n)));

        // With the connection closed, the second form must connect on its own from the saved
        // values. The empty seen list shows it did so without any dialog being recorded.
        Translator.CloseConnection();
        EnterForm next = Program.CreateEnterForm();
        seen = Dialogs.Answer(() => r = next.ShowDialog(), DialogResult.Cancel);
        Assert.Equal(DialogResult.OK, r);
        Assert.Empty(seen);
        Assert.Equal(ConnectionState.Open, Translator.DBState);
        // Exactly one MainWindowState row in Constants shows the new connection reached the chosen
        // sample database.
        Assert.Equal(1, Convert.ToInt32(Translator.SelectScalar("Constants", "COUNT(ID)", new Translator.Condition("ConstantName", "'MainWindowState'"))));
    }

    [Fact]
    public void ACyrillicPasswordIsSavedEncryptedForTheNextStart() {
        string db = SampleDb.Create(SampleDb.SystemTables), user = "komendant", password = "Пароль#1";
        // The SQL Server stand-in's logins are PostgreSQL's roles (it passes lower-case words on as they are).
        Translator.ExecuteDDLCommand("drop role if exists " + user);
        // The password holds Cyrillic letters and a '#', so saving and restoring it must keep
        // non-ASCII text whole.
        Translator.ExecuteDDLCommand("create role " + user + " login password '" + password + "'");
        EnterForm f = FirstEnterForm();
        DialogResult r = DialogResult.None;
        Dialogs.Answer(() => r = f.ShowDialog(), form => {
            Type(f, user, password, SampleDb.Server, db);
            Field<Button>(f, "button1").PerformClick();
            return f.DialogResult;
        });
        Assert.Equal(DialogResult.OK, r);
        // The saved value must not be plain Base64 of the UTF-8 bytes. The next line checks that
        // the program still recovers the exact password from it.
        Assert.NotEqual(Convert.ToBase64String(Encoding.UTF8.GetBytes(password)), Program.ProductKey().GetValue("Password"));
        Assert.Equal(password, Field<TextBox>(Program.CreateEnterForm(), "PASS_INPUT").Text); // the next start logs in with it
        Translator.CloseConnection(); // the next sample database is made by sa
    }

    [Fact]
    public void EmptyLoginAndWrongPasswordAreRefused() {
        string db = SampleDb.Create(SampleDb.SystemTables);
        EnterForm f = FirstEnterForm();
        // The form's handler presses button1 twice, and each press raises a message box that a
        // later handler answers. The form stays open until the handler returns Cancel.
        var seen = Dialogs.Answer(() => f.ShowDialog(), form => {
            Type(f, "", SampleDb.Password, SampleDb.Server, db);
            Field<Button>(f, "button1").PerformClick();
            Type(f, SampleDb.User, "wrong", SampleDb.Server, db);
            Field<Button>(f, "button1").PerformClick();
            // A result still None shows that neither refused attempt closed the form.
            Assert.Equal(DialogResult.None, f.DialogResult);
            return DialogResult.Cancel;
        }, form => DialogResult.OK);
        // Three texts: the login form, one message for the empty login and one for the failed
        // connection.
        Assert.Equal(3, seen.Count);
        Assert.StartsWith("Вы не ввели логин или пароль", seen[1]);
        Assert.StartsWith("Нет соединения с базой", seen[2]);
        // A refused login saves no user name.
        Assert.Null(Program.ProductKey().GetValue("UserName"));
    }

    [Fact]
    public void ServerChosenUnderExtraListsItsDatabasesAndNewOnesAreMadeWithAndWithoutDemoData() {
        string db = SampleDb.Create(SampleDb.SystemTables);
        RegisterLocalServer();
        EnterForm f = FirstEnterForm();
        // Eight hex digits of a new GUID give database names that no earlier run has used.
        string demo = "demo_" + Guid.NewGuid().ToString("N").Substring(0, 8), empty = "empty_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        List<object> listed = null;
        // Handlers follow the order the dialogs appear: the form, OK to the message that db
        // already exists, Yes then OK for demo, and No then OK for empty.
        var seen = Dialogs.Answer(() => f.ShowDialog(), form => {
            Type(f, SampleDb.User, SampleDb.Password, "", "");
            Field<Button>(f, "Extra").PerformClick();
            f.connectOnEnter1.SERVER_SELECT.SelectedItem = Environment.MachineName;
            // The items are copied right after the server is picked, before the new databases
            // exist.
            listed = f.connectOnEnter1.DB_SELECT.Items.Cast<object>().ToList();
            f.connectOnEnter1.DB_SELECT.Text = db;
            f.connectOnEnter1.createNewDBButton.PerformClick();
            f.connectOnEnter1.DB_SELECT.Text = demo;
            f.connectOnEnter1.createNewDBButton.PerformClick();
            f.connectOnEnter1.DB_SELECT.Text = empty;
            f.connectOnEnter1.createNewDBButton.PerformClick();
            return DialogResult.Cancel;
        }, form => DialogResult.OK, form => DialogResult.Yes, form => DialogResult.OK, form => DialogResult.No, form => DialogResult.OK);
        Assert.Contains(db, listed);
        Assert.StartsWith("На сервере есть База данных с таким именем", seen[1]);
        Assert.Equal(6, seen.Count);
        Assert.StartsWith("Создание базы данных прошло успешно", seen[3]);
        Assert.StartsWith("Создание базы данных прошло успешно", seen[5]);
        // Yes filled Komnaty with demo rows. No left Komnaty empty but still filled
        // KategoriiProzhivayushhix.
        SampleDb.Connect(demo);
        Assert.NotEqual(0, Rows("Komnaty"));
        SampleDb.Connect(empty);
        Assert.Equal(0, Rows("Komnaty"));
        Assert.NotEqual(0, Rows("KategoriiProzhivayushhix"));
    }

    [Fact]
    public void MainWindowListsTheConfigurationAndACataloguesRows() {
        string db = SampleDb.Create();
        MainForm f = new MainForm(db);
        // Items come back as object, so Synonym is read by reflection; an item without that
        // property makes GetProperty return null and the call fail.
        List<string> synonyms = f.objectsList.Items.Cast<object>().Select(o => (string)o.GetType().GetProperty("Synonym").GetValue(o, null)).ToList();
        Assert.Equal(18, synonyms.Count);
        Assert.Contains("Квитанция об оплате", synonyms);
        // Selecting Комнаты fills rowsList with that table's rows. Its first header, row count,
        // first room number and the ID kept in Tag are checked against the database.
        f.objectsList.SelectedIndex = synonyms.IndexOf("Комнаты");
        Assert.Equal("Номер комнаты", f.rowsList.Columns[0].Text);
        Assert.Equal(Rows("Komnaty"), f.rowsList.Items.Count);
        Assert.Equal("101", f.rowsList.Items[0].Text);
        Assert.Equal(Translator.SelectScalar("Komnaty", "ID", new Translator.Condition("Nomer", "'101'")), f.rowsList.Items[0].Tag);
        // Index of a column by its header text, -1 when no header matches.
        int Column(string header) => f.rowsList.Columns.Cast<ColumnHeader>().ToList().FindIndex(c => c.Text == header);
        // A reference shows the referenced floor's number, not its key.
        int shown = Column("Этаж");
        foreach (ListViewItem room in f.rowsList.Items) {
            // For each room, IdEtazha is looked up by the row's Tag, and that floor's Nomer is
            // compared with the shown text.
            object floor = Translator.SelectScalar("Komnaty", "IdEtazha", new Translator.Condition("ID", room.Tag.ToString()));
            Assert.Equal(Convert.ToInt32(Translator.SelectScalar("Etazhi", "Nomer", new Translator.Condition("ID", floor.ToString()))), int.Parse(room.SubItems[shown].Text));
        }
        // A room is shown by its number as it is, a document by its number as it was written.
        f.objectsList.SelectedIndex = synonyms.IndexOf("Проживающие");
        Assert.Equal("101", f.rowsList.Items[0].SubItems[Column("Комната")].Text);
        f.objectsList.SelectedIndex = synonyms.IndexOf("Журнал начислений и оплат");
        Assert.Equal("000000001", f.rowsList.Items[0].SubItems[Column("Квитанция")].Text);
    }

    [Fact]
    public void LoadingTheSampleConfigurationIntoAnEmptyDatabaseCreatesItsTables() {
        string db = SampleDb.Create(SampleDb.SystemTables);
        MainForm f = new MainForm(db);
        Assert.Empty(f.objectsList.Items);
        // The Configuration folder is looked up beside the assembly holding MainForm; Yes answers
        // the dialog the load shows.
        Dialogs.Answer(() => f.LoadConfiguration(Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "Configuration")), DialogResult.Yes);
        // All 18 objects appear, and their tables exist with no rows.
        Assert.Equal(18, f.objectsList.Items.Count);
        Assert.Equal(0, Rows("Komnaty"));
        Assert.Equal(0, Rows("Nachisleniya"));
    }
}
