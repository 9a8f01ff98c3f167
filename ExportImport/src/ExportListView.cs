/*
 * Copies the contents of a WinForms ListView into a new Excel workbook through COM interop and
 * saves it as an .xls file in an "Отчеты" folder beside the entry assembly, creating the folder
 * when it is absent. Both methods follow the same order: start Excel, add a one-sheet workbook,
 * SaveAs to the name returned by ExportForm.CalculateFileName, write a merged title in row 1,
 * write column headers and rows, draw borders, autofit columns, and Save to that same file.
 * ShowReport picks columns by header text and shows Excel while it fills. ShowListView picks
 * columns by width, can add a numbering column, can print only the selected rows, and keeps Excel
 * hidden until the file is saved. On an exception, either method quits Excel and shows an error
 * box instead of rethrowing.
 */
using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using System.Collections.Generic;
using System.Linq;


namespace ExportImport
{
    /// <summary>
    /// Класс описывает процесс печати данных в программе Excel
    /// </summary>
    public class ExportListView
    {
        /// <summary>
        /// Ширина не отображаемой колонки
        /// </summary>
        private static int _defNotVisibleColumnWidth = 3;
        /// <summary>
        /// Ширина не отображаемой колонки
        /// </summary>
        public static int defNotVisibleColumnWidth
        {
            // Read-only. ShowListView compares each column's Width against this value and prints
            // only the columns wider than it, so a column 3 or less wide is left out.
            get
            {
                return _defNotVisibleColumnWidth;
            }
        }

