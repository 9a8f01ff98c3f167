/*
 * Imports rows into a catalogue's database table from the first worksheet of an .xls workbook or
 * the first table of a .doc document. The constructor shows a file dialog before the form is built
 * and keeps its result in Tag. Load then starts Excel or Word through COM and finds the header row
 * whose cells match the catalogue's property synonyms. It builds list columns from those headers
 * and adds one list item per data row until a fully empty row. The check step drops rows that
 * already exist or whose reference values cannot be resolved, and OK runs that check if needed and
 * then inserts each remaining row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.OleDb;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

using WorkWithBD;
using System.Reflection;
using DBShell;
using Excel = Microsoft.Office.Interop.Excel;
using WORD = Microsoft.Office.Interop.Word;

namespace ExportImport
{
    /// <summary>
    /// Props, ColNum and RowNum are filled by whichever reader ran in Load. The check and insert
    /// steps rely on them together with the list columns.
    /// </summary>
    public class ImportForm : Form
    {
        private IContainer components;
        private ListView listView1;
        private Button okButton;
        private Button checkButton;
        private Button cancelButton;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel statusText;

        /// <summary>
        /// Catalogue being imported into. Its Synonym must match cell A1 of a workbook, its
        /// Data.Props supply the header matches, and its TableName is the target table for both the
        /// duplicate check and the insert.
        /// </summary>
        public Book thisBook;

        #region EXCELSTUFF

        private Excel.Application ExApp;
        private Excel.Worksheet ExWorkSheet;
        private Excel.Range SelectedRow;

        #endregion

        #region LocalFuntionality

        /// <summary>
        /// Fallback start folder for the file dialog, a subfolder of the entry assembly's
        /// directory. A folder path saved in the registry overrides it.
        /// </summary>
        private static string InitialDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\Документы";
        private OpenFileDialog opf = new OpenFileDialog();
        private string filename = String.Empty;
        /// <summary>
        /// Folder of the last confirmed file, set in opf_FileOk and shared across instances because
        /// it is static.
        /// </summary>
        private static string Dir = String.Empty;
        private string Productname = String.Empty;
        /// <summary>
        /// Becomes true once CheckSql succeeds, so later clicks on the check or OK button do not
        /// repeat the check. CheckSql returns false only when the table name is missing.
        /// </summary>
        private bool CheckedSql;
        /// <summary>
        /// Set by ExcelDataRead when cell A1 does not match the catalogue. Load then hides and
        /// closes the form instead of showing the list.
        /// </summary>
        private bool notShown;

        /// <summary>
        /// Catalogue objects searched by reflection on their ID property to find the target of a
        /// reference-typed property.
        /// </summary>
        private List<object> Model;
        /// <summary>
        /// Properties whose synonyms matched header cells, in the order the cells were scanned. The
        /// readers use it to size the number column, CheckSql uses it to look up columns by header
        /// text, and AddData2DB uses it to look up columns by name.
        /// </summary>
        private List<Prop> Props = new List<Prop>();

        #endregion

        #region WORDSTUFF

        private WORD.Application Wapp;
        private WORD.Table Wtable;
        private WORD.Document Wdoc;
        private WORD.Range SelectedRange;

        #endregion

        #region WORKOVER

        public Form CallingForm { get; set; }
        /// <summary>
        /// One-based column of the first recognised header cell, and the row holding the headers.
        /// Both stay -1 when no header is found, and ColNum &lt; 1 is the test for that.
        /// </summary>
        private int ColNum = -1;
        private int RowNum = -1;

        private string StatusText
        {
            get { return statusText.Text; }
            set { statusText.Text = value; }
        }

        /// <summary>
        /// Asks for the file first, then builds the form. Reading does not happen here but in Load,
        /// once the window handle exists.
        /// </summary>
        public ImportForm(Book tB, List<object> M, Form f)
        {
            thisBook = tB;
            Model = M;
            CallingForm = f;

            Registry.GetProductName(ref Productname);

            // A new OpenFileDialog has an empty InitialDirectory, so this picks InitialDir. A
            // registry value read next replaces it when present.
            opf.InitialDirectory = String.IsNullOrEmpty(opf.InitialDirectory) ? InitialDir : opf.InitialDirectory;
            object objregpath = null;
            Registry.ReadRegistryValue("ImportDirectoryPath", ref objregpath);
            if (objregpath != null)
            {
                opf.InitialDirectory = objregpath.ToString();
            }

            opf.Multiselect = false;
            opf.CheckFileExists = true;
            opf.CheckPathExists = true;
            opf.Filter = "Документ MS Excel (*.xls)|*.xls|Документ MS Word (*.doc)|*.doc";
            opf.FilterIndex = 0;
            opf.FileOk += new System.ComponentModel.CancelEventHandler(opf_FileOk);

            // The dialog result is boxed into Tag. Load, ExcelDataRead and WordDataRead cast it
            // back, and OpenExcel/OpenDoc overwrite it with Cancel when Office cannot be used.
            Tag = opf.ShowDialog();

            InitializeComponent();

            this.Load += new System.EventHandler(this.ImportForm_Load);
            this.FormClosing += new FormClosingEventHandler(ImportForm_FormClosing);

            this.Text = "Импорт данных";
            this.FormBorderStyle = FormBorderStyle.Sizable;

            this.ShowIcon = true;
            this.ShowInTaskbar = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Icon = null;
            // Widens the list one pixel at a time until its right margin equals its left margin.
            // With the designer sizes (client width 387, Left 1, Width 374), the gap is
            // 387-1-374=12, so the loop stops at Width 385, where the gap is 1.
            while (DisplayRectangle.Right - listView1.Left - listView1.Width != listView1.Left)
            {
                listView1.Width += 1;
            }
        }
        

        #endregion

        #region FORM_EVENTS

        private void ImportForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Quits Excel and Word on close, also when reading failed before Load quit them.
            if (ExApp != null)
            {
                ExApp.Quit();
            }
            ExApp = null;
            CloseWord();
        }

        private void ImportForm_Load(object sender, EventArgs e)
        {
            // Closes at once when the file dialog was cancelled or never confirmed, before any
            // Office application is started.
            if ((DialogResult)Tag == DialogResult.Cancel || (DialogResult)Tag == DialogResult.None)
            {
                Close();
                return;
            }
            // The extension test ignores case. Any extension other than .xls or .doc skips reading
            // and leaves the list empty.
            if (Path.GetExtension(opf.FileName).Equals(".xls", StringComparison.CurrentCultureIgnoreCase))
            {
                OpenExcel();
                ExcelDataRead();
                CloseExcel();
            }
            else if (Path.GetExtension(opf.FileName).Equals(".doc", StringComparison.CurrentCultureIgnoreCase))
            {
                OpenDoc();
                WordDataRead();
                CloseWord();
            }

            // Reached only after the workbook did not match the catalogue. The form returns focus
            // to the application's first open form, hides itself, and closes, and DoEvents lets
            // each step be processed before the next.
            if (notShown)
            {
                System.Windows.Forms.Application.OpenForms[0].Select();
                System.Windows.Forms.Application.DoEvents();

                Visible = false;
                System.Windows.Forms.Application.DoEvents();

                CloseExcel();

                System.Windows.Forms.Application.DoEvents();

                Close();

                System.Windows.Forms.Application.DoEvents();
                return;
            }
            
            // The check hint is appended only when at least one row was read.
            StatusText = String.Format("Строк: {0}. {1}", listView1.Items.Count, listView1.Items.Count > 0 ? "Требуется проверка." : "");
            ListViewAutoFill();
        }

        #endregion

        #region VCL_EVENTS

        /// <summary>
        /// Runs when the user confirms a file that passed the existence checks. It remembers the
        /// file's folder for the next dialog and in the registry.
        /// </summary>
        private void opf_FileOk(object sender, CancelEventArgs e)
        {
            Dir = Path.GetDirectoryName(opf.FileName);
            opf.InitialDirectory = Dir;
            SaveOpenedFileDirectoryName(Dir);
            Tag = DialogResult.OK;
        }

        private void SaveOpenedFileDirectoryName(string DirectoryPath)
        {
            // The folder is stored in the registry only when the product name does not contain
            // "Framefork".
            if (!Productname.Contains("Framefork"))
                Registry.WriteRegistryValue("ImportDirectoryPath", DirectoryPath, (int)Microsoft.Win32.RegistryValueKind.String);
        }

        /// <summary>
        /// Starts a hidden Excel with alerts off and opens the chosen workbook, keeping its first
        /// worksheet. If Excel cannot start, Tag becomes Cancel and ExcelDataRead closes the form.
        /// If the workbook cannot be opened, Excel is quit, ExApp is cleared and the form is
        /// closed.
        /// </summary>
        private void OpenExcel()
        {
            try
            {
                ExApp = new Excel.ApplicationClass();
            }
            catch
            {
                Tag = DialogResult.Cancel;
                return;
            }
            ExApp.Visible = false;
            ExApp.DisplayAlerts = false;
            try
            {
                ExApp.Workbooks.Open(opf.FileName, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                ExWorkSheet = (Excel.Worksheet)ExApp.Worksheets[1];
            }
            catch
            {
                ExApp.Quit();
                ExApp = null;
                Tag = DialogResult.Cancel;
                this.Close();
            }
        }

        /// <summary>
        /// Starts a hidden Word with alerts off and opens the file read-only, without conversion
        /// prompts and without adding it to the recent-files list.
        /// </summary>
        private void OpenDoc()
        {
            try
            {
                Wapp = new WORD.ApplicationClass();
            }
            catch
            {
                // If Word cannot be started, Tag is set to Cancel, and WordDataRead then closes
                // the form without reading.
                Tag = DialogResult.Cancel;
                return;
            }
            
            Wapp.Visible = false;
            Wapp.DisplayAlerts = WORD.WdAlertLevel.wdAlertsNone;

            object file = opf.FileName;
            object missing = System.Reflection.Missing.Value;
            object ConfirmConversions = false;
            object ReadOnly = true;
            object AddToRecentFiles = false;
            object PasswordDocument = Type.Missing;
            object PasswordTemplate = Type.Missing;
            object Revert = false;
            object WritePasswordDocument = Type.Missing;
            object WritePasswordTemplate = Type.Missing;
            object Format = Type.Missing;
            object Encoding = Type.Missing;
            object Visible = Type.Missing;
            object OpenConflictDocument = Type.Missing;
            object OpenAndRepair = Type.Missing;
            object DocumentDirection = true;
            object NoEncodingDialog = Type.Missing;

            try
            {
                Wdoc = Wapp.Documents.Open(ref file, ref ConfirmConversions, ref ReadOnly, ref AddToRecentFiles, ref PasswordDocument,
                        ref PasswordTemplate, ref Revert, ref WritePasswordDocument, ref WritePasswordTemplate, ref Format,
                        ref Encoding, ref Visible, ref OpenConflictDocument, ref OpenAndRepair, ref DocumentDirection, ref NoEncodingDialog);
            }
            catch
            {
                // When the document cannot be opened, Word is quit without saving, Wapp is cleared
                // so CloseWord does nothing later, and the form is closed.
                object format = WORD.WdOriginalFormat.wdOriginalDocumentFormat;
                object saveChanges = WORD.WdSaveOptions.wdDoNotSaveChanges;
                object orgOrFmt = missing;
                Wapp.Quit(ref format, ref saveChanges, ref orgOrFmt);
                Wapp = null;
                Tag = DialogResult.Cancel;
                Close();
            }
        }

        /// <summary>
        /// Exceptions are swallowed, so a call after a failed start, when ExApp is null, or a
        /// second call from Load does not interrupt closing.
        /// </summary>
        private void CloseExcel()
        {
            try
            {
                ExApp.Quit();
            }
            catch { }
        }

        /// <summary>
        /// The null guard makes repeated calls harmless, since Load and FormClosing both call this.
        /// </summary>
        private void CloseWord()
        {
            if (Wapp == null)
            {
                return;
            }
            // Quit takes the save option first.
            object saveChanges = WORD.WdSaveOptions.wdPromptToSaveChanges;
            object format = WORD.WdOriginalFormat.wdWordDocument;
            object missing = Type.Missing;
            Wapp.Quit(ref saveChanges, ref format, ref missing);
            Wapp = null;
        }
        #endregion

        #region EXCEL
        /// <summary>
        /// Reads the first worksheet in two passes. The header pass scans rows from 1 down to the
        /// row of the last used cell, and in each row scans columns up to the last used column. It
        /// stops after the first row holding a number marker or an exact property synonym. The data
        /// pass then reads maxNum adjacent cells starting at ColNum in each following row, so
        /// recognised headers are expected to sit side by side.
        /// </summary>
        private void ExcelDataRead()
        {
            #region VARIABLES
            Prop p = null;
            int maxNum = 0;
            string[] ValuesMassive;
            object Obj = null;
            int emptyValueCounter = 0;
            #endregion

            if ((DialogResult)Tag == DialogResult.Cancel)
            {
                Close();
                return;
            }

            
            // Cell A1 is used as the document's catalogue label.
            SelectedRow = ExWorkSheet.get_Range(ExWorkSheet.Cells[1, 1], ExWorkSheet.Cells[1, 1]);
            SelectedRow.Select();

            // Cell A1 must hold exactly the catalogue's Synonym (after trimming). Otherwise
            // notShown is set and Load closes the form without showing the list.
            if (Convert.ToString(SelectedRow.Value2).Trim() != thisBook.Synonym)
            {
                MessageBox.Show("Импортируемый документ не соответствует данному справочнику.\nНачните заново.",
                    System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                System.Windows.Forms.Application.DoEvents();
                notShown = true;
                return;
            }
            // Example: if row 3 holds the number marker in B3 and two property synonyms in C3 and
            // D3, the scan ends with RowNum 3, ColNum 2, maxNum 3 and two entries in Props.
            for (int rowNum = 1; rowNum <= ExWorkSheet.Cells.SpecialCells(Excel.XlCellType.xlCellTypeLastCell, Type.Missing).Row; rowNum++)
            {
                for (int colNum = 1; colNum <= ExWorkSheet.Cells.SpecialCells(Excel.XlCellType.xlCellTypeLastCell, Type.Missing).Column; colNum++)
                {
                    SelectedRow = (Excel.Range)ExWorkSheet.Cells[rowNum, colNum];
                    if (SelectedRow.Value2 != null)
                    {
                        if (SelectedRow.Value2.ToString().Contains("№\nп.п"))
                        {
                            // ColNum is taken only from the first recognised cell, and each later
                            // match only raises maxNum.
                            if (maxNum < 1)
                            {
                                ColNum = colNum;
                            }
                            maxNum++;
                        }
                        else
                        {
                            p = thisBook.Data.Props.Find(pp => {return pp.Synonym == SelectedRow.Value2.ToString(); });
                            if (p != null)
                            {
                                Props.Add(p);
                                if(maxNum < 1)
                                {
                                    ColNum = colNum;
                                }
                                maxNum++;
                                p = null;
                            }
                        }
                    }

                    
                }
                // Rows with no recognised cell are skipped. The first row with any match is taken
                // as the header row.
                if(maxNum > 0)
                {
                    RowNum = rowNum;
                    break;
                }
            }
            if (ColNum < 1)
            {
                MessageBox.Show("Не удалось найти данные для импорта.\r\nПроверьте наличие данных в документе и их расположение.", Productname,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

                StatusText = "Не удалось найти данные для импорта.";
            }
            // maxNum - Props.Count is the number of number-marker cells, and each adds a "TNum"
            // column placed before the property columns. With maxNum 3 and two props, one TNum
            // column and two property columns are added.
            for (int i = 0; i < maxNum - Props.Count; i++)
            {
                AddColumn("TNum", "№ п.п", null);
            }
            // When a marker exists, the bound is maxNum - 1, which equals Props.Count for a single
            // marker.
            for (int i = 1; i <= (maxNum > Props.Count ? maxNum - 1 : maxNum); i++)
            {
                AddColumn(Props[i - 1].ColumnName, Props[i - 1].Synonym, Props[i - 1]);
            }

            ValuesMassive = new string[maxNum];
            // Has no upper row bound and ends at the first row whose maxNum cells are all empty.
            // When no header was found, maxNum is 0, so the first pass ends at once with 0 == 0.
            for (int i = RowNum + 1; ; i++)
            {
                // Values are reset to empty strings per row, so a null cell shows as an empty
                // column rather than a value from the row before.
                emptyValueCounter = 0;
                for(int j = 0; j < ValuesMassive.Length; j++)
                {
                    ValuesMassive[j] = String.Empty;
                }
                for (int j = ColNum; j < ColNum + maxNum; j++)
                {
                    Obj = ((Excel.Range)ExWorkSheet.Cells[i, j]).Value2;

                    if (Obj != null)
                    {
                        ValuesMassive[j - ColNum] = Obj.ToString();
                    }
                    else
                    {
                        emptyValueCounter++;
                    }
                }

                if (emptyValueCounter == maxNum)
                {
                    break;
                }

                // Every row is added with the same key, RowNum - 3.
                AddData(RowNum - 3, ValuesMassive);
            }
            ValuesMassive = null;
            Obj = null;

            SelectedRow = null;
           
        }

        #endregion

        #region WORD
        /// <summary>
        /// Same header and data passes as the Excel reader, over the document's first table. There
        /// is no catalogue-label check. A document with no tables returns with an empty list and no
        /// message.
        /// </summary>
        private void WordDataRead()
        {
            #region VARIABLES
            Prop p = null;
            int maxNum = 0;
            string[] ValuesMassive;
            object Obj = null;
            int emptyValueCounter = 0;
            string RangeText = String.Empty;
            #endregion

            if ((DialogResult)Tag == DialogResult.Cancel)
            {
                Close();
                return;
            }
            if(Wdoc.Tables.Count > 0)
            {
                Wtable = Wdoc.Tables[1];
            }
            else
            {
                return;
            }

            for (int rowNum = 1; rowNum <= Wtable.Rows.Count; rowNum++)
            {
                for (int colNum = 1; colNum <= Wtable.Columns.Count; colNum++)
                {
                    SelectedRange = Wtable.Cell(rowNum, colNum).Range;
                    // Word cell text ends with the end-of-cell marks "\r\a". Trimming them leaves
                    // an empty string for an empty cell.
                    RangeText = SelectedRange.Text.TrimEnd("\r\a".ToCharArray());
                    
                    if(!String.IsNullOrEmpty(RangeText))
                    {
                        if (RangeText.Contains("№\nп.п"))
                        {
                            if (maxNum < 1)
                            {
                                ColNum = colNum;
                            }
                            maxNum++;
                        }
                        else
                        {
                            p = thisBook.Data.Props.Find(pp => { return pp.Synonym == RangeText; });
                            if (p != null)
                            {
                                Props.Add(p);
                                if (maxNum < 1)
                                {
                                    ColNum = colNum;
                                }
                                maxNum++;
                                p = null;
                            }
                        }
                    }
                }
                if (maxNum > 0)
                {
                    RowNum = rowNum;
                    break;
                }
            }
            if (ColNum < 1)
            {
                MessageBox.Show("Не удалось найти данные для импорта.\r\nПроверьте наличие данных в документе и их расположение.", Productname,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

                StatusText = "Не удалось найти данные для импорта.";
            }
            for (int i = 0; i < maxNum - Props.Count; i++)
            {
                AddColumn("TNum", "№ п.п", null);
            }
            for (int i = 1; i <= (maxNum > Props.Count ? maxNum - 1 : maxNum); i++)
            {
                AddColumn(Props[i - 1].ColumnName, Props[i - 1].Synonym, Props[i - 1]);
            }

            ValuesMassive = new string[maxNum];
            // Bounded by the table's row count as well as by the first row whose recognised cells
            // are all empty.
            for (int i = RowNum + 1; i <= Wtable.Rows.Count; i++)
            {
                emptyValueCounter = 0;
                for (int j = 0; j < ValuesMassive.Length; j++)
                {
                    ValuesMassive[j] = String.Empty;
                }
                for (int j = ColNum; j < ColNum + maxNum; j++)
                {
                    Obj = Wtable.Cell(i, j).Range.Text;

                    if (Obj != null)
                    {
                        // An empty Word cell reads as exactly "\r\a" and counts as empty. Other
                        // text is kept with those trailing marks removed.
                        if (!Obj.ToString().Equals("\r\a"))
                        {
                            ValuesMassive[j - ColNum] = Obj.ToString().TrimEnd(new char[] {'\r', '\a' });
                        }
                        else
                        {
                            emptyValueCounter++;
                        }
                    }
                    if (Obj == null)
                    {
                        emptyValueCounter++;
                    }
                }

                if (emptyValueCounter == maxNum)
                {
                    break;
                }

                AddData(RowNum - 3, ValuesMassive);
            }
            ValuesMassive = null;
            Obj = null;
        }
        #endregion

        #region INITIAL_DATA_FUNCTIONS
        /// <summary>
        /// Name holds the database column name ("TNum" for the number column) and Text holds the
        /// header. CheckSql matches properties by Text, and AddData2DB matches them by Name. The
        /// narrow width is replaced by ListViewAutoFill after loading.
        /// </summary>
        private void AddColumn(string ColName, string ColText, object Prop)
        {
            System.Windows.Forms.ColumnHeader ch = new ColumnHeader();
            ch.Name = ColName;
            ch.Text = ColText;
            ch.Tag = Prop;
            ch.Width = 15;
            listView1.Columns.Add(ch);

            listView1.SuspendLayout();
            listView1.ResumeLayout();
        }
        /// <summary>
        /// The first value becomes the item text, and the rest become subitems in order. Null
        /// entries are skipped, though both readers pass empty strings instead. An empty array adds
        /// nothing.
        /// </summary>
        private void AddData(int Number, string[] DataArray)
        {
            if (DataArray.Length > 0)
            {
                System.Windows.Forms.ListViewItem lvi = listView1.Items.Add(Number.ToString(), DataArray[0], -1);
                // The first cell is tagged "TNum" when there are more values than matched
                // properties, which means a number column exists. AddData2DB skips subitems
                // carrying that tag.
                lvi.SubItems[0].Tag = Props.Count < DataArray.Length ? "TNum" : null;
                for (int i = 1; i < DataArray.Length; i++)
                {
                    if (DataArray[i] != null)
                    {
                        lvi.SubItems.Add(DataArray[i]);
                    }
                }
            }

        }
        /// <summary>
        /// Sizes each column to fit its header text.
        /// </summary>
        private void ListViewAutoFill()
        {
            listView1.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
        }

        #endregion

        #region  COMMAND CHECK AND ADD TO DATA BASE

        private void checkButton_Click(object sender, EventArgs e)
        {
            if (!CheckedSql)
            {
                CheckedSql = CheckSql();
            }
        }
        /// <summary>
        /// Inserts even when the check failed, after at most one check attempt. okButton's
        /// DialogResult is OK, so a modally shown form closes after this handler.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (!CheckedSql)
            {
                CheckedSql = CheckSql();
            }
            AddData2DB();
            CallingForm.Select();
        }

        #region DATA

        /// <summary>
        /// Works row by row over a copy of the items, so rows can be removed inside the loop. For
        /// each property column it builds an equality condition. Reference-typed properties
        /// ("Ссылка") are first resolved to an ID, which is stored in the subitem's Tag for
        /// AddData2DB. A row is removed when a reference cannot be resolved or when the table
        /// already has a row with those values. On a query exception the row is kept without
        /// renumbering.
        /// </summary>
        private bool CheckSql()
        {
            #region VARIABLES
            int startCol = 0;
            List<DBShell.Translator.Condition> conditions = new List<DBShell.Translator.Condition>();
            object objId = null;
            int UID = 0;
            #endregion

            if (String.IsNullOrEmpty(thisBook.TableName))
            {
                MessageBox.Show(String.Format("Ошибка при добавлении данных.\r\nОтсутствует имя таблицы БД."),
                    Productname, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

                StatusText = String.Format("Ошибка при добавлении данных. Отсутствует имя таблицы БД.");
                return false;
            }

            // A leading number column is excluded from the conditions, so startCol becomes 1.
            if (listView1.Columns.Count > 0 && listView1.Columns[0].Name == "TNum")
            {
                startCol += 1;
            }

            foreach (ListViewItem lvi in new System.Collections.ArrayList(listView1.Items))
            {
                #region VARIABLES

                bool fkErr = false;
                Prop p = null;
                conditions.Clear();
                object str = null;

                #endregion
                for (int i = startCol; i < listView1.Columns.Count; i++)
                {
                    p = Props.Find(x => {return x.Synonym == listView1.Columns[i].Text;});
                    if (p != null)
                    {
                        // Example: value A'b becomes the literal 'A''b', because single quotes are
                        // doubled. The first condition gets an empty connector and later ones get
                        // "AND", though this follows the column index rather than the count of
                        // conditions added.
                        if (p.DataType != "Ссылка")
                            conditions.Add(new DBShell.Translator.Condition(listView1.Columns[i].Name, "'" + lvi.SubItems[i].Text.Replace("'", "''") + "'", i == startCol ? "" : "AND"));

                        else
                        {
                            //Запрос в таблице на ссылку и вернуть id по имени, если не найден, то ошибка
                            str = GetIDfromReferenceTableByRefData(p, lvi.SubItems[i].Text);
                            if (str != null)
                            {
                                conditions.Add(new DBShell.Translator.Condition(listView1.Columns[i].Name,
                                                                                "'" + str.ToString() + "'",
                                                                                i == startCol ? "" : "AND"));
                                lvi.SubItems[i].Tag = str.ToString();
                            }

                            else
                            {
                                fkErr = true;
                            }
                        }
                    }
                }
                if (!fkErr)
                {
                    try
                    {
                        objId = Translator.SelectScalar(thisBook.TableName, "ID", conditions.ToArray());
                        if (objId != null)
                        {
                            int.TryParse(objId.ToString(), out UID);
                            // A positive ID means an identical row already exists, so the row is
                            // dropped as a duplicate.
                            if (UID > 0)
                            {
                                lvi.Remove();
                                continue;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Код ошибки: " + ex.HResult + "\r\nСообщение об ошибке: " + ex.Message);
                        objId = null;
                        UID = 0;
                        continue;
                    }
                    if (startCol > 0)
                    {
                        // Remaining rows are renumbered from 1 in list order in the number column.
                        lvi.SubItems[0].Text = (lvi.Index + 1).ToString();
                    }
                }
                else
                {
                    lvi.Remove();
                }
            }
            // Reaching this line counts as a completed check, even if some rows hit query errors.
            StatusText = String.Format("Строк к добавлению: {0}.", listView1.Items.Count);
            return true;
        }

        /// <summary>
        /// Finds the referenced catalogue or document in Model whose ID equals the property's
        /// ReferenceObjectGuid. The text is split on spaces, one word per field listed in that
        /// object's ListOfGuids, and the referenced table is searched for a row matching those
        /// fields. The ID is returned as a string only when the query yields an int; otherwise the
        /// result is null, which CheckSql treats as unresolved.
        /// </summary>
        private string GetIDfromReferenceTableByRefData(Prop xProp, string Data)
        {

            object book = Model.Find(o => {return o.GetType().GetProperty("ID").GetValue(o, null).ToString() == xProp.ReferenceObjectGuid;});
            if (book != null)
            {
                List<string> datas = new List<string>(Data.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                List<DBShell.Translator.Condition> conditions = new List<DBShell.Translator.Condition>();
                List<Prop> myProps = null;
                List<string> myGuids = null;
                string myTable = "";
                int ident = 0;
                object id = null;
                switch (book.GetType().Name)
                {
                    case "Book":
                        myProps = ((Book)book).Data.Props;
                        myGuids = ((Book)book).ListOfFields.ListOfGuids;
                        myTable = ((Book)book).TableName;
                        break;
                    case "Document":
                        myProps = ((Document)book).Data.Props;
                        myGuids = ((Document)book).ListOfFields.ListOfGuids;
                        myTable = ((Document)book).TableName;
                        break;
                }
                // Missing words are padded with empty strings. With a single field, all words are
                // joined back into one value. Example: "A B" against one field gives 'A B', while
                // against two fields it gives 'A' and 'B'. Extra words beyond two or more fields
                // are ignored.
                if (myGuids.Count != datas.Count)
                {
                    while (myGuids.Count > datas.Count)
                    {
                        datas.Add("");
                    }
                    if (myGuids.Count == 1)
                    {
                        string temp = String.Join(" ", datas.ToArray());
                        datas.Clear();
                        datas.Add(temp);
                    }
                }
                foreach (string PropID in myGuids)
                {
                    Prop p = myProps.Find(x=> {return x.ID == PropID;});
                    if (p != null)
                    {
                        // ident advances only for fields found among the props. It is incremented
                        // before the connector test, so the first condition gets an empty
                        // connector and later ones get "AND".
                        conditions.Add(new Translator.Condition(p.ColumnName, "'" + datas[ident++].Replace("'", "''") + "'", ident != 1 ? "AND" : ""));
                    }
                }
                id = Translator.SelectScalar(myTable, "ID", conditions.ToArray());
                if (id != null && id.GetType() == typeof(int))
                    return id.ToString();
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Inserts every list row into the catalogue's table. Column names come from the non-number
        /// list columns in list order. Values come from each row's subitems: the text for ordinary
        /// properties, and the ID stored by CheckSql for reference properties. It counts successful
        /// inserts and reports the total.
        /// </summary>
        private void AddData2DB()
        {
            #region VARIABLES

            int imported = 0;
            bool PropIsMustBeFilled = false;
            bool someErr = false;
            List<string> colNames = new List<string>();
            List<string> colValues = new List<string>();
            Prop p = null;
            #endregion

            if (String.IsNullOrEmpty(thisBook.TableName))
            {
                MessageBox.Show(String.Format("Ошибка при добавлении данных.\r\nОтсутствует имя таблицы БД."),
                    Productname, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

                StatusText = String.Format("Ошибка при добавлении данных. Отсутствует имя таблицы БД.");
                return;
            }

            // Flags when some property marked IsNull has no column in the import, which triggers a
            // one-time warning before the first insert.
            foreach (Prop p2 in thisBook.Data.Props)
            {
                if (p2.IsNull && Props.FindAll(ty => {return ty == p2;}).Count < 1 )
                {
                    PropIsMustBeFilled = true;
                }
            }

            foreach (ColumnHeader ch in listView1.Columns)
            {
                if (ch.Name != "TNum")
                {
                    colNames.Add(ch.Name);
                }
            }
            foreach(ListViewItem li in listView1.Items)
            {
                foreach(ListViewItem.ListViewSubItem si in li.SubItems)
                {
                   // Number-column cells carry the "TNum" tag set in AddData and are left out,
                   // matching their absence from colNames.
                   if (si.Tag != "TNum")
                    {
                        // The property is found by the column name at this subitem's index, so
                        // subitem positions must line up with the list columns.
                        p = Props.Find(p2 => {return p2.ColumnName == listView1.Columns[li.SubItems.IndexOf(si)].Name;});
                        if (p != null)
                        {
                            if (p.DataType != "Ссылка")
                                colValues.Add(si.Text);
                            else
                                colValues.Add(si.Tag.ToString());
                        }
                        else
                        {
                            someErr = true;
                            break;
                        }
                        
                    }
                }
                if(!someErr)
                {
                    try
                    {
                        if (PropIsMustBeFilled && imported == 0)
                        {
                            MessageBox.Show(String.Format("В справочнике есть реквизиты не допускающие пустых значений. При импорте данные таких реквизитов не обнаружены.\r\nДанные будут заполнены значениями по умолчанию."),
                                Productname, MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                        }
                        if (Translator.InsertInto(thisBook.TableName, colNames, colValues) > 0)
                        {
                            // imported counts successful inserts and is also used to show the
                            // required-field warning only before the first insert succeeds.
                            imported++;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Код ошибки: " + ex.HResult + "\r\nСообщение об ошибке: " + ex.Message);
                    }
                    finally
                    {
                        // Values are cleared after every insert attempt, including failures, so
                        // the next row starts with an empty list.
                        colValues.Clear();
                    }
                }

            }
            StatusText = String.Format("Импортировано строк: {0}.", imported);
            MessageBox.Show(String.Format("Импортировано строк: {0}.", imported), 
                Productname, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
        }
        #endregion

        #region  INITIAL COMPONENT

        /// <summary>
        /// Releases designer components. The Office applications are quit earlier, in Load or
        /// FormClosing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.listView1 = new System.Windows.Forms.ListView();
            this.okButton = new System.Windows.Forms.Button();
            this.checkButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.statusText = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.Location = new System.Drawing.Point(1, 2);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.ShowGroups = false;
            this.listView1.ShowItemToolTips = true;
            this.listView1.Size = new System.Drawing.Size(374, 432);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.okButton.Location = new System.Drawing.Point(1, 440);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // checkButton
            // 
            this.checkButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkButton.Location = new System.Drawing.Point(82, 440);
            this.checkButton.Name = "checkButton";
            this.checkButton.Size = new System.Drawing.Size(75, 23);
            this.checkButton.TabIndex = 2;
            this.checkButton.Text = "Проверка";
            this.checkButton.UseVisualStyleBackColor = true;
            this.checkButton.Click += new System.EventHandler(this.checkButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(163, 440);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Отмена";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusText});
            this.statusStrip1.Location = new System.Drawing.Point(0, 468);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(387, 22);
            this.statusStrip1.TabIndex = 4;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // statusText
            // 
            this.statusText.AutoToolTip = true;
            this.statusText.Name = "statusText";
            this.statusText.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.statusText.Size = new System.Drawing.Size(0, 17);
            // 
            // ImportForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(387, 490);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.checkButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.listView1);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(2000, 524);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(8, 524);
            this.Name = "ImportForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "fmImport";
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
