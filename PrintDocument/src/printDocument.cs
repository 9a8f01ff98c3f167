/*
 * Fills Excel and Word templates with one document's data read from the database, then saves the
 * result next to the template and shows it to the user. PrintExcel and PrintWord open a template
 * through ExcelOpen or OpenDoc, replace header marks written as <Column> with values from the
 * document row, and grow each table part from its mark row, adding one row per table-part record.
 * Both GetDataFromDB overloads build the select lists that later decide which DataTable column
 * feeds each mark, so the printers depend on those lists keeping the same order and aliases. The
 * Excel and Word objects live in static fields shared by every method, so an open call must come
 * before any search, write or save.
 */
using System;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Data;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Word;
using DataTable = System.Data.DataTable;

namespace PrintDocument
{
    /// <summary>
    /// Static class, so one Excel session and one Word session at a time are held in the fields
    /// below and reused by each print call.
    /// </summary>
    public static class printDocument
    {
        /// <summary>
        /// Excel instance created by ExcelOpen; PrintExcel treats null as a failed open and stops.
        /// </summary>
        private static Microsoft.Office.Interop.Excel.Application ExApp = null;
        private static Microsoft.Office.Interop.Excel.Workbook wb = null;
        /// <summary>
        /// First worksheet of the opened workbook; FindByMark and every cell write in PrintExcel
        /// work on this sheet only.
        /// </summary>
        private static Microsoft.Office.Interop.Excel.Worksheet ws = null;
        /// <summary>
        /// Scratch cell shared by PrintExcel and the FindByMark results; it is overwritten many
        /// times inside one print and carries no meaning between calls.
        /// </summary>
        private static Microsoft.Office.Interop.Excel.Range Cell = null;
        //Экземпляр приложения Word
        private static Microsoft.Office.Interop.Word.Application Wapp = null;
        //Экземпляр документа Word
        private static Microsoft.Office.Interop.Word.Document Wdoc = null;
        /// <summary>
        /// Cell range of the last marked cell read by GetPropsfromMarksString.
        /// </summary>
        private static Microsoft.Office.Interop.Word.Range Wrange = null;
        /// <summary>
        /// Word table currently being scanned by PrintWord, passed by reference to
        /// GetPropsfromMarksString.
        /// </summary>
        private static Microsoft.Office.Interop.Word.Table Wt = null;