        /// <summary>
        /// Отображение отчета в Excel
        /// </summary>
        /// <param name="ReportName"></param>
        /// <param name="listView1"></param>
        public static void ShowReport(string ReportName, System.Windows.Forms.ListView listView1)
        {
            // An empty list returns before Excel is started, so no file is created and no message
            // is shown.
            if (listView1.Items.Count == 0)
            {
                return;
            }

            Microsoft.Office.Interop.Excel.Application Excel = null;
            Microsoft.Office.Interop.Excel.Workbook NewExcelBook = null;
            Microsoft.Office.Interop.Excel.Sheets Sheets = null;
            Microsoft.Office.Interop.Excel.Worksheet Worksheet = null;
            Microsoft.Office.Interop.Excel.Range SheetRange = null;

            string FileName = "";

            try
            {
                Excel = new Microsoft.Office.Interop.Excel.Application();
                // Excel is made visible before any cell is written, so the user watches the sheet
                // fill.
                Excel.Visible = true;
                // With one sheet per new workbook, Sheets[1] below is the only sheet.
                Excel.SheetsInNewWorkbook = 1;

                Excel.Workbooks.Add();

                FileName = ReportName;

                if (!Directory.Exists(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\" + "Отчеты"))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\" + "Отчеты");
                }
                FileName = ExportForm.CalculateFileName(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\" + "Отчеты", ReportName);
                // Turned off before SaveAs so that an existing file with the computed name is
                // overwritten without a prompt.
                Excel.DisplayAlerts = false;
                // The empty workbook is saved first, in the Excel 97-2003 xls format, so the Save
                // call at the end writes the filled sheet to this same path and format.
                Excel.Workbooks[1].SaveAs(FileName, Microsoft.Office.Interop.Excel.XlFileFormat.xlExcel8, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                NewExcelBook = Excel.Workbooks[1];
                Sheets    = NewExcelBook.Worksheets;
                Worksheet = (Microsoft.Office.Interop.Excel.Worksheet)Sheets[1];

                // List column 0 is printed only when its header is not empty; the printed columns
                // start in Excel column A, and the title spans them all.
                int first = (!string.IsNullOrEmpty(listView1.Columns[0].Text)) ? 0 : 1;
                SheetRange = Worksheet.get_Range(Worksheet.Cells[1, 1], Worksheet.Cells[1, listView1.Columns.Count - first]);
                SheetRange.Merge(System.Type.Missing);
                SheetRange.Font.Name = "Times New Roman";
                SheetRange.Borders.ColorIndex = 1;
                SheetRange.Borders.LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
                SheetRange.Borders.Weight = Microsoft.Office.Interop.Excel.XlBorderWeight.xlMedium;
                SheetRange.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
                // The merged title cell gets the report name. Bold applies to all of row 1, and a
                // row height of 55 with wrapping leaves room for long names in the 18-point font.
                SheetRange.Value2 = ReportName;
                SheetRange.EntireRow.Font.Bold = true;
                SheetRange.Font.Size = 18;
                SheetRange.WrapText = true;
                SheetRange.RowHeight = 55;

                // List column i is written to Excel column i + 1 - first.
                int i = first;
                // i keeps its value from above, so the loop begins at first. A later column whose
                // header is empty is skipped, and its Excel column stays blank.
                for (; i < listView1.Columns.Count; i++)
                    if (!string.IsNullOrEmpty(listView1.Columns[i].Text))
                    {
                        SheetRange = Worksheet.Cells[2, i + 1 - first] as Microsoft.Office.Interop.Excel.Range;
                        SheetRange.Value2 = listView1.Columns[i].Text;
                        SheetRange.EntireRow.Font.Bold = true;

                        for (int j = 0; j < listView1.Items.Count; j++)
                        {
                            SheetRange = Worksheet.Cells[j + 3, i + 1 - first] as Microsoft.Office.Interop.Excel.Range;
                            // Items may have fewer subitems than the list has columns, so the
                            // missing cells get an empty string instead of an index error.
                            if (i < listView1.Items[j].SubItems.Count)
                            {   SheetRange.Value2 = listView1.Items[j].SubItems[i].Text;
                            } 
                            else 
                            {   SheetRange.Value2 = "";   
                            }   
                        }
                    }

                // Row 2 holds the headers and gets a medium border across the same span as the
                // title.
                SheetRange = Worksheet.get_Range(Worksheet.Cells[2, 1], Worksheet.Cells[2, listView1.Columns.Count - first]);
                SheetRange.Borders.ColorIndex = 1;
                SheetRange.Borders.LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
                SheetRange.Borders.Weight = Microsoft.Office.Interop.Excel.XlBorderWeight.xlMedium;

                // Data rows are 3 through Items.Count + 2. For 10 items that is A3 to the last
                // printed column on row 12.
                SheetRange = Worksheet.get_Range(Worksheet.Cells[3, 1], Worksheet.Cells[listView1.Items.Count + 2, listView1.Columns.Count - first]);
                // Data cells get thin lines, lighter than the medium title and header borders.
                SheetRange.Borders.ColorIndex = 1;
                SheetRange.Borders.LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
                SheetRange.Borders.Weight = Microsoft.Office.Interop.Excel.XlBorderWeight.xlThin;    

                Microsoft.Office.Interop.Excel.Range ExcelColumn = null;
                // Autofit runs after all values are in place, because widths are measured from
                // cell contents. It covers sheet columns 1 through Columns.Count.
                for (i = 0; i < listView1.Columns.Count; i++)
                {
                    ExcelColumn = Worksheet.Columns[i + 1, Type.Missing] as Microsoft.Office.Interop.Excel.Range;
                    ExcelColumn.AutoFit();
                }

                NewExcelBook = Excel.Workbooks[1];
                // Writes the filled sheet over the file created by SaveAs. The workbook stays open
                // in the visible Excel window.
                NewExcelBook.Save();
            }
            catch (Exception ex)
            {
                // Any failure, from starting Excel to saving, lands here. Excel is closed if it
                // was started, a generic connection error is shown, and the method returns
                // normally.
                if (Excel != null) Excel.Quit();
                MessageBox.Show("Программе не удалось установить соединение с Excel.", Application.ProductName,
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Отобразить содержимое ListView в Excel
        /// </summary>
        /// <param name="FileName">Имя отчета</param>
        /// <param name="lv1">Список, переданный на отображение</param>
        /// <param name="showNumbersColumn">Показать колонку с нумерацией строк отчета</param>
        /// <param name="showNumbers">Проставлять порядковые номера записей в ячейку</param>
        public static void ShowListView(string FileName, System.Windows.Forms.ListView lv1, bool showNumbersColumn, bool showNumbers)
        {
            Microsoft.Office.Interop.Excel.Application Excel = null;
            Microsoft.Office.Interop.Excel.Workbook NewExcelBook = null;
            Microsoft.Office.Interop.Excel.Sheets Sheets = null;
            Microsoft.Office.Interop.Excel.Worksheet Worksheet = null;
            Microsoft.Office.Interop.Excel.Range SheetRange = null;

            System.Windows.Forms.DialogResult msgResult = System.Windows.Forms.DialogResult.No;

            // The original name is kept for the title, because FileName is replaced by the
            // computed file path before the title is written.
            string ReportName = FileName;
            // Если отображаем счетчик строк - сместить колонки на одну вправо
            int firstColumnNumber = 1;
            // With numbering on, column A holds the row numbers and the list columns start in B.
            if (showNumbersColumn)
                firstColumnNumber = 2;

            // Спросить - печатать только выделенные строки или весь setlist?
            msgResult = System.Windows.Forms.MessageBox.Show("Печатать только выбранные строки?", Application.ProductName,
                System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);

            try
            {
                Excel = new Microsoft.Office.Interop.Excel.Application();
                // Excel stays hidden while the cells are filled and is shown only after the final
                // Save.
                Excel.Visible = false;

                // Принудительно переключить фокус на главную форму (иначе на форме остается фантом)
                Application.OpenForms[0].Select();

                Excel.SheetsInNewWorkbook = 1;

                Excel.Workbooks.Add(Type.Missing);

                if (!Directory.Exists(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\" + "Отчеты"))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\" + "Отчеты");
                }
                FileName = ExportForm.CalculateFileName(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\" + "Отчеты", FileName);
                Excel.DisplayAlerts = false;
                Excel.Workbooks[1].SaveAs(FileName, Microsoft.Office.Interop.Excel.XlFileFormat.xlExcel8, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);


                NewExcelBook = Excel.Workbooks[1];
                Sheets = NewExcelBook.Worksheets;
                Worksheet = (Microsoft.Office.Interop.Excel.Worksheet)Sheets[1];

                // В первой строке отчета сделать заголовок
                SheetRange = Worksheet.get_Range(Worksheet.Cells[1, 1], Worksheet.Cells[1, firstColumnNumber - 1 + lv1.Columns.Cast<ColumnHeader>().Count(c => c.Width > ExportListView.defNotVisibleColumnWidth)]);
                // The merged range covers the numbering column, if any, plus every column wider
                // than defNotVisibleColumnWidth. For example, numbering on and 5 columns, 2 of
                // them 3 wide or less, gives 1 + 3 = 4 columns, A to D.
                SheetRange.Merge(System.Type.Missing);
                SheetRange.Borders.ColorIndex = 1;
                SheetRange.Borders.LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
                SheetRange.Borders.Weight = Microsoft.Office.Interop.Excel.XlBorderWeight.xlMedium;

                SheetRange.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
                SheetRange.Value2 = ReportName;
                SheetRange.EntireRow.Font.Bold = true;
                SheetRange.Font.Name = "Times New Roman";
                SheetRange.Font.Size = 18;

                // В третьей строке - заголовки колонок (без корректировки пользователя)
                List<int> columnsToPrint = new List<int>();
                // Посчитать видимые колонки - по ним колонки считаются столбцами отчета в Excel
                for (int i = 0; i < lv1.Columns.Count; i++)
                    if (lv1.Columns[i].Width > ExportListView.defNotVisibleColumnWidth)
                        columnsToPrint.Add(i);
 

                // Сделать заголовки
                for (int i = 0; i < columnsToPrint.Count; i++)
                {
                    // Header i goes to Excel column i + firstColumnNumber, so with numbering on
                    // the first printed header lands in B and A3 stays empty. Row 2 is left empty
                    // between the title and the headers.
                    SheetRange = Worksheet.Cells[3, i + firstColumnNumber] as Microsoft.Office.Interop.Excel.Range;
                    SheetRange.Value2 = lv1.Columns[columnsToPrint[i]].Text;
                    SheetRange.Font.Size = 11;
                    SheetRange.Font.Bold = true;
                    // PaintCellBorders receives the cell just written, its position among the
                    // printed columns, and the last position, columnsToPrint.Count - 1.
                    ExportForm.PaintCellBorders(ref SheetRange, i, columnsToPrint.Count - 1, true);
                }

                // Вывести данные
                if (msgResult == System.Windows.Forms.DialogResult.Yes)
                {
                    // Selected rows are numbered 1, 2, 3 in selection order and packed from row 4
                    // down, with no gaps for unselected items.
                    for (int i = 0; i < lv1.SelectedItems.Count; i++)
                    {
                        if (showNumbersColumn) 
                        { // Колонка с нумерацией записей
                            SheetRange = Worksheet.Cells[4 + i, 1] as Microsoft.Office.Interop.Excel.Range;
                            // The number is written as an int, so Excel stores it as a number
                            // rather than as text.
                            SheetRange.Value2 = (i + 1);

                            // The row flags passed are first row (i == 0) and last row, and
                            // showNumbers is passed on with them.
                            ExportForm.PaintCellBorders(ref SheetRange, 0, columnsToPrint.Count - 1, i == 0, i == lv1.SelectedItems.Count - 1, showNumbers);
                        }
                        
                        for (int j = 0; j < columnsToPrint.Count; j++)
                        {
                            SheetRange = Worksheet.Cells[4 + i, j + firstColumnNumber]  as Microsoft.Office.Interop.Excel.Range;
                            // Columns are read through columnsToPrint, so hidden columns are
                            // skipped. A subitem index past the item's SubItems count gives an
                            // empty cell.
                            SheetRange.Value2 = columnsToPrint[j] < lv1.SelectedItems[i].SubItems.Count ? lv1.SelectedItems[i].SubItems[columnsToPrint[j]].Text : "";
                            // Each cell takes the item's ForeColor, converted to the OLE color
                            // value Excel uses, so the row keeps its text color from the list.
                            SheetRange.Font.Color = ColorTranslator.ToOle(lv1.SelectedItems[i].ForeColor);
                            ExportForm.PaintCellBorders(ref SheetRange, j, columnsToPrint.Count - 1, i == 0, i == lv1.SelectedItems.Count - 1, showNumbers);
                        }
                    }
                }
                else
                {
                    // When the user answers No, every item is printed, with item i on sheet row i
                    // + 4.
                    for (int i = 0; i < lv1.Items.Count; i++)
                    {
                        if (showNumbersColumn)
                        {
                            SheetRange = Worksheet.Cells[4 + i, 1] as Microsoft.Office.Interop.Excel.Range;
                            SheetRange.Value2 = (i + 1);

                            ExportForm.PaintCellBorders(ref SheetRange, 0, columnsToPrint.Count - 1, i == 0, i == lv1.Items.Count - 1, showNumbers);
                        }

                        for (int j = 0; j < columnsToPrint.Count; j++)
                        {
                            SheetRange = Worksheet.Cells[4 + i, j + firstColumnNumber]  as Microsoft.Office.Interop.Excel.Range;
                            SheetRange.Value2 = columnsToPrint[j] < lv1.Items[i].SubItems.Count ? lv1.Items[i].SubItems[columnsToPrint[j]].Text : "";
                            SheetRange.Font.Color = ColorTranslator.ToOle(lv1.Items[i].ForeColor);
                            ExportForm.PaintCellBorders(ref SheetRange, j, columnsToPrint.Count - 1, i == 0, i == lv1.Items.Count - 1, showNumbers);

                        }
                    }
                }

                // Autofit covers the numbering column when present, plus one sheet column per
                // printed list column, starting from A.
                for (int i = 0; i < columnsToPrint.Count + (showNumbersColumn ? 1 : 0); i++)
                {
                    Microsoft.Office.Interop.Excel.Range ExcelColumn = null;
                    ExcelColumn = Worksheet.Columns[i + 1, Type.Missing] as Microsoft.Office.Interop.Excel.Range;
                    ExcelColumn.AutoFit();
                }

                NewExcelBook = Excel.Workbooks[1];
                NewExcelBook.Save();
                // Excel is made visible only after the file is saved, which leaves the finished
                // workbook open for the user.
                Excel.Visible = true;
            }
            catch (Exception ex)
            {
                // Quits the instance that was started hidden above and then reports the same
                // generic error as ShowReport.
                if (Excel != null) Excel.Quit();
                MessageBox.Show("Программе не удалось установить соединение с Excel.", Application.ProductName,
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
        }
    }
}
