/*
 * Fills a Word (.dot) or Excel (.xlt) template from the "Шаблоны" folder beside the executable
 * with database values, then saves the result in a "Документы" folder beside it. A companion XML
 * file with the same template name says which tables to query, how each later table is joined to
 * rows already read, which columns feed which numbered labels, and which extra labels (current
 * date, blank, constants) to add. Both public entry points run one fixed sequence: check the
 * connection, open the Office template, load the XML, collect label values and table parts,
 * replace the `<n>` markers, and save under a free file name built from the document name and the
 * record's Nomer value. The Office application, document, workbook and worksheet sit in static
 * fields, so the open step must run before replacement and saving, and every call shares them.
 */
using System;
using Microsoft.Office.Interop.Word;
using System.Xml;
using DBShell;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Globalization;
using Application = System.Windows.Forms.Application;
using Condition = DBShell.Translator.Condition;

namespace PrintDocumentInWord
{
    /// <summary>
    /// Static helper with no instance state; the static Office fields below carry the open
    /// application and document from the open step to the replace and save steps of one print call.
    /// </summary>
    public class PrintDocument
    {
        /// <summary>
        /// Word instance started by OpenDoc; set back to null when OpenDoc fails to create the
        /// document, which makes SaveDocumentWord skip saving.
        /// </summary>
        static Microsoft.Office.Interop.Word.Application wordapplication = null;

        /// <summary>
        /// Document created from the .dot template by OpenDoc; WordReplaceLabel edits it and
        /// SaveDocumentWord writes it to disk.
        /// </summary>
        static Document worddocument;

        /// <summary>
        /// Holds the span of the marker most recently replaced by WordReplaceLabel; it is
        /// reassigned for each marker.
        /// </summary>
        static Range wordrange = null;

        /// <summary>
        /// Excel instance started by OpenExcel; SaveDocumentExcel saves only when this and the
        /// workbook are set.
        /// </summary>
        static Microsoft.Office.Interop.Excel.Application excelapp = null;

        /// <summary>
        /// First workbook of the fresh Excel instance, which is the template OpenExcel just opened.
        /// </summary>
        static Microsoft.Office.Interop.Excel.Workbook excelworkbook = null;

        static Microsoft.Office.Interop.Excel.Sheets excelsheets = null;

        /// <summary>
        /// First worksheet of the opened workbook; FindByMark searches it and ExcelReplaceLabel
        /// writes table parts into it by cell address.
        /// </summary>
        static Microsoft.Office.Interop.Excel.Worksheet excelworksheet = null;

        static Microsoft.Office.Interop.Excel.Range excelcells = null;

