/*
 * Prints the sample receipt into templates through two paths and reads each saved file back
 * through Excel and Word interop. PrintDocument.printDocument takes the model, document name, ID
 * and template name, and saves next to the template in Шаблоны. PrintDocumentInWord.PrintDocument
 * goes by the document's synonym, a template and its XML algorithm, and saves into Документы under
 * the synonym and number. It reports problems in message boxes. Model builds the database and
 * copies the shipped templates once, then reconnects and reloads the model each time. Several
 * tests make altered copies through Variant or add rows and columns first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using DBShell;
using Microsoft.Office.Interop.Excel;
using Tests;
using WorkWithBD;
using Xunit;
using Document = Microsoft.Office.Interop.Word.Document;

// The sample configuration's receipt (КвитанцияОбОплате, table part Начисления) printed into the
// templates shipped in Шаблоны; each saved file is read back through the Office stand-in.
public class PrintingTests {
    /// <summary>
    /// Created by the first Model call and reused by every later one.
    /// </summary>
    static string db;
    // Templates and saved files live beside the program (here the test runner), as the parts look for them.
    static readonly string Here = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
    static readonly string Templates = Path.Combine(Here, "Шаблоны"), Saved = Path.Combine(Here, "Документы");
    /// <summary>
    /// Receipt is both the document and the template name, Synonym begins the names of files saved
    /// by the algorithm path, and ByAlgorithm names its template and XML.
    /// </summary>
    const string Receipt = "КвитанцияОбОплате", Synonym = "Квитанция об оплате", ByAlgorithm = "КвитанцияОбОплатеПоАлгоритму";

    // The sample database, with the services' and the residents' names shown for references.
    static List<object> Model() {
        if (db == null) {
            db = SampleDb.Create();
            Directory.CreateDirectory(Templates);
            Directory.CreateDirectory(Saved);
            // Copies with overwrite, so the shipped templates replace copies left by earlier runs;
            // files written by Variant under other names stay.
            foreach (string f in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(typeof(PrintingTests).Assembly.Location), "Шаблоны")))
                File.Copy(f, Path.Combine(Templates, Path.GetFileName(f)), true);
        }
        SampleDb.Connect(db);
        SampleDb.LoadModel(db);
        return HelpClass.allMetaObjects;
    }

    // A new receipt with no charges; returns its ID.
    static string EmptyReceipt() {
        // Receipt number 000000004 for resident 3, with a zero sum and no Nachisleniya rows.
        Translator.InsertInto("KvitanciyaObOplate", new List<string> { "Nomer", "Data", "IdProzhivayushhego", "Summa" },
            new List<string> { "000000004", "2008-11-10", "3", "0" });
        return Convert.ToString(Translator.SelectScalar("KvitanciyaObOplate", "MAX(ID)"));
    }

    /// <summary>
    /// Deleting first ensures that a file found later was written by the call under test.
    /// </summary>
    static string Fresh(string file) {
        File.Delete(file);
        return file;
    }

    // Rows 1..last of the first sheet, the first three columns joined by "|".
    static List<string> Sheet(string file) {
        Worksheet ws = (Worksheet)new ApplicationClass().Workbooks.Open(file).Worksheets[1];
        // The last used cell's row bounds the rows read. TrimEnd('|') drops empty trailing
        // columns, so a one-cell row reads as its text and an empty row as "".
        return Enumerable.Range(1, ws.Cells.SpecialCells(XlCellType.xlCellTypeLastCell).Row)
            .Select(r => string.Join("|", Enumerable.Range(1, 3).Select(c => Convert.ToString(ws.Cells[r, c].Value2))).TrimEnd('|')).ToList();
    }

    // The text of every paragraph, table cells included, without its end mark.
    static List<string> Paragraphs(string file) {
        object f = file, missing = Type.Missing;
        Document d = new Microsoft.Office.Interop.Word.ApplicationClass().Documents.Add(ref f, ref missing, ref missing, ref missing);
        // Word ends a paragraph with '\r' and a table cell with "\r\a", so '\a' is trimmed before
        // '\r'.
        return d.Paragraphs.Select(p => p.Range.Text.TrimEnd('\a').TrimEnd('\r')).ToList();
    }

    // A copy of a file in Шаблоны under another name, with its texts replaced pairwise.
    static void Variant(string file, string name, params string[] replace) {
        string text = File.ReadAllText(Path.Combine(Templates, file));
        // Replacements come in pairs; an odd count makes replace[i + 1] throw.
        for (int i = 0; i < replace.Length; i += 2)
            text = text.Replace(replace[i], replace[i + 1]);
        File.WriteAllText(Path.Combine(Templates, name + Path.GetExtension(file)), text);
    }

    [Fact]
    public void ExcelTemplateGetsTheHeaderTheReferenceEachChargeInOrderAndTheTotalAsAFormula() {
        string xls = Fresh(Path.Combine(Templates, Receipt + ".xls"));
        PrintDocument.printDocument.PrintExcel(Model(), Receipt, "1", Receipt, true, "SUM");
        // The charge amounts are decimals formatted in the current culture, while the total shows
        // as 510 because it is a formula result.
        Assert.Equal(new[] { "Квитанция об оплате № 000000001", "от " + new DateTime(2008, 9, 10), "Проживающий: Иванов Иван Иванович", "",
            "Услуга|Количество|Сумма, руб.", "Проживание|1|" + 450.00m, "Пользование холодильником|1|" + 60.00m, "|Итого:|510", "",
            "Сумма к оплате: " + 510.00m + " руб." }, Sheet(xls));
        Worksheet ws = (Worksheet)new ApplicationClass().Workbooks.Open(xls).Worksheets[1];
        // The formula in row 8 sums the two charge rows directly above it in column 3.
        Assert.Equal("=SUM(R[-2]C3:R[-1]C3)", ws.Cells[8, 3].FormulaR1C1);
    }

    [Fact]
    public void WordTemplateGetsTheHeaderTheReferenceAndARowForEachCharge() {
        string doc = Fresh(Path.Combine(Templates, Receipt + ".doc"));
        PrintDocument.printDocument.PrintWord(Model(), Receipt, "1", Receipt);
        // Each table cell is its own paragraph, so the header and both charges appear one value
        // per entry.
        Assert.Equal(new[] { "Квитанция об оплате № 000000001", "от " + new DateTime(2008, 9, 10), "Проживающий: Иванов Иван Иванович",
            "Услуга", "Количество", "Сумма, руб.", "Проживание", "1", "" + 450.00m, "Пользование холодильником", "1", "" + 60.00m,
            "Сумма к оплате: " + 510.00m + " руб." }, Paragraphs(doc));
    }

    [Fact]
    public void WordTemplateByTheAlgorithmGetsItsLabelsFromTheTablesTheChargesAndConstants() {
        Model();
        string doc = Fresh(Path.Combine(Saved, Synonym + " 000000001.doc"));
        // The call must return true and raise no message box.
        Assert.Empty(Dialogs.Answer(() => Assert.True(PrintDocumentInWord.PrintDocument.PrintWord(Synonym, "1", ByAlgorithm)), DialogResult.OK));
        // The dates use the "d MMMM yyyy" pattern in the current culture; the print date is the
        // current day.
        Assert.Equal(new[] { "Студенческий городок", "Квитанция об оплате № 000000001", "от " + new DateTime(2008, 9, 10).ToString("d MMMM yyyy"),
            "Проживающий: Иванов Иван Иванович", "Начислено услуг: 2   на сумму " + 510.00m + " руб.", "Сумма к оплате: " + 510.00m + " руб.",
            "Директор Петров П. П.____", "Дата печати: " + DateTime.Now.ToString("d MMMM yyyy") }, Paragraphs(doc));
    }

    [Fact]
    public void ExcelTemplateByTheAlgorithmGetsItsLabelsInEveryCellAndTheChargesWithTheirSum() {
        Model();
        string xls = Fresh(Path.Combine(Saved, Synonym + " 000000001.xls"));
        Assert.Empty(Dialogs.Answer(() => Assert.True(PrintDocumentInWord.PrintDocument.PrintExcel(Synonym, "1", ByAlgorithm)), DialogResult.OK));
        Assert.Equal(new[] { "Студенческий городок", "Квитанция об оплате № 000000001 от " + new DateTime(2008, 9, 10).ToString("d MMMM yyyy"),
            "Проживающий: Иванов Иван Иванович", "", "Услуга|Количество|Сумма, руб.", "Проживание|1|" + 450.00m,
            "Пользование холодильником|1|" + 60.00m, "|Итого:|510", "", "Сумма к оплате: " + 510.00m + " руб.", "Директор Петров П. П.____",
            "Дата печати: " + DateTime.Now.ToString("d MMMM yyyy"), "Подпись проживающего: __________ /Иванов Иван Иванович/" }, Sheet(xls));
    }

    [Fact]
    public void AReceiptWithoutChargesLosesTheMarkedRow() {
        List<object> model = Model();
        string id = EmptyReceipt();
        string xls = Fresh(Path.Combine(Templates, Receipt + ".xls")), doc = Fresh(Path.Combine(Templates, Receipt + ".doc"));
        PrintDocument.printDocument.PrintExcel(model, Receipt, id, Receipt, true, "SUM");
        List<string> rows = Sheet(xls);
        // The header is followed directly by the total row, so the row marked for charges was
        // removed rather than left empty.
        Assert.Equal("Услуга|Количество|Сумма, руб.", rows[4]);
        Assert.StartsWith("|Итого:", rows[5]);
        PrintDocument.printDocument.PrintWord(model, Receipt, id, Receipt);
        // After the three header paragraphs the Word table has no charge rows, and the amount due
        // is zero.
        Assert.Equal(new[] { "Услуга", "Количество", "Сумма, руб.", "Сумма к оплате: " + 0.00m + " руб." }, Paragraphs(doc).Skip(3));
        // By the algorithm the marked cell is emptied rather than searched for again and again.
        xls = Fresh(Path.Combine(Saved, Synonym + " 000000004.xls"));
        Assert.Empty(Dialogs.Answer(() => Assert.True(PrintDocumentInWord.PrintDocument.PrintExcel(Synonym, id, ByAlgorithm)), DialogResult.OK));
        // The algorithm path keeps the marked row with a 0 sum between the header and the total.
        Assert.Equal(new[] { "Услуга|Количество|Сумма, руб.", "||0", "|Итого:" }, Sheet(xls).Skip(4).Take(3));
    }

    [Fact]
    public void AMissingTemplateOrAlgorithmSavesNothing() {
        List<object> model = Model();
        string doc = Fresh(Path.Combine(Templates, "Нет.doc")), xls = Fresh(Path.Combine(Templates, "Нет.xls"));
        // Receipt.doc is written here, so Нет.doc must stay absent; the next two calls name a
        // template that does not exist.
        PrintDocument.printDocument.PrintWord(model, Receipt, "1", Receipt);
        PrintDocument.printDocument.PrintWord(model, Receipt, "1", "Нет");
        PrintDocument.printDocument.PrintExcel(model, Receipt, "1", "Нет", true, "SUM");
        Assert.False(File.Exists(doc));
        Assert.False(File.Exists(xls));

        Fresh(Path.Combine(Saved, Synonym + " 000000001.doc"));
        Fresh(Path.Combine(Saved, Synonym + " 000000001.xls"));
        bool printed = true;
        // The non-short-circuit | runs all three calls, so each shows its message; printed is
        // false only if every call returned false.
        List<string> seen = Dialogs.Answer(() => printed = PrintDocumentInWord.PrintDocument.PrintWord(Synonym, "1", "Нет")
            | PrintDocumentInWord.PrintDocument.PrintExcel(Synonym, "1", "Нет") | PrintDocumentInWord.PrintDocument.PrintWord(Synonym, "1", Receipt), DialogResult.OK);
        Assert.False(printed);
        // The third call finds the template but no XML algorithm named after it.
        Assert.Equal(new[] { "Отсутствует файл шаблона для данного документа", "Отсутствует файл шаблона для данного документа",
            "Отсутствует XML файл с инструкцией заполнения шаблона для данного документа" }, seen);
        Assert.Empty(Directory.GetFiles(Saved, Synonym + " 000000001*"));
    }

    [Fact]
    public void AnEmptyMarkBesideTheChargesIsRemovedAndWithoutChargesItsRowGoesAlsoWhenTheLastColumnHasNoMark() {
        List<object> model = Model();
        // The sum has no mark; the EMPTY mark stands alone in its column.
        Variant(Receipt + ".xlt", "БезСуммы", "&lt;Начисления_EMPTY&gt;&lt;Начисления_IdUslugi&gt;", "&lt;Начисления_IdUslugi&gt;",
            "&lt;Начисления_Summa&gt;", "&lt;Начисления_EMPTY&gt;");
        string xls = Fresh(Path.Combine(Templates, "БезСуммы.xls"));
        // No "SUM" argument is passed here.
        PrintDocument.printDocument.PrintExcel(model, Receipt, "1", "БезСуммы", true);
        // Rows 6 and 7 carry only the service and quantity, since the EMPTY mark in the sum column
        // was removed.
        Assert.Equal(new[] { "Проживание|1", "Пользование холодильником|1" }, Sheet(xls).Skip(5).Take(2));
        PrintDocument.printDocument.PrintExcel(model, Receipt, EmptyReceipt(), "БезСуммы", true);
        // Without charges the row goes all the same, the total row moves up to row 6, and its mark
        // stays unfilled.
        Assert.Equal("|Итого:|#Начисления_SUM", Sheet(xls)[5]);
    }

    [Fact]
    public void ARoomsOccupancyShowsItsOwnNumberAndEachOfTwoRoomsItRefersTo() {
        List<object> model = Model();
        // Adds a second room reference and points occupancy row 1 at room ID 2.
        Translator.ExecuteDDLCommand("ALTER TABLE ZanyatostKomnat ADD IdKomnatyPrezhnej int");
        Translator.Update("ZanyatostKomnat", new List<string> { "IdKomnatyPrezhnej" }, new List<string> { "2" }, new Translator.Condition("ID", "1", ExpressionRelation.EQUAL));
        WorkWithBD.Document occupancy = model.OfType<WorkWithBD.Document>().First(d => d.TableName == "ZanyatostKomnat");
        // Registers the new column in the loaded model as a reference to the same catalogue as
        // IdKomnaty, so both references resolve to room numbers.
        occupancy.Data.Props.Add(new Prop { ColumnName = "IdKomnatyPrezhnej", DataType = "Ссылка", ReferenceObjectGuid = occupancy.Data.Props.Find(p => p.ColumnName == "IdKomnaty").ReferenceObjectGuid });
        Variant(Receipt + ".xlt", "Занятость", "Квитанция об оплате", "Занятость", "от &lt;Data&gt;", "Комната &lt;IdKomnaty&gt;, прежняя &lt;IdKomnatyPrezhnej&gt;");
        string xls = Fresh(Path.Combine(Templates, "Занятость.xls"));
        PrintDocument.printDocument.PrintExcel(model, occupancy.Name, "1", "Занятость", true);
        Assert.Equal(new[] { "Занятость № 000000001", "Комната 101, прежняя 102", "Проживающий: Иванов Иван Иванович" }, Sheet(xls).Take(3));
    }

    [Fact]
    public void ByTheAlgorithmUsageConditionsOnTheSumDecideWhichTablesAreRead() {
        Model();
        XmlDocument x = new XmlDocument();
        // The first three joinconditions each gain a usage condition on Summa; ПоУсловиям.xml
        // holds the result.
        x.Load(Path.Combine(Templates, ByAlgorithm + ".xml"));
        // The resident is read for a sum of 510, the charges' count and sum for one over 1000 only, the charges for one over 0.
        string[] usage = { "<value>510</value>", "<conditiontype>больше</conditiontype><value>1000</value>", "<conditiontype>больше</conditiontype><value>0</value>" };
        for (int i = 0; i < 3; i++)
            x.GetElementsByTagName("joinconditions")[i].InnerXml += "<joincondition><type>Условие использования</type><field>Summa</field>"
                + "<table>KvitanciyaObOplate</table><fieldstype>Число</fieldstype>" + usage[i] + "</joincondition>";
        x.Save(Path.Combine(Templates, "ПоУсловиям.xml"));
        Variant(ByAlgorithm + ".dot", "ПоУсловиям", "Начислено услуг:", "Начислено услуг (&gt; 0):");
        string doc = Fresh(Path.Combine(Saved, Synonym + " 000000001.doc"));
        Assert.Empty(Dialogs.Answer(() => Assert.True(PrintDocumentInWord.PrintDocument.PrintWord(Synonym, "1", "ПоУсловиям")), DialogResult.OK));
        // With a sum of 510, the resident is read but the charges' count and sum are not, so their
        // places stay blank while the label's own text remains.
        Assert.Equal(new[] { "Проживающий: Иванов Иван Иванович", "Начислено услуг (> 0):     на сумму     руб." }, Paragraphs(doc).Skip(3).Take(2));
    }

    [Fact]
    public void ByTheAlgorithmALabelAfterAnotherMarkTakesItsLineAndAChargeWithoutASumAddsNothing() {
        Model();
        string id = EmptyReceipt();
        // A charge with a null Summa on the empty receipt.
        Translator.InsertInto("Nachisleniya", new List<string> { "FORKEY", "IdUslugi", "Kolichestvo", "Summa" }, new List<string> { id, "1", "1", null });
        // With no replacements, Variant copies the algorithm under the new name.
        Variant(ByAlgorithm + ".xml", "НомерПослеДаты");
        // Swaps the order of marks <1> and <2> and adds underscores after the second.
        Variant(ByAlgorithm + ".xlt", "НомерПослеДаты", "Квитанция об оплате № &lt;1&gt; от &lt;2&gt;", "от &lt;2&gt; № &lt;1&gt;___");
        string xls = Fresh(Path.Combine(Saved, Synonym + " 000000004.xls"));
        Assert.Empty(Dialogs.Answer(() => Assert.True(PrintDocumentInWord.PrintDocument.PrintExcel(Synonym, id, "НомерПослеДаты")), DialogResult.OK));
        List<string> rows = Sheet(xls);
        // The line holds both values in their new order and has no underscores left.
        Assert.Equal("от " + new DateTime(2008, 11, 10).ToString("d MMMM yyyy") + " № 000000004", rows[1]);
        // The charge row shows the service and quantity with no sum, and the total stays 0.
        Assert.Equal(new[] { "Проживание|1", "|Итого:|0" }, rows.Skip(5).Take(2));
    }
}