        /// <summary>
        /// Печать в Excel
        /// </summary>
        /// <param name="Model">Список всех объектов конфигурации</param>
        /// <param name="DocumentName">Имя объекта документа</param>
        /// <param name="ID">ID текущего документа</param>
        /// <param name="TemplateName">Имя файла шаблона</param>
        /// <param name="bindingPaint">Нужно ли наносить линии</param>
        /// <param name="Values">Названия формул</param>
        public static void PrintExcel(List<object> Model, string DocumentName, string ID, string TemplateName, bool bindingPaint, params string[] Values)
        {
            // Nothing is printed and no template is opened unless the database connection is
            // already open.
            if (DBShell.Translator.DBState == ConnectionState.Open)
            {
                // CurrentRowPointer indexes the DataTable record being written; RowCounter ends as
                // the sheet row of the last record; CWStartPos and CWEndPos first hold brace
                // positions and then the merge width; TableStartRow is the row where the EMPTY
                // mark was found.
                int CurrentRowPointer = 0, RowCounter = -1, CWStartPos = 0, CWEndPos = 0, EmptyMarkColumn = -1, TableStartRow = -1;
                bool RowEmpty = false, RowBordersExist = false;
                Microsoft.Office.Interop.Excel.Range DataRows  = null;
                List<int> PropsColNums      = new List<int>();

                // The document is found by reflection: the first model object whose type is named
                // Document and whose Name property equals DocumentName.
                WorkWithBD.Document DOC = (WorkWithBD.Document)Model.Find(o => o.GetType().Name == "Document" && o.GetType().GetProperty("Name").GetValue(o, null).ToString() == DocumentName);
                
                ExcelOpen(TemplateName);                
                // ExcelOpen sets ExApp to null when the workbook cannot be created or saved, and
                // printing stops here.
                if (ExApp == null) return;

                // Each entry of Values is first tried as a range name on the sheet; a name that
                // does not resolve throws and the empty catch skips it.
                foreach (string Val in Values)
                {
                    try
                    {
                        //В любой непонятной ситуации - удалять дефолтную первую строку вне зависимости от нахождения табличной части.
                        DataRows = ws.Range[Val];
                        if (DataRows != null)
                        {
                            // Only a named range of two or more rows is deleted, with the rows
                            // below moving up to close the gap.
                            if (DataRows.Rows.Count > 1)
                            {
                                DataRows.Delete(Microsoft.Office.Interop.Excel.XlDeleteShiftDirection.xlShiftUp);
                            }
                        }
                    }
                    catch {}
                }

                DataRows = null;

                // GetDataFromDB fills DocProps with its select entries, for example dO.Number for
                // a plain column or bC1.Name as ClientName for a field of a referenced object.
                List<string> DocProps = new List<string> { };
                DataTable DBTable = GetDataFromDB(Model, DocumentName, ID, DocProps);
                if (DBTable != null)
                {
                    if (DBTable.Rows.Count >= 1)
                    {
                        string PrintableValue = String.Empty;
                        //Проставление шапки документа.
                        string ColName = "";
                        // Each header property replaces its <ColumnName> mark with the values of
                        // all select entries that belong to it.
                        foreach (WorkWithBD.Prop pprop in DOC.Data.Props)
                        {
                            PrintableValue = "";
                            ColName = "";
                            // A plain entry matches by ending in .Column; a reference entry
                            // matches by its alias. For bC1.Name as ClientName, splitting on '.'
                            // and ' ' gives Name as the second part, so the entry matches property
                            // Client because it ends with " as ClientName".
                            foreach (var pr in DocProps.FindAll(x => x.EndsWith("." + pprop.ColumnName) || x.EndsWith(" as " + pprop.ColumnName + x.Split('.', ' ')[1])))
                            {
                                // ColName becomes the DataTable column: the text after the
                                // document alias for a plain entry, or the alias after " as " for
                                // a reference entry.
                                if (pr.Contains("d" + DOC.TableName.Substring(0, 1) + "."))
                                    ColName = pr.Substring(pr.IndexOf("d" + DOC.TableName.Substring(0, 1) + ".") + ("d" + DOC.TableName.Substring(0, 1) + ".").Length);
                                //Поиск слова as и обрезка.
                                if (pr.Contains(" as "))
                                    ColName = pr.Split(new[] { " as " }, StringSplitOptions.RemoveEmptyEntries)[1];
                                // Values come from the last row of the result; a reference with
                                // several selected fields gives them space-joined, for example
                                // Name and Code give "Acme 42".
                                PrintableValue += DBTable.Rows[DBTable.Rows.Count - 1][ColName].ToString() + " ";
                            }
                            PrintableValue = PrintableValue.TrimEnd(' ');
                            // Only the first cell holding the mark is changed, and only the mark
                            // text inside it is replaced, so any text around the mark remains.
                            Cell = FindByMark("<" + pprop.ColumnName + ">");
                            if (Cell != null)
                                Cell.Value2 = Cell.Value2.ToString().Replace("<" + pprop.ColumnName + ">", PrintableValue);
                        }
                    }
                }

                if (DOC.Data.TableParts.Count > 0)
                {
                    // Filled by the table-part overload of GetDataFromDB, which clears it first,
                    // so each table part starts from an empty list.
                    List<string> TablePartsProps = new List<string>();
                    //В массиве свойств табличной части ищем столбцы на указанных мастером печати позициях и формируем массив свойств (набор полей, из которых берем данные для печати).
                    foreach (WorkWithBD.TablePart TP in DOC.Data.TableParts)
                    {
                        //Сброс настроек.
                        TableStartRow = -1; RowCounter = -1; DataRows = null; PropsColNums.Clear(); DocProps.Clear(); DBTable = null; CurrentRowPointer = 0; Cell = null; RowEmpty = false;
                        // Forces a garbage collection after the per-table-part variables above are
                        // reset.
                        GC.Collect();
                        // DocProps now holds the table part's column names in TP.Props order, and
                        // PropsColNums is filled in the same order, so index i pairs a property
                        // with its sheet column.
                        foreach (WorkWithBD.Prop TPProp in TP.Props) { DocProps.Add(TPProp.ColumnName); }
                        // The table part's rows are selected by FORKEY equal to ID, with
                        // referenced fields added as aliased columns.
                        DBTable = GetDataFromDB(Model, TP, DocumentName, ID, TablePartsProps);
                        //Определение начальной позиции печати ТЧ и запись свойств с позициями их столбцов в лист поиска.            
                        Cell = FindByMark("<" + TP.Name + "_" + "EMPTY" + ">");
                        if (Cell != null)
                        {
                            // DataRows is this whole row; as rows are inserted above it,
                            // DataRows.Row moves down with it.
                            DataRows = Cell.EntireRow;
                            TableStartRow = DataRows.Row;
                            EmptyMarkColumn = Cell.Column;

                            // A column is kept only when the <TP_Prop> mark is on the same row as
                            // the EMPTY mark; otherwise -1 is stored, so every property adds
                            // exactly one entry and the index pairing holds.
                            foreach (string TPProp in DocProps)
                            {
                                Cell = FindByMark("<" + TP.Name + "_" + TPProp + ">");
                                if (Cell != null && TableStartRow == Cell.Row)
                                {
                                    PropsColNums.Add(Cell.Column);
                                }
                                else
                                {
                                    PropsColNums.Add(-1);
                                }
                            }
                            
                            if (DBTable != null)
                            {
                                // The count check holds whenever the loop above ran; with no
                                // records the template row is deleted instead.
                                if (DBTable.Rows.Count >= 1 && DocProps.Count == PropsColNums.Count)
                                {
                                    //Добавление строк
                                    do
                                    {
                                        // Every record but the last gets a new row inserted above
                                        // the template row, formatted from the row above. With the
                                        // mark on row 10 and three records, records 0 and 1 go to
                                        // new rows 10 and 11, the template row moves to 12, and
                                        // record 2 is written into row 12 itself.
                                        if (CurrentRowPointer < DBTable.Rows.Count - 1)
                                        { DataRows.EntireRow.Insert(XlInsertShiftDirection.xlShiftDown, XlInsertFormatOrigin.xlFormatFromLeftOrAbove); }
                                        else
                                        {
                                            // RowEmpty marks the last record, which is written
                                            // into the template row; RowCounter keeps that row for
                                            // the total formulas.
                                            RowEmpty = true;
                                            RowCounter = DataRows.Row;
                                            Cell = (Microsoft.Office.Interop.Excel.Range)ws.Cells[DataRows.Row, EmptyMarkColumn];
                                            // The last record reuses the marked row, so the EMPTY
                                            // mark is removed from the cell where it was found.
                                            Cell.Value2 = Cell.Value2.ToString().Replace("<" + TP.Name + "_EMPTY>", "");
                                        }

                                        // Props whose column was not found (-1) are skipped, so
                                        // nothing is written for them.
                                        for (int i = 0; i < DocProps.Count; i++)
                                        {
                                            // -1 means no {n} width was read, so the written range
                                            // stays one cell wide.
                                            CWStartPos = -1; CWEndPos = 0;

                                            //Разбор текущей ячейки на предмет объединения.
                                            if (PropsColNums[i] >= 1)
                                            {
                                                // The cell in the template row still holds the mark
                                                // text, for example <Goods_Price>{3}, from which the
                                                // merge width is read.
                                                Cell = (Microsoft.Office.Interop.Excel.Range)ws.Cells[DataRows.Row, PropsColNums[i]];
                                                //На текущей ячейке - {число объединяемых ячеек}
                                                if (Cell.Value2 != null && Cell.Value2.ToString().Contains("{") && Cell.Value2.ToString().Contains("}"))
                                                {
                                                    // The text between the braces is parsed as a merge
                                                    // width; for {3}, CWStartPos becomes 3 and columns
                                                    // Column to Column+2 are merged.
                                                    CWStartPos = Cell.Value2.ToString().IndexOf("{");
                                                    CWEndPos = Cell.Value2.ToString().IndexOf("}");
                                                    // When parsing fails, TryParse sets CWStartPos to 0,
                                                    // so no merge happens and the border ranges below
                                                    // stay one cell wide. The merge is made on the row
                                                    // being written: the new row above, or the template
                                                    // row for the last record.
                                                    if (Int32.TryParse(Cell.Value2.ToString().Substring(CWStartPos + 1, CWEndPos - CWStartPos - 1), out CWStartPos))
                                                    { ws.Range[ws.Cells[Cell.Row - (RowEmpty ? 0 : 1), Cell.Column], ws.Cells[Cell.Row - (RowEmpty ? 0 : 1), Cell.Column + CWStartPos - 1]].Merge(); }
                                                }

                                                // For each record but the last, the template cells
                                                // are checked for borders over the merge width, and
                                                // any borders are copied to the new row above before
                                                // Cell moves up to it.
                                                if (!RowEmpty)
                                                {
                                                    // On the last record this check is skipped, so
                                                    // RowBordersExist keeps the value left by the
                                                    // previous check.
                                                    RowBordersExist = isCellHasBorders(ws.Range[Cell, ws.Cells[Cell.Row, Cell.Column + (CWStartPos > 0 ? CWStartPos - 1 : 0)]]);
                                                    //Копирование форматирования ячейки заголовка табличной части
                                                    if (RowBordersExist)
                                                    {
                                                        CopyCellsBorders(ws.Range[Cell, ws.Cells[Cell.Row, Cell.Column + (CWStartPos > 0 ? CWStartPos - 1 : 0)]], ws.Range[ws.Cells[Cell.Row - 1, Cell.Column], ws.Cells[Cell.Row - 1, Cell.Column + (CWStartPos > 0 ? CWStartPos - 1 : 0)]]);
                                                    }
                                                    // From here Cell is the cell being filled: the
                                                    // inserted row for each record but the last, the
                                                    // template row for the last one.
                                                    Cell = (Microsoft.Office.Interop.Excel.Range)ws.Cells[Cell.Row - 1, Cell.Column];
                                                }

                                                // Every filled cell is set to no wrapping, bottom
                                                // vertical and right horizontal alignment.
                                                Cell.WrapText = false;                                                    
                                                Cell.VerticalAlignment = Microsoft.Office.Interop.Excel.Constants.xlBottom;
                                                Cell.HorizontalAlignment = Microsoft.Office.Interop.Excel.Constants.xlRight;
                                                string PrintableValue = string.Empty;
                                                //В случае заполнения єдфмшки подбираем в табличке свойство, которое соответствует текущей позиции столбца, заполняем яч.
                                                string ColName = "";
                                                // A property's select entries are its own column
                                                // (alias.Column) or, for a reference, the referenced
                                                // fields (alias.Field as ColumnField).
                                                foreach (var pr in TablePartsProps.FindAll(x => x.EndsWith("." + DocProps[i]) || x.EndsWith(" as " + DocProps[i] + x.Split('.', ' ')[1])))
                                                {
                                                    // The table-part alias is "tp" plus the first letter
                                                    // of the table name, for example tpG. for Goods.
                                                    if (pr.Contains("tp" + TP.TableName.Substring(0, 1) + "."))
                                                        ColName = pr.Substring(pr.IndexOf("tp" + TP.TableName.Substring(0, 1) + ".") + ("tp" + TP.TableName.Substring(0, 1) + ".").Length);
                                                    //Поиск слова as и обрезка.
                                                    if (pr.Contains(" as "))
                                                        ColName = pr.Split(new[] { " as " }, StringSplitOptions.RemoveEmptyEntries)[1];
                                                    // Values are read from the current record; matches
                                                    // for a reference property are joined with single
                                                    // spaces.
                                                    PrintableValue += DBTable.Rows[CurrentRowPointer][ColName].ToString() + " ";
                                                }
                                                PrintableValue = PrintableValue.TrimEnd(' ');
                                                // The whole cell value is replaced, so in the
                                                // template row the mark and any {n} width text are
                                                // overwritten by the data.
                                                Cell.Value2 = PrintableValue;

                                                //Раскраска таблицы в тонкую рамку.
                                                if (!RowBordersExist)
                                                {
                                                    // Thin borders are drawn only when bindingPaint is
                                                    // set and the template cells had no borders of their
                                                    // own.
                                                    if (bindingPaint)
                                                    {
                                                        PaintBorders(ws.Range[Cell, ws.Cells[Cell.Row, Cell.Column + (CWStartPos > 0 ? CWStartPos - 1 : 0)]]);
                                                    }
                                                }
                                            }
                                        }

                                        // The loop runs once for every record; the first pass
                                        // always runs because at least one record exists.
                                        CurrentRowPointer++;
                                    } while (CurrentRowPointer <= DBTable.Rows.Count - 1);

                                    // Each name in Values is also used as a spreadsheet function
                                    // for a total cell marked #TP_Name, for example #Goods_SUM.
                                    foreach (string Val in Values)
                                    {
                                        // The total cell is found after the rows are inserted, so
                                        // its row already reflects the records added above it.
                                        Cell = FindByMark("#" + TP.Name + "_" + Val);
                                        //Если в строке формулы итоговой строки найдены формулы - раставляем их в конце табл части.
                                        if (Cell != null && PropsColNums.Count == DocProps.Count && DocProps.Count > 0)
                                        {
                                            // A formula is written only when the total cell sits
                                            // in one of the property columns found on the template
                                            // row.
                                            foreach (int StolbecP in PropsColNums)
                                            {
                                                if (Cell.Column == StolbecP)
                                                {
                                                    // The range runs from the first data row to the
                                                    // last, given as offsets from the total cell. With
                                                    // TableStartRow 10, RowCounter 12 and a total on row
                                                    // 14 column 5, the formula is =SUM(R[-4]C5:R[-2]C5),
                                                    // covering rows 10 to 12.
                                                    Cell.FormulaR1C1 = string.Format("={0}(R[-{1}]C{2}:R[-{3}]C{2})", Val, Cell.Row - TableStartRow, StolbecP, Cell.Row - RowCounter);
                                                    Cell.Calculate();
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // With no records the template row is removed, so the marks do
                                    // not show in the printed sheet.
                                    DataRows.Delete(XlDeleteShiftDirection.xlShiftUp);
                                }
                            }
                        }
                    }
                }
                
                // The filled workbook is saved to the .xls made by ExcelOpen, and Excel is made
                // visible and left running.
                ExcelClose(TemplateName);
            }
        }

        /// <summary>
        /// Печать в Word
        /// </summary>
        /// <param name="Model">Список всех объектов конфигурации</param>
        /// <param name="DocumentName">Имя объекта документа</param>
        /// <param name="ID">ID текущего документа</param>
        /// <param name="TemplateName">Имя файла шаблона</param>
        public static void PrintWord(List<object> Model, string DocumentName, string ID, string TemplateName)
        {
            // Same precondition as PrintExcel: nothing is done unless the database connection is
            // open.
            if (DBShell.Translator.DBState == ConnectionState.Open)
            {
                // The document is looked up with the same reflection test as in PrintExcel.
                WorkWithBD.Document DOC = (WorkWithBD.Document)Model.Find(o => o.GetType().Name == "Document" && o.GetType().GetProperty("Name").GetValue(o, null).ToString() == DocumentName);

                List<int> PropsColNums = new List<int>();
                // Set by GetPropsfromMarksString to the table part whose marks were found in the
                // current Word table.
                WorkWithBD.TablePart TABLEPART = null;
                //Смещение ячейки, в которой были найдены свойства ТЧ - необходимо для рассчета начала печати.
                object T_Offset = null;
                //Строка таблицы для печати
                Microsoft.Office.Interop.Word.Row T_Row = null;

                // In the header step this holds the DataTable column name taken from a select
                // entry.
                string PrintableValue = String.Empty;

                // OpenDoc opens the .dot template read-only and at once saves it as a .doc, so
                // later changes go to the copy.
                OpenDoc(TemplateName);                
                // Either object being null means Word could not be started or the template could
                // not be opened.
                if (Wapp == null || Wdoc == null) return;
               
                List<string> DocProps = new List<string> { };
                DataTable DBTable = GetDataFromDB(Model, DocumentName, ID, DocProps);
                if (DBTable != null)
                {
                    if (DBTable.Rows.Count >= 1)
                    {
                        //Проставление шапки документа.
                        foreach (string Prop in DocProps)
                        {
                            // The mark name is the DataTable column: dO.Number gives Number, and
                            // bC1.Name as ClientName gives ClientName. Word header marks for
                            // reference fields therefore name one field each, such as
                            // <ClientName>, unlike the Excel header.
                            PrintableValue = Prop;
                            if (Prop.Contains("d" + DOC.TableName.Substring(0, 1) + "."))
                                PrintableValue = Prop.Substring(Prop.IndexOf("d" + DOC.TableName.Substring(0, 1) + ".") + ("d" + DOC.TableName.Substring(0, 1) + ".").Length);
                            //Поиск слова as и обрезка.
                            if (Prop.Contains(" as "))
                                PrintableValue = Prop.Split(new[] { " as " }, StringSplitOptions.RemoveEmptyEntries)[1];

                            // Every paragraph holding the mark is changed, and values come from
                            // the first result row.
                            foreach (Microsoft.Office.Interop.Word.Paragraph par in Wdoc.Paragraphs)
                                if (par.Range.Text.Contains("<" + PrintableValue + ">"))
                                    par.Range.Text = par.Range.Text.Replace("<" + PrintableValue + ">", DBTable.Rows[0][PrintableValue].ToString());
                        }
                    }
                }

                // Reused for every table; the table-part overload of GetDataFromDB clears it
                // before filling it.
                List<string> TablePartsProps = new List<string>();
                //Табличная часть.
                foreach (Microsoft.Office.Interop.Word.Table TB in Wdoc.Tables)
                {
                    //Сброс настроек.
                    TABLEPART = null; DBTable = null; T_Offset = null; PropsColNums.Clear(); DocProps.Clear(); DocProps = null; T_Row = null; GC.Collect();

                    // Every table in the document is scanned; a table with no table-part marks
                    // yields no properties and is left unchanged.
                    Wt = TB;
                    // Returns the matched property names in column order and sets TABLEPART, the
                    // mark row and the column numbers for the table.
                    DocProps = GetPropsfromMarksString(ref Wt, Model, DOC, ref TABLEPART, ref T_Offset, ref PropsColNums);
                    // The counts match when marks were found, because each matched property adds
                    // one name and one column.
                    if (DocProps.Count > 0 && DocProps.Count == PropsColNums.Count)
                    {
                        // Rows are selected for the table part found in the marks, filtered by
                        // FORKEY equal to ID.
                        DBTable = GetDataFromDB(Model, TABLEPART, DocumentName, ID, TablePartsProps);
                        if (DBTable != null)
                        {
                            if (DBTable.Rows.Count > 0)
                            {
                                // Records are written in result order.
                                foreach (DataRow dr in DBTable.Rows)
                                {
                                    // Each new row is added before the mark row, so the records
                                    // appear in order above it. Afterwards the mark row is
                                    // deleted: a row from Rows.Add is never the mark row, and with
                                    // no records T_Row stays null, so the mark row is removed in
                                    // both cases.
                                    T_Row = TB.Rows.Add(ref T_Offset);
                                    WriteData2Row(ref T_Row, ref DocProps, ref PropsColNums, dr);
                                }
                            }
                        }
                        //Удаление первой незаполненной строки.
                        if (T_Row != (Microsoft.Office.Interop.Word.Row)T_Offset)
                            ((Microsoft.Office.Interop.Word.Row)T_Offset).Delete();
                    }
                }
                // Saves to the .doc copy made by OpenDoc; Word is then shown and left running.
                SaveDoc(TemplateName);
                // Word stays open for the user.
                Wapp.Visible = true;
            }
        }

        /// <summary>
        /// Фильтрация и получение данных из БД
        /// </summary>
        /// <param name="Model">Список всех объектов конфигурации</param>
        /// <param name="DocumentName">Имя объекта документа</param>
        /// <param name="ID">ID текущего документа</param>
        /// <param name="Props">Массив, в который будут записаны свойства со структурой БД</param>
        /// <returns>Таблица данных</returns>
        private static DataTable GetDataFromDB(List<object> Model, string DocumentName, string ID, List<string> Props)
        {
            // Returns null when no document of that name exists; callers check for null before
            // using the table.
            WorkWithBD.Document DOC = (WorkWithBD.Document)Model.Find(o => o.GetType().Name == "Document" && o.GetType().GetProperty("Name").GetValue(o, null).ToString() == DocumentName);
            if (DOC == null) return null;

            //Сборка запроса: ID документа должен совпадать с ID поля ссылки (для всех свойств-ссылок)
            List<string> Sources = new List<string> { };
            // The document table gets alias "d" plus its first letter, for example Orders as dO,
            // which the printers use to strip the alias from select entries.
            Sources.Add(DOC.TableName + " as d" + DOC.TableName.Substring(0, 1));

            List<DBShell.Translator.Condition> Conditions = new List<DBShell.Translator.Condition> { };
            // Only the row whose ID equals the given ID is selected from the document table.
            Conditions.Add(new DBShell.Translator.Condition("d" + DOC.TableName.Substring(0, 1) + ".ID", ID, DBShell.ExpressionRelation.EQUAL));

            // Entries are appended to the caller's Props without clearing it first, in
            // DOC.Data.Props order.
            foreach (WorkWithBD.Prop pprop in DOC.Data.Props)
            {
                // A property whose data type is not "Ссылка" (reference) is selected as its own
                // column, dX.Column.
                if (pprop.DataType != "Ссылка")
                    Props.Add(string.Format("{0}.{1}", "d" + DOC.TableName.Substring(0, 1), pprop.ColumnName));
                else
                {
                    object Obj = null;
                    // Returns the referenced table name with a b or d prefix and sets Obj to the
                    // matching Book or Document.
                    string TableName = GetReferenceTableName(Model, pprop.ReferenceObjectGuid, out Obj);
                    //Подбираем ID и свойствам, не являющихся табличными ссылками - собираем условия and
                    // Each reference gets its own alias, numbered by its place among the sources.
                    string Alias = TableName.Substring(0, 2) + Sources.Count;
                    // The b or d prefix is dropped for the table itself: with "bClients" and one
                    // source so far, the source is "Clients as bC1".
                    Sources.Add(TableName.Substring(1) + " as " + Alias);

                    List<WorkWithBD.Prop> innerProps = new List<WorkWithBD.Prop> { };
                    List<string> innerPropsGuids = new List<string> { };

                    // The prefix letter chooses how Obj is read; any other first letter selects no
                    // fields but still adds the source and its condition.
                    switch (TableName[0])
                    {
                        case 'b':
                            WorkWithBD.Book book = (WorkWithBD.Book)Obj;
                            innerProps = book.Data.Props;
                            innerPropsGuids = book.ListOfFields.ListOfGuids;
                            break;
                        case 'd':
                            WorkWithBD.Document doc = (WorkWithBD.Document)Obj;
                            innerProps = doc.Data.Props;
                            innerPropsGuids = doc.ListOfFields.ListOfGuids;
                            break;
                        default:
                            innerPropsGuids = new List<string> { };
                            innerProps = new List<WorkWithBD.Prop> { };
                            break;
                    }
                    // Only fields listed in the referenced object's ListOfFields are selected, in
                    // that list's order, each aliased as the property's column name followed by
                    // the field's column name, for example ClientName.
                    foreach (string refProp in innerPropsGuids)
                    {
                        WorkWithBD.Prop innerProp = innerProps.Find(pd => pd.ID == refProp);
                        if (innerProp != null)                        
                            Props.Add(string.Format("{0}.{1} as {2}", Alias, innerProp.ColumnName, pprop.ColumnName + innerProp.ColumnName));
                    }

                    // Links the referenced row by pairing its ID with the document's reference
                    // column, passing "AND" as the relation.
                    Conditions.Add(new DBShell.Translator.Condition(Alias + ".ID",
                        "d" + DOC.TableName.Substring(0, 1) + "." + pprop.ColumnName,
                        "AND"));
                }
            }
            // Sources, select entries and conditions are passed to the translator in the order
            // they were built, and its table is returned as is.
            return DBShell.Translator.SelectTable(Sources.ToArray(), Props.ToArray(), Conditions.ToArray());
        }

        /// <summary>
        /// Фильтрация и получение данных из БД
        /// </summary>
        /// <param name="Model">Список всех объектов конфигурации</param>
        /// <param name="DocumentName">Имя объекта документа</param>
        /// <param name="ID">ID текущего документа</param>
        /// <param name="Props">Массив, в который будут записаны свойства со структурой БД</param>
        /// <returns>Таблица данных (табличная часть)</returns>
        private static DataTable GetDataFromDB(List<object> Model, object TablePart, string DocumentName, string ID, List<string> Props)
        {
            // The document lookup only confirms that DocumentName exists; the query itself is
            // built from the table part alone.
            WorkWithBD.Document DOC = (WorkWithBD.Document)Model.Find(o => o.GetType().Name == "Document" && o.GetType().GetProperty("Name").GetValue(o, null).ToString() == DocumentName);
            WorkWithBD.TablePart TP = (WorkWithBD.TablePart)TablePart;
            // Returns null when the document is not found.
            if (DOC == null) return null;

            //Сборка запроса: FORKEY ТЧ должен совпадать с ID документа (FORKEY уже есть в ТЧ, т.е. указывать не нужно)
            List<string> Sources = new List<string> { };
            // The table part gets alias "tp" plus its first letter, for example Goods as tpG.
            Sources.Add(TP.TableName + " as tp" +TP.TableName.Substring(0, 1));

            List<DBShell.Translator.Condition> Conditions = new List<DBShell.Translator.Condition> { };
            // Only table-part rows whose FORKEY equals the document ID are selected.
            Conditions.Add(new DBShell.Translator.Condition(string.Format("{0}.{1}", "tp" + TP.TableName.Substring(0, 1), "FORKEY"), ID, DBShell.ExpressionRelation.EQUAL));

            // Props is cleared here, so after the call it holds only this table part's entries.
            Props.Clear();

            foreach (WorkWithBD.Prop prop in TP.Props)            
            {
                // Plain columns are selected as tpX.Column, in TP.Props order.
                if (prop.DataType != "Ссылка")                
                    Props.Add(string.Format("{0}.{1}", "tp" + TP.TableName.Substring(0, 1), prop.ColumnName));
                else
                {
                    object Obj = null;
                    // Referenced tables are resolved the same way as in the header overload.
                    string TableName = GetReferenceTableName(Model, prop.ReferenceObjectGuid, out Obj);
                    //Подбираем ID и свойствам, не являющихся табличными ссылками - собираем условия and
                    // Each reference gets its own alias, numbered by its place among the sources.
                    string Alias = TableName.Substring(0, 2) + Sources.Count;
                    // For example "bItems" with one source so far gives "Items as bI1".
                    Sources.Add(TableName.Substring(1) + " as " + Alias);


                    List<WorkWithBD.Prop> innerProps = new List<WorkWithBD.Prop> { };
                    List<string> innerPropsGuids = new List<string> { };

                    switch (TableName[0])
                    {
                        case 'b':
                            WorkWithBD.Book book = (WorkWithBD.Book)Obj;
                            innerProps = book.Data.Props;
                            innerPropsGuids = book.ListOfFields.ListOfGuids;
                            break;
                        case 'd':
                            WorkWithBD.Document doc = (WorkWithBD.Document)Obj;
                            innerProps = doc.Data.Props;
                            innerPropsGuids = doc.ListOfFields.ListOfGuids;
                            break;
                        default:
                            innerPropsGuids = new List<string> { };
                            innerProps = new List<WorkWithBD.Prop> { };
                            break;
                    }
                    // Selected fields are aliased as the table-part column name followed by the
                    // field name, which WriteData2Row and the Excel printer match against.
                    foreach (string refProp in innerPropsGuids)
                    {
                        WorkWithBD.Prop innerProp = innerProps.Find(pd => pd.ID == refProp);
                        if (innerProp != null)
                            Props.Add(string.Format("{0}.{1} as {2}", Alias, innerProp.ColumnName, prop.ColumnName + innerProp.ColumnName));
                    }

                    // Pairs the referenced row's ID with the table-part reference column; unlike
                    // the header overload, no "AND" relation is passed.
                    Conditions.Add(new DBShell.Translator.Condition(Alias + ".ID",
                        string.Format("{0}.{1}","tp" + TP.TableName.Substring(0, 1), prop.ColumnName)));
                }
            }
            // Returns the translator's table for the table-part query.
            return DBShell.Translator.SelectTable(Sources.ToArray(), Props.ToArray(), Conditions.ToArray());
        }

        /// <summary>
        /// Finds the Book or Document whose ID equals the GUID and returns its table name with a
        /// "b" or "d" prefix. Model must hold at least one object, because Obj starts as Model[0];
        /// when nothing matches, an empty string is returned and Obj is left as Model[0].
        /// </summary>
        private static string GetReferenceTableName(List<object> Model, string ReferenceObjectGuid, out object Obj)
        {
            string tn = string.Empty;
            // Obj defaults to the first model object and is changed only when a match is found.
            Obj = Model[0];

            // Objects of any other type are passed over.
            foreach (object o in Model)
            {
                //Является ли ссылка на объект справочником (если нет - то на документ)
                switch (o.GetType().Name)
                {
                    case "Book":
                        WorkWithBD.Book book = (WorkWithBD.Book)o;
                        if (book.ID == ReferenceObjectGuid)
                        {
                            Obj = o;
                            tn = "b" + book.TableName;
                        }
                        break;
                    case "Document":
                        WorkWithBD.Document doc = (WorkWithBD.Document)o;
                        if (doc.ID == ReferenceObjectGuid)
                        {
                            Obj = o;
                            tn = "d" + doc.TableName;
                        }
                        break;
                    default:
                        break;
                }
                // The search stops at the first match, so a GUID shared by several objects
                // resolves to the earliest one in Model.
                if (!string.IsNullOrEmpty(tn))
                    break;
            }

            // Empty when no object has the GUID.
            return tn;
        }

        /// <summary>
        /// Получение списка свойств ТЧ, по которым будет составлена таблица.
        /// </summary>
        /// <param name="Wtable">Таблица Word</param>
        /// <param name="Model">Список всех объектов конфигурации</param>
        /// <param name="doc">Объект Документа</param>
        /// <param name="TABLEPART">Возвращает найденную таблица ТЧ объекта Документа</param>
        /// <param name="MarkRow">Смещения таблицы ТЧ</param>
        /// <param name="PROPSCOLNUMS">Позиции столбцов табл. ТЧ</param>
        /// <returns>Список свойств табл. ТЧ</returns>
        private static List<string> GetPropsfromMarksString(ref Microsoft.Office.Interop.Word.Table Wtable, List<object> Model, WorkWithBD.Document doc, ref WorkWithBD.TablePart TABLEPART, ref object MarkRow, ref List<int> PROPSCOLNUMS)
        {
            // Mark first holds the table-part name and later each property name read from a cell.
            string Mark = String.Empty;
            List<string> Props = new List<string>();
            int P1 = -1, P2 = -1;
            WorkWithBD.Prop Tprop = null;

            // Cells are scanned row by row, left to right, using Word's 1-based indexes.
            for (int i = 1; i <= Wtable.Rows.Count; i++)
            {
                for (int j = 1; j <= Wtable.Columns.Count; j++)
                {
                    // Any cell holding both '<' and '>' counts as a candidate mark cell.
                    if (Wtable.Cell(i, j).Range.Text.Contains("<") && Wtable.Cell(i, j).Range.Text.Contains(">"))
                    {
                        Wrange = Wtable.Cell(i, j).Range;
                        // The mark row is recorded before the name is checked, so it can be set
                        // even when no table part matches.
                        MarkRow = Wtable.Rows[i];

                        P1 = Wrange.Text.IndexOf("<"); //Нулевой символ, обозначающий начало тега
                        P2 = Wrange.Text.IndexOf("_"); //Первый символ, обозначающий конец имени тега
                        if (P1 != -1 && P2 != -1)
                        {
                            // The table-part name runs from '<' to the first '_' in the cell text,
                            // so a table-part name containing '_' is never matched.
                            Mark = Wrange.Text.Substring(P1 + "<".Length, P2 - (P1 + "<".Length));

                            foreach (WorkWithBD.TablePart TP in doc.Data.TableParts)
                            {
                                if (TP.Name == Mark)
                                {
                                    // Property marks are read only from this row, starting at the
                                    // column of the first mark.
                                    for (int k = j; k <= Wtable.Columns.Count; k++)
                                    {
                                        Tprop = null;
                                        if (Wtable.Cell(i, k).Range.Text.Contains("<" + TP.Name + "_") && Wtable.Cell(i, k).Range.Text.Contains(">"))
                                        {
                                            Wrange = Wtable.Cell(i, k).Range;
                                            P1 = Wrange.Text.IndexOf("<" + TP.Name + "_");
                                            P2 = Wrange.Text.IndexOf(">");
                                            // The property name lies between "<TP_" and the first
                                            // '>', for example Price in <Goods_Price>.
                                            Mark = Wrange.Text.Substring(P1 + ("<" + TP.Name + "_").Length, P2 - (P1 + ("<" + TP.Name + "_").Length));


                                            //Свойство найдено
                                            if ((Tprop = TP.Props.Find(pr => pr.ColumnName == Mark)) != null)
                                            {                                                
                                                // A plain property is stored as its column name,
                                                // which is the DataTable column of the table-part
                                                // query.
                                                if (Tprop.DataType != "Ссылка")
                                                {
                                                    Props.Add(Tprop.ColumnName);                                                    
                                                } 
                                                else //Ссылка - записываем значение с дополнительного доп. свойства, переданного пользователем
                                                {
                                                    List<WorkWithBD.Prop> innerProps = new List<WorkWithBD.Prop> { };
                                                    List<string> innerPropsGuids = new List<string> { };
                                                    string Pval = string.Empty;

                                                    // The model is searched for the referenced object;
                                                    // the loop stops at the first object whose field
                                                    // lists are both non-empty.
                                                    foreach (Object o in Model)
                                                    {
                                                        switch (o.GetType().Name)
                                                        {
                                                            case "Book":
                                                                WorkWithBD.Book book = (WorkWithBD.Book)o;
                                                                if (book.ID == Tprop.ReferenceObjectGuid)
                                                                {
                                                                    innerProps = book.Data.Props;
                                                                    innerPropsGuids = book.ListOfFields.ListOfGuids;
                                                                }
                                                                break;
                                                            case "Document":
                                                                WorkWithBD.Document refDoc = (WorkWithBD.Document)o;
                                                                if (refDoc.ID == Tprop.ReferenceObjectGuid)
                                                                {
                                                                    innerPropsGuids = refDoc.ListOfFields.ListOfGuids;
                                                                    innerProps = refDoc.Data.Props;
                                                                }
                                                                break;
                                                            default:
                                                                break;
                                                        }

                                                        // The lists are not reset for each object, so once a
                                                        // match fills them the first pass through this block
                                                        // ends the search.
                                                        if (innerProps.Count > 0 && innerPropsGuids.Count > 0)
                                                        {
                                                            foreach (string refPProp in innerPropsGuids)
                                                            {
                                                                if (innerProps.Find(ppr => ppr.ID == refPProp) != null)
                                                                {
                                                                    //Выборка из ссылки всех свойств.
                                                                    Pval += Tprop.ColumnName + innerProps.Find(ppr => ppr.ID == refPProp).ColumnName + '|';
                                                                }
                                                            }
                                                            // A reference becomes a pipe-joined list of its
                                                            // column aliases, for example ClientName|ClientCode,
                                                            // matching the aliases built by GetDataFromDB.
                                                            Pval = Pval.TrimEnd('|');
                                                            break;
                                                        }                                                        
                                                    }
                                                    // An empty string is added when the referenced
                                                    // object was not found, which keeps the names and
                                                    // columns paired.
                                                    Props.Add(Pval);
                                                }
                                                // The 1-based Word column is stored beside its
                                                // property name.
                                                PROPSCOLNUMS.Add(k);
                                            }
                                        }
                                    }
                                    // Only the first matching table part in a table is used, and
                                    // the scan ends there.
                                    TABLEPART = TP;
                                    return Props;
                                }
                            }
                        }
                    }
                }
            }
            // Empty when the table has no marks for any table part of the document.
            return Props;
        }

        /// <summary>
        /// Writes one result row into a Word row, placing property i in the cell at column
        /// PROPsCOLNUMS[i].
        /// </summary>
        private static void WriteData2Row(ref Microsoft.Office.Interop.Word.Row Row, ref List<string> Props, ref List<int> PROPsCOLNUMS, DataRow dr)
        {
            // Nothing is written when the lists differ in length or there is no data row.
            if (Props.Count == PROPsCOLNUMS.Count && dr != null)
            {
                for (int i = 0; i < PROPsCOLNUMS.Count; i++)
                {
                    // A plain name reads one DataTable column.
                    if (!Props[i].Contains("|"))
                    {
                        Row.Cells[PROPsCOLNUMS[i]].Range.Text = dr[Props[i]].ToString();
                    }
                    else
                    {
                        string CP = "";
                        // For a pipe-joined reference, each aliased column is read and the values
                        // are joined with single spaces.
                        foreach (string Prop in Props[i].Split('|'))
                        {
                            CP += dr[Prop].ToString() + " ";
                        }
                        Row.Cells[PROPsCOLNUMS[i]].Range.Text = CP.TrimEnd(' ');
                    }
                }
            }
        }

        /// <summary>
        /// Сохранение книги и отображение Excel
        /// </summary>
        /// <param name="docName">Имя шаблона</param>
        private static void ExcelClose(string docName)
        {
            // Screen updating was turned off in ExcelOpen and is turned back on before Excel is
            // shown.
            ExApp.ScreenUpdating = true;
            // Saves workbook 1, which ExcelOpen already saved as an .xls, so the template file is
            // not changed.
            ExApp.Workbooks[1].Save();
            ExApp.Visible = true;

        }

        /// <summary>
        /// Открытие шаблона документа
        /// </summary>
        /// <param name="docName">Имя шаблона</param>
        private static void ExcelOpen(string docName)
        {
            // Templates are read from the Шаблоны folder beside the entry assembly; a missing file
            // leaves ExApp as it was.
            string fileName = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\Шаблоны\" + docName + ".xlt";
            if (File.Exists(fileName))
            {
                // Excel starts hidden, with alerts and screen updates off, while the sheet is
                // filled.
                ExApp = new Microsoft.Office.Interop.Excel.ApplicationClass();
                ExApp.Visible = false;
                ExApp.DisplayAlerts = false;
                ExApp.ScreenUpdating = false;
                // A new workbook gets a single sheet, matching the first-sheet-only use of ws.
                ExApp.SheetsInNewWorkbook = 1;

                try
                {
                    // Adding the .xlt makes a new workbook based on the template, so the template
                    // itself is not edited.
                    wb = ExApp.Workbooks.Add(fileName);
                    ws = (Microsoft.Office.Interop.Excel.Worksheet)ExApp.Worksheets[1];

                    // The new workbook is saved at once as an .xls beside the template, and later
                    // saves go to that file.
                    ExApp.Workbooks[1].SaveAs(Path.ChangeExtension(fileName, ".xls"), XlFileFormat.xlWorkbookNormal, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    // Marked as saved so no save prompt comes from this fresh copy.
                    ExApp.Workbooks[1].Saved = true;
                }
                catch
                {
                    // On failure the workbook is closed unsaved and Excel is quit; ExApp is then
                    // set to null, even if closing fails, which PrintExcel reads as a failed open.
                    try
                    {
                        ExApp.Workbooks[1].Close(false, "", Type.Missing);
                        ExApp.Quit();
                    }
                    finally
                    {
                        ExApp = null;
                        GC.Collect();
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Открытие шаблона документа
        /// </summary>
        /// <param name="docName">Имя шаблона</param>
        private static void OpenDoc(string docName)
        {
            // The Word template path is built the same way as for Excel, but with a .dot
            // extension.
            object fileName = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Шаблоны\\" + docName + ".dot";
            // Wapp is reset first, so a missing template or a failed start leaves it null for
            // PrintWord's check.
            Wapp = null;

            if (File.Exists(fileName.ToString()))
            {
                try
                {
                    // When Word cannot be created the method returns with Wapp null.
                    Wapp = new Microsoft.Office.Interop.Word.ApplicationClass();
                }
                catch { return; }

                Wapp.Visible = false;
                Wapp.DisplayAlerts = WdAlertLevel.wdAlertsNone;

                object confirmConversation = false;
                // The template is opened read-only; changes are kept through SaveDoc's copy.
                object readOnly = true;
                object addToRecentFiles = false;
                object missing = System.Reflection.Missing.Value;
                object revert = false;
                object noEncodingDialog = true;

                try
                {
                    // Optional arguments are passed as Missing.Value by reference, as the Word
                    // interop signature requires.
                    Wdoc = Wapp.Documents.Open(
                        ref fileName, ref confirmConversation, ref readOnly,
                        ref addToRecentFiles, ref missing, ref missing,
                        ref revert, ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing, ref missing,
                        ref noEncodingDialog, ref missing);

                    // An immediate SaveAs to .doc moves the open document to the copy, so the
                    // printed result never overwrites the .dot.
                    SaveDoc(docName);
                }
                catch
                {
                    //При ошибках - закрываем MS Word без сохранения изменений.
                    object falseOrig = WdOriginalFormat.wdOriginalDocumentFormat;
                    // On any open or save error Word quits without saving, and Wapp is set to
                    // null.
                    object falseSavechanges = WdSaveOptions.wdDoNotSaveChanges;
                    object missingFalse = System.Reflection.Missing.Value;
                    Wapp.Quit(ref falseSavechanges, ref falseOrig, ref missingFalse);
                    Wapp = null;
                }
            }
        }

        /// <summary>
        /// Quits Word, asking the user whether to save changes, and clears Wapp.
        /// </summary>
        private static void CloseWord()
        {
            object saveChanges = WdSaveOptions.wdPromptToSaveChanges;
            object originalFormat = WdOriginalFormat.wdWordDocument;
            object routeDocument = System.Reflection.Missing.Value;
            Wapp.Quit(ref saveChanges, ref originalFormat, ref routeDocument);
            Wapp = null;
        }

        /// <summary>
        /// Сохранение шаблона документа в новом файле
        /// </summary>
        /// <param name="docName">Имя для сохранения</param>
        private static void SaveDoc(string docName)
        {
            // Does nothing unless both the Word application and the document are set.
            if (Wapp != null && Wdoc != null)
            {
                // Each template always saves to the same .doc file, so a new print replaces the
                // last one.
                object fileName = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Шаблоны\\" + docName + ".doc";

                object fileFormat = WdSaveFormat.wdFormatDocument;
                object missing = System.Reflection.Missing.Value;
                object lockComments = false;
                object passwordDocument = "";
                object addToRecentFiles = false;
                object writePasswordDocument = "";
                object readOnlyRecommended = false;
                object embedTrueTypeFonts = false;
                object saveNativePictureFormat = false;
                object saveFormsData = false;
                Wdoc.SaveAs(ref fileName, ref fileFormat, ref lockComments,
                            ref passwordDocument, ref addToRecentFiles,
                            ref writePasswordDocument, ref readOnlyRecommended,
                            ref embedTrueTypeFonts, ref saveNativePictureFormat, ref saveFormsData,
                            ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
            }
        }

        /// <summary>
        /// Поиск клетки Excel по метке
        /// </summary>
        /// <param name="Mark">Метка клетки</param>        
        /// <returns>Клетка Excel</returns>
        private static Microsoft.Office.Interop.Excel.Range FindByMark(string Mark)
        {
            // Searches cell values for the mark as part of the text, row by row and
            // case-insensitive. It returns the first match, or null when the mark is not on the
            // sheet.
            return ws.Cells.SpecialCells(XlCellType.xlCellTypeLastCell, Type.Missing)
                .Find(Mark, Type.Missing, Microsoft.Office.Interop.Excel.XlFindLookIn.xlValues, XlLookAt.xlPart,
                    XlSearchOrder.xlByRows, XlSearchDirection.xlNext, false, Type.Missing, Type.Missing);
        }

        /// <summary>
        /// Draws thin continuous lines on all borders of the range, then sets each outer edge again
        /// one by one.
        /// </summary>
        private static void PaintBorders(Microsoft.Office.Interop.Excel.Range Cells)
        {
            Cells.Borders.LineStyle = XlLineStyle.xlContinuous;
            Cells.Borders.Weight = XlBorderWeight.xlThin;
            Cells.Borders[XlBordersIndex.xlEdgeLeft].LineStyle = XlLineStyle.xlContinuous;
            Cells.Borders[XlBordersIndex.xlEdgeLeft].Weight = XlBorderWeight.xlThin;
            Cells.Borders[XlBordersIndex.xlEdgeTop].LineStyle = XlLineStyle.xlContinuous;
            Cells.Borders[XlBordersIndex.xlEdgeTop].Weight = XlBorderWeight.xlThin;
            Cells.Borders[XlBordersIndex.xlEdgeRight].LineStyle = XlLineStyle.xlContinuous;
            Cells.Borders[XlBordersIndex.xlEdgeRight].Weight = XlBorderWeight.xlThin;
            Cells.Borders[XlBordersIndex.xlEdgeBottom].LineStyle = XlLineStyle.xlContinuous;
            Cells.Borders[XlBordersIndex.xlEdgeBottom].Weight = XlBorderWeight.xlThin;
        }

        /// <summary>
        /// True when any of the eight border kinds (four edges, two inside, two diagonals) has a
        /// line style other than none.
        /// </summary>
        private static bool isCellHasBorders(Microsoft.Office.Interop.Excel.Range Cells)
        {
            int BordersCount = 0;
            XlBordersIndex[] BordersIndexes = new XlBordersIndex[] {
            XlBordersIndex.xlEdgeBottom, XlBordersIndex.xlEdgeLeft, XlBordersIndex.xlEdgeRight,
            XlBordersIndex.xlEdgeTop, XlBordersIndex.xlInsideHorizontal, XlBordersIndex.xlInsideVertical,
            XlBordersIndex.xlDiagonalDown, XlBordersIndex.xlDiagonalUp };

            foreach (XlBordersIndex index in BordersIndexes)
            {
                if ((XlLineStyle)Cells.Borders[index].LineStyle != XlLineStyle.xlLineStyleNone)
                    BordersCount++;
            }
            return BordersCount > 0;
        }

        /// <summary>
        /// Same check as the overload above, also reporting how many of the eight border kinds are
        /// drawn.
        /// </summary>
        private static bool isCellHasBorders(Microsoft.Office.Interop.Excel.Range Cells, out int CellBordersCount)
        {
            int BordersCount = 0;
            XlBordersIndex[] BordersIndexes = new XlBordersIndex[] {
            XlBordersIndex.xlEdgeBottom, XlBordersIndex.xlEdgeLeft, XlBordersIndex.xlEdgeRight,
            XlBordersIndex.xlEdgeTop, XlBordersIndex.xlInsideHorizontal, XlBordersIndex.xlInsideVertical,
            XlBordersIndex.xlDiagonalDown, XlBordersIndex.xlDiagonalUp };

            foreach (XlBordersIndex index in BordersIndexes)
            {
                if ((XlLineStyle)Cells.Borders[index].LineStyle != XlLineStyle.xlLineStyleNone)
                    BordersCount++;
            }
            CellBordersCount = BordersCount;
            return BordersCount > 0;
        }

        /// <summary>
        /// Copies line style, weight and color for each of the eight border kinds. PrintExcel uses
        /// it to give an inserted row the template row's borders over the same width.
        /// </summary>
        private static void CopyCellsBorders(Microsoft.Office.Interop.Excel.Range source, Microsoft.Office.Interop.Excel.Range dest)
        {
            XlBordersIndex[] BordersIndexes = new XlBordersIndex[] {
            XlBordersIndex.xlDiagonalDown, XlBordersIndex.xlDiagonalUp, XlBordersIndex.xlEdgeBottom,
            XlBordersIndex.xlEdgeLeft, XlBordersIndex.xlEdgeRight, XlBordersIndex.xlEdgeTop,
            XlBordersIndex.xlInsideHorizontal, XlBordersIndex.xlInsideVertical };

            foreach (XlBordersIndex index in BordersIndexes)
            {
                dest.Borders[index].LineStyle = source.Borders[index].LineStyle;
                dest.Borders[index].Weight = source.Borders[index].Weight;
                dest.Borders[index].Color = source.Borders[index].Color;
            }
        }
    }
}
