/*
 * Drives the catalogue export and import forms end to end against a sample database, reading every
 * written workbook back through Excel interop. The constructor clears Prozhivayushhie, Komnaty and
 * Etazhi and refills two floors and three rooms, so each test starts from the same rows. Exports
 * start from a main-window list built by List and go through ExportForm or ExportListView. Imports
 * go through ImportForm, with each dialog answered by a scripted handler. Every path a test
 * expects is registered through Made so that Dispose deletes it. The remembered import folder is
 * cleared before and after each test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AppEnter;
using DBShell;
using ExportImport;
using Tests;
using WorkWithBD;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

public class ExportImportTests : IDisposable {
    /// <summary>
    /// Path of the sample database, created by the first constructor call and reused by every later
    /// one; only the three cleared tables are reset between tests.
    /// </summary>
    static string db;
    /// <summary>
    /// Folders beside the program: ExportForm writes into Docs and ExportListView into Reports, as
    /// the file paths asserted below show.
    /// </summary>
    static readonly string Docs = Path.Combine(Application.StartupPath, "Документы"), Reports = Path.Combine(Application.StartupPath, "Отчеты");
    readonly Book rooms;
    /// <summary>
    /// IDs of the two Etazhi rows in insert order, so floors[0] is the key of the floor with Nomer
    /// 1.
    /// </summary>
    readonly List<string> floors = new List<string>();
    /// <summary>
    /// Every path handed out by Made, whether or not it was ever written; Dispose deletes each one,
    /// and File.Delete does nothing for a file that is absent.
    /// </summary>
    readonly List<string> made = new List<string>();
    readonly Form main = new Form { Text = "Главное окно" };

    // Komnaty with rooms 101 and 102 on floor 1 and 201 on floor 2; a floor is shown by its
    // number (Etazhi lists its Nomer, three digits long).
    public ExportImportTests() {
        main.Show();
        Directory.CreateDirectory(Docs); // the open-file dialog starts there (else in ~/Desktop, which Mono requires to exist)
        // Clears the folder remembered from a previous import, so the first open-file dialog
        // starts in Docs; ImportStartsInTheDocumentsFolder… depends on this.
        ForgetImportFolder();
        if (db == null)
            db = SampleDb.Create(SampleDb.WithoutDemo);
        SampleDb.Connect(db);
        SampleDb.LoadModel(db);
        rooms = HelpClass.allMetaObjects.OfType<Book>().First(b => b.TableName == "Komnaty");
        // Rows are deleted from the table holding references before the tables they point at:
        // Prozhivayushhie before Komnaty, then Komnaty before Etazhi.
        Translator.ExecuteDDLCommand("DELETE FROM Prozhivayushhie");
        Translator.ExecuteDDLCommand("DELETE FROM Komnaty");
        Translator.ExecuteDDLCommand("DELETE FROM Etazhi");
        for (int i = 1; i <= 2; i++) {
            Translator.InsertInto("Etazhi", new List<string> { "Nomer" }, new List<string> { i.ToString() });
            // Reading MAX(ID) straight after each insert gives that floor's key whatever the
            // identity counter has reached; for example, keys 7 and 8 give floors = ["7", "8"].
            floors.Add(Translator.SelectScalar("Etazhi", "MAX(ID)").ToString());
        }
        // Rooms 101 and 201 share places and area and differ only in floor, so the exported floor
        // column is what tells them apart.
        AddRoom("101", "3", "18.5", floors[0]);
        AddRoom("102", "2", "12", floors[0]);
        AddRoom("201", "3", "18.5", floors[1]);
    }

    // The import folder the program remembers under its name in the registry.
    static void ForgetImportFolder() {
        string product = "";
        // The null-conditional skips a missing key, and passing false to DeleteValue makes a
        // missing value no error.
        Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\" + ExportImport.Registry.GetProductName(ref product), true)?.DeleteValue("ImportDirectoryPath", false);
    }

    public void Dispose() {
        main.Dispose();
        ForgetImportFolder();
        foreach (string f in made)
            File.Delete(f);
        // A folder is removed only when it is empty, so files not created through Made keep it in
        // place.
        foreach (string d in new[] { Docs, Reports })
            if (Directory.Exists(d) && Directory.GetFileSystemEntries(d).Length == 0)
                Directory.Delete(d);
    }

    static void AddRoom(string number, string places, string area, string floor) {
        Translator.InsertInto("Komnaty", new List<string> { "Nomer", "KolichestvoMest", "Ploshhad", "IdEtazha" }, new List<string> { number, places, area, floor });
    }

    // The catalogue's rows in the main window: one column per field, the ID in Tag.
    ListView List(string table = "Komnaty") {
        // A new MainForm is built on each call, so the list shows the table rows as they are at
        // that moment; the form is never shown.
        MainForm f = new MainForm(db);
        // Selecting the catalogue in objectsList fills rowsList with its rows, which is the list
        // returned.
        f.objectsList.SelectedItem = f.objectsList.Items.OfType<Book>().First(b => b.TableName == table);
        IntPtr window = f.rowsList.Handle; // its rows can be selected once it has a window
        return f.rowsList;
    }

    /// <summary>
    /// Registers the path for deletion in Dispose. Tests also use it for names they expect never to
    /// be written, such as the fourth report.
    /// </summary>
    string Made(string dir, string name) {
        string f = Path.Combine(dir, name);
        made.Add(f);
        return f;
    }

    /// <summary>
    /// Each call starts a separate Excel instance and returns the first sheet; Excel collections
    /// are one-based.
    /// </summary>
    static Excel.Worksheet Open(string file) {
        Excel.Application app = new Excel.Application();
        app.Workbooks.Open(file);
        return (Excel.Worksheet)app.Worksheets[1];
    }

    /// <summary>
    /// Value2 returns text cells as strings, numeric cells as doubles and empty cells as null,
    /// which is why some assertions expect 1.0 and others null.
    /// </summary>
    static object Cell(Excel.Worksheet ws, int r, int c) => ((Excel.Range)ws.Cells[r, c]).Value2;

    // Runs ExportForm on the list: unticks the given fields, presses OK and answers the question
    // about all rows (Yes) or the selected ones (No).
    List<string> Export(ListView lv, DialogResult allRows, params string[] untick) => Export(rooms, lv, allRows, untick);

    /// <summary>
    /// The first handler receives ExportForm: it unticks each named field's checkbox and presses
    /// the accept button. The second handler answers the question about all or selected rows. The
    /// texts of the dialogs that appeared are returned.
    /// </summary>
    List<string> Export(Book book, ListView lv, DialogResult allRows, params string[] untick) {
        return Dialogs.Answer(() => new ExportForm(book, lv, HelpClass.allMetaObjects).ShowDialog(), f => {
            foreach (string c in untick)
                ((CheckBox)f.Controls.Find(c, true)[0]).Checked = false;
            ((Button)f.AcceptButton).PerformClick();
            return DialogResult.OK;
        }, f => allRows);
    }

    [Fact]
    public void ExportFormWritesTheTickedColumnsOfAllOrSelectedRows() {
        Directory.CreateDirectory(Docs);
        // Because an empty Комнаты.xls already exists, the export must pick the next free name,
        // Комнаты (1).xls.
        File.WriteAllText(Made(Docs, "Комнаты.xls"), "");
        ListView lv = List();
        Assert.Contains("Печатать весь справочник или только выбранные строки?\n(Да - печатать весь справочник;\nНет - печатать выделенные строки.)", Export(lv, DialogResult.Yes, "Ploshhad"));
        Excel.Worksheet ws = Open(Made(Docs, "Комнаты (1).xls"));
        // Row 1 holds the title and row 2 is blank. Row 3 has the numbering header and then only
        // the three ticked fields, so column 5 stays empty once Ploshhad is unticked.
        Assert.Equal(new object[] { "Комнаты", null, "№\nп.п", "Номер комнаты", "Количество мест", "Этаж", null },
            new[] { Cell(ws, 1, 1), Cell(ws, 2, 1), Cell(ws, 3, 1), Cell(ws, 3, 2), Cell(ws, 3, 3), Cell(ws, 3, 4), Cell(ws, 3, 5) });
        // Data starts on row 4 and row 6 holds the third room, 201. Numbers arrive as text, and
        // the floor reference shows the Etazhi number padded to three digits.
        Assert.Equal(new object[] { "1", "101", "3", "001", "3", "201", "3", "002" },
            new[] { Cell(ws, 4, 1), Cell(ws, 4, 2), Cell(ws, 4, 3), Cell(ws, 4, 4), Cell(ws, 6, 1), Cell(ws, 6, 2), Cell(ws, 6, 3), Cell(ws, 6, 4) });
        // The header row gets a medium bottom border; data cells get continuous thin lines.
        Excel.Borders header = ((Excel.Range)ws.Cells[3, 2]).Borders, data = ((Excel.Range)ws.Cells[5, 3]).Borders;
        Assert.Equal(Excel.XlBorderWeight.xlMedium, header[Excel.XlBordersIndex.xlEdgeBottom].Weight);
        Assert.Equal(Excel.XlLineStyle.xlContinuous, data[Excel.XlBordersIndex.xlEdgeLeft].LineStyle);
        Assert.Equal(Excel.XlBorderWeight.xlThin, data[Excel.XlBordersIndex.xlEdgeBottom].Weight);

        // Items[1] is room 102. Answering No exports only the selected row, numbered 1, with
        // nothing on row 5; with every field ticked, the area lands in column 4 with two decimals.
        lv.Items[1].Selected = true;
        Export(lv, DialogResult.No);
        ws = Open(Made(Docs, "Комнаты (2).xls"));
        Assert.Equal(new object[] { "1", "102", "12.00", null }, new[] { Cell(ws, 4, 1), Cell(ws, 4, 2), Cell(ws, 4, 4), Cell(ws, 5, 1) });

        // With every field unticked, only one dialog appears, the question about rows is never
        // asked, and no third file is written.
        Assert.Equal(new[] { "Печатная форма" }, Export(lv, DialogResult.Yes, "Nomer", "KolichestvoMest", "Ploshhad", "IdEtazha"));
        Assert.False(File.Exists(Made(Docs, "Комнаты (3).xls")));
    }

    // Types the file name into the open-file dialog and presses its Open button.
    static Func<Form, DialogResult> OpenFile(string file) {
        return f => {
            // Typing into ActiveControl relies on the file-name box having focus when the dialog
            // opens.
            f.ActiveControl.Text = file;
            ((Button)f.AcceptButton).PerformClick();
            // The handler reports OK only when the dialog really closed with OK, for instance when
            // the typed file was found.
            return f.DialogResult == DialogResult.OK ? DialogResult.OK : DialogResult.Cancel;
        };
    }

    // Opens the file in ImportForm, presses Проверка, then OK; returns the rows left after the
    // check and the dialogs' texts.
    int Import(string file, out List<string> seen, Book book = null) {
        // Stays -1 when the ImportForm handler never runs.
        int left = -1;
        seen = Dialogs.Answer(() => new ImportForm(book ?? rooms, HelpClass.allMetaObjects, main).ShowDialog(), OpenFile(file), f => {
            ((Button)f.Controls["checkButton"]).PerformClick();
            // The row count is taken after the check and before OK, so it counts the rows the
            // check kept for import.
            left = ((ListView)f.Controls["listView1"]).Items.Count;
            ((Button)f.Controls["okButton"]).PerformClick();
            return DialogResult.OK;
        }, f => DialogResult.OK);
        return left;
    }

    List<string> Rooms() {
        // DataTable.Select with an empty filter and the sort Nomer orders the rows by room number;
        // each row becomes its four values joined by spaces, for example "101 3 18.50 " followed
        // by the floor ID.
        return Translator.SelectTable("Komnaty", new[] { "Nomer", "KolichestvoMest", "Ploshhad", "IdEtazha" }).Select("", "Nomer")
            .Select(r => string.Join(" ", r.ItemArray)).ToList();
    }

    [Fact]
    public void ImportFormAddsTheRowsOfAnExportedFileThatTheCatalogueLacks() {
        // This changes the in-memory model shared through HelpClass.allMetaObjects, not the
        // database.
        rooms.Data.Props[1].IsNull = true;
        // KolichestvoMest is left out of the file, so imported rooms receive 0 places.
        Export(List(), DialogResult.Yes, "KolichestvoMest");
        // Only 102 remains, so 101 and 201 are the two rows the check keeps; 102 keeps its own two
        // places.
        Translator.ExecuteDDLCommand("DELETE FROM Komnaty WHERE Nomer <> '102'");
        Assert.Equal(2, Import(Made(Docs, "Комнаты.xls"), out List<string> seen));
        Assert.StartsWith("В справочнике есть реквизиты не допускающие пустых значений.", seen[2]);
        Assert.Equal("Импортировано строк: 2.", seen.Last());
        Assert.Equal(new[] { "101 0 18.50 " + floors[0], "102 2 12.00 " + floors[0], "201 0 18.50 " + floors[1] }, Rooms());
    }

    [Fact]
    public void AResidentExportedWithItsRoomIsImportedBackIntoThatRoom() {
        Book residents = HelpClass.allMetaObjects.OfType<Book>().First(b => b.TableName == "Prozhivayushhie");
        // The room's ID is kept as an object, so the later comparison checks that the import
        // restored the same key. Text conditions carry their own quotes, as in the FIO lookup
        // below.
        object room = Translator.SelectScalar("Komnaty", "ID", new Translator.Condition("Nomer", "201"));
        Translator.InsertInto("Prozhivayushhie", new List<string> { "FIO", "IdKomnaty" }, new List<string> { "Орлов Олег", room.ToString() });
        // Every field except the name and the room is unticked, so the file holds the room as its
        // shown number, which the import must turn back into the key.
        Export(residents, List("Prozhivayushhie"), DialogResult.Yes, "DataRozhdeniya", "Telefon", "IdGruppy", "IdKategorii");
        Translator.ExecuteDDLCommand("DELETE FROM Prozhivayushhie");
        Assert.Equal(1, Import(Made(Docs, "Проживающие.xls"), out List<string> seen, residents));
        Assert.Equal(room, Translator.SelectScalar("Prozhivayushhie", "IdKomnaty", new Translator.Condition("FIO", "'Орлов Олег'")));
    }

    static string Word(params string[][] rows) {
        // Builds a WordprocessingML 2003 document: a title paragraph, then one table whose rows
        // and cells follow the arrays in order. Cell text is inserted without escaping.
        return "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><w:wordDocument xmlns:w=\"http://schemas.microsoft.com/office/word/2003/wordml\"><w:body>"
            + "<w:p><w:r><w:t>Комнаты</w:t></w:r></w:p><w:tbl>" + string.Concat(rows.Select(r => "<w:tr>" + string.Concat(r.Select(c => "<w:tc><w:p><w:r><w:t>" + c + "</w:t></w:r></w:p></w:tc>")) + "</w:tr>"))
            + "</w:tbl><w:p/></w:body></w:wordDocument>";
    }

    [Fact]
    public void ImportFormRefusesAnotherCataloguesFileAndReadsAWordTable() {
        Excel.Application app = new Excel.Application();
        Excel.Worksheet ws = (Excel.Worksheet)app.Workbooks.Add().Worksheets[1];
        ((Excel.Range)ws.Cells[1, 1]).Value2 = "Этажи";
        ((Excel.Range)ws.Cells[3, 1]).Value2 = "Номер комнаты";
        ((Excel.Range)ws.Cells[4, 1]).Value2 = "301";
        // First case: a workbook whose title names another catalogue is refused with the message
        // asserted at seen[2].
        app.Workbooks[1].SaveAs(Made(Path.GetTempPath(), "Этажи.xls"));
        Import(made.Last(), out List<string> seen);
        Assert.Equal("Импортируемый документ не соответствует данному справочнику.\nНачните заново.", seen[2]);
        ((Excel.Range)ws.Cells[1, 1]).Value2 = null;
        app.Workbooks[1].Save();
        Import(made.Last(), out seen);
        Assert.Equal("Импортируемый документ не соответствует данному справочнику.\nНачните заново.", seen[2]);
        // The workbook and a new .doc are overwritten with plain text that is neither format.
        // made[made.Count - 2] is the .xls and made.Last() is the .doc.
        File.WriteAllText(made.Last(), "Комнаты");
        File.WriteAllText(Made(Path.GetTempPath(), "Комнаты.doc"), "Комнаты");
        List<Exception> errors = new List<Exception>();
        // ThreadException catches exceptions left unhandled on the UI thread while the forms run;
        // none may occur, and no room may be added.
        System.Threading.ThreadExceptionEventHandler error = (o, e) => errors.Add(e.Exception);
        Application.ThreadException += error;
        Import(made[made.Count - 2], out seen);
        Import(made.Last(), out seen);
        Application.ThreadException -= error;
        Assert.Empty(errors);
        Assert.Equal(3, Rooms().Count);

        // The same .doc now holds a Word table with room, floor and area columns. 201 already
        // exists, so only 301 and 302 are imported.
        File.WriteAllText(made.Last(), Word(new[] { "Номер комнаты", "Этаж", "Площадь, кв. м" }, new[] { "201", "002", "18.50" },
            new[] { "301", "002", "20.5" }, new[] { "302", "001", "21" }));
        Assert.Equal(2, Import(made.Last(), out seen));
        Assert.Equal("Импортировано строк: 2.", seen.Last());
        // Imported rooms get 0 places, area 20.5 is stored as 20.50, and floors given as "002" and
        // "001" resolve to their Etazhi keys.
        Assert.Equal(new[] { "101 3 18.50 " + floors[0], "102 2 12.00 " + floors[0], "201 3 18.50 " + floors[1],
            "301 0 20.50 " + floors[1], "302 0 21.00 " + floors[0] }, Rooms());
    }

    [Fact]
    public void ListsArePrintedWithOrWithoutNumbersAndAsAReport() {
        ListView lv = List();
        // Items[1] (room 102) is selected, and room 103 is added with Tag 0 and no sub-items, to
        // show how a short row is written.
        lv.Items[1].Selected = true;
        lv.Items.Add("103").Tag = 0; // a row without its other columns
        // Numbered export: answering No to the question writes every row. The numbering column has
        // an empty header and numeric values, and the short row 103 ends up on row 7.
        Assert.Equal(new[] { "Печатать только выбранные строки?" }, Dialogs.Answer(() => ExportListView.ShowListView("Комнаты", lv, true, true), DialogResult.No));
        Excel.Worksheet ws = Open(Made(Reports, "Комнаты.xls"));
        Assert.Equal(new object[] { "Комнаты", null, "Номер комнаты", "Этаж", 1.0, "101", "001", 3.0, "201", "103" },
            new[] { Cell(ws, 1, 1), Cell(ws, 3, 1), Cell(ws, 3, 2), Cell(ws, 3, 5), Cell(ws, 4, 1), Cell(ws, 4, 2), Cell(ws, 4, 5), Cell(ws, 6, 1), Cell(ws, 6, 2), Cell(ws, 7, 2) });

        // Unnumbered export answered Yes writes only the selected 102, with the first field in
        // column 1.
        Dialogs.Answer(() => ExportListView.ShowListView("Комнаты", lv, false, true), DialogResult.Yes);
        ws = Open(Made(Reports, "Комнаты (1).xls"));
        Assert.Equal(new object[] { "Номер комнаты", "102", null }, new[] { Cell(ws, 3, 1), Cell(ws, 4, 1), Cell(ws, 5, 1) });

        // ShowReport asks nothing. Its headers are on row 2 and its data from row 3.
        Assert.Empty(Dialogs.Answer(() => ExportListView.ShowReport("Комнаты", lv), DialogResult.OK));
        ws = Open(Made(Reports, "Комнаты (2).xls"));
        Assert.Equal(new object[] { "Номер комнаты", "Этаж", "101", "001" }, new[] { Cell(ws, 2, 1), Cell(ws, 2, 4), Cell(ws, 3, 1), Cell(ws, 3, 4) });

        // Puts an untitled first column holding each row's Tag; the report leaves it out, so the
        // room number stays in column 1 under the title row.
        lv.Columns.Insert(0, "");
        foreach (ListViewItem item in lv.Items)
            item.SubItems.Insert(0, new ListViewItem.ListViewSubItem(item, item.Tag.ToString()));
        Assert.Empty(Dialogs.Answer(() => ExportListView.ShowReport("Комнаты", lv), DialogResult.OK));
        ws = Open(Made(Reports, "Комнаты (3).xls"));
        Assert.Equal(new object[] { "Комнаты", "Номер комнаты", "Этаж", "101", "3", "201" },
            new[] { Cell(ws, 1, 1), Cell(ws, 2, 1), Cell(ws, 2, 4), Cell(ws, 3, 1), Cell(ws, 5, 2), Cell(ws, 5, 1) });

        // An empty list produces no report file.
        ExportListView.ShowReport("Комнаты", new ListView());
        Assert.False(File.Exists(Made(Reports, "Комнаты (4).xls")));
    }

    // ImportForm opens the file chosen by its name alone and is closed at once; returns the rows read.
    int Read(string name) {
        int rows = -1;
        // The handler after the file dialog cancels every form it gets. It counts rows only when
        // that form is the ImportForm, so rows stays -1 when the file could not be opened.
        Dialogs.Answer(() => new ImportForm(rooms, HelpClass.allMetaObjects, main).ShowDialog(), OpenFile(name), f => {
            if (f is ImportForm)
                rows = ((ListView)f.Controls["listView1"]).Items.Count;
            return DialogResult.Cancel;
        });
        return rows;
    }

    [Fact]
    public void ImportStartsInTheDocumentsFolderAndThenInTheFolderLastImportedFrom() {
        // A full export without unticking writes Комнаты.xls in Docs, which is then copied into
        // the temp folder under another name.
        Export(List(), DialogResult.Yes);
        File.Copy(Made(Docs, "Комнаты.xls"), Made(Path.GetTempPath(), "Комнаты из архива.xls"), true);
        // The bare name is found because the dialog starts in Docs; the full temp path is then
        // opened and remembered, so the bare name of the copy is found in the temp folder.
        Assert.Equal(3, Read("Комнаты.xls"));
        Assert.Equal(3, Read(made.Last()));
        Assert.Equal(3, Read("Комнаты из архива.xls"));
    }
}
