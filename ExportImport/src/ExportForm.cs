/*
 * Builds an Excel export of a catalogue. The form shows one check box per property of the book,
 * and on OK it queries the ticked columns for all list rows or only the selected ones, then writes
 * them into a new bordered worksheet with a title, a header row and a numbering column. The
 * constructor picks a free .xls name in a "Документы" folder beside the executable before the form
 * is shown. Each check box carries its Prop in Tag, and the OK handler reads it back from there.
 * Reference columns become readable text through GetSubColumnValue, which walks
 * HelpClass.allMetaObjects by reflection and zero-pads number fields with a mask from
 * GetStringByPropName.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using Range = Microsoft.Office.Interop.Excel.Range;
using XlFileFormat = Microsoft.Office.Interop.Excel.XlFileFormat;
using DBShell;
using Condition = DBShell.Translator.Condition;
using System.ComponentModel;
using WorkWithBD;

namespace ExportImport
{
    public class ExportForm : Form
    {
        public WorkWithBD.Book thisBook;
        public ListView listView1;
        /// <summary>
        /// Y coordinate for the next check box in panel1; each MakePropOnForm call advances it by
        /// that box's height plus 3 pixels.
        /// </summary>
        private int TopLocation = 10;
        /// <summary>
        /// Full path of the workbook to write. The constructor sets it once through
        /// CalculateFileName, and SaveAs in okButton_Click uses it.
        /// </summary>
        string filename = string.Empty;
        /// <summary>
        /// Next TabIndex for generated check boxes, so tabbing follows the order in which they were
        /// created.
        /// </summary>
        int TabCounter;
        /// <summary>
        /// Metadata objects that GetStringByPropName filters by type name and Name.
        /// </summary>
        private List<object> Model;


        public ExportForm(Book tB, ListView lV1, List<object> M)
        {
            thisBook = tB;
            listView1 = lV1;
            Model = M;
            // The export folder sits next to the entry assembly and is created on first use, so
            // SaveAs has a directory to write into.
            if (!Directory.Exists(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\Документы"))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\Документы");
            }
            // The target name is computed once here, before the form is shown.
            CalculateFileName(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\Документы");
            InitializeComponent();


            Text = "Печатная форма";
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ShowIcon = true;
            ShowInTaskbar = false;
            // Enter and Esc map to the OK and Cancel buttons.
            AcceptButton = okButton;
            CancelButton = cancelButton;
            MaximizeBox = false;
            MinimizeBox = false;
            Icon = null;
            // Forming must run after InitializeComponent, because it adds controls to panel1,
            // which InitializeComponent creates.
            Forming();
            Load += new EventHandler(ExportForm_Load);
        }


        void ExportForm_Load(object sender, EventArgs e)
        {
            //
            // если в справочнике нет записей, просто выходим.
            //
            if (listView1.Items.Count == 0)
            {
                // Focus goes back to the first open form before this one hides. DoEvents lets the
                // focus change and the hide be processed before Close.
                Application.OpenForms[0].Select();
                Application.DoEvents();

                Visible = false;
                Application.DoEvents();
                Close();
            }

            //
            // если в справочнике всего одна колонка данных, то 
            // загружаем ее, жмем ОК, и закрываемся.
            //
            if (thisBook.Data.Props.Count == 1)
            {
                Application.OpenForms[0].Select();
                Application.DoEvents();

                // With a single property, Forming has already ticked its check box, so clicking OK
                // exports that column without showing the column choice. The whole-or-selected
                // question still appears.
                okButton.PerformClick();
                Application.DoEvents();

                Visible = false;
                Application.DoEvents();
                Close();
            }
        }


        /// <summary>
        /// Uses "&lt;Synonym&gt;.xls" if it is free, otherwise the first "&lt;Synonym&gt; (n).xls"
        /// that does not exist, counting n from 1. Example: if Book.xls and Book (1).xls exist,
        /// counter ends at 2 and the name becomes Book (2).xls.
        /// </summary>
        void CalculateFileName(string Path)
        {
            int counter = 0;
            filename = Path + @"\" + thisBook.Synonym + @".xls";
            if (File.Exists(filename))
            {
                counter = counter + 1;
                while (File.Exists(Path + @"\" + System.IO.Path.GetFileNameWithoutExtension(filename) + @" (" + counter + @").xls"))
                {
                    counter++;
                }
            }
            filename = counter == 0 ? filename : Path + @"\" + System.IO.Path.GetFileNameWithoutExtension(filename) + @" (" + counter + @").xls";
        }

        
        /// <summary>
        /// Same search as the instance overload, but for any category name. It returns the path
        /// instead of storing it in the filename field.
        /// </summary>
        internal static string CalculateFileName(string Path, string CategoryName)
        {
            int counter = 0;
            string filename = Path + @"\" + CategoryName + @".xls";
            if (File.Exists(filename))
            {
                counter = counter + 1;
                while (File.Exists(Path + @"\" + System.IO.Path.GetFileNameWithoutExtension(filename) + @" (" + counter + @").xls"))
                {
                    counter++;
                }
            }
            filename = counter == 0 ? filename : Path + @"\" + System.IO.Path.GetFileNameWithoutExtension(filename) + @" (" + counter + @").xls";
            return filename;
        }

        /// <summary>
        /// Adds one check box per property of the book, in property order. That order later decides
        /// the column order in the worksheet.
        /// </summary>
        void Forming()
        {
            foreach (Prop prop in thisBook.Data.Props)
            {
                MakePropOnForm(prop.ColumnName, prop.Synonym, prop);
            }

            // When the book has exactly one property, the first check box in panel1 is ticked
            // explicitly.
            if (thisBook.Data.Props.Count == 1)
            {
                CheckBox chk = null;
                foreach (Control ctrl in panel1.Controls)
                {
                    if (ctrl is CheckBox)
                    {
                        chk = ctrl as CheckBox;
                        break;
                    }
                }
                if (chk != null)
                {
                    chk.Checked = true;
                }
            }
        }

        /// <summary>
        /// The check box is named after the column, captioned with the synonym, ticked by default
        /// and stacked under the previous one. Its Tag holds the Prop that okButton_Click reads
        /// back.
        /// </summary>
        private void MakePropOnForm(string Name, string Caption, Prop Prop)
        {
            CheckBox cb = new CheckBox();
            cb.Name = Name;
            panel1.Controls.Add(cb);
            cb.TabStop = true;
            cb.TabIndex = TabCounter++;
            cb.AutoSize = true;
            cb.MaximumSize = new Size(200, 100);
            cb.Text = Caption;
            cb.Checked = true;
            cb.Tag = Prop;
            cb.FlatStyle = FlatStyle.System;
            cb.Location = new System.Drawing.Point(10, TopLocation);
            TopLocation += cb.Height + 3;
            cb.UseVisualStyleBackColor = true;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
        }


        public void MakeIcon(System.Drawing.Icon newIcon)
        {
            this.Icon = newIcon;
        }


        /// <summary>
        /// Sets every border thin and continuous, then thickens the outer edges. Left is medium
        /// when iter is 1 and showNumbers is set, right when iter equals PropCount, bottom for the
        /// header or the last row. Top is medium for the header or worksheet row 4, which is the
        /// first data row under the header in row 3.
        /// </summary>
        internal static void PaintCellBorders(ref Range SelectedRow, int iter, int PropCount, bool Header, bool last, bool showNumbers)
        {
            SelectedRow.Borders.LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
            SelectedRow.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeLeft].Weight = (iter == 1 && showNumbers == true) ? Microsoft.Office.Interop.Excel.XlBorderWeight.xlMedium : Microsoft.Office.Interop.Excel.XlBorderWeight.xlThin;
            SelectedRow.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeRight].Weight = (iter == PropCount) ? Microsoft.Office.Interop.Excel.XlBorderWeight.xlMedium : Microsoft.Office.Interop.Excel.XlBorderWeight.xlThin;
            SelectedRow.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeBottom].Weight = ((Header == true) || (last == true)) ? Microsoft.Office.Interop.Excel.XlBorderWeight.xlMedium : Microsoft.Office.Interop.Excel.XlBorderWeight.xlThin;
            SelectedRow.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeTop].Weight = ((Header == true) || (SelectedRow.Row == 4)) ? Microsoft.Office.Interop.Excel.XlBorderWeight.xlMedium : Microsoft.Office.Interop.Excel.XlBorderWeight.xlThin;
        }
        /// <summary>
        /// Same as the overload above, but without the last-row and numbering flags. The left edge
        /// is medium whenever iter is 1, and the bottom edge is medium only for header cells.
        /// </summary>
        internal static void PaintCellBorders(ref Range SelectedRow, int iter, int PropCount, bool Header)
        {
            SelectedRow.Borders.LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
            SelectedRow.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeLeft].Weight = (iter == 1) ? Microsoft.Office.Interop.Excel.XlBorderWeight.xlMedium : Microsoft.Office.Interop.Excel.XlBorderWeight.xlThin;
            SelectedRow.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeRight].Weight = (iter == PropCount) ? Microsoft.Office.Interop.Excel.XlBorderWeight.xlMedium : Microsoft.Office.Interop.Excel.XlBorderWeight.xlThin;
            SelectedRow.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeBottom].Weight = (Header == true) ? Microsoft.Office.Interop.Excel.XlBorderWeight.xlMedium : Microsoft.Office.Interop.Excel.XlBorderWeight.xlThin;
            SelectedRow.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeTop].Weight = ((Header == true) || (SelectedRow.Row == 4)) ? Microsoft.Office.Interop.Excel.XlBorderWeight.xlMedium : Microsoft.Office.Interop.Excel.XlBorderWeight.xlThin;
        }
        /// <summary>
        /// Gives every header and data cell the same font, size and left/bottom alignment.
        /// </summary>
        private void SetCellFont(ref Range SelectedRow)
        {
            SelectedRow.Font.Name = "Arial Cyr";
            SelectedRow.Font.Size = 10;
            SelectedRow.HorizontalAlignment = Microsoft.Office.Interop.Excel.Constants.xlLeft;
            SelectedRow.VerticalAlignment = Microsoft.Office.Interop.Excel.Constants.xlBottom;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            bool WholeCatalogue = true;

            bool NoCheckBoxesChecked = true;

            foreach (Control ctrl in panel1.Controls)
            {
                if (ctrl is CheckBox && ((ctrl as CheckBox).Checked == true))
                { 
                    NoCheckBoxesChecked = false; 
                    break; 
                }
            }
            // With nothing ticked, the form closes without starting Excel.
            if (NoCheckBoxesChecked == true)
            { 
                this.Close();
                return; 
            }

            // Yes exports every list item; No exports only the selected ones.
            if (MessageBox.Show("Печатать весь справочник или только выбранные строки?\n(Да - печатать весь справочник;\nНет - печатать выделенные строки.)",
                    System.Windows.Forms.Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                WholeCatalogue = true;
                }
            else
                {
                WholeCatalogue = false;
                }

            //
            // Загружаем и настраиваем Excel.
            //
            Microsoft.Office.Interop.Excel.Application MyApp = null;
            try
            {
                MyApp = new Microsoft.Office.Interop.Excel.ApplicationClass();
            }
            catch (Exception)
            {
                MessageBox.Show("Не удается запустить MS Office Excel.",
                    System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                // okButton has DialogResult OK, so setting None keeps the dialog open after Excel
                // fails to start.
                DialogResult = DialogResult.None;
                return;
            }

            MyApp.Visible = false;
            MyApp.DisplayAlerts = false;
            // One sheet is requested. The workbook is saved to filename right away in the .xls
            // workbook format and marked as saved before any cells are written.
            MyApp.SheetsInNewWorkbook = 1;
            MyApp.Workbooks.Add(Type.Missing);

            Microsoft.Office.Interop.Excel.Worksheet WorkSheet = (Microsoft.Office.Interop.Excel.Worksheet)MyApp.Worksheets[1];

            MyApp.Workbooks[1].SaveAs(filename,
            XlFileFormat.xlWorkbookNormal, Type.Missing, Type.Missing, Type.Missing, Type.Missing, 
            Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

            MyApp.Workbooks[1].Saved = true;

            Range R;


            // Column names and props are collected in panel control order, which is the check
            // boxes' creation order. The query columns and the header follow this same order, so
            // row[i - 1] lines up with selectedProps[i - 1].
            List<string> ColumnNames = new List<string>();
            List<Prop> selectedProps = new List<Prop>();
            foreach (Control ctrl in panel1.Controls)
            {
                if (ctrl is CheckBox && ((ctrl as CheckBox).Checked == true))
                {
                    ColumnNames.Add(((Prop)ctrl.Tag).ColumnName);
                    selectedProps.Add((Prop)ctrl.Tag);
                }
            }
            // The title spans one column more than the selected props, to cover the numbering
            // column in column A.
            R = WorkSheet.get_Range(WorkSheet.Cells[1, 1], WorkSheet.Cells[1, selectedProps.Count + 1]);
            R.Merge(Type.Missing);
            R.HorizontalAlignment = Microsoft.Office.Interop.Excel.Constants.xlCenter;
            R.VerticalAlignment = Microsoft.Office.Interop.Excel.Constants.xlCenter;
            R.Font.Bold = true;
            R.Font.Name = "Times New Roman";
            R.Font.Size = 18;
            R.Value2 = thisBook.Synonym;
            R.WrapText = true;
            R.RowHeight = 55;
            R.Select();

            R = WorkSheet.get_Range(WorkSheet.Cells[3, 1], WorkSheet.Cells[3, 1]);
            PaintCellBorders(ref R, 1, selectedProps.Count, true);
            SetCellFont(ref R);
            R.Value2 = "№\nп.п";

            // Property headers go to columns 2 through Count+1 of row 3. The index is 1-based, so
            // i equals PropCount on the last header, which gives it the medium right edge.
            for (int i = 1; i <= selectedProps.Count; i++)
            {
                R = WorkSheet.get_Range(WorkSheet.Cells[3, i + 1], WorkSheet.Cells[3, i + 1]);
                PaintCellBorders(ref R, i, selectedProps.Count, true);
                SetCellFont(ref R);
                R.Value2 = selectedProps[i - 1].Synonym;
            }

            string SelectTableName = thisBook.TableName;
            List<Condition> conditions = new List<Condition>();
            int cnt = 0;
            if (WholeCatalogue)
            {
                foreach(ListViewItem LV in listView1.Items)
                {
                    // Each list item's Tag holds the record ID. Conditions are chained with OR,
                    // and the first one has no connector. Example: tags 5 and 9 give ID=5, then OR
                    // ID=9.
                    conditions.Add(new Condition("ID", LV.Tag.ToString(), cnt > 0 ? "OR" : ""));
                    cnt++;
                }
            }
            else
            {
                foreach (ListViewItem LV in listView1.SelectedItems)
                {
                    conditions.Add(new Condition("ID", LV.Tag.ToString(), cnt > 0 ? "OR" : ""));
                    cnt++;
                }
            }
            DataTable dt = null;
            // When no conditions were built, for example No was chosen with no rows selected, the
            // query runs unfiltered and returns the whole table.
            if (conditions.Count > 0)
            {
                dt = Translator.SelectTable(SelectTableName, ColumnNames.ToArray(), conditions.ToArray());
            }
            else
            {
                dt = Translator.SelectTable(SelectTableName, ColumnNames.ToArray());
            }
            
            // rnum is the last written worksheet row. Data starts at row 4, so rnum - 3 gives the
            // running numbers 1, 2, and so on.
            int rnum = 3;
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    rnum++;
                    R = WorkSheet.get_Range(WorkSheet.Cells[rnum, 1], WorkSheet.Cells[rnum, 1]);
                    SetCellFont(ref R);
                    PaintCellBorders(ref R, 1, selectedProps.Count, false);
                    R.Value2 = Convert.ToString(rnum - 3);

                    for (int i = 1; i <= selectedProps.Count; i++)
                    {
                        R = WorkSheet.get_Range(WorkSheet.Cells[rnum, i + 1], WorkSheet.Cells[rnum, i + 1]);
                        SetCellFont(ref R);
                        PaintCellBorders(ref R, i, selectedProps.Count, false);
                        // Plain columns are written as text. Columns of type "Ссылка" hold an ID,
                        // which is replaced with the referenced record's display text.
                        if (selectedProps[i - 1].DataType != "Ссылка")
                        {
                            R.Value2 = row[i-1].ToString();
                        }
                        else
                        {
                            R.Value2 = GetSubColumnValue(selectedProps[i - 1].ReferenceObjectGuid, row[i - 1].ToString());
                        }
                    }
                }
            }
            // Covers Count+1 columns, including the numbering column. It makes the bottom edge of
            // row rnum medium; when no data rows were written, that row is the header row. Each
            // column is then auto-fitted.
            for (int i = 0; i <= selectedProps.Count; i++)
            {
                R = WorkSheet.get_Range(WorkSheet.Cells[rnum, i + 1], WorkSheet.Cells[rnum, i + 1]);
                R.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeBottom].Weight = Microsoft.Office.Interop.Excel.XlBorderWeight.xlMedium;
                Range column = (Range)WorkSheet.Columns[i + 1, Type.Missing];
                column.AutoFit();
            }

            // The cells are saved to the file created earlier, and Excel is then shown to the user
            // and left running.
            MyApp.Workbooks[1].Save();
            MyApp.Visible = true;
            MyApp = null;
            // The local reference is dropped before a forced collection.
            System.GC.Collect();
        }

        /// <summary>
        /// Builds display text for record IDValue in the meta-object whose ID equals
        /// ReferencedTableGuid. It reads that object's fields, data props, table name and name by
        /// reflection. Values of the listed display props are joined with spaces; foreign keys are
        /// expanded recursively and number props are zero-padded.
        /// </summary>
        public string GetSubColumnValue(string ReferencedTableGuid, string IDValue)
        {
            object Referenced = null;
            foreach (object o in HelpClass.allMetaObjects)
            {
                // There is no break, so if several objects match, the last one is used.
                if (o.GetType().GetProperty("ID").GetValue(o, null).ToString() == ReferencedTableGuid)
                {
                    Referenced = o;
                }
            }

            // Referenced stays null when no meta-object matches the GUID, and the reflection calls
            // from here on need it to be set.
            CatalogOfFields COF = (CatalogOfFields)(Referenced.GetType().GetProperty("ListOfFields").GetValue(Referenced, null));
            Data _Data = (Data)(Referenced.GetType().GetProperty("Data").GetValue(Referenced, null));
            string tableName = (string)(Referenced.GetType().GetProperty("TableName").GetValue(Referenced, null));
            string catName = (string)(Referenced.GetType().GetProperty("Name").GetValue(Referenced, null));
            string displayText = "";
            // Only props whose ID is in the referenced object's ListOfGuids contribute. Each value
            // is read with its own scalar query on the referenced row ID.
            foreach (Prop prop in _Data.Props)
            {
                if (COF.ListOfGuids.Contains(prop.ID))
                {
                    object Result = Translator.SelectScalar(tableName, prop.ColumnName, new Condition("ID", IDValue));
                    if (prop._IsForeingKey && Result != null)
                    {
                        // A foreign key recurses into its own referenced object, so a chain of
                        // references is expanded down to plain values.
                        displayText += GetSubColumnValue(prop.ReferenceObjectGuid, Result.ToString()) + @" ";
                    }
                    else if (Result != null && !prop.Name.Contains("Номер"))
                    {
                        displayText += Result.ToString() + @" ";
                    }
                    else if (Result != null && prop.Name.Contains("Номер"))
                    {
                        // Props whose Name contains "Номер" must hold an integer, which int.Parse
                        // requires. It is padded by the mask, and unlike the other branches no
                        // space is appended. Example: Length 5 gives mask "00000", so 42 becomes
                        // "00042".
                        displayText += int.Parse(Result.ToString()).ToString(GetStringByPropName(Referenced.GetType().Name, catName, prop.ColumnName, "0"));
                    }
                }
            }
            return displayText;
        }

        /// <summary>
        /// Finds the prop with column PropName in the Book or Document named ObjectName. It returns
        /// zapolnitel repeated once per unit of the prop's Length, or an empty string when no prop
        /// is found.
        /// </summary>
        public string GetStringByPropName(string ObjectType, string ObjectName, string PropName, string zapolnitel)
        {
            Prop p = null;
            string S = "";
            // Only Book and Document objects are inspected; other types fall through the switch
            // with p left unchanged.
            foreach (object o in Model.FindAll(o => o.GetType().Name == ObjectType))
            {
                switch (o.GetType().Name)
                {
                    case "Book":
                        if (((Book)o).Name == ObjectName)
                        {
                            p = ((Book)o).Data.Props.Find(p1 => p1.ColumnName == PropName);
                        }
                        break;
                    case "Document":
                        if (((Document)o).Name == ObjectName)
                        {
                            p = ((Document)o).Data.Props.Find(p1 => p1.ColumnName == PropName);
                        }
                        break;
                    default: break;
                }
                // The first object that yields a prop ends the search.
                if (p != null)
                {
                    for (int i = 0; i < p.Length; i++)
                    {
                        S += zapolnitel;
                    }
                    return S;
                }
            }
            return "";
        }

        /// <summary>
        /// Disposes designer components along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code


        /// <summary>
        /// panel1 fills the group box and scrolls, so a long list of generated check boxes stays
        /// reachable. okButton's Click handler runs before its OK result closes the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.panel1);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(2, 0, 2, 2);
            this.groupBox1.Size = new System.Drawing.Size(298, 307);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Выберите графы для печати";
            this.groupBox1.UseCompatibleTextRendering = true;
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(2, 13);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(4, 0, 2, 3);
            this.panel1.Size = new System.Drawing.Size(294, 292);
            this.panel1.TabIndex = 0;
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.okButton.Location = new System.Drawing.Point(154, 325);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(235, 325);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Отмена";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // ExportForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(322, 355);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.groupBox1);
            this.Name = "ExportForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Form1";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Designer container, disposed in Dispose.
        /// </summary>
        private IContainer components;
        private GroupBox groupBox1;
        private Panel panel1;
        private Button okButton;
        private Button cancelButton;
    }
}
