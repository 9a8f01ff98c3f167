/*
 * Builds table and summary reports with ReportFromBD on a sample SQL Server database, saves them
 * to Otchety and reopens them by name through Report and the main window. Each test gets the same
 * database, created once for the test class and reconnected with its model reloaded in the
 * constructor. Charges and Summary build the reports from a DataGridView that stands for the
 * builder's grid, and Column and Cells turn the resulting DataTables into plain values. The
 * expected numbers come from the sample's demo receipts. The converter test reaches an internal
 * type by reflection, and Room gives it an object to write and read back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using AppEnter;
using DBShell;
using ReportGeneration;
using Tests;
using WorkWithBD;
using Xunit;
using ReportTestTypes;
using Condition = DBShell.Translator.Condition;

public class ReportTests {
    /// <summary>
    /// Static so only the first test instance creates the database; later instances just log in to
    /// it again.
    /// </summary>
    static string db;

    public ReportTests() {
        // The login and model are renewed on every construction because one test closes the
        // connection.
        if (db == null)
            db = SampleDb.Create();
        SampleDb.Connect(db);
        SampleDb.LoadModel(db);
    }

    static readonly string[] Totals = { "Итого", "Среднее", "Наименьшее", "Наибольшее", "Количество" };

    static object Model(string table) {
        // Reads TableName by reflection because the meta objects are of several types; First
        // throws if no object has that table.
        return HelpClass.allMetaObjects.First(o => (string)o.GetType().GetProperty("TableName").GetValue(o, null) == table);
    }

    // The builder's grid. Таблица: table, field, shown, sort, function, condition, caption, then one
    // function per totals row. Сводная_таблица: table, field, shown, sort, condition, location,
    // function, caption. A table part's field is "<table part>#<field>".
    static DataGridViewRowCollection Grid(params object[][] rows) {
        // AllowUserToAddRows is off so the grid holds no blank new-row line that the builder would
        // read as a field.
        DataGridView grid = new DataGridView { AllowUserToAddRows = false };
        // The column count is taken from the first row, so every row must be that long.
        for (int i = 0; i < rows[0].Length; i++)
            grid.Columns.Add("c" + i, "");
        foreach (object[] row in rows)
            grid.Rows.Add(row);
        return grid.Rows;
    }

    // Charges by service over the receipts with their table part: grouped by the service, summed.
    static ReportXML Charges(string name, string condition, out DataTable table, params string[] totals) {
        // With totals the Услуга row takes only COUNT, so that totals line counts services, while
        // the sum row takes all five functions in the order of Totals.
        string[] t = totals.Length > 0 ? new[] { "SUM", "AVG", "MIN", "MAX", "COUNT" } : new string[0];
        DataGridViewRowCollection rows = Grid(
            new object[] { "Uslugi", "Naimenovanie", true, "По возрастанию", "Есть", "", "Услуга" }.Concat(t.Select(f => f == "COUNT" ? f : "")).ToArray(),
            new object[] { "KvitanciyaObOplate", "Nachisleniya#Summa", true, "Не учитывать", "SUM", condition, "Начислено" }.Concat(t).ToArray());
        // Only the first column of the 2×2 array is filled: receipts first, then services.
        object[,] objects = new object[2, 2];
        objects[0, 0] = Model("KvitanciyaObOplate");
        objects[1, 0] = Model("Uslugi");
        ReportFromBD builder = new ReportFromBD();
        ReportXML report = new ReportXML();
        Assert.True(builder.GetReport(TypeOfReport.Таблица, objects, rows, new List<string[]>(), report));
        // Data_table is taken after CreateReportXml, so the builder's table is not cleared by
        // writing the definition.
        builder.CreateReportXml(report, name, "Таблица", rows, totals.ToList());
        table = builder.Data_table;
        return report;
    }

    static void Save(ReportXML report) {
        // A first save under a new name must show no dialog; DialogResult.No would answer any
        // overwrite question.
        Assert.Empty(Dialogs.Answer(() => Assert.True(ReportFromBD.SaveReportToBD(report)), DialogResult.No));
    }

    static object[] Column(DataTable table, string column) {
        // DBNull becomes null and decimal becomes double so expected arrays can be written as
        // double literals.
        return table.Rows.Cast<DataRow>().Select(r => r[column] is DBNull ? null : r[column] is decimal ? (object)(double)(decimal)r[column] : r[column]).ToArray();
    }

    [Fact]
    public void TableReportIsBuiltSavedToOtchetyUpdatedOnYesAndWrittenToAFile() {
        DataTable table;
        // Leaving out receipt 2 gives 60+60 = 120 for the refrigerator and 450+450 = 900 for
        // living.
        ReportXML report = Charges("Начисления по квитанциям 1 и 3", "KvitanciyaObOplate.Nomer <> '000000002'", out table);
        Assert.Equal(new object[] { "Пользование холодильником", "Проживание" }, Column(table, "fields0"));
        Assert.Equal(new object[] { 120.0, 900.0 }, Column(table, "fields1"));

        Save(report);
        report.fields_row[1].View_Text = "Начислено, руб.";
        // A second save under the same name asks once whether to update; Yes overwrites and leaves
        // a single stored row.
        List<string> seen = Dialogs.Answer(() => Assert.True(ReportFromBD.SaveReportToBD(report)), DialogResult.Yes);
        Assert.Equal(new[] { "Отчет с таким именем уже имеется в БД. Обновить?" }, seen);
        DataTable stored = Translator.SelectTable("Otchety", new[] { "ObjectDefinition" }, new Condition("ObjectName", "N'Начисления по квитанциям 1 и 3'"));
        Assert.Single(stored.Rows);
        Assert.Contains("Начислено, руб.", (string)stored.Rows[0][0]);

        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string cwd = Environment.CurrentDirectory;
        // SaveReportToFile writes to the current directory as "<name>.xml", so a temporary
        // directory is set and the old one is restored in finally.
        Environment.CurrentDirectory = dir;
        try { ReportFromBD.SaveReportToFile(report); }
        finally { Environment.CurrentDirectory = cwd; }
        XmlDocument file = new XmlDocument();
        file.Load(Path.Combine(dir, "Начисления по квитанциям 1 и 3.xml"));
        Directory.Delete(dir, true);
        Assert.Equal("ReportXML", file.DocumentElement.Name);
        Assert.Equal("Таблица", file.DocumentElement["ReportType"].InnerText);
    }

    [Fact]
    public void StoredReportOpensByNameFromTheMainWindowWithTotalsUnderItsCaptions() {
        DataTable built;
        Save(Charges("Итоги начислений", "KvitanciyaObOplate.Nomer <> '000000002'", out built, Totals));
        MainForm main = new MainForm(db);
        // The fourth menu item is the reports menu; the item is found by its text once the
        // drop-down has been shown.
        ToolStripMenuItem reports = (ToolStripMenuItem)main.menu.Items[3];
        reports.ShowDropDown();
        ToolStripItem item = reports.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "Итоги начислений");
        DataTable shown = null;
        object[] names = null;
        // The report window's first control is the grid; its row headers and data are captured
        // before it is cancelled.
        List<string> seen = Dialogs.Answer(() => item.PerformClick(), form => {
            shown = (DataTable)((DataGridView)form.Controls[0]).DataSource;
            names = ((DataGridView)form.Controls[0]).Rows.Cast<DataGridViewRow>().Select(r => r.HeaderCell.Value).ToArray();
            return DialogResult.Cancel;
        });
        Assert.Equal(new[] { "Итоги начислений" }, seen);
        // Data rows have no header, and the five totals rows carry the captions of Totals.
        Assert.Equal(new object[] { null, null }.Concat(Totals), names);
        Assert.Equal(new object[] { "Пользование холодильником", "Проживание", null, null, null, null, "2" }, Column(shown, "Услуга"));
        // Totals of 120 and 900: sum 1020, average 1020/2 = 510, least 120, greatest 900, count 2,
        // while the Услуга column counts its two names as "2".
        Assert.Equal(new object[] { 120.0, 900.0, 1020.0, 510.0, 120.0, 900.0, 2.0 }, Column(shown, "Начислено"));

        bool opened = true;
        // An unknown name shows one message and returns false.
        seen = Dialogs.Answer(() => opened = new Report().GeneraitReport(db, "Нет такого отчета"), DialogResult.OK);
        Assert.False(opened);
        Assert.Equal(new[] { "Отчета с таким именем нет в БД" }, seen);
    }

    [Fact]
    public void StoredReportTakesExtraConditionsJoinsGroupingOrderAndHaving() {
        DataTable table;
        Save(Charges("Начисления по услугам", "", out table));
        Report report = new Report();

        // The caller's condition is added to the stored empty one, so only resident 1's charges
        // remain.
        Assert.True(report.GeneraitReportWithCondition(ref table, "Начисления по услугам", null,
            new List<Condition> { new Condition("KvitanciyaObOplate.IdProzhivayushhego", "1") }));
        Assert.Equal(new object[] { "Пользование холодильником", "Проживание" }, Column(table, "Услуга"));
        Assert.Equal(new object[] { 120.0, 900.0 }, Column(table, "Начислено"));

        // Services not in the list are joined from the right: those never charged come with no sum.
        Assert.True(report.GeneraitReportWithJoinCondition(ref table, "Начисления по услугам", new List<string> { "KvitanciyaObOplate.Nomer" },
            new List<Condition> { new Condition("Uslugi.Stoimost", "150", ExpressionRelation.больше_равно) }, new List<string> { "Nachisleniya" }));
        // Joining Nachisleniya from the right with cost ≥ 150 lists each charge row of living and,
        // with no sum, services never charged.
        Assert.Equal(new object[] { "Доступ в Интернет", "Замена замка", "Проживание", "Проживание", "Проживание", "Ремонт мебели" }, Column(table, "Услуга"));
        Assert.Equal(new object[] { 150.0, null, 450.0, 450.0, 450.0, null }, Column(table, "Начислено"));

        // Ordering and HAVING act on the sum: living 3 × 450 = 1350 and Internet 150 pass > 130,
        // while 120 for the refrigerator does not.
        Assert.True(report.GeneraitReportWithAllCondition(ref table, "Начисления по услугам", null, null,
            new List<string> { "SUM(Nachisleniya.Summa) DESC" }, null, null, new List<string> { "SUM(Nachisleniya.Summa) > 130" }));
        Assert.Equal(new object[] { "Проживание", "Доступ в Интернет" }, Column(table, "Услуга"));
        Assert.Equal(new object[] { 1350.0, 150.0 }, Column(table, "Начислено"));
    }

    [Fact]
    public void SummaryReportLaysSumsOutBySideAndTopFields() {
        DataGridViewRowCollection rows = Grid(
            new object[] { "Uslugi", "Naimenovanie", true, "По возрастанию", "", "Сбоку", "", "Услуга" },
            new object[] { "KvitanciyaObOplate", "Nomer", true, "По возрастанию", "", "Вверху", "", "Квитанция" },
            new object[] { "KvitanciyaObOplate", "Nachisleniya#Summa", true, "Не учитывать", "", "В центре", "SUM", "Сумма" });
        Save(Summary("Начисления по квитанциям", rows, out _));

        DataTable table = null;
        Assert.True(new Report().GeneraitReportWithCondition(ref table, "Начисления по квитанциям", null, null));
        // The side field becomes the first column and each receipt number a column of its own, in
        // ascending order.
        Assert.Equal(new[] { "Поле сбоку №1", "000000001", "000000002", "000000003" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        // An empty cell is a receipt with no charge for that service.
        Assert.Equal(new object[] { "Пользование холодильником", "60", null, "60" }, Cells(table.Rows[0]));
        Assert.Equal(new object[] { "Проживание", "450", "450", "450" }, Cells(table.Rows[1]));
        Assert.Equal(new object[] { "Доступ в Интернет", null, "150", null }, Cells(table.Rows[2]));
    }

    [Fact]
    public void SavingUnderATakenNameAnsweredNoKeepsTheStoredReportAlsoWithAQuoteInTheName() {
        DataTable table;
        ReportXML report = Charges("Итоги 'по услугам'", "", out table);
        Save(report);
        report.fields_row[1].View_Text = "Другое";
        bool saved = true;
        // Answering No to the overwrite question makes the save return false and leaves the stored
        // definition as it was.
        Assert.Single(Dialogs.Answer(() => saved = ReportFromBD.SaveReportToBD(report), DialogResult.No));
        Assert.False(saved);
        // In the SQL literal each apostrophe of the name is doubled.
        DataTable stored = Translator.SelectTable("Otchety", new[] { "ObjectDefinition" }, new Condition("ObjectName", "N'Итоги ''по услугам'''"));
        Assert.Single(stored.Rows);
        Assert.DoesNotContain("Другое", (string)stored.Rows[0][0]);
        Assert.True(new Report().GeneraitReportWithCondition(ref table, "Итоги 'по услугам'", null, null));
        // Sums by service in ascending name order: Internet 150, refrigerator 60+60 = 120, living
        // 3 × 450 = 1350.
        Assert.Equal(new object[] { 150.0, 120.0, 1350.0 }, Column(table, "Начислено"));
    }

    [Fact]
    public void CallersConditionsJoinTheStoredOnesWithAndOrReplaceThemAndAllLeavesUnchargedServicesOut() {
        DataTable table;
        Save(Charges("Начисления проживающему", "KvitanciyaObOplate.IdProzhivayushhego = 1", out table));
        Report report = new Report();
        // The fourth Condition argument joins this condition to the stored resident one with "or"
        // instead of "and".
        Assert.True(report.GeneraitReportWithCondition(ref table, "Начисления проживающему", null,
            new List<Condition> { new Condition("Uslugi.Naimenovanie", "N'Проживание'", ExpressionRelation.Равно, "or") }));
        Assert.Equal(new object[] { 900.0 }, Column(table, "Начислено"));
        // Conditions passed in this position replace the stored ones: resident 3 has Internet 150
        // and living 450.
        Assert.True(report.GeneraitReportWithAllCondition(ref table, "Начисления проживающему", null, null, null, null,
            new List<Condition> { new Condition("KvitanciyaObOplate.IdProzhivayushhego", "3") }, null));
        Assert.Equal(new object[] { "Доступ в Интернет", "Проживание" }, Column(table, "Услуга"));
        Assert.Equal(new object[] { 150.0, 450.0 }, Column(table, "Начислено"));
        // With "ALL" the join list returns to the stored condition, and no uncharged services are
        // added.
        Assert.True(report.GeneraitReportWithJoinCondition(ref table, "Начисления проживающему", null, null, new List<string> { "ALL" }));
        Assert.Equal(new object[] { 120.0, 900.0 }, Column(table, "Начислено"));
    }

    [Fact]
    public void TotalsLeaveEmptyCellsOut() {
        DataTable table;
        Save(Charges("Итоги по услугам от 120 руб.", "", out table, Totals));
        Assert.True(new Report().GeneraitReportWithJoinCondition(ref table, "Итоги по услугам от 120 руб.", null,
            new List<Condition> { new Condition("Uslugi.Stoimost", "120", ExpressionRelation.больше_равно) }, new List<string> { "Nachisleniya" }));
        // Five services cost at least 120, three never charged; the sums skip the empty cells: 150
        // + 1350 = 1500, average 1500/2 = 750, count 2, while the service names count 5.
        Assert.Equal(new object[] { null, 150.0, null, 1350.0, null, 1500.0, 750.0, 150.0, 1350.0, 2.0 }, Column(table, "Начислено"));
        Assert.Equal("5", table.Rows[9]["Услуга"]);
        // A service never charged: no average, least or greatest of nothing.
        Assert.True(new Report().GeneraitReportWithJoinCondition(ref table, "Итоги по услугам от 120 руб.", null,
            new List<Condition> { new Condition("Uslugi.Stoimost", "200") }, new List<string> { "Nachisleniya" }));
        // The one service costing 200 has no charge: sum and count give 0, the other totals stay
        // empty.
        Assert.Equal(new object[] { null, 0.0, null, null, null, 0.0 }, Column(table, "Начислено"));
    }

    [Fact]
    public void StoredReportKeepsANotEqualConditionAndOpensWithoutTheLocationsItWasStoredWithout() {
        DataTable table;
        ReportXML report = Charges("Начисления не по квитанции 2", "", out table);
        // Adds a неравно condition and clears one field's Location before saving, so both must
        // survive storage.
        report.Query_Data.WhereCondition.Add(new Condition("KvitanciyaObOplate.Nomer", "'000000002'", ExpressionRelation.неравно));
        report.fields_row[0].Location = null;
        Save(report);
        Assert.True(new Report().GeneraitReportWithCondition(ref table, "Начисления не по квитанции 2", null, null));
        Assert.Equal(new object[] { 120.0, 900.0 }, Column(table, "Начислено"));

        Condition named = new Condition("ObjectName", "N'Начисления не по квитанции 2'");
        XmlDocument xml = new XmlDocument();
        xml.LoadXml((string)Translator.SelectScalar("Otchety", "ObjectDefinition", named));
        // Removes every Location element from the stored XML to check that a definition without
        // them still opens.
        foreach (XmlNode location in xml.SelectNodes("//Location"))
            location.ParentNode.RemoveChild(location);
        Translator.Update("Otchety", new List<string> { "ObjectDefinition" }, new List<string> { xml.OuterXml }, named);
        Assert.True(new Report().GeneraitReportWithCondition(ref table, "Начисления не по квитанции 2", null, null));
        Assert.Equal(new object[] { 120.0, 900.0 }, Column(table, "Начислено"));
    }

    // Definitions are written and read back by the same converter whatever their class: here a nested object before
    // a field of the same name, a null object and text, a computed property and a list without a setter.
    [Fact]
    public void DefinitionsOfAnyShapeAreReadBackAsWritten() {
        // The converter is internal, so it is found in the ReportXML assembly and its static
        // methods are invoked.
        Type converter = typeof(ReportXML).Assembly.GetType("SyvoLio.ConvertTypeToXML");
        Room room = new Room { Inner = new Room { Number = "101" }, Number = "102" };
        room.Beds.Add("у окна");
        XmlDocument xml = (XmlDocument)converter.GetMethod("AnyTypeToXML").Invoke(null, new object[] { room });
        Room back = new Room();
        converter.GetMethod("XMLToAnyType").Invoke(null, new object[] { back, xml });
        // Inner is written before the field of the same name, a null Note comes back as "", the
        // computed Name is not needed, and the getter-only Beds list is refilled.
        Assert.Equal(new object[] { "102", "101", "", "у окна" }, new object[] { back.Number, back.Inner.Number, back.Note, back.Beds.Single() });
    }

    [Fact]
    public void ACalculatedFieldsConditionUsesItsOwnFormulaInAnyGridOrder() {
        List<string[]> calculated = new List<string[]> {
            new[] { "Uslugi", "Stoimost", "Сумма", "Uslugi", "Stoimost" }, new[] { "Uslugi", "Stoimost", "Умножение", "Uslugi", "Stoimost" } };
        DataGridViewRowCollection rows = Grid(
            new object[] { "Uslugi", "Naimenovanie", true, "По возрастанию", "Нет", "", "Услуга" },
            new object[] { "Вычисляемое_поле", "2", true, "Не учитывать", "Нет", "calculated2 > 40000", "Квадрат" },
            new object[] { "Вычисляемое_поле", "1", true, "Не учитывать", "Нет", "", "Вдвое" });
        object[,] objects = { { Model("Uslugi"), null } };
        ReportFromBD builder = new ReportFromBD();
        Assert.True(builder.GetReport(TypeOfReport.Таблица, objects, rows, calculated, new ReportXML()));
        Assert.Equal(new object[] { "Проживание" }, Column(builder.Data_table, "fields0"));
    }

    [Fact]
    public void ModelIsReadOverTheLoginOnceTheConnectionIsClosed() {
        // LoadModel must still fill the meta objects with the connection closed, using the login
        // parameters.
        Translator.CloseConnection();
        SampleDb.LoadModel(db);
        Assert.Contains(HelpClass.allMetaObjects, o => o is Document);
    }

    [Fact]
    public void SummaryReportWithASecondSideFieldGivesARowForEachPairOfSideValues() {
        DataGridViewRowCollection rows = Grid(
            new object[] { "Uslugi", "Naimenovanie", true, "Не учитывать", "", "Сбоку", "", "Услуга" },
            new object[] { "KvitanciyaObOplate", "Nomer", true, "По возрастанию", "", "Сбоку", "", "Квитанция" },
            new object[] { "KvitanciyaObOplate", "IdProzhivayushhego", true, "Не учитывать", "", "Вверху", "", "Проживающий" },
            new object[] { "KvitanciyaObOplate", "Nachisleniya#Summa", true, "Не учитывать", "", "В центре", "SUM", "Сумма" });
        ReportXML report = Summary("Начисления по квитанциям и проживающим", rows, out ReportFromBD builder);
        builder.SummaryTableFromReport(report);
        // Two side fields take the first two columns; each resident id becomes a column, in
        // ascending order.
        Assert.Equal(new[] { "Поле сбоку №1", "Поле сбоку №2", "1", "3" }, builder.Data_table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        // Three services times three receipts give nine rows, one for each pair of side values,
        // even pairs with no sum.
        Assert.Equal(new[] {
            "Пользование холодильником|000000001|60|", "Пользование холодильником|000000002||", "Пользование холодильником|000000003|60|",
            "Проживание|000000001|450|", "Проживание|000000002||450", "Проживание|000000003|450|",
            "Доступ в Интернет|000000001||", "Доступ в Интернет|000000002||150", "Доступ в Интернет|000000003||" },
            builder.Data_table.Rows.Cast<DataRow>().Select(r => string.Join("|", Cells(r))));
    }

    // A Сводная_таблица over receipts and services built from the grid's rows.
    static ReportXML Summary(string name, DataGridViewRowCollection rows, out ReportFromBD builder) {
        // The same receipts-then-services layout as Charges; the summary takes no totals list, so
        // null is passed.
        object[,] objects = new object[2, 2];
        objects[0, 0] = Model("KvitanciyaObOplate");
        objects[1, 0] = Model("Uslugi");
        builder = new ReportFromBD();
        ReportXML report = new ReportXML();
        Assert.True(builder.GetReport(TypeOfReport.Сводная_таблица, objects, rows, new List<string[]>(), report));
        builder.CreateReportXml(report, name, "Сводная_таблица", rows, null);
        return report;
    }

    static object[] Cells(DataRow row) {
        // Strings holding the current culture's decimal separator are parsed and shown with at
        // most two decimals, e.g. "450,00" becomes "450" where the separator is a comma.
        string point = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        return row.ItemArray.Select(v => v is DBNull ? null : ((string)v).Contains(point) && decimal.TryParse((string)v, out decimal d) ? d.ToString("0.##") : v).ToArray();
    }
}

namespace ReportTestTypes {
    /// <summary>
    /// An object for the converter test: Inner nests the same type, Name is computed from Number
    /// and has no setter, and Beds is a list that can only be filled in place.
    /// </summary>
    public class Room {
        public Room Inner { get; set; }
        public string Number { get; set; }
        public string Note { get; set; }
        public string Name { get { return "Комната " + Number; } }
        public List<string> Beds { get; } = new List<string>();
    }
}