        /// <summary>
        /// Returns false at the first failing step, after that step has shown its own error box,
        /// except where GetDataFromXML fails silently on an unusable ID or an empty first table.
        /// DocumentName is used only for the saved file name, ID selects the main record, and
        /// TemplateName picks both the .dot and the .xml file.
        /// </summary>
        public static bool PrintWord(String DocumentName, string ID, string TemplateName)
        {
            // Checked first so that no Word instance is started when there is no open database
            // connection.
            if (DBShell.Translator.DBState != System.Data.ConnectionState.Open)
            {
                MessageBox.Show("Отсутсвует соединение с БД.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return false;
            }

            XmlDocument MyXml = null;
            List<Object[]> LabelsValue = null;
            List<Object[]> TableParts = null;
            // Placeholder that GetDataFromXML overwrites with the main row's Nomer column, or "-1"
            // when that column is missing; it ends up in the saved file name.
            String Nomer = "0";
            
            // The template is opened before the XML is read, so Word is already running and
            // visible when the XML file turns out to be missing.
            if (!OpenDoc(TemplateName))
            {
                return false;
            }
            
            if (!OpenXml(TemplateName, out MyXml))
            {
                return false;
            }
            
            // On success LabelsValue holds one [label number, value, char type] triple per label
            // and TableParts one [label number, parameters, DataTable] entry per table part.
            if (!GetDataFromXML(MyXml, ID, ref LabelsValue, ref Nomer, ref TableParts))
            {
                return false;
            }
            
            if (!WordReplaceLabel(LabelsValue, TableParts))
            {
                return false;
            }

            // Reached only when every step above returned true; the save itself reports no result,
            // so the method returns true after it.
            SaveDocumentWord(DocumentName, Nomer);
            
            return true;
        }

        /// <summary>
        /// Same step order as PrintWord, but with the .xlt template and ExcelReplaceLabel, which
        /// also expands table parts into worksheet rows.
        /// </summary>
        public static bool PrintExcel(String DocumentName, string ID, string TemplateName)
        {
            // Checked before Excel is started, as in PrintWord.
            if (DBShell.Translator.DBState != System.Data.ConnectionState.Open)
            {
                MessageBox.Show("Отсутсвует соединение с БД.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return false;
            }

            XmlDocument MyXml = null;
            List<Object[]> LabelsValue = null;
            List<Object[]> TableParts = null;
            String Nomer = "0";

            // Starts a visible Excel instance and opens the template before the XML is looked at.
            if (!OpenExcel(TemplateName))
            {
                return false;
            }

            if (!OpenXml(TemplateName, out MyXml))
            {
                return false;
            }

            if (!GetDataFromXML(MyXml, ID, ref LabelsValue, ref Nomer, ref TableParts))
            {
                return false;
            }

            // Replaces inline labels first, then writes each table part below its marker cell.
            if (!ExcelReplaceLabel(LabelsValue, TableParts))
            {
                return false;
            }

            // The Excel file is saved with the same naming rule as Word, using the "xls"
            // extension.
            SaveDocumentExcel(DocumentName, Nomer);

            return true;
        }

        /// <summary>
        /// Builds the path "&lt;exe folder&gt;\Шаблоны\&lt;docName&gt;.dot"; for docName "Akt" this
        /// is "...\Шаблоны\Akt.dot". Returns false with a message when the file is absent, Word
        /// cannot be started, or the document cannot be created.
        /// </summary>
        private static bool OpenDoc(string docName)
        {
            string templateFilePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\" + "Шаблоны\\" + docName + ".dot";
            if (File.Exists(templateFilePath))
            {
                try
                {
                    // A new Word instance is created on every call and replaces whatever the
                    // static field held.
                    wordapplication = new Microsoft.Office.Interop.Word.ApplicationClass();
                }
                catch
                {
                    MessageBox.Show("Не удалось открыть Microsoft Word", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return false;
                }

                // Made visible so the user watches the labels being filled in.
                wordapplication.Visible = true;

                object templateFile_Obj = templateFilePath;
                // Passing false for NewTemplate makes Documents.Add create an ordinary document
                // based on the template rather than a new template.
                object newTemplate_Obj = false;
                object documentType_Obj = Microsoft.Office.Interop.Word.WdNewDocumentType.wdNewBlankDocument;
                object visible_Obj = true;
                try
                {
                    // Activate brings the new document forward so that later Select calls on its
                    // ranges act in the window the user sees.
                    worddocument = wordapplication.Documents.Add(ref templateFile_Obj, ref newTemplate_Obj, ref documentType_Obj, ref visible_Obj);
                    worddocument.Activate();
                    return true;
                }
                catch
                {
                    // On failure Word quits without saving and the field is cleared, so
                    // SaveDocumentWord's null check skips saving if it is ever reached.
                    object originalFormatObj = WdOriginalFormat.wdOriginalDocumentFormat;
                    object saveChangesObj = WdSaveOptions.wdDoNotSaveChanges;
                    object routeDocumentObj = System.Type.Missing;
                    wordapplication.Quit(ref saveChangesObj, ref originalFormatObj, ref routeDocumentObj);
                    wordapplication = null;
                    MessageBox.Show("Не удалось открыть файл шаблона", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return false;
                }
            }
            else
            {
                MessageBox.Show("Отсутствует файл шаблона для данного документа", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return false;
            }
        }

        /// <summary>
        /// Same path rule as OpenDoc with the ".xlt" extension; the template is opened directly
        /// with Workbooks.Open instead of being added as a new document.
        /// </summary>
        private static bool OpenExcel(string docName)
        {
            string templateFilePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\" + "Шаблоны\\" + docName + ".xlt";
            if (File.Exists(templateFilePath))
            {
                try
                {
                    excelapp = new Microsoft.Office.Interop.Excel.ApplicationClass();
                    excelapp.Visible = true;
                }
                catch
                {
                    MessageBox.Show("Не удалось открыть Microsoft Word", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return false;
                }

                try
                {
                    // Every optional argument of Workbooks.Open is passed as Type.Missing, so
                    // Excel's defaults apply.
                    excelapp.Workbooks.Open(templateFilePath, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                    // Turning DisplayAlerts off makes Excel take its default answer instead of
                    // showing prompts for the rest of this instance's life, which covers the
                    // SaveAs call later.
                    excelapp.DisplayAlerts = false;
                    // Workbooks is 1-based; in this freshly started instance index 1 is the
                    // template just opened.
                    excelworkbook = excelapp.Workbooks[1];
                    excelworksheet = (Microsoft.Office.Interop.Excel.Worksheet)excelworkbook.Worksheets[1];
                    return true;
                }
                catch
                {
                    // Excel is shut down when the template cannot be opened or its first sheet
                    // cannot be read.
                    excelapp.Quit();
                    MessageBox.Show("Не удалось открыть файл шаблона", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return false;
                }
            }
            else
            {
                MessageBox.Show("Отсутствует файл шаблона для данного документа", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return false;
            }
        }

        /// <summary>
        /// Loads "&lt;exe folder&gt;\Шаблоны\&lt;XmlName&gt;.xml"; MyXml stays null whenever false
        /// is returned.
        /// </summary>
        private static bool OpenXml(string XmlName, out XmlDocument MyXml)
        {
            MyXml = null;

            string xmlFilePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\" + "Шаблоны\\" + XmlName + ".xml";
            if (File.Exists(xmlFilePath))
            {
                try
                {
                    MyXml = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the file are not
                    // fetched while loading.
                    MyXml.XmlResolver = null;
                    MyXml.Load(xmlFilePath);
                    return true;
                }
                catch
                {
                    MessageBox.Show("Не удалось открыть файл шаблона", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return false;
                }
            }
            else
            {
                MessageBox.Show("Отсутствует XML файл с инструкцией заполнения шаблона для данного документа", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return false;
            }
            
        }

        /// <summary>
        /// Reads the first "algorithm" element: "vhod" gives the key column and its type, "tables"
        /// lists the main table first and then tables joined to rows already read, and "doplabels"
        /// adds labels not tied to a table row. Returns false when the ID cannot be used, when the
        /// main table has no matching row, or (after a message box) when an ordinary joined table
        /// returns no rows. Missing required XML elements surface as exceptions, not as false.
        /// </summary>
        private static bool GetDataFromXML(XmlDocument MyXml, string firstvalue, ref List<Object[]> LabelsValue, ref string Nomer, ref List<Object[]> TableParts)
        {

            // Pairs of [table name, first row] for every table actually read; join and usage
            // conditions of later tables look rows up here by name, and List.Find returns the
            // first pair with that name.
            List<Object[]> Tables = new List<Object[]>();
            Object[] Table = null;
            XmlNodeList SqlTablesList = null;
            LabelsValue = new List<Object[]>();
            TableParts = new List<Object[]>();

            // Indexing a node list past its end yields null, so a missing "algorithm" or "vhod"
            // element throws NullReferenceException on the next member access.
            XmlElement InputXml = (XmlElement)((XmlElement)MyXml.GetElementsByTagName("algorithm")[0]).GetElementsByTagName("vhod")[0];
            string inputfiledname = InputXml.GetElementsByTagName("fieldsname")[0].InnerText;
            string inputfieldstype = InputXml.GetElementsByTagName("fieldstype")[0].InnerText;

            // GetElementsByTagName returns every descendant named "table", including the "table"
            // children inside join conditions; the ParentNode check in the loop below filters
            // those out, while index 0 is taken to be the main table.
            SqlTablesList = ((XmlElement)((XmlElement)MyXml.GetElementsByTagName("algorithm")[0]).GetElementsByTagName("tables")[0]).GetElementsByTagName("table");
            XmlElement SqlFirstTable = (XmlElement)SqlTablesList[0];
            string SqlFirstTableName = SqlFirstTable.GetElementsByTagName("TableName")[0].InnerText;

            // The key condition compares the "vhod" column with the ID. For type "Строка" the ID
            // is wrapped in single quotes with inner quotes doubled, so O'Neil becomes 'O''Neil';
            // any other type than "Число" or "Строка" leaves the right side empty.
            Condition SqlCondition = new Condition(inputfiledname, "", ExpressionRelation.equal);
            if (inputfieldstype == "Число")
            {
                decimal number;
                // The ID is trimmed and parsed with the invariant culture: "12" passes, "abc" or
                // null makes the method return false without a message.
                if (!decimal.TryParse((firstvalue ?? "").Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                {
                    return false;
                }
                // Formatting back with the invariant culture keeps a dot as the decimal separator
                // whatever the system culture is.
                SqlCondition.Right = number.ToString(CultureInfo.InvariantCulture);
            }
            else if (inputfieldstype == "Строка")
                SqlCondition.Right = "'" + (firstvalue ?? "").Replace("'", "''") + "'";

            // All columns of the main table are selected with the single key condition.
            DataTable SqlTable = DBShell.Translator.SelectTable(SqlFirstTableName, new string[] { "*" }, new Condition[] { SqlCondition });

            // Проверка корректности инупута
            if (SqlTable == null || SqlTable.Rows.Count == 0)
            {
                // No message is shown here; the caller just receives false.
                return false;
            }
            // Only the first matching row is kept, and later tables join against it.
            Table = new object[] { SqlFirstTableName, SqlTable.Rows[0] };
            Tables.Add(Table);

            try
            {
                // A DataRow value is DBNull rather than null, so a null column gives Nomer as the
                // empty string; a missing "Nomer" column makes the indexer throw, and the catch
                // then sets "-1".
                if (((DataRow)Table[1])["Nomer"] != null)
                {
                    Nomer = ((DataRow)Table[1])["Nomer"].ToString();
                }
                else
                {
                    Nomer = "-1";
                }
            }
            catch
            {
                Nomer = "-1";
            }
            
            // Добавление в список "Этикеток" полей первой таблицы
            foreach (XmlElement field in ((XmlElement)SqlFirstTable.GetElementsByTagName("fields")[0]).GetElementsByTagName("field"))
            {
                // Only direct children of the first "fields" element count, since the descendant
                // search would also return "field" elements nested deeper.
                if (field.ParentNode == SqlFirstTable.GetElementsByTagName("fields")[0])
                {
                    string FieldName = field.GetElementsByTagName("fieldsname")[0].InnerText;
                    // Both values must be integer text or Convert.ToInt32 throws. chartype 1 later
                    // pads short values with spaces and 2 with underscores; other numbers leave
                    // them unpadded.
                    int LabelNumber = Convert.ToInt32(field.GetElementsByTagName("labelnumber")[0].InnerText);
                    int CharType = Convert.ToInt32(field.GetElementsByTagName("chartype")[0].InnerText);

                    Object Value = null;
                    XmlNodeList datetypelist = field.GetElementsByTagName("datetype");
                    XmlNodeList adresstypelist = field.GetElementsByTagName("adresstype");

                    // A "datetype" child formats a DateTime column in the current culture: "date"
                    // gives day, month name and four-digit year, "day" the unpadded day number (5
                    // gives "5"), "month_a" the second word of "d MMMM", i.e. the month name as
                    // written after a day, "month" the two-digit month (5 gives "05"), and "year"
                    // the year. The DateTime cast throws on DBNull, and an unknown datetype leaves
                    // Value null.
                    if (datetypelist != null && datetypelist.Count > 0)
                    {
                        if (field.GetElementsByTagName("datetype")[0].InnerText == "date")
                        {
                            Value = ((DateTime)SqlTable.Rows[0][FieldName]).ToString("d MMMM yyyy");
                        }
                        if (field.GetElementsByTagName("datetype")[0].InnerText == "day")
                        {
                            Value = ((DateTime)SqlTable.Rows[0][FieldName]).Day.ToString();
                        }
                        if (field.GetElementsByTagName("datetype")[0].InnerText == "month_a")
                        {
                            Value = ((DateTime)SqlTable.Rows[0][FieldName]).ToString("d MMMM").Split(' ')[1];
                        }
                        if (field.GetElementsByTagName("datetype")[0].InnerText == "month")
                        {
                            Value = ((DateTime)SqlTable.Rows[0][FieldName]).ToString("MM");
                        }
                        if (field.GetElementsByTagName("datetype")[0].InnerText == "year")
                        {
                            Value = ((DateTime)SqlTable.Rows[0][FieldName]).Year.ToString();
                        }
                    }
                    else if (adresstypelist != null && adresstypelist.Count > 0)
                    {
                        // An empty address part becomes "" so it contributes neither a prefix nor
                        // a trailing comma.
                        if (SqlTable.Rows[0][FieldName].ToString() != "")
                        {
                            if (field.GetElementsByTagName("adresstype")[0].InnerText == "Region")
                            {
                                Value = SqlTable.Rows[0][FieldName].ToString() + ",";
                            }
                            else if (field.GetElementsByTagName("adresstype")[0].InnerText == "Rajon")
                            {
                                Value = SqlTable.Rows[0][FieldName].ToString() + ",";
                            }
                            else if (field.GetElementsByTagName("adresstype")[0].InnerText == "Gorod")
                            {
                                Value = "г. " + SqlTable.Rows[0][FieldName].ToString() + ",";
                            }
                            else if (field.GetElementsByTagName("adresstype")[0].InnerText == "NaselennyjPunkt")
                            {
                                Value = SqlTable.Rows[0][FieldName].ToString() + ",";
                            }
                            else if (field.GetElementsByTagName("adresstype")[0].InnerText == "Ulica" && SqlTable.Rows[0]["Dom"].ToString() != "")
                            {
                                // A street is printed only when the same row has a non-empty "Dom"
                                // column, e.g. "ул. X," before a "д. 5" label; with no house
                                // number no branch matches and Value stays null. The row must
                                // contain a "Dom" column or the indexer throws.
                                Value = "ул. " + SqlTable.Rows[0][FieldName].ToString() + ",";
                            }
                            else if (field.GetElementsByTagName("adresstype")[0].InnerText == "Dom")
                            {
                                Value = "д. " + SqlTable.Rows[0][FieldName].ToString();
                            }
                            else if (field.GetElementsByTagName("adresstype")[0].InnerText == "Korpus")
                            {
                                // The corpus part starts with a slash so that it follows the house
                                // label directly, e.g. "д. 5" then "/корп. 2".
                                Value = "/корп. " + SqlTable.Rows[0][FieldName].ToString();
                            }
                            else if (field.GetElementsByTagName("adresstype")[0].InnerText == "Kvartira")
                            {
                                Value = "кв. " + SqlTable.Rows[0][FieldName].ToString();
                            }
                        }
                        else
                        {
                            Value = "";
                        }
                    }
                    else
                    {
                        // Fields without a date or address type keep the raw column object; the
                        // replace step turns it into text with ToString, so DBNull prints as
                        // empty.
                        Value = SqlTable.Rows[0][FieldName];
                    }
                    // The triple order [label number, value, char type] is what WordReplaceLabel
                    // and ExcelReplaceLabel read by index.
                    LabelsValue.Add(new Object[] { LabelNumber, Value, CharType });
                }
            }

            // Цикл для всех остальных таблиц основной инструкции
            for (int i = 1; i < SqlTablesList.Count; i++)
            {
                // Index 0 was handled above as the main table, so the loop starts at 1.
                XmlElement SqlCurTable = (XmlElement)SqlTablesList[i];

                // Keeps only direct children of the first "tables" element and skips the nested
                // "table" elements that belong to join and usage conditions.
                if (SqlCurTable.ParentNode == ((XmlElement)MyXml.GetElementsByTagName("algorithm")[0]).GetElementsByTagName("tables")[0])
                {
                    string SqlCurTableName = SqlCurTable.GetElementsByTagName("TableName")[0].InnerText;

                    // Если <TableParts> отсутсвует значит это стандартная таблица,
                    // она присоеденяется по условиям и результат (если есть) добавляется в список этикеток
                    if (SqlCurTable.GetElementsByTagName("TableParts")[0] == null)
                    {
                        // A table without a "TableParts" descendant is read as one row of labels;
                        // the "joinconditions" element is required, otherwise the cast result is
                        // null and the next call throws.
                        XmlNodeList ConditionList = ((XmlElement)SqlCurTable.GetElementsByTagName("joinconditions")[0]).GetElementsByTagName("joincondition");
                        List<Condition> Conditions = new List<Condition>();
                        List<string> Orders = new List<string>();
                        // Starts true and only ever turns false; any single failing usage
                        // condition skips the query for this table.
                        bool ReadTable = true;
                        foreach (XmlElement Condition in ConditionList)
                        {
                            string conditiontype = Condition.GetElementsByTagName("type")[0].InnerText;
                            // Условие соединения
                            if (conditiontype == "Составное")
                            {
                                // A join condition compares a column of this table with a column
                                // value of a row already in Tables.
                                string left = Condition.GetElementsByTagName("field")[0].InnerText;
                                string relation = Condition.GetElementsByTagName("relation")[0].InnerText;
                                
                                string othertablename = ((XmlElement)Condition.GetElementsByTagName("otherfield")[0]).GetElementsByTagName("table")[0].InnerText;
                                string otherfield = ((XmlElement)Condition.GetElementsByTagName("otherfield")[0]).GetElementsByTagName("field")[0].InnerText;
                                // If the named table was not read earlier (wrong order in the XML,
                                // or skipped by its own usage condition), Find returns null and
                                // indexing it throws NullReferenceException.
                                DataRow SearchRow = (DataRow)Tables.Find(p => p[0].ToString() == othertablename)[1];
                                // SqlLiteral writes numbers unquoted with a dot and everything
                                // else quoted, so 7 becomes 7 and abc becomes 'abc'.
                                string otherRowField = SqlLiteral(SearchRow[otherfield]);
                                
                                // The XML relations "=", ">", "<" and "!=" map to equal, great,
                                // less and notequal.
                                if (relation == "=")
                                    SqlCondition = new Condition(left, otherRowField, ExpressionRelation.equal);
                                if (relation == ">")
                                    SqlCondition = new Condition(left, otherRowField, ExpressionRelation.great);
                                if (relation == "<")
                                    SqlCondition = new Condition(left, otherRowField, ExpressionRelation.less);
                                if (relation == "!=")
                                    SqlCondition = new Condition(left, otherRowField, ExpressionRelation.notequal);

                                // The first condition carries no Union; every later one is joined
                                // to the previous ones with AND.
                                if (Conditions.Count != 0)
                                    SqlCondition.Union = "AND";
                                Conditions.Add(SqlCondition);
                            }
                            // Условие сортировки
                            else if (conditiontype == "Сортировка")
                            {
                                // Sort columns are only collected here and applied just before the
                                // query.
                                Orders.Add(Condition.GetElementsByTagName("field")[0].InnerText);
                            }
                            // Условие использования таблицы
                            else if (conditiontype == "Условие использования")
                            {
                                // A usage condition decides whether this table is read at all, by
                                // testing a value in a row already read; for a boolean on this
                                // same table it turns into a query filter instead.
                                string fieldname = Condition.GetElementsByTagName("field")[0].InnerText;
                                string othertablename = Condition.GetElementsByTagName("table")[0].InnerText;
                                string othertablefieldstype = Condition.GetElementsByTagName("fieldstype")[0].InnerText;

                                // Якщо тип поля Bool, та не пустое значение
                                if (othertablefieldstype == "Булево")
                                {
                                    // When the condition names the current table, no row exists
                                    // yet, so it becomes a filter: a value of "true" in any letter
                                    // case gives "1", anything else "0".
                                    if (othertablename == SqlCurTableName)
                                    {
                                        SqlCondition = new Condition(fieldname, Convert.ToInt32((Condition.GetElementsByTagName("value")[0].InnerText.ToLower() == "true")).ToString());
                                        if (Conditions.Count != 0)
                                            SqlCondition.Union = "AND";
                                        Conditions.Add(SqlCondition);
                                    }
                                    else
                                    {
                                        DataRow SearchRow = (DataRow)Tables.Find(p => p[0].ToString() == othertablename)[1];
                                        // The typed comparison is used only for a real bool column
                                        // with a value text longer than one character, so "1" and
                                        // "0" take the text path below; Convert.ToBoolean accepts
                                        // "true" or "false" in any case and throws on other text.
                                        if (SearchRow[fieldname].GetType() == typeof(bool) && Condition.GetElementsByTagName("value")[0].InnerText.Length > 1)
                                        {
                                            if (Convert.ToBoolean(SearchRow[fieldname]) != Convert.ToBoolean(Condition.GetElementsByTagName("value")[0].InnerText))
                                            {
                                                ReadTable = false;
                                            }
                                        }
                                        else
                                        {
                                            // Text comparison: "true" in any case or "1" counts as
                                            // true and anything else as false, so a DBNull column,
                                            // which prints as empty, compares as false.
                                            bool left = SearchRow[fieldname].ToString().ToLower() == "true" || SearchRow[fieldname].ToString() == "1";
                                            bool right = Condition.GetElementsByTagName("value")[0].InnerText.ToLower() == "true" || Condition.GetElementsByTagName("value")[0].InnerText == "1";
                                            if (left != right)
                                            {
                                                ReadTable = false;
                                            }
                                        }
                                    }
                                }
                                // Якщо тип поля String, та не пустое значение
                                if (othertablefieldstype == "Строка")
                                {
                                    // Exact, case-sensitive comparison of the column's text with
                                    // the value; DBNull compares as the empty string.
                                    DataRow SearchRow = (DataRow)Tables.Find(p => p[0].ToString() == othertablename)[1];
                                    if (SearchRow[fieldname].ToString() != Condition.GetElementsByTagName("value")[0].InnerText)
                                    {
                                        ReadTable = false;
                                    }
                                }
                                // Якщо тип поля Number, та не пустое значение
                                if (othertablefieldstype == "Число")
                                {
                                    // Both sides go through Convert.ToInt32, so the value text
                                    // must be an integer and a DBNull column throws; a decimal
                                    // column is rounded first.
                                    DataRow SearchRow = (DataRow)Tables.Find(p => p[0].ToString() == othertablename)[1];
                                    // Without <conditiontype> the number condition means equality.
                                    if (Condition.GetElementsByTagName("conditiontype")[0] != null)
                                    {
                                        // Each branch clears ReadTable when its relation does not
                                        // hold; for "больше" with a column of 5 and a value of 3
                                        // the test 5 <= 3 fails and the table is still read. A
                                        // relation name not listed here leaves ReadTable
                                        // unchanged.
                                        string relation = Condition.GetElementsByTagName("conditiontype")[0].InnerText;
                                        if (relation == "равенство")
                                        {
                                            if (Convert.ToInt32(SearchRow[fieldname]) != Convert.ToInt32(Condition.GetElementsByTagName("value")[0].InnerText))
                                            {
                                                ReadTable = false;
                                            }
                                        }
                                        else if (relation == "больше")
                                        {
                                            if (Convert.ToInt32(SearchRow[fieldname]) <= Convert.ToInt32(Condition.GetElementsByTagName("value")[0].InnerText))
                                            {
                                                ReadTable = false;
                                            }
                                        }
                                        else if (relation == "меньше")
                                        {
                                            if (Convert.ToInt32(SearchRow[fieldname]) >= Convert.ToInt32(Condition.GetElementsByTagName("value")[0].InnerText))
                                            {
                                                ReadTable = false;
                                            }
                                        }
                                        else if (relation == "большеравно")
                                        {
                                            if (Convert.ToInt32(SearchRow[fieldname]) < Convert.ToInt32(Condition.GetElementsByTagName("value")[0].InnerText))
                                            {
                                                ReadTable = false;
                                            }
                                        }
                                        else if (relation == "меньшеравно")
                                        {
                                            if (Convert.ToInt32(SearchRow[fieldname]) > Convert.ToInt32(Condition.GetElementsByTagName("value")[0].InnerText))
                                            {
                                                ReadTable = false;
                                            }
                                        }
                                        else if (relation == "неравно")
                                        {
                                            if (Convert.ToInt32(SearchRow[fieldname]) == Convert.ToInt32(Condition.GetElementsByTagName("value")[0].InnerText))
                                            {
                                                ReadTable = false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (Convert.ToInt32(SearchRow[fieldname]) != Convert.ToInt32(Condition.GetElementsByTagName("value")[0].InnerText))
                                        {
                                            ReadTable = false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Any other condition type supplies raw condition text from its
                                // "String" child, added with AND like the join conditions.
                                SqlCondition = new Condition(Condition.GetElementsByTagName("String")[0].InnerText);
                                if (Conditions.Count != 0)
                                    SqlCondition.Union = "AND";
                                Conditions.Add(SqlCondition);
                            }
                        }
                        // Запрос
                        DataTable TableResult = null;
                        // When a usage condition fails, no query runs and the table is not added
                        // to Tables. Its fields get empty values below, and later joins that name
                        // it cannot find it.
                        if (ReadTable)
                        {
                            // Если есть сортировка значит она указывается в интерфейсе Sql
                            if (Orders.Count > 0)
                            {
                                // Sorting is handed to the Translator as shared state before the
                                // select; when there are no sort columns nothing is set here.
                                DBShell.Translator.OrderBy.Params(Orders.ToArray());
                                DBShell.Translator.OrderBy.Activate();
                            }
                            
                            // All columns are selected with the collected join and filter
                            // conditions.
                            TableResult = DBShell.Translator.SelectTable(SqlCurTableName, new string[] { "*" }, Conditions.ToArray());
                            // Проверка корректности инупута
                            if (TableResult == null || TableResult.Rows.Count == 0)
                            {
                                // Unlike the main table, an empty result here shows a message
                                // naming the table before returning false.
                                MessageBox.Show("В базе данных отсутсвуют данные для данного документа(в таблице " + SqlCurTableName + ")", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                return false;
                            }
                            // Only the first row is stored for later joins and for the plain label
                            // fields; TableResult keeps every row for the %column% expansion
                            // below.
                            Table = new object[] { SqlCurTableName, TableResult.Rows[0] };
                            Tables.Add(Table);
                        }
                        foreach (XmlElement field in ((XmlElement)SqlCurTable.GetElementsByTagName("fields")[0]).GetElementsByTagName("field"))
                        {
                            // Direct children of "fields" only, for the same reason as with the
                            // main table.
                            if (field.ParentNode == SqlCurTable.GetElementsByTagName("fields")[0])
                            {
                                // A "query" child is optional; without it the field is read from
                                // the first row.
                                XmlNodeList SqlList = field.GetElementsByTagName("query");
                                XmlElement Sql = null;
                                if (SqlList != null && SqlList.Count > 0)
                                { Sql = (XmlElement)SqlList[0]; }

                                int LabelNumber = Convert.ToInt32(field.GetElementsByTagName("labelnumber")[0].InnerText);
                                int CharType = Convert.ToInt32(field.GetElementsByTagName("chartype")[0].InnerText);

                                object SqlValue = null;
                                // A table left unread by its usage condition gives its query
                                // fields empty values too, as their %field% rows are missing.
                                if (Sql != null && ReadTable)
                                {
                                    string fieldName = "";
                                    string fieldTable = "";
                                    List<Condition> SqlConditions = new List<Condition>();
                                    // The query's "table" text may contain %column% placeholders
                                    // that are filled from this table's result rows.
                                    fieldName = Sql.GetElementsByTagName("field")[0].InnerText;
                                    fieldTable = Sql.GetElementsByTagName("table")[0].InnerText;
                                    // Each %name% is replaced by the named column of every result
                                    // row, joined with ", ": with rows whose ItemId is 3 and 7,
                                    // "Items WHERE Id IN (%ItemId%)" becomes "Items WHERE Id IN
                                    // (3, 7)"; text values are quoted by SqlLiteral. A name not
                                    // among the result columns makes the row indexer throw.
                                    foreach (Match m in Regex.Matches(fieldTable, @"%(\w+?)%", RegexOptions.IgnoreCase))
                                    {
                                        if (m.Success)
                                        {
                                            string valueRows = "";
                                            foreach (DataRow r in TableResult.Rows)
                                            {
                                                if (valueRows.Length > 0)
                                                {
                                                    valueRows += ", ";
                                                }
                                                valueRows += SqlLiteral(r[m.Groups[m.Groups.Count - 1].Value]);
                                            }

                                            fieldTable = fieldTable.Replace(m.Value, valueRows);
                                        }
                                    }


                                    Object ObjVa = null;

                                    // The expanded text is passed as the table argument and the
                                    // query's "field" as the column to read.
                                    ObjVa = DBShell.Translator.SelectScalar(fieldTable, fieldName);

                                    // A non-null, non-DBNull result becomes the label value and
                                    // the plain lookup is skipped; otherwise the field falls
                                    // through and is read from "fieldsname" like any other.
                                    if (ObjVa != null && !Convert.IsDBNull(ObjVa))
                                    {
                                        SqlValue = ObjVa.ToString();
                                        LabelsValue.Add(new Object[] { LabelNumber, SqlValue, CharType });
                                        continue;
                                    }
                                }

                                // "fieldsname" is required even for query fields, since a query
                                // that returns nothing falls back to it.
                                string FieldName = field.GetElementsByTagName("fieldsname")[0].InnerText;

                                // Same date and address formatting rules as for the main table,
                                // applied to this table's first row.
                                if (ReadTable)
                                {
                                    XmlNodeList datetypelist = field.GetElementsByTagName("datetype");
                                    XmlNodeList adresstypelist = field.GetElementsByTagName("adresstype");

                                    if (datetypelist != null && datetypelist.Count > 0)
                                    {
                                        if (field.GetElementsByTagName("datetype")[0].InnerText == "date")
                                        {
                                            SqlValue = ((DateTime)TableResult.Rows[0][FieldName]).ToString("d MMMM yyyy");
                                        }
                                        if (field.GetElementsByTagName("datetype")[0].InnerText == "day")
                                        {
                                            SqlValue = ((DateTime)TableResult.Rows[0][FieldName]).Day.ToString();
                                        }
                                        if (field.GetElementsByTagName("datetype")[0].InnerText == "month_a")
                                        {
                                            SqlValue = ((DateTime)TableResult.Rows[0][FieldName]).ToString("d MMMM").Split(' ')[1];
                                        }
                                        if (field.GetElementsByTagName("datetype")[0].InnerText == "month")
                                        {
                                            SqlValue = ((DateTime)TableResult.Rows[0][FieldName]).ToString("MM");
                                        }
                                        if (field.GetElementsByTagName("datetype")[0].InnerText == "year")
                                        {
                                            SqlValue = ((DateTime)TableResult.Rows[0][FieldName]).Year.ToString();
                                        }
                                    }
                                    else if (adresstypelist != null && adresstypelist.Count > 0)
                                    {
                                        // Empty address parts give "" here as well; the street
                                        // again needs a non-empty "Dom" in the same row.
                                        if (TableResult.Rows[0][FieldName].ToString() != "")
                                        {
                                            if (field.GetElementsByTagName("adresstype")[0].InnerText == "Region")
                                            {
                                                SqlValue = TableResult.Rows[0][FieldName].ToString() + ",";
                                            }
                                            else if (field.GetElementsByTagName("adresstype")[0].InnerText == "Rajon")
                                            {
                                                SqlValue = TableResult.Rows[0][FieldName].ToString() + ",";
                                            }
                                            else if (field.GetElementsByTagName("adresstype")[0].InnerText == "Gorod")
                                            {
                                                SqlValue = "г. " + TableResult.Rows[0][FieldName].ToString() + ",";
                                            }
                                            else if (field.GetElementsByTagName("adresstype")[0].InnerText == "NaselennyjPunkt")
                                            {
                                                SqlValue = TableResult.Rows[0][FieldName].ToString() + ",";
                                            }
                                            else if (field.GetElementsByTagName("adresstype")[0].InnerText == "Ulica" && TableResult.Rows[0]["Dom"].ToString() != "")
                                            {
                                                SqlValue = "ул. " + TableResult.Rows[0][FieldName].ToString() + ",";
                                            }
                                            else if (field.GetElementsByTagName("adresstype")[0].InnerText == "Dom")
                                            {
                                                SqlValue = "д. " + TableResult.Rows[0][FieldName].ToString();
                                            }
                                            else if (field.GetElementsByTagName("adresstype")[0].InnerText == "Korpus")
                                            {
                                                SqlValue = "/корп. " + TableResult.Rows[0][FieldName].ToString();
                                            }
                                            else if (field.GetElementsByTagName("adresstype")[0].InnerText == "Kvartira")
                                            {
                                                SqlValue = "кв. " + TableResult.Rows[0][FieldName].ToString();
                                            }
                                        }
                                        else
                                        {
                                            SqlValue = "";
                                        }
                                    }
                                    else
                                    {
                                        SqlValue = TableResult.Rows[0][FieldName];
                                    }
                                }
                                else
                                {
                                    // A table skipped by its usage condition gives each of its
                                    // fields an empty value, which the replace step then pads by
                                    // char type.
                                    SqlValue = "";
                                }

                                // Plain fields of a read table keep the raw column object, as on
                                // the main table.
                                LabelsValue.Add(new Object[] { LabelNumber, SqlValue, CharType });
                            }
                        }
                    }
                    else
                    {

                        // A table part is later printed as a whole block of rows. Its conditions
                        // follow the same rules as above, except that a boolean usage condition
                        // always reads an earlier row and never becomes a query filter.
                        XmlNodeList ConditionList = ((XmlElement)SqlCurTable.GetElementsByTagName("joinconditions")[0]).GetElementsByTagName("joincondition");
                        List<Condition> Conditions = new List<Condition>();
                        List<string> Orders = new List<string>();
                        bool ReadTable = true;
                        foreach (XmlElement Condition in ConditionList)
                        {
                            string conditiontype = Condition.GetElementsByTagName("type")[0].InnerText;
                            // Условие соединения
                            if (conditiontype == "Составное")
                            {
                                string left = Condition.GetElementsByTagName("field")[0].InnerText;
                                string relation = Condition.GetElementsByTagName("relation")[0].InnerText;
                                
                                string othertablename = ((XmlElement)Condition.GetElementsByTagName("otherfield")[0]).GetElementsByTagName("table")[0].InnerText;
                                string otherfield = ((XmlElement)Condition.GetElementsByTagName("otherfield")[0]).GetElementsByTagName("field")[0].InnerText;
                                DataRow SearchRow = (DataRow)Tables.Find(p => p[0].ToString() == othertablename)[1];
                                string otherRowField = SqlLiteral(SearchRow[otherfield]);
                                
                                if (relation == "=")
                                    SqlCondition = new Condition(left, otherRowField, ExpressionRelation.equal);
                                if (relation == ">")
                                    SqlCondition = new Condition(left, otherRowField, ExpressionRelation.great);
                                if (relation == "<")
                                    SqlCondition = new Condition(left, otherRowField, ExpressionRelation.less);
                                if (relation == "!=")
                                    SqlCondition = new Condition(left, otherRowField, ExpressionRelation.notequal);
                                
                                if (Conditions.Count != 0)
                                    SqlCondition.Union = "AND";
                                Conditions.Add(SqlCondition);
                            }
                            // Условие сортировки
                            else if (conditiontype == "Сортировка")
                            {
                                Orders.Add(Condition.GetElementsByTagName("field")[0].InnerText);
                            }
                            // Условие использования таблицы
                            else if (conditiontype == "Условие использования")
                            {
                                string fieldname = Condition.GetElementsByTagName("field")[0].InnerText;
                                string othertablename = Condition.GetElementsByTagName("table")[0].InnerText;
                                string othertablefieldstype = Condition.GetElementsByTagName("fieldstype")[0].InnerText;

                                // Якщо тип поля Bool, та не пустое значение
                                if (othertablefieldstype == "Булево")
                                {
                                    // Because the row is always looked up in Tables, naming the
                                    // current table here finds nothing and indexing the result
                                    // throws.
                                    DataRow SearchRow = (DataRow)Tables.Find(p => p[0].ToString() == othertablename)[1];
                                    if (SearchRow[fieldname].GetType() == typeof(bool) && Condition.GetElementsByTagName("value")[0].InnerText.Length > 1)
                                    {
                                        if (Convert.ToBoolean(SearchRow[fieldname]) != Convert.ToBoolean(Condition.GetElementsByTagName("value")[0].InnerText))
                                        {
                                            ReadTable = false;
                                        }
                                    }
                                    else
                                    {
                                        bool left = SearchRow[fieldname].ToString().ToLower() == "true" || SearchRow[fieldname].ToString() == "1";
                                        bool right = Condition.GetElementsByTagName("value")[0].InnerText.ToLower() == "true" || Condition.GetElementsByTagName("value")[0].InnerText == "1";
                                        if (left != right)
                                        {
                                            ReadTable = false;
                                        }
                                    }
                                }
                                // Якщо тип поля String, та не пустое значение
                                if (othertablefieldstype == "Строка")
                                {
                                    DataRow SearchRow = (DataRow)Tables.Find(p => p[0].ToString() == othertablename)[1];
                                    if (SearchRow[fieldname].ToString() != Condition.GetElementsByTagName("value")[0].InnerText)
                                    {
                                        ReadTable = false;
                                    }
                                }
                                // Якщо тип поля Number, та не пустое значение
                                if (othertablefieldstype == "Число")
                                {
                                    DataRow SearchRow = (DataRow)Tables.Find(p => p[0].ToString() == othertablename)[1];
                                    if (Condition.GetElementsByTagName("conditiontype")[0] != null)
                                    {
                                        string relation = Condition.GetElementsByTagName("conditiontype")[0].InnerText;
                                        if (relation == "равенство")
                                        {
                                            if (Convert.ToInt32(SearchRow[fieldname]) != Convert.ToInt32(Condition.GetElementsByTagName("value")[0].InnerText))
                                            {
                                                ReadTable = false;
                                            }
                                        }
                                        else if (relation == "больше")
                                        {
                                            if (Convert.ToInt32(SearchRow[fieldname]) <= Convert.ToInt32(Condition.GetElementsByTagName("value")[0].InnerText))
                                            {
                                                ReadTable = false;
                                            }
                                        }
                                        else if (relation == "меньше")
                                        {
                                            if (Convert.ToInt32(SearchRow[fieldname]) >= Convert.ToInt32(Condition.GetElementsByTagName("value")[0].InnerText))
                                            {
                                                ReadTable = false;
                                            }
                                        }
                                        else if (relation == "большеравно")
                                        {
                                            if (Convert.ToInt32(SearchRow[fieldname]) < Convert.ToInt32(Condition.GetElementsByTagName("value")[0].InnerText))
                                            {
                                                ReadTable = false;
                                            }
                                        }
                                        else if (relation == "меньшеравно")
                                        {
                                            if (Convert.ToInt32(SearchRow[fieldname]) > Convert.ToInt32(Condition.GetElementsByTagName("value")[0].InnerText))
                                            {
                                                ReadTable = false;
                                            }
                                        }
                                        else if (relation == "неравно")
                                        {
                                            if (Convert.ToInt32(SearchRow[fieldname]) == Convert.ToInt32(Condition.GetElementsByTagName("value")[0].InnerText))
                                            {
                                                ReadTable = false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (Convert.ToInt32(SearchRow[fieldname]) != Convert.ToInt32(Condition.GetElementsByTagName("value")[0].InnerText))
                                        {
                                            ReadTable = false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                SqlCondition = new Condition(Condition.GetElementsByTagName("String")[0].InnerText);
                                if (Conditions.Count != 0)
                                    SqlCondition.Union = "AND";
                                Conditions.Add(SqlCondition);
                            }
                        }
                        // Запрос
                        if (ReadTable)
                        {
                            // Если есть сортировка значит она указывается в интерфейсе Sql
                            if (Orders.Count > 0)
                            {
                                DBShell.Translator.OrderBy.Params(Orders.ToArray());
                                DBShell.Translator.OrderBy.Activate();
                            }
                            // "Parameters" describes the columns of the block. Four parallel lists
                            // are filled, indexed by column: [0] column names, [1] char types, [2]
                            // sum flags, [3] formats.
                            XmlElement SqlParameters = (XmlElement)SqlCurTable.GetElementsByTagName("Parameters")[0];
                            List<string>[] parameters = new List<string>[4];
                            parameters[0] = new List<string>();
                            parameters[1] = new List<string>();
                            parameters[2] = new List<string>();
                            parameters[3] = new List<string>();

                            // Every "parameter" must have all four children, or the missing one's
                            // index returns null and reading it throws.
                            foreach (XmlElement parameter in SqlParameters.GetElementsByTagName("parameter"))
                            {
                                parameters[0].Add(parameter.GetElementsByTagName("fieldsname")[0].InnerText);
                                parameters[1].Add(parameter.GetElementsByTagName("chartype")[0].InnerText);
                                parameters[2].Add(parameter.GetElementsByTagName("sum")[0].InnerText);
                                parameters[3].Add(parameter.GetElementsByTagName("format")[0].InnerText);
                            }

                            
                            // Only the listed columns are selected, in list order, which is what
                            // lets ExcelReplaceLabel index parameters by data column.
                            DataTable TableResult = DBShell.Translator.SelectTable(SqlCurTableName, parameters[0].ToArray(), Conditions.ToArray());
                            // Takes the first "labelnumber" found anywhere under the table element
                            // in document order.
                            int LabelNumber = Convert.ToInt32(SqlCurTable.GetElementsByTagName("labelnumber")[0].InnerText);
                            // Clone copies only the schema; the loop copies each row value by
                            // value, so the stored table holds the same rows as the query result.
                            DataTable SqlTablePart = TableResult.Clone();
                            foreach (DataRow Row in TableResult.Rows)
                            {
                                DataRow NewRow = SqlTablePart.Rows.Add();
                                for (int column_number = 0; column_number < TableResult.Columns.Count; column_number++)
                                {
                                    NewRow[column_number] = Row[column_number];
                                }
                            }
                            // Table parts are not added to Tables, so no later condition can join
                            // against them.
                            TableParts.Add(new object[] { LabelNumber, parameters, SqlTablePart });
                        }
                    }
                }
            }
            //Добавление доп меток
            XmlElement DopLabels = (XmlElement)((XmlElement)MyXml.GetElementsByTagName("algorithm")[0]).GetElementsByTagName("doplabels")[0];
            // The "doplabels" element is required; each "doplabel" adds exactly one triple.
            foreach (XmlElement DopLabel in DopLabels.GetElementsByTagName("doplabel"))
            {
                string labelname = DopLabel.GetElementsByTagName("labelname")[0].InnerText;
                int LabelNumber = Convert.ToInt32(DopLabel.GetElementsByTagName("labelnumber")[0].InnerText);
                int CharType = Convert.ToInt32(DopLabel.GetElementsByTagName("chartype")[0].InnerText);
                // "Дата сейчас" formats the current local time with the same datetype rules as
                // table fields; without a datetype, or with an unknown one, the value stays "".
                if (labelname == "Дата сейчас")
                {
                    string DopValue = "";
                    XmlNodeList datetypelist = DopLabel.GetElementsByTagName("datetype");
                    if (datetypelist != null && datetypelist.Count > 0)
                    {
                        if (DopLabel.GetElementsByTagName("datetype")[0].InnerText == "date")
                        {
                            DopValue = DateTime.Now.ToString("d MMMM yyyy");
                        }
                        if (DopLabel.GetElementsByTagName("datetype")[0].InnerText == "day")
                        {
                            DopValue = DateTime.Now.Day.ToString();
                        }
                        if (DopLabel.GetElementsByTagName("datetype")[0].InnerText == "month_a")
                        {
                            DopValue = DateTime.Now.ToString("d MMMM").Split(' ')[1];
                        }
                        if (DopLabel.GetElementsByTagName("datetype")[0].InnerText == "month")
                        {
                            DopValue = DateTime.Now.ToString("MM");
                        }
                        if (DopLabel.GetElementsByTagName("datetype")[0].InnerText == "year")
                        {
                            DopValue = DateTime.Now.Year.ToString();
                        }
                    }
                    LabelsValue.Add(new Object[] { LabelNumber, DopValue, CharType });
                }
                else if (labelname == "Пустая")
                {
                    // "Пустая" adds an empty value, which is then padded by char type like any
                    // short value.
                    LabelsValue.Add(new Object[] { LabelNumber, "", CharType });
                }
                else
                {
                    // Any other label name is looked up in the Constants table by ConstantName;
                    // the value column is "Value" on MSSql and "CValue" on any other DBMS.
                    string ConstantsTable = "Constants";
                    string Value = DBShell.Translator.DBType == DBMS.MSSql ? "Value" : "CValue";

                    // The label name is quoted with inner single quotes doubled before it goes
                    // into the condition.
                    Object ObjVal = DBShell.Translator.SelectScalar(ConstantsTable, Value, new Condition[] { new Condition("ConstantName", "'" + labelname.Replace("'", "''") + "'", ExpressionRelation.equal) });
                    // A missing constant gives ""; a DBNull result is not null but also prints as
                    // "".
                    if (ObjVal != null)
                    {
                        LabelsValue.Add(new Object[] { LabelNumber, ObjVal.ToString(), CharType });
                    }
                    else
                    {
                        LabelsValue.Add(new Object[] { LabelNumber, "", CharType });
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Walks the paragraphs and, within each, replaces the first "&lt;n&gt;" marker again and
        /// again until none is left or a bracket pair is not a label, in which case the rest of
        /// that paragraph is left as it is. Underscores and vertical tabs (character 11, Word's
        /// manual line break) next to the marker are counted into its width, and the value is
        /// padded to that width and written underlined in black.
        /// </summary>
        private static bool WordReplaceLabel(List<Object[]> LabelsValue, List<Object[]> TableParts)
        {
            // Paragraphs is 1-based, hence i + 1, and Count is re-read each pass because writing
            // text can change it.
            for (Int32 i = 0; i < worddocument.Paragraphs.Count; i++)
            {
                Paragraph CurPar = worddocument.Paragraphs[i + 1];
                // After each replacement the paragraph is read again, so the loop progresses as
                // markers disappear.
                while (CurPar.Range.Text.Contains("<") && CurPar.Range.Text.Contains(">"))
                {
                    String ParText = CurPar.Range.Text;

                    int Pos1 = ParText.IndexOf('<'); //левая угловая скобка для метки
                    // The search for '>' starts at the first '<'; in text such as "a > b <1" there
                    // is no '>' after the '<', Pos2 is -1 and the paragraph is left alone.
                    int Pos2 = ParText.IndexOf('>', Pos1); //правая угловая скобка для метки
                    if (Pos2 < 0)
                    {
                        break;
                    }
                    string mark = ParText.Substring(Pos1 + 1, Pos2 - Pos1 - 1); //вытаскиваем номер метки	

                    // Marks longer than three characters are taken as ordinary text and stop
                    // processing of this paragraph.
                    if (mark.Length > 3)
                    {
                        break;
                    }

                    Int32 label_num = 0;
                    
                    try
                    {
                        // Non-numeric content, including an empty "<>", throws a FormatException
                        // here and ends work on this paragraph.
                        label_num = Convert.ToInt32(mark);
                    }
                    catch (Exception)
                    {
                        break;
                    }

                    // Moves both positions onto the characters just outside the brackets so the
                    // loops below can look for padding.
                    Pos1--;
                    Pos2++;
                    // findRange is used only for its length, i.e. the width the value must fill;
                    // "__<7>___" yields a length of 8.
                    String findRange = "<" + label_num.ToString() + ">";

                    // Pos1 stops one character before the first padding character, which is why
                    // the replaced range starts at Pos1 + 1.
                    while (Pos1 >= 0 && (ParText[Pos1] == '_' || ParText[Pos1] == 11))
                    {
                        Pos1--;
                        findRange = "_" + findRange;
                    }

                    while (Pos2 < ParText.Length && (ParText[Pos2] == '_' || (ParText[Pos2]) == 11))
                    {
                        Pos2++;
                        findRange += "_";
                    }

                    // If several triples share the number, the first one added wins.
                    Object[] CurLabel = LabelsValue.Find(p => Convert.ToInt32(p[0]) == label_num);
                    String LabelVal = "";
                    int CharType = 1;
                    // A marker with no matching label is blanked with spaces across its whole
                    // width.
                    if (CurLabel == null)
                    {
                        LabelVal = "";
                        CharType = 1;
                    }
                    else
                    {
                        LabelVal = CurLabel[1].ToString();
                        CharType = (int)CurLabel[2];
                    }

                    //Добавяем при необходимости недостающий текст
                    if ((findRange.Length > LabelVal.Length))
                    {
                        if (CharType == 1)
                        {
                            LabelVal += new string(' ', findRange.Length - LabelVal.Length);
                        }
                        if (CharType == 2)
                        {
                            LabelVal += new string('_', findRange.Length - LabelVal.Length);
                        }
                    }

                    // Offsets inside the paragraph text are added to the paragraph's start to get
                    // document positions; for a paragraph starting at 100 with text "No <7>." the
                    // marker "<7>" spans positions 103 to 106.
                    int ParStart = CurPar.Range.Start;
                    Object st = Pos1 + 1 + ParStart;
                    Object en = Pos2 + ParStart;

                    wordrange = worddocument.Range(ref st, ref en);

                    // Select moves the visible cursor to the label, and underline and colour are
                    // set on the range before its text is replaced.
                    wordrange.Select();
                    wordrange.Font.Underline = WdUnderline.wdUnderlineSingle;
                    wordrange.Font.Color = WdColor.wdColorBlack;
                    wordrange.Text = LabelVal;
                }
            }
            // The method always reports success; markers it cannot read are left in the document.
            return true;
        }

        /// <summary>
        /// First replaces every inline label wherever its marker occurs in the worksheet, widening
        /// each match over neighbouring underscores and vertical tabs as in the Word version. Then,
        /// for each table part, turns each of its marker cells into the top-left cell of a bordered
        /// block with one worksheet row per data row, plus a total row for columns flagged to be
        /// summed.
        /// </summary>
        private static bool ExcelReplaceLabel(List<Object[]> LabelsValue, List<Object[]> TableParts)
        {
            foreach (var Label in LabelsValue)
            {
                // The closing bracket keeps "<1>" from matching inside "<12>", even though the
                // search matches parts of cell text.
                string findstr = "<" + Label[0].ToString() + ">";
                Microsoft.Office.Interop.Excel.Range range = null;
                // The loop repeats until FindByMark returns null, i.e. no cell still contains this
                // marker.
                while ((range = FindByMark(findstr)) != null)
                {
                    // Only the first occurrence in the cell sets Pos1 (just before '<') and Pos2
                    // (just after '>').
                    string Cur_text = range.Value2.ToString();
                    int Pos1 = Cur_text.IndexOf(findstr) - 1; //левая угловая скобка для метки
                    int Pos2 = Cur_text.IndexOf(findstr) + findstr.Length; //правая угловая скобка для метки
                    while (Pos1 >= 0 && (Cur_text[Pos1] == '_' || Cur_text[Pos1] == 11))
                    {
                        Pos1--;
                        findstr = "_" + findstr;
                    }

                    while (Pos2 < Cur_text.Length && (Cur_text[Pos2] == '_' || (Cur_text[Pos2]) == 11))
                    {
                        Pos2++;
                        findstr += "_";
                    }
                    string LabelVal = Label[1].ToString();
                    //Добавяем при необходимости недостающий текст
                    if ((findstr.Length > LabelVal.Length))
                    {
                        int CharType = (int)Label[2];
                        if (CharType == 1)
                        {
                            LabelVal += new string(' ', findstr.Length - LabelVal.Length);
                        }
                        if (CharType == 2)
                        {
                            LabelVal += new string('_', findstr.Length - LabelVal.Length);
                        }
                    }
                    // Replace changes every occurrence of the widened marker in the cell;
                    // occurrences with different padding are caught by later passes of the loop.
                    range.Value2 = Cur_text.Replace(findstr, LabelVal);
                    // findstr was widened by padding, so it is reset to the bare marker before the
                    // next search.
                    findstr = "<" + Label[0].ToString() + ">";
                }   
            }

            foreach (var TablePart in TableParts)
            {
                string findstr = "<" + TablePart[0].ToString() + ">";
                Microsoft.Office.Interop.Excel.Range range = null;
                DataTable SqlTable = (DataTable)TablePart[2];
                // The number of columns comes from the stored DataTable, whose column order
                // matches the parameter lists.
                int column_count = SqlTable.Columns.Count;
                int table_row_count = SqlTable.Rows.Count;
                List<string>[] parameters = (List<string>[])TablePart[1];
                while ((range = FindByMark(findstr)) != null)
                {
                    // Row and column of the marker cell are 1-based and fix the block's top-left
                    // corner.
                    int column = range.Column;
                    int row = range.Row;
                    // Clearing the marker stops FindByMark from returning the same cell, which is
                    // what ends the loop.
                    range.Value2 = "";
                    // For n data rows, n - 1 rows are inserted at the marker row, pushing it and
                    // everything below down, so rows row to row + n - 1 hold the data; inserted
                    // rows take their formatting from the row above. With zero rows nothing is
                    // inserted or written.
                    for (int i = 0; i < table_row_count - 1; i++)
                    {
                        range.EntireRow.Insert(Microsoft.Office.Interop.Excel.XlInsertShiftDirection.xlShiftDown, Microsoft.Office.Interop.Excel.XlInsertFormatOrigin.xlFormatFromLeftOrAbove);
                    }
                    for(int i = 0; i < table_row_count; i++)
                    {
                        for (int j = 0; j < column_count; j++)
                        {
                            // Column numbers map straight to letters from 'A' (65): a marker in
                            // column 3 puts data column 0 in 'C' and column 1 in 'D'.
                            char column_letter = (char)(65 + column + j - 1);
                            range = excelworksheet.get_Range(column_letter + (row + i).ToString(), column_letter + (row + i).ToString());
                            range.Merge(System.Type.Missing);
                            // Each data cell gets medium continuous borders in palette colour 1
                            // and is centred.
                            range.Borders.ColorIndex = 1;
                            range.Borders.LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
                            range.Borders.Weight = Microsoft.Office.Interop.Excel.XlBorderWeight.xlMedium;
                            range.HorizontalAlignment = Microsoft.Office.Interop.Excel.Constants.xlCenter;
                            // Values are written as text from ToString, so DBNull becomes an empty
                            // cell.
                            range.Value2 = SqlTable.Rows[i][j].ToString();
                        }
                    }
                    for (int j = 0; j < column_count; j++)
                    {
                        // parameters[3][j] holds the format for column j. This lines up with the
                        // data column only because the table part's select asks for the columns in
                        // parameters[0] order.
                        if (parameters[3][j].ToString() == "Денежный")
                        {
                            char column_letter = (char)(65 + column + j - 1);
                            // The money format is set from the first data row down to row + n,
                            // which also covers the total row below the data.
                            range = excelworksheet.get_Range(column_letter + row.ToString(), column_letter + (row + table_row_count).ToString());
                            range.NumberFormat = "### ##0,00р";
                        }
                        if (parameters[2][j].ToString() == "1")
                        {
                            double sum = 0;
                            for (int i = 0; i < table_row_count; i++)
                            {
                                if (!Convert.IsDBNull(SqlTable.Rows[i][j]))
                                    sum += Convert.ToDouble(SqlTable.Rows[i][j]);
                            }

                            char column_letter = (char)(65 + column + j - 1);
                            // The total row, at row + n, was not inserted, so it overwrites
                            // whatever the template had in that cell.
                            range = excelworksheet.get_Range(column_letter + (row + table_row_count).ToString(), column_letter + (row + table_row_count).ToString());
                            range.Merge(System.Type.Missing);
                            range.Borders.ColorIndex = 1;
                            range.Borders.LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
                            range.Borders.Weight = Microsoft.Office.Interop.Excel.XlBorderWeight.xlMedium;
                            range.HorizontalAlignment = Microsoft.Office.Interop.Excel.Constants.xlCenter;
                            // The total is written as text in the current culture's number format.
                            range.Value2 = sum.ToString();
                            if (parameters[3][j].ToString() == "Денежный")
                            {
                                range.NumberFormat = "### ##0,00р";
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Quits Word and lets Word ask the user whether to save open documents, then clears the
        /// field.
        /// </summary>
        private static void CloseWord()
        {
            object saveChangesObj = WdSaveOptions.wdPromptToSaveChanges;
            object originalFormatObj = WdOriginalFormat.wdWordDocument;
            object routeDocumentObj = System.Type.Missing;
            wordapplication.Quit(ref saveChangesObj, ref originalFormatObj, ref routeDocumentObj);
            wordapplication = null;
        }

        /// <summary>
        /// Saves the filled document in "&lt;exe folder&gt;\Документы", creating the folder when
        /// missing, under a name from CalculateFileName with the "doc" extension. Does nothing when
        /// Word or the document is not set.
        /// </summary>
        private static void SaveDocumentWord(String DocumentName, string Nomer)
        {
            if (wordapplication != null && worddocument != null)
            {
                string NewDocFileName = "";
                if (!Directory.Exists(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\" + "Документы"))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\" + "Документы");
                }
                CalculateFileName(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\" + "Документы", ref NewDocFileName, DocumentName, Nomer, "doc");
                Object FileNameObj = NewDocFileName;
                // wdFormatDocument writes the binary Word document format to match the ".doc"
                // extension.
                Object fileFormatObj = WdSaveFormat.wdFormatDocument;
                Object lockCommentsObj = false;
                Object passwordObj = "";
                Object addToRecentFilesObj = false;
                Object writePasswordObj = "";
                Object readOnlyRecommendedObj = false;
                Object embedTruetypeFontsObj = false;
                Object saveNativePictureFormatObj = false;
                Object saveFormsDataObj = false;
                object saveAsAOCELetterObj = System.Type.Missing;
                object encodingObj = System.Type.Missing;
                object insertLineBreaksObj = System.Type.Missing;
                object allowSubstitutionsObj = System.Type.Missing;
                object lineEndingObj = System.Type.Missing;
                object addBiDiMarksObj = System.Type.Missing;

                // Only the file name and the leading options are set; the trailing optional
                // arguments are passed as Type.Missing.
                worddocument.SaveAs(ref FileNameObj, ref fileFormatObj, ref lockCommentsObj, ref passwordObj, ref addToRecentFilesObj, ref writePasswordObj, ref readOnlyRecommendedObj, ref embedTruetypeFontsObj, ref saveNativePictureFormatObj, ref saveFormsDataObj, ref saveAsAOCELetterObj, ref encodingObj, ref insertLineBreaksObj, ref allowSubstitutionsObj, ref lineEndingObj, ref addBiDiMarksObj);
            }
        }

        /// <summary>
        /// Same folder and naming rule as the Word save, with the "xls" extension and the classic
        /// workbook format; does nothing without an Excel instance and workbook.
        /// </summary>
        private static void SaveDocumentExcel(String DocumentName, string Nomer)
        {
            if (excelapp != null && excelworkbook != null)
            {
                string NewDocFileName = "";
                if (!Directory.Exists(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\" + "Документы"))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\" + "Документы");
                }
                CalculateFileName(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\" + "Документы", ref NewDocFileName, DocumentName, Nomer, "xls");
                // xlNoChange keeps the workbook's access mode, and with DisplayAlerts off Excel
                // raises no confirmation prompts during the save.
                excelworkbook.SaveAs(NewDocFileName, Microsoft.Office.Interop.Excel.XlFileFormat.xlWorkbookNormal, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
            }
        }

        /// <summary>
        /// Builds "&lt;Path&gt;\&lt;DocumentName&gt; &lt;Nomer&gt;.&lt;ext&gt;" and, if that
        /// exists, tries " (1)", " (2)" and so on until a free name is found: with "Act 15.doc" and
        /// "Act 15 (1).doc" present the result is "Act 15 (2).doc". The parameter Path hides
        /// System.IO.Path, which is why that class is fully qualified here.
        /// </summary>
        private static void CalculateFileName(string Path, ref string FileName, string DocumentName, string Nomer, string fileextension)
        {
            int copy = 0;

            FileName = Path + "\\" + DocumentName + " " + Nomer + "." + fileextension;
            if (File.Exists(FileName))
            {
                copy++;
                // The numbered names are built from the unnumbered base name, since FileName still
                // holds it while the loop runs.
                while (File.Exists(Path + "\\" + System.IO.Path.GetFileNameWithoutExtension(FileName) + " (" + copy + ")." + fileextension))
                {
                    copy++;
                }
            }
            if (copy != 0)
            {
                FileName = Path + "\\" + System.IO.Path.GetFileNameWithoutExtension(FileName) + " (" + copy + ")." + fileextension;
            }
        }

        /// <summary>
        /// Turns a column value into SQL text: integer and floating types are written unquoted with
        /// the invariant culture (1.5 gives 1.5), anything else is quoted with inner single quotes
        /// doubled, so O'Neil gives 'O''Neil'. Null and DBNull convert to the empty string and so
        /// give ''.
        /// </summary>
        private static string SqlLiteral(object value)
        {
            if (value is byte || value is sbyte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is decimal || value is float || value is double)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return "'" + Convert.ToString(value).Replace("'", "''") + "'";
        }

        /// <summary>
        /// Searches the worksheet for a cell whose value contains Mark anywhere in its text,
        /// case-insensitive, by rows; Find returns null when no cell matches, which is what ends
        /// the loops in ExcelReplaceLabel.
        /// </summary>
        static Microsoft.Office.Interop.Excel.Range FindByMark(string Mark)
        {
            Microsoft.Office.Interop.Excel.Range range = excelworksheet.Cells.SpecialCells(Microsoft.Office.Interop.Excel.XlCellType.xlCellTypeLastCell, System.Type.Missing).Find(Mark, System.Type.Missing, Microsoft.Office.Interop.Excel.XlFindLookIn.xlValues, Microsoft.Office.Interop.Excel.XlLookAt.xlPart, Microsoft.Office.Interop.Excel.XlSearchOrder.xlByRows, Microsoft.Office.Interop.Excel.XlSearchDirection.xlNext, false, System.Type.Missing, System.Type.Missing);

            return range;
        }
    }
}
